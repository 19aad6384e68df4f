/*
 * Holds mutable settings for a viewer HUD, covering onboarding progress, appearance, placement,
 * trigger toggles, item limits and saved presets. Numeric appearance setters clamp incoming
 * values, so the stored values stay within fixed ranges. The opacity setters also replace
 * non-finite input with each property's default. Two static helpers convert between opacity and
 * transparency as mirror values in 0..1. Collection properties start as empty instances, so
 * callers can add to them without first creating them.
 */
namespace Beacon.Core;

/// <summary>
/// Tracks onboarding progress: LastCompletedStep starts at 0 and CompletedAt stays null until it is
/// assigned.
/// </summary>
public sealed class OnboardingState
{
    public bool IsCompleted { get; set; }
    public int LastCompletedStep { get; set; }
    public DateTimeOffset? CompletedAt { get; set; }
}

public sealed class ViewerHudSettings
{
    /// <summary>
    /// Each backing field holds the value its clamped property returns until it is first set; the
    /// 0.88 here is also the fallback BackgroundOpacity stores for non-finite input.
    /// </summary>
    private double _backgroundOpacity = 0.88d;
    private double _contentOpacity = 1d;
    private double _bottomBarOpacity = 1d;
    private double _topBarOpacity = 1d;
    private double _fontScale = 1d;
    private double _width = 360d;
    private double _height = 500d;
    private double _cornerRadius = 14d;
    private int _autoCollapseSeconds = 8;
    public bool IsEnabled { get; set; }
    public bool LaunchOnSessionStart { get; set; }
    public bool StartMinimized { get; set; }
    public LiveInformationPreferences LiveInformation { get; set; } = new();
    public ViewerHudMode Mode { get; set; } = ViewerHudMode.Combined;
    public bool ShowStatsRow { get; set; } = true;
    public bool IsLocked { get; set; }
    public bool IsClickThrough { get; set; }
    public bool CaptureExclusionEnabled { get; set; }
    /// <summary>
    /// NaN or infinity resets to the 0.88 default instead of being clamped, while finite input is
    /// clamped to 0..1, so 1.4 stores 1 and -0.2 stores 0.
    /// </summary>
    public double BackgroundOpacity { get => _backgroundOpacity; set => _backgroundOpacity = double.IsFinite(value) ? Math.Clamp(value, 0d, 1d) : 0.88d; }
    public double ContentOpacity { get => _contentOpacity; set => _contentOpacity = double.IsFinite(value) ? Math.Clamp(value, 0d, 1d) : 1d; }
    /// <summary>
    /// Transparency is 1 minus opacity, clamped to 0..1, so an opacity of 0.88 gives about 0.12;
    /// non-finite input yields 0, the transparency of a fully opaque element.
    /// </summary>
    public static double TransparencyOf(double opacity) => double.IsFinite(opacity) ? Math.Clamp(1d - opacity, 0d, 1d) : 0d;
    /// <summary>
    /// Mirror of TransparencyOf: a transparency of 0.25 gives an opacity of 0.75, and non-finite
    /// input yields 1, full opacity.
    /// </summary>
    public static double OpacityOf(double transparency) => double.IsFinite(transparency) ? Math.Clamp(1d - transparency, 0d, 1d) : 1d;
    public double BottomBarOpacity { get => _bottomBarOpacity; set => _bottomBarOpacity = double.IsFinite(value) ? Math.Clamp(value, 0d, 1d) : 1d; }
    public double TopBarOpacity { get => _topBarOpacity; set => _topBarOpacity = double.IsFinite(value) ? Math.Clamp(value, 0d, 1d) : 1d; }
    public ViewerHudContentSize ContentSize { get; set; } = ViewerHudContentSize.Compact;
    /// <summary>
    /// These setters clamp straight to their bounds, so a Width of 1000 stores 720, a Height of 100
    /// stores 260 and a FontScale of 2 stores 1.6.
    /// </summary>
    public double FontScale { get => _fontScale; set => _fontScale = Math.Clamp(value, .75d, 1.6d); }
    public double Width { get => _width; set => _width = Math.Clamp(value, 260d, 720d); }
    public double Height { get => _height; set => _height = Math.Clamp(value, 260d, 900d); }
    public double CornerRadius { get => _cornerRadius; set => _cornerRadius = Math.Clamp(value, 0d, 32d); }
    public bool ShowBorder { get; set; } = true;
    public bool ShowShadow { get; set; } = true;
    public string AccentColor { get; set; } = "#B087E8";
    public ViewerHudDensity Density { get; set; } = ViewerHudDensity.Comfortable;
    public OverlayAnchor Anchor { get; set; } = OverlayAnchor.TopRight;
    public string MonitorId { get; set; } = "primary";
    public double HorizontalMargin { get; set; } = 24;
    public double VerticalMargin { get; set; } = 24;
    public bool SnapToEdges { get; set; } = true;
    public bool SnapToGrid { get; set; }
    public double GridSize { get; set; } = 8;
    public HudDisplayMode DisplayMode { get; set; } = HudDisplayMode.OverlayWindow;
    public int HudDockPort { get; set; } = 7317;
    /// <summary>
    /// Clamped to 2..60 seconds, so 0 stores 2 and 90 stores 60.
    /// </summary>
    public int AutoCollapseSeconds { get => _autoCollapseSeconds; set => _autoCollapseSeconds = Math.Clamp(value, 2, 60); }
    public bool FirstCommentOfSession { get; set; } = true;
    public bool EveryNewCommenter { get; set; } = true;
    public bool ReturningViewerComment { get; set; } = true;
    public bool NewViewerComment { get; set; } = true;
    public bool ViewerJoin { get; set; } = true;
    public bool ReturningViewerJoin { get; set; } = true;
    public bool JoinWithSavedContext { get; set; } = true;
    public bool JoinWithUnresolvedReminder { get; set; } = true;
    public bool ManualOnly { get; set; }
    public bool FollowTrigger { get; set; }
    public bool SubscriptionTrigger { get; set; }
    public bool GiftTrigger { get; set; }
    public bool AnimateRepeatedComments { get; set; }
    /// <summary>
    /// Per-category caps default to 3, 2, 1 and 2; unlike the appearance values, these setters
    /// store any int unchanged.
    /// </summary>
    public int MaximumMemories { get; set; } = 3;
    public int MaximumReminders { get; set; } = 2;
    public int MaximumStories { get; set; } = 1;
    public int MaximumNotes { get; set; } = 2;
    public List<ViewerHudFactCategory> VisibleFactOrder { get; set; } = new();
    public Guid ActivePresetId { get; set; }
    public List<ViewerHudPreset> Presets { get; set; } = new();
    public Dictionary<string, HudWindowPlacement> Placements { get; set; } = new();
    public Dictionary<string, string> Hotkeys { get; set; } = new();
}

public sealed class ViewerHudPreset
{
    /// <summary>
    /// Each new preset gets a fresh Guid from this initializer, so presets created separately have
    /// distinct ids unless an id is assigned afterwards.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = "Custom HUD";
    public bool IsDefault { get; set; }
    public List<ViewerHudBlock> Blocks { get; set; } = new();
    public int MaximumApprovedMemories { get; set; } = 2;
    public int MaximumReminders { get; set; } = 1;
}
