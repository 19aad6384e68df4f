// Stands in for what spans the stand-ins (host side): the game's launch line, the connected server's answers when the
// game enters its world (Crucible's client session, Jotunn's configuration sync) and the end of the game's process.
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Jotunn.Managers;
using UnityEngine;
using ZalraRia.Cyribex.Crucible;

public partial class FejdStartup
{
    // Host side: "+connect <address>" queues the join that Start makes; "+password <text>" is sent when the server asks.
    public void ReadLaunchLine(IReadOnlyList<string> args)
    {
        for (int i = 0; i + 1 < args.Count; i++)
        {
            if (args[i] == "+connect" && ServerJoinData.TryParse(args[i + 1], out ServerJoinData data)) m_queuedJoinServer = data;
            else if (args[i] == "+password") ServerPassword = args[i + 1];
        }
    }
}

public sealed partial class StandInServer
{
    private static long worlds;

    // False: the server runs Beacon with reconnects refused, its setting reaching clients through Jotunn's sync.
    public bool AllowReconnect { get; set; } = true;

    // The game entered the server's world: Crucible's client session begins and the server (no Crucible there) answers.
    internal static void GameStarted()
    {
        StandInServer? server = ZNet.instance?.m_serverRpc?.Server;
        if (server == null) return;
        worlds++;
        ZalraRia.Cyribex.Crucible.Plugin.BeginSession(SessionRole.Client, server.Address + "#" + worlds, worlds);
        CyribexAuthority.Receive(ServerCrucible.Absent, new Dictionary<string, ServerProduct>());
        if (!server.AllowReconnect) SynchronizationManager.ReceiveServerValue("com.cyribex.beacon", "Server", "AllowReconnect", "false");
    }

    internal static void Clear() => servers.Clear();

    internal static void GameEnded()
    {
        SynchronizationManager.RestoreLocalValues();
        ZalraRia.Cyribex.Crucible.Plugin.EndSession();
    }
}

namespace Jotunn.Managers
{
    public partial class SynchronizationManager
    {
        private static readonly List<(ConfigEntryBase Entry, string Local)> overridden = new();

        // Host side: the server's value replaces a plug-in's local setting while connected (the file keeps the local one).
        public static void ReceiveServerValue(string pluginGuid, string section, string key, string value)
        {
            if (!Chainloader.PluginInfos.TryGetValue(pluginGuid, out PluginInfo? info) || info.Instance == null) return;
            ConfigEntryBase? entry = info.Instance.Config.Entry(new ConfigDefinition(section, key));
            if (entry == null) return;
            overridden.Add((entry, entry.GetSerializedValue()));
            Unsaved(entry, value);
            Synchronized(true, pluginGuid);
        }

        // Host side: the connection ended; the local values come back.
        public static void RestoreLocalValues()
        {
            for (int i = overridden.Count - 1; i >= 0; i--) Unsaved(overridden[i].Entry, overridden[i].Local);
            overridden.Clear();
        }

        private static void Unsaved(ConfigEntryBase entry, string value)
        {
            bool save = entry.ConfigFile.SaveOnConfigSet;
            entry.ConfigFile.SaveOnConfigSet = false;
            try { entry.SetSerializedValue(value); }
            finally { entry.ConfigFile.SaveOnConfigSet = save; }
        }
    }

    public partial class CommandManager
    {
        internal void Clear() => commands.Clear();
    }
}

namespace BepInEx.Configuration
{
    public partial class ConfigFile
    {
        internal ConfigEntryBase? Entry(ConfigDefinition definition) => entries.TryGetValue(definition, out ConfigEntryBase? entry) ? entry : null;
    }
}

public static partial class MultiBackendMatchmaking
{
    internal static void Clear() => names.Clear();
}

// Host side: the game quits. Plug-ins go first (newest first, so OnDestroy shuts each down), then every other object;
// what the stand-ins keep in statics is dropped, so a later start in the same process begins like a new one.
public static partial class StandInProcess
{
    public static void Quit()
    {
        foreach (PluginInfo info in Chainloader.PluginInfos.Values.Reverse().ToList())
            if (info.Instance != null) UnityEngine.Object.DestroyImmediate(info.Instance.gameObject);
        foreach (GameObject root in GameObject.Roots.Reverse()) UnityEngine.Object.DestroyImmediate(root);
        SynchronizationManager.RestoreLocalValues();
        ZalraRia.Cyribex.Crucible.Plugin.EndSession();
        Chainloader.PluginInfos.Clear();
        CommandManager.Instance.Clear();
        StandInServer.Clear();
        MultiBackendMatchmaking.Clear();
        ZNet.m_connectionStatus = ZNet.ConnectionStatus.None;
        FejdStartup.ServerPassword = null;
        MatchmakingManager.s_pendingInvite = ServerJoinData.None;
        CinematicsManager.s_playing = false;
    }
}
