/*
 * Records whether a viewer card should be queued, along with the priority, delay, cooldown and
 * viewer facts behind that choice.
 */
namespace Beacon.Core;

public sealed record ViewerCardDecision(
    bool ShouldQueue,
    string Reason,
    ViewerCardPriority Priority,
    TimeSpan Delay,
    bool IsFirstComment,
    bool HasApprovedMemories,
    bool HasUnresolvedReminder,
    DateTimeOffset? LastCardShownAt,
    TimeSpan CooldownRemaining);
