namespace Beacon.Core;

/// <summary>An obtained euler token and the account it unlocks.</summary>
/// <param name="Credential">The token.</param>
/// <param name="Username">The account the token was obtained for.</param>
/// <param name="ExpiresAt">When the token stops being accepted.</param>
public sealed record EulerGrant(string Credential, string Username, DateTimeOffset ExpiresAt);

/// <summary>
/// The persisted euler account. Holds no credential.
/// </summary>
public sealed class EulerSettings
{
    /// <summary>The account the held token was obtained for. Empty when none is held.</summary>
    public string Username { get; set; } = string.Empty;
}
