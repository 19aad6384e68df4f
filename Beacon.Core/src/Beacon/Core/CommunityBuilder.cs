/*
 * Builds a community snapshot from live-session recaps: counts of distinct viewers in a time
 * range, split into returning and first-time, plus regulars, viewers on the way to becoming
 * regulars, long-absent returners, memory totals, a per-session trend and percentage changes
 * against the equal-length period just before the range. Build first keeps only sessions that have
 * ended by now and takes one recap per session ID, then passes that list to the other helpers.
 */
namespace Beacon.Core;

public static class CommunityBuilder
{
    public static readonly TimeSpan LogicalSessionContinuationWindow = TimeSpan.FromMinutes(5);
    public const int RegularMinimumSessions = 5;
    public const int RegularLookbackSessions = 20;
    public const int LongTimeReturnDays = 30;

    public static CommunitySnapshot Build(IEnumerable<LiveRecap> source, CommunityRange range, DateTimeOffset now)
    {
        // Newest first, so DistinctBy keeps the latest-ending recap when one session ID appears
        // more than once.
        var all = source
            .Where(x => x.EndedAt <= now)
            .OrderByDescending(x => x.EndedAt)
            .ThenByDescending(x => x.StartedAt)
            .DistinctBy(x => x.SessionId)
            .ToArray();
        // Null means all time, so every ended session is selected and the returning/first-time
        // totals stay 0.
        var start = RangeStart(range, now, all);
        var selected = all.Where(x => !start.HasValue || x.EndedAt >= start.Value).ToArray();
        var peopleRows = selected
            .SelectMany(session => session.People.Select(person => (Session: session, Person: person)))
            .GroupBy(x => x.Person.ViewerId)
            .ToArray();
        var (returning, firstTime) = start.HasValue
            ? Classifications(selected, start.Value, now.AddTicks(1))
            : (0, 0);
        var activeIds = peopleRows.Select(x => x.Key).ToHashSet();

        // Regulars come from the full history, not the range, and are then narrowed to viewers
        // seen in the range.
        var regulars = BuildRegulars(all);
        var regularIds = regulars.Select(x => x.ViewerId).ToHashSet();
        var uniqueRegulars = regulars.Where(x => activeIds.Contains(x.ViewerId)).ToArray();
        var becomingRegulars = BuildBecomingRegulars(all, regularIds)
            .Where(x => activeIds.Contains(x.ViewerId))
            .ToArray();
        var longTimeReturns = selected
            .SelectMany(x => x.LongTimeReturnList)
            .GroupBy(x => x.ViewerId)
            .Select(group => group.OrderByDescending(x => x.ObservedAt).First())
            .OrderByDescending(x => x.ObservedAt)
            .Select(x => new CommunityPerson(x.ViewerId, x.DisplayName, x.Username, 0, 0, x.ObservedAt, x.DaysSincePreviousActivity))
            .ToArray();

        var trend = selected
            .OrderBy(x => x.EndedAt)
            .Select(x =>
            {
                var people = x.People.DistinctBy(person => person.ViewerId).ToArray();
                // Each point is classified against its own session's start and end, so "first
                // time" here means first active during that session.
                var (returningCount, firstTimeCount) = Classifications([x], x.StartedAt, x.EndedAt.AddTicks(1));
                return new CommunityTrendPoint(x.SessionId, x.EndedAt, people.Length, returningCount, firstTimeCount, MemoryCount([x]));
            })
            .ToArray();

        return new CommunitySnapshot(
            range,
            start,
            peopleRows.Length,
            returning,
            firstTime,
            uniqueRegulars.Length,
            longTimeReturns.Length,
            MemoryCount(selected),
            uniqueRegulars,
            becomingRegulars,
            longTimeReturns,
            trend,
            BuildComparisons(all, selected, range, start, now),
            selected);
    }

