namespace Beacon.Core;

/// <summary>
/// Decides what a Creator's follow-up decision means for a memory.
///
/// - Snooze emphasis for a day.
/// - Mark done clears emphasis until eight days after the occurrence's projected end.
/// - Dismiss clears emphasis for good. The memory and its place on a day are untouched.
/// </summary>
public static class FollowUpLifecycle
{
    /// <summary>
    /// The snooze is measured from `now` and not from local midnight. A snooze at 21:00 lasts until
    /// 21:00 the next day.
    /// </summary>
    public static readonly TimeSpan SnoozeFor = TimeSpan.FromDays(1);
    /// <summary>
    /// This far-future instant stands for a dismissal that never lapses, because StateOf compares
    /// it against `now`.
    /// </summary>
    public static readonly DateTimeOffset Never = new(9999, 1, 1, 0, 0, 0, TimeSpan.Zero);

    public static DateTimeOffset EmphasisUntil(
        FollowUpDecision decision,
        MemoryOccurrence occurrence,
        DateTimeOffset now,
        TimeZoneInfo? zone = null)
    {
        switch (decision)
        {
            case FollowUpDecision.Snooze:
                return now + SnoozeFor;

            case FollowUpDecision.Dismiss:
                return Never;

            default:
                var state = MemoryTemporal.StateOf(occurrence, MemoryTemporal.TodayIn(now, zone));
                // Mark done is the fallback branch. The projected end plus eight days gives, for
                // example, an end on the 10th returning emphasis from the 18th.
                var next = state.EndsOn.AddDays(8);
                // The local date is stored as midnight UTC, so in zones ahead of UTC the emphasis
                // returns shortly before local midnight.
                return new DateTimeOffset(next.ToDateTime(TimeOnly.MinValue), TimeSpan.Zero);
        }
    }

    public static string Confirmation(FollowUpDecision decision) => decision switch
    {
        FollowUpDecision.Snooze => "Snoozed until tomorrow.",
        FollowUpDecision.Dismiss => "Dismissed. The memory and its calendar entry stay.",
        _ => "Marked done. It will come back if the date comes round again."
    };
}
