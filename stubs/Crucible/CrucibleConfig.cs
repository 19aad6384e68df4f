// Stands in for the Crucible library (ZalraRia.Cyribex.Crucible): scoped settings and the connected server's authority over them.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;

namespace ZalraRia.Cyribex.Crucible
{
    public enum ConfigScope { Local, ServerAuthoritative }

    public enum ServerCrucible { Unknown, Absent, Upgraded }

    public enum ServerProduct { Unknown, Unaware, Upgraded }

    public enum ConfigValueSource { Local, Default, Server, UnawareMaster }

    public readonly struct ConfigDecision
    {
        public ConfigDecision(ConfigValueSource source) { Source = source; }
        public ConfigValueSource Source { get; }
    }

    /// <summary>A setting that only applies while another holds; the config screen greys it out with the reason.</summary>
    public sealed partial class ConfigDependency
    {
        public ConfigDependency(Func<bool> met, Func<string> reason) { Met = met; Reason = reason; }
        public Func<bool> Met { get; }
        public Func<string> Reason { get; }
    }

    public static partial class CyribexConfig
    {
        public static ConfigEntry<T> Bind<T>(ConfigFile file, string section, string key, T defaultValue, string description, ConfigScope scope) =>
            Bind(file, section, key, defaultValue, new ConfigDescription(description, null), scope);

        // The scope travels as a tag of the entry, where the config screen and the sync read it.
        public static ConfigEntry<T> Bind<T>(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description, ConfigScope scope) =>
            file.Bind(section, key, defaultValue, new ConfigDescription(description.Description, description.AcceptableValues, description.Tags.Append(scope).ToArray()));

        /// <summary>The value in force: the file's own, the server's, or the fallback while the server has not said.</summary>
        public static T Effective<T>(ConfigEntry<T> entry, string owner, ConfigScope scope, T fallback, bool acceptUnawareMaster)
        {
            switch (CyribexAuthority.Decide(owner, scope, acceptUnawareMaster).Source)
            {
                case ConfigValueSource.Local:
                case ConfigValueSource.UnawareMaster: // the master's synced copy is written into the entry itself
                    return entry.Value;
                case ConfigValueSource.Server:
                    return CyribexAuthority.ServerValue(owner, entry.Definition.Section, entry.Definition.Key, out string? text)
                        ? (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), text!) : Convert.ChangeType(text!, typeof(T), System.Globalization.CultureInfo.InvariantCulture))
                        : fallback;
                default:
                    return fallback;
            }
        }
    }

    public static partial class CyribexAuthority
    {
        private static readonly Dictionary<string, ServerProduct> products = new Dictionary<string, ServerProduct>();
        private static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static ServerCrucible Server { get; private set; }

        public static ServerProduct ServerProductOf(string owner)
        {
            SessionSnapshot session = Plugin.Session;
            if (session.Role != SessionRole.Client || !session.AuthorityReady) return ServerProduct.Unknown;
            return products.TryGetValue(owner, out var product) ? product : ServerProduct.Unaware;
        }

        public static ConfigDecision Decide(string owner, ConfigScope scope, bool acceptUnawareMaster)
        {
            SessionSnapshot session = Plugin.Session;
            if (scope == ConfigScope.Local || session.Role != SessionRole.Client) return new ConfigDecision(ConfigValueSource.Local);
            ServerProduct product = ServerProductOf(owner);
            if (Server == ServerCrucible.Upgraded && product == ServerProduct.Upgraded) return new ConfigDecision(ConfigValueSource.Server);
            if (product == ServerProduct.Unaware && acceptUnawareMaster) return new ConfigDecision(ConfigValueSource.UnawareMaster);
            return new ConfigDecision(ConfigValueSource.Default);
        }

        /// <summary>
        /// Host side: the connected server's answer. <paramref name="values"/> are "owner/Section/Key" to the
        /// server's value as text, for products the server runs upgraded.
        /// </summary>
        public static void Receive(ServerCrucible server, IReadOnlyDictionary<string, ServerProduct> serverProducts, IReadOnlyDictionary<string, string>? serverValues = null)
        {
            if (Plugin.Session.Role != SessionRole.Client) throw new InvalidOperationException("No client session to answer.");
            Clear();
            Server = server;
            foreach (var pair in serverProducts) products[pair.Key] = pair.Value;
            if (serverValues != null) foreach (var pair in serverValues) values[pair.Key] = pair.Value;
            Plugin.AuthorityArrived();
        }

        internal static bool ServerValue(string owner, string section, string key, out string? text) =>
            values.TryGetValue(owner + "/" + section + "/" + key, out text);

        internal static void Clear() { Server = ServerCrucible.Unknown; products.Clear(); values.Clear(); }
    }

    /// <summary>Options the server may dictate: shown locked on the config screen while it does.</summary>
    public static partial class CyribexBlockedOptions
    {
        private static readonly Dictionary<ConfigEntryBase, (string Owner, ConfigScope Scope, bool AcceptUnawareMaster)> tracked =
            new Dictionary<ConfigEntryBase, (string, ConfigScope, bool)>();

        public static void Track(string owner, ConfigEntryBase entry, ConfigScope scope, bool acceptUnawareMaster) =>
            tracked[entry] = (owner, scope, acceptUnawareMaster);

        public static void Untrack(ConfigEntryBase entry) => tracked.Remove(entry);
    }
}
