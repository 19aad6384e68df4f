/*
 * Chooses where a HUD window sits among monitor work areas so its header can still be grabbed. A
 * requested position is kept when the header strip lies within some monitor's height and overlaps
 * it horizontally by at least 96 units, or by the full width if the window is narrower. Otherwise
 * the window keeps its size and is clamped into the monitor it overlaps most, or into the primary
 * one, and the decision records whether it moved.
 */
namespace Beacon.Core;

public sealed record HudWindowRect(double Left, double Top, double Width, double Height)
{
    public bool IsFinite =>
        double.IsFinite(Left) && double.IsFinite(Top) &&
        double.IsFinite(Width) && double.IsFinite(Height) &&
        Width > 0 && Height > 0;
}

public sealed record HudPlacementDecision(double Left, double Top, string MonitorId, bool WasRecovered);

public static class HudPlacementRecovery
{
    public const double MinGrabWidth = 96;
    public const double DefaultHeaderHeight = 48;
    public const double SafeLeft = 80;
    public const double SafeTop = 80;

    public static bool IsUsable(HudWindowRect rect, IReadOnlyList<MonitorWorkArea> monitors, double headerHeight = DefaultHeaderHeight)
    {
        if (!rect.IsFinite || monitors.Count == 0) return false;
        var grabWidth = Math.Min(MinGrabWidth, rect.Width);
        return monitors.Any(m => HeaderGrabWidth(rect, m, headerHeight) >= grabWidth);
    }

    public static HudPlacementDecision Resolve(HudWindowRect requested, IReadOnlyList<MonitorWorkArea> monitors, double headerHeight = DefaultHeaderHeight)
    {
        if (monitors.Count == 0) return new HudPlacementDecision(SafeLeft, SafeTop, "Primary", true);
        var primary = monitors.FirstOrDefault(x => x.IsPrimary) ?? monitors[0];
        if (!requested.IsFinite)
        {
            // A bad coordinate or size puts the window at the safe corner, where only an invalid
            // width or height falls back to 340 or 500, and then it is clamped into the primary
            // monitor.
            var safe = ClampInto(new HudWindowRect(SafeLeft, SafeTop,
                double.IsFinite(requested.Width) && requested.Width > 0 ? requested.Width : 340,
                double.IsFinite(requested.Height) && requested.Height > 0 ? requested.Height : 500), primary, headerHeight);
            return new HudPlacementDecision(safe.Left, safe.Top, primary.Id, true);
        }
        if (IsUsable(requested, monitors, headerHeight))
        {
            // First cannot throw, because usability implies a monitor with a positive grab width;
            // among those, the one with the largest overlap area owns the window, and ties keep
            // list order.
            var owner = monitors
                .Where(m => HeaderGrabWidth(requested, m, headerHeight) > 0)
                .OrderByDescending(m => OverlapArea(requested, m))
                .First();
            return new HudPlacementDecision(requested.Left, requested.Top, owner.Id, false);
        }
        var selected = monitors.OrderByDescending(m => OverlapArea(requested, m)).FirstOrDefault() ?? primary;
        // A window lying wholly off every monitor is moved onto the primary one.
        if (OverlapArea(requested, selected) <= 0) selected = primary;
        var clamped = ClampInto(requested, selected, headerHeight);
        return new HudPlacementDecision(clamped.Left, clamped.Top, selected.Id, true);
    }

    private static HudWindowRect ClampInto(HudWindowRect rect, MonitorWorkArea area, double headerHeight)
    {
        var headerStrip = Math.Min(headerHeight, rect.Height);
        double left;
        if (rect.Width <= area.Width)
            left = Math.Clamp(rect.Left, area.Left, area.Left + area.Width - rect.Width);
        else
        {
            // For a window wider than the area, left may range so that at least 96 units, or the
            // area width, stay visible; for example, area 0..1000 with width 1200 allows left from
            // -1104 to 904.
            var grab = Math.Min(MinGrabWidth, area.Width);
            left = Math.Clamp(rect.Left, area.Left + grab - rect.Width, area.Left + area.Width - grab);
        }
        double top;
        // For a window taller than the area, top ranges from the area top down to where only the
        // header strip stays inside; for example, area height 800 with header 48 allows top up to
        // 752.
        if (rect.Height <= area.Height)
            top = Math.Clamp(rect.Top, area.Top, area.Top + area.Height - rect.Height);
        else
            top = Math.Clamp(rect.Top, area.Top, area.Top + area.Height - headerStrip);
        return rect with { Left = left, Top = top };
    }

    private static double HeaderGrabWidth(HudWindowRect rect, MonitorWorkArea area, double headerHeight)
    {
        var headerStrip = Math.Min(headerHeight, rect.Height);
        // A header that starts above the area or runs past its bottom gives no grab width, and the
        // cap at 96 matches the threshold that IsUsable compares against.
        if (rect.Top < area.Top || rect.Top + headerStrip > area.Top + area.Height) return 0;
        return Math.Min(Overlap(rect.Left, rect.Left + rect.Width, area.Left, area.Left + area.Width), MinGrabWidth);
    }

    private static double OverlapArea(HudWindowRect rect, MonitorWorkArea area) =>
        Overlap(rect.Left, rect.Left + rect.Width, area.Left, area.Left + area.Width) *
        Overlap(rect.Top, rect.Top + rect.Height, area.Top, area.Top + area.Height);

    /// <summary>
    /// Gives the length of the intersection of two intervals, or 0 when they are disjoint; for
    /// example, [0,340] and [300,1920] give 40.
    /// </summary>
    private static double Overlap(double aStart, double aEnd, double bStart, double bEnd) =>
        Math.Max(0, Math.Min(aEnd, bEnd) - Math.Max(aStart, bStart));
}
