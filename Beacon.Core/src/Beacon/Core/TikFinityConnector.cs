using Beacon.Core;

namespace Beacon.Sdk.Contracts;

/// <summary>
/// A connection is opened for one creator and only receives events once started.
/// </summary>
public interface ITikFinityConnector
{
    ConnectorStatus Status { get; }
    Task<ITikFinitySession> ConnectAsync(Guid creatorId, CancellationToken cancellationToken = default);
    Task DisconnectAsync(CancellationToken cancellationToken = default);
}
public interface ITikFinitySession { Task StartAsync(CancellationToken cancellationToken = default); }
