/*
 * Defines two immutable records: a snapshot of the inputs and outcome of a viewer-card decision,
 * and a proposed memory.
 */
using System.Security.Cryptography;
using System.Text.Json;

namespace Beacon.Core;

/// <summary>
/// QueueResult and DisplayResult default to "Not attempted" when the constructor omits them.
/// </summary>
public sealed record ViewerCardDiagnostics(
    ChatEventType EventType,
    string StableViewerId,
    string Username,
    bool ViewerCreated,
    Guid? ViewerProfileId,
    Guid SessionId,
    bool IsFirstComment,
    bool HasApprovedMemories,
    bool HasUnresolvedReminder,
    DateTimeOffset? LastCardShownAt,
    TimeSpan CooldownRemaining,
    bool PolicyShouldQueue,
    string PolicyReason,
    string QueueResult = "Not attempted",
    string DisplayResult = "Not attempted");

/// <summary>
/// Keeps the source message beside the summary and confidence.
/// </summary>
public sealed record MemorySuggestionDraft(
    MemoryCategory Category,
    string Summary,
    string Details,
    string SourceMessage,
    decimal Confidence);
