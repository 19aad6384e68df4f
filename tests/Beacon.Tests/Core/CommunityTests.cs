/*
 * Checks the community analytics against a recorded history: AskCommunity reading a question into
 * metric, result mode, limit and period and answering it, CommunityBuilder snapshots,
 * CommunityJourney per-person progress and cohorts, CommunityWrapped summaries, LiveInsights per
 * live type, and CommunityGoalCalculator. Most tests read the one static history from
 * LiveHistory.MainHistory() with the shared Now and UTC, so every expected name and count comes
 * from that data. A few tests build small histories with LiveHistory.Build from short strings
 * instead.
 */
using Beacon.Core;
using Xunit;

namespace Beacon.Tests.Core;

public class CommunityTests
{
    static readonly DateTimeOffset Now = CoreTestData.Now;
    /// <summary>
    /// Static, so every test reads the same history.
    /// </summary>
    static readonly LiveHistory Data = LiveHistory.MainHistory();
    /// <summary>
    /// Each question is answered against the shared history at Now in UTC; the time zone decides
    /// where day and month boundaries fall.
    /// </summary>
    static CommunityAnswer Ask(string question) => AskCommunity.Answer(question, Data.Community(), Now, TimeZoneInfo.Utc);
    /// <summary>
    /// Joins display names in answer order, so expected strings check ordering as well as
    /// membership.
    /// </summary>
    static string Names(IEnumerable<CommunityAnswerPerson> people) => string.Join(",", people.Select(x => x.DisplayName));

    [Fact]
    public void Answer_ReadsTheIssueQuestions()
    {
        var intent = AskCommunity.Interpret("who came back after a long time this month?", Now, TimeZoneInfo.Utc);
        Assert.Equal((CommunityQueryMetric.CameBack, "This month"), (intent.Metric, intent.Period.Label));
        // "This month" runs from the first of Now's month at UTC midnight to the first of the
        // following month.
        Assert.Equal((new DateTimeOffset(2026, 12, 1, 0, 0, 0, TimeSpan.Zero), new DateTimeOffset(2027, 1, 1, 0, 0, 0, TimeSpan.Zero)), (intent.Period.Start, intent.Period.End));
        Assert.Equal("Ben,Ana,Eve,Cleo", Names(Ask("who came back after a long time this month?").People));

        var gifts = Ask("top gifters last 7 days");
        Assert.Equal("Most gift events", gifts.Summary);
        // Gifters are ranked by number of gift events, and each person's evidence states that
        // count.
        Assert.Equal(["Eve 5 gift events", "Ben 3 gift events", "Ana 2 gift events"], gifts.People.Select(x => $"{x.DisplayName} {x.Evidence}"));
    }

    [Theory]
    [InlineData("top 3 commenters last week", CommunityQueryMetric.Comments, CommunityResultMode.Top, 3, null, false, "Last week")]
    [InlineData("top 500 commenters", CommunityQueryMetric.Comments, CommunityResultMode.Top, 100, null, false, "All recorded history")]
    [InlineData("who gifted the most in the last 7 days", CommunityQueryMetric.Gifts, CommunityResultMode.MostQuery, 10, null, false, "Last 7 days")]
    [InlineData("who was in my last live", CommunityQueryMetric.Appearances, CommunityResultMode.Matching, 100, 1, false, null)]
    [InlineData("how many new people this month", CommunityQueryMetric.NewPeople, CommunityResultMode.Matching, 100, null, true, "This month")]
    [InlineData("long time returns in june", CommunityQueryMetric.LongTimeReturns, CommunityResultMode.Matching, 100, null, false, "June 2026")]
    [InlineData("which live type gets the most people to come back", CommunityQueryMetric.ComebackRateByLiveType, CommunityResultMode.MostQuery, 10, null, false, "All recorded history")]
    [InlineData("who came back next year", CommunityQueryMetric.CameBack, CommunityResultMode.Matching, 100, null, false, null)]
    [InlineData("what's the weather like", CommunityQueryMetric.None, CommunityResultMode.Matching, 100, null, false, "All recorded history")]
    public void Interpret_ReadsMetricModeLimitAndPeriod(string question, CommunityQueryMetric metric, CommunityResultMode mode, int limit, int? lastLives, bool countOnly, string? period)
    {
        var intent = AskCommunity.Interpret(question, Now, TimeZoneInfo.Utc);
        Assert.Equal((metric, mode, limit, lastLives, countOnly, period), (intent.Metric, intent.ResultMode, intent.Limit, intent.LastLives, intent.CountOnly, intent.Period?.Label));
    }

