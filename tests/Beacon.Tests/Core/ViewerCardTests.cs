/*
 * Checks the viewer-card pipeline end to end. ViewerCardPolicy decides whether an activity should
 * queue a card and at what priority. ViewerCardQueue orders, deduplicates, delays and expires
 * queued cards, and CardRateLimiter spaces out displays. ViewerCardRelevanceRanker builds the card
 * text from a profile. Every test starts with one TikTok viewer in a fresh in-memory repository
 * and writes activity straight into that profile through Saw, so each policy answer depends only
 * on what the test adds. The creator identity created in the constructor lets the policy recognise
 * the creator's own Twitch account.
 */
using Beacon.Core;
using Xunit;

namespace Beacon.Tests.Core;

public sealed class ViewerCardTests
{
    /// <summary>
    /// T0 anchors the queue, limiter and ranker tests. The policy tests use DateTimeOffset.UtcNow
    /// instead because EvaluateAsync takes no time argument.
    /// </summary>
    private static readonly DateTimeOffset T0 = new(2026, 12, 14, 20, 0, 0, TimeSpan.Zero);
    private static readonly TimeSpan Cooldown = TimeSpan.FromSeconds(30);
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets fresh ids and a fresh
    /// repository.
    /// </summary>
    private readonly Guid creator = Guid.NewGuid(), live = Guid.NewGuid();
    private readonly InMemoryBeaconRepository repository = new();
    private readonly ViewerCardPolicy policy;
    private readonly ViewerProfile sam;

    public ViewerCardTests()
    {
        sam = new ViewerProfile { CreatorAccountId = creator, Platform = Platform.TikTok, StablePlatformViewerId = "tt-1", Username = "sam" };
        repository.Viewers.Add(sam);
        var me = new CreatorIdentity();
        // The creator's Twitch login is "me_live"; a later test matches it against "Me_Live".
        me.SetAccount(Platform.Twitch, "tw-me", "me_live", T0);
        policy = new ViewerCardPolicy(repository, new CreatorStore(me));
    }

    /// <summary>
    /// Passing the live id records activity in the active session, and any other id records a past
    /// session. displayed marks that a card was shown for that activity.
    /// </summary>
    private void Saw(Guid session, ChatEventType type, DateTimeOffset at, bool displayed = false) => sam.Activities.Add(new ViewerSessionActivity
    { CreatorAccountId = creator, ViewerProfileId = sam.Id, StreamSessionId = session, EventType = type, OccurredAt = at, CardDisplayed = displayed });

    /// <summary>
    /// Defaults used by most cases: returning viewer, memories shown, show-all off, and the 30 s
    /// cooldown.
    /// </summary>
    private Task<ViewerCardDecision> EvaluateAsync(ChatEventType type, bool isNew = false, bool showMemories = true, bool showAll = false) =>
        policy.EvaluateAsync(creator, live, sam, type, isNew, showMemories, showAll, Cooldown);

    [Fact]
    public async Task First_comment_queues_a_card_ranked_by_context()
    {
        var fresh = await EvaluateAsync(ChatEventType.Comment, isNew: true);
        Assert.Equal((true, ViewerCardPriority.NewViewerFirstComment, "Queued: first chat this session from a new viewer.", true), (fresh.ShouldQueue, fresh.Priority, fresh.Reason, fresh.IsFirstComment));
        // Without isNew, the same first comment still queues but at the lower returning-viewer
        // priority.
        Assert.Equal(ViewerCardPriority.ReturningViewerFirstComment, (await EvaluateAsync(ChatEventType.Comment)).Priority);
        sam.Reminders.Add(new ViewerReminder { Text = "Ask about the exam" });
        // An unresolved reminder raises the first comment to UnresolvedReminder priority.
        var reminded = await EvaluateAsync(ChatEventType.Comment);
        Assert.Equal((ViewerCardPriority.UnresolvedReminder, true), (reminded.Priority, reminded.HasUnresolvedReminder));
        Assert.True(await policy.ShouldDisplayAsync(creator, live, sam, ChatEventType.Comment));

        // Once a comment is recorded in the active session, the next comment counts as a repeat:
        // it gets Preview priority and is not queued, and ShouldDisplayAsync gives the same
        // answer.
        Saw(live, ChatEventType.Comment, DateTimeOffset.UtcNow);
        var repeat = await EvaluateAsync(ChatEventType.Comment);
        Assert.Equal((false, ViewerCardPriority.Preview, "Not shown: repeated chat from this viewer in the active session."), (repeat.ShouldQueue, repeat.Priority, repeat.Reason));
        Assert.False(await policy.ShouldDisplayAsync(creator, live, sam, ChatEventType.Comment));
    }

