/*
 * Builds a season of one-hour LIVEs from a compact text plan and checks how recaps, timelines and
 * session summaries are derived from them. LiveHistory turns each plan line into a session plus
 * one comment per listed viewer. It then hands every session the full activity, memory and gap
 * lists, so each recap must pick out its own LIVE. The tests read recaps by session index, and the
 * timeline tests reuse the same shared history.
 */
using Beacon.Core;
using Xunit;

namespace Beacon.Tests.Core;

/// <summary>Completed LIVEs (19:00-20:00 UTC, 2026) built into recaps by LiveRecapBuilder; one comment per viewer.</summary>
internal sealed record LiveHistory(Dictionary<string, ViewerProfile> Viewers, List<StreamSession> Sessions, ViewerMemory[] Memories, LiveRecap[] Recaps)
{
    // Ana at every LIVE; Cleo on Oct 1 and back on Dec 10 (a coverage gap); Eve from Nov 26; Ben from Dec 3; Dev new on Dec 13.
    public static readonly string[] Main = ["10-01 Ana Cleo", "10-08 Ana", "10-15 Ana", "10-22 Ana", "10-29 Ana", "11-05 Ana", "11-12 Ana",
        "11-19 Ana", "11-26 Ana Eve", "12-03 Ana Ben", "12-08 Ana Ben Eve", "12-10 Ana Cleo Eve", "12-13 Ana Ben Dev"];

    /// <summary>
    /// Each plan line is a month-day followed by viewer names. gapIn is the session index that gets
    /// one five-minute TikTok coverage gap (-1 for none), and memoryFor names the one viewer who
    /// gets an approved memory 30 minutes into the last session.
    /// </summary>
    public static LiveHistory Build(string[] plan, int gapIn = -1, string? memoryFor = null)
    {
        var viewers = new Dictionary<string, ViewerProfile>();
        var sessions = new List<StreamSession>();
        var activities = new List<ViewerSessionActivity>();
        foreach (var line in plan)
        {
            var parts = line.Split(' ');
            var start = DateTimeOffset.Parse($"2026-{parts[0]}T19:00:00Z");
            var session = new StreamSession { StartedAt = start, EndedAt = start.AddHours(1) };
            sessions.Add(session);
            for (int i = 1; i < parts.Length; i++)
            {
                // A viewer is created on first appearance, with the lower-cased name as username,
                // and reused on later lines so returns can be tracked across sessions.
                var viewer = viewers.TryGetValue(parts[i], out var v) ? v : viewers[parts[i]] = new() { DisplayName = parts[i], Username = parts[i].ToLowerInvariant() };
                // The i-th name on a line comments at 9 + i minutes; Cleo, second on the first
                // line, is seen at minute 11, which is the previous activity the long-time-return
                // check expects.
                activities.Add(new() { StreamSessionId = session.Id, ViewerProfileId = viewer.Id, EventType = ChatEventType.Comment, OccurredAt = start.AddMinutes(9 + i) });
            }
        }
        SessionCoverageGap[] gaps = gapIn < 0 ? [] : [new() { StreamSessionId = sessions[gapIn].Id, Platform = Platform.TikTok, StartedAt = sessions[gapIn].StartedAt.AddMinutes(20), EndedAt = sessions[gapIn].StartedAt.AddMinutes(25) }];
        ViewerMemory[] memories = memoryFor is null ? [] : [new() { ViewerProfileId = viewers[memoryFor].Id, Summary = "Has a dog called Rex", ApprovedAt = sessions[^1].StartedAt.AddMinutes(30) }];
        // Every recap receives all sessions' activity and all memories, so the builder itself must
        // keep only what falls inside its own LIVE.
        return new(viewers, sessions, memories, sessions.Select(s => LiveRecapBuilder.Build(s, activities, viewers.Values, memories, gaps)).ToArray());
    }

    public static LiveHistory MainHistory() => Build(Main, gapIn: 11, memoryFor: "Ben");

    public Guid Id(string name) => Viewers[name].Id;

    /// <summary>
    /// Types alternate by session index: even indexes, such as 10 and 12, are Just Chatting, and
    /// odd ones are Gaming.
    /// </summary>
    public Dictionary<Guid, string> LiveTypes() => Sessions.Select((s, i) => (s.Id, i)).ToDictionary(x => x.Id, x => x.i % 2 == 0 ? "Just Chatting" : "Gaming");

