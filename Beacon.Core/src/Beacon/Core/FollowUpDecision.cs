namespace Beacon.Core;

/// <summary>
/// MarkDone is the decision FollowUpLifecycle handles in its fallback arm.
/// </summary>
public enum FollowUpDecision { Snooze, MarkDone, Dismiss }