    [Fact]
    public async Task Cooldown_delays_a_card_and_one_card_per_live_is_shown()
    {
        // A card was shown 10 s ago in an earlier session, so about 20 s of the 30 s cooldown
        // remain. The range allows for time spent in the call, and the reason rounds the remaining
        // time up to whole seconds.
        var shownAt = DateTimeOffset.UtcNow.AddSeconds(-10);
        Saw(Guid.NewGuid(), ChatEventType.Comment, shownAt, displayed: true);
        var delayed = await EvaluateAsync(ChatEventType.Comment);
        Assert.InRange(delayed.Delay, TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(20));
        var left = Math.Ceiling(delayed.Delay.TotalSeconds);
        Assert.Equal((true, shownAt, $"Queued: first chat this session; per-viewer cooldown has {left}s remaining."), (delayed.ShouldQueue, delayed.LastCardShownAt, delayed.Reason));

        // A card already displayed in the active LIVE, here for a gift, blocks any further
        // automatic card for this person whatever the event type.
        Saw(live, ChatEventType.Gift, DateTimeOffset.UtcNow, displayed: true);
        Assert.Equal("Not shown: this person already surfaced automatically in the active LIVE.", (await EvaluateAsync(ChatEventType.Comment)).Reason);
    }

    /// <summary>
    /// Joins and other interactions queue only with a reason. An Other-category memory approved 100
    /// days ago does not count, a favourite counts as VIP, and 40 days since the last activity
    /// counts as a long absence. show-all admits a plain returning join but not one already
    /// considered in this LIVE, and a Like never triggers a card.
    /// </summary>
    [Theory]
    [InlineData("none", ChatEventType.Joined, false, "Not shown: join had no reminder, meaningful approved context, VIP status, milestone, or long absence.")]
    [InlineData("none", ChatEventType.Joined, true, "Queued: returning join enabled by creator setting.")]
    [InlineData("memory", ChatEventType.Joined, false, "Queued: returning join with approved memories.")]
    [InlineData("memory", ChatEventType.Gift, false, "Queued: first gift activity this LIVE with approved memories.")]
    [InlineData("old-other", ChatEventType.Share, false, "Not shown: first activity had no reminder, meaningful approved context, VIP status, milestone, or long absence.")]
    [InlineData("vip", ChatEventType.Joined, false, "Queued: VIP viewer joined.")]
    [InlineData("absence", ChatEventType.Follow, false, "Queued: first follow activity this LIVE from someone back after a long absence.")]
    [InlineData("reminder", ChatEventType.Joined, false, "Queued: returning join with an unresolved reminder.")]
    [InlineData("active", ChatEventType.Joined, true, "Not shown: join card was already considered for this person in the active LIVE.")]
    [InlineData("memory", ChatEventType.Like, false, "Not shown: this event type does not trigger viewer cards.")]
    public async Task Joins_and_interactions_need_a_reason_to_surface(string context, ChatEventType type, bool showAll, string reason)
    {
        var now = DateTimeOffset.UtcNow;
        switch (context)
        {
            case "memory": sam.Memories.Add(new ViewerMemory { Category = MemoryCategory.Pets, Summary = "Dog named Max" }); break;
            case "old-other": sam.Memories.Add(new ViewerMemory { Category = MemoryCategory.Other, Summary = "Said hi", ApprovedAt = now.AddDays(-100) }); break;
            case "vip": sam.IsFavorite = true; break;
            case "absence": Saw(Guid.NewGuid(), ChatEventType.Comment, now.AddDays(-40)); break;
            case "reminder": sam.Reminders.Add(new ViewerReminder { Text = "Ask about the exam" }); break;
            case "active": Saw(live, ChatEventType.Like, now); break;
        }
        var decision = await EvaluateAsync(type, showAll: showAll);
        Assert.Equal(reason, decision.Reason);
        // A refused decision is Preview, the reminder case is UnresolvedReminder, and every other
        // queued case here is ContextualJoin.
        var expected = !decision.ShouldQueue ? ViewerCardPriority.Preview : context == "reminder" ? ViewerCardPriority.UnresolvedReminder : ViewerCardPriority.ContextualJoin;
        Assert.Equal(expected, decision.Priority);
    }

