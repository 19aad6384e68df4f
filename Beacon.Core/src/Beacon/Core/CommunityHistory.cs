/*
 * Defines the session history a community view reads, half-open time windows for filtering it, and
 * a privacy pass that strips chosen viewers out of it. Periods come either from a rolling range
 * ending at now or from calendar months and years anchored at local midnight in a given time zone.
 * WithoutPeople rebuilds each session record from its filtered lists, so its counts agree with the
 * people left.
 */
namespace Beacon.Core;

public sealed record CommunityHistory(
    IReadOnlyList<LiveRecap> Sessions,
    IReadOnlyDictionary<Guid, string> LiveTypes,
    IReadOnlyDictionary<Guid, string[]> Aliases)
{
    public IReadOnlyList<CommunityActivityCount> ActivityCounts { get; init; } = Array.Empty<CommunityActivityCount>();
}
public sealed record CommunityActivityCount(Guid SessionId, Guid ViewerId, ChatEventType Type, int Count);
public sealed record CommunityPeriod(
    DateTimeOffset Start,
    DateTimeOffset End,
    string Label)
{
    /// <summary>
    /// Start is inclusive and End is exclusive, so back-to-back calendar months share no instant.
    /// </summary>
    public bool Contains(DateTimeOffset at) => at >= Start && at < End;
    public static CommunityPeriod Rolling(CommunityRange range, DateTimeOffset now)
    {
        // When no start is returned, the window reaches back to the earliest representable time.
        DateTimeOffset start = CommunityBuilder.RangeStart(range, now, null) ?? DateTimeOffset.MinValue;
        DateTimeOffset end = now.AddTicks(1);
        // Any range other than AllTime, Last7Days or Last90Days is labeled as 30 days.
        string label = range == CommunityRange.AllTime
            ? "All time"
            : $"Last {(range == CommunityRange.Last7Days ? 7 : range == CommunityRange.Last90Days ? 90 : 30)} days";
        return new CommunityPeriod(start, end, label);
    }
    public static CommunityPeriod CalendarMonth(int year, int month, TimeZoneInfo zone)
    {
        DateTime local = new(year, month, 1);
        // The label is formatted with the current culture, so the month name follows it.
        return new CommunityPeriod(AtLocalMidnight(local, zone), AtLocalMidnight(local.AddMonths(1), zone), local.ToString("MMMM yyyy"));
    }
    public static CommunityPeriod CalendarYear(int year, TimeZoneInfo zone)
    {
        DateTime local = new(year, 1, 1);
        return new CommunityPeriod(AtLocalMidnight(local, zone), AtLocalMidnight(local.AddYears(1), zone), year.ToString());
    }
    private static DateTimeOffset AtLocalMidnight(DateTime date, TimeZoneInfo zone)
    {
        // With the kind set to Unspecified, the offset is the one the zone has at that wall-clock
        // moment, so a month starting during daylight saving time gets the summer offset.
        DateTime unspecified = DateTime.SpecifyKind(date, DateTimeKind.Unspecified);
        return new DateTimeOffset(unspecified, zone.GetUtcOffset(unspecified));
    }
}
public static class CommunityHistoryPrivacy
{
    /// <summary>Removes every person, memory, alias and activity count of the
    /// chosen viewers and recomputes each session's counts from what remains.</summary>
    public static CommunityHistory WithoutPeople(
        this CommunityHistory history,
        IReadOnlySet<Guid> excluded)
    {
        // With nothing to remove, the same history instance is returned unchanged.
        if (excluded.Count == 0) return history;
        LiveRecap[] sessions = history.Sessions.Select(session =>
        {
            var people = session.People.Where(x => !excluded.Contains(x.ViewerId)).ToArray();
            var arrivals = session.NewPeopleList.Where(x => !excluded.Contains(x.ViewerId)).ToArray();
            var longTime = session.LongTimeReturnList.Where(x => !excluded.Contains(x.ViewerId)).ToArray();
            var memories = session.Memories.Where(x => !excluded.Contains(x.ViewerId)).ToArray();
            // Returning people are those with an earlier activity recorded. Whoever is neither
            // returning nor new becomes unclassified, clamped at zero when the two groups overlap.
            int returning = people.Count(x => x.PreviousActivityAt is not null);
            return session with
            {
                People = people,
                PeopleObserved = people.Length,
                ReturningPeople = returning,
                NewPeople = arrivals.Length,
                UnclassifiedPeople = Math.Max(0, people.Length - returning - arrivals.Length),
                LongTimeReturns = longTime.Length,
                MemoriesSaved = memories.Length,
                PeopleWithMemories = memories.Select(x => x.ViewerId).Distinct().Count(),
                NewPeopleList = arrivals,
                LongTimeReturnList = longTime,
                Memories = memories
            };
        }).ToArray();
        // Live types are carried over untouched; only aliases and activity counts are filtered by
        // viewer id here.
        return history with
        {
            Sessions = sessions,
            Aliases = history.Aliases
                .Where(x => !excluded.Contains(x.Key))
                .ToDictionary(x => x.Key, x => x.Value),
            ActivityCounts = history.ActivityCounts
                .Where(x => !excluded.Contains(x.ViewerId)).ToArray()
        };
    }
}
