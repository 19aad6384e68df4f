// Stands in for the Crucible library (ZalraRia.Cyribex.Crucible): input read through the engine's Input, with typing and pad state.
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;

namespace ZalraRia.Cyribex.Crucible
{
    public enum InputContext { Menu }

    public enum PadButton { DpadUp, DpadDown }

    public static partial class CyribexInput
    {
        private static readonly Dictionary<PadButton, int> padFrames = new Dictionary<PadButton, int>();
        private static readonly Dictionary<PadButton, int> consumedFrames = new Dictionary<PadButton, int>();

        // Typing anywhere: a focused text field of the kit, the game's console or its password prompt.
        public static bool Typing => GameObject.Roots.Any(root => root.GetComponentsInChildren<TMP_InputField>().Any(input => input.isFocused));

        // A menu press counts only while nothing is being typed.
        public static bool Pressed(KeyboardShortcut shortcut, InputContext context) => !Typing && shortcut.IsDown();

        public static bool Pressed(ConfigEntry<KeyboardShortcut> shortcut, InputContext context) => Pressed(shortcut.Value, context);

        // Host side: the pad button goes down during the next frame.
        public static void PressPad(PadButton button) => padFrames[button] = Time.frameCount + 1;

        public static bool PadDown(PadButton button) =>
            padFrames.TryGetValue(button, out int frame) && frame == Time.frameCount &&
            !(consumedFrames.TryGetValue(button, out int consumed) && consumed == frame);

        // Later readers of this frame no longer see the press.
        public static void PadConsume(PadButton button) => consumedFrames[button] = Time.frameCount;
    }

    /// <summary>The input service under the library's older name.</summary>
    public static partial class MeadworksInput
    {
        public static bool Typing => CyribexInput.Typing;
        public static bool Pressed(ConfigEntry<KeyboardShortcut> shortcut, InputContext context) => CyribexInput.Pressed(shortcut, context);
        public static bool PadDown(PadButton button) => CyribexInput.PadDown(button);
        public static void PadConsume(PadButton button) => CyribexInput.PadConsume(button);
    }
}
