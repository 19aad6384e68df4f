/*
 * Counts progress toward a creator's community goal over the goal's period, clipped to the
 * present, using one of four rules chosen by the goal type; Name gives each type its display
 * title. The two newcomer rules read a CommunityJourney built from all sessions, which a caller
 * may pass in to skip rebuilding it. The regulars rule hands the sessions ended so far to
 * CommunityBuilder.
 */
namespace Beacon.Core;

public static class CommunityGoalCalculator
{
    public static int Calculate(
       CreatorCommunityGoal goal,
       CommunityHistory history,
       DateTimeOffset now,
       CommunityJourney? preparedJourney = null)
    {
        // A period still running ends one tick after now, so the half-open Contains still counts
        // events stamped exactly at now.
        DateTimeOffset end = goal.PeriodEnd < now ? goal.PeriodEnd : now.AddTicks(1);
        CommunityPeriod period = new(goal.PeriodStart, end, "Goal period");
        // A goal that starts in the future, or at the same moment it ends, yields zero before any
        // journey is built.
        if (end <= goal.PeriodStart) return 0;
        return goal.Type switch
        {
            CommunityGoalType.NewcomersCameBack =>
                (preparedJourney ??= new CommunityJourney(
                    history.Sessions,
                    now)).People.Values.Count(x =>
                        x.FirstSeen != DateTimeOffset.MinValue
                        && period.Contains(x.FirstSeen)
                        && x.FirstReturn is DateTimeOffset returned
                        && returned < end),
            CommunityGoalType.NewcomersBecameRegular =>
                (preparedJourney ??= new CommunityJourney(
                    history.Sessions,
                    now)).People.Values.Count(x =>
                        x.FirstSeen != DateTimeOffset.MinValue
                        && period.Contains(x.FirstSeen)
                        && x.BecameRegularAt is DateTimeOffset regular
                        && regular < end),
            CommunityGoalType.CurrentRegulars =>
                CurrentRegulars(
                    history,
                    period,
                    now),
            CommunityGoalType.LongTimeReturns =>
                history.Sessions
                    .SelectMany(s => s.LongTimeReturnList)
                    .Where(x => period.Contains(x.ObservedAt))
                    .Select(x => x.ViewerId)
                    .Distinct()
                    .Count(),
            _ => 0
        };
    }
    public static string Name(CommunityGoalType type) => type switch
    {
        CommunityGoalType.NewcomersCameBack => "Get newcomers to come back",
        CommunityGoalType.NewcomersBecameRegular => "Turn newcomers into regulars",
        CommunityGoalType.CurrentRegulars => "Reach current regulars",
        CommunityGoalType.LongTimeReturns => "Welcome back long time community members",
        _ => "Community goal"
    };
    /// <summary>
    /// Only sessions that ended by now and before the period end are passed on. Sessions from
    /// before the period start still count, so regulars reflect the whole history up to that point.
    /// </summary>
    private static int CurrentRegulars(
        CommunityHistory history,
        CommunityPeriod period,
        DateTimeOffset now)
    {
        LiveRecap[] scoped = history.Sessions.Where(x => x.EndedAt <= now && x.EndedAt < period.End).ToArray();
        return CommunityBuilder.BuildRegulars(scoped).Count;
    }
}
