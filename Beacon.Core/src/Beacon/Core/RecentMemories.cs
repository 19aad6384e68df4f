namespace Beacon.Core;

/// <summary>
/// The memories this creator approved most recently, newest first. Only ever
/// this creator's own, already-approved memories.
/// </summary>
public static class RecentMemories
{
    /// <summary>
    /// Only shareable memories approved in the window from now minus approvedSince up to now,
    /// inclusive at both ends. Approvals stamped after now are excluded.
    /// </summary>
    public static IReadOnlyList<BriefingLine> Recent(IEnumerable<ViewerProfile> viewers, DateTimeOffset now, TimeSpan approvedSince, int limit = 4)
    {
        var oldest = now - approvedSince;

        return viewers
            .SelectMany(viewer => MemoryVisibility.Shareable(viewer, now)
                .Where(memory => memory.ApprovedAt >= oldest && memory.ApprovedAt <= now)
                .Select(memory => (Viewer: viewer, Memory: memory)))
            .OrderByDescending(pair => pair.Memory.ApprovedAt)
            .Take(limit)
            .Select(pair => new BriefingLine(
                pair.Viewer.DisplayName,
                pair.Memory.Summary,
                When: Approved(pair.Memory.ApprovedAt, now)))
            .ToList();
    }

    // An absolute timestamp would be marginally more honest, but the timeline
    // layer already owns "8m ago"/"3h ago" as the relative phrasing for exactly
    // this kind of moment, and the briefing shouldn't invent a second style.
    private static string Approved(DateTimeOffset approvedAt, DateTimeOffset now)
    {
        var age = now - approvedAt;

        if (age < TimeSpan.FromMinutes(1))
        {
            return "just now";
        }

        if (age < TimeSpan.FromHours(1))
        {
            return $"{(int)age.TotalMinutes}m ago";
        }

        if (age < TimeSpan.FromDays(1))
        {
            return $"{(int)age.TotalHours}h ago";
        }

        // "yesterday" covers ages from 24 up to 48 hours, not the calendar day.
        return age < TimeSpan.FromDays(2) ? "yesterday" : $"{(int)age.TotalDays}d ago";
    }
}
