using Beacon.Core;

namespace Beacon.Tests.Core;

/// <summary>The chat time, viewers and extractor the Core tests share.</summary>
internal static class CoreTestData
{
    // A Monday evening.
    public static readonly DateTimeOffset Now = new(2026, 12, 14, 18, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Each call builds a new stack: local rules, an AI extractor given an
    /// UnconfiguredTextIntelligenceProvider, and a duplicate detector.
    /// </summary>
    public static CompositeMemoryExtractionService Extractor() => new(new LocalRuleMemoryExtractionService(),
        new AiMemoryExtractionService(new UnconfiguredTextIntelligenceProvider()), new NormalizedMemoryDuplicateDetector());

    public static Task<IReadOnlyList<MemoryCandidate>> ExtractAsync(string line, ViewerProfile? viewer = null, DateTimeOffset? at = null)
    {
        // Without a viewer, a fresh profile with only a display name is used, so there are no
        // existing memories or suggestions to match against.
        viewer ??= new ViewerProfile { DisplayName = "Sam" };
        var when = at ?? Now;
        // The viewer's own memories and suggestions are passed in, and the same time fills both
        // time arguments.
        return Extractor().ExtractAsync(new MemoryExtractionContext(viewer, line, [], viewer.Memories, viewer.Suggestions, when, Guid.NewGuid(), when),
            new MemoryIntelligenceSettings());
    }

    public static ViewerMemory Memory(MemoryCategory category, string summary, DateTimeOffset? followUpAt = null) =>
        new() { Category = category, Summary = summary, FollowUpAt = followUpAt, ApprovedAt = Now.AddDays(-2) };
}

/// <summary>
/// The repository a caller hands to MemoryWorkflowService, ChatEventProcessor and ViewerCardPolicy, kept in memory:
/// suggestions and activities live on their viewer, accepting a suggestion copies it into a memory.
/// </summary>
internal sealed class InMemoryBeaconRepository : IBeaconRepository
{
    public List<ViewerProfile> Viewers { get; } = new();

    /// <summary>
    /// Scoped to the creator, so a suggestion id that belongs to another creator finds nothing.
    /// </summary>
    private MemorySuggestion? Find(Guid creatorId, Guid suggestionId) =>
        Viewers.Where(v => v.CreatorAccountId == creatorId).SelectMany(v => v.Suggestions).FirstOrDefault(s => s.Id == suggestionId);

    public Task<ViewerProfile?> GetViewerAsync(Guid creatorId, Guid viewerId, CancellationToken cancellationToken = default) =>
        Task.FromResult(Viewers.FirstOrDefault(v => v.CreatorAccountId == creatorId && v.Id == viewerId));

