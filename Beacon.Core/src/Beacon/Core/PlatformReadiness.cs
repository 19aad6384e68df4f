/*
 * Turns a platform's ConnectorStatus into one dashboard row, with its state text, platform label,
 * accent colour, a "via" detail and a health flag.
 */
namespace Beacon.Core;

public sealed record PlatformConnectionRow(Platform Platform, string Label, string StateText, string? Detail, bool IsHealthy)
{
    public string? Accent => PlatformBadge.Accent(this.Platform);
}

public static class PlatformReadiness
{
    public static PlatformConnectionRow Describe(
        Platform platform,
        ConnectorStatus status,
        string? connectorName = null)
    {
        var stateText = status.State switch
        {
            ConnectorState.Connected => "Connected",
            ConnectorState.Connecting => "Connecting",
            ConnectorState.Reconnecting => "Reconnecting",
            ConnectorState.Faulted => "Needs attention",
            _ => "Not connected"
        };
        // Both the detail and IsHealthy require the Connected state. The detail also requires a
        // non-blank connector name, which is trimmed, so " TikFinity " gives "via TikFinity".
        return new(
            platform,
            PlatformBadge.Label(platform),
            stateText,
            status.State == ConnectorState.Connected && !string.IsNullOrWhiteSpace(connectorName)
                ? $"via {connectorName!.Trim()}"
                : null,
            status.State == ConnectorState.Connected);
    }
}
