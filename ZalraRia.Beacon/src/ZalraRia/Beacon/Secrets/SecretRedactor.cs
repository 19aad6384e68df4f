/*
 * Replaces registered secret strings in text with Mask: Track and Untrack adjust a per-secret
 * count, and Clean masks every secret whose count is still above zero.
 */
namespace ZalraRia.Beacon.Secrets;

/// <summary>
/// Tracking is counted, so a secret tracked for several entries stays
/// redacted until each of them has untracked it.
/// </summary>
public sealed class SecretRedactor
{
    private readonly Dictionary<string, int> secrets = new(StringComparer.Ordinal);

    public void Track(string secret)
    {
        // Empty secrets are never tracked; string.Replace throws on an empty search string, so one
        // would break Clean.
        if (string.IsNullOrEmpty(secret))
        {
            return;
        }

        secrets[secret] = secrets.TryGetValue(secret, out var count) ? count + 1 : 1;
    }

    public void Untrack(string secret)
    {
        if (string.IsNullOrEmpty(secret)
            || !secrets.TryGetValue(secret, out var count))
        {
            return;
        }

        if (count > 1)
        {
            secrets[secret] = count - 1;
        }
        else
        {
            secrets.Remove(secret);
        }
    }

    public void Clear() => secrets.Clear();

    public string Clean(string message)
    {
        if (string.IsNullOrEmpty(message))
        {
            return "";
        }

        var clean = message;
        // Longer secrets are replaced first so that one containing another is masked whole: with
        // abc and abc123 tracked, abc123 becomes *** rather than ***123.
        foreach (var secret in secrets.Keys.OrderByDescending(s => s.Length))
        {
            clean = clean.Replace(secret, Mask);
        }

        return clean;
    }

    public const string Mask = "***";
}
