/*
 * Mirrors Beacon library entries into the game's native favourites and reacts when the user
 * removes one. Capture and Removed run around the native removal. The entry's address becomes
 * suppressed so Sync stops re-adding it, and with RemoveEntryWithFavorite on, the removal is also
 * queued. Tick drains that queue only at the menu and then runs Sync at most every half second.
 * Undo reverses a queued deletion, and Reset clears all shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalraRia.Beacon.Config;
using ZalraRia.Beacon.Servers;
using ZalraRia.Cyribex.Crucible.UI;
using HarmonyLib;
using Jotunn.Entities;

namespace ZalraRia.Beacon.Runtime;

// Native favourites remain the runtime list, but the library decides what is
// synchronised. A user removal unsubscribes immediately; when an independent
// setting also asks for entry removal, the favourite removal must first finish.
internal static class BeaconFavorites
{
    /// <summary>
    /// Maps an entry reference to the address this class favourited for it; Sync only ever
    /// withdraws favourites recorded here.
    /// </summary>
    private static readonly Dictionary<string, ServerAddress> added = new Dictionary<string, ServerAddress>();
    /// <summary>
    /// Canonical addresses the user unfavourited; Sync will not add them back until Undo or Tick
    /// unsuppresses them.
    /// </summary>
    private static readonly HashSet<ServerAddress> suppressed = new HashSet<ServerAddress>();
    private static readonly Queue<RemovalState> deferred = new Queue<RemovalState>();
    private static readonly HashSet<string> reportedErrors = new HashSet<string>();
    /// <summary>
    /// The GUI the added map belongs to; a new ServerListGui instance clears the map and forces a
    /// sync.
    /// </summary>
    private static ServerListGui owner;
    private static float nextSync;

    internal sealed class RemovalState
    {
        internal ServerJoinData Data;
        internal ServerAddress Address;
        internal ServerAddress Canonical;
        internal string Reference;
        internal RemovalState(ServerJoinData data, ServerAddress address, ServerEntry entry)
        { Data = data; Address = address; Reference = entry.SecretRef; Canonical = entry.Address; }
    }

    /// <summary>
    /// Returns null unless the favourites tab is current, a valid row is selected and its target
    /// matches a library entry; Removed ignores null.
    /// </summary>
    internal static RemovalState Capture(ServerListGui gui)
    {
        if (!BeaconJoin.Active || gui.m_favoriteServersList == null
            || gui.m_serverLists[gui.m_currentServerList] != gui.m_favoriteServersList)
            return null;
        int selected = gui.GetSelectedServer();
        var filtered = gui.CurrentServerListFiltered;
        if (selected < 0 || selected >= filtered.Count) return null;
        ServerJoinData data = filtered[selected].m_joinData;
        ServerAddress address = BeaconJoin.TargetOf(data);
        ServerEntry entry = address == null ? null : BeaconServers.List.Find(address);
        return entry == null || address == null ? null : new RemovalState(data, address, entry);
    }

    internal static void Removed(ServerListGui gui, RemovalState state)
    {
        // A favourite that is still present means nothing was removed, so nothing is suppressed.
        if (state == null || !BeaconJoin.Active || gui.m_favoriteServersList.Contains(state.Data)) return;
        suppressed.Add(state.Canonical);
        // Comparing with true treats missing settings as off; suppression has already happened
        // either way.
        if (Plugin.Settings?.Get(BeaconSettings.General.RemoveEntryWithFavorite) != true) return;
        deferred.Enqueue(state);
    }

    public static void Tick()
    {
        if (!BeaconJoin.Active) { Reset(); return; }
        // The undo toast ticks even outside the menu.
        BeaconFavoriteUndo.Tick();
        if (Game.instance != null || BeaconImportSecrets.Busy
            || Plugin.Settings == null || Plugin.Log == null) return;
        ServerListGui gui = ServerListGui.s_instance;
        if (gui == null || gui.m_favoriteServersList == null) return;
        // Turning the setting off drops queued removals instead of applying them later.
        if (!Plugin.Settings.Get(BeaconSettings.General.RemoveEntryWithFavorite)) deferred.Clear();
        while (deferred.Count > 0)
        {
            RemovalState removal = deferred.Dequeue();
            if (gui.m_favoriteServersList.Contains(removal.Data)) { suppressed.Remove(removal.Canonical); continue; }
            // The list file is reloaded independently, so address and reference
            // are both rechecked; a replacement entry under the same reference is
            // never removed because the old address is no longer the one favourited.
            ServerEntry current = BeaconServers.List.Entries.FirstOrDefault(e => e.SecretRef == removal.Reference);
            // Example: the reference now names an entry that was re-added with another address, so
            // Canonical differs and the entry is kept.
            if (current == null || !current.Matches(removal.Address) || current.Address != removal.Canonical) continue;
            ServerRemoval undo = null;
            // The toast is shown only when Amend reports success and the lambda captured the
            // removal record; otherwise a write-failure message is shown.
            if (BeaconServers.Amend(candidate => undo = candidate.RemoveForUndo(current.Name),
                Plugin.Log) && undo != null)
                BeaconFavoriteUndo.Show(undo, removal.Address);
            else BeaconFavoriteUndo.Failure(BeaconPanel.Ui("write_failed"));
        }
        if (!ReferenceEquals(owner, gui)) { owner = gui; added.Clear(); nextSync = 0f; }
        // Unscaled time keeps the half-second throttle running whatever the time scale.
        if (UnityEngine.Time.unscaledTime < nextSync) return;
        nextSync = UnityEngine.Time.unscaledTime + .5f;
        try { Sync(gui, Plugin.Settings.Get(BeaconSettings.General.AddToFavorites)); }
        catch (Exception e) { if (reportedErrors.Add(e.GetType().Name)) Plugin.Log.Warning("Beacon favorites synchronization: " + e.GetType().Name); }
    }

    private static void Sync(ServerListGui gui, bool enabled)
    {
        LocalServerList favorites = gui.m_favoriteServersList;
        bool changed = false;
        foreach (KeyValuePair<string, ServerAddress> pair in added.ToArray())
        {
            ServerEntry entry = BeaconServers.List.Entries.FirstOrDefault(e => e.SecretRef == pair.Key);
            // A recorded favourite is withdrawn when syncing is off, its entry is gone, or its
            // address changed; the record is dropped even if the favourite itself was already
            // gone.
            if (!enabled || entry == null || entry.Address != pair.Value)
            {
                if (BeaconJoin.TryJoinData(pair.Value, out ServerJoinData data) && favorites.Contains(data))
                { favorites.Remove(data); changed = true; }
                added.Remove(pair.Key);
            }
        }
        if (enabled)
        {
            foreach (ServerEntry entry in BeaconServers.List.Entries)
            {
                // A favourite that is already present, even one the user added, is not recorded in
                // added, so Sync never withdraws it.
                if (suppressed.Contains(entry.Address)
                    || !BeaconJoin.TryJoinData(entry.Address, out ServerJoinData data)
                    || favorites.Contains(data)) continue;
                MultiBackendMatchmaking.SetServerName(data,
                    new ServerNameAtTimePoint(entry.Name, DateTime.UtcNow));
                favorites.Add(data); added[entry.SecretRef] = entry.Address; changed = true;
            }
        }
        // Refreshes and saves once per pass, not once per change.
        if (changed) Changed(gui);
    }

    private static void Changed(ServerListGui gui)
    {
        gui.m_filteredListOutdated = true; gui.SetButtonsOutdated(); ServerListGui.UpdateServerListGuiStatic();
        SaveStatusCode status = gui.m_favoriteServersList.Save(false);
        if (status != SaveStatusCode.Success && status != SaveStatusCode.NothingToSave)
            Plugin.Log?.Warning(BeaconText.Text("ui_favorite_save_failed") + " (" + status + ")");
    }

    /// <summary>
    /// Returns false without changes when joining is inactive, an import is busy, or Amend fails;
    /// on success it unsuppresses the entry, re-favourites it if absent and forces the next sync.
    /// </summary>
    internal static bool Undo(ServerRemoval removal, ServerAddress favorite)
    {
        if (!BeaconJoin.Active || BeaconImportSecrets.Busy || Plugin.Log == null) return false;
        try
        {
            if (!BeaconServers.Amend(candidate => candidate.Restore(removal),
                Plugin.Log)) return false;
            suppressed.Remove(removal.Entry.Address);
            ServerListGui gui = ServerListGui.s_instance;
            if (gui != null && gui.m_favoriteServersList != null
                && BeaconJoin.TryJoinData(favorite, out ServerJoinData data)
                && !gui.m_favoriteServersList.Contains(data))
            { gui.m_favoriteServersList.Add(data); Changed(gui); }
            nextSync = 0f; return true;
        }
        catch (Exception e) { Plugin.Log.Warning("Beacon favorite undo refused: " + e.GetType().Name); return false; }
    }

    public static void Reset()
    { owner = null; added.Clear(); suppressed.Clear(); deferred.Clear(); reportedErrors.Clear(); nextSync = 0f; BeaconFavoriteUndo.Reset(); }
}
