/*
 * Paces and gates what the live overlay shows. CardRateLimiter works out how long the next card
 * must wait from a pause, a minimum gap since the last card and a per-minute cap over a sliding
 * one-minute window; callers ask GetDelay before showing a card and call RecordDisplay after, and
 * one lock guards its state. Smaller helpers fold waiting viewers into one summary line, decide
 * when to prompt for memory approval and hold one viewer in focus.
 */
namespace Beacon.Core;

public sealed class CardRateLimiter
{
    private readonly object _gate = new();
    /// <summary>
    /// Display times from roughly the last minute, oldest at the head; each call trims it first.
    /// </summary>
    private readonly Queue<DateTimeOffset> _displayed = new();
    private DateTimeOffset? _lastDisplayed;

    public DateTimeOffset? PausedUntil { get; private set; }

    public void Pause(DateTimeOffset now, TimeSpan duration)
    {
        lock (_gate)
        {
            PausedUntil = now + duration;
        }
    }

    public void Resume()
    {
        lock (_gate)
        {
            PausedUntil = null;
        }
    }

    /// <summary>
    /// The result is the latest of now, the pause end, the last display plus the gap and, once the
    /// cap is reached, the oldest display plus one minute. With a cap of 3, displays at 0s, 20s and
    /// 40s, a 10s gap and now at 50s, the last two give 50s, the cap gives 60s, so the delay is
    /// 10s.
    /// </summary>
    public TimeSpan GetDelay(DateTimeOffset now, int maximumPerMinute, TimeSpan minimumGap)
    {
        lock (_gate)
        {
            Trim(now);
            var due = now;
            if (PausedUntil is { } paused && paused > due)
            {
                due = paused;
            }
            if (_lastDisplayed is { } last && last + minimumGap > due)
            {
                due = last + minimumGap;
            }
            // A cap of zero or below is treated as one per minute.
            if (_displayed.Count >= Math.Max(1, maximumPerMinute))
            {
                var minuteReset = _displayed.Peek().AddMinutes(1);
                if (minuteReset > due)
                {
                    due = minuteReset;
                }
            }

            return due > now ? due - now : TimeSpan.Zero;
        }
    }

    public void RecordDisplay(DateTimeOffset now)
    {
        lock (_gate)
        {
            Trim(now);
            _displayed.Enqueue(now);
            _lastDisplayed = now;
        }
    }

    private void Trim(DateTimeOffset now)
    {
        // An entry exactly one minute old is dropped, so a slot frees at the same moment the cap's
        // reset time names.
        while (_displayed.Count > 0 && now - _displayed.Peek() >= TimeSpan.FromMinutes(1))
        {
            _displayed.Dequeue();
        }
        // A null PausedUntil compares false here; only an expired pause is cleared.
        if (PausedUntil <= now)
        {
            PausedUntil = null;
        }
    }
}

public sealed class QueueSummaryTracker
{
    private readonly HashSet<Guid> _viewers = [];
    public int Count => _viewers.Count;

    public void Collapse(Guid viewerId)
    {
        _viewers.Add(viewerId);
    }

    public string? TakeSummary()
    {
        if (_viewers.Count == 0)
        {
            return null;
        }

        var count = _viewers.Count;
        _viewers.Clear();
        // Viewers are counted once however often they collapse, and the set empties so the next
        // summary starts from zero.
        return $"{count} more viewer{(count == 1 ? string.Empty : "s")} have context available.";
    }
}

public sealed class MemoryApprovalPolicy
{
    /// <summary>
    /// Between actions, a prompt needs no viewer card on screen and chat at or below the threshold;
    /// a negative threshold counts as zero. Unlisted modes never prompt.
    /// </summary>
    public bool ShouldPrompt(MemoryApprovalMode mode, bool isLive, bool isViewerCardActive, int recentChatPerMinute, int threshold)
        => mode switch
        {
            MemoryApprovalMode.ImmediateOverlay => true,
            MemoryApprovalMode.QuietQueue => false,
            MemoryApprovalMode.PostStreamReview => !isLive,
            MemoryApprovalMode.BetweenAction => !isViewerCardActive && recentChatPerMinute <= Math.Max(0, threshold),
            _ => false
        };
}

public sealed class PinnedViewerFocus
{
    public Guid? PinnedViewerId { get; private set; }

    public Guid Select(Guid incomingViewerId)
    {
        // A pinned viewer overrides every incoming viewer until Unpin.
        return PinnedViewerId ?? incomingViewerId;
    }

    public void Pin(Guid viewerId)
    {
        PinnedViewerId = viewerId;
    }

    public void Unpin()
    {
        PinnedViewerId = null;
    }
}
