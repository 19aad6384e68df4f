namespace Beacon.Core;

/// <summary>
/// Deduplicates getting a session persisted: whichever streamer's chat connection does it
/// first creates it, every other streamer merely attaches to the same session.
/// </summary>
public sealed class LiveSessionCoordinator
{
    private readonly ILiveSessionStore _repository;
    /// <summary>
    /// Ids already created or being created by this instance; guarded by _gate so two streamers
    /// cannot both persist the same session.
    /// </summary>
    private readonly HashSet<Guid> _ensured = new();
    private readonly SemaphoreSlim _gate = new(1, 1);

    public LiveSessionCoordinator(ILiveSessionStore repository)
    {
        _repository = repository;
    }

    /// <summary>Creates the session if this is the first streamer to see it; otherwise a no-op.</summary>
    public async Task<StreamSession> EnsureAsync(
        Guid creatorId,
        Guid sessionId,
        bool isSimulated,
        DateTimeOffset? startedAt = null,
        CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            // Callers after the first get a fresh object built from their own arguments, not the
            // stored one, so its StartedAt may differ from what was persisted.
            var session = new StreamSession
            {
                Id = sessionId,
                CreatorAccountId = creatorId,
                IsSimulated = isSimulated,
                StartedAt = startedAt ?? DateTimeOffset.UtcNow
            };

            // Add returns false when the id is already known, which is the attach case.
            if (!_ensured.Add(sessionId))
                return session;

            try
            {
                // Awaited while holding the gate, so concurrent callers for any session wait until
                // this store write finishes.
                await _repository.AddStreamSessionAsync(session, cancellationToken);
            }
            catch
            {
                // Leave the session eligible for a retry instead of assuming it was created.
                _ensured.Remove(sessionId);
                throw;
            }
            return session;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>Forgets an ended session so a later stream can reuse the same id if it must.</summary>
    public void End(Guid sessionId)
    {
        // Takes the gate so it cannot race with EnsureAsync on the set.
        _gate.Wait();
        try
        {
            _ensured.Remove(sessionId);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>Completes the session in the store and forgets it.</summary>
    public async Task CompleteAsync(
        Guid creatorId,
        Guid sessionId,
        DateTimeOffset endedAt,
        CancellationToken cancellationToken = default)
    {
        await _repository.CompleteStreamSessionAsync(creatorId, sessionId, endedAt, cancellationToken);
        // The id is only forgotten after the store completes the session; a failure keeps it
        // marked as created.
        End(sessionId);
    }
}
