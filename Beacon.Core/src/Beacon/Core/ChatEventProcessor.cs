/*
 * Processes one incoming live event for a creator's stream session and turns it into a stored
 * viewer activity plus a card decision. Events first pass a settings check and an in-memory
 * duplicate filter, and some are turned away with an early result. The rest resolve or create a
 * viewer profile, update its counters, and run memory extraction on non-creator comments. The
 * profile is then reloaded and passed to the card policy, and the activity row is saved after that
 * decision. The duplicate map is the only state kept between calls, and it is per instance and
 * safe for concurrent callers.
 */
using System.Collections.Concurrent;

namespace Beacon.Core;

public sealed class ChatEventProcessor : IChatEventProcessor
{
    /// <summary>
    /// Duplicate keys older than this are pruned on each check, so the same event arriving more
    /// than two minutes after its first arrival is accepted again.
    /// </summary>
    private static readonly TimeSpan DeduplicationWindow = TimeSpan.FromMinutes(2);
    private IBeaconRepository _repository;
    private IMemoryWorkflowService _memoryWorkflow;
    private IMemoryExtractionService _extractionService;
    private IMemoryIntelligenceSettingsStore _memorySettingsStore;
    private IViewerCardPolicy _cardPolicy;
    private ICreatorIdentityStore? _identities;
    private IMemoryRecallService? _recall;
    /// <summary>
    /// Maps a duplicate key to the time it was first seen. Entries are never refreshed, so the
    /// window counts from the first arrival.
    /// </summary>
    private readonly ConcurrentDictionary<string, DateTimeOffset> _recentEvents;

    public ChatEventProcessor(
        IBeaconRepository repository,
        IMemoryWorkflowService memoryWorkflow,
        IMemoryExtractionService extractionService,
        IMemoryIntelligenceSettingsStore memorySettingsStore,
        IViewerCardPolicy cardPolicy,
        ICreatorIdentityStore? identities = null,
        IMemoryRecallService? recall = null)
    {
        _repository = repository;
        _memoryWorkflow = memoryWorkflow;
        _extractionService = extractionService;
        _memorySettingsStore = memorySettingsStore;
        _cardPolicy = cardPolicy;
        _identities = identities;
        _recall = recall;
        // Ordinal comparison keeps keys that differ only in case, such as usernames or messages,
        // as distinct events.
        _recentEvents = new ConcurrentDictionary<string, DateTimeOffset>(StringComparer.Ordinal);
    }

    /// <summary>
    /// Wraps a bare detector in the adapter and a settings store that always yields default
    /// settings. No identity store or recall service is passed, so the creator check and recall are
    /// both off.
    /// </summary>
    public ChatEventProcessor(
        IBeaconRepository repository,
        IMemoryWorkflowService memoryWorkflow,
        IMemorySuggestionDetector detector,
        IViewerCardPolicy cardPolicy)
        : this(repository, memoryWorkflow, new LegacyDetectorAdapter(detector), new DefaultMemorySettingsStore(), cardPolicy)
    {
    }

    /// <summary>Compatibility fallback for callers/tests that only implement the deterministic <see cref="IMemorySuggestionDetector"/>.</summary>
    private sealed class LegacyDetectorAdapter(IMemorySuggestionDetector detector) : IMemoryExtractionService
    {
        public Task<IReadOnlyList<MemoryCandidate>> ExtractAsync(MemoryExtractionContext context, MemoryIntelligenceSettings settings, CancellationToken cancellationToken = default)
        {
            // The wrapped detector is synchronous, so cancellation is checked once, before it
            // runs.
            cancellationToken.ThrowIfCancellationRequested();
            // The context is rebuilt as a comment event from the viewer's stored identity. Prior
            // messages, memories and suggestions in the context are not passed to the detector.
            var draft = detector.Detect(new ChatEvent(
                context.Viewer.StablePlatformViewerId,
                context.Viewer.Username,
                context.Viewer.DisplayName,
                ChatEventType.Comment,
                context.CurrentMessage,
                context.CurrentTimestamp));
            // A null draft becomes an empty list; otherwise the single draft becomes one candidate
            // with normal sensitivity.
            IReadOnlyList<MemoryCandidate> candidates = draft is null ? [] : [new MemoryCandidate(draft.Category, draft.Summary, draft.Details, draft.SourceMessage, draft.Confidence, draft.Confidence, SensitivityLevel.Normal, null, null, false, "Detected by the deterministic fallback.")];
            return Task.FromResult(candidates);
        }
    }

