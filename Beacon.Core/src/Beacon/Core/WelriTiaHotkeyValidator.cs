/*
 * Reports the first hotkey shared by two or more entries, ignoring blank values, surrounding
 * whitespace and letter case. For example, "F2" on Mute and " f2" on Pause gives "F2 is assigned
 * to Mute and Pause."
 */
namespace Beacon.Core;

public static class WelriTiaHotkeyValidator
{
    public static string? FindConflict(IReadOnlyDictionary<string, string> hotkeys)
    {
        return hotkeys
            .Where(pair => !string.IsNullOrWhiteSpace(pair.Value))
            .GroupBy(pair => pair.Value.Trim(), StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault(group => group.Count() > 1) is { } duplicate
            ? duplicate.Key + " is assigned to " + string.Join(" and ", duplicate.Select(pair => pair.Key)) + "."
            : null;
    }
}
