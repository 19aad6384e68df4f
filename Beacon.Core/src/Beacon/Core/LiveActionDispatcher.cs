/*
 * Chat events are queued into a bounded channel, and one background worker matches each event
 * against a snapshot of the current rules, calling the executor for every match. Rules are loaded
 * from or saved to the store after filtering through IsSafeRule, then swapped whole under
 * _rulesGate. InitializeAsync must run before Enqueue accepts anything, and DisposeAsync completes
 * the channel, cancels the worker and awaits it.
 */
using System.Linq;
using System.Text.Json;
using System.Threading.Channels;

namespace Beacon.Core;

/// <summary>Serializes observed-event dispatch and owns rule replacement boundaries.</summary>
public sealed class LiveActionDispatcher : ILiveActionDispatcher, IAsyncDisposable
{
    private readonly ILiveActionRuleStore _store;
    private readonly ILiveActionExecutor _executor;
    private readonly Action<Exception>? _onFailure;
    /// <summary>
    /// Holds up to 256 events; when full, writing discards the oldest queued event, so callers of
    /// Enqueue never wait.
    /// </summary>
    private readonly Channel<ChatEvent> _events = Channel.CreateBounded<ChatEvent>(new BoundedChannelOptions(capacity: 256)
    { FullMode = BoundedChannelFullMode.DropOldest, SingleReader = true, SingleWriter = false });
    /// <summary>
    /// Lets only one load read the store and replace _rules at a time.
    /// </summary>
    private readonly SemaphoreSlim _loadGate = new(1, 1);
    private readonly object _rulesGate = new();
    private IReadOnlyList<LiveActionRule> _rules = Array.Empty<LiveActionRule>();
    private CancellationTokenSource? _stop;
    private Task? _worker;

    public LiveActionDispatcher(
        ILiveActionRuleStore store,
        ILiveActionExecutor executor,
        Action<Exception>? onFailure = null)
    {
        _store = store;
        _executor = executor;
        _onFailure = onFailure;
    }

    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        await LoadRulesAsync(cancellationToken);
        lock (_rulesGate)
        {
            // A repeat call still reloads the rules but never starts a second worker.
            if (_worker is not null)
            {
                return;
            }

            _stop = new CancellationTokenSource();
            _worker = Task.Run(() => ConsumeAsync(_stop.Token));
        }
    }

    public async Task<IReadOnlyList<LiveActionRule>> LoadRulesAsync(CancellationToken cancellationToken = default)
    {
        await _loadGate.WaitAsync(cancellationToken);
        try
        {
            try
            {
                // Rules that fail IsSafeRule are dropped without any report.
                var loaded = (await _store.LoadAsync(cancellationToken)).Where(IsSafeRule).ToArray();
                lock (_rulesGate)
                {
                    _rules = loaded;
                }
                return loaded;
            }
            catch (JsonException)
            {
                // A store that fails to parse clears the active rules instead of keeping the
                // previous list; other exceptions propagate and leave _rules unchanged.
                lock (_rulesGate)
                {
                    _rules = Array.Empty<LiveActionRule>();
                }
                return Array.Empty<LiveActionRule>();
            }
        }
        finally
        {
            _loadGate.Release();
        }
    }

    public async Task SaveRulesAsync(IReadOnlyList<LiveActionRule> rules, CancellationToken cancellationToken = default)
    {
        var safe = rules.Where(IsSafeRule).ToArray();
        // _rules changes only after the store accepts the list, so a failed save keeps the old
        // rules active.
        await _store.SaveAsync(safe, cancellationToken);
        lock (_rulesGate)
        {
            _rules = safe;
        }
    }

    public void Enqueue(ChatEvent chatEvent)
    {
        // Events sent before InitializeAsync are discarded.
        if (_worker is not null) _events.Writer.TryWrite(chatEvent);
    }

    private async Task ConsumeAsync(CancellationToken cancellationToken)
    {
        await foreach (var e in _events.Reader.ReadAllAsync(cancellationToken))
        {
            LiveActionRule[] rules;
            // A snapshot is taken per event, so a rule replacement takes effect from the next
            // event on.
            lock (_rulesGate) rules = _rules.ToArray();
            var context = LiveActionEventContext.From(e);
            foreach (var rule in rules)
            {
                if (!LiveActionRuleEvaluator.Matches(rule, context)) continue;
                // A failing rule is reported to _onFailure and the loop moves on; cancellation
                // during shutdown ends the worker, and errors thrown by the callback are ignored.
                try { await _executor.ExecuteAsync(rule, context, cancellationToken); }
                catch (Exception ex) when (!(ex is OperationCanceledException && cancellationToken.IsCancellationRequested))
                { try { _onFailure?.Invoke(ex); } catch { } }
            }
        }
    }

    private static bool IsSafeRule(LiveActionRule? rule) => rule is not null
        && !string.IsNullOrWhiteSpace(rule.Name)
        && Enum.IsDefined(rule.TriggerType)
        && Enum.IsDefined(rule.ActionType)
        && !string.IsNullOrWhiteSpace(rule.ActionConfiguration?.StreamerBotActionName);

    public async ValueTask DisposeAsync()
    {
        // Cancelling right after completing the writer means events still queued may never run.
        _events.Writer.TryComplete();
        _stop?.Cancel();
        if (_worker is not null) { try { await _worker; } catch (OperationCanceledException) { } }
        _stop?.Dispose();
        _loadGate.Dispose();
    }
}
