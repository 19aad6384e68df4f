/*
 * Runs a start-screen window that lists saved servers and edits them. Tick polls every frame: it
 * handles the toggle shortcut and d-pad selection, and every quarter second it compares a snapshot
 * of list identity, revision, secret backend, language text and password-presence bits to decide
 * whether to rebuild the rows. Open builds the window, row list and button grid, hides the main
 * menu and starts a background secret refresh that sets refreshNow when it finishes. Selection is
 * kept as a SecretRef in static state. Edits go through Amend. ResetWindow tears everything down
 * and restores the hidden menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using ZalraRia.Beacon.Config;
using ZalraRia.Beacon.Secrets;
using ZalraRia.Beacon.Servers;
using ZalraRia.Cyribex.Crucible;
using ZalraRia.Cyribex.Crucible.UI;
using UnityEngine;
using UnityEngine.UI;

namespace ZalraRia.Beacon.Runtime;

/// <summary>Small fixed Crucible panel for the saved server list.</summary>
internal static partial class BeaconPanel
{
    internal static readonly Vector2 Size = new(780, 610);
    private static KitWindow? window;
    private static KitVirtualList? list;
    private static TMPro.TMP_Text? status;
    private static TMPro.TMP_Text? storage;
    /// <summary>
    /// Holds the selected entry's SecretRef rather than an index, so the selection survives
    /// reordering; Selected resolves it against the current list and gives null when nothing
    /// matches.
    /// </summary>
    private static string? selected;
    private static ServerList? seenList;
    private static SecretBackend seenBackend;
    /// <summary>
    /// When set, the next poll rebuilds the rows whatever the snapshot says; it starts true so the
    /// first poll always rebuilds.
    /// </summary>
    private static bool refreshNow = true;
    private static int seenRevision = -1;
    private static string seenLanguage = "";
    private static int seenSecrets = int.MinValue;
    /// <summary>
    /// Bumped on each Refresh and handed to SetRows, so every rebuild carries a new number.
    /// </summary>
    private static long revision;
    private static IDisposable? refresh;
    private static float nextRefresh;
    private static UnityEngine.GameObject? hiddenMenu;
    /// <summary>
    /// Filled by Add and cleared by ResetWindow; RefreshControls uses them to gate which buttons
    /// are interactable.
    /// </summary>
    private static readonly List<Button> selectedActions = [];
    private static readonly List<Button> busyActions = [];
    /// <summary>
    /// Localized heading captured at Open; Tick compares it with the current text to spot a
    /// language change.
    /// </summary>
    private static string title = "";
    internal static string Ui(string key) => BeaconText.Text("ui_" + key);
    internal static KitWindow? Window => window;
    internal static ServerEntry? Selected => BeaconServers.List.Entries.FirstOrDefault(e => e.SecretRef == selected);

    public static void Tick()
    {
        // Keeps the panel closed unless the plugin is ready and the start screen is showing
        // without a running game.
        if (!Plugin.Ready || Game.instance != null || FejdStartup.instance == null)
        {
            Reset();
            return;
        }

        // Keeps the injected menu button alive even while the panel is closed.
        BeaconPanelMenu.Tick();

        ConfigEntry<KeyboardShortcut>? shortcut = Plugin.Settings?.Shortcut(BeaconSettings.General.PanelKey);
        if (shortcut is not null && MeadworksInput.Pressed(shortcut, InputContext.Menu))
        {
            if (window?.IsOpen == true) Reset(); else Open();
        }

        if (window?.IsOpen != true) return;
        list?.Tick();
        // A changed localized title means the language switched, so the window is rebuilt with new
        // labels; this is skipped while a dialog is active so that dialog is not torn down
        // mid-use.
        if (title != Ui("servers") && KitAlmanacDialog.Active is null)
        {
            Open();
            return;
        }
        if (!MeadworksInput.Typing && KitAlmanacDialog.Active is null)
        {
            if (MeadworksInput.PadDown(PadButton.DpadUp))
            {
                MeadworksInput.PadConsume(PadButton.DpadUp);
                SelectOffset(-1);
            }

            if (MeadworksInput.PadDown(PadButton.DpadDown))
            {
                MeadworksInput.PadConsume(PadButton.DpadDown);
                SelectOffset(1);
            }
        }

        // Throttled to four checks a second on unscaled time, so it keeps working when the game's
        // time scale is zero.
        if (Time.unscaledTime < nextRefresh) return;
        nextRefresh = Time.unscaledTime + .25f;
        ServerList current = BeaconServers.List;
        SecretBackend backend = BeaconSecrets.Store.Backend;
        string language = BeaconText.Text("ui_servers");
        int secrets = SecretBits(current);
        // Cheap path when nothing changed: only the button states and the pending-import message
        // are refreshed.
        if (!refreshNow && ReferenceEquals(seenList, current) && seenRevision == current.Revision
            && seenBackend == backend && seenLanguage == language && seenSecrets == secrets)
        {
            RefreshControls();
            if (BeaconImportSecrets.Busy) Message(BeaconText.Text("import_password_pending"));
            return;
        }

        // The snapshot is stored before rebuilding so the next poll compares against this state.
        refreshNow = false; seenList = current; seenRevision = current.Revision;
        seenBackend = backend; seenLanguage = language; seenSecrets = secrets;
        Refresh();
        RefreshControls();
        if (BeaconImportSecrets.Busy) Message(BeaconText.Text("import_password_pending"));
    }

    public static void Open()
    {
        // Same guard as Tick, plus the Crucible UI must be active.
        if (!Plugin.Ready || FejdStartup.instance == null || Game.instance != null || !CrucibleUiPlugin.Active) return;
        BeaconAutoJoin.Cancel(Plugin.Log);
        // Any earlier window is torn down first, so reopening from the shortcut or after a
        // language change never leaves two windows.
        ResetWindow();
        Canvas? canvas = FejdStartup.instance.m_mainMenu?.GetComponentInParent<Canvas>(true)?.rootCanvas;
        if (canvas == null) return;
        window = KitWindow.Create("Beacon_Servers", Size, canvas.transform, false);
        if (window is null) return;
        title = Ui("servers");
        TMPro.TMP_Text heading = KitAlmanacDialog.Label(window.Panel, "Title", title, new(20, -14), new(740, 30), 22);
        if (KitCanvas.Heading != null) heading.font = KitCanvas.Heading;
        storage = KitAlmanacDialog.Label(window.Panel, "Storage", "", new(20, -50), new(740, 42), 16);
        // Row objects start as empty RectTransforms; their content is built by each KitVirtualRow
        // binder in Refresh.
        list = KitVirtualList.Create(window.Panel, "Servers", new(740, 340), parent =>
        {
            GameObject item = new("Server", typeof(RectTransform));
            item.transform.SetParent(parent, false);
            return (RectTransform)item.transform;
        });
        if (list is not null) KitAlmanacDialog.Place(list.Root, new(20, -96), new(740, 340));
        // The last arguments are grid column and row, and true marks actions that need a selected
        // entry.
        Add("previous", () => SelectOffset(-1), 0, 0);
        Add("next", () => SelectOffset(1), 1, 0);
        Add("add", () => BeaconEditor.Open(null), 2, 0);
        Add("edit", () => { if (Selected is not null) BeaconEditor.Open(Selected); }, 3, 0, true);
        Add("join", Join, 4, 0);
        Add("remove", Remove, 0, 1, true);
        Add("up", () => Move(-1), 1, 1, true);
        Add("down", () => Move(1), 2, 1, true);
        Add("default", SetDefault, 3, 1, true);
        Add("close", Reset, 4, 1);
        Add("forget", () => Forget(false), 0, 2, true);
        Add("forget_all", () => Forget(true), 1, 2);
        status = KitAlmanacDialog.Label(window.Panel, "Status", "", new(470, -546), new(290, 48), 14);
        // Closing through the window itself also runs Reset; ResetWindow unhooks this before
        // calling Close so Reset is not re-entered.
        window.Closed += Reset;
        window.Open();
        refreshNow = true;
        Refresh();
        HideMenu();
        // On success the refresh only sets refreshNow, and the next poll rebuilds with the new
        // store state; the handle is kept so ResetWindow can dispose it.
        refresh = BeaconSecretActions.Run(BeaconSecretActions.Refresh, _ => { refreshNow = true; }, () =>
        { Message(BeaconText.Text("secret_store_failed")); });
    }

    /// <summary>
    /// Places buttons on a grid: column x sits at 20+150x and row y at -450-48y, so forget_all at
    /// (1,2) lands at (170,-546). Focus rows are offset by 1000 so buttons order after the list
    /// rows, which use row+1. Every key except previous, next and close joins busyActions.
    /// </summary>
    private static void Add(string key, Action action, int x, int y, bool needsSelection = false)
    {
        Button button = KitButton.Create(window!.Panel, key, Ui(key), action,
            new Vector2(20 + x * 150, -450 - y * 48), new Vector2(140, 38));
        window.Focusable(button, x, y + 1000);
        Tip(button.gameObject, key);
        if (needsSelection) selectedActions.Add(button);
        if (key is not ("previous" or "next" or "close")) busyActions.Add(button);
    }

    private static void Refresh()
    {
        if (window is null || list is null) return;
        // Falls back to the first entry when the stored selection is gone; this stays null on an
        // empty list.
        if (Selected is null) selected = BeaconServers.List.Entries.FirstOrDefault()?.SecretRef;
        storage!.text = BeaconText.Text(SecretStores.StorageLineKey(BeaconSecrets.Store.Backend));
        List<KitVirtualRow> rows = [];
        for (int index = 0; index < BeaconServers.List.Count; index++)
        {
            ServerEntry entry = BeaconServers.List.Entries[index];
            // The index is copied so each row's closure keeps its own value.
            int row = index;
            rows.Add(new KitVirtualRow(entry.SecretRef, 66, rect =>
            {
                // Row rects are reused, so the binder retires the old children before building new
                // ones.
                foreach (Transform old in rect) KitUnity.Retire(old.gameObject);
                string text = (selected == entry.SecretRef ? "> " : "") + entry.Name + "\n" + entry.Address + "  " +
                    BeaconText.Format("ui_alias_count", entry.Aliases.Count);
                // Clicking a row selects it and rebuilds at once so the "> " marker moves.
                Button button = KitButton.Create(rect, "Select", text, () => { selected = entry.SecretRef; refreshNow = true; Refresh(); }, new(0, -2), new(600, 60));
                Tip(button.gameObject, "select", BeaconText.Text("ui_help_select") + "\n" + entry.Name + "\n" + entry.Address);
                TMPro.TMP_Text? label = button.GetComponentInChildren<TMPro.TMP_Text>(true);
                if (label != null)
                {
                    // Rich text is off so names and addresses show literally instead of being
                    // parsed as tags.
                    label.richText = false;
                    label.textWrappingMode = TMPro.TextWrappingModes.Normal;
                }
                window.Focusable(button, 0, row + 1);
                if (entry.IsDefault)
                {
                    KitIconButton defaultIcon = KitIconButton.Create(rect, "Default", KitGlyph.Star, new(610, -14), 30, null);
                    defaultIcon.SetUsable(false);
                    defaultIcon.Tooltip(Ui("default"), Ui("default"));
                }

                if (BeaconSecrets.Store.Contains(entry.SecretRef))
                {
                    // The Lock glyph is looked up by name; if KitGlyph has no such member, a text
                    // label is shown instead.
                    if (Enum.TryParse("Lock", out KitGlyph glyph))
                    {
                        KitIconButton stored = KitIconButton.Create(rect, "Stored", glyph, new(660, -14), 30, null);
                        stored.SetUsable(false);
                        stored.Tooltip(Ui("password"), Ui("stored"));
                    }
                    else
                    {
                        KitAlmanacDialog.Label(rect, "Stored", Ui("stored"), new(648, -13), new(80, 44), 13);
                    }
                }
            }, rect =>
            {
                // The unbinder drops the row's selectables from window focus when the row is
                // recycled.
                foreach (Selectable selectable in rect.GetComponentsInChildren<Selectable>(true)) window?.Unfocusable(selectable);
            }));
        }

        list.SetRows(rows, ++revision);
        RefreshControls();
        // Status priority is read-only, then empty, then join unavailable; otherwise only a
        // leftover "empty" message is cleared.
        if (!BeaconServers.Writable) Message(Ui("read_only")); else if (BeaconServers.List.Count == 0) Message(Ui("empty"));
        else if (!BeaconJoin.Active) Message(Ui("step_aside"));
        else if (status?.text == Ui("empty")) Message("");
    }

    /// <summary>
    /// Folds the entry count and each entry's stored-password flag into one number, using value*31
    /// + flag per entry. For two entries with only the first stored: 2*31+1 = 63, then 63*31+0 =
    /// 1953.
    /// </summary>
    private static int SecretBits(ServerList list)
    {
        IReadOnlyList<ServerEntry> servers = list.Entries;
        ISecretStore store = BeaconSecrets.Store;
        int value = servers.Count;
        for (int index = 0; index < servers.Count; index++) value = value * 31 + (store.Contains(servers[index].SecretRef) ? 1 : 0);
        return value;
    }

    private static void RefreshControls()
    {
        foreach (Button? button in busyActions)
        {
            if (button == null) continue;
            // Join is not in selectedActions but still needs a selected entry.
            bool needsSelection = selectedActions.Contains(button) || button.name == "join";
            // All actions except join and the two forget actions change the list file and need it
            // writable; the forget actions only touch the secret store.
            bool writing = button.name is not "join" and not "forget" and not "forget_all";
            button.interactable = !BeaconImportSecrets.Busy && (!needsSelection || Selected is not null) && (!writing || BeaconServers.Writable) && (button.name != "join" || BeaconJoin.Active);
        }
    }

    private static void SelectOffset(int offset)
    {
        IReadOnlyList<ServerEntry> entries = BeaconServers.List.Entries;
        if (entries.Count == 0) return;
        int index = entries.ToList().FindIndex(e => e.SecretRef == selected);
        // Moves with wraparound, and a missing selection counts as index 0. With three entries at
        // index 0 and offset -1, (0-1+3)%3 = 2. With no selection and offset +1, the result is 1.
        selected = entries[(Math.Max(index, 0) + offset + entries.Count) % entries.Count].SecretRef;
        Refresh();
        list?.Focus(selected);
    }

    private static void Join()
    {
        if (BeaconImportSecrets.Busy) { Message(BeaconText.Text("import_password_pending")); return; }
        ServerEntry? server = Selected;
        if (server is null || !BeaconJoin.Active) { Message(Ui("step_aside")); return; }
        // The main menu is shown again before joining; if the join is refused it is hidden again,
        // and on success Reset closes the panel.
        ShowMenu();
        if (BeaconMenu.Join(server.Address)) Reset(); else { HideMenu(); Message(BeaconText.Text("cmd_join_not_ready")); }
    }

    private static void Move(int offset)
    {
        ServerEntry? entry = Selected;
        if (entry is null) return;
        // The index comes from the current list order, and the move is addressed by name to
        // index+offset; an exception from the move surfaces as the "invalid" message through
        // Amend.
        int index = BeaconServers.List.Entries.ToList().IndexOf(entry);
        Amend(list => list.Move(entry.Name, index + offset));
    }

    private static void SetDefault()
    {
        ServerEntry? entry = Selected;
        // Acts as a toggle: when the entry is already the default, the default is cleared.
        if (entry is not null) Amend(list => list.SetDefault(entry.IsDefault ? null : entry.Name));
    }

    private static void Remove()
    {
        ServerEntry? entry = Selected;
        if (entry is null) return;
        Confirm(BeaconText.Format("ui_remove_confirm", entry.Name), () =>
        {
            Amend(list => list.Remove(entry.Name));
        });
    }

    private static void Forget(bool all)
    {
        if (BeaconImportSecrets.Busy) { Message(BeaconText.Text("import_password_pending")); return; }
        ServerEntry? entry = Selected;
        if (!all && entry is null) return;
        // When all is false the check above guarantees entry is set, so entry! holds here.
        Confirm(all ? Ui("forget_all_confirm") : BeaconText.Format("ui_forget_confirm", entry!.Name), () =>
        {
            // Busy is checked again because an import may have started while the confirmation was
            // open.
            if (BeaconImportSecrets.Busy) { Message(BeaconText.Text("import_password_pending")); return; }
            if (all) BeaconSecretActions.Run(BeaconSecretActions.ForgetAll, count => { Message(BeaconText.Format("passwords_forgotten_all", count)); refreshNow = true; }, () => { Message(BeaconText.Text("secret_store_failed")); });
            else BeaconSecretActions.Run(cancel => BeaconSecretActions.Forget(entry!.SecretRef, cancel),
                forgotten => { Message(forgotten ? BeaconText.Format("password_forgotten", entry.Name) : BeaconText.Text("secret_store_failed")); refreshNow = true; },
                () => { Message(BeaconText.Text("secret_store_failed")); });
        });
    }

    /// <summary>
    /// Returns true only when BeaconServers accepts and stores the change. Without a log it does
    /// nothing. An exception thrown by the change is logged by type name only and shown as
    /// "invalid".
    /// </summary>
    internal static bool Amend(Action<ServerList> change)
    {
        if (BeaconImportSecrets.Busy) { Message(BeaconText.Text("import_password_pending")); return false; }
        if (Plugin.Log is null) return false;
        try
        {
            if (!BeaconServers.Amend(change, Plugin.Log))
            {
                Message(Ui("write_failed"));
                return false;
            }
        }
        catch (Exception exception)
        {
            Plugin.Log.Warning("Beacon server edit rejected: " + exception.GetType().Name);
            Message(Ui("invalid"));
            return false;
        }
        refreshNow = true;
        Refresh();
        return true;
    }

    internal static void Message(string words) { if (status != null) status.text = words; }
    /// <summary>
    /// The "select" key reuses the "servers" title for the tooltip heading.
    /// </summary>
    internal static void Tip(GameObject control, string key, string? explanation = null)
        => KitTooltip.Set(control, Ui(key == "select" ? "servers" : key), explanation ?? BeaconText.Text("ui_help_" + key));

    private static void HideMenu()
    {
        GameObject? menu = FejdStartup.instance?.m_mainMenu;
        // The menu is remembered only when this code hid it, so ShowMenu restores only what was
        // hidden here.
        if (menu != null && menu.activeSelf) { menu.SetActive(false); hiddenMenu = menu; }
    }

    private static void ShowMenu() { if (hiddenMenu != null) hiddenMenu.SetActive(true); hiddenMenu = null; }

    private static void ResetWindow()
    {
        ShowMenu();
        refresh?.Dispose();
        refresh = null;
        BeaconEditor.Reset();
        KitAlmanacDialog? dialog = KitAlmanacDialog.Active;
        // A dialog is disposed only when it belongs to this window.
        if (dialog is not null && window is not null && dialog.Window == window) dialog.Dispose();
        list?.Dispose();
        list = null;
        selectedActions.Clear();
        busyActions.Clear();
        // Fields are cleared before Close so anything reacting to the close sees the panel as
        // already gone.
        KitWindow? closing = window;
        window = null;
        storage = null;
        status = null;
        if (closing != null)
        {
            closing.Closed -= Reset;
            closing.Close();
            closing.Destroy();
        }
    }

    public static void Reset()
    {
        ResetWindow();
        BeaconPanelMenu.Reset();
        // Forces a full rebuild the next time the panel is opened.
        refreshNow = true;
    }
}
