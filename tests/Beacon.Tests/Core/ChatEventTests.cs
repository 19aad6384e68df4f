/*
 * Runs ChatEventProcessor end to end against the in-memory repository and checks both the returned
 * ChatProcessingResult and the viewers, suggestions and activities the repository holds
 * afterwards. Every event goes through ProcessAsync for one creator and, by default, one live
 * session. Fields are shared across the steps of a test, so earlier events decide how later ones
 * are treated: a first comment makes a profile, a repeat is a returning or duplicate event. xUnit
 * builds a new instance for each test, so nothing carries between tests.
 */
using Beacon.Core;
using Xunit;
using static Beacon.Tests.Core.CoreTestData;

namespace Beacon.Tests.Core;

public sealed class ChatEventTests
{
    /// <summary>
    /// Both ids are random per instance; live is the session every event uses unless a test passes
    /// another one.
    /// </summary>
    private readonly Guid creator = Guid.NewGuid(), live = Guid.NewGuid();
    private readonly InMemoryBeaconRepository repository = new();
    /// <summary>
    /// The same settings object goes into every call, so switching a flag affects only the events
    /// processed after the switch.
    /// </summary>
    private readonly TikFinitySettings settings = new();
    /// <summary>
    /// One store is handed to both the card policy and the processor, so creator accounts a test
    /// registers here are seen by both.
    /// </summary>
    private readonly CreatorStore identities = new();
    private readonly MemoryWorkflowService workflow;
    private readonly ChatEventProcessor processor;

    public ChatEventTests()
    {
        // Built here rather than in a field initializer because it needs the repository field,
        // which an initializer may not read.
        workflow = new MemoryWorkflowService(repository);
        // Processor and workflow share one repository, so a suggestion accepted through workflow
        // is a memory the processor can recall on the next event.
        processor = new ChatEventProcessor(repository, workflow, Extractor(), new SettingsStore(), new ViewerCardPolicy(repository, identities), identities, new MemoryRecallService());
    }

    /// <summary>
    /// Every event is processed for the same creator with a fixed 30-second span; a null session
    /// falls back to the shared live id.
    /// </summary>
    private Task<ChatProcessingResult> ProcessAsync(ChatEvent chatEvent, Guid? session = null) =>
        processor.ProcessAsync(creator, session ?? live, chatEvent, settings, TimeSpan.FromSeconds(30));

    /// <summary>
    /// Defaults describe one viewer with stable id "tt-1" at the shared Now; eventId is the
    /// provider event id that duplicate checks compare.
    /// </summary>
    private static ChatEvent Event(ChatEventType type, string message = "", string? eventId = null, string id = "tt-1", string user = "sam_bakes",
        string name = "Sam", DateTimeOffset? at = null, ChatEventMetadata? metadata = null, Platform platform = Platform.TikTok) =>
        new(id, user, name, type, message, at ?? Now, eventId, null, null, metadata, platform);

    [Fact]
    public async Task First_comment_from_a_new_viewer_creates_profile_suggestion_and_card()
    {
        var result = await ProcessAsync(Event(ChatEventType.Comment, "I start my new job at the bakery next Monday", "m1"));

        var viewer = Assert.Single(repository.Viewers);
        Assert.Same(viewer, result.Viewer);
        // A brand-new profile starts both counters at one.
        Assert.Equal(("sam_bakes", "tt-1", Platform.TikTok, 1, 1), (viewer.Username, viewer.StablePlatformViewerId, viewer.Platform, viewer.TotalSessionsSeen, viewer.TotalCommentsObserved));
        Assert.Equal((false, true, true), (result.WasIgnored, result.ViewerCardShown, result.MemorySuggestionCreated));
        Assert.Equal(("Created a local viewer profile from meaningful activity.", "Queued: first chat this session from a new viewer."), (result.Details, result.CardReason));
        var suggestion = Assert.Single(viewer.Suggestions);
        // The summary is the message with the leading "I" dropped and the next word capitalised,
        // filed under Work.
        Assert.Equal((result.MemorySuggestionId, MemoryCategory.Work, "Start my new job at the bakery next Monday"), (suggestion.Id, suggestion.Category, suggestion.ProposedSummary));
        var activity = Assert.Single(viewer.Activities);
        // The activity still has CardDisplayed false while the result reports the card as shown:
        // the card is only queued at this point.
        Assert.Equal((result.ActivityId, live, "m1", false), (activity.Id, activity.StreamSessionId, activity.ProviderEventId, activity.CardDisplayed));
        Assert.Equal((true, true, viewer.Id), (result.CardDiagnostics!.ViewerCreated, result.CardDiagnostics.IsFirstComment, result.CardDiagnostics.ViewerProfileId));
    }

