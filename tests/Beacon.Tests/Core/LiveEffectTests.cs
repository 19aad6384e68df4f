/*
 * Tests the live effect engine and its catalog. Start either makes an effect active, queues it, or
 * cancels it while its cooldown runs; Tick advances the clock, ends effects whose time is up,
 * promotes queued ones and returns a snapshot, and changes are also pushed through the Changed
 * event. The catalog supplies each effect's duration, priority, exclusivity and layers, and the
 * composer builds a step timeline that must fit that duration.
 */
using Beacon.Core;
using Xunit;
using static Beacon.Tests.Core.CoreTestData;

namespace Beacon.Tests.Core;

public sealed class LiveEffectTests
{
    /// <summary>
    /// Eight effects used to fill the stage; their order decides which four play and which ones
    /// queue.
    /// </summary>
    private static readonly LiveEffectId[] Shared = [LiveEffectId.ConfettiBurst, LiveEffectId.HeartRain, LiveEffectId.MoneyRain, LiveEffectId.GoldenCelebration,
        LiveEffectId.GiftFirework, LiveEffectId.EmojiRain, LiveEffectId.LoveBomb, LiveEffectId.SparkleBurst];

    [Fact]
    public void An_effect_starts_plays_for_its_catalog_duration_and_ends_on_tick()
    {
        var engine = new LiveEffectEngine();
        var seen = new List<LiveEffectsSnapshot>();
        engine.Changed += seen.Add;
        var payload = new PublicEffectPayload("Sam", "gift", "Rose", 5);

        var confetti = engine.Start(LiveEffectId.ConfettiBurst, payload, Now);
        // ConfettiBurst's catalog entry: 2.2 seconds long, priority 50, not exclusive.
        Assert.Equal((LiveEffectStatus.Active, Now.AddSeconds(2.2), 50, false), (confetti.Status, confetti.EndsAt, confetti.Priority, confetti.Exclusive));
        Assert.Equal(["particle-burst", "spark-trail"], confetti.Layers);
        // The payload serializes with camel-case names in its declared order.
        Assert.Equal("{\"displayName\":\"Sam\",\"publicEventType\":\"gift\",\"giftName\":\"Rose\",\"giftAmount\":5}", confetti.Payload.ToJson());

        // At 2 seconds the effect still plays, and only one Changed notification has been seen so
        // far.
        Assert.Same(confetti, Assert.Single(engine.Tick(Now.AddSeconds(2)).Active));
        Assert.Single(seen);
        // The effect ends on a tick exactly at EndsAt, and that end raises a second notification
        // with nothing active.
        Assert.Empty(engine.Tick(Now.AddSeconds(2.2)).Active);
        Assert.Equal(2, seen.Count);
        Assert.Empty(seen[1].Active);
    }

    [Fact]
    public void Four_effects_play_three_wait_and_a_full_queue_drops_its_oldest()
    {
        var engine = new LiveEffectEngine();
        // Start times are 1 ms apart so the queue order is fixed: the first four play and the next
        // four are queued.
        var started = Shared.Select((id, i) => engine.Start(id, now: Now.AddMilliseconds(i))).ToArray();
        Assert.Equal([.. Enumerable.Repeat(LiveEffectStatus.Active, 4), .. Enumerable.Repeat(LiveEffectStatus.Queued, 4)], started.Select(x => x.Status));

        // Only three remain queued: the queue holds three, so the fourth queued effect pushed out
        // the oldest, GiftFirework.
        var queue = engine.Tick(Now.AddMilliseconds(10)).Queued;
        Assert.Equal([LiveEffectId.EmojiRain, LiveEffectId.LoveBomb, LiveEffectId.SparkleBurst], queue.Select(x => x.EffectId));

        var at = Now.AddSeconds(2.5);
        // At 2.5 seconds ConfettiBurst (2.2 s) has ended, freeing one slot; EmojiRain is promoted
        // with StartedAt set to this tick time, so it ends at 2.5 + 3.4 = 5.9 seconds, and two
        // effects stay queued.
        var snapshot = engine.Tick(at);
        var promoted = snapshot.Active.Single(x => x.EffectId == LiveEffectId.EmojiRain);
        Assert.Equal((LiveEffectStatus.Active, at, at + TimeSpan.FromSeconds(3.4)), (promoted.Status, promoted.StartedAt, promoted.EndsAt));
        Assert.Equal([LiveEffectId.LoveBomb, LiveEffectId.SparkleBurst], snapshot.Queued.Select(x => x.EffectId));
    }

