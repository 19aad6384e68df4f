/*
 * Holds one range's community totals, people lists and session recaps. NewcomersWhoCameBack
 * recomputes its count from Sessions and RangeStartedAt rather than from the stored totals.
 */
namespace Beacon.Core;

public sealed record CommunitySnapshot(
    CommunityRange Range,
    DateTimeOffset? RangeStartedAt,
    int UniquePeople,
    int ReturningPeople,
    int NewPeople,
    int Regulars,
    int LongTimeReturns,
    int MemoriesSaved,
    IReadOnlyList<CommunityPerson> RegularPeople,
    IReadOnlyList<CommunityPerson> BecomingRegularPeople,
    IReadOnlyList<CommunityPerson> CameBackRecently,
    IReadOnlyList<CommunityTrendPoint> Trend,
    IReadOnlyList<CommunityComparison> Comparisons,
    IReadOnlyList<LiveRecap> Sessions)
{
    public bool HasSessions => Sessions.Count > 0;

    /// <summary>
    /// This is the first element, so it is the latest only if Sessions is supplied newest first.
    /// </summary>
    public LiveRecap? LatestSession => Sessions.FirstOrDefault();

    // People first seen inside the range who then showed up in more than one session.
    public int NewcomersWhoCameBack
    {
        get
        {
            if (RangeStartedAt is not { } start || Sessions.Count == 0)
            {
                return 0;
            }

            // One tick past the last EndedAt, so a first activity at exactly that instant passes
            // the strict check below.
            var end = Sessions.Max(x => x.EndedAt).AddTicks(1);

            // Deduplicating sessions, then people within each session, makes each group entry a
            // distinct session for that viewer.
            return Sessions
                .DistinctBy(x => x.SessionId)
                .OrderBy(x => x.StartedAt)
                .SelectMany(session => session.People
                    .DistinctBy(person => person.ViewerId)
                    .Select(person => (Session: session, Person: person)))
                .GroupBy(x => x.Person.ViewerId)
                .Count(group =>
                {
                    var appearances = group.OrderBy(x => x.Session.StartedAt).ToArray();
                    var firstSeen = appearances
                        .Select(x => x.Person.FirstActivityAt)
                        .Where(x => x.HasValue)
                        .Min();
                    var previous = appearances
                        .Select(x => x.Person.PreviousActivityAt)
                        .Where(x => x.HasValue)
                        .Min();

                    // A viewer with no earlier activity passes, while one with no first-seen time
                    // fails. For example, two sessions, first seen after start and no earlier
                    // activity are counted.
                    return appearances.Length > 1
                        && !(previous < start)
                        && firstSeen >= start
                        && firstSeen < end;
                });
        }
    }
}
