/*
 * Decides which optional Beacon modules step aside because another installed plugin covers them,
 * and reports those decisions. Decide declares Beacon's source list to Crucible if that has not
 * been done, computes the decision from the loaded BepInEx plugins and logs each notice. Active
 * combines that decision with plugin readiness, and Tick reports the notices to Crucible again
 * whenever its session generation changes.
 */
using System;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using ZalraRia.Beacon.Integration;
using ZalraRia.Cyribex.Crucible;

namespace ZalraRia.Beacon.Runtime
{
    /// <summary>
    /// Publishes every optional module's decision to Crucible.
    /// </summary>
    public static class BeaconModules
    {
        private const string TranslationProduct = "beacon";

        private static ModuleStepAsideDecision stepAside;

        public static ModuleStepAsideDecision StepAside
        {
            // Before Decide has run, the decision is computed against an empty plugin list.
            get { return stepAside ?? ModuleStepAside.Decide(Enumerable.Empty<InstalledPlugin>()); }
        }

        public static void Decide(CyribexLog log)
        {
            // The source list is declared only when Crucible has no declaration under this id yet.
            if (!ZalraRia.Cyribex.Crucible.Plugin.Services.StepAside.Declared("com.cyribex.beacon").Any())
            {
                CyribexStepAside.Declare("com.cyribex.beacon", "Beacon",
                    ModuleStepAside.Sources.Select(s => new SourceMod(s.Guid, s.Name)));
            }

            stepAside = ModuleStepAside.Decide(
                Chainloader.PluginInfos.Values.Select(p => new InstalledPlugin(p.Metadata.GUID,
                    p.Metadata.Name)));

            foreach (var notice in stepAside.Notices)
            {
                log.Info("Beacon " + notice.Module.ToString().ToLowerInvariant()
                    + " module steps aside: " + notice.SourceName + " is installed.");
            }
        }

        public static bool Active(BeaconModule module)
        {
            return Plugin.Ready && !StepAside.SteppedAside(module);
        }

        /// <summary>
        /// Reports each module that steps aside to Crucible once per
        /// Crucible session generation.
        /// </summary>
        public static void Tick(CyribexLog log)
        {
            if (!Plugin.Ready || stepAside == null || !stepAside.Any)
            {
                return;
            }

            var session = ZalraRia.Cyribex.Crucible.Plugin.Session;
            // Reports once per session generation; noticedSession starts at -1, so the first Tick
            // always reports.
            if (noticedSession == session.Generation)
            {
                return;
            }

            noticedSession = session.Generation;
            foreach (var notice in stepAside.Notices)
            {
                CyribexStepAside.ReportModule("com.cyribex.beacon",
                    notice.Module.ToString().ToLowerInvariant(),
                    new SourceMod(notice.SourceGuid, notice.SourceName),
                    TranslationProduct, notice.Key);
            }
        }

        public static void Reset()
        {
            stepAside = null;
            // -1 makes the next Tick report again after Decide runs.
            noticedSession = -1;
        }

        static long noticedSession = -1;
    }
}
