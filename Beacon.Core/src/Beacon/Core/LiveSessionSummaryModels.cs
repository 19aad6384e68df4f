/*
 * Immutable records for a live session's timeline events, the session grouping them, and the
 * counts from folding a duplicate viewer into a canonical one.
 */
namespace Beacon.Core;

public sealed record LiveTimelineEvent(LiveTimelineEventType Type, DateTimeOffset At, string Title, string Detail, Guid? ViewerId = null, Guid? GoalId = null)
{
    /// <summary>
    /// Converts to the host's local time zone first, so 14:05 local shows as "2:05 PM".
    /// </summary>
    public string TimeLabel => At.LocalDateTime.ToString("h:mm tt");
    public bool HasAction => ViewerId.HasValue || GoalId.HasValue;
    /// <summary>
    /// A viewer link wins when both ids are set; empty exactly when HasAction is false.
    /// </summary>
    public string ActionLabel => ViewerId.HasValue ? "View person" : GoalId.HasValue ? "View goal" : string.Empty;
}
public sealed record LiveTimelineSession(Guid SessionId, DateTimeOffset StartedAt, DateTimeOffset EndedAt, string Label, IReadOnlyList<LiveTimelineEvent> Events);
public sealed record ViewerConsolidation(
    string StablePlatformViewerId,
    Guid CanonicalViewerId,
    Guid DuplicateViewerId,
    int MemoriesMoved,
    int SuggestionsMoved,
    int RemindersMoved,
    int NotesMoved,
    int TagsMoved,
    int ActivitiesMoved,
    int ActivitiesSkippedAsDuplicate,
    DateTimeOffset FirstSeenAt,
    DateTimeOffset LastSeenAt,
    int TotalSessionsSeen,
    int TotalCommentsObserved);