    [Fact]
    public async Task Returning_viewer_is_matched_updated_and_answered_from_memory()
    {
        await ProcessAsync(Event(ChatEventType.Comment, "my dog Max turned 3 today", "m1"));
        var viewer = repository.Viewers[0];
        // Accepting the first suggestion gives the viewer an approved memory for the question in
        // the next session to be answered from.
        var dog = await workflow.AcceptAsync(creator, viewer.Suggestions[0].Id);

        var next = Guid.NewGuid();
        // A week later, in a new session, with a changed username and display name: the viewer is
        // found again by the unchanged default stable id.
        var result = await ProcessAsync(Event(ChatEventType.Comment, "what's my dog called?", "m2", user: "sam_b", name: "Sammy", at: Now.AddDays(7)), next);
        Assert.Same(viewer, Assert.Single(repository.Viewers));
        // Sessions rise to two because the session id differs; the new username, display name and
        // last-seen time overwrite the old ones.
        Assert.Equal(("sam_b", "Sammy", 2, 2, Now.AddDays(7)), (viewer.Username, viewer.DisplayName, viewer.TotalSessionsSeen, viewer.TotalCommentsObserved, viewer.LastSeenAt));
        Assert.Equal(("Chat message processed.", "Queued: first chat this session from a returning viewer."), (result.Details, result.CardReason));
        Assert.Equal((false, true), (result.CardDiagnostics!.ViewerCreated, result.CardDiagnostics.HasApprovedMemories));
        Assert.Equal((dog!.Id, "Sammy"), (result.Recall!.MemoryId, result.Recall.AskedBy));

        // Same session a minute later: no card, the session count stays at two, while comments and
        // activities both reach three.
        var again = await ProcessAsync(Event(ChatEventType.Comment, "lol", "m3", user: "sam_b", name: "Sammy", at: Now.AddDays(7).AddMinutes(1)), next);
        Assert.Equal((false, "Not shown: repeated chat from this viewer in the active session."), (again.ViewerCardShown, again.CardReason));
        Assert.Equal((2, 3, 3), (viewer.TotalSessionsSeen, viewer.TotalCommentsObserved, viewer.Activities.Count));
    }

    [Fact]
    public async Task Events_that_are_disabled_or_carry_no_identity_stop_early()
    {
        // Each call hits a different early exit: a join with no id or username, a comment with no
        // identity, then each setting switched off in turn.
        var blankJoin = await ProcessAsync(Event(ChatEventType.Joined, id: "", user: "", name: ""));
        var nameless = await ProcessAsync(Event(ChatEventType.Comment, "hi", id: "x9", user: "", name: ""));
        settings.TrackJoins = false;
        var untracked = await ProcessAsync(Event(ChatEventType.Joined, id: "n1", user: "newbie"));
        settings.ProcessChat = false;
        var disabled = await ProcessAsync(Event(ChatEventType.Comment, "hi", id: "n1", user: "newbie"));

        Assert.Equal((true, "Not shown: join did not include a stable id or username."), (blankJoin.WasIgnored, blankJoin.CardReason));
        Assert.Equal((true, "Not shown: event did not include a usable viewer identity."), (nameless.WasIgnored, nameless.CardReason));
        // With join tracking off the join is still not ignored, but no profile is made for it.
        Assert.Equal((false, "Join shown in Live Activity; viewer profile tracking is disabled."), (untracked.WasIgnored, untracked.CardReason));
        Assert.Equal((true, "Not shown: event type is disabled by WelriTia settings."), (disabled.WasIgnored, disabled.CardReason));
        // None of the four events may create a viewer profile.
        Assert.Empty(repository.Viewers);
    }

