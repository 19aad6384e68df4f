/*
 * Decides whether viewers count as active or inactive at a given time, and whether a viewer
 * carries any saved context. A favorite is always active. Any other viewer is active while last
 * seen no more than 15 days before now. The list helpers filter and materialize their results, and
 * Describe renders a short label for when the viewer was last seen.
 */
namespace Beacon.Core;

public static class ViewerActivity
{
    public const int InactiveAfterDays = 15;

    public static ViewerActivityState Classify(ViewerProfile viewer, DateTimeOffset now)
        => IsActive(viewer, now) ? ViewerActivityState.Active : ViewerActivityState.Inactive;

    public static bool IsActive(ViewerProfile viewer, DateTimeOffset now)
        => viewer.IsFavorite || now - viewer.LastSeenAt <= TimeSpan.FromDays(InactiveAfterDays);

    public static bool IsInactive(ViewerProfile viewer, DateTimeOffset now)
        => !IsActive(viewer, now);

    public static IReadOnlyList<ViewerProfile> Active(IEnumerable<ViewerProfile> viewers, DateTimeOffset now)
        => viewers.Where(x => IsActive(x, now)).ToList();

    public static IReadOnlyList<ViewerProfile> Inactive(IEnumerable<ViewerProfile> viewers, DateTimeOffset now)
        => viewers.Where(x => IsInactive(x, now)).ToList();

    public static bool HasSavedContext(ViewerProfile viewer, IReadOnlySet<Guid> withCreatorContext)
        => viewer.Memories.Count > 0
            || viewer.Reminders.Count > 0
            || viewer.Notes.Count > 0
            || viewer.Tags.Count > 0
            || withCreatorContext.Contains(viewer.Id)
            || !string.IsNullOrWhiteSpace(viewer.Nickname)
            || !string.IsNullOrWhiteSpace(viewer.ManualNotes)
            || viewer.IsFavorite
            || viewer.Identities.Any(x => x.IsFollower || x.IsModerator || x.IsSubscriber || x.HasBadge);

    public static IReadOnlyList<ViewerProfile> WithSavedContext(IEnumerable<ViewerProfile> viewers, IReadOnlySet<Guid> withCreatorContext)
        => viewers.Where(x => HasSavedContext(x, withCreatorContext)).ToList();

    public static string Describe(ViewerProfile viewer, DateTimeOffset now)
    {
        // The checks run from the smallest bound upward and truncate, so 90 minutes gives "1h
        // ago". A future LastSeenAt yields a negative age and reads "just now". From 30 days on,
        // the local month and year are shown.
        var age = now - viewer.LastSeenAt;
        if (age < TimeSpan.FromMinutes(1)) return "just now";
        if (age < TimeSpan.FromHours(1)) return $"{(int)age.TotalMinutes}m ago";
        if (age < TimeSpan.FromDays(1)) return $"{(int)age.TotalHours}h ago";
        if (age < TimeSpan.FromDays(30)) return $"{(int)age.TotalDays}d ago";
        return viewer.LastSeenAt.ToLocalTime().ToString("MMM yyyy");
    }
}
