/*
 * Holds the pending cues for a live session under one lock. It rejects a cue whose key (compared
 * case-insensitively) is already queued, was accepted within the cooldown, or was dismissed during
 * the current live. Current is recomputed on each read. Every successful mutation raises Changed
 * after the lock is released.
 */
namespace Beacon.Core;

public sealed class CreatorCueQueue
{
    private readonly TimeProvider _clock;
    private readonly int _capacity;
    private readonly object _gate = new();
    private readonly List<CreatorCue> _queue = [];
    private readonly Dictionary<string, DateTimeOffset> _lastAccepted = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _dismissedForLive = new(StringComparer.OrdinalIgnoreCase);
    private int _consecutiveHigh;

    public event Action? Changed;

    public CreatorCueQueue(TimeProvider? clock = null, int capacity = 20)
    {
        _clock = clock ?? TimeProvider.System;
        // Out-of-range sizes are pulled into 1–100, so 0 becomes 1 and 500 becomes 100.
        _capacity = Math.Clamp(capacity, 1, 100);
    }

    public CreatorCue? Current { get { lock (_gate) return SelectCurrent(); } }
    public int Count { get { lock (_gate) return _queue.Count; } }

    public bool Enqueue(CreatorCue cue, TimeSpan cooldown)
    {
        lock (_gate)
        {
            var now = _clock.GetUtcNow();
            // The cooldown is measured from the last accepted enqueue of the key, even if that cue
            // was later completed or dismissed. BeginLive and EndLive don't clear these
            // timestamps.
            if (_dismissedForLive.Contains(cue.Key) ||
                _queue.Any(x => x.Key.Equals(cue.Key, StringComparison.OrdinalIgnoreCase)) ||
                (_lastAccepted.TryGetValue(cue.Key, out var last) && now - last < cooldown))
                return false;

            // When the queue is full, the oldest Normal cue in insertion order is evicted. If
            // there is none, the earliest-added cue is removed, whatever its priority.
            if (_queue.Count >= _capacity)
            {
                var normal = _queue.FindIndex(x => x.Priority == CreatorCuePriority.Normal);
                if (normal >= 0) _queue.RemoveAt(normal);
                else _queue.RemoveAt(0);
            }
            _queue.Add(cue);
            _lastAccepted[cue.Key] = now;
        }
        Changed?.Invoke();
        return true;
    }

    public void Dismiss(Guid cueId, bool forCurrentLive = true)
    {
        lock (_gate)
        {
            var cue = _queue.FirstOrDefault(x => x.Id == cueId);
            if (cue is null) return;
            _queue.Remove(cue);
            if (forCurrentLive && cue.SuppressForLiveWhenDismissed) _dismissedForLive.Add(cue.Key);
        }
        Changed?.Invoke();
    }

    public void Complete(Guid cueId)
    {
        lock (_gate)
        {
            var cue = _queue.FirstOrDefault(x => x.Id == cueId);
            if (cue is null) return;
            _queue.Remove(cue);
            _consecutiveHigh = cue.Priority == CreatorCuePriority.High ? _consecutiveHigh + 1 : 0;
        }
        Changed?.Invoke();
    }

    public void BeginLive()
    {
        lock (_gate) { _dismissedForLive.Clear(); _queue.Clear(); _consecutiveHigh = 0; }
        Changed?.Invoke();
    }
    public void EndLive()
    {
        lock (_gate) { _dismissedForLive.Clear(); _queue.Clear(); _consecutiveHigh = 0; }
        Changed?.Invoke();
    }

    private CreatorCue? SelectCurrent()
    {
        if (_queue.Count == 0) return null;
        // After three completed High cues in a row, the oldest queued Normal cue is shown first.
        // The streak resets only when a non-High cue is completed or a live begins or ends.
        if (_consecutiveHigh >= 3)
        {
            var normal = _queue.FirstOrDefault(x => x.Priority == CreatorCuePriority.Normal);
            if (normal is not null) return normal;
        }
        return _queue.OrderByDescending(x => x.Priority).ThenBy(x => x.CreatedAt).First();
    }
}
