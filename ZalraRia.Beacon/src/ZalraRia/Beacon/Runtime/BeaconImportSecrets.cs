/*
 * Stores imported server passwords in the background and keeps each password registered with the
 * redactor until its operation ends. Start tracks the secret and launches a store action. Its
 * success and failure callbacks both add a redacted report, log it, raise Reported and dispose the
 * pending record. Busy stays true while any record remains, and Reset disposes them all.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalraRia.Beacon.Runtime;

internal static class BeaconImportSecrets
{
    private static readonly List<Pending> pending = new List<Pending>();
    private static readonly List<string> reports = new List<string>();
    private sealed class Pending : IDisposable
    {
        private string secret;
        internal IDisposable Operation;
        internal Pending(string secret)
        { this.secret = secret; BeaconSecrets.Redactor.Track(secret); }
        public void Dispose()
        {
            Operation?.Dispose(); Operation = null;
            // Dispose removes the record from pending, which is why Reset iterates a copy.
            BeaconSecrets.Redactor.Untrack(secret); secret = null; pending.Remove(this);
        }
    }

    internal static bool Busy => pending.Count > 0;
    internal static IReadOnlyList<string> Reports => reports.AsReadOnly();
    internal static event Action<string> Reported;
    internal static void Start(string reference, string name, string password)
    {
        // Reports accumulate per batch: they are cleared only when a new import starts with
        // nothing pending.
        if (pending.Count == 0) reports.Clear();
        Pending entry = new Pending(password);
        pending.Add(entry);
        entry.Operation = BeaconSecretActions.Run(
            ct => BeaconSecretActions.Store(reference, password, ct), stored =>
            {
                try
                {
                    string text = BeaconSecrets.Redactor.Clean(BeaconText.Format(
                        stored ? "password_saved" : "import_password_not_stored", name));
                    reports.Add(text); Plugin.Log?.Info(text); Reported?.Invoke(text);
                }
                finally { entry.Dispose(); }
            }, () => {
                try
                {
                    string text = BeaconSecrets.Redactor.Clean(
                        BeaconText.Format("import_password_not_stored", name));
                    reports.Add(text); Plugin.Log?.Warning(text); Reported?.Invoke(text);
                }
                finally { entry.Dispose(); }
            });
    }

    internal static void Reset()
    {
        foreach (Pending entry in pending.ToArray()) entry.Dispose();
        reports.Clear(); Reported = null; BeaconCommand.ResetPreview();
    }
}
