/*
 * Gathers live-session state for display and reporting. A bounded feed keeps the newest items, a
 * health tracker turns connector status into a state, a label and an event count, and an
 * accumulator collects per-viewer and per-card activity as chat results arrive. Build then turns
 * the accumulated sets and counters into a session summary.
 */
namespace Beacon.Core;

/// <summary>
/// Newest items go to the front and the oldest fall off past capacity; a capacity below one acts as
/// one. Items returns a new list each time it is read.
/// </summary>
public sealed class BoundedFeed<T>(int capacity)
{
    private readonly LinkedList<T> _items = new();
    public int Count => _items.Count;
    public IReadOnlyList<T> Items => _items.ToList();

    public void AddFirst(T item)
    {
        _items.AddFirst(item);
        while (_items.Count > Math.Max(1, capacity))
        {
            _items.RemoveLast();
        }
    }
}

public sealed class ConnectionHealthTracker(TimeSpan? noRecentEventsAfter = null)
{
    /// <summary>
    /// With no window given, a connection counts as stale after two minutes without events.
    /// </summary>
    private readonly TimeSpan _staleAfter = noRecentEventsAfter ?? TimeSpan.FromMinutes(2);
    private int _events;
    public ConnectionHealthDetails Evaluate(ConnectorStatus status, DateTimeOffset now, Guid? sessionId)
    {
        if (status.LastEventAt is not null)
        {
            // When the status reports any past event the count shows at least one, even if
            // RecordEvent was never called.
            _events = Math.Max(1, _events);
        }
        // A connected status splits three ways: no event yet means waiting, an event older than
        // the stale window means no recent events, and otherwise events are flowing. With the
        // default window, a last event three minutes ago gives no recent events.
        var state = status.State switch
        {
            ConnectorState.Connecting => ConnectionHealthState.Connecting,
            ConnectorState.Reconnecting => ConnectionHealthState.Reconnecting,
            ConnectorState.Faulted => ConnectionHealthState.Error,
            ConnectorState.Disconnected => status.Message.Contains("unavailable", StringComparison.OrdinalIgnoreCase)
                ? ConnectionHealthState.TikFinityUnavailable : ConnectionHealthState.TikFinityUnavailable,
            ConnectorState.Connected when status.LastEventAt is null => ConnectionHealthState.WaitingForLiveEvents,
            ConnectorState.Connected when now - status.LastEventAt > _staleAfter => ConnectionHealthState.NoRecentEvents,
            ConnectorState.Connected => ConnectionHealthState.ReceivingEvents,
            _ => ConnectionHealthState.TikFinityUnavailable
        };
        return new ConnectionHealthDetails(
            state,
            Label(state, status.Platform),
            status.State.ToString(),
            status.LastEventAt,
            status.ReconnectAttempt,
            sessionId,
            _events);
    }

    public void RecordEvent() => _events++;

    /// <summary>
    /// With no platform known the labels stay generic; otherwise the platform's name is worked into
    /// the text.
    /// </summary>
    private static string Label(ConnectionHealthState state, Platform? platform) => state switch
    {
        ConnectionHealthState.TikFinityUnavailable => platform is null ? "Connect a streaming platform" : Name(platform.Value) + " unavailable",
        ConnectionHealthState.Connecting => platform is null ? "Connecting" : "Connecting to " + Name(platform.Value),
        ConnectionHealthState.Connected => platform is null ? "Connected" : "Connected to " + Name(platform.Value),
        ConnectionHealthState.WaitingForLiveEvents => platform is null ? "Waiting for LIVE events" : "Waiting for " + Name(platform.Value) + " LIVE events",
        ConnectionHealthState.ReceivingEvents => "Receiving events",
        ConnectionHealthState.NoRecentEvents => "No recent events",
        ConnectionHealthState.Reconnecting => "Reconnecting",
        _ => "Connection error"
    };

    private static string Name(Platform platform) => platform switch
    {
        Platform.Twitch => "Twitch",
        Platform.TikTok => "TikTok",
        Platform.Simulated => "the simulation",
        _ => "your streaming platform"
    };
}

public sealed class SessionSummaryAccumulator(Guid sessionId, DateTimeOffset startedAt)
{
    private readonly HashSet<Guid> _commenters = [];
    private readonly HashSet<Guid> _newViewers = [];
    private readonly HashSet<Guid> _returningViewers = [];
    private readonly HashSet<Guid> _review = [];
    private readonly List<string> _conversations = [];
    private int _cardsDisplayed, _cardsQueued, _created, _accepted, _denied, _followUps;

    public void Record(ChatProcessingResult result)
    {
        // A result with no viewer adds nothing to any count.
        if (result.Viewer is null)
        {
            return;
        }

        if (result.Event.Type == ChatEventType.Comment)
        {
            _commenters.Add(result.Viewer.Id);
        }
        // Every viewer result not flagged as newly created counts as returning, including results
        // without diagnostics, unless the viewer was already counted as new in this session.
        if (result.CardDiagnostics?.ViewerCreated == true)
        {
            _newViewers.Add(result.Viewer.Id);
        }
        else if (!_newViewers.Contains(result.Viewer.Id))
        {
            _returningViewers.Add(result.Viewer.Id);
        }
        // Shown cards count as queued here; cards actually displayed are counted only through
        // CardDisplayed.
        if (result.ViewerCardShown)
        {
            _cardsQueued++;
        }
        if (result.MemorySuggestionCreated)
        {
            _created++;
            // The review set holds each viewer once, whether they got a suggestion, a follow-up or
            // both.
            _review.Add(result.Viewer.Id);
        }
        // Only comments of 35 or more characters mark a conversation; repeated lines for the same
        // name collapse in Build.
        if (result.Event.Type == ChatEventType.Comment
            && !string.IsNullOrWhiteSpace(result.Event.Message)
            && result.Event.Message.Length >= 35)
        {
            _conversations.Add(result.Viewer.DisplayName + ": conversation worth reviewing");
        }
    }

    public void CardDisplayed() => _cardsDisplayed++;
    public void SuggestionAccepted() => _accepted++;
    public void SuggestionDenied() => _denied++;
    public void FollowUpCreated(Guid viewerId)
    {
        _followUps++;
        _review.Add(viewerId);
    }

    /// <summary>
    /// Build resets nothing, so it can be called more than once; the conversation list keeps the
    /// first ten distinct entries in arrival order.
    /// </summary>
    public SessionSummary Build(DateTimeOffset endedAt, bool interrupted) => new(
        sessionId,
        endedAt - startedAt,
        _commenters.Count,
        _newViewers.Count,
        _returningViewers.Count,
        _cardsDisplayed,
        _cardsQueued,
        _created,
        _accepted,
        _denied,
        _followUps,
        _review.ToArray(),
        _conversations.Distinct().Take(10).ToArray(),
        interrupted);
}
