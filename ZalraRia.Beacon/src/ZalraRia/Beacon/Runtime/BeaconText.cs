/*
 * Loads Beacon's embedded translations and looks up player-facing strings. Initialize reads one
 * JSON resource per supported language, skips any that is missing and registers the set with
 * Crucible. Text and Format fall back to the key itself when no catalog is registered or the
 * catalog gives no value, so callers always get a string. Tick keeps the catalog updated and
 * Shutdown disposes it.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using ZalraRia.Beacon.Integration;
using ZalraRia.Cyribex.Crucible;
using ZalraRia.Cyribex.Crucible.UI;
using UnityEngine;

namespace ZalraRia.Beacon.Runtime
{
    /// <summary>Beacon's player-facing strings.</summary>
    public static class BeaconText
    {
        public static ProductTranslations Translations { get; private set; }

        static CyribexTranslations catalog;

        public static void Initialize(BepInPlugin metadata, ManualLogSource log)
        {
            // Language codes are matched without regard to case.
            var documents = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
            var assembly = typeof(BeaconText).Assembly;
            foreach (var language in CyribexLanguages.Supported)
            {
                // A language without an embedded resource is skipped.
                using (var stream = assembly.GetManifestResourceStream(
                    "Beacon.localization." + language + ".json"))
                {
                    if (stream != null)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            // Add throws on a duplicate key, so each language may appear only once
                            // in CyribexLanguages.Supported.
                            documents.Add(language, reader.ReadToEnd());
                        }
                    }
                }
            }

            Translations = new ProductTranslations("beacon", documents);
            catalog = CyribexTranslations.Register(metadata, Translations, null, log);
        }

        public static string Text(string key)
        {
            var value = catalog == null ? null : catalog.Text(key);
            // The key doubles as the text, so a missing entry stays visible instead of empty.
            return value ?? key;
        }

        public static string Format(string key, params object[] arguments)
        {
            var value = catalog == null ? null : catalog.Format(key, arguments);
            return value ?? key;
        }

        public static void Tick()
        {
            if (catalog != null)
            {
                catalog.Update();
            }
        }

        public static void Shutdown()
        {
            if (catalog != null)
            {
                catalog.Dispose();
                catalog = null;
            }

            Translations = null;
        }

        /// <summary>
        /// A message near the centre of the screen: a Crucible notice when
        /// Crucible's UI is active, otherwise MessageHud; without a UI it
        /// goes to the log.
        /// </summary>
        public static void Centre(string text, CyribexLog log)
        {
            // Without a UI or a MessageHud instance, the text goes to the log.
            if (CyribexHeadless.AllowsUi && MessageHud.instance != null)
            {
                var source = Plugin.Source;
                // A Crucible notice is used only when the plugin source is active and Crucible's
                // UI plugin is active; otherwise MessageHud shows it at the centre.
                if (source != null && source.IsActive && CrucibleUiPlugin.Active)
                {
                    KitNotices.Show(source, new KitNotice(text));
                    return;
                }

                MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, text, 0, null, false, true);
                return;
            }

            log.Info(text);
        }
    }
}