    /// <summary>
    /// Adds an alias for Ben and per-session activity counts, such as ten gifts from Ben in session
    /// 9, on top of the recaps and LIVE types.
    /// </summary>
    public CommunityHistory Community() => new(Recaps, LiveTypes(), new Dictionary<Guid, string[]> { [Id("Ben")] = ["Benny"] })
    {
        ActivityCounts = [new(Sessions[9].Id, Id("Ben"), ChatEventType.Gift, 10), new(Sessions[10].Id, Id("Ben"), ChatEventType.Gift, 3),
            new(Sessions[11].Id, Id("Eve"), ChatEventType.Gift, 5), new(Sessions[12].Id, Id("Ana"), ChatEventType.Gift, 2), new(Sessions[12].Id, Id("Ana"), ChatEventType.Comment, 7)]
    };
}

public class RecapTests
{
    static readonly LiveHistory Data = LiveHistory.MainHistory();
    static readonly DateTimeOffset T0 = new(2026, 11, 1, 19, 0, 0, TimeSpan.Zero);

    static StreamSession Session(DateTimeOffset start) => new() { StartedAt = start, EndedAt = start.AddHours(1) };
    static ViewerSessionActivity Seen(StreamSession session, ViewerProfile viewer, DateTimeOffset at) =>
        new() { StreamSessionId = session.Id, ViewerProfileId = viewer.Id, EventType = ChatEventType.Comment, OccurredAt = at };

    [Fact]
    public void Build_RecapsACompletedLive()
    {
        // Session 11 has Ana, Cleo and Eve, all seen before, so none are new. Cleo's previous
        // comment was 70 days earlier, making her the one long-time return. The memory belongs to
        // the last LIVE, so none is counted here.
        var dec10 = Data.Recaps[11];
        Assert.Equal((3, 3, 0, 0, 1, 0), (dec10.PeopleObserved, dec10.ReturningPeople, dec10.NewPeople, dec10.UnclassifiedPeople, dec10.LongTimeReturns, dec10.MemoriesSaved));
        Assert.Equal("Ana,Cleo,Eve", string.Join(",", dec10.People.Select(x => x.DisplayName)));
        var cleo = Assert.Single(dec10.LongTimeReturnList);
        Assert.Equal(("@cleo", 70, new DateTimeOffset(2026, 10, 1, 19, 11, 0, TimeSpan.Zero)), (cleo.Username, cleo.DaysSincePreviousActivity, cleo.PreviousActivityAt));
        Assert.Equal(new LiveRecapCoverageGap(Platform.TikTok, dec10.StartedAt.AddMinutes(20), dec10.StartedAt.AddMinutes(25)), Assert.Single(dec10.CoverageGaps));

        var dec13 = Data.Recaps[12];
        // In the last LIVE Ana and Ben return and Dev appears for the first time; Ben's memory,
        // approved 30 minutes in, is listed with an @-prefixed username.
        Assert.Equal((2, 1, "Dev"), (dec13.ReturningPeople, dec13.NewPeople, Assert.Single(dec13.NewPeopleList).DisplayName));
        var memory = Assert.Single(dec13.Memories);
        Assert.Equal(("Ben", "@ben", "Has a dog called Rex", 1), (memory.DisplayName, memory.Username, memory.Summary, dec13.PeopleWithMemories));
    }

    [Theory]
    [InlineData(30.0, 30, 1)]
    [InlineData(29.9, 29, 0)]
    public void Build_CountsALongTimeReturnFromThirtyWholeDays(double daysAway, int days, int longTimeReturns)
    {
        var sam = new ViewerProfile { DisplayName = "Sam", Username = "sam" };
        // The later LIVE starts half an hour before the second sighting, so that sighting falls 35
        // minutes into its one-hour window.
        StreamSession first = Session(T0), later = Session(T0.AddDays(daysAway).AddMinutes(-30));
        var recap = LiveRecapBuilder.Build(later, [Seen(first, sam, T0.AddMinutes(5)), Seen(later, sam, T0.AddDays(daysAway).AddMinutes(5))], [sam], []);
        // Days away are cut to whole days: 29.9 counts as 29, below the 30-day threshold, while
        // 30.0 counts as a long-time return.
        Assert.Equal((1, days, longTimeReturns), (recap.ReturningPeople, recap.People[0].DaysSincePreviousActivity, recap.LongTimeReturns));
    }

