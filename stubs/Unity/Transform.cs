// Stands in for UnityEngine's Transform and RectTransform: the parent/child tree and the UI layout box.
using System.Collections;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        private Transform? parentTransform;
        internal List<Transform> children = new();

        public Transform? parent { get => parentTransform; set => SetParent(value); }
        public virtual Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>
        /// worldPositionStays is ignored here. Unity adjusts the local position so the world
        /// position stays the same, while this stub leaves localPosition unchanged.
        /// </summary>
        public void SetParent(Transform? parent, bool worldPositionStays = true)
        {
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
        }

        public void SetAsLastSibling() { if (parentTransform != null) { parentTransform.children.Remove(this); parentTransform.children.Add(this); } }

        // A copy so a child retired while iterating does not break the loop.
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        internal override Component Clone(GameObject owner)
        {
            var c = (Transform)base.Clone(owner);
            c.parentTransform = null;
            c.children = new();
            return c;
        }
    }

    public sealed partial class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new(.5f, .5f);
        public Vector2 anchorMax { get; set; } = new(.5f, .5f);
        public Vector2 pivot { get; set; } = new(.5f, .5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new(100, 100);

        private Rect ParentRect => parent is RectTransform p ? p.rect : default;

        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta + Vector2.Scale(anchorMax - anchorMin, ParentRect.size);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        // The anchor point (anchors blended by the pivot) inside the parent's box, plus anchoredPosition.
        private Vector2 AnchorPoint => ParentRect.min + Vector2.Scale(ParentRect.size, anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot));
        public override Vector3 localPosition { get => AnchorPoint + anchoredPosition; set => anchoredPosition = (Vector2)value - AnchorPoint; }
    }
}
