/*
 * Turns a viewer profile into card text at a given time, and provides a clock whose time can be
 * fixed. The headline is the soonest unresolved reminder. Without one it is the highest-scoring
 * current memory, and failing that a placeholder. Milestones are the three newest current
 * milestone memories, and the manual notes lead the detail list.
 */
namespace Beacon.Core;

/// <summary>
/// UtcNow is set at construction and can be reassigned to move the time.
/// </summary>
public sealed class FixedClock : IClock
{
    public FixedClock(DateTimeOffset now) => UtcNow = now;

    public DateTimeOffset UtcNow { get; set; }
}

public sealed class ViewerCardRelevanceRanker : IViewerCardRelevanceRanker
{
    public ViewerCardPresentation Build(ViewerProfile viewer, DateTimeOffset now)
    {
        // Reminders with a due date come first, earliest first, and undated ones follow. Ties go
        // to the most recently updated reminder.
        var reminder = viewer.Reminders
            .Where(x => !x.IsResolved)
            .OrderBy(x => x.DueAt is null ? 1 : 0)
            .ThenBy(x => x.DueAt)
            .ThenByDescending(x => x.UpdatedAt)
            .FirstOrDefault()?.Text;

        string[] memory = viewer.Memories
            .Where(x => IsCurrent(x, now))
            .OrderByDescending(x => Score(x, now))
            .ThenByDescending(x => x.LastUpdatedAt)
            .Select(x => x.Summary)
            .ToArray();

        string[] milestones = viewer.Memories
            .Where(x => IsCurrent(x, now) && x.Category == MemoryCategory.Milestones)
            .OrderByDescending(x => x.LastUpdatedAt)
            .Select(x => x.Summary)
            .Take(3)
            .ToArray();

        var detail = viewer.Notes
            .OrderByDescending(x => x.UpdatedAt)
            .Select(x => x.Text)
            .ToList();
        // The trimmed manual notes go ahead of the notes, which are ordered newest first.
        if (!string.IsNullOrWhiteSpace(viewer.ManualNotes))
            detail.Insert(0, viewer.ManualNotes.Trim());

        var name = FirstNonEmpty(viewer.Nickname, viewer.DisplayName, viewer.Username, "Viewer");
        // TrimStart removes every leading '@' before one is added back, so "@@sam" becomes "@sam".
        var handle = string.IsNullOrWhiteSpace(viewer.Username) ? string.Empty : "@" + viewer.Username.TrimStart('@');
        var lastSeen = viewer.LastSeenAt.ToLocalTime().ToString("MMM d, h:mm tt");

        return new ViewerCardPresentation(
            name,
            handle,
            lastSeen,
            reminder ?? memory.FirstOrDefault() ?? "No approved context yet",
            memory,
            reminder,
            detail,
            $"First seen {viewer.FirstSeenAt.ToLocalTime():MMM d, yyyy} · {viewer.TotalCommentsObserved} comments",
            $"{viewer.TotalSessionsSeen} session{(viewer.TotalSessionsSeen == 1 ? string.Empty : "s")}",
            milestones);
    }

    /// <summary>
    /// The tier base decides the order and recency only breaks ties within a tier. For past updates
    /// recency runs from 0 to 365, one point for each day under a year, which is less than the
    /// 1,000 gap between tiers. For example, an upcoming-event memory updated 10 days ago scores
    /// 9,000 + 355 = 9,355. A follow-up dated from 7 days before now to 45 days after outranks
    /// every other tier.
    /// </summary>
    private static long Score(ViewerMemory memory, DateTimeOffset now)
    {
        var recency = Math.Max(0L, 365L - (long)(now - memory.LastUpdatedAt).TotalDays);
        if (memory.FollowUpAt is { } followUp && followUp >= now.AddDays(-7) && followUp <= now.AddDays(45))
            return 10_000 + recency;
        if (memory.Category is MemoryCategory.UpcomingEvents)
            return 9_000 + recency;
        if (memory.FollowUpAt is not null && memory.ApprovedAt >= now.AddDays(-30))
            return 8_000 + recency;
        if (memory.Category is MemoryCategory.Milestones)
            return 7_000 + recency;
        // The test compares the category's bucket from MemorySubjects, not the category itself,
        // with Preferences.
        if (MemorySubjects.Bucket(memory.Category) is MemoryCategory.Preferences)
            return 5_000 + recency;
        return 1_000 + recency;
    }

    /// <summary>
    /// A memory is current only if it is not archived, its lifecycle state is Active, and it has no
    /// expiry or expires after now. An expiry exactly at now is excluded.
    /// </summary>
    private static bool IsCurrent(ViewerMemory memory, DateTimeOffset now)
        => !memory.IsArchived && memory.LifecycleState == MemoryLifecycleState.Active && (memory.ExpiresAt is null || memory.ExpiresAt > now);

    /// <summary>
    /// Returns the first value that is not null or whitespace, trimmed, or an empty string if there
    /// is none.
    /// </summary>
    private static string FirstNonEmpty(params string?[] values)
        => values.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x))?.Trim() ?? string.Empty;
}