    [Theory]
    [InlineData("Sammy", "Sam", "sam", "Sammy")]
    [InlineData(null, "Sam⭐", "@sam", "Sam")]
    [InlineData(" ", "⭐⭐", "sam", "@sam")]
    public void Build_NamesPeopleByNicknameThenNameThenHandle(string? nickname, string displayName, string username, string expected)
    {
        var viewer = new ViewerProfile { Nickname = nickname, DisplayName = displayName, Username = username };
        var session = Session(T0);
        // Cases: a nickname wins; without one, the display name is used with its emoji removed; a
        // blank nickname and an all-emoji display name fall back to the username with an @ prefix.
        Assert.Equal(expected, LiveRecapBuilder.Build(session, [Seen(session, viewer, T0.AddMinutes(1))], [viewer], []).People[0].DisplayName);
    }

    [Fact]
    public void Build_KeepsOnlyThisLivesActivityAndNotes()
    {
        ViewerProfile sam = new() { DisplayName = "Sam" }, stranger = new() { DisplayName = "Stranger" };
        var session = Session(T0);
        // The first two sightings fall five minutes before the start and ten minutes after the
        // end, and the stranger is not among the known viewers, so no one is observed.
        ViewerSessionActivity[] activities = [Seen(session, sam, T0.AddMinutes(-5)), Seen(session, sam, T0.AddMinutes(70)), Seen(session, stranger, T0.AddMinutes(5))];
        ViewerMemory[] memories = [new() { ViewerProfileId = sam.Id, Summary = "kept", ApprovedAt = T0.AddMinutes(10) },
            new() { ViewerProfileId = sam.Id, Summary = "archived", ApprovedAt = T0.AddMinutes(10), IsArchived = true },
            new() { ViewerProfileId = sam.Id, Summary = "later", ApprovedAt = T0.AddHours(2) }];
        var recap = LiveRecapBuilder.Build(session, activities, [sam], memories);
        // Of the three memories, only the one approved during the LIVE and not archived survives.
        Assert.Equal((0, "kept"), (recap.PeopleObserved, Assert.Single(recap.Memories).Summary));
        // A session with no end time is rejected with ArgumentException.
        Assert.Throws<ArgumentException>(() => LiveRecapBuilder.Build(new StreamSession { StartedAt = T0 }, activities, [sam], memories));
    }

    [Fact]
    public void Timeline_TellsTheStoryOfALive()
    {
        // The goal completes 40 minutes into the last LIVE, after the memory approved at minute
        // 30, which is where it appears in the expected list.
        var goal = new CreatorCommunityGoal { Type = CommunityGoalType.NewcomersCameBack, Target = 2, CompletedAt = Data.Recaps[12].StartedAt.AddMinutes(40) };
        var timeline = LiveTimelineBuilder.Build(Data.Recaps[12], Data.Recaps, Data.LiveTypes(), Data.Memories, [goal]);
        Assert.Equal("Just Chatting", timeline.Label);
        Assert.Equal(["LiveStarted LIVE started", "LiveTypeApplied Just Chatting", "RegularActivity Regular, LIVE #13", "SecondLiveReturned Seen before this LIVE",
            "NewcomerActivity New", "MemorySaved Memory saved for Ben", "GoalCompleted Get newcomers to come back: 2 / 2", "LiveEnded LIVE ended"],
            timeline.Events.Select(x => $"{x.Type} {(x.Detail is "" or "Saved memory" or "Game or LIVE type" ? x.Title : x.Detail)}"));
        // Entry 4 is Dev's newcomer event and links to his profile; entry 6 links to the goal.
        Assert.Equal((Data.Id("Dev"), "View person"), (timeline.Events[4].ViewerId, timeline.Events[4].ActionLabel));
        Assert.Equal((goal.Id, "View goal"), (timeline.Events[6].GoalId, timeline.Events[6].ActionLabel));
    }

