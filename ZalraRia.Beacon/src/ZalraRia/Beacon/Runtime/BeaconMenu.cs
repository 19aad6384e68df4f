/*
 * Reads the main-menu state to decide when a join may start, lists the character profiles, and
 * starts a join through the menu's queued join and character start. Join checks Ready again
 * itself, so a caller's earlier check may be stale.
 */
using ZalraRia.Beacon.Servers;
using System;
using System.Collections.Generic;

namespace ZalraRia.Beacon.Runtime;

// The menu's own character list for the join flow: the target is queued in
// FejdStartup's own join data and the game's character start runs, so the
// visible UI is never bypassed.
internal static class BeaconMenu
{
    public static bool Ready
    {
        get
        {
            FejdStartup f = FejdStartup.instance;
            if (f == null || Game.instance != null) return false;
            bool atMenu = f.m_mainMenu?.activeInHierarchy == true
                || f.m_serverListPanel?.activeInHierarchy == true;
            if (!atMenu || CinematicsManager.IsStartedPlaying()) return false;
            // An already queued join or a pending invite takes precedence, so nothing new is
            // started.
            if (f.m_queuedJoinServer.IsValid || MatchmakingManager.HasPendingInvite())
                return false;
            return f.m_profiles != null && f.m_profiles.Count > 0;
        }
    }

    public static (IReadOnlyList<string> names, IReadOnlyList<string> files, int selected)
        Characters()
    {
        var names = new List<string>();
        var files = new List<string>();
        FejdStartup f = FejdStartup.instance;
        // Without profiles, both lists are empty and the selection is -1.
        if (f?.m_profiles == null) return (names, files, -1);
        foreach (PlayerProfile p in f.m_profiles)
        {
            names.Add(p.GetName() ?? "");
            files.Add(p.GetFilename() ?? "");
        }
        return (names, files, f.m_profileIndex);
    }

    public static bool Join(ServerAddress address, int? character = null)
    {
        if (!Ready || !BeaconJoin.TryJoinData(address, out ServerJoinData data)) return false;
        FejdStartup f = FejdStartup.instance;
        // Example: with three profiles and no character given, the menu's current index is kept; a
        // character of 3 or -1 is refused.
        int index = character ?? f.m_profileIndex;
        if (index < 0 || index >= f.m_profiles.Count) return false;
        if (f.m_connectionFailedPanel != null) f.m_connectionFailedPanel.SetActive(false);
        f.m_profileIndex = index;
        f.m_queuedJoinServer = data;
        f.OnCharacterStart();
        return true;
    }
}
