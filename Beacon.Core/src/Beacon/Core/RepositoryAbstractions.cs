/*
 * Persistence and processing contracts for the live side. IBeaconRepository takes a creator id on
 * every call and covers viewer identities and profiles, per-session activity, card display
 * history, and memory suggestions through to acceptance or denial. ICreatorIdentityStore loads the
 * creator, ILiveSessionStore records a stream session's start and its completion time, and
 * IChatEventProcessor handles one chat event within a creator's session, given the connector
 * settings and a card cooldown.
 */
namespace Beacon.Core;

/// <summary>
/// Lookups return null when nothing matches; every call is scoped to one creator.
/// </summary>
public interface IBeaconRepository
{
    /// <summary>
    /// The lookup receives both the stable viewer id and the username for one platform.
    /// </summary>
    Task<ViewerIdentityMatch?> FindIdentityAsync(Guid creatorId, Platform platform, string stableViewerId, string username, CancellationToken cancellationToken = default);
    Task<ViewerProfile?> GetViewerAsync(Guid creatorId, Guid viewerId, CancellationToken cancellationToken = default);
    Task<ViewerProfile> CreateViewerAsync(ViewerProfile viewer, CancellationToken cancellationToken = default);
    Task UpdateViewerAsync(ViewerProfile viewer, CancellationToken cancellationToken = default);
    Task UpdateViewerIdentityAsync(ViewerProfile viewer, CancellationToken cancellationToken = default);
    /// <summary>
    /// The avatar URL is the only nullable value, and seenAt comes from the caller rather than from
    /// the store.
    /// </summary>
    Task TouchIdentityAsync(Guid creatorId, Guid identityId, string stableViewerId, string username, string displayName, string? avatarUrl, DateTimeOffset seenAt, CancellationToken cancellationToken = default);
    /// <summary>
    /// These two checks and WasCardDisplayedAsync are scoped to one session as well as one creator
    /// and viewer.
    /// </summary>
    Task<bool> WasViewerActiveAsync(Guid creatorId, Guid sessionId, Guid viewerId, CancellationToken cancellationToken = default);
    Task<bool> WasViewerEventObservedAsync(Guid creatorId, Guid sessionId, Guid viewerId, ChatEventType eventType, CancellationToken cancellationToken = default);
    Task SaveActivityAsync(ViewerSessionActivity activity, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike WasCardDisplayedAsync, this looks across sessions and returns the time of a display
    /// rather than a yes or no.
    /// </summary>
    Task<DateTimeOffset?> GetLastCardDisplayedAtAsync(Guid creatorId, Guid viewerId, CancellationToken cancellationToken = default);
    Task<bool> WasCardDisplayedAsync(Guid creatorId, Guid sessionId, Guid viewerId, CancellationToken cancellationToken = default);
    Task AddSuggestionAsync(MemorySuggestion suggestion, CancellationToken cancellationToken = default);
    Task UpdateSuggestionAsync(MemorySuggestion suggestion, CancellationToken cancellationToken = default);
    Task<MemorySuggestion?> GetSuggestionAsync(Guid creatorId, Guid suggestionId, CancellationToken cancellationToken = default);
    /// <summary>
    /// editedSummary may be null. Accepting yields the resulting memory, while denying returns
    /// nothing.
    /// </summary>
    Task<ViewerMemory?> AcceptSuggestionAsync(Guid creatorId, Guid suggestionId, string? editedSummary, bool retainSourceMessage, CancellationToken cancellationToken = default);
    Task DenySuggestionAsync(Guid creatorId, Guid suggestionId, CancellationToken cancellationToken = default);
}
public interface ICreatorIdentityStore { Task<CreatorIdentity> LoadAsync(CancellationToken cancellationToken = default); }
public interface ILiveSessionStore { Task AddStreamSessionAsync(StreamSession session, CancellationToken cancellationToken = default); Task CompleteStreamSessionAsync(Guid creatorId, Guid sessionId, DateTimeOffset endedAt, CancellationToken cancellationToken = default); }
/// <summary>
/// The cooldown is passed on every call rather than stored with the processor.
/// </summary>
public interface IChatEventProcessor { Task<ChatProcessingResult> ProcessAsync(Guid creatorId, Guid sessionId, ChatEvent chatEvent, TikFinitySettings settings, TimeSpan cardCooldown, CancellationToken cancellationToken = default); }
