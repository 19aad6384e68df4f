namespace Beacon.Core;

/// <summary>Result of an unlink identity operation.</summary>
public sealed record UnlinkIdentityResult(
    UnlinkIdentityOutcome Outcome,
    Guid IdentityId,
    Guid OriginalPersonId,
    Guid DetachedPersonId,
    string? Message = null)
{
    /// <summary>True if the link was successfully removed.</summary>
    public bool IsSuccess => Outcome == UnlinkIdentityOutcome.Unlinked;
}
