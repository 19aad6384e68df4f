/*
 * Converts between physical pixels and device-independent units by dividing or multiplying by a
 * scale, for single values and for monitor work areas, where a scale that is not finite or not
 * positive counts as 1.
 */
namespace Beacon.Core;

public static class HudCoordinateSpace
{
    public static double ScaleOrOne(double dipScale) => double.IsFinite(dipScale) && dipScale > 0 ? dipScale : 1;

    /// <summary>
    /// Example: 1920 pixels at scale 1.5 gives 1280, while at scale 0 or NaN it stays 1920.
    /// </summary>
    public static double ToDip(double pixels, double dipScale) => pixels / ScaleOrOne(dipScale);

    public static double ToPixels(double dip, double dipScale) => dip * ScaleOrOne(dipScale);

    public static MonitorWorkArea ToDipSpace(MonitorWorkArea physical, double dipScale)
    {
        var scale = ScaleOrOne(dipScale);
        return new MonitorWorkArea(physical.Id, physical.Left / scale, physical.Top / scale, physical.Width / scale, physical.Height / scale, physical.IsPrimary);
    }

    public static IReadOnlyList<MonitorWorkArea> ToDipSpace(IReadOnlyList<MonitorWorkArea> physical, double dipScale) =>
        physical.Select(x => ToDipSpace(x, dipScale)).ToArray();
}
