/*
 * Tests the live action pipeline, in which a dispatcher loads rules from a store, matches each
 * queued chat event against them and passes every matching rule with an event context to an
 * executor. In-memory fakes of the store and executor let the tests control what is loaded and
 * watch which rules run. The executor records runs in a blocking collection, so the test thread
 * can wait for runs that may arrive on another thread. The closing theory calls the rule evaluator
 * directly, without a dispatcher.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using Beacon.Core;
using Xunit;
using static Beacon.Tests.Core.CoreTestData;

namespace Beacon.Tests.Core;

public sealed class LiveActionTests
{
    /// <summary>
    /// Fake rule store: LoadAsync returns Saved, or fails as a corrupt rules file would when
    /// Unreadable is set, and SaveAsync replaces Saved so a test can see exactly which rules the
    /// dispatcher chose to persist.
    /// </summary>
    private sealed class RuleStore : ILiveActionRuleStore
    {
        public IReadOnlyList<LiveActionRule> Saved = [];
        public bool Unreadable;

        /// <summary>
        /// The throw expression runs when LoadAsync is called, so the failure is thrown directly
        /// rather than returned as a faulted task.
        /// </summary>
        public Task<IReadOnlyList<LiveActionRule>> LoadAsync(CancellationToken cancellationToken = default) =>
            Unreadable ? throw new JsonException("bad rules file") : Task.FromResult(Saved);

        public Task SaveAsync(IReadOnlyList<LiveActionRule> rules, CancellationToken cancellationToken = default)
        {
            Saved = rules;
            return Task.CompletedTask;
        }
    }

    private sealed class Executor : ILiveActionExecutor
    {
        /// <summary>
        /// Blocking collection so Next can wait for a run instead of polling.
        /// </summary>
        public readonly BlockingCollection<(string Rule, LiveActionEventContext Context)> Runs = new();
        public string? FailOn;

        public Task ExecuteAsync(LiveActionRule rule, LiveActionEventContext context, CancellationToken cancellationToken = default)
        {
            // The run is recorded before the failure check, so a failing rule still shows up in
            // Runs.
            Runs.Add((rule.Name, context));
            return rule.Name == FailOn ? throw new InvalidOperationException("Streamer.bot refused") : Task.CompletedTask;
        }

        public (string Rule, LiveActionEventContext Context) Next()
        {
            // Waits up to five seconds and fails with "no action ran" if nothing arrives; TryTake
            // removes the run, so an empty Runs afterwards means no further rule fired.
            Assert.True(Runs.TryTake(out var run, TimeSpan.FromSeconds(5)), "no action ran");
            return run;
        }
    }

    private static LiveActionRule Rule(string name, LiveActionTriggerType trigger, LiveActionConditions? conditions = null, string action = "Run") =>
        new() { Name = name, TriggerType = trigger, Conditions = conditions ?? new(), ActionConfiguration = new() { StreamerBotActionName = action } };

    /// <summary>
    /// Builds a TikTok gift event with one diamond; count becomes the repeat count, which is what
    /// MinimumGiftCount is checked against.
    /// </summary>
    private static ChatEvent Gift(string gift, int count) =>
        new("v1", "sam", "Sam", ChatEventType.Gift, "", Now, Metadata: new ChatEventMetadata(GiftName: gift, DiamondCount: 1, RepeatCount: count), Platform: Platform.TikTok);

    private static ChatEvent Comment(string text) => new("v1", "sam", "Sam", ChatEventType.Comment, text, Now);

    [Fact]
    public async Task Dispatcher_runs_the_rule_that_matches_a_gift_and_not_the_one_that_does_not()
    {
        var store = new RuleStore
        {
            Saved = [Rule("roses", LiveActionTriggerType.Gift, new() { GiftName = "Rose", MinimumGiftCount = 5 }), Rule("lions", LiveActionTriggerType.Gift, new() { GiftName = "Lion" })]
        };
        var executor = new Executor();
        await using var dispatcher = new LiveActionDispatcher(store, executor);
        // Queued before InitializeAsync has loaded any rules; the test expects this nine-rose
        // event to produce no run, since the only run taken is the later count-5 event and Runs is
        // empty after it.
        dispatcher.Enqueue(Gift("Rose", 9));
        await dispatcher.InitializeAsync();

        // Three is below the minimum of five, so "roses" skips it, and "lions" never matches a
        // Rose.
        dispatcher.Enqueue(Gift("Rose", 3));
        // Lowercase with a trailing space still matches GiftName "Rose", so gift names are
        // compared ignoring case and surrounding spaces; the context keeps the raw text "rose ".
        dispatcher.Enqueue(Gift("rose ", 5));
        var (rule, context) = executor.Next();
        Assert.Equal(("roses", "rose ", 5, 1, "v1", Platform.TikTok), (rule, context.GiftName, context.GiftCount, context.GiftDiamondCount, context.ViewerId, context.Platform));
        Assert.Null(context.CommentText);
        Assert.Empty(executor.Runs);
    }

    [Fact]
    public async Task Saved_rules_are_filtered_stored_and_used_for_the_next_event()
    {
        var store = new RuleStore();
        var executor = new Executor();
        await using var dispatcher = new LiveActionDispatcher(store, executor);
        await dispatcher.InitializeAsync();

        var hype = Rule("hype", LiveActionTriggerType.Comment, new() { CommentMatch = LiveActionCommentMatch.Contains, CommentText = "hype" });
        // Of five entries only "hype" survives: a blank name, an empty action name, the undefined
        // trigger value 9 and a null entry are all dropped before the store sees the list.
        await dispatcher.SaveRulesAsync([hype, Rule(" ", LiveActionTriggerType.Joined), Rule("blank", LiveActionTriggerType.Joined, action: ""),
            Rule("odd", (LiveActionTriggerType)9), null!]);
        Assert.Same(hype, Assert.Single(store.Saved));
        // LoadRulesAsync hands back the same rule instance that was saved.
        Assert.Same(hype, Assert.Single(await dispatcher.LoadRulesAsync()));

        // Contains matching ignores case: rule text "hype" fires on "HYPE train".
        dispatcher.Enqueue(Comment("HYPE train"));
        var (rule, context) = executor.Next();
        Assert.Equal(("hype", "HYPE train"), (rule, context.CommentText));
        Assert.Empty(executor.Runs);
    }

    [Fact]
    public async Task A_failing_action_is_reported_and_the_next_rule_still_runs()
    {
        var failures = new ConcurrentQueue<Exception>();
        var store = new RuleStore { Saved = [Rule("first", LiveActionTriggerType.Joined), Rule("second", LiveActionTriggerType.Joined)] };
        var executor = new Executor { FailOn = "first" };
        // The third argument receives exceptions thrown by actions; a concurrent queue collects
        // them.
        await using var dispatcher = new LiveActionDispatcher(store, executor, failures.Enqueue);
        await dispatcher.InitializeAsync();

        dispatcher.Enqueue(new ChatEvent("v2", "jo", "Jo", ChatEventType.Joined, "", Now));
        // Rules run in saved order, and the exception from "first" does not stop "second" from
        // running.
        Assert.Equal("first", executor.Next().Rule);
        Assert.Equal("second", executor.Next().Rule);
        // By the time "second" has run, the failure of "first" has been reported exactly once.
        Assert.Equal("Streamer.bot refused", Assert.Single(failures).Message);
    }

    [Fact]
    public async Task An_unreadable_store_leaves_no_rules_active()
    {
        var store = new RuleStore { Saved = [Rule("joins", LiveActionTriggerType.Joined)] };
        await using var dispatcher = new LiveActionDispatcher(store, new Executor());
        Assert.Single(await dispatcher.LoadRulesAsync());
        store.Unreadable = true;
        // A failed read yields an empty list instead of an exception, and the rules loaded a
        // moment earlier are not kept.
        Assert.Empty(await dispatcher.LoadRulesAsync());
    }

    /// <summary>
    /// Each row is a rule, an event and whether it should match: empty conditions accept any
    /// comment; Exact trims and ignores case of the rule text but needs the whole line; a blank
    /// Contains text matches nothing; the trigger must equal the event type; a blank gift name
    /// accepts any gift; a minimum of 0 accepts a single gift; a disabled rule or action type value
    /// 2 never matches.
    /// </summary>
    public static TheoryData<LiveActionRule, ChatEvent, bool> Cases => new()
    {
        { Rule("any", LiveActionTriggerType.Comment), Comment("hello"), true },
        { Rule("exact", LiveActionTriggerType.Comment, new() { CommentMatch = LiveActionCommentMatch.Exact, CommentText = " !Dance " }), Comment("!dance"), true },
        { Rule("exact", LiveActionTriggerType.Comment, new() { CommentMatch = LiveActionCommentMatch.Exact, CommentText = "!dance" }), Comment("!dance now"), false },
        { Rule("blank", LiveActionTriggerType.Comment, new() { CommentMatch = LiveActionCommentMatch.Contains, CommentText = " " }), Comment("hi"), false },
        { Rule("type", LiveActionTriggerType.Comment), Gift("Rose", 1), false },
        { Rule("any gift", LiveActionTriggerType.Gift, new() { GiftName = " " }), Gift("Lion", 1), true },
        { Rule("minimum", LiveActionTriggerType.Gift, new() { MinimumGiftCount = 0 }), Gift("Rose", 1), true },
        { new() { Name = "off", Enabled = false, TriggerType = LiveActionTriggerType.Gift }, Gift("Rose", 1), false },
        { new() { Name = "other action", ActionType = (LiveActionActionType)2, TriggerType = LiveActionTriggerType.Gift }, Gift("Rose", 1), false },
        { Rule("join", LiveActionTriggerType.Joined), new ChatEvent("v2", "jo", "Jo", ChatEventType.Joined, "", Now), true },
    };

    [Theory]
    [MemberData(nameof(Cases))]
    public void Rules_match_by_trigger_and_conditions(LiveActionRule rule, ChatEvent chatEvent, bool matches) =>
        Assert.Equal(matches, LiveActionRuleEvaluator.Matches(rule, LiveActionEventContext.From(chatEvent)));
}
