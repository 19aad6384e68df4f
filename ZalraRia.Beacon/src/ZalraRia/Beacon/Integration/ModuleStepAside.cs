using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalraRia.Beacon.Integration
{
    /// <summary>
    /// A plugin installed alongside Beacon, as the pure decision sees it: its BepInEx GUID and its
    /// human-readable name. The two are checked separately rather than as a set, because a
    /// plugin's display name can change between versions while its GUID holds still.
    /// </summary>
    public readonly struct InstalledPlugin
    {
        public InstalledPlugin(string guid, string name)
        {
            // Nulls become empty strings so matching never meets a null.
            Guid = guid ?? "";
            Name = name ?? "";
        }

        public string Guid
        {
            get;
        }

        public string Name
        {
            get;
        }
    }

    /// <summary>
    /// One installed plugin Beacon found and stood down for: which module, and what to say about
    /// who took it over.
    /// </summary>
    public sealed class ModuleSource
    {
        internal ModuleSource(string guid, string name, BeaconModule module, params string[] pluginNames)
        {
            Guid = guid;
            Name = name;
            Module = module;
            PluginNames = pluginNames;
        }

        /// <summary>The source's BepInEx GUID, matched exactly.</summary>
        public string Guid
        {
            get;
        }

        /// <summary>The source's name as a player knows it.</summary>
        public string Name
        {
            get;
        }
        public BeaconModule Module
        {
            get;
        }
        public IReadOnlyList<string> PluginNames
        {
            get;
        }

        public bool Matches(InstalledPlugin plugin)
        {
            // Either check suffices: the GUID is compared exactly, names ignoring case, so a
            // renamed plugin with the same GUID still matches.
            return string.Equals(plugin.Guid, Guid, StringComparison.Ordinal) || PluginNames.Any(n => string.Equals(n, plugin.Name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// One occurrence of a step-aside the client has to tell the player about: which module moved
    /// over and whose it was, and its key in the per-profile record of which ones the player has
    /// already been told.
    /// </summary>
    public readonly struct StepAsideNotice
    {
        public StepAsideNotice(BeaconModule module, string sourceName, string sourceGuid)
        {
            Module = module;
            SourceName = sourceName;
            SourceGuid = sourceGuid;
        }

        public BeaconModule Module
        {
            get;
        }
        public string SourceName
        {
            get;
        }

        /// <summary>The taking-over plugin's GUID, carried alongside its name.</summary>
        public string SourceGuid
        {
            get;
        }

        /// <summary>
        /// The key the notice is remembered by: one per module, so a module is told about once
        /// however its source is named.
        /// </summary>
        public string Key => KeyOf(Module);

        /// <summary>
        /// Built from the enum name lowercased, e.g. Join gives "step_aside_join"; renaming a
        /// BeaconModule member changes the key and re-shows its notice.
        /// </summary>
        public static string KeyOf(BeaconModule module)
        {
            return "step_aside_" + module.ToString().ToLowerInvariant();
        }
    }

    /// <summary>
    /// What to do with the modules given installed plugins: which to stand aside for, and what a
    /// player should be told about having stepped. Pure - no file access, no logging - so the
    /// check can be tested without the game.
    /// </summary>
    public sealed class ModuleStepAsideDecision
    {
        private readonly HashSet<BeaconModule> aside;

        internal ModuleStepAsideDecision(IReadOnlyList<ModuleSource> present)
        {
            Present = present;
            // A set, so two sources for one module step it aside once.
            aside = new HashSet<BeaconModule>(present.Select(p => p.Module));
            // Sorted by module so notices come out in a stable order whatever order sources were
            // listed in.
            Notices = present.OrderBy(p => p.Module).Select(p => new StepAsideNotice(p.Module, p.Name, p.Guid)).ToList();
        }

        /// <summary>The stood-down sources actually installed, in <see cref="ModuleStepAside.Sources"/> order.</summary>
        public IReadOnlyList<ModuleSource> Present
        {
            get;
        }
        public bool Any => aside.Count > 0;

        public bool SteppedAside(BeaconModule module)
        {
            return aside.Contains(module);
        }

        /// <summary>
        /// Every step-aside this decision concludes with, modules in <see cref="BeaconModule"/>
        /// order, keyed by <see cref="StepAsideNotice.Key"/>. Unseen-filtering is the client's:
        /// which of these the player has already been told about is per-profile state, not part
        /// of deciding.
        /// </summary>
        public IReadOnlyList<StepAsideNotice> Notices
        {
            get;
        }
    }

    public static class ModuleStepAside
    {
        /// <summary>
        /// The AutoConnector plugin, which handles joining and answers the game's password prompt
        /// itself: installed alongside Beacon, Beacon's join module steps aside rather than fight
        /// it. It is matched by its GUID or by its display name.
        /// </summary>
        public static readonly ModuleSource AutoConnector = new ModuleSource(
            "ExampleAuthor.Autoconnect",
            "AutoConnector",
            BeaconModule.Join,
            new[] { "AutoConnector" });

        /// <summary>
        /// Every source a decision is made over, each matched against installed plugins on its
        /// own.
        /// </summary>
        public static IReadOnlyList<ModuleSource> Sources
        {
            get;
        } = Array.AsReadOnly(new[] { AutoConnector });

        /// <summary>
        /// Decides which of the given plugins, among those the host reports, Beacon should step
        /// aside for, and what to tell the player about it.
        /// </summary>
        public static ModuleStepAsideDecision Decide(IEnumerable<InstalledPlugin> installed)
        {
            if (installed == null)
            {
                throw new ArgumentNullException(nameof(installed));
            }

            // Materialised once because every source scans the whole list.
            List<InstalledPlugin> plugins = installed.ToList();
            return new ModuleStepAsideDecision(
                Sources.Where(s => plugins.Any(s.Matches)).ToList());
        }
    }
}
