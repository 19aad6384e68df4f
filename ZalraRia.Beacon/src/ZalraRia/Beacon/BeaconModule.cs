namespace ZalraRia.Beacon;

/// <summary>
/// Beacon's optional modules, each able to step aside for another plug-in. A member's lowercased name
/// keys its notice text, e.g. Join gives "step_aside_join".
/// </summary>
public enum BeaconModule
{
    /// <summary>Joining with saved passwords, auto-join, reconnect and favorites.</summary>
    Join
}
