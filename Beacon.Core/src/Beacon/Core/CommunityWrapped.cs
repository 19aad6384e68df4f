/*
 * Summarises one period of community history from saved sessions, their viewers and activity
 * counts. Build first narrows sessions to those ended before both the period end and now, then
 * takes the in-period subset for the per-period counts. The wider set, which keeps earlier
 * periods, feeds the comeback cohort and the regulars calculation.
 */
namespace Beacon.Core;

/// <summary>
/// Community history for one period. Built from saved recaps only.
/// </summary>
public sealed record CommunityWrapped(
    string PeriodLabel,
    int Lives,
    int UniquePeople,
    int NewPeople,
    int SeenBefore,
    int Regulars,
    int CameBack,
    int Eligible,
    int? ComebackRate,
    int LongTimeReturns,
    int MemoriesSaved)
{
    public static CommunityWrapped Build(
        CommunityHistory history,
        CommunityPeriod period,
        DateTimeOffset now)
    {
        // Sorting newest first before DistinctBy means that a SessionId appearing twice keeps its
        // latest EndedAt copy. The earlier periods stay in so that regulars and comebacks can see
        // prior history.
        var sessions = history.Sessions
            .Where(s => s.EndedAt < period.End && s.EndedAt <= now)
            .OrderByDescending(x => x.EndedAt)
            .DistinctBy(x => x.SessionId)
            .ToArray();

        var inPeriod = sessions.Where(s => period.Contains(s.EndedAt)).ToArray();

        var people = inPeriod
            .SelectMany(s => s.People)
            .GroupBy(p => p.ViewerId)
            .ToArray();

        // The journey gets every session up to the period end, so returning viewers can be matched
        // against earlier visits.
        var journey = new CommunityJourney(sessions, now).Cohort(period);
        var activeIds = people.Select(x => x.Key).ToHashSet();
        // Regulars come from all kept sessions, but only those who appear in this period are
        // counted.
        var regulars = CommunityBuilder.BuildRegulars(sessions)
            .Count(x => activeIds.Contains(x.ViewerId));

        var sessionIds = inPeriod.Select(x => x.SessionId).ToHashSet();
        // The tuple's second item is used for NewPeople and its first for SeenBefore, the reverse
        // of their order in the record.
        var classification = CommunityBuilder.Classifications(inPeriod, period.Start, period.End);

        return new CommunityWrapped(
            period.Label,
            inPeriod.Length,
            people.Length,
            classification.Item2,
            classification.Item1,
            regulars,
            journey.CameBack,
            journey.Eligible,
            journey.ComebackRate,
            inPeriod
                .SelectMany(s => s.LongTimeReturnList)
                .Select(p => p.ViewerId)
                .Distinct()
                .Count(),
            CommunityBuilder.MemoryCount(inPeriod))
        {
            Comments = Activity(history, sessionIds, ChatEventType.Comment),
            Follows = Activity(history, sessionIds, ChatEventType.Follow),
            Shares = Activity(history, sessionIds, ChatEventType.Share),
            GiftEvents = Activity(history, sessionIds, ChatEventType.Gift),
            Subscriptions = Activity(history, sessionIds, ChatEventType.Subscription),
            TreasureChests = Activity(history, sessionIds, ChatEventType.TreasureChest),
            Joins = Activity(history, sessionIds, ChatEventType.Joined)
        };
    }

    public int Comments { get; init; }
    public int Follows { get; init; }
    public int Shares { get; init; }
    public int GiftEvents { get; init; }
    public int Subscriptions { get; init; }
    public int TreasureChests { get; init; }
    public int Joins { get; init; }

    /// <summary>
    /// For example, 3 lives with 4 people is not ready, while 3 lives with 5 people is.
    /// </summary>
    public bool IsReady => Lives >= 3 && UniquePeople >= 5;
    /// <summary>
    /// Spaces become hyphens, so "Spring 2" gives "WelriTia-Community-Spring-2.png".
    /// </summary>
    public string FileName => "WelriTia-Community-" + PeriodLabel.Replace(' ', '-') + ".png";

    /// <summary>
    /// Sums Count over every activity row whose session is in the period and whose type matches. It
    /// gives 0 when nothing matches.
    /// </summary>
    private static int Activity(
        CommunityHistory history,
        HashSet<Guid> sessionIds,
        ChatEventType type) =>
        history.ActivityCounts
            .Where(x => sessionIds.Contains(x.SessionId) && x.Type == type)
            .Sum(x => x.Count);
}
