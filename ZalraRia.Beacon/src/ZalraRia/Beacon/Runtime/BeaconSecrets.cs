/*
 * Chooses and holds the password store for the running platform, together with the shared
 * redactor. On Linux a keyring store is created and refreshed asynchronously. Tick then reapplies
 * the fallback setting, logs once if that refresh faulted, and warns once if the store settled on
 * a backend other than the keyring. Elsewhere the backend is chosen once, and the
 * WindowsDataProtection backend reads and writes secrets.dat in the data directory. Shutdown
 * disposes the store and reverts to a disabled one.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using ZalraRia.Beacon.Config;
using ZalraRia.Beacon.Secrets;
using ZalraRia.Cyribex.Crucible;

namespace ZalraRia.Beacon.Runtime;

public static class BeaconSecrets
{
    /// <summary>
    /// Starts as a DisabledSecretStore and returns to one on Shutdown.
    /// </summary>
    public static ISecretStore Store { get; private set; } = new DisabledSecretStore();
    public static SecretRedactor Redactor { get; } = new SecretRedactor();

    private static Task<bool> refresh;
    private static bool reportedFallback;
    private static BeaconConfig linuxSettings;

    public static void Initialize(BeaconConfig settings, CyribexLog log)
    {
        SecretPlatform platform = RuntimeInformation
                .IsOSPlatform(OSPlatform.Windows) ? SecretPlatform.Windows
            : RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? SecretPlatform.Linux
            : SecretPlatform.Other;
        if (platform == SecretPlatform.Linux)
        {
            linuxSettings = settings;
            var store = new LinuxKeyringStore(settings.Get(BeaconSettings.Passwords.LinuxFallback));
            Store = store;
            // Not awaited here; Tick observes completion and clears the task.
            refresh = store.RefreshAsync(default);
            // Allows the fallback warning again after reinitialising.
            reportedFallback = false;
            return;
        }
        SecretBackend backend = SecretStores.Choose(platform, false,
            settings.Get(BeaconSettings.Passwords.LinuxFallback));
        Store = backend switch
        {
            SecretBackend.WindowsDataProtection => new DpapiSecretStore(ReadSecretFile, WriteSecretFile),
            SecretBackend.Disabled => new DisabledSecretStore(),
            _ => MemorySecretStore.SessionOnly()
        };
        log.Info($"Beacon password storage: {Store.Backend}.");
    }

    public static string SecretFilePath => Path.Combine(
        BeaconServers.DataDirectory, "secrets.dat");

    public static void Shutdown()
    {
        (Store as IDisposable)?.Dispose();
        Store = new DisabledSecretStore();
        refresh = null;
        linuxSettings = null;
        Redactor.Clear();
    }

    public static void Tick(CyribexLog log)
    {
        if (Store is LinuxKeyringStore linux && linuxSettings != null)
            linux.SetFallback(
                linuxSettings.Get(BeaconSettings.Passwords.LinuxFallback));
        if (refresh?.IsCompleted == true)
        {
            if (refresh.IsFaulted)
                log.Warning("Beacon keyring initialization failed; no password was saved.");
            refresh = null;
        }
        // Warns once per Initialize, and only after the keyring store reports a backend other than
        // LinuxKeyring.
        if (Store is LinuxKeyringStore && Store.Backend != SecretBackend.LinuxKeyring
            && !reportedFallback)
        {
            reportedFallback = true;
            log.Warning($"{BeaconText.Text("secret_store_failed")} "
                + BeaconText.Text(SecretStores.StorageLineKey(Store.Backend)));
        }
    }

    /// <summary>
    /// A missing file is passed to the store as null.
    /// </summary>
    private static string ReadSecretFile()
        => File.Exists(SecretFilePath) ? File.ReadAllText(SecretFilePath) : null;

    private static void WriteSecretFile(string text)
        => BeaconServers.WriteAtomically(SecretFilePath, text);
}
