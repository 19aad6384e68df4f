namespace Beacon.Core;

/// <summary>
/// The constants that make up a Twitch client application following OAuth's
/// device flow: https://dev.twitch.tv/docs/authentication/
/// </summary>
public static class TwitchAuth
{
    /// <summary>
    /// Beacon's Twitch application Client ID.
    /// </summary>
    public const string ClientId = "YOUR_TWITCH_CLIENT_ID";

    /// <summary>
    /// True whenever ClientId has visible text, whatever that text is.
    /// </summary>
    public static bool IsConfigured => !string.IsNullOrWhiteSpace(ClientId);

    /// <summary>
    /// Decides whether a URI Twitch supplied may be shown to the Creator.
    /// </summary>
    /// <remarks>
    /// Requires an absolute https:// URI whose host is twitch.tv or a
    /// subdomain of it (e.g. www.twitch.tv).
    /// </remarks>
    public static bool IsUsableVerificationUrl(string? candidate, out string url)
    {
        url = "";
        if (string.IsNullOrWhiteSpace(candidate))
            return false;

        if (!Uri.TryCreate(candidate, UriKind.Absolute, out var uri))
            return false;

        if (uri.Scheme != Uri.UriSchemeHttps)
            return false;

        // The leading dot stops hosts such as "eviltwitch.tv" from matching, while allowing any
        // depth of subdomain.
        if (!uri.Host.Equals("twitch.tv", StringComparison.OrdinalIgnoreCase) &&
            !uri.Host.EndsWith(".twitch.tv", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // The caller gets the original string back, not the normalised Uri form.
        url = candidate;
        return true;
    }

    public const string DeviceEndpoint = "https://id.twitch.tv/oauth2/device";
    public const string TokenEndpoint = "https://id.twitch.tv/oauth2/token";
    public const string ValidateEndpoint = "https://id.twitch.tv/oauth2/validate";
    public const string SubscriptionsEndpoint = "https://api.twitch.tv/helix/eventsub/subscriptions";

    public const string DeviceCodeGrantType = "urn:ietf:params:oauth:grant-type:device_code";
    public const string RefreshGrantType = "refresh_token";

    /// <summary>
    /// The scope for reading chat messages.
    /// </summary>
    public const string ReadChatScope = "user:read:chat";

    /// <summary>
    /// What Beacon requests on every flow.
    /// </summary>
    public static IReadOnlyList<string> CoreScopes { get; } = [ReadChatScope];

    /// <summary>
    /// Tokens are revalidated on this interval, so a check happens within each hour.
    /// </summary>
    public static readonly TimeSpan ValidationInterval = TimeSpan.FromMinutes(55);

    /// <summary>
    /// Refresh an access token this long before its stated expiry, so an
    /// in-flight request never loses the race with the clock.
    /// </summary>
    public static readonly TimeSpan RefreshMargin = TimeSpan.FromMinutes(5);
}

/// <summary>
/// Tokens Beacon holds between requests.
/// </summary>
/// <remarks>
/// <see cref="AccessToken"/> and <see cref="RefreshToken"/> are secrets.
/// ToString deliberately names neither secret.
/// </remarks>
public sealed record TwitchTokens(
    string AccessToken,
    string RefreshToken,
    DateTimeOffset ExpiresAt,
    IReadOnlyList<string> Scopes,
    string UserId = "",
    string Login = "")
{
    public bool NeedsRefresh(DateTimeOffset now) =>
        now >= ExpiresAt - TwitchAuth.RefreshMargin;

    public bool HasScope(string scope) =>
        Scopes.Any(x => string.Equals(x, scope, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// This replaces the record's generated member printing, so ToString and logging never include
    /// either token. UserId is left out too.
    /// </summary>
    private bool PrintMembers(System.Text.StringBuilder builder)
    {
        builder
            .Append("Login = ").Append(Login)
            .Append(", ExpiresAt = ").Append(ExpiresAt.ToString("O"))
            .Append(", Scopes = ").Append(string.Join(' ', Scopes))
            .Append(", AccessToken = <redacted>, RefreshToken = <redacted>");
        return true;
    }
}
