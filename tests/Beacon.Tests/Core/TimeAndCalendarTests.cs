/*
 * Checks how free-text time phrases become dates, and how dated memories flow into the calendar,
 * follow-up timing and pre-LIVE briefings. Phrases resolve against the moment they were said,
 * usually CoreTestData.Now, with UTC as the zone, so no date shifts between zones.
 */
using Beacon.Core;
using Xunit;
using static Beacon.Tests.Core.CoreTestData;

namespace Beacon.Tests.Core;

public sealed class TimeAndCalendarTests
{
    private static readonly TimeZoneInfo Utc = TimeZoneInfo.Utc;
    private static readonly DateOnly Today = new(2026, 12, 14);

    [Fact]
    public void Time_phrases_resolve_from_the_moment_they_were_said()
    {
        var parsed = TemporalPhraseParser.Parse("see you next Friday", Now);
        // The parsed date is normalized to midnight UTC and keeps the matched wording.
        Assert.Equal((new DateTimeOffset(2026, 12, 25, 0, 0, 0, TimeSpan.Zero), "next Friday"), (parsed.NormalizedDate, parsed.OriginalWording));
        // Said on a Saturday, this weekend resolves to that same Saturday.
        Assert.Equal(new DateTimeOffset(2026, 12, 19, 0, 0, 0, TimeSpan.Zero), TemporalPhraseParser.Parse("this weekend", new DateTimeOffset(2026, 12, 19, 10, 0, 0, TimeSpan.Zero)).NormalizedDate);

        Assert.Equal(new DateOnly(2026, 12, 25), TemporalResolver.Resolve("next Friday", Now, Utc).StartsOn);
        Assert.Equal(new DateOnly(2026, 12, 28), TemporalResolver.Resolve("in two weeks", Now, Utc).StartsOn);
        var third = TemporalResolver.Resolve("on the 3rd", Now, Utc);
        // A bare day of month maps forward into the next month, here across the year end, with a
        // reduced confidence of 0.85.
        Assert.Equal((new DateOnly(2027, 1, 3), 0.85), (third.StartsOn, third.Confidence));
    }

    /// <summary>
    /// An impossible date is kept as the unresolved expression and asks for clarification; a phrase
    /// naming no day is ignored without asking.
    /// </summary>
    [Theory]
    [InlineData("on the 31st of April", "on the 31st of April")]
    [InlineData("sometime soon", null)]
    public void A_time_phrase_that_names_no_day_is_left_unresolved(string text, string? unresolved)
    {
        var outcome = TemporalResolver.Read(text, Now, Utc);
        Assert.Null(outcome.Reading);
        Assert.Equal(unresolved, outcome.UnresolvedExpression);
        Assert.Equal(unresolved is not null, outcome.NeedsClarification);
        // The simpler parser agrees and gives no date for either phrase.
        Assert.Null(TemporalPhraseParser.Parse(text, Now).NormalizedDate);
    }

