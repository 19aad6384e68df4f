/*
 * Applies density presets, restores appearance defaults and steps the font scale from wheel input,
 * each by changing the given settings object in place.
 */
namespace Beacon.Core;

public static class ViewerHudAppearancePresets
{
    public static void Apply(ViewerHudSettings settings, ViewerHudDensity density)
    {
        settings.Density = density;
        switch (density)
        {
            case ViewerHudDensity.Compact:
                settings.ContentSize = ViewerHudContentSize.Small;
                settings.FontScale = 0.9;
                break;
            case ViewerHudDensity.Comfortable:
                settings.ContentSize = ViewerHudContentSize.Medium;
                settings.FontScale = 1;
                break;
            // Any other density value is stored as Comfortable but still gets the Large content
            // size and the 1.12 font scale.
            default:
                settings.Density = ViewerHudDensity.Comfortable;
                settings.ContentSize = ViewerHudContentSize.Large;
                settings.FontScale = 1.12;
                break;
        }
    }

    /// <summary>Restores only appearance fields; layout and suboptions remain intact.</summary>
    public static void Reset(ViewerHudSettings settings)
    {
        settings.BackgroundOpacity = 0.88;
        settings.ContentOpacity = 1;
        settings.ContentSize = ViewerHudContentSize.Medium;
        settings.FontScale = 1;
        settings.Density = ViewerHudDensity.Comfortable;
        settings.ShowBorder = true;
        settings.ShowShadow = true;
        settings.AccentColor = "#8BE0B0";
    }

    /// <summary>
    /// Each wheel event moves the scale by a fixed 0.05, whatever its magnitude, and a zero delta
    /// counts as down; for example, 1.33 stepped up clamps to 1.35.
    /// </summary>
    public static double AdjustScale(double current, int wheelDelta)
        => Math.Clamp(current + (wheelDelta > 0 ? 0.05 : -0.05), 0.75, 1.35);
}
