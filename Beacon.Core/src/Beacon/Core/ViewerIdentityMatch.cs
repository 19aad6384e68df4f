namespace Beacon.Core;

/// <summary>
/// The identity half of a viewer match.
/// </summary>
public sealed record ViewerIdentityMatch(
    Guid IdentityId,
    Guid ViewerProfileId,
    Platform Platform,
    string? StablePlatformViewerId);
