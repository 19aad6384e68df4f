namespace Beacon.Core;

/// <summary>
/// Remembers operator-placed HUD positions, keyed per monitor, resolution and display scale.
/// </summary>
public sealed class ViewerHudPlacementService
{
    /// <summary>
    /// Where the HUD opens: the stored position for this monitor and scale, kept
    /// inside a usable work area.
    /// </summary>
    public OverlayPlacement Resolve(
        ViewerHudSettings settings,
        IReadOnlyList<MonitorWorkArea> monitors,
        double dpiScale)
    {
        // Kept separately so a missing saved monitor can be reported as recovered.
        var requested = monitors.FirstOrDefault(x => x.Id == settings.MonitorId);
        // Falls back to the primary, then the first monitor; an empty list throws here.
        var monitor = requested
                      ?? monitors.FirstOrDefault(x => x.IsPrimary)
                      ?? monitors[0];
        // Positions are read only for the current resolution and scale, so a scale change starts
        // at 80,80 unless a placement was stored.
        var scaleKey = Key(monitor, dpiScale);
        var request = new OverlaySettings
        {
            MonitorId = monitor.Id,
            Anchor = settings.Anchor,
            Width = settings.Width,
            HorizontalMargin = settings.HorizontalMargin,
            VerticalMargin = settings.VerticalMargin,
            Left = settings.Placements.GetValueOrDefault(scaleKey)?.Left ?? 80,
            Top = settings.Placements.GetValueOrDefault(scaleKey)?.Top ?? 80,
            SafePlacementMode = true
        };
        // The stored pixel size goes in with the position so the placement service can judge it
        // against this monitor.
        if (settings.Placements.TryGetValue(scaleKey, out var stored))
            request.Positions[monitor.PositionKey] =
                new OverlayPosition(stored.Left, stored.Top, stored.PixelWidth, stored.PixelHeight);

        var resolved = new OverlayPlacementService().Resolve(
            request,
            monitors,
            settings.Width,
            settings.Height);
        // A second pass keeps the window reachable inside a work area, using 48 as its margin.
        var safe = HudPlacementRecovery.Resolve(
            new HudWindowRect(resolved.Left, resolved.Top, settings.Width, settings.Height),
            monitors,
            48);
        // The recovery step may move the window to another monitor; its id and position key are
        // reported.
        var target = monitors.FirstOrDefault(x => x.Id == safe.MonitorId) ?? monitor;
        // Recovered when the saved monitor is gone or either placement step had to move the window.
        var recovered = requested is null || resolved.WasRecovered || safe.WasRecovered;
        return new OverlayPlacement(safe.Left, safe.Top, target.Id, target.PositionKey, recovered);
    }

    /// <summary>
    /// Placement key: monitor id, rounded resolution and display scale.
    /// </summary>
    public static string Key(MonitorWorkArea monitor, double dpiScale)
        => $"{monitor.Id}:{Math.Round(monitor.Width)}x{Math.Round(monitor.Height)}:{HudCoordinateSpace.ScaleOrOne(dpiScale):F2}";

    /// <summary>
    /// Stores the live size, monitor and placement under the given key; other stored
    /// placements stay as they are.
    /// </summary>
    public static ViewerHudSettings ApplyPlacement(
        ViewerHudSettings latest, string key, HudWindowPlacement placement, string monitorId)
    {
        latest.Width = placement.Width;
        latest.Height = placement.Height;
        latest.MonitorId = monitorId;
        // Only this key is overwritten, so positions for other monitors or scales survive.
        latest.Placements[key] = placement;
        return latest;
    }

    /// <summary>
    /// Copies size, monitor and the placement store from the latest persisted settings
    /// onto the target, so a rebuild from an older snapshot keeps the current placement.
    /// </summary>
    public static ViewerHudSettings CarryPlacementForward(ViewerHudSettings stored, ViewerHudSettings target)
    {
        target.Width = stored.Width;
        target.Height = stored.Height;
        target.MonitorId = stored.MonitorId;
        // The dictionary itself is shared, not copied, so later changes through either object show
        // in both.
        target.Placements = stored.Placements;
        return target;
    }
}
