namespace Beacon.Core;

/// <summary>
/// Tracks which platforms are currently reporting themselves live. Start speaks only for the
/// first platform to go live and End only for the last to leave.
/// </summary>
public sealed class PlatformLiveState
{
    private readonly HashSet<Platform> _live = new();
    /// <summary>
    /// The last end time handled per platform, used to drop duplicate offline notices carrying the
    /// same timestamp.
    /// </summary>
    private readonly Dictionary<Platform, DateTimeOffset> _handledEnds = new();
    private readonly object _gate = new();

    public bool IsAnyLive { get { lock (_gate) return _live.Count > 0; } }
    public bool IsLive(Platform platform) { lock (_gate) return _live.Contains(platform); }
    public IReadOnlyCollection<Platform> LivePlatforms { get { lock (_gate) return _live.ToArray(); } }

    /// <summary>
    /// Twitch reports whether the stream is genuinely live on its side. Everywhere else
    /// liveness is inferred from chat presence, so a connected status must not be believed.
    /// </summary>
    public static bool ReportsOwnLiveState(Platform platform) => platform == Platform.Twitch;

    /// <summary>True when this platform newly takes the studio on air.</summary>
    public bool MarkLive(Platform platform)
    {
        lock (_gate)
        {
            var firstPlatformLive = _live.Count == 0;
            _live.Add(platform);
            // Re-marking a platform already live returns false because the set is not empty.
            return firstPlatformLive;
        }
    }

    /// <summary>True when the studio just went fully off air. Repeated offline pulses no-op.</summary>
    public bool MarkEnded(Platform platform, DateTimeOffset endedAt)
    {
        lock (_gate)
        {
            // Only an identical timestamp counts as a repeat; a different end time for the same
            // platform is processed again.
            if (_handledEnds.TryGetValue(platform, out var handledAt) && handledAt == endedAt)
                return false;

            _handledEnds[platform] = endedAt;
            // Returns false when the platform was not live, even if no platform remains live.
            return _live.Remove(platform) && _live.Count == 0;
        }
    }

    /// <summary>True when a genuine disconnect kills the whole air.</summary>
    public bool Disconnected(Platform platform)
    {
        lock (_gate)
        {
            // Unlike MarkEnded, no duplicate check is kept, and the recorded end times are left in
            // place.
            return _live.Remove(platform) && _live.Count == 0;
        }
    }

    public void Reset()
    {
        lock (_gate)
        {
            _live.Clear();
            _handledEnds.Clear();
        }
    }
}

/// <summary>
/// Shared on-air state for the studio's single live session. BeginOrResume and End return
/// whether the caller actually opened or closed it.
///
/// All of this is protected by the caller's own state lock.
/// </summary>
public sealed class LiveSessionState
{
    /// <summary>
    /// Separates the first session on a connection from later ones, which must not reuse the
    /// connection id.
    /// </summary>
    private bool _everStarted;

    public bool IsOnAir { get; private set; }

    public bool IsPersisted { get; private set; }

    public Guid SessionId { get; private set; }

    public DateTimeOffset? StartedAt { get; private set; }

    public bool NeedsPersisting => IsOnAir && !IsPersisted;

    /// <summary>
    /// Brings the shared session on air. Returns true when this streamer actually took
    /// it on air, false when the studio was already live and it attached to the same one.
    /// </summary>
    public bool BeginOrResume(Guid connectionSessionId, DateTimeOffset startedAt)
    {
        // Attaching keeps the existing id and start time.
        if (IsOnAir)
            return false;

        // The first session uses the connection's id; every later one gets a fresh random id.
        SessionId = _everStarted ? Guid.NewGuid() : connectionSessionId;
        _everStarted = true;
        IsOnAir = true;
        IsPersisted = false;
        StartedAt = startedAt;

        return true;
    }

    public void MarkPersisted()
    {
        IsPersisted = true;
    }

    /// <summary>Takes the studio off air. Returns true when this streamer was the one who did.</summary>
    public bool End()
    {
        if (!IsOnAir)
            return false;

        IsOnAir = false;
        // Clearing this makes the next BeginOrResume need persisting again.
        IsPersisted = false;
        StartedAt = null;

        return true;
    }

    /// <summary>Full reset for when a streamer's connection drops entirely.</summary>
    public void Reset()
    {
        // SessionId survives End but not Reset, so after Reset the next session takes the
        // connection id again.
        End();
        _everStarted = false;
        SessionId = Guid.Empty;
    }
}