    /// <summary>
    /// Session 10 has Ana at her 11th LIVE and Ben and Eve each at their second; session 11 has Ana
    /// at her 12th, Cleo back after 70 days and Eve seen before.
    /// </summary>
    [Theory]
    [InlineData(10, false, "Just Chatting|Regular, LIVE #11|Second LIVE|Second LIVE")]
    [InlineData(11, false, "Unlabeled LIVE|Regular, LIVE #12|First appearance in 70 days|Seen before this LIVE|Coverage gap recorded|Same LIVE continued")]
    [InlineData(11, true, "Unlabeled LIVE|Regular, LIVE #12|First appearance in 70 days|Seen before this LIVE|Coverage gap recorded")]
    public void Timeline_LabelsReturnsAndCoverageGaps(int index, bool gapStillOpen, string expected)
    {
        var recap = Data.Recaps[index];
        // An open-ended gap with no end time replaces the closed one; the expected text then lacks
        // the Same LIVE continued entry.
        if (gapStillOpen) recap = recap with { CoverageGaps = [new(Platform.TikTok, recap.StartedAt.AddMinutes(20), null)] };
        // Session 11 gets no type map, so its label falls back to Unlabeled LIVE.
        var types = index == 11 ? new Dictionary<Guid, string>() : Data.LiveTypes();
        var timeline = LiveTimelineBuilder.Build(recap, Data.Recaps, types, [], []);
        // Start, end and type events are dropped and the label is prepended, leaving only the
        // per-viewer and gap details to compare.
        Assert.Equal(expected, string.Join("|", timeline.Events.Where(x => x.Type is not (LiveTimelineEventType.LiveStarted or LiveTimelineEventType.LiveEnded or LiveTimelineEventType.LiveTypeApplied))
            .Select(x => x.Detail).Prepend(timeline.Label)));
    }

    [Fact]
    public void SessionSummary_AddsUpASessionOfEvents()
    {
        var sessionId = Guid.NewGuid();
        var summary = new SessionSummaryAccumulator(sessionId, T0);
        ViewerProfile ana = new() { DisplayName = "Ana" }, ben = new() { DisplayName = "Ben" };
        // Builds a processing result whose diagnostics carry the created and card flags; a null
        // viewer is passed straight through as the result's viewer.
        ChatProcessingResult Result(ViewerProfile? viewer, ChatEventType type, string message, bool created, bool card = false, bool suggestion = false) =>
            new(new ChatEvent("id", "user", "User", type, message, T0), false, viewer!, card, suggestion, "",
                CardDiagnostics: new ViewerCardDiagnostics(type, "id", "user", created, viewer?.Id, sessionId, false, false, false, null, TimeSpan.Zero, card, ""));
        const string story = "my dog Rex had puppies last night, seven of them!";
        // Ana is an existing viewer with a card. Ben is newly created and posts a long story twice
        // plus a gift. The last comment has no viewer at all.
        summary.Record(Result(ana, ChatEventType.Comment, "hi", false, card: true));
        summary.Record(Result(ben, ChatEventType.Comment, story, true, suggestion: true));
        summary.Record(Result(ben, ChatEventType.Comment, story, false));
        summary.Record(Result(ben, ChatEventType.Gift, "", false));
        summary.Record(Result(null, ChatEventType.Comment, "a long message from nobody that is not counted at all", false));
        summary.CardDisplayed(); summary.SuggestionAccepted(); summary.SuggestionDenied(); summary.FollowUpCreated(ana.Id);
        var built = summary.Build(T0.AddHours(2), interrupted: true);
        // Ana and Ben are the two unique commenters, one returning and one new. The viewerless
        // comment, Ben's repeat and his gift add no one, and the two-hour duration comes from the
        // start and build times.
        Assert.Equal((sessionId, TimeSpan.FromHours(2), 2, 1, 1, 1, 1, true), (built.SessionId, built.Duration, built.UniqueCommenters, built.NewViewers, built.ReturningViewers, built.CardsDisplayed, built.CardsQueued, built.WasInterrupted));
        Assert.Equal((1, 1, 1, 1), (built.SuggestionsCreated, built.SuggestionsAccepted, built.SuggestionsDenied, built.FollowUpsCreated));
        // Ben, with the repeated long story, is listed ahead of Ana.
        Assert.Equal([ben.Id, ana.Id], built.ViewersWorthReviewing);
        Assert.Equal(["Ben: conversation worth reviewing"], built.ImportantConversations);
    }
}