    [Fact]
    public void An_exclusive_effect_clears_the_stage_and_plays_alone()
    {
        var engine = new LiveEffectEngine();
        foreach (var id in Shared) engine.Start(id, now: Now);
        // LightningStrike is exclusive: after the tick it plays alone and the queue is emptied.
        var strike = engine.Start(LiveEffectId.LightningStrike, now: Now);
        var snapshot = engine.Tick(Now.AddSeconds(1));
        Assert.Equal((strike.InstanceId, 0), (Assert.Single(snapshot.Active).InstanceId, snapshot.Queued.Count));
    }

    [Fact]
    public void A_retrigger_on_cooldown_is_cancelled_without_extending_it_and_stop_all_resets_it()
    {
        var engine = new LiveEffectEngine();
        // Worked cooldown: the start at 0 s is accepted, the retrigger at 2 s is cancelled, and
        // the one at 3 s is accepted, so the default cooldown ends between 2 and 3 seconds after
        // the accepted start; had the cancelled try restarted it, 3 s would still be cooling down.
        engine.Start(LiveEffectId.HeartRain, now: Now);
        Assert.Equal(LiveEffectStatus.Cancelled, engine.Start(LiveEffectId.HeartRain, now: Now.AddSeconds(2)).Status);
        Assert.Equal(LiveEffectStatus.Active, engine.Start(LiveEffectId.HeartRain, now: Now.AddSeconds(3)).Status);
        // Both accepted HeartRain instances play at once at 3.5 seconds.
        Assert.Equal(2, engine.Tick(Now.AddSeconds(3.5)).Active.Count);
        // A 10-second cooldown counted from the start at 3 s still covers 8 s, so this start is
        // cancelled.
        Assert.Equal(LiveEffectStatus.Cancelled, engine.Start(LiveEffectId.HeartRain, now: Now.AddSeconds(8), cooldown: TimeSpan.FromSeconds(10)).Status);

        var seen = new List<LiveEffectsSnapshot>();
        engine.Changed += seen.Add;
        // StopAll raises one Changed with nothing active and clears cooldowns, which is why a
        // start at 4 s, earlier than the cancelled one, is accepted.
        engine.StopAll();
        Assert.Empty(Assert.Single(seen).Active);
        Assert.Equal(LiveEffectStatus.Active, engine.Start(LiveEffectId.HeartRain, now: Now.AddSeconds(4)).Status);
    }

    [Fact]
    public void The_catalog_covers_every_effect_and_composes_valid_staggered_timelines()
    {
        // The catalog lists every effect id in enum order.
        Assert.Equal(Enum.GetValues<LiveEffectId>(), LiveEffectCatalog.All.Select(x => x.Id));
        Assert.Equal(("Glitch", TimeSpan.FromSeconds(0.8), true), (LiveEffectCatalog.Get(LiveEffectId.Glitch).Label, LiveEffectCatalog.Get(LiveEffectId.Glitch).Duration, LiveEffectCatalog.Get(LiveEffectId.Glitch).Exclusive));
        Assert.All(LiveEffectCatalog.All, d => Assert.True(LiveEffectComposer.Compose(d.Id).IsValid(d.Duration), d.Label));

        var glitch = LiveEffectComposer.Compose(LiveEffectId.Glitch).Steps;
        // Glitch's steps: the second starts 80 ms in and runs 720 ms, so both end at the 800 ms
        // duration.
        Assert.Equal(new (string, int, int, string?)[] { ("chromatic-glitch", 0, 800, null), ("scanlines", 80, 720, "GLITCH") },
            glitch.Select(s => (s.Primitive, (int)s.StartOffset.TotalMilliseconds, (int)s.Duration.TotalMilliseconds, s.Text)));
        // A timeline with no steps is invalid.
        Assert.False(new LiveEffectTimeline([]).IsValid(TimeSpan.FromSeconds(1)));
    }
}
