using System;
using System.Collections.Generic;
using System.Text.Json;

#nullable enable
namespace Beacon.Core
{
    /// <summary>
    /// Lightweight display model passed to the HUD presenter.
    /// </summary>
    public sealed record ViewerHudPresentation(
        Guid ViewerId,
        string DisplayName,
        string Username,
        string Initials,
        string ViewerState,
        string LastSeen,
        string SessionCount,
        IReadOnlyList<ViewerHudFact> Facts,
        string SuggestedResponse,
        bool ShouldAutoExpand,
        int WaitingViewerCount,
        IReadOnlyList<ViewerHudBlockContent>? Blocks = null,
        MemoryRecallAnswer? Recall = null,
        int MemoriesNotShown = 0);

    /// <summary>
    /// Contextual snapshot of a single chat event for the viewer HUD.
    /// </summary>
    public sealed record ViewerHudEventContext(
        ViewerProfile Viewer,
        ChatEventType EventType,
        bool IsFirstComment,
        bool IsNewViewer,
        bool HasSavedContext,
        bool HasUnresolvedReminder,
        bool IsRepeatedComment,
        DateTimeOffset Timestamp,
        MemoryRecallAnswer? Recall = null,
        bool IsReferencedViewer = false,
        bool ShouldAutoSurface = true);
}
