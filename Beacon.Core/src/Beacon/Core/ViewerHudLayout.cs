/*
 * Records for HUD window geometry, a labeled viewer fact, and one block's display content. The
 * content record stores no styling of its own: text size, colors and accents all follow from its
 * flags, its temporal label and the optional Accent.
 */
using System;

namespace Beacon.Core;

public sealed record HudWindowPlacement(
    double Left,
    double Top,
    double Width,
    double Height,
    int PixelWidth,
    int PixelHeight,
    double DpiScale);

public sealed record ViewerHudFact(
    ViewerHudFactCategory Category,
    string Label,
    string Value,
    int Order);

public sealed record ViewerHudBlockContent(
    ViewerHudBlock Block,
    string Eyebrow,
    string Value,
    int Order,
    bool IsPrimary = false,
    bool IsSecondary = false,
    string? TemporalLabel = null,
    MemoryCategory? Subject = null,
    Guid? MemoryId = null)
{
    /// <summary>
    /// True for ten memory-backed block kinds only; OngoingStory and ManualNotes, for example, are
    /// not among them.
    /// </summary>
    public bool IsMemory => Block is ViewerHudBlock.UpcomingEvent or ViewerHudBlock.Birthdays
        or ViewerHudBlock.Pets or ViewerHudBlock.Work or ViewerHudBlock.School
        or ViewerHudBlock.Hobbies or ViewerHudBlock.Goals or ViewerHudBlock.Family
        or ViewerHudBlock.BroadLocation or ViewerHudBlock.OtherApprovedMemories;

    /// <summary>
    /// Primary is checked first, so a block flagged both primary and secondary gets size 13 yet
    /// still takes the secondary color below.
    /// </summary>
    public double TextSize => IsPrimary ? 13 : IsSecondary ? 10 : 11.5;
    public string TextColor =>
        IsSecondary ? "#98A4AF" : "#E1E6EB";

    public bool HasTemporalLabel => !string.IsNullOrWhiteSpace(TemporalLabel);
    /// <summary>
    /// Ordinal comparison: only the exact uppercase text "FOLLOW UP" matches, so "Follow up" gets
    /// the other temporal accent.
    /// </summary>
    public bool IsFollowUp => string.Equals(TemporalLabel, "FOLLOW UP", StringComparison.Ordinal);
    public string TemporalAccent => IsFollowUp ? "#8FB8C9" : "#C9BCF0";
    public string? Accent { get; init; }
    /// <summary>
    /// Falls back to a neutral label color whenever Accent is left null.
    /// </summary>
    public string LabelAccent => Accent ?? "#93A0AA";
}
