/*
 * Holds pending viewer cards in priority order, with a size limit, delayed readiness and expiry of
 * low-priority cards. A separate gate tracks which viewers were admitted in the current session.
 * Each public queue member runs under one lock, and Enqueue and Dequeue drop stale cards first, so
 * capacity and ordering count only live entries. A key from the caller's selector may be queued
 * only once.
 */
namespace Beacon.Core;

public sealed class ViewerCardQueue<T>(Func<T, string> keySelector, int capacity = 6, TimeSpan? staleAfter = null)
{
    private readonly object _gate = new();
    private readonly List<QueuedViewerCard<T>> _items = [];
    private readonly TimeSpan _staleAfter = staleAfter ?? TimeSpan.FromSeconds(15);
    /// <summary>
    /// Each accepted arrival increments this counter. The sort uses it so that cards of equal
    /// priority keep their arrival order.
    /// </summary>
    private long _sequence;

    public int Count
    {
        get { lock (_gate) return _items.Count; }
    }

    /// <summary>Returns false when the discarded card is the new, lower-priority arrival.</summary>
    public bool Enqueue(T value, ViewerCardPriority priority, DateTimeOffset now, TimeSpan? delay = null, int? capacityOverride = null, TimeSpan? staleAfterOverride = null)
    {
        QueuedViewerCard<T> arrival;
        lock (_gate)
        {
            RemoveStaleCore(now);
            var key = keySelector(value);
            // A duplicate key is rejected with false, the same result as a discarded low-priority
            // arrival.
            if (_items.Any(x => StringComparer.Ordinal.Equals(x.Key, key))) return false;

            arrival = new(value, key, priority, now, now + (delay ?? TimeSpan.Zero), staleAfterOverride ?? _staleAfter, _sequence++);
            _items.Add(arrival);
            SortCore();
            // A capacity below 1 is treated as 1. After sorting, the last card has the lowest
            // priority and is the newest among equals. With capacity 6 and six equal cards, a
            // seventh equal arrival is the one dropped and false is returned. A higher-priority
            // arrival evicts an existing card and returns true.
            if (_items.Count <= Math.Max(1, capacityOverride ?? capacity)) return true;

            var discarded = _items[^1];
            _items.RemoveAt(_items.Count - 1);
            return discarded.Sequence != arrival.Sequence;
        }
    }

    public QueuedViewerCard<T>? Dequeue(DateTimeOffset now)
    {
        lock (_gate)
        {
            RemoveStaleCore(now);
            // Returns the highest-priority card whose delay has passed, even while a
            // higher-priority card is still waiting.
            var index = _items.FindIndex(x => x.NotBefore <= now);
            if (index < 0) return null;
            var card = _items[index];
            _items.RemoveAt(index);
            return card;
        }
    }

    public DateTimeOffset? NextReadyAt
    {
        // This is the earliest NotBefore of any card, possibly already past. Stale cards are not
        // purged here.
        get { lock (_gate) return _items.Count == 0 ? null : _items.Min(x => x.NotBefore); }
    }

    public int RemoveStale(DateTimeOffset now)
    {
        lock (_gate) return RemoveStaleCore(now).Count;
    }

    public IReadOnlyList<QueuedViewerCard<T>> DrainStale(DateTimeOffset now)
    {
        lock (_gate) return RemoveStaleCore(now);
    }

    private List<QueuedViewerCard<T>> RemoveStaleCore(DateTimeOffset now)
    {
        // Only priorities at or below LowValueGift expire, each after its own StaleAfter, which
        // defaults to 15 seconds. Higher priorities stay until they are dequeued or evicted.
        var stale = _items
            .Where(x => x.Priority <= ViewerCardPriority.LowValueGift && now - x.EnqueuedAt > x.StaleAfter)
            .ToList();
        foreach (var item in stale) _items.Remove(item);
        return stale;
    }

    private void SortCore()
        => _items.Sort((a, b) =>
        {
            var diff = b.Priority.CompareTo(a.Priority);
            return diff == 0 ? a.Sequence.CompareTo(b.Sequence) : diff;
        });
}

/// <summary>
/// Admits each viewer at most once per session. A different session id clears every viewer admitted
/// before.
/// </summary>
public sealed class ViewerCardSessionGate
{
    private readonly object _sync = new();
    private readonly HashSet<Guid> _people = [];
    private Guid? _sessionId;

    public bool TryActivate(Guid sessionId, Guid viewerId)
    {
        lock (_sync)
        {
            if (_sessionId != sessionId)
            {
                _sessionId = sessionId;
                _people.Clear();
            }
            return _people.Add(viewerId);
        }
    }

    public void Release(Guid sessionId, Guid viewerId)
    {
        lock (_sync)
            if (_sessionId == sessionId)
                _people.Remove(viewerId);
    }
}