    [Fact]
    public async Task Cards_are_refused_for_new_joins_other_creators_and_the_creator()
    {
        // The memory ensures that the refusals below are not caused by a lack of context.
        sam.Memories.Add(new ViewerMemory { Category = MemoryCategory.Pets, Summary = "Dog named Max" });
        // A brand-new viewer's join is refused even though the profile holds a memory.
        Assert.Equal("Not shown: join had no existing viewer context.", (await EvaluateAsync(ChatEventType.Joined, isNew: true)).Reason);
        // Hiding memories stops the card while HasApprovedMemories stays true.
        var hidden = await EvaluateAsync(ChatEventType.Joined, showMemories: false);
        Assert.Equal((false, true), (hidden.ShouldQueue, hidden.HasApprovedMemories));
        sam.IsFavorite = true;
        // A profile belonging to another creator id is refused before anything else is considered,
        // even for a favourite.
        Assert.Equal("Not shown: viewer does not belong to the active creator.", (await policy.EvaluateAsync(Guid.NewGuid(), live, sam, ChatEventType.Comment, false, true, false, Cooldown)).Reason);
        // This link has a different platform id but the creator's login in another case, and it is
        // still recognised as the creator's own account.
        sam.Identities.Add(new ViewerPlatformIdentity { Platform = Platform.Twitch, StablePlatformViewerId = "other", Username = "Me_Live", LinkedAt = T0 });
        Assert.Equal("Not shown: this is the creator's own account.", (await EvaluateAsync(ChatEventType.Comment)).Reason);
    }

    [Fact]
    public void Queue_orders_by_priority_refuses_duplicates_and_keeps_capacity()
    {
        // Cards are keyed by the value itself, and at most three fit unless a call overrides the
        // capacity.
        var queue = new ViewerCardQueue<string>(x => x, capacity: 3);
        Assert.True(queue.Enqueue("gift", ViewerCardPriority.LowValueGift, T0));
        Assert.True(queue.Enqueue("join", ViewerCardPriority.ContextualJoin, T0));
        Assert.True(queue.Enqueue("new", ViewerCardPriority.NewViewerFirstComment, T0));
        // A key already in the queue is refused even at a higher priority.
        Assert.False(queue.Enqueue("join", ViewerCardPriority.Manual, T0));
        // At full capacity, a higher-priority card displaces the LowValueGift card; the dequeue
        // order below shows "gift" is gone.
        Assert.True(queue.Enqueue("reminder", ViewerCardPriority.UnresolvedReminder, T0));
        // With nothing of lower priority left to displace, a second LowValueGift is refused.
        Assert.False(queue.Enqueue("gift2", ViewerCardPriority.LowValueGift, T0));
        Assert.True(queue.Enqueue("join2", ViewerCardPriority.ContextualJoin, T0, capacityOverride: 4));

        // Dequeue goes from highest to lowest priority, and the equal-priority joins come out in
        // insertion order. An empty queue yields null.
        Assert.Equal(new[] { "reminder", "new", "join", "join2" }, Enumerable.Range(0, 4).Select(_ => queue.Dequeue(T0)!.Value));
        Assert.Null(queue.Dequeue(T0));
    }