    private sealed class DefaultMemorySettingsStore : IMemoryIntelligenceSettingsStore
    {
        /// <summary>
        /// Each load returns a fresh default settings object, and saves are discarded, so nothing
        /// persists between calls.
        /// </summary>
        public Task<MemoryIntelligenceSettings> LoadAsync(CancellationToken cancellationToken = default) => Task.FromResult(new MemoryIntelligenceSettings());
        public Task SaveAsync(MemoryIntelligenceSettings settings, CancellationToken cancellationToken = default) => Task.CompletedTask;
    }

    public async Task<ChatProcessingResult> ProcessAsync(
        Guid creatorId,
        Guid sessionId,
        ChatEvent chatEvent,
        TikFinitySettings settings,
        TimeSpan cardCooldown,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Early exits run in a fixed order: type filter, duplicate filter, missing join identity,
        // then join tracking. The duplicate filter records the key even if a later check rejects
        // the event.
        if (!settings.IsEnabled(chatEvent.Type))
            return Early(chatEvent, sessionId, true, "Not shown: event type is disabled by WelriTia settings.");

        if (IsDuplicate(creatorId, sessionId, chatEvent))
            return Early(chatEvent, sessionId, true, "Not shown: duplicate incoming event.");

        var existingIdentity = await _repository.FindIdentityAsync(creatorId, chatEvent.Platform, chatEvent.StableViewerId, chatEvent.Username, cancellationToken);
        var existing = existingIdentity is null ? null : await _repository.GetViewerAsync(creatorId, existingIdentity.ViewerProfileId, cancellationToken);
        // Only a join from an unknown viewer is rejected here. A join with neither id nor username
        // from a known viewer continues normally.
        if (existing is null && chatEvent.Type == ChatEventType.Joined && string.IsNullOrWhiteSpace(chatEvent.StableViewerId) && string.IsNullOrWhiteSpace(chatEvent.Username))
            return Early(chatEvent, sessionId, true, "Not shown: join did not include a stable id or username.");
        // The false flag marks this join as not ignored: it may appear in live activity, but no
        // profile is created for it.
        if (existing is null && chatEvent.Type == ChatEventType.Joined && !settings.TrackJoins)
            return Early(chatEvent, sessionId, false, "Join shown in Live Activity; viewer profile tracking is disabled.");
        bool isFirstOccurrence = existing is null;
        var viewer = existing;

        if (viewer is null)
        {
            // Without a username or display name, no profile can be named. The check also lets
            // FirstNonEmpty below always return a trimmed, non-blank value.
            if (string.IsNullOrWhiteSpace(chatEvent.Username) && string.IsNullOrWhiteSpace(chatEvent.DisplayName))
                return Early(chatEvent, sessionId, true, "Not shown: event did not include a usable viewer identity.");

            // Username prefers the event username and falls back to the display name. For example,
            // username "" and display name " Sam " gives "Sam".
            var username = FirstNonEmpty(chatEvent.Username, chatEvent.DisplayName);
            viewer = new ViewerProfile
            {
                CreatorAccountId = creatorId,
                Platform = chatEvent.Platform,
                StablePlatformViewerId = StableIdentity(chatEvent, username),
                Username = username,
                DisplayName = FirstNonEmpty(chatEvent.DisplayName, username),
                AvatarUrl = chatEvent.AvatarUrl,
                FirstSeenAt = chatEvent.OccurredAt,
                LastSeenAt = chatEvent.OccurredAt,
                TotalSessionsSeen = 1,
                TotalCommentsObserved = chatEvent.Type == ChatEventType.Comment ? 1 : 0
            };
            viewer = await _repository.CreateViewerAsync(viewer, cancellationToken);
        }
        else
        {
            var match = existingIdentity;
            // This is checked before this event's activity is saved, so only the viewer's first
            // event in a session raises TotalSessionsSeen.
            var alreadyActive = await _repository.WasViewerActiveAsync(creatorId, sessionId, viewer.Id, cancellationToken);
            // existingIdentity is non-null in this branch, because the profile was only loaded
            // after an identity was found. That makes the null-forgiving use below hold.
            var identityForEvent = viewer.Identities.FirstOrDefault(x => x.Id == match?.IdentityId);
            // If the matched identity is not among the profile's identities, the event counts as
            // primary only when its platform and exact stable id equal the profile's. A listed
            // identity counts as primary only when it has no LinkedAt, so linked accounts never
            // rename the profile.
            var isPrimaryIdentity = identityForEvent is null
                ? viewer.Platform == chatEvent.Platform && string.Equals(viewer.StablePlatformViewerId, chatEvent.StableViewerId, StringComparison.Ordinal)
                : identityForEvent.LinkedAt is null;
            if (isPrimaryIdentity)
            {
                // Blank fields never overwrite stored values; non-blank ones are trimmed before
                // storing.
                if (!string.IsNullOrWhiteSpace(chatEvent.Username))
                    viewer.Username = chatEvent.Username.Trim();
                if (!string.IsNullOrWhiteSpace(chatEvent.DisplayName))
                    viewer.DisplayName = chatEvent.DisplayName.Trim();
                if (!string.IsNullOrWhiteSpace(chatEvent.AvatarUrl))
                    viewer.AvatarUrl = chatEvent.AvatarUrl.Trim();
            }

            viewer.LastSeenAt = chatEvent.OccurredAt;
            if (!alreadyActive)
                viewer.TotalSessionsSeen++;
            if (chatEvent.Type == ChatEventType.Comment)
                viewer.TotalCommentsObserved++;

            await _repository.UpdateViewerIdentityAsync(viewer, cancellationToken);
            await _repository.TouchIdentityAsync(creatorId, match!.IdentityId, chatEvent.StableViewerId, chatEvent.Username, chatEvent.DisplayName, chatEvent.AvatarUrl, chatEvent.OccurredAt, cancellationToken);
        }

        var creator = _identities is null ? null : await _identities.LoadAsync(cancellationToken);
        // A missing identity store or a null creator record both give false, so every event is
        // then treated as coming from a viewer.
        var isCreator = creator?.Matches(chatEvent.Platform, chatEvent.StableViewerId, chatEvent.Username) == true;
        var suggestions = new List<MemorySuggestion>();
        if (!isCreator && chatEvent.Type == ChatEventType.Comment && !string.IsNullOrWhiteSpace(chatEvent.Message))
        {
            // Reload the profile so approved memories and the 12 most recent comments are current
            // before extraction.
            viewer = await _repository.GetViewerAsync(creatorId, viewer.Id, cancellationToken) ?? viewer;
            var settingsForExtraction = await _memorySettingsStore.LoadAsync(cancellationToken);
            // Ordering ascending and then taking the last 12 keeps the newest comments in
            // chronological order. The current event's activity is not saved yet, so it is not
            // among them.
            var prior = viewer.Activities.Where(x => x.EventType == ChatEventType.Comment && !string.IsNullOrWhiteSpace(x.Message)).OrderBy(x => x.OccurredAt).TakeLast(12).ToArray();
            var context = new MemoryExtractionContext(viewer, chatEvent.Message, prior.Select(x => x.Message).ToArray(), viewer.Memories, viewer.Suggestions, chatEvent.OccurredAt, sessionId, null, prior.Select(x => new ViewerMessage(x.Message, x.OccurredAt)).ToArray());
            var extracted = await _extractionService.ExtractAsync(context, settingsForExtraction, cancellationToken);
            // Candidates are turned into suggestions one at a time. A null result from the
            // workflow is dropped, so the suggestion count can be lower than the candidate count.
            foreach (var candidate in extracted)
            {
                var suggestion = await _memoryWorkflow.CreateAutomatedCandidateSuggestionAsync(creatorId, viewer.Id, candidate, cancellationToken);
                if (suggestion is not null) suggestions.Add(suggestion);
            }
        }

        // Reloading here lets the card policy see suggestions created just above and the counters
        // updated earlier.
        viewer = await _repository.GetViewerAsync(creatorId, viewer.Id, cancellationToken) ?? viewer;
        var decision = await _cardPolicy.EvaluateAsync(
            creatorId,
            sessionId,
            viewer,
            chatEvent.Type,
            isFirstOccurrence,
            settings.ShowJoinCardsWithMemories,
            settings.ShowAllReturningJoins,
            cardCooldown,
            cancellationToken);

        ViewerCardDecision cardDecision;
        // The activity row starts with CardDisplayed false; nothing in this method sets it to
        // true.
        var sessionActivity = new ViewerSessionActivity
        {
            CreatorAccountId = creatorId,
            StreamSessionId = sessionId,
            ViewerProfileId = viewer.Id,
            OccurredAt = chatEvent.OccurredAt,
            EventType = chatEvent.Type,
            Message = chatEvent.Message,
            CardDisplayed = false,
            Platform = chatEvent.Platform,
            ProviderEventId = ValidProviderId(chatEvent.EventId),
            LikeQuantity = chatEvent.Type == ChatEventType.Like ? Math.Max(0, chatEvent.Metadata?.LikeCount ?? 0) : 0,
            GiftQuantity = chatEvent.Type == ChatEventType.Gift ? Math.Max(1, chatEvent.Metadata?.RepeatCount ?? 1) : 0,
            GiftId = chatEvent.Metadata?.GiftId,
            GiftName = chatEvent.Metadata?.GiftName,
            GiftDiamondValue = chatEvent.Metadata?.DiamondCount is { } diamonds && diamonds >= 0 ? chatEvent.Metadata.DiamondCount : null,
            GiftGroupId = chatEvent.Metadata?.GiftType is null or 1 ? ValidProviderId(chatEvent.Metadata?.GiftGroupId) : null,
            GiftRepeatEnd = chatEvent.Metadata?.GiftType is null or 1 ? chatEvent.Metadata?.RepeatEnd : true
        };
        cardDecision = decision;
        await _repository.SaveActivityAsync(sessionActivity, cancellationToken);
        // The Id guard stops the activity being appended twice when the reloaded profile already
        // holds it.
        if (!viewer.Activities.Any(x => x.Id == sessionActivity.Id))
            viewer.Activities.Add(sessionActivity);

        // The two delivery fields start as "Not attempted"; this method makes no delivery.
        var diagnostics = new ViewerCardDiagnostics(
            chatEvent.Type,
            chatEvent.StableViewerId,
            chatEvent.Username,
            isFirstOccurrence,
            viewer.Id,
            sessionId,
            cardDecision.IsFirstComment,
            cardDecision.HasApprovedMemories,
            cardDecision.HasUnresolvedReminder,
            cardDecision.LastCardShownAt,
            cardDecision.CooldownRemaining,
            cardDecision.ShouldQueue,
            cardDecision.Reason,
            "Not attempted",
            "Not attempted");

        // Recall is skipped for the creator and when no recall service was supplied.
        var recall = isCreator ? null : _recall?.Recall(viewer, chatEvent, false);
        return new ChatProcessingResult(
            chatEvent,
            false,
            viewer,
            cardDecision.ShouldQueue,
            suggestions.Count > 0,
            isFirstOccurrence ? "Created a local viewer profile from meaningful activity." : Describe(chatEvent),
            cardDecision.Reason,
            suggestions.FirstOrDefault()?.Id,
            sessionActivity.Id,
            diagnostics,
            recall,
            isCreator);
    }

