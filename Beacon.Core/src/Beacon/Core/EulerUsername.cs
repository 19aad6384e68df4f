namespace Beacon.Core;

/// <summary>
/// Validates euler usernames.
/// </summary>
public static class EulerUsername
{
    private const int MinLength = 2;

    private const int MaxLength = 24;

    /// <summary>
    /// Returns the username when it is well-formed, otherwise null. A leading <c>@</c>
    /// is accepted and dropped. Underscores and dots are valid anywhere in the name.
    /// </summary>
    public static string? Normalize(string? handle)
    {
        var name = handle?.Trim().TrimStart('@');
        // Length is checked after trimming and dropping leading @ signs, so "@ab" passes as "ab".
        if (string.IsNullOrEmpty(name) || name.Length < MinLength || name.Length > MaxLength) return null;
        foreach (var ch in name)
        {
            // Only ASCII letters and digits count; accented or other Unicode letters are rejected.
            if (!(char.IsAsciiLetterOrDigit(ch) || ch == '.' || ch == '_')) return null;
        }
        return name;
    }
}
