/*
 * Tracks which live effects are running and which are waiting, under one lock, and publishes a
 * snapshot of both lists through Changed after each state change. Start first expires old effects,
 * then applies a per-effect cooldown before placing the new instance. Tick lets callers advance
 * time so finished effects drop out and queued ones move up. StopAll resets everything, including
 * cooldown history. Changed handlers run after the lock is released and receive a snapshot rather
 * than the live lists.
 */
namespace Beacon.Core;

public sealed class LiveEffectEngine
{
    public const int MaximumActiveEffects = 4;
    public const int MaximumQueueDepth = 3;
    private static readonly TimeSpan DefaultCooldown = TimeSpan.FromSeconds(3);
    private readonly object _gate = new();
    private readonly List<LiveEffectInstance> _active = [];
    private readonly Queue<LiveEffectInstance> _queued = [];
    /// <summary>
    /// Time of the last accepted start per effect id; cancelled attempts never update it, and
    /// StopAll clears it so every cooldown resets.
    /// </summary>
    private readonly Dictionary<LiveEffectId, DateTimeOffset> _lastStarted = [];
    public event Action<LiveEffectsSnapshot>? Changed;

    public LiveEffectsSnapshot Snapshot() { lock (_gate) return SnapshotUnsafe(DateTimeOffset.UtcNow); }

    public LiveEffectInstance Start(
        LiveEffectId id,
        PublicEffectPayload? payload = null,
        DateTimeOffset? now = null,
        TimeSpan? cooldown = null)
    {
        var at = now ?? DateTimeOffset.UtcNow;
        var definition = LiveEffectCatalog.Get(id);
        LiveEffectInstance instance;
        LiveEffectsSnapshot changedSnapshot;
        lock (_gate)
        {
            // Expiring first frees slots, so a start arriving after an active effect has ended can
            // take its place instead of being queued.
            CompleteExpiredUnsafe(at);
            instance = NewInstance(definition, at, LiveEffectStatus.Active, payload ?? PublicEffectPayload.Empty);
            var effectiveCooldown = cooldown ?? DefaultCooldown;
            // The comparison is strict: with the 3-second default, a repeat 2 s after the last
            // accepted start is cancelled, while one exactly 3 s later is accepted. A cancelled
            // instance is returned but never stored.
            if (_lastStarted.TryGetValue(id, out var lastStarted) && at - lastStarted < effectiveCooldown)
            {
                instance = instance with { Status = LiveEffectStatus.Cancelled };
                changedSnapshot = SnapshotUnsafe(at);
            }
            else
            {
                // This is recorded even when the instance ends up queued, so queued starts also
                // count toward the cooldown.
                _lastStarted[id] = at;
                if (definition.Exclusive)
                {
                    // An exclusive effect discards everything running and waiting, which leaves it
                    // as the only active effect.
                    _active.Clear();
                    _queued.Clear();
                    _active.Add(instance);
                }
                else if (_active.Count < MaximumActiveEffects)
                {
                    _active.Add(instance);
                }
                else if (_queued.Count < MaximumQueueDepth)
                {
                    instance = instance with { Status = LiveEffectStatus.Queued };
                    _queued.Enqueue(instance);
                }
                else
                {
                    // With four effects active and three queued, the oldest waiting instance is
                    // dropped to make room for the new one.
                    _queued.Dequeue();
                    instance = instance with { Status = LiveEffectStatus.Queued };
                    _queued.Enqueue(instance);
                }
                changedSnapshot = SnapshotUnsafe(at);
            }
        }

        // This fires even for a cancelled start. It is raised outside the lock so handlers run
        // without _gate held.
        Changed?.Invoke(changedSnapshot);
        return instance;
    }

    public LiveEffectsSnapshot Tick(DateTimeOffset? now = null)
    {
        LiveEffectsSnapshot snapshot;
        bool changed;
        lock (_gate)
        {
            var at = now ?? DateTimeOffset.UtcNow;
            var before = SnapshotUnsafe(at);
            CompleteExpiredUnsafe(at);
            snapshot = SnapshotUnsafe(at);
            // Tick raises Changed only when expiry or promotion actually altered the lists.
            changed = !SameState(before, snapshot);
        }
        if (changed) Changed?.Invoke(snapshot);
        return snapshot;
    }

    public void StopAll()
    {
        LiveEffectsSnapshot snapshot;
        lock (_gate) { _active.Clear(); _queued.Clear(); _lastStarted.Clear(); snapshot = SnapshotUnsafe(DateTimeOffset.UtcNow); }
        Changed?.Invoke(snapshot);
    }

    private void CompleteExpiredUnsafe(DateTimeOffset now)
    {
        _active.RemoveAll(x => x.EndsAt <= now);
        while (_active.Count < MaximumActiveEffects && _queued.Count > 0)
        {
            var queued = _queued.Dequeue();
            // A promoted instance gets a fresh window that starts at promotion time, not at its
            // original request. For example, a 5-second effect promoted at 10 s now ends at 15 s.
            _active.Add(queued with { Status = LiveEffectStatus.Active, StartedAt = now, EndsAt = now + LiveEffectCatalog.Get(queued.EffectId).Duration });
        }
    }

    /// <summary>
    /// The comparison is order-sensitive. Queued entries compare only id and status because their
    /// times are replaced on promotion.
    /// </summary>
    private static bool SameState(LiveEffectsSnapshot left, LiveEffectsSnapshot right) =>
        left.Active.Select(x => (x.InstanceId, x.Status, x.StartedAt, x.EndsAt)).SequenceEqual(right.Active.Select(x => (x.InstanceId, x.Status, x.StartedAt, x.EndsAt))) &&
        left.Queued.Select(x => (x.InstanceId, x.Status)).SequenceEqual(right.Queued.Select(x => (x.InstanceId, x.Status)));

    private static LiveEffectInstance NewInstance(LiveEffectDefinition definition, DateTimeOffset at, LiveEffectStatus status, PublicEffectPayload payload) =>
        new(Guid.NewGuid(), definition.Id, at, at + definition.Duration, definition.Priority, definition.Exclusive, definition.Layers, payload, status);

    private LiveEffectsSnapshot SnapshotUnsafe(DateTimeOffset at) => new(_active.ToArray(), _queued.ToArray(), at);
}