    /// <summary>
    /// Returns true only when an equivalent key is already held within the window. Calling it also
    /// records the key, so the first sighting returns false and later ones return true.
    /// </summary>
    private bool IsDuplicate(Guid creatorId, Guid sessionId, ChatEvent chatEvent)
    {
        var providerEventId = ValidProviderId(chatEvent.EventId);
        var giftGroupId = ValidProviderId(chatEvent.Metadata?.GiftGroupId);
        // Likes without a provider id are never treated as duplicates, and neither are gifts
        // lacking both a provider id and a group id, so repeated bursts all count.
        if (providerEventId is null && (chatEvent.Type == ChatEventType.Like || (chatEvent.Type == ChatEventType.Gift && giftGroupId is null)))
            return false;
        var now = DateTimeOffset.UtcNow;
        // Pruning runs on every call. Enumerating a ConcurrentDictionary while removing from it is
        // allowed and does not throw.
        foreach (var item in _recentEvents)
        {
            if (now - item.Value > DeduplicationWindow)
                _recentEvents.TryRemove(item.Key, out _);
        }

        // Without a provider id, the key uses raw type, viewer, message and a two-second time
        // bucket. For example, OccurredAt values of 10,001 ms and 11,999 ms both fall in bucket 5
        // and collide.
        var eventPart = providerEventId is null
            ? $"fallback:{chatEvent.RawEventType}|{chatEvent.StableViewerId}|{chatEvent.Username}|{chatEvent.Message}|{chatEvent.OccurredAt.ToUnixTimeMilliseconds() / 2_000}"
            : $"id:{providerEventId}";
        // Gift keys add gift id, group id, repeat count and end flag. A streak update with a
        // higher repeat count therefore passes even when it shares the provider event id.
        if (chatEvent.Type == ChatEventType.Gift)
            eventPart += $"|{chatEvent.Metadata?.GiftId}|{chatEvent.Metadata?.GiftGroupId}|{chatEvent.Metadata?.RepeatCount}|{chatEvent.Metadata?.RepeatEnd}";
        var key = $"{creatorId}|{sessionId}|{chatEvent.Platform}|{chatEvent.Type}|{chatEvent.StableViewerId}|{eventPart}";
        return !_recentEvents.TryAdd(key, now);
    }

