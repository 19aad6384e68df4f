/*
 * Defines the records that describe what a creator knows about viewers: profiles with their
 * per-platform identities, notes, tags, reminders, memories and suggested memories. It also
 * defines stream sessions with their activity and coverage gaps, plus app setting and performance
 * records. Every type except AppSetting and the performance records carries a CreatorAccountId.
 * Records that belong to a viewer, session or memory pair that parent's id with a nullable
 * reference to it. Ids and timestamps are filled at construction.
 */
namespace Beacon.Core;

/// <summary>
/// A viewer as seen by one creator account. Every collection starts as an empty list rather than
/// null.
/// </summary>
public sealed class ViewerProfile
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CreatorAccountId { get; set; }
    public CreatorAccount? CreatorAccount { get; set; }
    /// <summary>
    /// New profiles default to Simulated, while CreatorAccount defaults to Local.
    /// </summary>
    public Platform Platform { get; set; } = Platform.Simulated;
    public string StablePlatformViewerId { get; set; } = string.Empty;
    public string Username { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string? Nickname { get; set; }
    public string? AvatarUrl { get; set; }
    /// <summary>
    /// FirstSeenAt and LastSeenAt each call UtcNow separately when the object is built, so on a new
    /// profile they can differ by a few ticks.
    /// </summary>
    public DateTimeOffset FirstSeenAt { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset LastSeenAt { get; set; } = DateTimeOffset.UtcNow;
    /// <summary>
    /// Both counters start at zero on a new profile.
    /// </summary>
    public int TotalSessionsSeen { get; set; }
    public int TotalCommentsObserved { get; set; }
    public bool IsFavorite { get; set; }
    public bool MemoryOptOut { get; set; }
    public string? ManualNotes { get; set; }
    /// <summary>
    /// This is one string, empty by default, rather than a list of categories.
    /// </summary>
    public string SuppressedMemoryCategories { get; set; } = string.Empty;
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;

    public List<ViewerMemory> Memories { get; set; } = new();
    public List<MemorySuggestion> Suggestions { get; set; } = new();
    public List<ViewerReminder> Reminders { get; set; } = new();
    public List<ViewerNote> Notes { get; set; } = new();
    public List<ViewerTag> Tags { get; set; } = new();
    public List<ViewerSessionActivity> Activities { get; set; } = new();
    /// <summary>
    /// A single profile can hold several platform identities, each with its own stable id, username
    /// and role flags.
    /// </summary>
    public List<ViewerPlatformIdentity> Identities { get; set; } = new();
}

/// <summary>
/// Belongs to both a viewer profile and a creator account through separate ids. The seen timestamps
/// are filled at construction, while LinkedAt stays null until it is set.
/// </summary>
public sealed class ViewerPlatformIdentity
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CreatorAccountId { get; set; }
    public CreatorAccount? CreatorAccount { get; set; }
    public Guid ViewerProfileId { get; set; }
    public ViewerProfile? Viewer { get; set; }
    public Platform Platform { get; set; } = Platform.Simulated;
    public string StablePlatformViewerId { get; set; } = string.Empty;
    public string Username { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string? AvatarUrl { get; set; }
    public DateTimeOffset FirstSeenAt { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset LastSeenAt { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset? LinkedAt { get; set; }
    public bool IsFollower { get; set; }
    public bool IsModerator { get; set; }
    public bool IsSubscriber { get; set; }
    public bool HasBadge { get; set; }
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
}

public sealed class ViewerNote
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CreatorAccountId { get; set; }
    public Guid ViewerProfileId { get; set; }
    public ViewerProfile? Viewer { get; set; }
    public string Text { get; set; } = string.Empty;
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
}

public sealed class ViewerTag
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CreatorAccountId { get; set; }
    public Guid ViewerProfileId { get; set; }
    public ViewerProfile? Viewer { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Nothing in this type derives NormalizedName from Name, so both start empty and must be set
    /// separately.
    /// </summary>
    public string NormalizedName { get; set; } = string.Empty;
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
}

public sealed class MemorySuggestion
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CreatorAccountId { get; set; }
    public Guid ViewerProfileId { get; set; }
    public ViewerProfile? Viewer { get; set; }
    public MemoryCategory Category { get; set; }
    public string ProposedSummary { get; set; } = string.Empty;
    public string? Details { get; set; }
    public string OriginalSourceMessage { get; set; } = string.Empty;
    /// <summary>
    /// This Confidence is a decimal that starts at zero, whereas MemoryOccurrence.Confidence is a
    /// double that starts at 1.
    /// </summary>
    public decimal Confidence { get; set; }
    public decimal RelevanceScore { get; set; }
    public string ExtractionReason { get; set; } = string.Empty;
    public SensitivityLevel SensitivityLevel { get; set; }
    public DateTimeOffset DetectedAt { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset? FollowUpAt { get; set; }
    public DateTimeOffset? ExpiresAt { get; set; }
    public bool IsDateInferred { get; set; }
    /// <summary>
    /// The related memory is held as a bare nullable Guid with no object reference beside it.
    /// </summary>
    public Guid? RelatedMemoryId { get; set; }
    public DateTimeOffset? SnoozedUntil { get; set; }
    /// <summary>
    /// Status starts at the enum's zero value, and ResolvedAt stays null until it is set.
    /// </summary>
    public SuggestionStatus Status { get; set; }
    public DateTimeOffset? ResolvedAt { get; set; }
}

public sealed class ViewerMemory
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CreatorAccountId { get; set; }
    public Guid ViewerProfileId { get; set; }
    public ViewerProfile? Viewer { get; set; }
    /// <summary>
    /// This links back to a suggestion by id only. It is null for memories that came from no
    /// suggestion.
    /// </summary>
    public Guid? SourceSuggestionId { get; set; }
    public MemoryCategory Category { get; set; }
    public string? CustomColor { get; set; }
    public string Summary { get; set; } = string.Empty;
    public string? Details { get; set; }
    public string? SourceMessage { get; set; }
    public DateTimeOffset ApprovedAt { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset LastUpdatedAt { get; set; } = DateTimeOffset.UtcNow;
    /// <summary>
    /// A new memory surfaces live unless this flag is turned off.
    /// </summary>
    public bool SurfaceLive { get; set; } = true;
    public DateTimeOffset? FollowUpAt { get; set; }
    public DateTimeOffset? ExpiresAt { get; set; }
    public MemoryLifecycleState LifecycleState { get; set; }
    /// <summary>
    /// The archived flag is kept beside LifecycleState, and nothing in this type ties the two
    /// together.
    /// </summary>
    public bool IsArchived { get; set; }
    public string? Facets { get; set; }
    /// <summary>
    /// A memory holds at most one occurrence, and MemoryOccurrence points back through
    /// ViewerMemoryId.
    /// </summary>
    public MemoryOccurrence? Occurrence { get; set; }
    public MemoryTemporalSource TemporalSource { get; set; }
    public string? UnresolvedTemporalExpression { get; set; }
}

public sealed class MemoryOccurrence
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CreatorAccountId { get; set; }
    public Guid ViewerMemoryId { get; set; }
    public ViewerMemory? Memory { get; set; }
    /// <summary>
    /// Both dates start at DateOnly's default value. Nothing here keeps EndsOn on or after
    /// StartsOn.
    /// </summary>
    public DateOnly StartsOn { get; set; }
    public DateOnly EndsOn { get; set; }
    public OccurrencePrecision Precision { get; set; }
    public OccurrenceRecurrence Recurrence { get; set; }
    public TimeOnly? AtTime { get; set; }
    public string SourceExpression { get; set; } = string.Empty;
    public string ResolvedInTimeZone { get; set; } = string.Empty;
    /// <summary>
    /// ResolvedFrom has no initializer, unlike CreatedAt, so it stays at DateTimeOffset's default
    /// until it is set.
    /// </summary>
    public DateTimeOffset ResolvedFrom { get; set; }
    /// <summary>
    /// Confidence defaults to 1 on a new occurrence.
    /// </summary>
    public double Confidence { get; set; } = 1d;
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset? EmphasisDismissedUntil { get; set; }
}

public sealed class ViewerReminder
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CreatorAccountId { get; set; }
    public Guid ViewerProfileId { get; set; }
    public ViewerProfile? Viewer { get; set; }
    public string Text { get; set; } = string.Empty;
    /// <summary>
    /// A reminder can have no due time, and IsResolved starts false.
    /// </summary>
    public DateTimeOffset? DueAt { get; set; }
    public bool IsResolved { get; set; }
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
}

