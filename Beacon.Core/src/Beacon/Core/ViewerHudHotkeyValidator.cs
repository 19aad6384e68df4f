namespace Beacon.Core;

/// <summary>Pure helper for hotkey conflict checks in the HUD-only UI.</summary>
public static class ViewerHudHotkeyValidator
{
    /// <summary>
    /// Keys are compared trimmed and case-insensitively, so "Ctrl+H" and "ctrl+h " clash; blank
    /// bindings are ignored.
    /// </summary>
    public static IReadOnlyList<string> FindConflicts(IReadOnlyDictionary<string, string> hotkeys)
        => hotkeys.Where(x => !string.IsNullOrWhiteSpace(x.Value))
            .GroupBy(x => x.Value.Trim(), StringComparer.OrdinalIgnoreCase)
            .Where(x => x.Count() > 1).Select(x => x.Key).ToArray();
}
