/*
 * Immutable record of one session's totals: duration, viewer and card counts, suggestion outcomes,
 * follow-ups, the viewers and conversations flagged for review, and whether the session was
 * interrupted.
 */
namespace Beacon.Core;

public sealed record SessionSummary(
    Guid SessionId,
    TimeSpan Duration,
    int UniqueCommenters,
    int NewViewers,
    int ReturningViewers,
    int CardsDisplayed,
    int CardsQueued,
    int SuggestionsCreated,
    int SuggestionsAccepted,
    int SuggestionsDenied,
    int FollowUpsCreated,
    IReadOnlyList<Guid> ViewersWorthReviewing,
    IReadOnlyList<string> ImportantConversations,
    bool WasInterrupted);
