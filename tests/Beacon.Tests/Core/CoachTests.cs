/*
 * Covers the live-coaching helpers: CreatorCueQueue ordering, capacity, cooldowns and dismissals;
 * LiveCoachRules thresholds per sensitivity; DeadAirDetector timing; the conversation prompt
 * library; and LocalTopicExtractor. A TestClock per test instance drives everything that reads
 * time, and tests move time by setting its Now, so each assertion depends on the clock value
 * reached by the steps before it.
 */
using Beacon.Core;
using Xunit;
using static Beacon.Tests.Core.CoreTestData;

namespace Beacon.Tests.Core;

public sealed class CoachTests
{
    private readonly TestClock clock = new(Now);
    private static readonly TimeSpan Cooldown = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Uses the key for both text arguments and stamps the cue with the clock's current time;
    /// suppress sets whether a dismissal blocks the key for the rest of the live.
    /// </summary>
    private CreatorCue Cue(string key, CreatorCuePriority priority = CreatorCuePriority.Normal, bool suppress = true) =>
        new(Guid.NewGuid(), key, CreatorCueCategory.CommunityActivity, priority, key, key, clock.Now, TimeSpan.FromSeconds(30), SuppressForLiveWhenDismissed: suppress);

    [Fact]
    public void Cue_queue_shows_high_first_and_drops_the_oldest_normal_when_full()
    {
        // With room for two: "a" (normal), then high "b", then normal "c" overflows, so the oldest
        // normal "a" is dropped; Changed fires once per accepted enqueue, giving three.
        var queue = new CreatorCueQueue(clock, 2);
        var changes = 0;
        queue.Changed += () => changes++;
        Assert.True(queue.Enqueue(Cue("a"), Cooldown));
        // Moving time on one second makes "a" strictly older than "c".
        clock.Now = clock.Now.AddSeconds(1);
        Assert.True(queue.Enqueue(Cue("b", CreatorCuePriority.High), Cooldown));
        Assert.True(queue.Enqueue(Cue("c"), Cooldown));
        Assert.Equal((2, "b", 3), (queue.Count, queue.Current!.Key, changes));
        queue.Complete(queue.Current.Id);
        Assert.Equal("c", queue.Current!.Key);
        // A second cue keyed "c" is refused while "c" is the current cue.
        Assert.False(queue.Enqueue(Cue("c"), Cooldown));
    }

    [Fact]
    public void Cue_queue_keeps_the_cooldown_from_acceptance_and_dismissed_keys_until_the_live_ends()
    {
        var queue = new CreatorCueQueue(clock);
        var first = Cue("a");
        // The five-minute cooldown runs from this accepted enqueue: at four minutes the key is
        // refused, at exactly five it is accepted again.
        queue.Enqueue(first, Cooldown);
        queue.Complete(first.Id);
        clock.Now = clock.Now.AddMinutes(4);
        Assert.False(queue.Enqueue(Cue("a"), Cooldown));
        clock.Now = clock.Now.AddMinutes(1);
        var again = Cue("a");
        Assert.True(queue.Enqueue(again, Cooldown));

        queue.Dismiss(again.Id);
        // A dismissed suppressing cue blocks its key even with zero cooldown.
        Assert.False(queue.Enqueue(Cue("a"), TimeSpan.Zero));
        var loose = Cue("b", suppress: false);
        queue.Enqueue(loose, TimeSpan.Zero);
        queue.Dismiss(loose.Id);
        // Dismissing a non-suppressing cue leaves its key free.
        Assert.True(queue.Enqueue(Cue("b"), TimeSpan.Zero));
        // Ending the live empties the queue and lifts the dismissal block on "a".
        queue.EndLive();
        Assert.Equal(0, queue.Count);
        Assert.True(queue.Enqueue(Cue("a"), TimeSpan.Zero));
    }

    [Fact]
    public void Cue_queue_shows_a_normal_cue_after_three_high_completions()
    {
        var queue = new CreatorCueQueue(clock);
        var highs = Enumerable.Range(0, 4).Select(i => Cue("h" + i, CreatorCuePriority.High)).ToArray();
        // Four high cues are queued before the normal one, yet the normal cue gets its turn after
        // three high completions, ahead of "h3".
        foreach (var cue in highs) queue.Enqueue(cue, Cooldown);
        queue.Enqueue(Cue("n"), Cooldown);
        for (var i = 0; i < 3; i++)
        {
            Assert.Equal(CreatorCuePriority.High, queue.Current!.Priority);
            queue.Complete(queue.Current.Id);
        }
        Assert.Equal("n", queue.Current!.Key);
        queue.Complete(queue.Current.Id);
        Assert.Equal("h3", queue.Current!.Key);
    }

