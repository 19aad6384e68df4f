// Stands in for BepInEx's plug-in model: the plug-in attributes, BaseUnityPlugin, PluginInfo, Paths and the
// Chainloader that loads a plug-in assembly as BepInEx would (host side).
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public partial class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        { this.GUID = GUID; this.Name = Name; this.Version = System.Version.Parse(Version); }
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public partial class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID, string MinimumDependencyVersion)
        { this.DependencyGUID = DependencyGUID; MinimumVersion = System.Version.Parse(MinimumDependencyVersion); }
        public string DependencyGUID { get; }
        public Version MinimumVersion { get; }
    }

    public partial class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin? Instance { get; internal set; }
        public override string ToString() => $"{Metadata.Name} {Metadata.Version}";
    }

    public static partial class Paths
    {
        // Set by the host to its BepInEx/config folder.
        public static string ConfigPath { get; set; } = Path.Combine(Environment.CurrentDirectory, "BepInEx", "config");
    }

    public abstract partial class BaseUnityPlugin : MonoBehaviour
    {
        // Built before Awake, from the [BepInPlugin] attribute: the log source and <ConfigPath>/<GUID>.cfg.
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>()
                ?? throw new InvalidOperationException(GetType().Name + " has no BepInPlugin attribute.");
            Info = Bootstrap.Chainloader.PluginInfos.TryGetValue(metadata.GUID, out PluginInfo? known) && known.Instance is null
                ? known : new PluginInfo { Metadata = metadata };
            Info.Instance = this;
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false, metadata);
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static partial class Chainloader
    {
        private static readonly ManualLogSource log = new("BepInEx");
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();

        // Host side: loads the plug-in types of an assembly in dependency order, each on its own object
        // (constructor, then Awake); Start and Update come from StandInLoop.
        public static IReadOnlyList<PluginInfo> Load(Assembly assembly)
        {
            var types = assembly.GetTypes()
                .Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<BepInPlugin>() != null)
                .ToList();
            var loaded = new List<PluginInfo>();
            while (types.Count > 0)
            {
                Type next = types.FirstOrDefault(t => !t.GetCustomAttributes<BepInDependency>()
                    .Any(d => types.Any(o => o.GetCustomAttribute<BepInPlugin>()!.GUID == d.DependencyGUID))) ?? types[0];
                types.Remove(next);
                BepInPlugin metadata = next.GetCustomAttribute<BepInPlugin>()!;
                // As BepInEx does, a plug-in whose dependency is missing or too old is not loaded.
                BepInDependency? missing = next.GetCustomAttributes<BepInDependency>().FirstOrDefault(d =>
                    !PluginInfos.TryGetValue(d.DependencyGUID, out PluginInfo? found) || found.Metadata.Version < d.MinimumVersion);
                if (missing != null) { log.LogError($"{metadata.Name} skipped: it needs {missing.DependencyGUID} {missing.MinimumVersion} or newer."); continue; }
                var info = new PluginInfo { Metadata = metadata };
                PluginInfos[metadata.GUID] = info;
                new GameObject(metadata.GUID).AddComponent(next);
                loaded.Add(info);
            }
            return loaded;
        }

        public static IReadOnlyList<PluginInfo> Load(string path) => Load(Assembly.LoadFrom(path));

        // Host side: another installed plug-in the stand-in does not run (only its identity is known).
        public static PluginInfo Declare(string guid, string name, string version) =>
            PluginInfos[guid] = new PluginInfo { Metadata = new BepInPlugin(guid, name, version) };
    }
}
