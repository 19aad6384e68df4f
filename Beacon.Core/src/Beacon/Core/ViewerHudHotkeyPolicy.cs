namespace Beacon.Core;

/// <summary>
/// Ids run 101 to 113 for the thirteen actions; reordering Actions changes every id after the
/// change.
/// </summary>
public static class ViewerHudHotkeyPolicy
{
    /// <summary>
    /// Consecutive ids, one per action, so every hotkey sits in one unbroken range.
    /// </summary>
    public const int FirstHotkeyId = 101;
    public static int LastHotkeyId => FirstHotkeyId + Actions.Length - 1;
    /// <summary>
    /// An unknown action gives IndexOf -1, which yields 100, outside the range.
    /// </summary>
    public static int HotkeyId(string action) => FirstHotkeyId + Array.IndexOf(Actions, action);
    public static readonly string[] Actions = [
        "ShowHide","Lock","Pin","Expand","Previous","Next","Accept","Deny","Pause",
        "Rescue","RescueAnother","RescueUsed","RescueHide"];
    /// <summary>Only these may be reassigned by the customer.</summary>
    public static readonly IReadOnlyList<string> CustomerConfigurable = ["ShowHide", "Lock", "Pin"];
}
