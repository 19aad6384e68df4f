/*
 * Turns catalog entries into layered timelines. Compose looks up an effect's definition by id in
 * LiveEffectCatalog, then turns each layer name into one timeline step. Each later layer starts 80
 * ms after the one before it, and every layer ends at the same moment. Only the last layer carries
 * the effect's label as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Beacon.Core;

public static class LiveEffectComposer
{
    /// <summary>
    /// Builds a timeline in which layer i starts at i * 80 ms and runs for Duration minus that
    /// offset, so all steps end exactly at Duration. For example, LightningStrike (1.4 s) gives
    /// vignette 0–1400 ms, lightning-bolt 80–1400 ms and screen-flash 160–1400 ms, and only
    /// screen-flash gets "LIGHTNING STRIKE". Every catalog entry has at most three layers, so the
    /// largest offset is 160 ms. The shortest duration is 0.8 s, so every step's duration stays
    /// positive and IsValid(definition.Duration) holds.
    /// </summary>
    public static LiveEffectTimeline Compose(LiveEffectId id)
    {
        // First throws InvalidOperationException if no entry matches, so an id missing from the
        // catalog fails here.
        var definition = LiveEffectCatalog.Get(id);
        // The index passed to Select is used both for the 80 ms stagger and as each step's fourth
        // argument.
        var steps = definition.Layers
            .Select((layer, index) => new LiveEffectTimelineStep(
                PrimitiveFor(layer),
                TimeSpan.FromMilliseconds(index * 80),
                definition.Duration - TimeSpan.FromMilliseconds(index * 80),
                index,
                index == definition.Layers.Count - 1 ? definition.Label.ToUpperInvariant() : null))
            .ToArray();
        return new LiveEffectTimeline(steps);
    }

    /// <summary>
    /// Returns the layer name unchanged, so each step's primitive is exactly the catalog's layer
    /// string.
    /// </summary>
    private static string PrimitiveFor(string layer) => layer;
}

public static class LiveEffectCatalog
{
    /// <summary>
    /// Scans the list in order and returns the first entry with a matching Id. No id appears twice
    /// in the list, so each id matches exactly one entry.
    /// </summary>
    public static LiveEffectDefinition Get(LiveEffectId id) => All.First(x => x.Id == id);

    /// <summary>
    /// Built once when the type is first used and shared by every Get and Compose call.
    /// </summary>
    public static IReadOnlyList<LiveEffectDefinition> All { get; } =
    [
        new LiveEffectDefinition(LiveEffectId.ConfettiBurst, "Confetti Burst", TimeSpan.FromSeconds(2.2), 50, false, ["particle-burst", "spark-trail"], "confetti"),
        new LiveEffectDefinition(LiveEffectId.HeartRain, "Heart Rain", TimeSpan.FromSeconds(3.8), 40, false, ["particle-rain", "glow-pulse"], "hearts"),
        new LiveEffectDefinition(LiveEffectId.MoneyRain, "Money Rain", TimeSpan.FromSeconds(3.8), 60, false, ["particle-rain", "spark-trail"], "money"),
        new LiveEffectDefinition(LiveEffectId.LightningStrike, "Lightning Strike", TimeSpan.FromSeconds(1.4), 90, true, ["vignette", "lightning-bolt", "screen-flash"], "lightning"),
        new LiveEffectDefinition(LiveEffectId.Glitch, "Glitch", TimeSpan.FromSeconds(0.8), 80, true, ["chromatic-glitch", "scanlines"], "glitch"),
        new LiveEffectDefinition(LiveEffectId.GoldenCelebration, "Golden Celebration", TimeSpan.FromSeconds(4.2), 70, false, ["gold-dust", "shockwave-ring", "headline-pop"], "golden"),
        new LiveEffectDefinition(LiveEffectId.DanceParty, "Dance Party", TimeSpan.FromSeconds(6.5), 65, true, ["gradient-wash", "particle-burst", "headline-pop"], "dance"),
        new LiveEffectDefinition(LiveEffectId.GiftFirework, "Gift Firework", TimeSpan.FromSeconds(3.2), 70, false, ["spark-trail", "particle-burst"], "firework"),
        new LiveEffectDefinition(LiveEffectId.EmojiRain, "Emoji Rain", TimeSpan.FromSeconds(3.4), 45, false, ["floating-symbol", "particle-rain"], "emoji"),
        new LiveEffectDefinition(LiveEffectId.VictoryLap, "Victory Lap", TimeSpan.FromSeconds(4.2), 65, true, ["spark-trail", "celebration-banner", "sparkle-burst"], "victory"),
        new LiveEffectDefinition(LiveEffectId.LoveBomb, "Love Bomb", TimeSpan.FromSeconds(2.8), 55, false, ["heart-burst", "shockwave-ring", "gradient-wash"], "love"),
        new LiveEffectDefinition(LiveEffectId.BirthdayParty, "Birthday Party", TimeSpan.FromSeconds(4.8), 70, true, ["balloons", "particle-burst", "headline-pop"], "birthday"),
        new LiveEffectDefinition(LiveEffectId.RedAlert, "Red Alert", TimeSpan.FromSeconds(2.6), 80, true, ["vignette", "scanner-line", "headline-pop"], "alert"),
        new LiveEffectDefinition(LiveEffectId.RageMode, "Rage Mode", TimeSpan.FromSeconds(2.8), 75, true, ["heat-wash", "flame-particles", "scratch-accents"], "rage"),
        new LiveEffectDefinition(LiveEffectId.AlienMode, "Alien Mode", TimeSpan.FromSeconds(4.2), 60, true, ["ufo-beam", "scanlines", "floating-particles"], "alien"),
        new LiveEffectDefinition(LiveEffectId.IceMode, "Ice Mode", TimeSpan.FromSeconds(4.2), 60, true, ["frost-edge", "snow-particles", "crystal-accents"], "ice"),
        new LiveEffectDefinition(LiveEffectId.MainCharacter, "Main Character", TimeSpan.FromSeconds(4.5), 65, true, ["spotlight", "cinematic-bars", "headline-pop"], "main"),
        new LiveEffectDefinition(LiveEffectId.Disco, "Disco", TimeSpan.FromSeconds(5.5), 65, true, ["disco-lights", "particle-field"], "disco"),
        new LiveEffectDefinition(LiveEffectId.SparkleBurst, "Sparkle Burst", TimeSpan.FromSeconds(1.3), 50, false, ["sparkle-burst", "twinkle"], "sparkle"),
        new LiveEffectDefinition(LiveEffectId.WelcomeBack, "Welcome Back", TimeSpan.FromSeconds(3.6), 55, false, ["warm-portal", "soft-particles", "nameplate"], "welcome"),
        new LiveEffectDefinition(LiveEffectId.NewRegularCelebration, "New Regular Celebration", TimeSpan.FromSeconds(4.5), 70, true, ["gold-dust", "badge-ring", "nameplate"], "regular"),
        new LiveEffectDefinition(LiveEffectId.MilestoneCelebration, "Milestone Celebration", TimeSpan.FromSeconds(4.6), 75, true, ["milestone-ring", "particle-burst", "counter"], "milestone")
    ];
}
