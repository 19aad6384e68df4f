/*
 * Works out where the overlay card sits on screen. It picks a monitor, widens the margins in safe
 * placement mode, takes either a saved custom position or an anchor point, then clamps the card
 * inside the monitor's work area. The returned placement flags a change when the saved monitor was
 * not found or the clamp moved the card.
 */
namespace Beacon.Core;

public sealed class OverlayPlacementService
{
    public OverlayPlacement Resolve(
        OverlaySettings settings,
        IReadOnlyList<MonitorWorkArea> monitors,
        double cardWidth,
        double cardHeight)
    {
        if (monitors.Count == 0)
        {
            throw new ArgumentException("At least one monitor is required.", nameof(monitors));
        }

        // The saved monitor id is matched ignoring case, then the primary monitor is tried, then
        // the first in the list.
        var area = monitors.FirstOrDefault(x => string.Equals(x.Id, settings.MonitorId, StringComparison.OrdinalIgnoreCase))
            ?? monitors.FirstOrDefault(x => x.IsPrimary)
            ?? monitors[0];
        var positionKey = area.PositionKey;
        var monitorChanged = !string.Equals(area.Id, settings.MonitorId, StringComparison.OrdinalIgnoreCase);
        var horizontal = Math.Max(0, settings.HorizontalMargin);
        var vertical = Math.Max(0, settings.VerticalMargin);
        if (settings.SafePlacementMode)
        {
            // Safe mode lifts each margin to 6% of the area, capped at 96 and 72. A 1920-wide area
            // gives 115.2, so 96 is used; a 1280-wide area gives 76.8.
            horizontal = Math.Max(horizontal, Math.Min(96, area.Width * 0.06));
            vertical = Math.Max(vertical, Math.Min(72, area.Height * 0.06));
        }

        double targetLeft;
        double targetTop;
        // A custom position is looked up by position key first, then by monitor id, then the
        // global Left and Top; margins do not apply to custom positions.
        if (settings.Anchor == OverlayAnchor.Custom
            && (settings.Positions.TryGetValue(positionKey, out var position)
                || settings.Positions.TryGetValue(area.Id, out position)))
        {
            targetLeft = position.Left;
            targetTop = position.Top;
        }
        else if (settings.Anchor == OverlayAnchor.Custom)
        {
            targetLeft = settings.Left;
            targetTop = settings.Top;
        }
        else
        {
            (targetLeft, targetTop) = Anchor(settings.Anchor, area, cardWidth, cardHeight, horizontal, vertical);
        }

        // When the card is larger than the area, the maximum falls back to the area's edge, so
        // Clamp never gets a maximum below its minimum, which it would reject.
        var maxLeft = Math.Max(area.Left, area.Left + area.Width - cardWidth);
        var maxTop = Math.Max(area.Top, area.Top + area.Height - cardHeight);
        var left = Math.Clamp(targetLeft, area.Left, maxLeft);
        var top = Math.Clamp(targetTop, area.Top, maxTop);
        // A shift of more than half a unit from the target also counts as a change.
        monitorChanged |= Math.Abs(left - targetLeft) > 0.5 || Math.Abs(top - targetTop) > 0.5;
        return new OverlayPlacement(left, top, area.Id, positionKey, monitorChanged);
    }

    private static (double Left, double Top) Anchor(
        OverlayAnchor anchor,
        MonitorWorkArea area,
        double width,
        double height,
        double h,
        double v)
    {
        // Horizontal margins apply only to the left and right columns and vertical margins only to
        // the top and bottom rows; centred axes ignore them. Unknown anchors fall back to top
        // left.
        var left = area.Left + h;
        var center = area.Left + (area.Width - width) / 2;
        var right = area.Left + area.Width - width - h;
        var top = area.Top + v;
        var middle = area.Top + (area.Height - height) / 2;
        var bottom = area.Top + area.Height - height - v;
        return anchor switch
        {
            OverlayAnchor.TopLeft => (left, top),
            OverlayAnchor.TopCenter => (center, top),
            OverlayAnchor.TopRight => (right, top),
            OverlayAnchor.CenterLeft => (left, middle),
            OverlayAnchor.CenterRight => (right, middle),
            OverlayAnchor.BottomLeft => (left, bottom),
            OverlayAnchor.BottomCenter => (center, bottom),
            OverlayAnchor.BottomRight => (right, bottom),
            _ => (left, top)
        };
    }
}
