/*
 * Bundles the outcome of processing one chat event, covering the viewer, any card shown and any
 * memory suggestion created.
 */
namespace Beacon.Core;

/// <summary>
/// Trailing parameters are optional and default to null, false or a fixed reason string.
/// </summary>
public sealed record ChatProcessingResult(
    ChatEvent Event,
    bool WasIgnored,
    ViewerProfile Viewer,
    bool ViewerCardShown,
    bool MemorySuggestionCreated,
    string Details,
    string CardReason = "No card requested.",
    Guid? MemorySuggestionId = null,
    Guid? ActivityId = null,
    ViewerCardDiagnostics? CardDiagnostics = null,
    MemoryRecallAnswer? Recall = null,
    bool IsCreatorAccount = false);
