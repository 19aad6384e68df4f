// Stands in for UnityEngine.Events (UnityEvent, UnityAction) and UnityEngine.UI (Selectable, Button, Navigation).
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public partial class UnityEvent
    {
        private readonly List<UnityAction> calls = new();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke() { foreach (UnityAction call in calls.ToArray()) call(); }
    }

    public partial class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> calls = new();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in calls.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.UI
{
    public partial struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public Selectable? selectOnUp { get; set; }
        public Selectable? selectOnDown { get; set; }
        public Selectable? selectOnLeft { get; set; }
        public Selectable? selectOnRight { get; set; }
    }

    public partial class Selectable : MonoBehaviour
    {
        internal override bool NeedsRect => true;
        public bool interactable { get; set; } = true;
        public Navigation navigation { get; set; } = new() { mode = Navigation.Mode.Automatic };
        /// <summary>
        /// Unity checks the interactable flag and any CanvasGroup above the object. This stub
        /// ignores CanvasGroup and also requires the object to be active and the component enabled.
        /// </summary>
        public bool IsInteractable() => interactable && isActiveAndEnabled;
    }

    public partial class Button : Selectable
    {
        public partial class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new();

        // Host side: a click, which does nothing on a hidden or non-interactable button.
        public bool Click()
        {
            if (!IsInteractable()) return false;
            onClick.Invoke();
            return true;
        }

        // A copy starts without the listeners added at run time, as in the engine.
        internal override Component Clone(GameObject owner) { var c = (Button)base.Clone(owner); c.onClick = new(); return c; }
    }
}
