// Stands in for TextMeshPro (TMPro): text labels, font assets and the text input field the host types into.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public enum TextWrappingModes { NoWrap, Normal, PreserveWhitespace, PreserveWhitespaceNoWrap }

    public partial class TMP_FontAsset : UnityEngine.Object { }

    public abstract partial class TMP_Text : MonoBehaviour
    {
        internal override bool NeedsRect => true;
        public string text { get; set; } = "";
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TMP_FontAsset? font { get; set; }
        public float fontSize { get; set; } = 36;
        public bool richText { get; set; } = true;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
    }

    public partial class TextMeshProUGUI : TMP_Text { }

    public partial class TMP_InputField : Selectable
    {
        public enum ContentType { Standard, Password }
        public partial class SubmitEvent : UnityEvent<string> { }
        public partial class OnChangeEvent : UnityEvent<string> { }

        private static TMP_InputField? focused;
        private string value = "";
        public ContentType contentType { get; set; }
        public int characterLimit { get; set; }
        public TMP_Text? textComponent { get; set; }
        // One field at a time has the keyboard, and only while it is shown and usable.
        public bool isFocused => ReferenceEquals(focused, this) && IsInteractable();
        public OnChangeEvent onValueChanged { get; set; } = new();
        public SubmitEvent onSubmit { get; set; } = new();

        // The label shows the text, masked in a password field.
        public string text
        {
            get => value;
            set
            {
                string next = value ?? "";
                if (characterLimit > 0 && next.Length > characterLimit) next = next.Substring(0, characterLimit);
                if (next == this.value) return;
                this.value = next;
                if (textComponent != null) textComponent.text = contentType == ContentType.Password ? new string('*', next.Length) : next;
                onValueChanged.Invoke(next);
            }
        }

        public void ActivateInputField() { if (IsInteractable()) focused = this; }
        public void DeactivateInputField() { if (ReferenceEquals(focused, this)) focused = null; }

        // Host side: the player focuses the field and types its new content.
        public bool Type(string typed)
        {
            if (!IsInteractable()) return false;
            focused = this;
            text = typed;
            return true;
        }

        // Host side: the player presses Enter in the field.
        public bool Submit()
        {
            if (!IsInteractable()) return false;
            DeactivateInputField();
            onSubmit.Invoke(value);
            return true;
        }

        internal override Component Clone(GameObject owner)
        {
            var c = (TMP_InputField)base.Clone(owner);
            c.onValueChanged = new(); c.onSubmit = new();
            return c;
        }
    }
}
