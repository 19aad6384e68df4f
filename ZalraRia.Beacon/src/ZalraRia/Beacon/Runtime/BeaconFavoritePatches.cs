/*
 * Brackets the server list's favourite-removal confirmation: the prefix snapshots the selected
 * Beacon entry before the game removes it, and the postfix passes that snapshot to
 * BeaconFavorites.Removed.
 */
using HarmonyLib;
using Jotunn.Entities;
using System;

namespace ZalraRia.Beacon.Runtime;

[HarmonyPatch(typeof(ServerListGui), nameof(ServerListGui.OnRemoveServerConfirm))]
internal static class BeaconFavoritePatches
{
    [HarmonyPrefix]
    private static void Before(ServerListGui __instance,
        out BeaconFavorites.RemovalState __state)
    {
        // An out parameter must be set even when Capture throws; Removed ignores a null state.
        __state = null;
        try { __state = BeaconFavorites.Capture(__instance); }
        catch (Exception e) { Plugin.Log?.Warning("Beacon favorite removal capture: " + e.GetType().Name); }
    }

    [HarmonyPostfix]
    private static void After(ServerListGui __instance,
        BeaconFavorites.RemovalState __state)
    {
        try { BeaconFavorites.Removed(__instance, __state); }
        catch (Exception e) { Plugin.Log?.Warning("Beacon favorite removal: " + e.GetType().Name); }
    }
}