public sealed class StreamSession
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CreatorAccountId { get; set; }
    public string? LiveType { get; set; }
    public DateTimeOffset StartedAt { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset? EndedAt { get; set; }
    /// <summary>
    /// A new session starts with EndState set to Interrupted and EndedAt null. It keeps that state
    /// unless other code sets it.
    /// </summary>
    public SessionEndState EndState { get; set; } = SessionEndState.Interrupted;
    public bool IsSimulated { get; set; }
    public List<ViewerSessionActivity> Activities { get; set; } = new();
    public DateTimeOffset? RecoveredAt { get; set; }
    public List<SessionCoverageGap> CoverageGaps { get; set; } = new();
}

public sealed class SessionCoverageGap
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CreatorAccountId { get; set; }
    public Guid StreamSessionId { get; set; }
    public StreamSession? Session { get; set; }
    public Platform Platform { get; set; }
    public DateTimeOffset StartedAt { get; set; }
    /// <summary>
    /// StartedAt has no initializer and EndedAt is nullable, so a gap can exist with only its start
    /// recorded.
    /// </summary>
    public DateTimeOffset? EndedAt { get; set; }
}

public sealed class ViewerSessionActivity
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CreatorAccountId { get; set; }
    public Guid StreamSessionId { get; set; }
    public StreamSession? Session { get; set; }
    public Guid ViewerProfileId { get; set; }
    public ViewerProfile? Viewer { get; set; }
    public ChatEventType EventType { get; set; }
    public string? Message { get; set; }
    public DateTimeOffset OccurredAt { get; set; } = DateTimeOffset.UtcNow;
    public bool CardDisplayed { get; set; }
    public Platform Platform { get; set; }
    public string? ProviderEventId { get; set; }
    /// <summary>
    /// Both quantities default to zero. The remaining gift fields are nullable and default to null.
    /// </summary>
    public int LikeQuantity { get; set; }
    public int GiftQuantity { get; set; }
    public string? GiftId { get; set; }
    public string? GiftName { get; set; }
    public int? GiftDiamondValue { get; set; }
    public string? GiftGroupId { get; set; }
    public bool? GiftRepeatEnd { get; set; }
}