    public Task AddSuggestionAsync(MemorySuggestion suggestion, CancellationToken cancellationToken = default)
    {
        // First throws if no viewer has the suggestion's ViewerProfileId, so the viewer must be
        // created before its suggestions.
        Viewers.First(v => v.Id == suggestion.ViewerProfileId).Suggestions.Add(suggestion);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Nothing to persist: the caller already changed the object held in the lists.
    /// </summary>
    public Task UpdateSuggestionAsync(MemorySuggestion suggestion, CancellationToken cancellationToken = default) => Task.CompletedTask;

    public Task UpdateViewerAsync(ViewerProfile viewer, CancellationToken cancellationToken = default) => Task.CompletedTask;

    public Task<MemorySuggestion?> GetSuggestionAsync(Guid creatorId, Guid suggestionId, CancellationToken cancellationToken = default) =>
        Task.FromResult(Find(creatorId, suggestionId));

    public Task<ViewerMemory?> AcceptSuggestionAsync(Guid creatorId, Guid suggestionId, string? editedSummary, bool retainSourceMessage, CancellationToken cancellationToken = default)
    {
        // Only Pending or Snoozed suggestions can be accepted, so accepting the same one twice
        // returns null the second time.
        if (Find(creatorId, suggestionId) is not { Status: SuggestionStatus.Pending or SuggestionStatus.Snoozed } suggestion)
            return Task.FromResult<ViewerMemory?>(null);
        suggestion.Status = SuggestionStatus.Accepted;
        // An edited summary replaces the proposed one, the source message is kept only on request,
        // and ApprovedAt copies the suggestion's DetectedAt.
        var memory = new ViewerMemory
        {
            CreatorAccountId = creatorId, ViewerProfileId = suggestion.ViewerProfileId, SourceSuggestionId = suggestion.Id,
            Category = suggestion.Category, Summary = editedSummary ?? suggestion.ProposedSummary, Details = suggestion.Details,
            SourceMessage = retainSourceMessage ? suggestion.OriginalSourceMessage : null,
            FollowUpAt = suggestion.FollowUpAt, ExpiresAt = suggestion.ExpiresAt, ApprovedAt = suggestion.DetectedAt
        };
        // The memory goes onto the owning viewer, where the processor reads it back.
        Viewers.First(v => v.Id == suggestion.ViewerProfileId).Memories.Add(memory);
        return Task.FromResult<ViewerMemory?>(memory);
    }

    public Task DenySuggestionAsync(Guid creatorId, Guid suggestionId, CancellationToken cancellationToken = default)
    {
        // An unknown id is silently ignored; any found suggestion is denied, whatever its status.
        if (Find(creatorId, suggestionId) is { } suggestion) suggestion.Status = SuggestionStatus.Denied;
        return Task.CompletedTask;
    }

    private IEnumerable<ViewerSessionActivity> Activities(Guid creatorId, Guid viewerId) =>
        Viewers.Where(v => v.CreatorAccountId == creatorId && v.Id == viewerId).SelectMany(v => v.Activities);

    public Task<ViewerIdentityMatch?> FindIdentityAsync(Guid creatorId, Platform platform, string stableViewerId, string username, CancellationToken cancellationToken = default)
    {
        // With a blank incoming stable id, trimmed usernames are compared ignoring case; otherwise
        // stable ids must match exactly after trimming the incoming one.
        bool Same(Platform p, string id, string name) => p == platform && (string.IsNullOrWhiteSpace(stableViewerId)
            ? string.Equals(name, username?.Trim(), StringComparison.OrdinalIgnoreCase) : id == stableViewerId.Trim());
        foreach (var viewer in Viewers.Where(v => v.CreatorAccountId == creatorId))
        {
            // Linked identities are checked before the profile's own fields, and the first
            // matching viewer of this creator wins.
            if (viewer.Identities.FirstOrDefault(i => Same(i.Platform, i.StablePlatformViewerId, i.Username)) is { } identity)
                return Task.FromResult<ViewerIdentityMatch?>(new(identity.Id, viewer.Id, identity.Platform, identity.StablePlatformViewerId));
            if (Same(viewer.Platform, viewer.StablePlatformViewerId, viewer.Username))
                return Task.FromResult<ViewerIdentityMatch?>(new(viewer.Id, viewer.Id, viewer.Platform, viewer.StablePlatformViewerId));
        }
        return Task.FromResult<ViewerIdentityMatch?>(null);
    }

    public Task<ViewerProfile> CreateViewerAsync(ViewerProfile viewer, CancellationToken cancellationToken = default)
    {
        // A viewer created without identities gets one copied from its profile fields, so later
        // lookups can match through the identity branch.
        if (viewer.Identities.Count == 0)
            viewer.Identities.Add(new ViewerPlatformIdentity
            {
                CreatorAccountId = viewer.CreatorAccountId, ViewerProfileId = viewer.Id, Platform = viewer.Platform, StablePlatformViewerId = viewer.StablePlatformViewerId,
                Username = viewer.Username, DisplayName = viewer.DisplayName, AvatarUrl = viewer.AvatarUrl, FirstSeenAt = viewer.FirstSeenAt, LastSeenAt = viewer.LastSeenAt
            });
        Viewers.Add(viewer);
        return Task.FromResult(viewer);
    }

    public Task UpdateViewerIdentityAsync(ViewerProfile viewer, CancellationToken cancellationToken = default) => Task.CompletedTask;

    public Task TouchIdentityAsync(Guid creatorId, Guid identityId, string stableViewerId, string username, string displayName, string? avatarUrl, DateTimeOffset seenAt, CancellationToken cancellationToken = default)
    {
        if (Viewers.Where(v => v.CreatorAccountId == creatorId).SelectMany(v => v.Identities).FirstOrDefault(i => i.Id == identityId) is { } identity)
        {
            // Blank values never overwrite stored ones, while LastSeenAt is updated on every
            // touch.
            if (!string.IsNullOrWhiteSpace(username)) identity.Username = username.Trim();
            if (!string.IsNullOrWhiteSpace(displayName)) identity.DisplayName = displayName.Trim();
            if (!string.IsNullOrWhiteSpace(avatarUrl)) identity.AvatarUrl = avatarUrl.Trim();
            identity.LastSeenAt = seenAt;
        }
        return Task.CompletedTask;
    }

    public Task<bool> WasViewerActiveAsync(Guid creatorId, Guid sessionId, Guid viewerId, CancellationToken cancellationToken = default) =>
        Task.FromResult(Activities(creatorId, viewerId).Any(a => a.StreamSessionId == sessionId));

    public Task<bool> WasViewerEventObservedAsync(Guid creatorId, Guid sessionId, Guid viewerId, ChatEventType eventType, CancellationToken cancellationToken = default) =>
        Task.FromResult(Activities(creatorId, viewerId).Any(a => a.StreamSessionId == sessionId && a.EventType == eventType));

    public Task SaveActivityAsync(ViewerSessionActivity activity, CancellationToken cancellationToken = default)
    {
        var viewer = Viewers.First(v => v.CreatorAccountId == activity.CreatorAccountId && v.Id == activity.ViewerProfileId);
        // Saving an activity id that is already stored keeps a single copy.
        if (!viewer.Activities.Any(a => a.Id == activity.Id)) viewer.Activities.Add(activity);
        return Task.CompletedTask;
    }

    public Task<DateTimeOffset?> GetLastCardDisplayedAtAsync(Guid creatorId, Guid viewerId, CancellationToken cancellationToken = default) =>
        Task.FromResult(Activities(creatorId, viewerId).Where(a => a.CardDisplayed).Max(a => (DateTimeOffset?)a.OccurredAt));

    public Task<bool> WasCardDisplayedAsync(Guid creatorId, Guid sessionId, Guid viewerId, CancellationToken cancellationToken = default) =>
        Task.FromResult(Activities(creatorId, viewerId).Any(a => a.StreamSessionId == sessionId && a.CardDisplayed));
}

/// <summary>The memory-intelligence settings a caller keeps: what was saved is loaded.</summary>
internal sealed class SettingsStore : IMemoryIntelligenceSettingsStore
{
    private MemoryIntelligenceSettings settings = new();
    /// <summary>
    /// Load hands back the very instance last saved, so changes made to it are visible to later
    /// loads.
    /// </summary>
    public Task<MemoryIntelligenceSettings> LoadAsync(CancellationToken cancellationToken = default) => Task.FromResult(settings);
    public Task SaveAsync(MemoryIntelligenceSettings value, CancellationToken cancellationToken = default) { settings = value; return Task.CompletedTask; }
}

/// <summary>The creator's own accounts, as the caller hands them in.</summary>
internal sealed class CreatorStore(CreatorIdentity? identity = null) : ICreatorIdentityStore
{
    /// <summary>
    /// Fixed at construction; tests change this instance, for example by registering creator
    /// accounts.
    /// </summary>
    public CreatorIdentity Identity { get; } = identity ?? new();
    public Task<CreatorIdentity> LoadAsync(CancellationToken cancellationToken = default) => Task.FromResult(Identity);
}

/// <summary>The clock a test sets; a timer moves it on by its delay and fires at once.</summary>
internal sealed class TestClock(DateTimeOffset now) : TimeProvider
{
    public DateTimeOffset Now { get; set; } = now;
    public override DateTimeOffset GetUtcNow() => Now;

    public override ITimer CreateTimer(TimerCallback callback, object? state, TimeSpan dueTime, TimeSpan period)
    {
        // The clock jumps forward by the due time before the callback is queued; the period is
        // ignored, so each timer fires once.
        Now += dueTime;
        // The callback runs on the thread pool, so it may run alongside the test rather than
        // inside this call.
        ThreadPool.QueueUserWorkItem(_ => callback(state));
        return new Fired();
    }

    private sealed class Fired : ITimer
    {
        /// <summary>
        /// Change reports failure and Dispose does nothing, so a timer from this clock can be
        /// neither rescheduled nor cancelled.
        /// </summary>
        public bool Change(TimeSpan dueTime, TimeSpan period) => false;
        public void Dispose() { }
        public ValueTask DisposeAsync() => default;
    }
}
