/*
 * Gives a 1080 by 1920 canvas for portrait and 1920 by 1080 for any other orientation, plus
 * records describing an effect and one timed step of its timeline.
 */
namespace Beacon.Core;

public static class LiveEffectsViewport
{
    public static (int Width, int Height) Size(LiveEffectsOrientation orientation) =>
        orientation == LiveEffectsOrientation.Portrait ? (1080, 1920) : (1920, 1080);
}

public sealed record LiveEffectDefinition(LiveEffectId Id, string Label, TimeSpan Duration, int Priority, bool Exclusive, IReadOnlyList<string> Layers, string? SoundKey);
public sealed record LiveEffectTimelineStep(string Primitive, TimeSpan StartOffset, TimeSpan Duration, int Layer, string? Text = null);
