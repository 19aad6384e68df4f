// Stands in for UnityEngine's value types and services: Vector2, Vector3, Rect, Mathf, Time, Canvas, Sprite,
// KeyCode and Input (per-frame key state the host presses).
namespace UnityEngine
{
    public partial struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new(0, 0);
        public static Vector2 one => new(1, 1);
        public static Vector2 Scale(Vector2 a, Vector2 b) => new(a.x * b.x, a.y * b.y);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
        public override string ToString() => $"({x}, {y})";
    }

    public partial struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 one => new(1, 1, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public partial struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }
        public float xMin => x;
        public float yMin => y;
        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 min => new(x, y);
        public Vector2 size => new(width, height);
        public Vector2 center => new(x + width / 2, y + height / 2);
    }

    public static partial class Mathf
    {
        public static float Min(float a, float b) => a < b ? a : b;
    }

    // Advanced only by StandInLoop.Frame.
    public static partial class Time
    {
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Unlike Unity, where this is wall-clock time, it grows only by the seconds passed to each
        /// Frame.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        internal static void Advance(float seconds)
        {
            unscaledDeltaTime = seconds;
            unscaledTime += seconds;
            realtimeSinceStartup += seconds;
            frameCount++;
        }
    }

    public partial class Sprite : Object { }

    public sealed partial class Canvas : Behaviour
    {
        internal override bool NeedsRect => true;
        // The outermost canvas above (or at) this one.
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform? t = transform.parent; t is not null; t = t.parent)
                    if (t.gameObject.GetComponent<Canvas>() is Canvas outer) root = outer;
                return root;
            }
        }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete, Insert, Home, End, PageUp, PageDown,
        UpArrow, DownArrow, LeftArrow, RightArrow, KeypadEnter,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt
    }

    public static partial class Input
    {
        private static readonly HashSet<KeyCode> down = new();

        // Host side: the keys are down (and held) during the next frame.
        public static void Press(params KeyCode[] keys) => down.UnionWith(keys);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        /// <summary>
        /// Because EndFrame clears the set, this is true only in the frame after Press. In Unity,
        /// GetKey stays true for as long as the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) => down.Contains(key);
        internal static void EndFrame() => down.Clear();
    }
}
