/*
 * Holds the overlay's display, timing, placement and card-filter settings, and the records used to
 * store and restore overlay positions per monitor. Every numeric limit that has a setter range
 * clamps instead of rejecting, so an out-of-range value is pulled to the nearest bound. The
 * backing-field defaults already sit inside those ranges and never pass through the setters.
 */
namespace Beacon.Core;

public sealed class OverlaySettings
{
    private double _overallOpacity = 0.96;
    private double _cardOpacity = 0.92;
    private int _durationSeconds = 8;
    private int _viewerCardCooldownSeconds = 30;
    private int _maximumQueueLength = 6;
    private int _staleCardSeconds = 45;
    private int _maximumCardsPerMinute = 6;
    private int _minimumGapSeconds = 4;
    public const double MinimumOpacity = 0.25;
    public const int MinimumDurationSeconds = 2;
    public const int MaximumDurationSeconds = 30;
    /// <summary>
    /// Example: setting 0.1 stores 0.25 and setting 1.5 stores 1.0; the same bounds apply to
    /// CardOpacity.
    /// </summary>
    public double OverallOpacity { get => _overallOpacity; set => _overallOpacity = Math.Clamp(value, MinimumOpacity, 1.0); }
    public double CardOpacity { get => _cardOpacity; set => _cardOpacity = Math.Clamp(value, MinimumOpacity, 1.0); }
    /// <summary>
    /// Example: 1 becomes 2 and 45 becomes 30.
    /// </summary>
    public int DurationSeconds { get => _durationSeconds; set => _durationSeconds = Math.Clamp(value, MinimumDurationSeconds, MaximumDurationSeconds); }
    /// <summary>
    /// Example: 2 becomes 5 and 500 becomes 300.
    /// </summary>
    public int ViewerCardCooldownSeconds { get => _viewerCardCooldownSeconds; set => _viewerCardCooldownSeconds = Math.Clamp(value, 5, 300); }
    public int MaximumQueueLength { get => _maximumQueueLength; set => _maximumQueueLength = Math.Clamp(value, 1, 20); }
    public int StaleCardSeconds { get => _staleCardSeconds; set => _staleCardSeconds = Math.Clamp(value, 5, 120); }
    public int MaximumCardsPerMinute { get => _maximumCardsPerMinute; set => _maximumCardsPerMinute = Math.Clamp(value, 1, 60); }
    /// <summary>
    /// Zero is allowed here, unlike the other counts and durations, whose lower bounds are at least
    /// 1.
    /// </summary>
    public int MinimumGapSeconds { get => _minimumGapSeconds; set => _minimumGapSeconds = Math.Clamp(value, 0, 60); }
    public ViewerCardPriority PriorityThreshold { get; set; } = ViewerCardPriority.ContextualJoin;
    public bool NewViewerCardsEnabled { get; set; } = true;
    public bool ReturningViewerCardsEnabled { get; set; } = true;
    public bool ReminderCardsEnabled { get; set; } = true;
    public bool JoinCardsEnabled { get; set; } = true;
    public bool MemorySuggestionsInOverlayEnabled { get; set; }
    public MemoryApprovalMode ApprovalMode { get; set; } = MemoryApprovalMode.QuietQueue;
    /// <summary>
    /// Unlike the limits above, this has no setter clamp, so any int, including zero or a negative
    /// value, is stored as given.
    /// </summary>
    public int BetweenActionChatThresholdPerMinute { get; set; } = 8;
    public bool IsEnabled { get; set; } = true;
    public double Width { get; set; } = 380;
    public double Scale { get; set; } = 1.0;
    public OverlayCardMode CardMode { get; set; } = OverlayCardMode.Standard;
    public double Left { get; set; } = 80;
    public double Top { get; set; } = 80;
    public string MonitorId { get; set; } = "Primary";
    public OverlayAnchor Anchor { get; set; } = OverlayAnchor.TopRight;
    public double HorizontalMargin { get; set; } = 24;
    public double VerticalMargin { get; set; } = 24;
    public bool SafePlacementMode { get; set; } = true;
    public bool IsClickThrough { get; set; }
    public bool IsLocked { get; set; }
    /// <summary>
    /// Keys use the default string comparer, so they are compared case-sensitively.
    /// </summary>
    public Dictionary<string, OverlayPosition> Positions { get; set; } = [];
}

public sealed record OverlayPosition(double Left, double Top, int WorkWidth = 0, int WorkHeight = 0);

public sealed record MonitorWorkArea(
    string Id,
    double Left,
    double Top,
    double Width,
    double Height,
    bool IsPrimary = false)
{
    /// <summary>
    /// Sizes are rounded to whole numbers with Math.Round's default to-even rule. Example: Id
    /// "Primary", Width 1919.6 and Height 1080.5 give "Primary:1920x1080".
    /// </summary>
    public string PositionKey => $"{Id}:{Math.Round(Width)}x{Math.Round(Height)}";
}

public sealed record OverlayPlacement(
    double Left,
    double Top,
    string MonitorId,
    string PositionKey,
    bool WasRecovered);
