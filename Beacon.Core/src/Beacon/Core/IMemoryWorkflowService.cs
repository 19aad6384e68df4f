/*
 * Declares the suggestion workflow for a creator and viewer: build a suggestion from a draft or
 * candidate, then accept it (optionally with an edited summary), deny it, snooze it until a time,
 * or suppress a whole category.
 */
namespace Beacon.Core;

public interface IMemoryWorkflowService
{
    Task<MemorySuggestion> CreateSuggestionAsync(Guid creatorId, Guid viewerId, MemorySuggestionDraft draft, CancellationToken cancellationToken = default);

    Task<MemorySuggestion> CreateCandidateSuggestionAsync(Guid creatorId, Guid viewerId, MemoryCandidate candidate, CancellationToken cancellationToken = default);

    /// <summary>
    /// The default body forwards to CreateCandidateSuggestionAsync with the same arguments, so
    /// implementers handle automated candidates identically unless they override it.
    /// </summary>
    Task<MemorySuggestion> CreateAutomatedCandidateSuggestionAsync(Guid creatorId, Guid viewerId, MemoryCandidate candidate, CancellationToken cancellationToken = default)
        => CreateCandidateSuggestionAsync(creatorId, viewerId, candidate, cancellationToken);

    Task<ViewerMemory> AcceptAsync(Guid creatorId, Guid suggestionId, string? editedSummary = null, CancellationToken cancellationToken = default);

    Task DenyAsync(Guid creatorId, Guid suggestionId, CancellationToken cancellationToken = default);

    Task SnoozeAsync(Guid creatorId, Guid suggestionId, DateTimeOffset until, CancellationToken cancellationToken = default);

    Task SuppressCategoryAsync(Guid creatorId, Guid viewerId, MemoryCategory category, CancellationToken cancellationToken = default);
}