    [Theory]
    [InlineData(LiveCoachSensitivity.Normal, 5, 3, 4, "new-crowd,strong-comeback")]
    [InlineData(LiveCoachSensitivity.Low, 7, 7, 5, "familiar-room,strong-comeback")]
    [InlineData(LiveCoachSensitivity.High, 3, 2, 2, "new-crowd,familiar-room,strong-comeback")]
    [InlineData(LiveCoachSensitivity.High, 2, 1, 1, "")]
    public void Coach_rules_fire_each_cue_at_its_inclusive_threshold(LiveCoachSensitivity sensitivity, int newcomers, int regulars, int returns, string keys)
    {
        // Worked rows: at Normal, 3 regulars miss familiar-room; at Low, 7 newcomers miss
        // new-crowd; the two High rows pin High's thresholds at 3, 2 and 2, since 3/2/2 fires all
        // and 2/1/1 fires none.
        var cues = LiveCoachRules.Evaluate(LiveCoachThresholds.For(sensitivity), newcomers, regulars, returns);
        Assert.Equal(keys, string.Join(",", cues.Select(x => x.Key)));
        var counts = new Dictionary<string, int> { ["new-crowd"] = newcomers, ["familiar-room"] = regulars, ["strong-comeback"] = returns };
        // Each cue body must start with the count that triggered it, followed by a space.
        Assert.All(cues, x => Assert.StartsWith($"{counts[x.Key]} ", x.Body));
    }

    [Fact]
    public void Dead_air_cues_after_the_silence_threshold_once_per_cooldown()
    {
        var detector = new DeadAirDetector(clock);
        // Uses a 20-second silence threshold and a two-minute cooldown.
        bool Due(bool muted = false, bool pushToTalk = false) => detector.ShouldCue(TimeSpan.FromSeconds(20), TimeSpan.FromMinutes(2), muted, pushToTalk);
        Assert.False(Due());
        detector.Start();
        // Before Start nothing is due; after Start, 19 seconds of silence is still short of the
        // threshold.
        clock.Now = clock.Now.AddSeconds(19);
        Assert.False(Due());
        clock.Now = clock.Now.AddSeconds(1);
        // At 20 seconds, mute or push-to-talk holds the cue back, then an unmuted check fires it
        // and the very next check is within the cooldown.
        Assert.False(Due(muted: true));
        Assert.False(Due(pushToTalk: true));
        Assert.True(Due());
        Assert.False(Due());
        clock.Now = clock.Now.AddMinutes(2);
        // Speech after the cooldown restarts the silence timer, so a cue is due again only after
        // another 20 seconds.
        detector.Speech();
        Assert.False(Due());
        clock.Now = clock.Now.AddSeconds(20);
        Assert.True(Due());
        // After Stop nothing is due, however much time passes.
        detector.Stop();
        clock.Now = clock.Now.AddMinutes(5);
        Assert.False(Due());
    }

    [Fact]
    public void Prompts_are_built_for_enabled_topics_in_order()
    {
        var rivals = new CreatorLearnedTopic { Label = "Marvel Rivals" };
        var cooking = new CreatorLearnedTopic { Label = "Cooking", UseForPrompts = false };
        var gym = new CreatorLearnedTopic { Label = "Gym" };
        // The disabled Cooking topic yields nothing; the two enabled topics give six prompts each,
        // in input order, so index 6 is Gym's first prompt.
        var prompts = ConversationPromptLibrary.ForTopics([cooking, rivals, gym]);
        Assert.Equal(12, prompts.Count);
        Assert.Equal("What got you interested in Marvel Rivals?", prompts[0].Text);
        Assert.Equal((ConversationIdeaCategory.LearnedTopic, "From your topics · Gym", gym.Id), (prompts[6].Category, prompts[6].SourceLabel, prompts[6].SourceId));
        Assert.DoesNotContain(prompts, x => x.Text.Contains("Cooking"));
        Assert.Empty(ConversationPromptLibrary.ForTopics([cooking]));
        Assert.Equal(150, ConversationPromptLibrary.Count);
        // The full library is 150 prompts in ten categories of 15.
        Assert.All(ConversationPromptLibrary.All.GroupBy(x => x.Category), g => Assert.Equal(15, g.Count()));
    }

    [Fact]
    public void Topic_extractor_counts_known_labels_and_repeated_words()
    {
        var topics = LocalTopicExtractor.Extract("Tonight a PC build: new GPU and CPU! Then Fortnite, fortnite again. Technology talk, tech is fun; keyboard keyboard keyboard rattles, mouse mouse");
        // Sorted by mentions, then by label; several hardware words add up to PC Building, and
        // "tech" counts toward Technology alongside "Technology".
        Assert.Equal(["Keyboard:3", "PC Building:3", "Fortnite:2", "Mouse:2", "Technology:2"], topics.Select(x => $"{x.Label}:{x.Mentions}"));
        Assert.Equal("pc building", topics[1].NormalizedLabel);
        Assert.Empty(LocalTopicExtractor.Extract("  "));
        // "tech" inside a longer word does not count, so matching is by whole word.
        Assert.Empty(LocalTopicExtractor.Extract("biotech hightech"));
        // Normalising lowercases, collapses repeated spaces and drops punctuation.
        Assert.Equal("marvel rivals", LocalTopicExtractor.Normalize("Marvel  Rivals!"));
        Assert.Equal(["Mouse:2"], LocalTopicExtractor.Extract("mouse mouse.").Select(x => $"{x.Label}:{x.Mentions}"));
    }

    [Fact]
    public void Topic_extractor_keeps_at_most_three_learned_words_and_six_topics()
    {
        var topics = LocalTopicExtractor.Extract("alpha alpha bravo bravo charlie charlie delta delta about about gym gym gym tiktok twitch music");
        // Gym three times maps to Fitness; only three repeated learned words survive, and the
        // six-topic cap cuts Twitch, which would sort seventh after TikTok.
        Assert.Equal(["Fitness", "Alpha", "Bravo", "Charlie", "Music", "TikTok"], topics.Select(x => x.Label));
    }
}
