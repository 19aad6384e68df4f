/*
 * Binds every Beacon setting into a BepInEx config file and serves their values:
 * server-authoritative settings are resolved through the Cyribex authority layer, while Local ones
 * are read as stored. It also drives the reconnect policy. BeginReconnectConnection resets state
 * for a new target, and RefreshReconnectPolicy, called directly or after a configuration sync that
 * names this plugin, uses the session snapshot and the server product to decide whether
 * reconnecting to that target is allowed. BeaconSyncReceipt records which connection and session a
 * sync arrived on, so the configured fallback is applied only while that same session holds.
 * Shutdown undoes the constructor's subscriptions and empties the entry map.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using ZalraRia.Beacon.Config;
using ZalraRia.Beacon.Joining;
using ZalraRia.Beacon.Secrets;
using ZalraRia.Cyribex.Crucible;
using Jotunn.Managers;
using Jotunn.Utils;
using Server = ZalraRia.Beacon.Servers.ServerAddress;
using CruciblePlugin = ZalraRia.Cyribex.Crucible.Plugin;

namespace ZalraRia.Beacon.Runtime
{
    public sealed class BeaconConfig
    {
        /// <summary>
        /// Maps each setting to its bound entry; the constructor fills it and Shutdown empties it,
        /// after which Entry, Get and Shortcut throw.
        /// </summary>
        private readonly Dictionary<BeaconSetting, ConfigEntryBase> entries = new Dictionary<BeaconSetting, ConfigEntryBase>();
        private readonly BeaconSyncReceipt receipt = new BeaconSyncReceipt();
        /// <summary>
        /// Last session generation seen with authority ready; -1 means none has been recorded for
        /// the current connection.
        /// </summary>
        private long policyGeneration = -1;

        internal ReconnectServerPolicy ReconnectPolicy { get; } = new ReconnectServerPolicy();

        /// <summary>
        /// Saving on each set is switched off while the settings are bound and restored in the
        /// finally, and the file is then saved once with every entry in it.
        /// </summary>
        private BeaconConfig(ConfigFile file)
        {
            File = file;
            bool saveOnConfigSet = file.SaveOnConfigSet;
            file.SaveOnConfigSet = false;
            try
            {
                foreach (BeaconSetting setting in BeaconSettings.All) BindSetting(setting);
            }
            finally { file.SaveOnConfigSet = saveOnConfigSet; }
            file.Save();
            SynchronizationManager.OnConfigurationSynchronized += OnSynchronized;
            // Registers the AllowReconnect entry with the blocked-options tracker as
            // server-authoritative; Shutdown untracks it.
            CyribexBlockedOptions.Track("com.cyribex.beacon", Entry(BeaconSettings.Server.AllowReconnect),
                ConfigScope.ServerAuthoritative, true);
        }

        public ConfigFile File { get; }

        public static BeaconConfig Bind(ConfigFile file, CyribexLog log)
        {
            if (file == null) throw new ArgumentNullException(nameof(file));
            if (log == null) throw new ArgumentNullException(nameof(log));
            var config = new BeaconConfig(file);
            log.Verbose("Configuration bound: " + (BeaconSettings.All.Count - 1) + " Local settings, one server policy, no cheats.");
            return config;
        }

        public ConfigEntryBase Entry(BeaconSetting setting)
        {
            if (setting == null) throw new ArgumentNullException(nameof(setting));
            // A setting that was never bound is rejected here, and so is every setting after
            // Shutdown has cleared the map.
            if (!entries.TryGetValue(setting, out var entry)) throw new ArgumentException("Not a Beacon setting.", nameof(setting));
            return entry;
        }

        public T Get<T>(BeaconSetting<T> setting)
        {
            if (setting.Hotkey) throw new ArgumentException(setting.Id + " is a keyboard shortcut; use Shortcut.", nameof(setting));
            ConfigEntry<T> entry = (ConfigEntry<T>)Entry(setting);
            // Local settings use the stored value, while the rest come from
            // CyribexConfig.Effective with the setting's default as fallback; both paths pass
            // through the setting's Normalize.
            return setting.Normalize(setting.Scope == SettingScope.Local ? entry.Value :
                CyribexConfig.Effective(entry, "com.cyribex.beacon", ConfigScope.ServerAuthoritative, setting.Default, true));
        }

        public ConfigEntry<KeyboardShortcut> Shortcut(BeaconSetting<string> setting)
        {
            // Hotkey settings are bound as KeyboardShortcut entries even though their type is
            // string, so this cast holds only for them.
            if (!setting.Hotkey) throw new ArgumentException(setting.Id + " is not a keyboard shortcut.", nameof(setting));
            return (ConfigEntry<KeyboardShortcut>)Entry(setting);
        }

        internal void BeginReconnectConnection(Server target)
        {
            // A new target starts with no sync receipt and no recorded generation, so the next
            // refresh cannot carry over the previous connection's state.
            receipt.Reset();
            policyGeneration = -1;
            ReconnectPolicy.Begin(target);
        }

        internal void RefreshReconnectPolicy()
        {
            var target = ReconnectPolicy.Target;
            // Does nothing when there is no target, before Crucible is ready, without a network,
            // on the hosting side, or while not fully connected.
            if (target == null || !CruciblePlugin.IsReady || ZNet.instance == null ||
                ZNet.instance.IsServer() || ZNet.GetConnectionStatus() != ZNet.ConnectionStatus.Connected) return;
            var snapshot = CruciblePlugin.Session;
            if (snapshot.Role != SessionRole.Client) return;
            if (snapshot.AuthorityReady)
            {
                // A new generation after one was already recorded restarts the policy for the same
                // target; the first generation seen is only recorded.
                if (policyGeneration >= 0 && policyGeneration != snapshot.Generation) ReconnectPolicy.Begin(target);
                policyGeneration = snapshot.Generation;
            }
            // An upgraded server allows reconnecting outright. For an unaware server, the
            // configured AllowReconnect applies only when the receipt's generation equals this
            // snapshot's and the decision source is UnawareMaster; every other case returns
            // without observing.
            ServerProduct serverProduct = CyribexAuthority.ServerProductOf("com.cyribex.beacon");
            // SynchronizationState is deliberately not the readiness side: a
            // server with no mirrored subscriber can be Synced over the stale
            // local copy. Server or upgraded product means Allow.
            if (CyribexAuthority.Server == ServerCrucible.Upgraded || (snapshot.AuthorityReady &&
                serverProduct == ServerProduct.Upgraded))
            {
                ReconnectPolicy.Observe(target, true, true);
                return;
            }
            // Do not demote an Upgraded allow to the combined fallback: a
            // connected client is not authoritatively unaware of a launcher.
            if (serverProduct != ServerProduct.Unaware ||
                receipt.CurrentGeneration != snapshot.Generation ||
                CyribexAuthority.Decide("com.cyribex.beacon", ConfigScope.ServerAuthoritative, true).Source !=
                    ConfigValueSource.UnawareMaster) return;
            // The disabled fallback disables only a target already selected for
            // retry; configuration never steers an ordinary client connection.
            ReconnectPolicy.Observe(target, true, Get(BeaconSettings.Server.AllowReconnect));
        }

        private void OnSynchronized(object sender, ConfigurationSynchronizationEventArgs args)
        {
            // Syncs for other plugins are ignored; for this one, the receipt captures the current
            // server connection before the policy is refreshed.
            if (args.UpdatedPluginGUIDs == null || !args.UpdatedPluginGUIDs.Contains("com.cyribex.beacon")) return;
            receipt.Observe();
            RefreshReconnectPolicy();
        }

        public void Shutdown()
        {
            // Untrack runs while the map still holds AllowReconnect; after the Clear below, Entry
            // would throw.
            SynchronizationManager.OnConfigurationSynchronized -= OnSynchronized;
            CyribexBlockedOptions.Untrack(Entry(BeaconSettings.Server.AllowReconnect));
            receipt.Reset();
            policyGeneration = -1;
            ReconnectPolicy.Reset();
            entries.Clear();
        }

        private void BindSetting(BeaconSetting setting)
        {
            ConfigEntryBase entry;
            if (setting.Hotkey)
            {
                // Hotkey defaults are stored as strings: an empty string binds
                // KeyboardShortcut.Empty instead of being deserialized, and hotkeys always bind as
                // Local.
                string serialized = (string)setting.DefaultValue;
                entry = CyribexConfig.Bind(File, setting.Section, setting.Key,
                    serialized.Length == 0 ? KeyboardShortcut.Empty : KeyboardShortcut.Deserialize(serialized), setting.Description,
                    ConfigScope.Local);
            }
            else switch (setting)
            {
                case BeaconSetting<bool> boolean:
                    entry = Bind(boolean, null); break;
                case BeaconSetting<int> integer:
                    // Integer settings get their Minimum and Maximum, cast to int, as the
                    // acceptable range.
                    entry = Bind(integer, new AcceptableValueRange<int>((int)integer.Minimum, (int)integer.Maximum)); break;
                case BeaconSetting<string> text:
                    entry = Bind(text, null); break;
                case BeaconSetting<LinuxFallback> fallback:
                    entry = Bind(fallback, null); break;
                // Any other value type stops the binding with an exception.
                default: throw new NotSupportedException(setting.Id + ": unsupported value type " + setting.ValueType.Name + ".");
            }
            // Add throws if the same setting is bound twice.
            entries.Add(setting, entry);
        }

        private ConfigDescription Describe(BeaconSetting setting, AcceptableValueBase acceptable, string text = null)
        {
            ConfigDependency dependency = null;
            // AutoJoin's server, character and countdown depend on AutoJoin.Enabled, and
            // Reconnect.Attempts depends on Reconnect.Enabled; the condition calls Get when it is
            // evaluated, so it reflects the effective value at that moment.
            if (ReferenceEquals(setting, BeaconSettings.AutoJoin.Server) || ReferenceEquals(setting, BeaconSettings.AutoJoin.Character) || ReferenceEquals(setting, BeaconSettings.AutoJoin.CountdownSeconds))
                dependency = new ConfigDependency(() => Get(BeaconSettings.AutoJoin.Enabled),
                    () => "Requires " + BeaconSettings.AutoJoin.Enabled.Section + ": " + BeaconSettings.AutoJoin.Enabled.Key + ".");
            else if (ReferenceEquals(setting, BeaconSettings.Reconnect.Attempts)) dependency = new ConfigDependency(() => Get(BeaconSettings.Reconnect.Enabled), () => "Requires " + BeaconSettings.Reconnect.Enabled.Section + ": " + BeaconSettings.Reconnect.Enabled.Key + ".");
            return new ConfigDescription(text ?? setting.Description, acceptable,
                dependency == null ? Array.Empty<object>() : new object[] { dependency });
        }

        /// <summary>
        /// Local settings bind as Local, and every other scope binds as ServerAuthoritative.
        /// </summary>
        private ConfigEntry<T> Bind<T>(BeaconSetting<T> setting, AcceptableValueBase acceptable) =>
            CyribexConfig.Bind(File, setting.Section, setting.Key, setting.Default, Describe(setting, acceptable),
                setting.Scope == SettingScope.Local ? ConfigScope.Local : ConfigScope.ServerAuthoritative);
    }

    /// <summary>
    /// Remembers the ZNet, server RPC, session id and world id that were present when a
    /// configuration sync for this plugin arrived.
    /// </summary>
    internal sealed class BeaconSyncReceipt
    {
        private ZNet network;
        private ZRpc server;
        private long world;
        private string epoch = "";

        internal void Reset() { network = null; server = null; epoch = ""; world = 0; }

        internal void Observe()
        {
            network = ZNet.instance;
            // No server RPC is kept on the hosting side. Session id and world are taken only from
            // a client session with a nonempty id; otherwise they stay blank.
            server = network != null && !network.IsServer() ? network.GetServerRPC() : null;
            epoch = ""; world = 0;
            if (server != null && server.IsConnected() && CruciblePlugin.IsReady)
            {
                var snapshot = CruciblePlugin.Session;
                if (snapshot.Role == SessionRole.Client && !string.IsNullOrEmpty(snapshot.SessionId))
                { epoch = snapshot.SessionId; world = snapshot.WorldId; }
            }
        }

        internal long CurrentGeneration
        {
            get
            {
                // Returns -1 unless the recorded ZNet and server RPC are still the live, connected
                // ones on a client.
                if (!CruciblePlugin.IsReady || network == null || server == null || !server.IsConnected() ||
                    !ReferenceEquals(network, ZNet.instance) || network.IsServer() || !ReferenceEquals(server, network.GetServerRPC())) return -1;
                var snapshot = CruciblePlugin.Session;
                if (snapshot.Role != SessionRole.Client || !snapshot.AuthorityReady || snapshot.WorldId == 0 ||
                    string.IsNullOrEmpty(snapshot.SessionId)) return -1;
                // First authority overlap with this ZNet captures the world.
                if (epoch.Length == 0) { epoch = snapshot.SessionId; world = snapshot.WorldId; }
                // Example: a sync seen in session S on world 7 keeps returning the live generation
                // while the snapshot says S and 7. Once either value changes it returns -1, which
                // stops RefreshReconnectPolicy from applying the config fallback.
                return epoch == snapshot.SessionId && world == snapshot.WorldId ? snapshot.Generation : -1;
            }
        }
    }
}
