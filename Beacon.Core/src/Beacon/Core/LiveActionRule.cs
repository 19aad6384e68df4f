/*
 * Decides whether a user-configured rule should fire for a live chat event. A ChatEvent is
 * flattened into LiveActionEventContext by From, and Matches checks the rule's enabled flag,
 * action type and trigger against that context before applying the conditions for that trigger.
 */
namespace Beacon.Core;

public sealed class LiveActionRule
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    public bool Enabled { get; set; } = true;
    public LiveActionTriggerType TriggerType { get; set; }
    public LiveActionConditions Conditions { get; set; } = new();
    public LiveActionActionType ActionType { get; set; }
    public LiveActionActionConfiguration ActionConfiguration { get; set; } = new();
}

public sealed class LiveActionConditions
{
    public LiveActionCommentMatch CommentMatch { get; set; }
    public string? CommentText { get; set; }
    public string? GiftName { get; set; }
    public int? MinimumGiftCount { get; set; }
}

public sealed class LiveActionActionConfiguration
{
    public string StreamerBotActionName { get; set; } = string.Empty;
}

public sealed record LiveActionEventContext(
    Platform Platform,
    ChatEventType EventType,
    string? ViewerId,
    string? ViewerUsername,
    string? ViewerDisplayName,
    string? CommentText,
    string? GiftName,
    int? GiftCount,
    int? GiftDiamondCount,
    bool IsSynthetic = false)
{
    /// <summary>
    /// Message is kept only for Comment events, and RepeatCount and DiamondCount only for Gift
    /// events, so a gift-count condition cannot be met by any other event type.
    /// </summary>
    public static LiveActionEventContext From(ChatEvent chatEvent, bool isSynthetic = false) => new(
        chatEvent.Platform,
        chatEvent.Type,
        chatEvent.StableViewerId,
        chatEvent.Username,
        chatEvent.DisplayName,
        chatEvent.Type == ChatEventType.Comment ? chatEvent.Message : null,
        chatEvent.Metadata?.GiftName,
        chatEvent.Type == ChatEventType.Gift ? chatEvent.Metadata?.RepeatCount : null,
        chatEvent.Type == ChatEventType.Gift ? chatEvent.Metadata?.DiamondCount : null,
        isSynthetic);
}

public static class LiveActionRuleEvaluator
{
    public static bool Matches(LiveActionRule rule, LiveActionEventContext context)
    {
        // Only enabled rules with the StreamerBot action type can match.
        if (!rule.Enabled || rule.ActionType != LiveActionActionType.StreamerBot)
            return false;
        // Rejects numeric values that aren't declared enum members, such as an unknown number read
        // from stored configuration.
        if (!Enum.IsDefined(rule.TriggerType) || !Enum.IsDefined(rule.ActionType))
            return false;

        var eventMatches = rule.TriggerType switch
        {
            LiveActionTriggerType.Comment => context.EventType == ChatEventType.Comment,
            LiveActionTriggerType.Joined => context.EventType == ChatEventType.Joined,
            LiveActionTriggerType.Gift => context.EventType == ChatEventType.Gift,
            _ => false
        };
        if (!eventMatches)
            return false;

        // Null conditions fall back to a fresh default instance, so the checks below never see
        // null.
        var conditions = rule.Conditions ?? new LiveActionConditions();
        if (rule.TriggerType == LiveActionTriggerType.Comment)
        {
            var comment = context.CommentText ?? string.Empty;
            var expected = conditions.CommentText ?? string.Empty;
            // Contains and Exact fail when the expected text is blank, so an empty pattern never
            // matches. Exact trims both sides, so " Hi " equals "hi".
            return conditions.CommentMatch switch
            {
                LiveActionCommentMatch.Any => true,
                LiveActionCommentMatch.Contains => !string.IsNullOrWhiteSpace(expected) && comment.Contains(expected, StringComparison.OrdinalIgnoreCase),
                LiveActionCommentMatch.Exact => !string.IsNullOrWhiteSpace(expected) && string.Equals(comment.Trim(), expected.Trim(), StringComparison.OrdinalIgnoreCase),
                _ => false
            };
        }

        if (rule.TriggerType == LiveActionTriggerType.Gift)
        {
            // A blank GiftName accepts any gift. Otherwise names are compared trimmed and
            // case-insensitively, and a null gift name on the event fails.
            if (!string.IsNullOrWhiteSpace(conditions.GiftName)
                && !string.Equals(conditions.GiftName.Trim(), context.GiftName?.Trim(), StringComparison.OrdinalIgnoreCase))
                return false;
            // Minimums below 1 are raised to 1, so a minimum of 0 still rejects a gift event that
            // carries no count.
            if (conditions.MinimumGiftCount is { } minimum)
                return context.GiftCount is { } count && count >= Math.Max(1, minimum);
        }

        // Joined rules, and gift rules with no minimum, match once the event type has matched.
        return true;
    }
}
