namespace Beacon.Core;

/// <summary>
/// EventSub reconnect can redeliver a message; this keeps WelriTia from
/// handling the same message twice.
/// </summary>
public sealed class TwitchMessageDeduplicator
{
    private static readonly TimeSpan Retention = TimeSpan.FromMinutes(10);

    private readonly Dictionary<string, DateTimeOffset> _seen = [];
    private readonly object _gate = new();

    /// <summary>
    /// Records the id and returns true the first time it is seen. Expired ids
    /// are dropped first so the record stays bounded.
    /// </summary>
    public bool TryAccept(string messageId, DateTimeOffset now)
    {
        // An empty id cannot be tracked, so such messages are always accepted and may be handled
        // more than once.
        if (string.IsNullOrEmpty(messageId))
        {
            return true;
        }

        lock (_gate)
        {
            // Pruning runs on every call, so memory holds only ids seen within the last ten
            // minutes of the supplied clock.
            foreach (var expired in _seen
                         .Where(x => now - x.Value > Retention)
                         .Select(x => x.Key)
                         .ToArray())
            {
                _seen.Remove(expired);
            }

            // A repeat keeps its first-seen time, so retention counts from the first delivery, not
            // the latest.
            return _seen.TryAdd(messageId, now);
        }
    }

    public int Count
    {
        get
        {
            lock (_gate)
            {
                return _seen.Count;
            }
        }
    }
}
