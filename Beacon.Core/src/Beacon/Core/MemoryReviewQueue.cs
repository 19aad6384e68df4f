namespace Beacon.Core;

/// <summary>
/// The creator's review queue: which suggestions are awaiting a decision.
/// </summary>
public static class MemoryReviewQueue
{
    /// <remarks>
    /// A snoozed suggestion comes due on its own once its snooze time has passed,
    /// without anything writing to it.
    /// </remarks>
    public static bool IsAwaitingReview(SuggestionStatus status, DateTimeOffset? snoozedUntil, DateTimeOffset now) =>
        status switch
        {
            SuggestionStatus.Pending => true,
            SuggestionStatus.Snoozed => snoozedUntil is { } until && until <= now,
            _ => false
        };

    public static bool IsAwaitingReview(MemorySuggestion suggestion, DateTimeOffset now) =>
        IsAwaitingReview(suggestion.Status, suggestion.SnoozedUntil, now);

    /// <summary>
    /// Whether a suggestion at this status can *become* awaiting review without anything
    /// writing to it -- true for Pending and Snoozed, false otherwise. Lets storage queries
    /// select a superset of the queue and leave the rest to
    /// <see cref="IsAwaitingReview(SuggestionStatus, DateTimeOffset?, DateTimeOffset)"/>.
    /// </summary>
    public static bool CouldBeAwaitingReview(SuggestionStatus status) =>
        status is SuggestionStatus.Pending or SuggestionStatus.Snoozed;
}

/// <summary>
/// The operator alert lines for a viewer: open reminders, milestones and a
/// pending-suggestion line.
/// </summary>
public static class CreatorAlertLines
{
    /// <summary>
    /// The suggestion the "Pending memory suggestion for X" line speaks about.
    /// </summary>
    /// <remarks>
    /// The <paramref name="preferred"/> suggestion when it is awaiting review, otherwise
    /// the newest one awaiting review.
    /// </remarks>
    public static MemorySuggestion? AwaitingReview(ViewerProfile viewer, DateTimeOffset now, Guid? preferred = null)
    {
        // Whether a snooze has run out depends on the now passed in, so the same profile can give
        // different results at different times.
        var awaiting = viewer.Suggestions.Where(x => MemoryReviewQueue.IsAwaitingReview(x, now)).ToList();
        // A preferred id that is not awaiting review is ignored, falling back to the newest by
        // DetectedAt; ties keep the original order because OrderByDescending is stable.
        return awaiting.FirstOrDefault(x => x.Id == preferred)
            ?? awaiting.OrderByDescending(x => x.DetectedAt).FirstOrDefault();
    }

    public static IReadOnlyList<string> For(ViewerProfile viewer, DateTimeOffset now)
    {
        var alerts = new List<string>();

        // At most three unresolved reminders, then two unarchived milestones, kept in collection
        // order; the suggestion line, if present, always comes last.
        foreach (var reminder in viewer.Reminders.Where(x => !x.IsResolved).Take(3))
        {
            alerts.Add($"{viewer.DisplayName}: {reminder.Text}");
        }

        foreach (var milestone in viewer.Memories.Where(x => !x.IsArchived && x.Category == MemoryCategory.Milestones)
                                       .Take(2))
        {
            alerts.Add($"{viewer.DisplayName}: {milestone.Summary}");
        }

        // This line only says a suggestion is pending; AwaitingReview gets no preferred id here,
        // so which suggestion counts does not change the output.
        if (AwaitingReview(viewer, now) is not null)
        {
            alerts.Add($"Pending memory suggestion for {viewer.DisplayName}");
        }

        return alerts;
    }
}
