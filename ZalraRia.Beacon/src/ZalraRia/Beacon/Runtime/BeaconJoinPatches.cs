/*
 * Hooks the game's join path for BeaconJoin: the join start, the client handshake before and after
 * it runs, password entry, and the connect-error screen. Each call is guarded and logs only the
 * exception type, so a Beacon failure never stops the native method.
 */
using ZalraRia.Beacon.Joining;
using HarmonyLib;
using System;

namespace ZalraRia.Beacon.Runtime;

[HarmonyPatch]
internal static class BeaconJoinPatches
{
    [HarmonyPatch(typeof(FejdStartup), nameof(FejdStartup.JoinServer)), HarmonyPrefix]
    private static void JoinServer(FejdStartup __instance)
        => Guard(() => BeaconJoin.OnJoinServer(__instance.m_joinServer));

    [HarmonyPatch(typeof(ZNet), nameof(ZNet.RPC_ClientHandshake)), HarmonyPrefix]
    private static bool Handshake(ZNet __instance, ZRpc rpc, bool needPassword,
        string serverPasswordSalt)
    {
        try
        {
            // When BeaconJoin takes over the handshake, returning false skips the native one and
            // BeforeHandshake is not called; the finalizer still runs.
            if (BeaconJoin.DeferHandshake(__instance, rpc, needPassword,
                serverPasswordSalt))
            {
                return false; // skip the native handshake
            }
            BeaconJoin.BeforeHandshake(needPassword);
        }
        catch (Exception e)
        {
            Plugin.Log?.Warning("Beacon join hook: " + e.GetType().Name);
        }
        return true;
    }
    [HarmonyPatch(typeof(ZNet), nameof(ZNet.RPC_ClientHandshake)), HarmonyFinalizer]
    private static Exception HandshakeDone(Exception __exception)
    {
        // Runs even when the handshake throws; the original exception is passed through unchanged.
        Guard(BeaconJoin.AfterHandshake);
        return __exception;
    }
    [HarmonyPatch(typeof(ZNet), nameof(ZNet.OnPasswordEntered)), HarmonyPrefix]
    private static void PasswordEntered(string pwd)
        => Guard(() => BeaconJoin.BeforePasswordEntered(pwd));
    [HarmonyPatch(typeof(FejdStartup), "ShowConnectError"), HarmonyPostfix]
    private static void ConnectError(ZNet.ConnectionStatus statusOverride)
    {
        Guard(() =>
        {
            // A default override means none was given, so the current connection status is used
            // instead.
            ZNet.ConnectionStatus status = statusOverride == default
                ? ZNet.GetConnectionStatus() : statusOverride;
            BeaconJoin.OnMenu(ConnectionOutcomes.Parse(status.ToString()));
        });
    }

    private static void Guard(Action action)
    {
        try { action(); }
        catch (Exception e)
        {
            Plugin.Log?.Warning("Beacon join hook: " + e.GetType().Name);
        }
    }
}