    [Fact]
    public async Task Resent_events_are_dropped_but_gift_streaks_and_likes_count()
    {
        Assert.False((await ProcessAsync(Event(ChatEventType.Comment, "hello", "m1"))).WasIgnored);
        // Re-sending provider event id "m1" is dropped even though the first copy was accepted.
        var resend = await ProcessAsync(Event(ChatEventType.Comment, "hello", "m1"));
        Assert.Equal((true, "Not shown: duplicate incoming event."), (resend.WasIgnored, resend.CardReason));

        // Gift events carry no event id; they share group "g7" and differ only in repeat count and
        // whether the streak has ended.
        ChatEventMetadata Streak(int count, bool end) => new(GiftId: "5655", GiftName: "Rose", DiamondCount: 1, RepeatCount: count, RepeatEnd: end, GiftGroupId: "g7", GiftType: 1);
        var first = await ProcessAsync(Event(ChatEventType.Gift, metadata: Streak(2, false)));
        var last = await ProcessAsync(Event(ChatEventType.Gift, metadata: Streak(5, true)));
        // A third event identical to the ended streak of five is treated as a duplicate.
        Assert.True((await ProcessAsync(Event(ChatEventType.Gift, metadata: Streak(5, true)))).WasIgnored);
        Assert.Equal(("Gift processed ×2.", "Gift processed ×5."), (first.Details, last.Details));

        // Two identical like events are both accepted, unlike the repeated gift.
        for (var i = 0; i < 2; i++) Assert.False((await ProcessAsync(Event(ChatEventType.Like, metadata: new(LikeCount: 15)))).WasIgnored);
        var activities = repository.Viewers[0].Activities;
        // Each gift activity stores the repeat count as sent (2, then 5), not the difference
        // between them.
        Assert.Equal(new[] { 2, 5 }, activities.Where(a => a.EventType == ChatEventType.Gift).Select(a => a.GiftQuantity));
        // Activities are, in order, the comment, the two gifts and two likes, so ^3 is the ended
        // five-gift streak; the likes sum to 15 + 15 = 30.
        Assert.Equal((30, "g7", true), (activities.Sum(a => a.LikeQuantity), activities[^3].GiftGroupId, activities[^3].GiftRepeatEnd));
    }

    [Fact]
    public async Task Username_only_viewers_and_linked_accounts_resolve_to_one_profile()
    {
        // No stable id and a trailing space in the username: the stable id becomes
        // "username:alice" and the blank display name falls back to the trimmed username.
        await ProcessAsync(Event(ChatEventType.Comment, "hi", id: "", user: "alice ", name: ""));
        var alice = Assert.Single(repository.Viewers);
        Assert.Equal(("username:alice", "alice"), (alice.StablePlatformViewerId, alice.DisplayName));

        // "Alice" matches "alice " because blank-id lookups compare trimmed usernames ignoring
        // case; the new casing and display name replace the old ones.
        await ProcessAsync(Event(ChatEventType.Comment, "hi again", id: "", user: "Alice", name: "Al", at: Now.AddSeconds(5)));
        Assert.Equal(("Alice", "Al", 2), (alice.Username, alice.DisplayName, alice.TotalCommentsObserved));

        var linked = new ViewerPlatformIdentity { CreatorAccountId = creator, ViewerProfileId = alice.Id, Platform = Platform.Twitch, StablePlatformViewerId = "tw-9", Username = "al_tw", LinkedAt = Now };
        // Linking a second platform identity straight onto the profile; the repository checks
        // linked identities before the profile's own fields.
        alice.Identities.Add(linked);
        var twitch = await ProcessAsync(Event(ChatEventType.Comment, "from twitch", "t1", "tw-9", "al_tw", "Twitchy", Now.AddSeconds(10), platform: Platform.Twitch));
        Assert.Same(alice, twitch.Viewer);
        // The profile keeps its display name while only the linked identity takes the new one; all
        // three comments fall in the same session, so sessions stay at one.
        Assert.Equal(("Al", "Twitchy", 1, 3), (alice.DisplayName, linked.DisplayName, alice.TotalSessionsSeen, alice.TotalCommentsObserved));
    }

    [Fact]
    public async Task Creators_own_messages_make_no_suggestion_card_or_recall()
    {
        // Registers the creator's own account with the id and username the next event uses.
        identities.Identity.SetAccount(Platform.TikTok, "tt-me", "me_live", Now.AddDays(-30));
        var result = await ProcessAsync(Event(ChatEventType.Comment, "I start my new job at the bakery next Monday", "c1", "tt-me", "me_live", "Me"));
        Assert.Equal((true, false, false, "Not shown: this is the creator's own account."), (result.IsCreatorAccount, result.MemorySuggestionCreated, result.ViewerCardShown, result.CardReason));
        // A viewer profile is still returned, but it has no suggestions.
        Assert.Empty(result.Viewer.Suggestions);
        Assert.Null(result.Recall);
    }
}