    [Fact]
    public void Queue_expires_low_value_cards_and_holds_delayed_ones()
    {
        var queue = new ViewerCardQueue<string>(x => x);
        queue.Enqueue("rose", ViewerCardPriority.LowValueGift, T0);
        // The Preview card's stale time is stretched to 60 s; the other cards keep their defaults.
        queue.Enqueue("glance", ViewerCardPriority.Preview, T0, staleAfterOverride: TimeSpan.FromSeconds(60));
        queue.Enqueue("join", ViewerCardPriority.ContextualJoin, T0);
        queue.Enqueue("later", ViewerCardPriority.Manual, T0, delay: TimeSpan.FromSeconds(20));

        // The LowValueGift card is not stale at 15 s but is by 16 s, and DrainStale returns the
        // removed cards while RemoveStale only counts them.
        Assert.Equal(0, queue.RemoveStale(T0.AddSeconds(15)));
        Assert.Equal(new[] { "rose" }, queue.DrainStale(T0.AddSeconds(16)).Select(x => x.Value));
        // At 16 s, "join" outranks the ready Preview card, and "later" is still held by its 20 s
        // delay. That leaves two cards, and NextReadyAt is T0 because the Preview card has been
        // ready since then.
        Assert.Equal(("join", 2), (queue.Dequeue(T0.AddSeconds(16))!.Value, queue.Count));
        Assert.Equal(T0, queue.NextReadyAt);
        // At 20 s the delayed Manual card is ready and outranks Preview.
        Assert.Equal("later", queue.Dequeue(T0.AddSeconds(20))!.Value);
        // Only the Preview card remains, and at 61 s it passes its 60 s stale time.
        Assert.Equal(1, queue.RemoveStale(T0.AddSeconds(61)));
        Assert.Equal(0, queue.Count);
        // Deduplication covers only cards still queued, so the drained key is accepted again.
        Assert.True(queue.Enqueue("rose", ViewerCardPriority.LowValueGift, T0.AddSeconds(61)));
    }

    [Fact]
    public void Rate_limiter_applies_gap_minute_cap_and_pause()
    {
        // Trace with a 5 s gap. A display at T0 leaves 3 s of gap at +2 s. A cap of 0 waits until
        // that display is a minute old (58 s). With three displays at 0, 5 and 10 s and a cap of
        // 3, the wait at +20 s lasts until T0 + 60 s (40 s).
        var limiter = new CardRateLimiter();
        var gap = TimeSpan.FromSeconds(5);
        Assert.Equal(TimeSpan.Zero, limiter.GetDelay(T0, 3, gap));
        limiter.RecordDisplay(T0);
        Assert.Equal(TimeSpan.FromSeconds(3), limiter.GetDelay(T0.AddSeconds(2), 3, gap));
        Assert.Equal(TimeSpan.FromSeconds(58), limiter.GetDelay(T0.AddSeconds(2), 0, gap));
        limiter.RecordDisplay(T0.AddSeconds(5));
        limiter.RecordDisplay(T0.AddSeconds(10));
        Assert.Equal(TimeSpan.FromSeconds(40), limiter.GetDelay(T0.AddSeconds(20), 3, gap));

        // While paused, the delay is the time left on the pause, here the full 90 s.
        limiter.Pause(T0.AddSeconds(20), TimeSpan.FromSeconds(90));
        Assert.Equal(TimeSpan.FromSeconds(90), limiter.GetDelay(T0.AddSeconds(20), 3, gap));
        limiter.Resume();
        // After Resume, at +61 s only two displays remain inside the last minute and the gap has
        // long passed, so there is no delay.
        Assert.Equal((TimeSpan.Zero, (DateTimeOffset?)null), (limiter.GetDelay(T0.AddSeconds(61), 3, gap), limiter.PausedUntil));
    }

