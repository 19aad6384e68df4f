// Stands in for the Jotunn modding library: its plug-in identity, console commands, configuration sync
// notice and the network-compatibility attribute.
using BepInEx;

namespace Jotunn
{
    [BepInPlugin("com.jotunn.jotunn", "Jotunn", "2.30.2")]
    public partial class Main : BaseUnityPlugin { }
}

namespace Jotunn.Entities
{
    public abstract partial class ConsoleCommand
    {
        public abstract string Name { get; }
        public abstract string Help { get; }
        public abstract void Run(string[] args);
    }
}

namespace Jotunn.Managers
{
    using Jotunn.Entities;

    public partial class CommandManager
    {
        private readonly Dictionary<string, ConsoleCommand> commands = new(StringComparer.OrdinalIgnoreCase);
        public static CommandManager Instance { get; } = new();

        public void AddConsoleCommand(ConsoleCommand cmd)
        {
            if (commands.ContainsKey(cmd.Name)) throw new InvalidOperationException("Command " + cmd.Name + " is already registered.");
            commands.Add(cmd.Name, cmd);
        }

        // Used by the game console stand-in: the command registered under the line's first word.
        public ConsoleCommand? Find(string name) => commands.TryGetValue(name, out ConsoleCommand? cmd) ? cmd : null;
    }

    public sealed partial class ConfigurationSynchronizationEventArgs : EventArgs
    {
        public ConfigurationSynchronizationEventArgs(bool initial, HashSet<string> guids) { InitialSynchronization = initial; UpdatedPluginGUIDs = guids; }
        public bool InitialSynchronization { get; }
        public HashSet<string> UpdatedPluginGUIDs { get; }
    }

    public partial class SynchronizationManager
    {
        public static event EventHandler<ConfigurationSynchronizationEventArgs>? OnConfigurationSynchronized;

        // Host side: the connected server sent the configuration of these plug-ins.
        public static void Synchronized(bool initial, params string[] pluginGuids) =>
            OnConfigurationSynchronized?.Invoke(null, new ConfigurationSynchronizationEventArgs(initial, new HashSet<string>(pluginGuids)));
    }
}

namespace Jotunn.Utils
{
    /// <summary>
    /// Only NotEnforced is defined in this stub, while Jotunn's enum also has stricter levels such
    /// as EveryoneMustHaveMod.
    /// </summary>
    public enum CompatibilityLevel { NotEnforced }

    /// <summary>
    /// Only None is defined in this stub, while Jotunn also offers Major, Minor and Patch version
    /// strictness.
    /// </summary>
    public enum VersionStrictness { None }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
        { EnforceModOnClients = enforceModOnClients; EnforceSameVersion = enforceSameVersion; }
        public CompatibilityLevel EnforceModOnClients { get; }
        public VersionStrictness EnforceSameVersion { get; }
    }
}
