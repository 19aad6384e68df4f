// Stands in for the Crucible UI library (ZalraRia.Cyribex.Crucible.UI): the plug-in, notices, windows and dialogs built as GameObjects.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZalraRia.Cyribex.Crucible.UI
{
    [BepInPlugin("com.cyribex.crucible.ui", "Crucible UI", "0.3.19")]
    [BepInDependency(Plugin.Guid, "0.3.26")]
    public partial class CrucibleUiPlugin : BaseUnityPlugin
    {
        public static bool Active { get; private set; }

        private void Awake()
        {
            Active = Plugin.IsReady && CyribexHeadless.AllowsUi;
            if (Active) KitCanvas.Heading = new TMP_FontAsset { name = "CrucibleHeading" };
        }

        private void Update() => KitNotices.Tick();
        private void OnDestroy() { Active = false; KitCanvas.Heading = null; }
    }

    public static partial class KitCanvas
    {
        public static TMP_FontAsset? Heading { get; internal set; }
    }

    public sealed partial class KitNotice
    {
        public KitNotice(string text, float seconds = 6f) { Text = text; Seconds = seconds; }
        public string Text { get; }
        public float Seconds { get; }
    }

    /// <summary>Short messages stacked in their own screen layer until their time is up.</summary>
    public static partial class KitNotices
    {
        private static readonly List<(GameObject Shown, float Until)> shown = new List<(GameObject, float)>();
        private static GameObject? layer;

        public static void Show(ProductRegistration source, KitNotice notice)
        {
            if (!source.IsActive || !CrucibleUiPlugin.Active) return;
            if (layer == null) layer = new GameObject("CrucibleNotices", typeof(RectTransform), typeof(Canvas));
            TMP_Text text = KitAlmanacDialog.Label(layer.transform, "Notice", source.Metadata.Name + ": " + notice.Text,
                new Vector2(20f, -20f - 40f * shown.Count), new Vector2(600f, 36f), 18f);
            shown.Add((text.gameObject, Time.unscaledTime + notice.Seconds));
        }

        internal static void Tick()
        {
            for (int index = shown.Count - 1; index >= 0; index--)
            {
                if (shown[index].Shown != null && Time.unscaledTime < shown[index].Until) continue;
                KitUnity.Retire(shown[index].Shown);
                shown.RemoveAt(index);
            }
        }
    }

    /// <summary>A panel on a canvas with optional close chrome and a focus grid for pad and keyboard navigation.</summary>
    public sealed partial class KitWindow
    {
        private readonly List<(Selectable Control, int X, int Y)> grid = new List<(Selectable, int, int)>();

        private KitWindow(RectTransform panel) { Panel = panel; }

        public RectTransform Panel { get; }
        public bool IsOpen => Panel != null && Panel.gameObject.activeSelf;
        public event Action? Closed;

        public static KitWindow? Create(string name, Vector2 size, Transform parent, bool open, bool closable = true)
        {
            if (!CrucibleUiPlugin.Active || parent == null) return null;
            var window = new KitWindow(KitBuild.Rect(name, parent, new Vector2(.5f, .5f)));
            window.Panel.sizeDelta = size;
            if (closable) KitButton.Create(window.Panel, "WindowClose", "x", window.Close, new Vector2(size.x - 40f, -4f), new Vector2(36f, 36f));
            window.Panel.gameObject.SetActive(open);
            return window;
        }

        public void Open() { if (Panel != null) Panel.gameObject.SetActive(true); }

        public void Close()
        {
            if (!IsOpen) return;
            Panel.gameObject.SetActive(false);
            Closed?.Invoke();
        }

        public void Destroy()
        {
            grid.Clear();
            if (Panel != null) UnityEngine.Object.Destroy(Panel.gameObject);
        }

        public void Focusable(Selectable control, int x, int y)
        {
            grid.RemoveAll(cell => cell.Control == control);
            grid.Add((control, x, y));
            Wire();
        }

        public void Unfocusable(Selectable control)
        {
            grid.RemoveAll(cell => cell.Control == control);
            Wire();
        }

        // Each control's explicit neighbours: the nearest column in its row, the nearest row above and below.
        private void Wire()
        {
            grid.RemoveAll(cell => cell.Control == null);
            foreach (var cell in grid)
            {
                Selectable? Near(Func<(Selectable Control, int X, int Y), bool> side, Func<(Selectable Control, int X, int Y), int> distance) =>
                    grid.Where(side).OrderBy(distance).Select(other => other.Control).FirstOrDefault();
                cell.Control.navigation = new Navigation
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnLeft = Near(o => o.Y == cell.Y && o.X < cell.X, o => cell.X - o.X),
                    selectOnRight = Near(o => o.Y == cell.Y && o.X > cell.X, o => o.X - cell.X),
                    selectOnUp = Near(o => o.Y < cell.Y, o => (cell.Y - o.Y) * 1000 + Math.Abs(o.X - cell.X)),
                    selectOnDown = Near(o => o.Y > cell.Y, o => (o.Y - cell.Y) * 1000 + Math.Abs(o.X - cell.X)),
                };
            }
        }
    }

    /// <summary>A dialog laid over a host window's panel; the most recent live one is Active.</summary>
    public sealed partial class KitAlmanacDialog : IDisposable
    {
        private static readonly List<KitAlmanacDialog> open = new List<KitAlmanacDialog>();
        private readonly List<Action> owned = new List<Action>();
        private GameObject? dim;
        private bool disposed;

        private KitAlmanacDialog(KitWindow window, RectTransform panel) { Window = window; Panel = panel; }

        public static KitAlmanacDialog? Active => open.LastOrDefault();
        public KitWindow Window { get; }
        public RectTransform Panel { get; }
        public Func<bool>? TypingField { get; set; }
        public event Action? Tick;
        public event Action? Closed;

        public static KitAlmanacDialog? Create(KitWindow window, string title, Vector2 size)
        {
            if (window == null || !window.IsOpen) return null;
            RectTransform panel = KitBuild.Rect("AlmanacDialog", window.Panel, new Vector2(0f, 1f));
            Place(panel, Vector2.zero, size);
            Label(panel, "DialogTitle", title, new Vector2(20f, -14f), new Vector2(size.x - 40f, 30f), 22f);
            var dialog = new KitAlmanacDialog(window, panel);
            panel.gameObject.AddComponent<KitDialogDriver>().Dialog = dialog;
            open.Add(dialog);
            return dialog;
        }

        public static TMP_Text Label(Transform parent, string name, string text, Vector2 position, Vector2 size, float fontSize = 18f)
        {
            RectTransform rect = KitBuild.Rect(name, parent, new Vector2(0f, 1f));
            Place(rect, position, size);
            var label = rect.gameObject.AddComponent<TextMeshProUGUI>();
            label.text = text;
            label.fontSize = fontSize;
            return label;
        }

        // Top-left anchored box: position is the offset of its top-left corner from the parent's.
        public static void Place(RectTransform rect, Vector2 position, Vector2 size)
        {
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0f, 1f);
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
        }

        // A shade over the host window's own controls, behind the dialog.
        public void Dim()
        {
            if (disposed || dim != null) return;
            RectTransform shade = KitBuild.Rect("Dim", Window.Panel, Vector2.zero);
            shade.anchorMax = Vector2.one;
            shade.sizeDelta = Vector2.zero;
            Panel.SetParent(Window.Panel);
            dim = shade.gameObject;
        }

        public void Own(Action cleanup) => owned.Add(cleanup);

        internal void RaiseTick() { if (!disposed) Tick?.Invoke(); }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            open.Remove(this);
            foreach (Action cleanup in owned) cleanup();
            owned.Clear();
            KitUnity.Retire(dim);
            KitUnity.Retire(Panel != null ? Panel.gameObject : null);
            Closed?.Invoke();
        }
    }

    internal sealed partial class KitDialogDriver : MonoBehaviour
    {
        internal KitAlmanacDialog? Dialog;
        private void Update() => Dialog?.RaiseTick();
        private void OnDestroy() => Dialog?.Dispose();
    }

    internal static class KitBuild
    {
        internal static RectTransform Rect(string name, Transform parent, Vector2 anchor)
        {
            var created = new GameObject(name, typeof(RectTransform));
            var rect = (RectTransform)created.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = rect.anchorMax = rect.pivot = anchor;
            return rect;
        }
    }

    public static partial class KitUnity
    {
        // Hidden at once and destroyed at the end of the frame, so a rebuild in the same frame never sees it.
        public static void Retire(GameObject? retired)
        {
            if (retired == null) return;
            retired.SetActive(false);
            UnityEngine.Object.Destroy(retired);
        }
    }
}