    [Theory]
    [InlineData("long time returns this month", "Cleo")]
    [InlineData("returning viewers last 7 days", "Ben,Ana,Eve,Cleo")]
    [InlineData("who was new this month", "Dev,Ben")]
    [InlineData("most recent new viewers", "Dev")]
    [InlineData("which newcomers came back this month", "Ben")]
    [InlineData("who's been in 3 of my last 4 lives", "Ana,Ben")]
    [InlineData("who shows up at least 3 times this month", "Ana,Ben")]
    [InlineData("who are my regulars", "Ana")]
    [InlineData("who became a regular this month", "")]
    [InlineData("who commented yesterday", "Ana")]
    [InlineData("first seen benny", "Ben")]
    [InlineData("how many lives has benny been in", "Ben")]
    public void Answer_ListsThePeopleEachMetricFinds(string question, string expected) => Assert.Equal(expected, Names(Ask(question).People));

    [Theory]
    [InlineData("how many gifts did Benny send last 7 days", "Gift events", "3")]
    [InlineData("how many gifts last 7 days", "Gift events", "10")]
    [InlineData("how many new people this month", "New people", "2")]
    [InlineData("how many newcomers came back this month", "Came back", "1")]
    [InlineData("how many regulars", "Regulars", "1")]
    [InlineData("which live type gets the most people to come back", "5 LIVE comeback rate", "50%")]
    public void Answer_CountsTotals(string question, string metric, string expected) => Assert.Equal(expected, Ask(question).Metrics[metric]);

    [Theory]
    [InlineData("what's the weather like", "none")]
    [InlineData("who watched the longest", "watch")]
    [InlineData("who came back next year", "unsupported")]
    [InlineData("who came back in the last 0 days", "unsupported")]
    [InlineData("top commenters at least 500 times this month", "unsupported")]
    [InlineData("who's been in 9 of my last 4 lives", "unsupported")]
    [InlineData("who was first seen", "unsupported")]
    [InlineData("who joined the most in june 2027", "insufficient")]
    public void Answer_TurnsDownWhatItCannotAnswer(string question, string kind)
    {
        var answer = Ask(question);
        var summary = kind switch { "watch" => CommunityAnswer.UnsupportedWatchTime.Summary, "unsupported" => CommunityAnswer.Unsupported.Summary, "insufficient" => CommunityAnswer.Insufficient().Summary, _ => "" };
        Assert.Equal((summary, kind != "none", 0), (answer.Summary, answer.Handled, answer.People.Count));
    }

    [Fact]
    public void Answer_CountsOnlyLivesEndedByNow()
    {
        // With Now moved earlier, only the lives finished by then count, and the answer shrinks to
        // three people.
        var early = AskCommunity.Answer("who came back this month", Data.Community(), new DateTimeOffset(2026, 12, 10, 19, 30, 0, TimeSpan.Zero), TimeZoneInfo.Utc);
        Assert.Equal("Eve,Ben,Ana", Names(early.People));
        var none = AskCommunity.Answer("who came back this month", new CommunityHistory([], new Dictionary<Guid, string>(), new Dictionary<Guid, string[]>()), Now, TimeZoneInfo.Utc);
        // With no recorded lives, the evidence asks for more completed LIVEs.
        Assert.Equal("Record more completed LIVEs and try again.", none.Evidence);
    }

    [Fact]
    public void Answer_ComebackRateNeedsFiveLaterLives()
    {
        var young = LiveHistory.Build(["12-10 A", "12-11 B", "12-12 A"]);
        var answer = AskCommunity.Answer("which live type gets the most people to come back", new(young.Recaps, young.LiveTypes(), new Dictionary<Guid, string[]>()), Now, TimeZoneInfo.Utc);
        // A history this short is too young for comeback rates, so the answer is Insufficient and
        // carries no metrics.
        Assert.Equal((CommunityAnswer.Insufficient().Summary, 0), (answer.Summary, answer.Metrics.Count));
    }

