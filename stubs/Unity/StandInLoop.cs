// Stands in for the engine's player loop (host side): one call is one frame of Start/Update calls.
using System.Reflection;

namespace UnityEngine
{
    public static partial class StandInLoop
    {
        internal static readonly List<MonoBehaviour> behaviours = new();
        private static readonly Dictionary<(Type, string), MethodInfo?> methods = new();

        // Advances Time, runs Start (once) then Update on every live enabled behaviour, clears the
        // frame's input and destroys what was destroyed during the frame.
        public static void Frame(float seconds = 1f / 60f)
        {
            Time.Advance(seconds);
            MonoBehaviour[] current = behaviours.ToArray();
            foreach (MonoBehaviour b in current)
                if (b && b.isActiveAndEnabled && !b.started) { b.started = true; Call(b, "Start"); }
            foreach (MonoBehaviour b in current)
                if (b && b.isActiveAndEnabled && b.started) Call(b, "Update");
            Input.EndFrame();
            Object.FlushDestroyed();
        }

        // Like the engine, an exception in one behaviour is logged and the others still run.
        internal static void Call(MonoBehaviour behaviour, string name)
        {
            Type type = behaviour.GetType();
            if (!methods.TryGetValue((type, name), out MethodInfo? method))
            {
                for (Type? t = type; t is not null && method is null; t = t.BaseType)
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[(type, name)] = method;
            }
            try { method?.Invoke(behaviour, null); }
            catch (TargetInvocationException e) { System.Console.Error.WriteLine($"Exception in {type.Name}.{name}: {e.InnerException}"); }
        }
    }
}
