/*
 * Registers Beacon's AutoConnector import with the Cyribex conversion service, reusing the console
 * command's preview and apply steps. The service detects the source file and obtains a Report
 * whose lines and hash stamp come from BeaconCommand.Preview. It later hands that Report back to
 * Apply, which imports only if the stamp still matches the command's current preview.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZalraRia.Beacon.Secrets;
using ZalraRia.Cyribex.Crucible;
using ZalraRia.Beacon.Servers;
using ZalraRia.Beacon.Conversion;

namespace ZalraRia.Beacon.Runtime
{
    internal static class BeaconConversion
    {
        private static IDisposable registration;

        private sealed class Report
        {
            internal readonly string[] Lines;
            // The preview's hashes travel in the document, so apply asks which
            // preview it is applying rather than trusting mutable session state.
            internal readonly (string, string) Stamp;
            internal Report(string[] lines, (string, string) stamp) { Lines = lines; Stamp = stamp; }
            public override string ToString() => string.Join("\n", Lines);
        }

        private static string SourcePath => Path.Combine(BepInEx.Paths.ConfigPath,
            "AutoConnector/servers.yaml".Replace('/', Path.DirectorySeparatorChar));

        public static void Register()
        {
            // A second Register is ignored until Reset disposes the registration.
            if (registration != null) return;
            registration = CyribexConversion.Register(new ConversionRegistration(
                id: "beacon.autoconnector", owner: "com.cyribex.beacon",
                remoteOwnerId: "ExampleAuthor.Autoconnect", remoteDisplayName: "AutoConnector",
                detectRemoteMaterial: () => Plugin.Ready && !BeaconImportSecrets.Busy && File.Exists(SourcePath),
                detectOurMaterial: () => new Report(BeaconCommand.Preview(), BeaconCommand.PreviewStamp),
                apply: Apply));
        }

        private static object Apply(object document, IReadOnlyDictionary<string, string> choices, bool backup)
        {
            if (!(document is Report report))
                throw new System.ArgumentException("Wrong Beacon import preview.");
            // A stamp of nulls, or one that a later preview replaced or an apply cleared, gets the
            // preview-again line instead.
            if (report.Stamp.Item1 == null || report.Stamp != BeaconCommand.PreviewStamp)
                return new Report(new[] { BeaconText.Text("import_preview_again") }, default);
            // When a backup is requested, the current list file is copied to a .bak beside it,
            // overwriting any earlier backup.
            if (backup && File.Exists(BeaconServers.FilePath)) File.Copy(BeaconServers.FilePath, BeaconServers.FilePath + ".bak", overwrite: true);
            return new Report(BeaconCommand.Apply(Plugin.Log), default);
        }

        public static void Reset() { registration?.Dispose(); registration = null; }
    }
}
