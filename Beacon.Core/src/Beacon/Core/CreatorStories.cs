/*
 * Holds a creator's story entries along with their tags and a log of each time a story was
 * surfaced. Each tag and usage row points back to its story through CreatorStoryItemId and the
 * optional Story reference, and repeats the owning CreatorAccountId. A story keeps running
 * counters and last-seen timestamps beside its Usage list. Nothing here keeps the two in step, so
 * code that records a surfacing or use must update both.
 */
namespace Beacon.Core;

public sealed class CreatorStoryItem
{
    /// <summary>
    /// Each new instance gets a fresh Guid unless a caller or loader overwrites it.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CreatorAccountId { get; set; }
    public string Title { get; set; } = string.Empty;
    public string ShortSummary { get; set; } = string.Empty;
    public string FullPrivateNotes { get; set; } = string.Empty;
    public CreatorStoryCategory Category { get; set; } = CreatorStoryCategory.Other;
    public CreatorStoryEnergy Energy { get; set; }
    public bool IsSensitive { get; set; }
    public bool IsFavorite { get; set; }
    public string WhyInteresting { get; set; } = string.Empty;
    public string ComfortableSharing { get; set; } = string.Empty;
    public string NeverMention { get; set; } = string.Empty;
    public string SuggestedOpeningLine { get; set; } = string.Empty;
    public string SuggestedChatQuestion { get; set; } = string.Empty;
    public string FollowUpQuestions { get; set; } = string.Empty;
    public CreatorStoryLength TalkingLength { get; set; } = CreatorStoryLength.Short;
    /// <summary>
    /// Defaults to true, so a new story is allowed during live unless this is cleared.
    /// </summary>
    public bool AllowedDuringLive { get; set; } = true;
    public int TimesSurfaced { get; set; }
    public int TimesUsed { get; set; }
    public DateTimeOffset? LastSurfacedAtUtc { get; set; }
    public DateTimeOffset? LastUsedAtUtc { get; set; }
    public bool IsArchived { get; set; }
    public DateTimeOffset CreatedAtUtc { get; set; } = DateTimeOffset.UtcNow;
    /// <summary>
    /// Set once at construction, like CreatedAtUtc; nothing here refreshes it when other fields
    /// change.
    /// </summary>
    public DateTimeOffset UpdatedAtUtc { get; set; } = DateTimeOffset.UtcNow;
    public List<CreatorStoryTag> Tags { get; set; } = [];
    public List<CreatorStoryUsage> Usage { get; set; } = [];
}

public sealed class CreatorStoryTag
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CreatorAccountId { get; set; }
    public Guid CreatorStoryItemId { get; set; }
    public CreatorStoryItem? Story { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Kept separately from Name; no code here derives it, so whoever sets Name must set this too.
    /// </summary>
    public string NormalizedName { get; set; } = string.Empty;
}

public sealed class CreatorStoryUsage
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CreatorAccountId { get; set; }
    public Guid CreatorStoryItemId { get; set; }
    public CreatorStoryItem? Story { get; set; }
    public DateTimeOffset SurfacedAtUtc { get; set; } = DateTimeOffset.UtcNow;
    /// <summary>
    /// A row gets SurfacedAtUtc when it is constructed, while this stays null until something sets
    /// it.
    /// </summary>
    public DateTimeOffset? UsedAtUtc { get; set; }
    public RescueRequestKind RequestKind { get; set; }
}