/// <summary>
/// A key-value pair keyed by a plain string, with no Guid id.
/// </summary>
public sealed class AppSetting
{
    public string Key { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
}

public sealed class PerformanceSnapshot
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public DateTimeOffset CapturedAt { get; set; } = DateTimeOffset.UtcNow;
    public double CpuPercent { get; set; }
    public double MemoryUsedGb { get; set; }
    public double MemoryTotalGb { get; set; }
    public double StorageFreeGb { get; set; }
}

/// <summary>
/// Id here is a string, matching the string ChangeDefinitionId in the backup and history records.
/// </summary>
public sealed class PerformanceChangeDefinition
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Explanation { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public RiskLevel RiskLevel { get; set; }
    public string? ExpectedBenefit { get; set; }
    public string? CompatibilityConditions { get; set; }
    public bool RequiresRestart { get; set; }
    public bool RequiresAdministrator { get; set; }
}

public sealed class PerformanceChangeBackup
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string ChangeDefinitionId { get; set; } = string.Empty;
    /// <summary>
    /// The prior value is stored as a string, whatever its underlying type.
    /// </summary>
    public string OriginalValue { get; set; } = string.Empty;
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
}

public sealed class PerformanceChangeHistory
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string ChangeDefinitionId { get; set; } = string.Empty;
    public string Result { get; set; } = string.Empty;
    public DateTimeOffset OccurredAt { get; set; } = DateTimeOffset.UtcNow;
}
