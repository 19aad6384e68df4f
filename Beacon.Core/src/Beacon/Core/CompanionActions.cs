namespace Beacon.Core;

/// <summary>
/// The bounded action surface the companion page calls into. Members with a
/// body are no-op defaults; a real implementation serves the live data.
/// </summary>
public interface ICompanionActions
{
    /// <summary>The creator's companion card.</summary>
    Task<CompanionCard> CardAsync(Guid creatorId, CancellationToken ct);

    /// <summary>A free-form question for the creator's companion.</summary>
    Task<CompanionAskResult> AskAsync(Guid creatorId, string query, CancellationToken ct);

    /// <summary>Viewers matching a lookup query.</summary>
    Task<IReadOnlyList<CompanionPerson>> LookupAsync(Guid creatorId, string query, CancellationToken ct);

    /// <summary>Stores a memory note about a viewer.</summary>
    Task SaveMemoryAsync(Guid creatorId, Guid viewerId, string text, MemoryCategory category, CancellationToken ct);

    /// <summary>
    /// Required with no default, unlike DismissCueAsync, which clears a single cue.
    /// </summary>
    Task DismissAsync(Guid creatorId, CancellationToken ct);

    /// <summary>
    /// Pending cues and the hands-free snapshot. The default returns empty bodies.
    /// </summary>
    Task<CompanionLiveFeatures> LiveFeaturesAsync(Guid creatorId, CancellationToken ct)
        => Task.FromResult(new CompanionLiveFeatures(null, null));

    /// <summary>Marks one pending cue seen (dismissed). The default is a no-op.</summary>
    Task DismissCueAsync(Guid creatorId, Guid cueId, CancellationToken ct)
        => Task.CompletedTask;

    /// <summary>A rescue prompt for the host. The default returns null.</summary>
    Task<CompanionRescuePrompt?> RescueAsync(Guid creatorId, CancellationToken ct)
        => Task.FromResult<CompanionRescuePrompt?>(null);

    /// <summary>Viewer card. The default returns an "unavailable" placeholder card.</summary>
    Task<CompanionCard?> PersonAsync(Guid creatorId, Guid viewerId, CancellationToken ct)
        => Task.FromResult<CompanionCard?>(new CompanionCard(null, "Person unavailable", "", "",
            Array.Empty<CompanionBlock>()));

    /// <summary>Memory suggestions awaiting the creator's review. The default returns none.</summary>
    Task<IReadOnlyList<CompanionMemorySuggestion>> PendingMemoriesAsync(Guid creatorId, CancellationToken ct)
        => Task.FromResult<IReadOnlyList<CompanionMemorySuggestion>>(Array.Empty<CompanionMemorySuggestion>());

    /// <summary>
    /// Approves or rejects a pending memory suggestion, optionally with an
    /// edited summary. The default returns false.
    /// </summary>
    Task<bool> ResolveMemoryAsync(Guid creatorId, Guid suggestionId, bool approve, string? editedSummary, CancellationToken ct)
        => Task.FromResult(false);
}

/// <summary>A proposed memory entry about a viewer, awaiting the creator's review.</summary>
public sealed record CompanionMemorySuggestion(
    Guid Id,
    Guid ViewerId,
    string ViewerName,
    string Username,
    string ProposedSummary,
    string Subject,
    string SourceMessage,
    DateTimeOffset DetectedAt);

/// <summary>
/// A host rescue phrase for a viewer. Null from
/// <see cref="ICompanionActions.RescueAsync"/> while nothing is available.
/// </summary>
public sealed record CompanionRescuePrompt(string Text, string Source);
