using System;
using ZalraRia.Beacon.Servers;
using ZalraRia.Cyribex.Crucible.UI;
using UnityEngine;
using UnityEngine.UI;

namespace ZalraRia.Beacon.Runtime;

/// <summary>
/// The offer to save a password the player typed for an unsaved address that got in. It is held
/// until the start menu can show it, and the password stays redacted until the offer is dropped or
/// its save has finished.
/// </summary>
internal static class BeaconSaveOffer
{
    private static ServerAddress target;
    private static string secret;
    private static KitWindow window;
    private static Button save;
    private static IDisposable operation;

    public static bool Showing => window?.IsOpen == true;

    public static void Offer(ServerAddress address, string password)
    {
        if (address == null || string.IsNullOrEmpty(password)) return;
        // Only one offer at a time: a newer one replaces it.
        Reset();
        target = address;
        secret = password;
        BeaconSecrets.Redactor.Track(password);
    }

    public static void Tick()
    {
        // Nothing held, or an accepted offer waiting for its save.
        if (target == null || operation != null) return;
        if (!BeaconJoin.Active) { Reset(); return; }
        // Shown on the start menu only; an offer made in the world waits for the return.
        if (Game.instance != null || FejdStartup.instance == null) { Close(); return; }
        if (window == null) Show();
        // Saving adds to the list, which an import or a read-only list holds off.
        else if (save != null) save.interactable = !BeaconImportSecrets.Busy && BeaconServers.Writable;
    }

    private static void Show()
    {
        Canvas main = FejdStartup.instance.m_mainMenu?.GetComponentInParent<Canvas>(true)?.rootCanvas;
        if (main == null) return;
        window = KitWindow.Create("Beacon_SaveOffer", new Vector2(540f, 150f), main.transform, false, false);
        if (window == null) return;
        KitAlmanacDialog.Label(window.Panel, "Message", BeaconText.Format("offer_save", target.ToString()),
            new Vector2(20f, -12f), new Vector2(500f, 64f));
        save = KitButton.Create(window.Panel, "OfferSave", BeaconPanel.Ui("save"), Accept, new Vector2(20f, -96f), new Vector2(240f, 36f));
        BeaconPanel.Tip(save.gameObject, "save", BeaconText.Text("ui_help_save_password"));
        window.Focusable(save, 0, 0);
        Button decline = KitButton.Create(window.Panel, "OfferDecline", BeaconPanel.Ui("cancel"), Reset, new Vector2(280f, -96f), new Vector2(240f, 36f));
        BeaconPanel.Tip(decline.gameObject, "cancel");
        window.Focusable(decline, 1, 0);
        // Closing the window any other way declines.
        window.Closed += Reset;
        window.Open();
    }

    private static void Accept()
    {
        if (target == null || operation != null || BeaconImportSecrets.Busy || Plugin.Log == null) return;
        ServerAddress address = target;
        string password = secret;
        string failure = null;
        // The address is saved as a server named after itself, unless an entry for it appeared
        // meanwhile.
        if (BeaconServers.List.Find(address) == null)
        {
            try
            {
                if (!BeaconServers.Amend(list => list.Add(address.ToString(), address, Array.Empty<ServerAddress>()), Plugin.Log))
                    failure = "write_failed";
            }
            catch (Exception exception)
            {
                Plugin.Log.Warning("Beacon server edit rejected: " + exception.GetType().Name);
                failure = "invalid";
            }
        }
        ServerEntry entry = BeaconServers.List.Find(address);
        if (failure != null || entry == null) { Announce(BeaconPanel.Ui(failure ?? "invalid")); Reset(); return; }
        Close();
        operation = BeaconSecretActions.Run(cancel => BeaconSecretActions.Store(entry.SecretRef, password, cancel), saved =>
        {
            Announce(saved ? BeaconText.Format("password_saved", entry.Name) : BeaconText.Text("secret_store_failed"));
            Reset();
        }, () => { Announce(BeaconText.Text("secret_store_failed")); Reset(); });
    }

    private static void Announce(string text)
    {
        if (Plugin.Log != null) BeaconText.Centre(BeaconSecrets.Redactor.Clean(text), Plugin.Log);
    }

    /// <summary>Takes the window down and keeps the offer.</summary>
    private static void Close()
    {
        KitWindow open = window;
        window = null;
        save = null;
        // Unhooked first so closing here does not decline.
        if (open != null) { open.Closed -= Reset; open.Close(); open.Destroy(); }
    }

    public static void Reset()
    {
        operation?.Dispose();
        operation = null;
        Close();
        BeaconSecrets.Redactor.Untrack(secret);
        secret = null;
        target = null;
    }
}