    [Theory]
    [InlineData("what did Sam tell me about his dog", false)]
    [InlineData("which regulars told me about a dog", true)]
    [InlineData("who commented the most", true)]
    [InlineData("what's the weather like", false)]
    public void IsCommunityQuestion_LeavesPersonalFactsToOtherHandlers(string question, bool expected) => Assert.Equal(expected, AskCommunity.IsCommunityQuestion(question));

    [Fact]
    public void Build_SnapshotsTheLast30Days()
    {
        var snap = CommunityBuilder.Build(Data.Recaps, CommunityRange.Last30Days, Now);
        Assert.Equal((5, 2, 3, 1, 1, 1, 2), (snap.UniquePeople, snap.ReturningPeople, snap.NewPeople, snap.Regulars, snap.LongTimeReturns, snap.MemoriesSaved, snap.NewcomersWhoCameBack));
        Assert.Equal("Seen in 13 of your last 13 LIVEs", Assert.Single(snap.RegularPeople).PresenceLabel);
        Assert.Equal("Ben,Eve", string.Join(",", snap.BecomingRegularPeople.Select(x => x.DisplayName)));
        Assert.Equal((70, "Cleo"), (Assert.Single(snap.CameBackRecently).DaysSincePreviousActivity, snap.CameBackRecently[0].DisplayName));
        // Six trend points, each written as unique, returning and new people.
        Assert.Equal("1/1/0 2/1/1 2/1/1 3/3/0 3/3/0 3/2/1", string.Join(" ", snap.Trend.Select(x => $"{x.UniquePeople}/{x.ReturningPeople}/{x.NewPeople}")));
        Assert.Equal(Data.Sessions[^1].Id, snap.LatestSession!.SessionId);
        // This data gives the 30-day range no comparison rows.
        Assert.Empty(snap.Comparisons);
        var all = CommunityBuilder.Build(Data.Recaps, CommunityRange.AllTime, Now);
        // All-time counts no returning or new people and has no range start.
        Assert.Equal((5, 0, 0, 0, null), (all.UniquePeople, all.ReturningPeople, all.NewPeople, all.NewcomersWhoCameBack, all.RangeStartedAt));
    }

    /// <summary>
    /// Shared by the comparison test and the cohort test below.
    /// </summary>
    static readonly string[] Fresh = ["12-01 A B C D E", "12-03 A B F", "12-09 A B C G H I", "12-12 A D"];

    [Theory]
    [InlineData(-1, "Unique people 17,New people -50")]
    [InlineData(1, "")]
    public void Build_ComparesWithThePeriodBeforeUnlessCoverageWasLost(int gapIn, string expected)
    {
        // With gapIn -1 the week is compared with the one before (17% more people, 50% fewer new);
        // with 1 the comparisons are dropped, which the test name ties to lost coverage.
        var snap = CommunityBuilder.Build(LiveHistory.Build(Fresh, gapIn).Recaps, CommunityRange.Last7Days, Now);
        Assert.Equal(expected, string.Join(",", snap.Comparisons.Select(x => $"{x.Label} {x.PercentChange}")));
    }

    [Fact]
    public void Journey_TracksFirstReturnsRegularsAndCohorts()
    {
        var journey = new CommunityJourney(Data.Recaps, Now);
        // Null dates format as empty text, which is why one expected row ends in a space and
        // another begins with one.
        string Row(string name) => journey.People[Data.Id(name)] is var p ? $"{p.FirstReturn:MM-dd} {p.LivesSeen} {p.Eligible} {p.IsRegular} {p.BecameRegularAt:MM-dd}" : "";
        Assert.Equal("10-08 13 True True 10-29", Row("Ana"));
        Assert.Equal("12-10 2 True False ", Row("Cleo"));
        Assert.Equal(" 1 False False ", Row("Dev"));
        var december = journey.Cohort(CommunityPeriod.CalendarMonth(2026, 12, TimeZoneInfo.Utc));
        // December has two new people but only one eligible, so no rate is given, only the label.
        Assert.Equal((2, 1, 1, null, "Still building comeback history"), (december.NewPeople, december.Eligible, december.CameBack, december.ComebackRate, december.RateLabel));
        var fresh = new CommunityJourney(LiveHistory.Build(Fresh).Recaps, Now).Cohort(CommunityPeriod.CalendarMonth(2026, 12, TimeZoneInfo.Utc));
        // Four of nine eligible came back: 4 / 9 is about 44.4, shown as a whole 44.
        Assert.Equal((9, 4, 44), (fresh.Eligible, fresh.CameBack, fresh.ComebackRate));
    }

