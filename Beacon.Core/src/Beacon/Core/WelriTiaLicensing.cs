namespace Beacon.Core;

/// <summary>
/// Shared licensing contract with the activation server.
/// </summary>
public static class WelriTiaLicensing
{
    /// <summary>The catalogue product id.</summary>
    public const string ProductId = "welritia";

    /// <summary>Wire prefix of the activation token.</summary>
    public const string TokenPrefix = "TOWSACT1";

    /// <summary>Activation endpoint.</summary>
    public const string ActivationEndpoint = "https://licensing.example/api/license/activate";

    /// <summary>The TikTok connect endpoint, on the same host as ActivationEndpoint.</summary>
    public const string EulerConnectEndpoint = "https://licensing.example/api/welritia/tiktok/connect";

    /// <summary>Revalidation cadence: once per 24 hours, not per launch.</summary>
    public static readonly TimeSpan RevalidateEvery = TimeSpan.FromHours(24);

    /// <summary>
    /// Offline grace window: 30 days.
    /// </summary>
    public static readonly TimeSpan OfflineGrace = TimeSpan.FromDays(30);

    /// <summary>
    /// The offline-warning threshold: 21 days.
    /// </summary>
    public static readonly TimeSpan OfflineWarningAfter = TimeSpan.FromDays(21);

    /// <summary>
    /// The timed trial window.
    /// </summary>
    public static readonly TimeSpan TrialDuration = TimeSpan.FromDays(7);

    /// <summary>
    /// Accepted licence key prefixes.
    /// </summary>
    public static readonly string[] KeyPrefixes = ["SS", "TOWS"];

    /// <summary>
    /// The trial plan id.
    /// </summary>
    public const string TrialPlan = "trial";

    /// <summary>Where a buyer goes to buy WelriTia.</summary>
    public const string PurchaseUrl = "https://licensing.example/products/welritia";

    /// <summary>
    /// True when a string has the shape of a WelriTia licence key: a known prefix
    /// followed by five dash-separated groups of five letters or digits. A quick
    /// local check so a mistyped key never reaches the network.
    /// </summary>
    public static bool LooksLikeLicenseKey(string key)
    {
        // Null, empty or whitespace fails before splitting.
        if (string.IsNullOrWhiteSpace(key))
        {
            return false;
        }

        // Upper-cased first, so lower-case prefixes such as "ss" still match.
        var parts = key.Trim().ToUpperInvariant().Split('-');
        // Six parts: the prefix and five groups. "SS-ABCDE-12345-FGHIJ-67890-KLMNO" passes; a
        // sixth group fails.
        if (parts.Length != 6 || !KeyPrefixes.Contains(parts[0]))
        {
            return false;
        }

        // char.IsLetterOrDigit accepts any Unicode letter or digit, not only ASCII, so the server
        // may still reject a key that passes.
        return parts.Skip(1).All(x => x.Length == 5 && x.All(char.IsLetterOrDigit));
    }

    /// <summary>
    /// Normalise a key: trimmed and upper-cased. Keys entered by hand are not
    /// reliably one case.
    /// </summary>
    public static string Normalise(string key) => key.Trim().ToUpperInvariant();
}
