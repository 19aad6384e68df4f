/*
 * Validates secret references and provides the simple stores and backend choice. SecretReference
 * checks names and secrets before any store acts. MemorySecretStore keeps secrets in a dictionary,
 * and DisabledSecretStore refuses to keep any. SecretStores picks a backend for a platform and the
 * text key that describes it.
 */
namespace ZalraRia.Beacon.Secrets;

public static class SecretReference
{
    /// <summary>
    /// A valid reference is 1 to 64 ASCII letters, digits, hyphens or underscores. server-1_a
    /// passes; an empty string, one with a space or an accented letter, or 65 characters fails.
    /// </summary>
    public static bool IsValid(string? reference)
    {
        if (string.IsNullOrEmpty(reference) || reference.Length > 64)
        {
            return false;
        }

        foreach (var c in reference)
        {
            if (c is not (>= '0' and <= '9' or >= 'a' and <= 'z'
                or >= 'A' and <= 'Z' or '-' or '_'))
            {
                return false;
            }
        }

        return true;
    }

    public static void Require(string reference, string secret)
    {
        if (!IsValid(reference))
        {
            throw new ArgumentException("Invalid secret reference.", nameof(reference));
        }

        // Null or empty secrets are rejected along with the reference check, so the stores never
        // hold an empty value.
        if (string.IsNullOrEmpty(secret))
        {
            throw new ArgumentException("An empty secret is not stored.", nameof(secret));
        }
    }

    public static void Require(string reference)
    {
        if (!IsValid(reference))
        {
            throw new ArgumentException("Invalid secret reference.", nameof(reference));
        }
    }
}

/// <summary>
/// Not synchronized; LinuxKeyringStore touches its session instance only under its own lock.
/// </summary>
public sealed class MemorySecretStore(
    SecretBackend backend = SecretBackend.Memory,
    SecretAvailability availability = SecretAvailability.Available) : ISecretStore
{
    private readonly Dictionary<string, string> secrets = new(StringComparer.Ordinal);

    public static MemorySecretStore SessionOnly() => new(
        SecretBackend.SessionOnly,
        SecretAvailability.SessionOnly);

    public SecretBackend Backend { get; } = backend;

    public SecretAvailability Availability { get; } = availability;

    public SecretFailure LastFailure => SecretFailure.None;

    public bool Store(string reference, string secret)
    {
        SecretReference.Require(reference, secret);
        // Storing an existing reference replaces the old secret.
        secrets[reference] = secret;
        return true;
    }

    public bool TryRead(string reference, out string secret)
    {
        SecretReference.Require(reference);
        if (secrets.TryGetValue(reference, out var found))
        {
            secret = found;
            return true;
        }

        secret = "";
        return false;
    }

    /// <summary>
    /// An invalid reference returns false instead of throwing, unlike TryRead and Forget.
    /// </summary>
    public bool Contains(string reference) =>
        SecretReference.IsValid(reference) && secrets.ContainsKey(reference);

    public bool Forget(string reference)
    {
        SecretReference.Require(reference);
        return secrets.Remove(reference);
    }

    /// <summary>
    /// Returns how many secrets were dropped.
    /// </summary>
    public int ForgetAll()
    {
        var removed = secrets.Count;
        secrets.Clear();
        return removed;
    }
}

/// <summary>
/// Keeps nothing: reads miss, Store refuses and records Unavailable, and Contains, Forget and
/// ForgetAll skip reference validation and report nothing.
/// </summary>
public sealed class DisabledSecretStore : ISecretStore
{
    public SecretBackend Backend => SecretBackend.Disabled;

    public SecretAvailability Availability => SecretAvailability.Unavailable;

    public SecretFailure LastFailure { get; private set; }

    public bool Store(string reference, string secret)
    {
        SecretReference.Require(reference, secret);
        LastFailure = SecretFailure.Unavailable;
        return false;
    }

    public bool TryRead(string reference, out string secret)
    {
        SecretReference.Require(reference);
        secret = "";
        return false;
    }

    public bool Contains(string reference) => false;

    public bool Forget(string reference) => false;

    public int ForgetAll() => 0;
}

public static class SecretStores
{
    /// <summary>
    /// Default fallback policy: keep secrets in session memory rather than refusing them.
    /// </summary>
    public const LinuxFallback DefaultLinuxFallback = LinuxFallback.SessionOnly;

    /// <summary>
    /// Windows always gets data protection, whatever the keyring flag. Linux with a usable keyring
    /// gets the keyring. Everything else, including platforms other than Windows or Linux, gets the
    /// fallback; Linux with no keyring and Disabled gives Disabled.
    /// </summary>
    public static SecretBackend Choose(
        SecretPlatform platform,
        bool keyringUsable,
        LinuxFallback fallback) =>
        platform == SecretPlatform.Windows
            ? SecretBackend.WindowsDataProtection
            : platform == SecretPlatform.Linux && keyringUsable
            ? SecretBackend.LinuxKeyring
            : fallback == LinuxFallback.Disabled
            ? SecretBackend.Disabled
            : SecretBackend.SessionOnly;

    /// <summary>
    /// Returns the same strings as the Storage constants in BeaconTextKeys; Memory, SessionOnly and
    /// any other backend map to storage_session.
    /// </summary>
    public static string StorageLineKey(SecretBackend backend) => backend switch
    {
        SecretBackend.WindowsDataProtection => "storage_windows",
        SecretBackend.LinuxKeyring => "storage_keyring",
        SecretBackend.Disabled => "storage_disabled",
        _ => "storage_session"
    };
}