    [Fact]
    public void Wrapped_SummarisesAPeriod()
    {
        var december = CommunityWrapped.Build(Data.Community(), CommunityPeriod.CalendarMonth(2026, 12, TimeZoneInfo.Utc), Now);
        // Record equality compares every positional value plus the Comments and GiftEvents init
        // properties.
        Assert.Equal(new CommunityWrapped("December 2026", 4, 5, 2, 3, 1, 1, 1, null, 1, 1) { Comments = 7, GiftEvents = 20 }, december);
        // The PNG file name is built from the period label.
        Assert.Equal((true, "WelriTia-Community-December-2026.png"), (december.IsReady, december.FileName));
        var november = CommunityWrapped.Build(Data.Community(), CommunityPeriod.CalendarMonth(2026, 11, TimeZoneInfo.Utc), Now);
        Assert.Equal((4, 2, 0, false), (november.Lives, november.UniquePeople, november.GiftEvents, november.IsReady));
    }

    [Fact]
    public void LiveInsights_RatesComebacksPerLiveType()
    {
        var types = LiveInsights.Build(Data.Community(), Now);
        Assert.Equal(["Just Chatting 50% 4 eligible LIVEs · 2 new people · 1 came back", "Gaming Collecting data 3 eligible LIVEs · 0 new people · 0 came back"],
            types.Select(x => $"{x.Label} {x.RateLabel} {x.Summary}"));
        Assert.Equal("1 became regulars across 1 LIVEs with 10 later LIVEs", types[0].RegularLabel);
        // Per-session statuses for the first live type, in order, including the sessions excluded
        // for connection gaps.
        Assert.Equal(["Still collecting return data (0/5 later LIVEs)", "Excluded: recorded connection gap", "Excluded: recorded connection gap",
            "Excluded: recorded connection gap", "No new people in this LIVE", "No new people in this LIVE", "50% came back within 5 LIVEs"], types[0].Sessions.Select(x => x.Status));
    }

    [Theory]
    [InlineData(CommunityGoalType.NewcomersCameBack, "09-01", "12-31", 4)]
    [InlineData(CommunityGoalType.NewcomersCameBack, "12-01", "12-09", 1)]
    [InlineData(CommunityGoalType.NewcomersCameBack, "12-01", "12-08", 0)]
    [InlineData(CommunityGoalType.NewcomersBecameRegular, "09-01", "12-31", 1)]
    [InlineData(CommunityGoalType.NewcomersBecameRegular, "12-01", "12-09", 0)]
    [InlineData(CommunityGoalType.CurrentRegulars, "12-01", "12-09", 1)]
    [InlineData(CommunityGoalType.CurrentRegulars, "10-01", "10-20", 0)]
    [InlineData(CommunityGoalType.LongTimeReturns, "12-01", "12-31", 1)]
    [InlineData(CommunityGoalType.LongTimeReturns, "12-01", "12-09", 0)]
    [InlineData(CommunityGoalType.LongTimeReturns, "12-31", "12-01", 0)]
    public void GoalCalculator_CountsProgressInsideTheGoalWindow(CommunityGoalType type, string start, string end, int expected)
    {
        // Both bounds are parsed as UTC midnights in Now's year.
        var goal = new CreatorCommunityGoal { Type = type, PeriodStart = DateTimeOffset.Parse($"2026-{start}T00:00:00Z"), PeriodEnd = DateTimeOffset.Parse($"2026-{end}T00:00:00Z") };
        Assert.Equal(expected, CommunityGoalCalculator.Calculate(goal, Data.Community(), Now));
    }
}
