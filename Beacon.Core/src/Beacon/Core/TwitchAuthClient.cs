/*
 * Plain records that carry the Twitch device-code flow between the auth client and its callers:
 * the issued code, each token exchange result, what validation reports, and the status shown to
 * the user.
 */
using System.Collections.Generic;
using System.Text;

namespace Beacon.Core;

/// <summary>
/// A connection code Twitch has issued. The device code is kept out of the printed form.
/// </summary>
public sealed record TwitchDeviceAuthorization(
    string DeviceCode,
    string UserCode,
    string VerificationUri,
    System.DateTimeOffset ExpiresAt,
    System.TimeSpan PollInterval)
{
    /// <summary>
    /// Record ToString calls this to write its member list; returning true says members were
    /// written. PollInterval is left out as well.
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("UserCode = ").Append(UserCode)
            .Append(", VerificationUri = ").Append(VerificationUri)
            .Append(", ExpiresAt = ").Append(ExpiresAt.ToString("O"))
            .Append(", DeviceCode = <redacted>");
        return true;
    }
}

/// <summary>
/// Only Granted carries Tokens, and only Declined and Failed carry a Message; Pending and SlowDown
/// leave Message empty.
/// </summary>
public sealed record TwitchTokenResult(TwitchTokenOutcome Outcome, TwitchTokens? Tokens = null, string Message = "")
{
    public static TwitchTokenResult Granted(TwitchTokens tokens) => new(TwitchTokenOutcome.Granted, tokens);
    public static TwitchTokenResult Pending() => new(TwitchTokenOutcome.AuthorizationPending);
    public static TwitchTokenResult SlowDown() => new(TwitchTokenOutcome.SlowDown);
    public static TwitchTokenResult Declined(string message) => new(TwitchTokenOutcome.Declined, Message: message);
    public static TwitchTokenResult Failed(string message) => new(TwitchTokenOutcome.Failed, Message: message);
}

/// <summary>
/// What Twitch reports about a token it accepts.
/// </summary>
public sealed record TwitchValidation(string UserId, string Login, IReadOnlyList<string> Scopes, System.TimeSpan ExpiresIn);

public sealed record TwitchAuthStatus(
    TwitchAuthState State,
    string Message,
    string? UserCode = null,
    string? VerificationUri = null,
    string? Login = null)
{
    public const string DisconnectedMessage = "Twitch is not connected.";

    /// <summary>
    /// All optional fields stay null, so no code, address or login is shown.
    /// </summary>
    public static TwitchAuthStatus NotConnected() => new(TwitchAuthState.NotConnected, DisconnectedMessage);
}
