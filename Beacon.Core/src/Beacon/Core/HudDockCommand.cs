/*
 * Records for a dock request: an action string with an optional viewer, item, text, appearance,
 * category and preference, plus appearance settings whose init-only properties start from the
 * defaults given here.
 */
namespace Beacon.Core;

public sealed record HudDockCommand(
    string Action,
    Guid? ViewerId = null,
    Guid? ItemId = null,
    string? Text = null,
    HudDockAppearance? Appearance = null,
    LiveInformationCategory? Category = null,
    LivePreference? Preference = null);

public sealed record HudDockAppearance
{
    /// <summary>
    /// An object initializer or a with-expression replaces only the values it names, and every
    /// other property keeps the default shown.
    /// </summary>
    public double BackgroundOpacity { get; init; } = 0.88;
    public double ContentOpacity { get; init; } = 1;
    public double TopBarOpacity { get; init; } = 1;
    public double BottomBarOpacity { get; init; } = 1;
    public double FontScale { get; init; } = 1;
    public ViewerHudContentSize ContentSize { get; init; } = ViewerHudContentSize.Medium;
    public ViewerHudDensity Density { get; init; } = ViewerHudDensity.Comfortable;
    public string AccentColor { get; init; } = "#8BE0B0";
    public bool ShowBorder { get; init; } = true;
    public bool ShowShadow { get; init; } = true;
}