    [Fact]
    public void Ranker_leads_with_the_due_reminder_then_the_most_relevant_memories()
    {
        // The nickname is trimmed and preferred over the display name, and the trimmed manual
        // notes come first in Notes.
        var viewer = new ViewerProfile { Username = "@sam", DisplayName = "Sam", Nickname = " Sammy ", FirstSeenAt = new DateTime(2026, 6, 1, 12, 0, 0, DateTimeKind.Local), TotalCommentsObserved = 12, TotalSessionsSeen = 1, ManualNotes = " Plays bass " };
        // Each memory's update and approval times are both set to the given age in days before T0.
        ViewerMemory Add(MemoryCategory category, string summary, int ageDays, DateTimeOffset? followUp = null, bool archived = false)
        {
            var memory = new ViewerMemory { Category = category, Summary = summary, LastUpdatedAt = T0.AddDays(-ageDays), ApprovedAt = T0.AddDays(-ageDays), FollowUpAt = followUp, IsArchived = archived };
            viewer.Memories.Add(memory);
            return memory;
        }
        Add(MemoryCategory.Hobbies, "Knits", 1);
        Add(MemoryCategory.Food, "Loves ramen", 200);
        Add(MemoryCategory.Milestones, "Graduated", 10);
        Add(MemoryCategory.UpcomingEvents, "Concert in spring", 300);
        Add(MemoryCategory.Work, "Interview on Friday", 100, T0.AddDays(4));
        Add(MemoryCategory.Pets, "Old cat", 1, archived: true);
        viewer.Notes.Add(new ViewerNote { Text = "older note", UpdatedAt = T0.AddDays(-5) });
        viewer.Notes.Add(new ViewerNote { Text = "newer note", UpdatedAt = T0 });

        var ctx = new ViewerCardRelevanceRanker().Build(viewer, T0);
        // The order is not by age: the memory with a follow-up in four days leads, the 300-day-old
        // upcoming event comes before newer ones, and the archived memory is left out.
        Assert.Equal(new[] { "Interview on Friday", "Concert in spring", "Graduated", "Loves ramen", "Knits" }, ctx.RelevantMemories);
        // With no reminder, BestContext is the top relevant memory, and a count of one gives the
        // singular "1 session".
        Assert.Equal(("Sammy", "@sam", "Interview on Friday", "1 session"), (ctx.DisplayName, ctx.Username, ctx.BestContext, ctx.SessionSummary));
        // Manual notes come first, then notes from newest to oldest.
        Assert.Equal(new[] { "Plays bass", "newer note", "older note" }, ctx.Notes);
        // Only the Milestones-category memory appears in Milestones, and the timeline joins the
        // first-seen date with the comment count.
        Assert.Equal(("First seen Jun 1, 2026 · 12 comments", "Graduated"), (ctx.TimelineSummary, Assert.Single(ctx.Milestones)));

        // Of these three reminders, the dated unresolved one wins over the undated one and the
        // resolved one, and it becomes both BestContext and Reminder.
        viewer.Reminders.Add(new ViewerReminder { Text = "Whenever", DueAt = null });
        viewer.Reminders.Add(new ViewerReminder { Text = "Ask about the exam", DueAt = T0.AddDays(2) });
        viewer.Reminders.Add(new ViewerReminder { Text = "Done", DueAt = T0, IsResolved = true });
        viewer.TotalSessionsSeen = 3;
        var card = new ViewerCardRelevanceRanker().Build(viewer, T0);
        Assert.Equal(("Ask about the exam", "Ask about the exam", "3 sessions"), (card.BestContext, card.Reminder, card.SessionSummary));
        // An empty profile yields the fixed placeholder text.
        Assert.Equal("No approved context yet", new ViewerCardRelevanceRanker().Build(new ViewerProfile(), T0).BestContext);
    }
}
