// Stands in for UnityEngine's object model: Object (destroyed objects compare equal to null), Component,
// Behaviour, MonoBehaviour, GameObject (tree, active flags, components) and Instantiate (clones a tree).
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        private static int nextId;
        private static readonly List<Object> doomed = new();
        private int id = ++nextId;
        internal bool destroyed;
        private string ownName = "";

        public virtual string name { get => ownName; set => ownName = value ?? ""; }

        internal static bool Alive(Object? o) => o is not null && !o.destroyed;
        public static implicit operator bool(Object? o) => Alive(o);
        public static bool operator ==(Object? a, Object? b) =>
            !Alive(a) || !Alive(b) ? !Alive(a) && !Alive(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object? a, Object? b) => !(a == b);
        public override bool Equals(object? other) => other is null || other is Object ? this == (Object?)other : false;
        public override int GetHashCode() => id;
        public override string ToString() => name;

        // Like the engine, the object goes at the end of the current frame (StandInLoop.Frame).
        public static void Destroy(Object? o) { if (Alive(o) && !doomed.Contains(o!)) doomed.Add(o!); }
        public static void DestroyImmediate(Object? o) { if (Alive(o)) o!.Release(); }
        internal static void FlushDestroyed()
        {
            while (doomed.Count > 0) { Object o = doomed[0]; doomed.RemoveAt(0); DestroyImmediate(o); }
        }
        internal virtual void Release() => destroyed = true;

        /// <summary>
        /// Unlike Unity, where worldPositionStays decides whether the clone keeps its world
        /// position under the new parent, this stub ignores that argument. Instantiating an Object
        /// that is neither a GameObject nor a Component, such as a Sprite, fails here on the cast,
        /// while Unity clones it.
        /// </summary>
        public static T Instantiate<T>(T original, Transform? parent, bool worldPositionStays = false) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            GameObject copy = GameObject.CloneTree(source, parent);
            copy.name = source.name + "(Clone)";
            if (original is GameObject) return (T)(Object)copy;
            return (T)(Object)copy.components[source.components.IndexOf((Component)(Object)original)];
        }
        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        internal Object CloneObject() { var c = (Object)MemberwiseClone(); c.id = ++nextId; c.destroyed = false; return c; }
    }

    public partial class Component : Object
    {
        [ThreadStatic] internal static GameObject? constructing;
        protected Component() { gameObject = constructing!; }

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        internal virtual bool NeedsRect => false;

        public T? GetComponent<T>() => gameObject.GetComponent<T>();
        public T? GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T? GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);

        internal override void Release()
        {
            if (destroyed) return;
            destroyed = true;
            gameObject.components.Remove(this);
            if (this is MonoBehaviour behaviour) { StandInLoop.Call(behaviour, "OnDestroy"); StandInLoop.behaviours.Remove(behaviour); }
        }

        // A copy for a cloned object; a subclass drops what must not be shared between copies.
        internal virtual Component Clone(GameObject owner) { var c = (Component)CloneObject(); c.gameObject = owner; return c; }
    }

    public partial class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal override Component Clone(GameObject owner) { var c = (MonoBehaviour)base.Clone(owner); c.started = false; return c; }
    }

    public sealed partial class GameObject : Object
    {
        private static readonly List<GameObject> live = new();
        internal readonly List<Component> components = new();
        private bool active = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            Attach(Array.Exists(components, typeof(RectTransform).IsAssignableFrom) ? new RectTransform() : new Transform());
            foreach (Type type in components) if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }
        private GameObject(string name, bool bare) { this.name = name; live.Add(this); }

        // Host side: the objects with no parent, in creation order.
        public static IReadOnlyList<GameObject> Roots => live.Where(g => g.transform.parent is null).ToList();

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes here, whereas Unity also sends OnEnable or OnDisable to the
        /// behaviours that become active or inactive in the hierarchy.
        /// </summary>
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            Component component = Attach(Create(type));
            if (component.NeedsRect && transform is not RectTransform) ReplaceTransform(new RectTransform());
            // Awake runs here even when the object is inactive in the hierarchy, whereas Unity
            // waits until the object first becomes active. This stub sends no OnEnable.
            if (component is MonoBehaviour behaviour) { StandInLoop.behaviours.Add(behaviour); StandInLoop.Call(behaviour, "Awake"); }
            return component;
        }

        private Component Create(Type type)
        {
            GameObject? outer = Component.constructing;
            Component.constructing = this;
            try { return (Component)Activator.CreateInstance(type, true)!; }
            catch (TargetInvocationException e) when (e.InnerException != null) { throw e.InnerException; }
            finally { Component.constructing = outer; }
        }

        private Component Attach(Component component) { component.gameObject = this; components.Add(component); return component; }

        private void ReplaceTransform(RectTransform rect)
        {
            Transform old = transform;
            rect.gameObject = this;
            components[0] = rect;
            Transform? parent = old.parent;
            old.SetParent(null);
            foreach (Transform child in old.children.ToArray()) child.SetParent(rect);
            rect.SetParent(parent);
        }

        public T? GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T? GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }
        private static void Collect<T>(GameObject g, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !g.activeInHierarchy) return;
            found.AddRange(g.components.OfType<T>());
            foreach (Transform child in g.transform.children) Collect(child.gameObject, includeInactive, found);
        }
        public T? GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform? t = transform; t is not null; t = t.parent)
                if ((includeInactive || t.gameObject.activeInHierarchy) && t.gameObject.GetComponent<T>() is T found) return found;
            return default;
        }

        internal override void Release()
        {
            if (destroyed) return;
            foreach (Transform child in transform.children.ToArray()) child.gameObject.Release();
            foreach (Component component in components.ToArray().Reverse()) if (component is not Transform) component.Release();
            transform.SetParent(null);
            transform.destroyed = true;
            destroyed = true;
            live.Remove(this);
        }

        internal static GameObject CloneTree(GameObject source, Transform? parent)
        {
            var copy = new GameObject(source.name, true) { active = source.active };
            foreach (Component component in source.components)
            {
                Component clone = copy.Attach(component.Clone(copy));
                // As in AddComponent, Awake runs even if the copy or its parent is inactive, which
                // Unity does not do.
                if (clone is MonoBehaviour behaviour) { StandInLoop.behaviours.Add(behaviour); StandInLoop.Call(behaviour, "Awake"); }
            }
            copy.transform.SetParent(parent);
            foreach (Transform child in source.transform.children) CloneTree(child.gameObject, copy.transform);
            return copy;
        }
    }
}
