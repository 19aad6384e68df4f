// Stands in for the Crucible UI library (ZalraRia.Cyribex.Crucible.UI): buttons, text fields, tooltips and the virtual list.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZalraRia.Cyribex.Crucible.UI
{
    public static partial class KitButton
    {
        // The button's GameObject carries the given name; its caption is the "Label" child.
        public static Button Create(Transform parent, string name, string label, Action? onClick, Vector2 position, Vector2 size)
        {
            RectTransform rect = KitBuild.Rect(name, parent, new Vector2(0f, 1f));
            KitAlmanacDialog.Place(rect, position, size);
            var button = rect.gameObject.AddComponent<Button>();
            KitAlmanacDialog.Label(rect, "Label", label, Vector2.zero, size, 16f).alignment = TextAlignmentOptions.Center;
            if (onClick != null) button.onClick.AddListener(() => onClick());
            return button;
        }
    }

    public static partial class GameButtons
    {
        // A copy of one of the game's buttons, so it looks like its neighbours, with its own caption and action.
        public static Button? Make(Button template, RectTransform parent, string name, string label, Action onClick)
        {
            if (template == null || parent == null) return null;
            Button button = UnityEngine.Object.Instantiate(template, parent);
            button.name = name;
            TMP_Text? caption = button.GetComponentInChildren<TMP_Text>(true);
            if (caption != null) caption.text = label;
            button.onClick.AddListener(() => onClick());
            button.gameObject.SetActive(true);
            return button;
        }
    }

    public enum KitGlyph { Star, Lock }

    public sealed partial class KitIconButton
    {
        private KitIconButton(Button button) { Button = button; }
        public Button Button { get; }

        public static KitIconButton Create(Transform parent, string name, KitGlyph glyph, Vector2 position, float size, Action? onClick) =>
            new KitIconButton(KitButton.Create(parent, name, glyph == KitGlyph.Star ? "\u2605" : "\U0001F512", onClick,
                position, new Vector2(size, size)));

        public void SetUsable(bool usable) => Button.interactable = usable;
        public void Tooltip(string title, string text) => KitTooltip.Set(Button.gameObject, title, text);
    }

    public sealed partial class KitTooltip : MonoBehaviour
    {
        public string Title { get; private set; } = "";
        public string Text { get; private set; } = "";

        public static void Set(GameObject control, string title, string text)
        {
            KitTooltip tip = control.GetComponent<KitTooltip>() ?? control.AddComponent<KitTooltip>();
            tip.Title = title;
            tip.Text = text;
        }
    }

    public enum KitFieldMode { Text, Password }

    public static partial class KitFieldRules
    {
        // What a field keeps of a text: no control characters (so no line breaks), at most its limit.
        public static string Clip(KitFieldMode mode, string value, int? limit)
        {
            string kept = new string((value ?? "").Where(c => !char.IsControl(c)).ToArray());
            int most = limit ?? (mode == KitFieldMode.Password ? 256 : 128);
            return kept.Length > most ? kept.Substring(0, most) : kept;
        }
    }

    /// <summary>The kit's input field: leaves focus on Escape (and Enter on one line), and has a title for on-screen keyboards.</summary>
    public partial class KitInputField : TMP_InputField
    {
        internal static readonly List<KitInputField> Live = new List<KitInputField>();
        internal bool Multiline;
        public string VirtualKeyboardTitle { get; set; } = "";

        private void Awake() => Live.Add(this);
        private void OnDestroy() => Live.Remove(this);

        private void Update()
        {
            if (!isFocused) return;
            if (Input.GetKeyDown(KeyCode.Escape)) DeactivateInputField();
            else if (!Multiline && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))) Submit();
        }

        internal bool Typing => isFocused && isActiveAndEnabled;

        internal void SetUsable(bool usable)
        {
            interactable = usable;
            if (!usable) DeactivateInputField();
        }

        internal static KitInputField Create(Transform parent, string name, Vector2 position, Vector2 size, string title)
        {
            RectTransform rect = KitBuild.Rect(name, parent, new Vector2(0f, 1f));
            KitAlmanacDialog.Place(rect, position, size);
            var input = rect.gameObject.AddComponent<KitInputField>();
            input.textComponent = KitAlmanacDialog.Label(rect, "Text", "", new Vector2(6f, 0f), size - new Vector2(12f, 0f), 16f);
            input.VirtualKeyboardTitle = title;
            return input;
        }
    }

    public sealed partial class KitTextField
    {
        private readonly KitFieldMode mode;
        private readonly int? limit;
        private readonly GameObject invalid;
        private Func<string, bool>? validator;

        private KitTextField(KitInputField input, KitFieldMode mode, int? limit, GameObject invalid)
        { Input = input; this.mode = mode; this.limit = limit; this.invalid = invalid; }

        public static bool Typing => KitInputField.Live.Any(input => input.Typing);
        public KitInputField Input { get; }

        public static KitTextField Create(Transform parent, string name, KitFieldMode mode, Vector2 position, Vector2 size, int? limit, string title)
        {
            KitInputField input = KitInputField.Create(parent, name, position, size, title);
            input.contentType = mode == KitFieldMode.Password ? TMP_InputField.ContentType.Password : TMP_InputField.ContentType.Standard;
            // The "Invalid" mark shows while the validator refuses the text.
            GameObject mark = KitAlmanacDialog.Label(input.transform, "Invalid", "!", new Vector2(size.x - 24f, 0f), new Vector2(20f, size.y), 16f).gameObject;
            mark.SetActive(false);
            var field = new KitTextField(input, mode, limit, mark);
            input.onValueChanged.AddListener(typed =>
            {
                string clipped = KitFieldRules.Clip(mode, typed, limit);
                if (clipped != typed) input.text = clipped; else field.Validate();
            });
            return field;
        }

        public string Text { get => Input.text; set => Input.text = KitFieldRules.Clip(mode, value, limit); }
        public Func<string, bool>? Validator { get => validator; set { validator = value; Validate(); } }
        public bool Focused => Input != null && Input.Typing;
        public void SetUsable(bool usable) { if (Input != null) Input.SetUsable(usable); }
        public void Destroy() { if (Input != null) UnityEngine.Object.Destroy(Input.gameObject); }

        private void Validate() { if (invalid != null) invalid.SetActive(validator != null && !validator(Input.text)); }
    }

    public sealed partial class KitAlmanacMultiline : IDisposable
    {
        private const int Limit = 4000;
        private KitAlmanacMultiline(KitInputField input) { Input = input; }

        public KitInputField Input { get; }

        public static KitAlmanacMultiline Create(Transform parent, string name, Vector2 position, Vector2 size, string text)
        {
            KitInputField input = KitInputField.Create(parent, name, position, size, "");
            input.Multiline = true;
            input.characterLimit = Limit;
            input.text = text;
            return new KitAlmanacMultiline(input);
        }

        public string Text { get => Input.text; set => Input.text = value; }
        public bool Focused => Input != null && Input.Typing;
        public void SetUsable(bool usable) { if (Input != null) Input.SetUsable(usable); }
        public void Dispose() { if (Input != null) UnityEngine.Object.Destroy(Input.gameObject); }
    }

    public sealed partial class KitVirtualRow
    {
        public KitVirtualRow(string key, float height, Action<RectTransform> bind, Action<RectTransform> unbind)
        { Key = key; Height = height; Bind = bind; Unbind = unbind; }
        public string Key { get; }
        public float Height { get; }
        public Action<RectTransform> Bind { get; }
        public Action<RectTransform> Unbind { get; }
    }

    /// <summary>A scrolling list that builds only the rows in view, recycling row objects made by the caller's factory.</summary>
    public sealed partial class KitVirtualList : IDisposable
    {
        private readonly Func<Transform, RectTransform> factory;
        private readonly float height;
        private readonly List<RectTransform> spare = new List<RectTransform>();
        private readonly Dictionary<string, RectTransform> bound = new Dictionary<string, RectTransform>();
        private IReadOnlyList<KitVirtualRow> rows = Array.Empty<KitVirtualRow>();
        private long revision = long.MinValue;
        private float scroll;
        private bool dirty;

        private KitVirtualList(RectTransform root, Func<Transform, RectTransform> factory, float height)
        { Root = root; this.factory = factory; this.height = height; }

        public RectTransform Root { get; }

        public static KitVirtualList? Create(Transform parent, string name, Vector2 size, Func<Transform, RectTransform> createRow)
        {
            if (parent == null) return null;
            RectTransform root = KitBuild.Rect(name, parent, new Vector2(0f, 1f));
            KitAlmanacDialog.Place(root, Vector2.zero, size);
            return new KitVirtualList(root, createRow, size.y);
        }

        // New rows under a new revision are all bound afresh, even where their keys are unchanged.
        public void SetRows(IReadOnlyList<KitVirtualRow> next, long nextRevision)
        {
            if (nextRevision == revision) return;
            ReleaseAll();
            rows = next;
            revision = nextRevision;
            Layout();
        }

        // Scrolls just far enough that the keyed row is in view; the list follows on the next Tick.
        public void Focus(string? key)
        {
            float top = 0f;
            foreach (KitVirtualRow row in rows)
            {
                if (row.Key == key)
                {
                    scroll = Math.Min(top, Math.Max(scroll, top + row.Height - height));
                    dirty = true;
                    return;
                }
                top += row.Height;
            }
        }

        public void Tick() { if (dirty) Layout(); }

        private void Layout()
        {
            dirty = false;
            scroll = Math.Max(0f, Math.Min(scroll, rows.Sum(r => r.Height) - height));
            float top = 0f;
            var visible = new Dictionary<string, (KitVirtualRow Row, float Top)>();
            foreach (KitVirtualRow row in rows)
            {
                if (top + row.Height > scroll && top < scroll + height) visible[row.Key] = (row, top);
                top += row.Height;
            }
            foreach (string key in bound.Keys.Where(k => !visible.ContainsKey(k)).ToList()) Release(key);
            foreach (var (key, (row, rowTop)) in visible)
            {
                bool fresh = !bound.TryGetValue(key, out RectTransform? rect);
                if (fresh)
                {
                    rect = spare.Count > 0 ? spare[^1] : factory(Root);
                    if (spare.Count > 0) spare.RemoveAt(spare.Count - 1);
                    bound[key] = rect;
                    rect.gameObject.SetActive(true);
                }
                KitAlmanacDialog.Place(rect!, new Vector2(0f, scroll - rowTop), new Vector2(Root.sizeDelta.x, row.Height));
                rect!.SetAsLastSibling(); // children in row order, top to bottom
                if (fresh) row.Bind(rect!);
            }
        }

        private void Release(string key)
        {
            RectTransform rect = bound[key];
            bound.Remove(key);
            if (rect == null) return;
            rows.FirstOrDefault(r => r.Key == key)?.Unbind(rect);
            rect.gameObject.SetActive(false);
            spare.Add(rect);
        }

        private void ReleaseAll() { foreach (string key in bound.Keys.ToList()) Release(key); }

        public void Dispose()
        {
            ReleaseAll();
            spare.Clear();
            if (Root != null) UnityEngine.Object.Destroy(Root.gameObject);
        }
    }
}
