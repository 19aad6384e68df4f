/*
 * Runs every frame while the start menu is active and input is allowed. It gathers the state of
 * the beacon panel, its active dialog, the save offer and any pending auto-join wait, then asks
 * MenuBack.Decide what one Escape press should do. It carries out that single action.
 */
using BepInEx.Configuration;
using ZalraRia.Beacon.Joining;
using ZalraRia.Cyribex.Crucible;
using ZalraRia.Cyribex.Crucible.UI;
using UnityEngine;

namespace ZalraRia.Beacon.Runtime
{
    /// <summary>Escape backs away one layer per press, highest first; whether an open field is being typed is remembered a frame late, because releasing a double-click leaves the game's input field first.</summary>
    internal static class BeaconMenuBack
    {
        private static readonly KeyboardShortcut EscapeKey = new KeyboardShortcut(KeyCode.Escape);
        /// <summary>
        /// Typing state from the previous tick, passed on as TypedLastFrame; it is cleared whenever
        /// the menu is inactive, so an old value does not carry into a later visit.
        /// </summary>
        private static bool typedLastFrame;

        public static void Tick()
        {
            if (!Plugin.Ready || Game.instance != null || FejdStartup.instance == null || !CyribexHeadless.AllowsInput)
            {
                typedLastFrame = false;
                return;
            }
            // Escape is read only when no field is being typed in, so a press inside a field stays
            // with that field.
            bool typing = CyribexInput.Typing || KitTextField.Typing;
            bool open = BeaconPanel.Window?.IsOpen ?? false;
            // A dialog counts only while the beacon panel is open.
            KitAlmanacDialog dialog = open ? KitAlmanacDialog.Active : null;
            MenuBackState input = new MenuBackState
            {
                Escape = !typing && CyribexInput.Pressed(EscapeKey, InputContext.Menu), Typing = typing, TypedLastFrame = typedLastFrame,
                DialogOpen = dialog != null, DialogTyping = dialog?.TypingField?.Invoke() ?? false,
                SaveOfferOpen = BeaconSaveOffer.Showing, PanelOpen = open, WaitPending = BeaconAutoJoin.Waiting,
            };
            // Saved after the input is built, so this frame's decision sees the previous frame's
            // value, which also includes typing inside a dialog.
            typedLastFrame = typing || input.DialogTyping;
            switch (MenuBack.Decide(input))
            {
                case MenuBackAction.CloseDialog: dialog.Dispose(); break;
                case MenuBackAction.DeclineSaveOffer: BeaconSaveOffer.Reset(); break;
                case MenuBackAction.ClosePanel: BeaconPanel.Reset(); break;
                case MenuBackAction.CancelWait: BeaconAutoJoin.Cancel(Plugin.Log); break;
            }
        }
    }
}
