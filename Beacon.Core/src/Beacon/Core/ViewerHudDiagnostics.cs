/*
 * Holds a snapshot of the viewer HUD window's state and renders it as a fixed-order report with
 * one fact per line. Booleans print as Yes/No, the monitor identifier is reduced to letters and
 * digits, and a null failure category prints as "None".
 */
namespace Beacon.Core;

public sealed record ViewerHudDiagnostics(
    bool ShowRequested,
    bool SettingsLoaded,
    bool WindowInitialized,
    bool ShowCalled,
    bool IsVisible,
    string Visibility,
    string WindowState,
    double ContentOpacity,
    double BackgroundOpacity,
    double Width,
    double Height,
    string MonitorId,
    double Left,
    double Top,
    int MonitorCount,
    bool PlacementRecovered,
    string LastOpenResult,
    string? FailureCategory = null)
{
    /// <summary>
    /// Lines are joined with the platform newline. Opacities show two decimals, while size and
    /// position show at most one, so 1280.0 prints "1280" and 10.46 prints "10.5".
    /// </summary>
    public string ToSafeText() =>
        string.Join(Environment.NewLine,
        [
            "Viewer HUD diagnostics",
            "Settings loaded: " + YesNo(SettingsLoaded),
            "Window initialized: " + YesNo(WindowInitialized),
            "Show requested: " + YesNo(ShowRequested),
            "Show called: " + YesNo(ShowCalled),
            "Is visible: " + YesNo(IsVisible),
            "Visibility: " + Visibility,
            "Window state: " + WindowState,
            $"Content opacity: {ContentOpacity:0.00}",
            $"Background opacity: {BackgroundOpacity:0.00}",
            $"Size: {Width:0.#} x {Height:0.#}",
            $"Monitor count: {MonitorCount}",
            "Monitor: " + SanitizeMonitor(MonitorId),
            $"Position: {Left:0.#}, {Top:0.#}",
            "Placement recovered: " + YesNo(PlacementRecovered),
            "Last open result: " + LastOpenResult,
            "Failure category: " + (FailureCategory ?? "None")
        ]);

    private static string YesNo(bool value) => value ? "Yes" : "No";

    /// <summary>
    /// A blank or null id gives "Unavailable". Otherwise non-alphanumeric characters are dropped
    /// and the rest is capped at 32, so "\\.\DISPLAY1" becomes "DISPLAY1". If nothing survives,
    /// "Available" only signals that an id existed.
    /// </summary>
    private static string SanitizeMonitor(string? value) =>
        string.IsNullOrWhiteSpace(value)
            ? "Unavailable"
            : new string(value.Where(char.IsLetterOrDigit).ToArray()) is { Length: > 0 } clean
                ? clean[..Math.Min(32, clean.Length)]
                : "Available";
}
