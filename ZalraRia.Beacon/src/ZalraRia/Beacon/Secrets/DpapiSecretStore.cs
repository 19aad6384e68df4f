using System.Security.Cryptography;
using System.Text;

namespace ZalraRia.Beacon.Secrets;

/// <summary>
/// Windows data protection for the current user. Each secret is protected on its own and kept as
/// a "reference=base64" line of one text file, read and written through the two delegates (null
/// text means no file yet). Contains looks at the lines only and never decrypts.
/// </summary>
public sealed class DpapiSecretStore(Func<string> readFile, Action<string> writeFile) : ISecretStore
{
    /// <summary>Protected blobs by reference, loaded from the file on first use.</summary>
    private Dictionary<string, string>? sealedSecrets;

    public SecretBackend Backend => SecretBackend.WindowsDataProtection;

    public SecretAvailability Availability => SecretAvailability.Available;

    public SecretFailure LastFailure { get; private set; }

    public bool Store(string reference, string secret)
    {
        SecretReference.Require(reference, secret);
        return Change(entries =>
        {
            var blob = ProtectedData.Protect(
                Encoding.UTF8.GetBytes(secret),
                null,
                DataProtectionScope.CurrentUser);
            entries[reference] = Convert.ToBase64String(blob);
            return true;
        });
    }

    public bool TryRead(string reference, out string secret)
    {
        SecretReference.Require(reference);
        secret = "";
        string? blob;
        try
        {
            if (!Load().TryGetValue(reference, out blob))
            {
                return false;
            }
        }
        catch (Exception exception) when (exception is IOException
            or UnauthorizedAccessException or FormatException)
        {
            LastFailure = SecretFailure.Unavailable;
            return false;
        }

        try
        {
            secret = Encoding.UTF8.GetString(ProtectedData.Unprotect(
                Convert.FromBase64String(blob),
                null,
                DataProtectionScope.CurrentUser));
            LastFailure = SecretFailure.None;
            return true;
        }
        catch (Exception exception) when (exception is CryptographicException or FormatException)
        {
            // Present but not readable by this user on this machine: protected somewhere else.
            LastFailure = SecretFailure.Missing;
            return false;
        }
    }

    public bool Contains(string reference)
    {
        try
        {
            return SecretReference.IsValid(reference) && Load().ContainsKey(reference);
        }
        catch (Exception exception) when (exception is IOException
            or UnauthorizedAccessException or FormatException)
        {
            return false;
        }
    }

    public bool Forget(string reference)
    {
        SecretReference.Require(reference);
        return Change(entries => entries.Remove(reference));
    }

    public int ForgetAll()
    {
        var removed = 0;
        return Change(entries =>
        {
            removed = entries.Count;
            entries.Clear();
            return removed > 0;
        }) ? removed : 0;
    }

    /// <summary>
    /// Applies a change to a copy, writes the file when it changed, and keeps the copy only once
    /// written.
    /// </summary>
    private bool Change(Func<Dictionary<string, string>, bool> change)
    {
        try
        {
            var entries = new Dictionary<string, string>(Load(), StringComparer.Ordinal);
            if (!change(entries))
            {
                return false;
            }

            var text = new StringBuilder();
            foreach (var entry in entries.OrderBy(e => e.Key, StringComparer.Ordinal))
            {
                text.Append(entry.Key).Append('=').Append(entry.Value).Append('\n');
            }

            writeFile(text.ToString());
            sealedSecrets = entries;
            LastFailure = SecretFailure.None;
            return true;
        }
        catch (Exception exception) when (exception is IOException
            or UnauthorizedAccessException or FormatException or CryptographicException)
        {
            LastFailure = SecretFailure.Unavailable;
            return false;
        }
    }

    /// <summary>
    /// A malformed line throws FormatException, so a file that cannot be read is never rewritten
    /// over.
    /// </summary>
    private Dictionary<string, string> Load()
    {
        if (sealedSecrets != null)
        {
            return sealedSecrets;
        }

        var entries = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var line in (readFile() ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries))
        {
            var parts = line.TrimEnd('\r').Split('=', 2);
            if (parts.Length != 2 || !SecretReference.IsValid(parts[0]))
            {
                throw new FormatException("Unreadable secrets file line.");
            }

            entries[parts[0]] = parts[1];
        }

        sealedSecrets = entries;
        return entries;
    }
}
