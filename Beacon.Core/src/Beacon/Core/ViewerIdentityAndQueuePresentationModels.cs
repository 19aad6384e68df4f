/*
 * Plain data types for viewer cards: a display-ready card, a generic queue wrapper carrying
 * scheduling fields, and an outcome record tagged with an overlay status.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Beacon.Core;

public enum OverlayCardStatus
{
    /// <summary>
    /// Explicit numbers keep each status's integer value fixed even if members are reordered.
    /// </summary>
    Enqueued = 0,
    Started = 1,
    Completed = 2,
    Cancelled = 3,
    Dismissed = 4,
    Expired = 5
}

public sealed record ViewerCardPresentation(
string DisplayName,
string Username,
string LastSeen,
string BestContext,
IReadOnlyList<string> RelevantMemories,
string Reminder,
IReadOnlyList<string> Notes,
string TimelineSummary,
string SessionSummary,
IReadOnlyList<string> Milestones);

/// <summary>
/// Only stores NotBefore, StaleAfter and Sequence; the record itself enforces no ordering.
/// </summary>
public sealed record QueuedViewerCard<T>(
T Value,
string Key,
ViewerCardPriority Priority,
DateTimeOffset EnqueuedAt,
DateTimeOffset NotBefore,
TimeSpan StaleAfter,
long Sequence);

public sealed record OverlayCardOutcome(
Guid ViewerId,
Guid? ActivityId,
string Reason,
OverlayCardStatus Status,
string Details);
