using System;
using ZalraRia.Cyribex.Crucible.UI;
using UnityEngine;
using UnityEngine.UI;

namespace ZalraRia.Beacon.Runtime;

internal static partial class BeaconPanel
{
    private static KitAlmanacDialog? confirm;

    /// <summary>
    /// Asks before a removal or forget: a dialog over the panel with the message and confirm and
    /// cancel buttons. Escape disposes it like any panel dialog (BeaconMenuBack), which cancels.
    /// </summary>
    internal static void Confirm(string message, Action onConfirm)
    {
        CloseConfirm();
        if (window is null) return;
        KitAlmanacDialog? dialog = KitAlmanacDialog.Create(window, Ui("confirm"), new Vector2(560, 220));
        if (dialog is null) return;
        confirm = dialog;
        dialog.Dim();
        // The message carries entry names the player typed, so it is never read as markup.
        KitAlmanacDialog.Label(dialog.Panel, "Message", message, new(20, -56), new(520, 84), 18).richText = false;
        // The dialog closes before the action runs, so the action may open another.
        Button yes = KitButton.Create(dialog.Panel, "Confirm", Ui("confirm"), () => { CloseConfirm(); onConfirm(); },
            new(20, -160), new(250, 38));
        Button no = KitButton.Create(dialog.Panel, "Cancel", Ui("cancel"), CloseConfirm, new(290, -160), new(250, 38));
        Tip(yes.gameObject, "confirm", message);
        Tip(no.gameObject, "cancel");
        dialog.Window.Focusable(yes, 0, 0);
        dialog.Window.Focusable(no, 1, 0);
        dialog.Closed += ConfirmClosed;
    }

    private static void ConfirmClosed() => confirm = null;

    private static void CloseConfirm()
    {
        KitAlmanacDialog? open = confirm;
        confirm = null;
        if (open is null) return;
        // Unhooked first so disposing does not re-enter.
        open.Closed -= ConfirmClosed;
        open.Dispose();
    }
}
