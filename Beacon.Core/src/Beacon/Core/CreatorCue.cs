/*
 * Immutable records carry creator cues, live coaching observations, conversation prompts and
 * community goal progress; only the observation and goal-progress records compute values, deriving
 * display text from their fields.
 */
namespace Beacon.Core;

public sealed record CreatorCue(
    Guid Id,
    string Key,
    CreatorCueCategory Category,
    CreatorCuePriority Priority,
    string Title,
    string Message,
    DateTimeOffset CreatedAt,
    TimeSpan Duration,
    Guid? ViewerId = null,
    Guid? GoalId = null,
    bool SuppressForLiveWhenDismissed = true);

public sealed record LiveCoachObservation(
    Guid Id,
    string Key,
    string Title,
    string Detail,
    DateTimeOffset OccurredAt,
    CreatorCueCategory Category,
    Guid? ViewerId = null,
    Guid? GoalId = null)
{
    /// <summary>
    /// Converts to the machine's local time zone first, so the label shifts with host time zone,
    /// e.g. "Mar 5 · 3:07 PM".
    /// </summary>
    public string TimeLabel => OccurredAt.LocalDateTime.ToString("MMM d · h:mm tt");
}

public sealed record ConversationPrompt(
    string Text,
    ConversationIdeaCategory Category,
    string SourceLabel,
    Guid? SourceId = null);

public sealed record CommunityGoalProgress(
    CreatorCommunityGoal Goal,
    int Current,
    string Name)
{
    public int Remaining => Math.Max(0, Goal.Target - Current);
    /// <summary>
    /// Caps the shown count at the target: Current 12, Target 10 gives "10 / 10", and Remaining
    /// gives 0.
    /// </summary>
    public string ProgressLabel => $"{Math.Min(Current, Goal.Target)} / {Goal.Target}";
    public string StateLabel => Goal.State switch
    {
        CommunityGoalState.Completed => $"Completed at {ProgressLabel}",
        CommunityGoalState.Ended => $"Ended at {Current} / {Goal.Target}",
        _ => ProgressLabel
    };
}
