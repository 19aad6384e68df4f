/*
 * Builds a recap of one completed stream session from the full activity history, viewer profiles,
 * memories and coverage gaps. Build takes each known viewer's earliest activity inside the session
 * window. It then looks at that viewer's activity in other sessions before the start to mark them
 * as returning (and as a long-time return at 30 or more days away) or as new. Approved, unarchived
 * memories from the window are attached with names from Name and Handle, and this session's
 * coverage gaps are copied in start order. LiveRecap only adds derived flags and a duration on top
 * of the values Build passes in.
 */
namespace Beacon.Core;

public sealed record LiveRecap(
    Guid SessionId,
    DateTimeOffset StartedAt,
    DateTimeOffset EndedAt,
    int PeopleObserved,
    int ReturningPeople,
    int NewPeople,
    int UnclassifiedPeople,
    int LongTimeReturns,
    int MemoriesSaved,
    int PeopleWithMemories,
    IReadOnlyList<LiveRecapPerson> NewPeopleList,
    IReadOnlyList<LiveRecapPerson> LongTimeReturnList,
    IReadOnlyList<LiveRecapMemory> Memories)
{
    public IReadOnlyList<LiveRecapPerson> People { get; init; } = Array.Empty<LiveRecapPerson>();
    public IReadOnlyList<LiveRecapCoverageGap> CoverageGaps { get; init; } = Array.Empty<LiveRecapCoverageGap>();

    public bool HasCoverageWarning => CoverageGaps.Count > 0;

    /// <summary>
    /// A reversed start and end pair yields zero rather than a negative span.
    /// </summary>
    public TimeSpan ObservedDuration => EndedAt >= StartedAt ? EndedAt - StartedAt : TimeSpan.Zero;

    public bool HasObservedActivity => PeopleObserved > 0;
}

public static class LiveRecapBuilder
{
    public const int LongTimeReturnDays = 30;