    public static DateTimeOffset? RangeStart(CommunityRange range, DateTimeOffset now, IReadOnlyList<LiveRecap>? all = null) => range switch
    {
        CommunityRange.Last7Days => now.AddDays(-7),
        CommunityRange.Last30Days => now.AddDays(-30),
        CommunityRange.Last90Days => now.AddDays(-90),
        CommunityRange.AllTime => null,
        _ => now.AddDays(-30)
    };

    /// <summary>
    /// Takes the 20 newest distinct sessions and, if there are at least 5, returns viewers present
    /// in at least 5 of them, most sessions first and then by name ignoring case. For example, a
    /// viewer seen in 6 of 20 sessions gets SessionsSeen 6 and a total of 20.
    /// </summary>
    public static IReadOnlyList<CommunityPerson> BuildRegulars(IReadOnlyList<LiveRecap> sessions)
    {
        var window = sessions
            .OrderByDescending(x => x.EndedAt)
            .ThenByDescending(x => x.StartedAt)
            .DistinctBy(x => x.SessionId)
            .Take(RegularLookbackSessions)
            .ToArray();
        if (window.Length < RegularMinimumSessions)
        {
            return [];
        }

        return window
            .SelectMany(session => session.People.DistinctBy(person => person.ViewerId))
            .GroupBy(x => x.ViewerId)
            .Select(group =>
            {
                var latest = group.OrderByDescending(x => x.ObservedAt).First();
                var sessionsSeen = group.Select(x => x.ObservedAt).Count();
                return new CommunityPerson(group.Key, latest.DisplayName, latest.Username, sessionsSeen, window.Length, latest.ObservedAt);
            })
            .Where(x => x.SessionsSeen >= RegularMinimumSessions)
            .OrderByDescending(x => x.SessionsSeen)
            .ThenBy(x => x.DisplayName, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    /// <summary>
    /// Needs at least 10 distinct sessions. The newest 5 form the latest block and the next 5 the
    /// earlier block. A viewer qualifies if they are not already a regular, appear in at least 3 of
    /// the latest block and appear in at most 1 of the earlier block.
    /// </summary>
    private static IReadOnlyList<CommunityPerson> BuildBecomingRegulars(
        IReadOnlyList<LiveRecap> selected,
        IReadOnlySet<Guid> regularIds)
    {
        var orderedSelected = selected
            .OrderByDescending(x => x.EndedAt)
            .ThenByDescending(x => x.StartedAt)
            .DistinctBy(x => x.SessionId)
            .ToArray();
        if (orderedSelected.Length < RegularMinimumSessions + 5)
        {
            return [];
        }

        var latest = orderedSelected.Take(5).ToArray();
        var earlier = orderedSelected.Skip(5).Take(5).ToArray();
        var latestRows = latest.SelectMany(x => x.People.DistinctBy(person => person.ViewerId)).GroupBy(x => x.ViewerId);
        var earlierCounts = earlier
            .SelectMany(x => x.People.DistinctBy(person => person.ViewerId))
            .GroupBy(x => x.ViewerId)
            .ToDictionary(x => x.Key, x => x.Count());

        return latestRows
            .Select(group =>
            {
                var latestPerson = group.OrderByDescending(x => x.ObservedAt).First();
                var latestCount = group.Count();
                return new CommunityPerson(group.Key, latestPerson.DisplayName, latestPerson.Username, latestCount, latest.Length, latestPerson.ObservedAt);
            })
            .Where(x => !regularIds.Contains(x.ViewerId) &&
                        x.SessionsSeen >= 3 &&
                        !(earlierCounts.GetValueOrDefault(x.ViewerId) > 1))
            .OrderByDescending(x => x.SessionsSeen)
            .ThenBy(x => x.DisplayName, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    private static IReadOnlyList<CommunityComparison> BuildComparisons(
        IReadOnlyList<LiveRecap> all,
        IReadOnlyList<LiveRecap> current,
        CommunityRange range,
        DateTimeOffset? start,
        DateTimeOffset now)
    {
        // Percentages are only produced when both periods have at least two sessions and no
        // session carries a coverage warning.
        if (range == CommunityRange.AllTime || !start.HasValue || current.Count < 2)
        {
            return [];
        }

        var duration = now - start.Value;
        // The previous window has the same length and ends where the current one starts. For
        // Last30Days it covers sessions ending from now-60d up to, but not including, now-30d.
        var previousStart = start.Value - duration;
        var previous = all.Where(x => x.EndedAt >= previousStart && x.EndedAt < start.Value).ToArray();
        if (previous.Length < 2 || current.Any(x => x.HasCoverageWarning) || previous.Any(x => x.HasCoverageWarning))
        {
            return [];
        }

        var currentPeople = current.SelectMany(x => x.People).Select(x => x.ViewerId).Distinct().Count();
        var previousPeople = previous.SelectMany(x => x.People).Select(x => x.ViewerId).Distinct().Count();
        var result = new List<CommunityComparison>();
        AddComparison(result, "Unique people", currentPeople, previousPeople);
        var currentClassification = Classifications(current, start.Value, now.AddTicks(1));
        var previousClassification = Classifications(previous, previousStart, start.Value);
        AddComparison(result, "Seen before", currentClassification.Returning, previousClassification.Returning);
        AddComparison(result, "New people", currentClassification.FirstTime, previousClassification.FirstTime);
        AddComparison(result, "Memories saved", MemoryCount(current), MemoryCount(previous));
        return result;
    }

    /// <summary>
    /// A viewer counts as returning if their earliest first-activity or earliest previous-activity
    /// time falls before start. Otherwise they count as first-time when their earliest first
    /// activity lies in [start, endExclusive). Viewers with no first-activity time fall into
    /// neither count.
    /// </summary>
    internal static (int Returning, int FirstTime) Classifications(
        IReadOnlyList<LiveRecap> sessions,
        DateTimeOffset start,
        DateTimeOffset endExclusive)
    {
        var rows = sessions.SelectMany(x => x.People).GroupBy(x => x.ViewerId);
        var returning = 0;
        var firstTime = 0;
        foreach (var row in rows)
        {
            // Min over nullable values gives null when no value is present, and a comparison with
            // null is false, so missing data never counts as returning.
            var firstActivity = row.Select(x => x.FirstActivityAt).Where(x => x.HasValue).Min();
            var previousActivity = row.Select(x => x.PreviousActivityAt).Where(x => x.HasValue).Min();
            if (firstActivity < start || previousActivity < start)
            {
                returning++;
            }
            else if (firstActivity.HasValue && firstActivity.Value >= start && firstActivity.Value < endExclusive)
            {
                firstTime++;
            }
        }

        return (returning, firstTime);
    }

    /// <summary>
    /// Distinct memory IDs are counted once across all sessions. Sessions that list no memories add
    /// their MemoriesSaved count instead.
    /// </summary>
    internal static int MemoryCount(IReadOnlyList<LiveRecap> sessions)
    {
        var exact = sessions.SelectMany(x => x.Memories).Select(x => x.MemoryId).Distinct().Count();
        var countOnly = sessions.Where(x => x.Memories.Count == 0).Sum(x => x.MemoriesSaved);
        return exact + countOnly;
    }

    private static void AddComparison(List<CommunityComparison> target, string label, int current, int previous)
    {
        // A previous value below 5 yields no entry at all, which avoids dividing by zero and huge
        // swings from tiny bases.
        if (previous < RegularMinimumSessions)
        {
            return;
        }
        // For example, current 12 and previous 8 give (4 × 100) / 8 = 50. A result of 12.5 rounds
        // away from zero to 13.
        var change = (int)Math.Round((current - previous) * 100.0 / previous, MidpointRounding.AwayFromZero);
        target.Add(new CommunityComparison(label, change));
    }
}
