/*
 * Implements the "beacon" console command, which reports saved server favorites, starts a join,
 * cancels auto-join and imports favorites from another launcher's servers.yaml. Import is a gated
 * sequence. Preview fingerprints both the source text and the serialized list. Apply runs only
 * while both fingerprints still match, and then arms blankSourceHash. Blank runs only with
 * "confirm" and only while the source still matches that armed fingerprint. Imported passwords
 * stay registered with the redactor only while their lines are built, every printed line passes
 * through the redactor again, and a pending BeaconImportSecrets prompt blocks join, apply and
 * blank.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZalraRia.Beacon.Secrets;
using Jotunn.Entities;
using ZalraRia.Cyribex.Crucible;
using ZalraRia.Beacon.Servers;
using ZalraRia.Beacon.Conversion;

namespace ZalraRia.Beacon.Runtime
{
    public sealed class BeaconCommand : ConsoleCommand
    {
        /// <summary>
        /// Base64 SHA-256 fingerprints shared by the import steps; null means the step that sets
        /// them has not run since the last reset.
        /// </summary>
        private static string previewSourceHash, previewListHash, blankSourceHash;

        public override string Name => "beacon";
        public override string Help => "Beacon server favorites: status, join <name>, cancel, import preview, import apply, import blank-source confirm.";
        private static string SourcePath => Path.Combine(BepInEx.Paths.ConfigPath,
            "AutoConnector/servers.yaml".Replace('/', Path.DirectorySeparatorChar));
        /// <summary>
        /// Read by BeaconConversion so a preview document can carry the hashes it was produced
        /// with; both are null until a Preview succeeds and again after Apply.
        /// </summary>
        internal static (string, string) PreviewStamp => (previewSourceHash, previewListHash);

        /// <summary>
        /// True only after an Apply and only while the source file still hashes to what was
        /// applied; an I/O or permission failure while reading counts as false instead of throwing.
        /// </summary>
        internal static bool CanBlankSource
        {
            get
            {
                if (blankSourceHash == null || BeaconImportSecrets.Busy) return false;
                try
                {
                    var text = ReadSource();
                    return text != null && blankSourceHash == Fingerprint(text);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { return false; }
            }
        }

        /// <summary>
        /// Hashes the UTF-8 bytes with SHA-256 and Base64-encodes the digest, so any edit to the
        /// text, even whitespace, gives a different fingerprint.
        /// </summary>
        private static string Fingerprint(string text)
        {
            using var hash = System.Security.Cryptography.SHA256.Create();
            return Convert.ToBase64String(hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text)));
        }

        public override void Run(string[] args)
        {
            // A null args array is treated as no arguments, which means status; on any exception
            // only the exception's type name is printed, never its message.
            try { foreach (var line in Execute(args ?? Array.Empty<string>())) Print(line); }
            catch (Exception e) { Print("Beacon command failed: " + e.GetType().Name); }
        }

        private static void Print(string line)
        {
            Console.instance?.Print(BeaconSecrets.Redactor.Clean(line));
        }

        private static string[] Execute(string[] args)
        {
            // Verb and sub-verb are lowercased with the invariant culture, so "IMPORT Apply"
            // matches like "import apply".
            string verb = args.Length == 0 ? "status" : args[0].ToLowerInvariant();
            string sub = args.Length > 1 ? args[1].ToLowerInvariant() : "";
            var log = Plugin.Log;   // null before the save loads — Apply copes
            switch (verb)
            {
                case "help": return new[] { BeaconText.Text("cmd_help") };
                case "status": return new[] { Status() };
                case "join":
                    // Rejoins every argument after the verb with single spaces, so "join My
                    // Server" looks up "My Server".
                    return new[] { Join(string.Join(" ", System.Linq.Enumerable.Skip(args, 1))) };
                case "cancel":
                    return new[] { BeaconAutoJoin.Cancel(log) ?? BeaconText.Text("cmd_cancel_none") };
                case "import":
                    if (sub == "preview") return Preview();
                    // Only preview returns inside the switch; every other verb has already
                    // returned, so the checks below only see import with some other sub-verb.
                    break;
                default:
                    return new[] { BeaconText.Format("cmd_unknown_verb", verb) };
            }
            if (sub == "apply") return Apply(log);
            if (sub == "blank-source")
                return Blank(args.Length > 2 && args[2]
                    .Equals("confirm", StringComparison.OrdinalIgnoreCase));
            return new[] { BeaconText.Text("cmd_usage") };
        }

        private static string Status()
        {
            var store = BeaconSecrets.Store;
            // Seen in this session, not decrypted — see ISecretStore.Contains.
            int sealed_ = System.Linq.Enumerable.Count(BeaconServers.List.Entries,
                e => store.Contains(e.SecretRef));
            return BeaconText.Format("cmd_status", BeaconServers.List.Count, sealed_,
                BeaconText.Text(SecretStores.StorageLineKey(store.Backend)));
        }

        // Local convenience — not the reconnect feature, and no config.
        private static string Join(string name)
        {
            if (BeaconImportSecrets.Busy) return BeaconText.Text("import_password_pending");
            var entry = BeaconServers.List.FindByName(name.Trim());
            if (entry == null) return BeaconText.Format("cmd_join_unknown", name.Trim());
            // When BeaconJoin is not active, the reply names the source of the first step-aside
            // notice, falling back to "AutoConnector".
            if (!BeaconJoin.Active)
                return BeaconText.Format("step_aside_join",
                    BeaconModules.StepAside.Notices.Select(n => n.SourceName).FirstOrDefault() ?? "AutoConnector");
            return BeaconMenu.Join(entry.Address)
                ? BeaconText.Format("cmd_join_started", entry.Name)
                : BeaconText.Text("cmd_join_not_ready");
        }

        /// <summary>The other launcher's favorites, yaml as it wrote them.</summary>
        private static string ReadSource() =>
            File.Exists(SourcePath) ? File.ReadAllText(SourcePath, System.Text.Encoding.UTF8) : null;

        internal static string[] Preview()
        {
            var text = ReadSource();
            if (text == null) return new[] { BeaconText.Text("import_none") };
            // Passwords are registered with the redactor before the plan text is built and
            // cleaned, and they are unregistered in the finally whether or not building the lines
            // throws.
            var imported = AutoConnectorImport.Parse(text);
            foreach (var server in imported) BeaconSecrets.Redactor.Track(server.Password);
            try
            {
                var lines = AutoConnectorImport.Preview(AutoConnectorImport.Plan(BeaconServers.List, imported))
                    .Select(BeaconSecrets.Redactor.Clean).ToArray();
                // Hashes are stored only after the lines were built, so a preview that throws
                // leaves the earlier stamp untouched.
                previewSourceHash = Fingerprint(text);
                previewListHash = Fingerprint(ServerListCodec.Write(BeaconServers.List));
                return lines;
            }
            finally { foreach (var server in imported) BeaconSecrets.Redactor.Untrack(server.Password); }
        }

        internal static string[] Apply(CyribexLog log)
        {
            var text = ReadSource();
            if (text == null || log == null) return new[] { BeaconText.Text("import_none") };
            if (BeaconImportSecrets.Busy) return new[] { BeaconText.Text("import_password_pending") };
            // If the source file or the current list changed since Preview, a hash differs and the
            // user must preview again; Apply with no preview fails the same way, since null never
            // equals a fingerprint.
            if (previewSourceHash != Fingerprint(text) || previewListHash != Fingerprint(ServerListCodec.Write(BeaconServers.List))) return new[] { BeaconText.Text("import_preview_again") };
            var imported = AutoConnectorImport.Parse(text);
            foreach (var server in imported) BeaconSecrets.Redactor.Track(server.Password);
            try
            {
                var plan = AutoConnectorImport.Plan(BeaconServers.List, imported);
                ImportResult result = null;
                if (!BeaconServers.Amend(candidate =>
                {
                    // The plan is applied to the candidate list with a disabled secret store, so
                    // no password is stored there; passwords go to BeaconImportSecrets afterwards.
                    result = AutoConnectorImport.Apply(candidate,
                        new DisabledSecretStore(), plan);
                }, log))
                    return new[] { BeaconText.Text("import_write_failed") };
                // Arms Blank with the source fingerprint just applied and clears the preview
                // hashes, so a second Apply needs a new Preview.
                blankSourceHash = previewSourceHash;
                previewListHash = previewSourceHash = null;
                // Only added servers that carried a password start a secret prompt; each entry is
                // looked up by name in the amended list and is skipped if it is not found.
                foreach (var item in plan.Where(p => p.Outcome == ImportOutcome.Add && p.Server.Password != null))
                {
                    var entry = BeaconServers.List.FindByName(item.Server.Name);
                    if (entry != null) BeaconImportSecrets.Start(entry.SecretRef, entry.Name, item.Server.Password);
                }
                return new[] { BeaconText.Format("import_done", result.Added, result.Skipped) }
                    .Concat(BeaconImportSecrets.Busy ? new[] { BeaconText.Text("import_password_pending") } : Array.Empty<string>())
                    .Concat(new[] { BeaconText.Text("import_source_plain"), BeaconText.Text("cmd_confirm_blank") })
                    .Select(BeaconSecrets.Redactor.Clean)
                    .ToArray();
            }
            finally { foreach (var server in imported) BeaconSecrets.Redactor.Untrack(server.Password); }
        }

        internal static string[] Blank(bool confirmed)
        {
            if (BeaconImportSecrets.Busy) return new[] { BeaconText.Text("import_password_pending") };
            var text = ReadSource();
            if (text == null) return new[] { BeaconText.Text("import_none") };
            if (!confirmed) return new[] { BeaconText.Text("cmd_confirm_blank") };
            // Blank works only on the exact source text that Apply consumed; if the file changed
            // since then, the user must preview and apply again.
            if (blankSourceHash == null || blankSourceHash != Fingerprint(text)) return new[] { BeaconText.Text("import_preview_again") };
            string blanked = AutoConnectorImport.BlankPasswords(text, out int changed);
            // When nothing changed the file is not rewritten, but the reset below still runs.
            if (changed > 0) BeaconServers.WriteAtomically(SourcePath, blanked);
            ResetPreview();
            return new[] { BeaconText.Format("import_blank_done", changed) };
        }

        /// <summary>
        /// Clears all three fingerprints, which disarms both Apply and Blank until the next
        /// Preview.
        /// </summary>
        internal static void ResetPreview() => blankSourceHash = previewListHash = previewSourceHash = null;
    }
}