    public static LiveRecap Build(
        StreamSession session,
        IEnumerable<ViewerSessionActivity> allActivities,
        IEnumerable<ViewerProfile> viewers,
        IEnumerable<ViewerMemory> currentMemories,
        IEnumerable<SessionCoverageGap>? coverageGaps = null)
    {
        // The pattern both rejects an open session and captures the end time used below as the
        // inclusive upper bound of the window.
        if (session.EndedAt is not { } endedAt)
            throw new ArgumentException("A recap requires a completed session.", nameof(session));

        var people = viewers.ToDictionary(x => x.Id);
        var activities = allActivities.ToArray();
        // Activity from viewers without a profile is dropped, so the people lookups below cannot
        // fail. MinBy keeps each viewer's first moment in the session, and that moment becomes
        // ObservedAt.
        var sessionActivities = activities
            .Where(x => x.StreamSessionId == session.Id
                && x.OccurredAt >= session.StartedAt
                && x.OccurredAt <= endedAt
                && people.ContainsKey(x.ViewerProfileId))
            .GroupBy(x => x.ViewerProfileId)
            .ToDictionary(x => x.Key, x => x.MinBy(activity => activity.OccurredAt)!);
        var observedPeople = new List<LiveRecapPerson>();
        var newPeople = new List<LiveRecapPerson>();
        var longTimeReturns = new List<LiveRecapPerson>();
        var returningCount = 0;
        var unclassifiedCount = 0;

        foreach (var (viewerId, current) in sessionActivities)
        {
            var viewer = people[viewerId];
            // Only activity from other sessions that happened before this start counts as history.
            // Later activity in this session never makes a viewer returning.
            var previousSessions = activities
                .Where(x => x.ViewerProfileId == viewerId
                    && x.StreamSessionId != session.Id
                    && x.OccurredAt < session.StartedAt)
                .Select(x => x.OccurredAt)
                .ToArray();
            var previousActivityAt = previousSessions.Length == 0 ? (DateTimeOffset?)null : previousSessions.Max();
            var firstActivityAt = previousSessions.Length == 0 ? current.OccurredAt : previousSessions.Min();
            // Whole days are floored: a previous activity at 10:00 and a current one 30 days later
            // at 09:00 gives 29.96, which becomes 29 and is below the long-time threshold.
            var daysAway = previousActivityAt is { } previous
                ? (int?)Math.Floor((current.OccurredAt - previous).TotalDays)
                : null;
            var person = Person(
                viewer,
                current.OccurredAt,
                daysAway,
                previousActivityAt,
                firstActivityAt);

            observedPeople.Add(person);
            // Any earlier activity makes the viewer returning, however short the gap. The
            // long-time list is a subset of that count.
            if (previousActivityAt.HasValue)
            {
                returningCount++;
                if (daysAway is { } days && days >= LongTimeReturnDays)
                    longTimeReturns.Add(person);
            }
            else if (firstActivityAt >= session.StartedAt && firstActivityAt <= endedAt)
            {
                newPeople.Add(person);
            }
            else
            {
                unclassifiedCount++;
            }
        }

        // Memories must be unarchived, approved within the session window and belong to a known
        // viewer. They are then sorted by approval time.
        var memories = currentMemories
            .Where(x => !x.IsArchived && x.ApprovedAt >= session.StartedAt && x.ApprovedAt <= endedAt && people.ContainsKey(x.ViewerProfileId))
            .OrderBy(x => x.ApprovedAt)
            .Select(memory =>
            {
                var viewer = people[memory.ViewerProfileId];
                return new LiveRecapMemory(
                    memory.Id,
                    viewer.Id,
                    Name(viewer),
                    Handle(viewer),
                    memory.Summary,
                    memory.ApprovedAt);
            })
            .ToArray();

        return new LiveRecap(
            session.Id,
            session.StartedAt,
            endedAt,
            sessionActivities.Count,
            returningCount,
            newPeople.Count,
            unclassifiedCount,
            longTimeReturns.Count,
            memories.Length,
            memories.Select(x => x.ViewerId).Distinct().Count(),
            newPeople.OrderBy(x => x.ObservedAt).ToArray(),
            longTimeReturns.OrderByDescending(x => x.DaysSincePreviousActivity).ToArray(),
            memories)
        {
            People = observedPeople.OrderBy(x => x.ObservedAt).ToArray(),
            CoverageGaps = (coverageGaps ?? Array.Empty<SessionCoverageGap>())
                .Where(x => x.StreamSessionId == session.Id)
                .OrderBy(x => x.StartedAt)
                .Select(x => new LiveRecapCoverageGap(x.Platform, x.StartedAt, x.EndedAt))
                .ToArray()
        };
    }

    private static LiveRecapPerson Person(
        ViewerProfile viewer,
        DateTimeOffset observedAt,
        int? daysAway = null,
        DateTimeOffset? previousActivityAt = null,
        DateTimeOffset? firstActivityAt = null) =>
        new(viewer.Id, Name(viewer), Handle(viewer), observedAt, daysAway, previousActivityAt, firstActivityAt);

    private static string Name(ViewerProfile viewer)
    {
        // The nickname is tried first, then the display name, then the username. The chosen text
        // is then passed through WithoutSymbols.
        var primary = ViewerDisplayText.WithoutSymbols(!string.IsNullOrWhiteSpace(viewer.Nickname)
            ? viewer.Nickname
            : !string.IsNullOrWhiteSpace(viewer.DisplayName)
                ? viewer.DisplayName
                : viewer.Username);

        // If nothing readable remains, the handle is used instead, which can itself be empty when
        // there is no username.
        return string.IsNullOrWhiteSpace(primary) ? Handle(viewer) : primary;
    }

    private static string Handle(ViewerProfile viewer) =>
        string.IsNullOrWhiteSpace(viewer.Username) ? string.Empty : "@" + viewer.Username.Trim().TrimStart('@');
}
