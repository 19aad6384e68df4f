/*
 * Mutable records for a creator's feature settings, saved conversation ideas, learned topics and
 * community goals. Defaults are applied at construction: a fresh Guid for each Id and the current
 * UTC time for each timestamp. Only the preferences class has behavior. It answers whether a cue
 * or prompt category is switched on by checking a comma-separated list of enum names.
 */
namespace Beacon.Core;

public sealed class CreatorFeaturePreferences
{
    public Guid CreatorAccountId { get; set; }
    public string? MicrophoneDeviceId { get; set; }
    public string? MicrophoneDeviceName { get; set; }
    public bool HandsFreeEnabled { get; set; }
    public string HandsFreeHotkey { get; set; } = "F9";
    public bool DeadAirEnabled { get; set; }
    public int DeadAirSeconds { get; set; } = 60;
    public bool TopicLearningEnabled { get; set; }
    public bool DesktopCuesEnabled { get; set; }
    public bool CompanionCuesEnabled { get; set; }
    public int CueDurationSeconds { get; set; } = 8;
    /// <summary>
    /// Stored as comma-separated enum names, which are trimmed and compared case-insensitively. An
    /// entry that matches no enum name is ignored, and an empty string enables nothing.
    /// </summary>
    public string EnabledCueCategories { get; set; } = "ViewerStatus,CommunityActivity,Goals,ConversationRescue,SystemConnection,HandsFree";
    public LiveCoachSensitivity CoachSensitivity { get; set; } = LiveCoachSensitivity.Normal;
    public string EnabledPromptCategories { get; set; } = "Gaming,Streaming,Technology,Food,Entertainment,Stories,HotTakes,Nostalgia,WouldYouRather,GeneralChat";
    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
    /// <summary>
    /// Re-splits the string on every call. Example: with "Goals, viewerstatus", the entry
    /// "viewerstatus" matches ViewerStatus ignoring case, so the call returns true. Goals also
    /// returns true, and any other category returns false.
    /// </summary>
    public bool CueCategoryEnabled(CreatorCueCategory category) =>
        EnabledCueCategories.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Any(x => x.Equals(category.ToString(), StringComparison.OrdinalIgnoreCase));
    /// <summary>
    /// Matches the same way as CueCategoryEnabled, but against EnabledPromptCategories.
    /// </summary>
    public bool PromptCategoryEnabled(ConversationIdeaCategory category) =>
        EnabledPromptCategories.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Any(x => x.Equals(category.ToString(), StringComparison.OrdinalIgnoreCase));
}

public sealed class CreatorConversationIdea
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CreatorAccountId { get; set; }
    public string Text { get; set; } = string.Empty;
    public ConversationIdeaCategory Category { get; set; }
    public bool IsEnabled { get; set; } = true;
    public bool IsFavorite { get; set; }
    public int SortOrder { get; set; }
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
}

public sealed class CreatorLearnedTopic
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CreatorAccountId { get; set; }
    public string Label { get; set; } = string.Empty;
    public string NormalizedLabel { get; set; } = string.Empty;
    public int MentionCount { get; set; }
    public int SessionsDiscussed { get; set; }
    public Guid? LastStreamSessionId { get; set; }
    public DateTimeOffset LastDiscussedAt { get; set; }
    /// <summary>
    /// ConversationPromptLibrary.ForTopics leaves out any topic with this set to false.
    /// </summary>
    public bool UseForPrompts { get; set; } = true;
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
}

public sealed class CreatorCommunityGoal
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CreatorAccountId { get; set; }
    public CommunityGoalType Type { get; set; }
    public int Target { get; set; }
    public DateTimeOffset PeriodStart { get; set; }
    public DateTimeOffset PeriodEnd { get; set; }
    public CommunityGoalState State { get; set; }
    public int FinalProgress { get; set; }
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset? CompletedAt { get; set; }
    public DateTimeOffset? EndedAt { get; set; }
}
