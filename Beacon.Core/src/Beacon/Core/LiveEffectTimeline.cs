/*
 * An ordered list of layer steps that make up one effect's playback.
 */
using System.Collections.Generic;
using System.Linq;

namespace Beacon.Core;

public sealed record LiveEffectTimeline(IReadOnlyList<LiveEffectTimelineStep> Steps)
{
    /// <summary>
    /// True only when at least one step exists and every step starts at or after zero, runs for a
    /// positive time and ends by totalDuration.
    /// </summary>
    public bool IsValid(System.TimeSpan totalDuration)
        => Steps.Count > 0 && Steps.All(step => step.StartOffset >= System.TimeSpan.Zero && step.Duration > System.TimeSpan.Zero && step.StartOffset + step.Duration <= totalDuration);
}