    [Fact]
    public void Memories_are_structured_placed_on_the_calendar_and_followed_up()
    {
        var viewer = new ViewerProfile { DisplayName = "Sam" };
        var job = Memory(MemoryCategory.Work, "Start my new job at the bakery next Monday");
        var trip = Memory(MemoryCategory.UpcomingEvents, "Going to Disneyland");
        viewer.Memories.AddRange([job, trip]);

        // Structuring yields JSON facets carrying the work topic plus a reading of next Monday;
        // Apply turns that reading into an occurrence on that Monday and keeps the phrase as
        // SourceExpression.
        var (facets, reading, unresolved) = MemoryStructuring.Structure(job.Summary, "", job.Category, Now, Utc);
        Assert.Contains("\"topic\":\"work\"", facets);
        Assert.Null(unresolved);
        job.Occurrence = MemoryStructuring.Apply(null, reading, Guid.Empty, job.Id, Now, Utc);
        Assert.Equal((new DateOnly(2026, 12, 21), "next Monday"), (job.Occurrence!.StartsOn, job.Occurrence.SourceExpression));

        var shareable = viewer.Memories.Select(m => (viewer, m)).ToList();
        // Only the job has an occurrence, so it is the one calendar entry in the month grid, while
        // the undated trip is listed as needing a date.
        var (from, to) = MemoryCalendar.GridRange(2026, 12);
        var entry = Assert.Single(MemoryCalendar.Entries(shareable, from, to));
        Assert.Equal((job.Id, new DateOnly(2026, 12, 21)), (entry.MemoryId, entry.StartsOn));
        var month = MemoryCalendar.Build(2026, 12, [entry], Today);
        Assert.Equal([new DateOnly(2026, 12, 21)], month.Days.Where(d => d.HasEntries).Select(d => d.Date));
        Assert.Equal(trip.Id, Assert.Single(MemoryCalendar.NeedingADate(shareable)).MemoryId);

        // Snooze pushes emphasis one day past now, Dismiss ends it for good, and MarkDone keeps it
        // until eight days after the job's start day.
        Assert.Equal(Now.AddDays(1), FollowUpLifecycle.EmphasisUntil(FollowUpDecision.Snooze, job.Occurrence, Now, Utc));
        Assert.Equal(FollowUpLifecycle.Never, FollowUpLifecycle.EmphasisUntil(FollowUpDecision.Dismiss, job.Occurrence, Now, Utc));
        Assert.Equal(new DateTimeOffset(2026, 12, 29, 0, 0, 0, TimeSpan.Zero), FollowUpLifecycle.EmphasisUntil(FollowUpDecision.MarkDone, job.Occurrence, Now, Utc));
    }

    [Fact]
    public async Task A_next_monday_line_comes_up_before_the_day_and_is_worth_asking_about_after()
    {
        var creator = Guid.NewGuid();
        var repository = new InMemoryBeaconRepository();
        var sam = new ViewerProfile { CreatorAccountId = creator, DisplayName = "Sam" };
        repository.Viewers.Add(sam);
        var workflow = new MemoryWorkflowService(repository);
        // Runs the full path: one candidate is extracted from the chat line, turned into a
        // suggestion and accepted as a saved memory.
        var candidate = Assert.Single(await ExtractAsync("I start my new job at the bakery next Monday", sam));
        var suggestion = await workflow.CreateAutomatedCandidateSuggestionAsync(creator, sam.Id, candidate);
        var job = (await workflow.AcceptAsync(creator, suggestion!.Id))!;

        string[] Briefing(DateTimeOffset at)
        {
            // Flattens the coming-up and ask-about lists into prefixed labels, so one assertion
            // checks both lists and their order.
            var (comingUp, askAbout) = PreLiveBriefing.BeforeYouGoLive([sam], at, zone: Utc);
            return [.. comingUp.Select(x => "coming " + x.When), .. askAbout.Select(x => "ask " + x.When)];
        }

        // Placed by its follow-up time alone (worded in the machine's zone), then by the occasion the structuring reads.
        Assert.StartsWith("coming ", Assert.Single(Briefing(new DateTimeOffset(2026, 12, 20, 12, 0, 0, TimeSpan.Zero))));
        job.Occurrence = MemoryStructuring.Apply(null, MemoryStructuring.Structure(job.Summary, "", job.Category, Now, Utc).Reading, creator, job.Id, Now, Utc);
        // Once dated, the job shows as coming on Monday before the day, as Today on the day
        // itself, and as worth asking about two days later.
        Assert.Equal(["coming Monday"], Briefing(Now));
        Assert.Equal(["coming Today"], Briefing(new DateTimeOffset(2026, 12, 21, 9, 0, 0, TimeSpan.Zero)));
        Assert.Equal(["ask Monday"], Briefing(new DateTimeOffset(2026, 12, 23, 9, 0, 0, TimeSpan.Zero)));

        // The one memory saved since the last stream, a day earlier, gives one item; with no
        // previous stream there is nothing to report.
        var since = Assert.Single(PreLiveBriefing.SinceLastStream([sam], Now.AddDays(-1), Now));
        Assert.Equal("1 new memory saved", since.Headline);
        Assert.Empty(PreLiveBriefing.SinceLastStream([sam], null, Now));
    }
}
