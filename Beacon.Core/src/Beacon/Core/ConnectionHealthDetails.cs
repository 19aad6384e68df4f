/*
 * Immutable snapshot of a connection's health: its state, labels, last event time, reconnect
 * count, session id and event total.
 */
namespace Beacon.Core;

public sealed record ConnectionHealthDetails(
    ConnectionHealthState State,
    string Label,
    string SocketStatus,
    DateTimeOffset? LastEventAt,
    int ReconnectCount,
    Guid? SessionId,
    int EventTotal);
