namespace Beacon.Core;

/// <summary>Pure transformations behind the recovery controls.</summary>
public static class ViewerHudRecovery
{
    /// <summary>
    /// Restores presentation and layout defaults; other settings are left untouched.
    /// </summary>
    public static void ResetPresentation(ViewerHudSettings settings)
    {
        // These values match the appearance reset, and the size matches the default window.
        settings.BackgroundOpacity = 0.88;
        settings.ContentOpacity = 1;
        settings.BottomBarOpacity = 1;
        settings.TopBarOpacity = 1;
        settings.FontScale = 1;
        settings.Width = 340;
        settings.Height = 500;
        settings.CornerRadius = 16;
        settings.ContentSize = ViewerHudContentSize.Medium;
        settings.Density = ViewerHudDensity.Comfortable;
        settings.ShowBorder = true;
        settings.ShowShadow = true;
        settings.IsLocked = false;
        settings.IsClickThrough = false;
        settings.StartMinimized = false;
        settings.Anchor = OverlayAnchor.TopRight;
        // "Primary" may match no monitor id; placement then falls back to the primary monitor.
        settings.MonitorId = "Primary";
        settings.HorizontalMargin = 24;
        settings.VerticalMargin = 24;
        settings.SnapToEdges = true;
        settings.SnapToGrid = false;
        settings.GridSize = 16;
        // Positions are remembered per display and display scale, so they are
        // cleared too for the HUD to return to its default spot.
        settings.Placements.Clear();
    }
}
