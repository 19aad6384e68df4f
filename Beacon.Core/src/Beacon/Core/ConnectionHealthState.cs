/*
 * Stages of the live-event connection, from unavailable through receiving to error.
 */
namespace Beacon.Core;

public enum ConnectionHealthState { TikFinityUnavailable, Connecting, Connected, WaitingForLiveEvents, ReceivingEvents, NoRecentEvents, Reconnecting, Error }
