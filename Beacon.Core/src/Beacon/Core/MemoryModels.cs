/*
 * Declares the immutable records that carry a viewer's message context and a proposed memory, plus
 * mutable settings for memory detection. MemoryCandidate and MemoryExtractionContext are
 * positional records whose later parameters have defaults. MemoryIntelligenceSettings holds flags
 * and a category allow-list that IsAllowed checks.
 */
using System.ComponentModel.DataAnnotations;

namespace Beacon.Core;
/// <summary>
/// Only the parameters from RelatedMemoryId onward are optional, so callers may omit them;
/// DuplicateDisposition then becomes None and the rest become null.
/// </summary>
public sealed record MemoryCandidate(
    MemoryCategory Category,
    string ProposedSummary,
    string ProposedDetails,
    string OriginalSourceMessage,
    decimal Confidence,
    decimal RelevanceScore,
    SensitivityLevel SensitivityLevel,
    DateTimeOffset? FollowUpAt,
    DateTimeOffset? ExpiresAt,
    bool IsDateInferred,
    string ExtractionReason,
    Guid? RelatedMemoryId = null,
    DuplicateDisposition DuplicateDisposition = DuplicateDisposition.None,
    string? ContinuesSourceMessage = null,
    DateTimeOffset? SourceTimestamp = null,
    string? ResolvedAntecedent = null,
    MemoryStateTransitionPlan? TransitionPlan = null,
    string? ReferentSourceMessage = null);

public sealed record ViewerMessage(
    string Text,
    DateTimeOffset At);

/// <summary>
/// RecentViewerHistory is optional and may be null, unlike RecentViewerMessages, whose entries are
/// bare strings without timestamps.
/// </summary>
public sealed record MemoryExtractionContext(
    ViewerProfile Viewer,
    string CurrentMessage,
    IReadOnlyList<string> RecentViewerMessages,
    IReadOnlyList<ViewerMemory> ApprovedMemories,
    IReadOnlyList<MemorySuggestion> ExistingSuggestions,
    DateTimeOffset CurrentTimestamp,
    Guid StreamSessionId,
    DateTimeOffset? StreamStartedAt,
    IReadOnlyList<ViewerMessage>? RecentViewerHistory = null);

public sealed class MemoryIntelligenceSettings
{
    public bool AiMemoryDetectionEnabled { get; set; }
    public bool AiInterpretationEnabled { get; set; }
    public bool LocalOnlyMode { get; set; } = true;
    /// <summary>
    /// Starts with every MemoryCategory value, so all categories pass IsAllowed until entries are
    /// removed; an empty set rejects all of them.
    /// </summary>
    public HashSet<MemoryCategory> AllowedCategories { get; set; } = Enum.GetValues<MemoryCategory>().ToHashSet();
    public SensitiveSuggestionHandling SensitiveSuggestionHandling { get; set; } = SensitiveSuggestionHandling.FlagForReview;
    public bool RetainSourceMessages { get; set; } = true;
    public bool AutoCreateFollowUpSuggestions { get; set; } = true;
    public string AiConfigurationStatus { get; set; } = "AI not configured; local rules are active.";
    public string InterpretationEndpoint { get; set; } = "https://service.example/api/intelligence/interpret";
    /// <summary>
    /// Answers with a plain set lookup, so replacing AllowedCategories changes the result right
    /// away.
    /// </summary>
    public bool IsAllowed(MemoryCategory category)
    {
        return AllowedCategories.Contains(category);
    }
}
