/*
 * Shows a centred main-menu card listing auto-join progress lines, with a Cancel button; pressing
 * Cancel or closing the card calls BeaconAutoJoin.Cancel. Show builds the window lazily on the
 * menu's root canvas. After that it only rewrites the label when the formatted text changes or the
 * card was closed. Remove unhooks, closes and destroys the card.
 */
using ZalraRia.Beacon.Joining;
using ZalraRia.Cyribex.Crucible;
using ZalraRia.Cyribex.Crucible.UI;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZalraRia.Beacon.Runtime;

internal static class BeaconJoinCard
{
    private const float Width = 420f;

    private static KitWindow card;
    private static TMP_Text text;
    private static string shown = "";

    public static void Show(IReadOnlyList<CardLine> lines)
    {
        // Dedicated server: no prompt card.
        if (!CyribexHeadless.AllowsUi) return;
        string body = string.Join("\n", lines.Select(l => BeaconText.Format(l.Key, l.Arguments.ToArray())));
        // A card whose panel was destroyed is rebuilt, and Remove first clears whatever remains of
        // it.
        if (card == null || card.Panel == null || text == null)
        {
            Remove();
            // The main menu's root canvas.
            Canvas menu = FejdStartup.instance?.m_mainMenu?.GetComponentInParent<Canvas>()
                                               ?.rootCanvas;
            // Without a main-menu canvas no card is built; the next Show tries again.
            if (menu == null) return;
            card = KitWindow.Create("BeaconJoinCard", new Vector2(Width, 220f),
                menu.transform, false, false);
            if (card == null) return;
            text = KitAlmanacDialog.Label(card.Panel, "Lines", body,
                new Vector2(20f, -20f), new Vector2(Width - 40f, 120f), 18f);
            text.alignment = TextAlignmentOptions.Center;
            Button cancel = KitButton.Create(card.Panel, "Cancel",
                BeaconPanel.Ui("cancel"),
                () => BeaconAutoJoin.Cancel(Plugin.Log),
                new Vector2(100f, -160f), new Vector2(220f, 38f));
            card.Focusable(cancel, 0, 0);
            BeaconPanel.Tip(cancel.gameObject, "cancel",
                BeaconText.Text("card_cancel_hint"));
            // Closing the window by any means cancels the join; Remove unsubscribes first so its
            // own Close does not trigger a cancel.
            card.Closed += Cancel;
            card.Open();
            // Cleared so the first text assignment below always happens.
            shown = "";
        }
        if (body == shown && card.IsOpen) return;
        text.text = body;
        shown = body;
        card.Open();
    }

    private static void Cancel() => BeaconAutoJoin.Cancel(Plugin.Log);

    public static void Remove()
    {
        if (card != null)
        {
            card.Closed -= Cancel;
            card.Close();
            card.Destroy();
        }
        card = null;
        text = null;
        shown = "";
    }
}
