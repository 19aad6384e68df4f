namespace ZalraRia.Beacon.Runtime;

/// <summary>
/// The server-list patch class Plugin.Start applies whatever the client module decided. The
/// Beacon button beside add-server (BeaconPanelMenu) and the favorites mirror (BeaconFavorites)
/// run from Update, and favorite removal is patched with the client (BeaconFavoritePatches), so no
/// game method is patched here: Harmony's class processor applies it as an empty set.
/// </summary>
internal static class BeaconServerListPatches
{
}
