/*
 * Contracts for live actions. Rules are loaded and saved as whole lists, an executor runs one rule
 * against one event context, and a dispatcher combines setup, rule persistence and queuing of chat
 * events.
 */
namespace Beacon.Core;

public interface ILiveActionRuleStore { Task<IReadOnlyList<LiveActionRule>> LoadAsync(CancellationToken cancellationToken = default); Task SaveAsync(IReadOnlyList<LiveActionRule> rules, CancellationToken cancellationToken = default); }
public interface ILiveActionExecutor { Task ExecuteAsync(LiveActionRule rule, LiveActionEventContext context, CancellationToken cancellationToken = default); }
public interface ILiveActionDispatcher
{
    Task InitializeAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<LiveActionRule>> LoadRulesAsync(CancellationToken cancellationToken = default);
    Task SaveRulesAsync(IReadOnlyList<LiveActionRule> rules, CancellationToken cancellationToken = default);
    /// <summary>
    /// Enqueue returns nothing and is not awaited.
    /// </summary>
    void Enqueue(ChatEvent chatEvent);
}