    private static string? ValidProviderId(string? value)
        => string.IsNullOrWhiteSpace(value) || string.Equals(value.Trim(), "0", StringComparison.Ordinal) ? null : value.Trim();

    private static string StableIdentity(ChatEvent chatEvent, string username) =>
        string.IsNullOrWhiteSpace(chatEvent.StableViewerId) ? $"username:{username.Trim().ToLowerInvariant()}" : chatEvent.StableViewerId.Trim();

    private static string FirstNonEmpty(string? first, string? second)
        => string.IsNullOrWhiteSpace(first) ? second?.Trim() ?? "Unknown viewer" : first.Trim();

    private static string Describe(ChatEvent chatEvent) => chatEvent.Type switch
    {
        ChatEventType.Comment => "Chat message processed.",
        ChatEventType.Joined => "Returning viewer join processed.",
        ChatEventType.Follow => "Follow processed.",
        ChatEventType.Share => "Share processed.",
        ChatEventType.Gift => "Gift processed" + (chatEvent.Metadata?.RepeatCount > 1 ? $" ×{chatEvent.Metadata.RepeatCount}" : string.Empty) + ".",
        ChatEventType.Subscription => "Subscription processed.",
        ChatEventType.TreasureChest => "Treasure chest processed.",
        _ => "Event processed."
    };

    /// <summary>
    /// Builds a result with no viewer, no card, no suggestion and no activity id. The reason fills
    /// both the description and the card reason.
    /// </summary>
    private static ChatProcessingResult Early(ChatEvent chatEvent, Guid sessionId, bool ignored, string reason)
    {
        var diagnostics = new ViewerCardDiagnostics(
            chatEvent.Type,
            chatEvent.StableViewerId,
            chatEvent.Username,
            false,
            null,
            sessionId,
            false,
            false,
            false,
            null,
            TimeSpan.Zero,
            false,
            reason,
            "Not attempted",
            "Not attempted");

        return new ChatProcessingResult(
            chatEvent,
            ignored,
            null,
            false,
            false,
            reason,
            reason,
            null,
            null,
            diagnostics,
            null,
            false);
    }
}
