/*
 * Decides whether a viewer's chat event during a live session should queue an on-screen viewer
 * card, and returns the reason, priority and per-viewer cooldown state. ShouldDisplayAsync wraps
 * EvaluateAsync with fixed settings and a 30-second default cooldown. EvaluateAsync applies gates
 * in order: the viewer must belong to the creator and must not be the creator's own account. It
 * then rejects any viewer already shown a card in this session. After that, first comments and
 * first joins or interactions follow separate rules. A running cooldown doesn't block a card; the
 * remaining time is reported alongside it.
 */
namespace Beacon.Core;

/// <summary>Source-of-truth gatekeeper for privacy-conscious in-LIVE viewer cards.</summary>
public sealed class ViewerCardPolicy(IBeaconRepository repository, ICreatorIdentityStore? identities = null) : IViewerCardPolicy
{
    private IBeaconRepository repository = repository;
    private ICreatorIdentityStore? identities = identities;
    /// <summary>
    /// Treats the viewer as not new, lets approved memories justify join cards, and doesn't show
    /// every returning join.
    /// </summary>
    public async Task<bool> ShouldDisplayAsync(
        Guid creatorId,
        Guid sessionId,
        ViewerProfile viewer,
        ChatEventType eventType,
        TimeSpan? cooldown = null,
        CancellationToken cancellationToken = default) =>
        (await EvaluateAsync(
            creatorId,
            sessionId,
            viewer,
            eventType,
            isNewViewer: false,
            showJoinCardsWithMemories: true,
            showAllReturningJoins: false,
            cooldown: cooldown ?? TimeSpan.FromSeconds(30),
            cancellationToken)).ShouldQueue;

    public async Task<ViewerCardDecision> EvaluateAsync(
        Guid creatorId,
        Guid sessionId,
        ViewerProfile viewer,
        ChatEventType eventType,
        bool isNewViewer,
        bool showJoinCardsWithMemories,
        bool showAllReturningJoins,
        TimeSpan cooldown,
        CancellationToken cancellationToken = default)
    {
        // This check runs before any repository call; these early rejections carry zeroed context
        // because nothing has been computed yet.
        if (viewer.CreatorAccountId != creatorId) return new ViewerCardDecision(false, "Not shown: viewer does not belong to the active creator.", ViewerCardPriority.Preview, TimeSpan.Zero, false, false, false, null, TimeSpan.Zero);
        if (await IsCreatorsOwnAccountAsync(viewer, cancellationToken))
        {
            return new ViewerCardDecision(false, "Not shown: this is the creator's own account.", ViewerCardPriority.Preview, TimeSpan.Zero, false, false, false, null, TimeSpan.Zero);
        }
        // True only for a comment event when the repository has no comment from this viewer in the
        // session yet.
        var isFirstComment = eventType == ChatEventType.Comment && !await repository.WasViewerEventObservedAsync(creatorId, sessionId, viewer.Id, ChatEventType.Comment, cancellationToken);
        var eventAlreadyObserved = await repository.WasViewerEventObservedAsync(creatorId, sessionId, viewer.Id, eventType, cancellationToken);
        var viewerAlreadyActive = await repository.WasViewerActiveAsync(creatorId, sessionId, viewer.Id, cancellationToken);
        // A favorite counts as VIP, and only memories passing IsMeaningful count as approved
        // context.
        var hasApprovedMemories = viewer.Memories.Any(IsMeaningful); var hasUnresolvedReminder = viewer.Reminders.Any(x => !x.IsResolved); var isVip = viewer.IsFavorite;
        // A viewer last active 31 days ago counts as returning after a long absence; a viewer with
        // no recorded activity does not.
        var lastActivity = viewer.Activities.OrderByDescending(x => x.OccurredAt).FirstOrDefault()?.OccurredAt; var isReturningAfterLongAbsence = lastActivity.HasValue && DateTimeOffset.UtcNow - lastActivity.Value >= TimeSpan.FromDays(30);
        // A viewer never shown a card gets elapsed equal to the cooldown, so remaining is zero;
        // with a 30s cooldown and a card shown 12s ago, remaining is 18s.
        var lastShownAt = await repository.GetLastCardDisplayedAtAsync(creatorId, viewer.Id, cancellationToken); var elapsed = !lastShownAt.HasValue ? cooldown : DateTimeOffset.UtcNow - lastShownAt.Value; var remaining = lastShownAt.HasValue && elapsed < cooldown ? cooldown - elapsed : TimeSpan.Zero;
        // One automatic card per viewer per session, whatever the event.
        if (await repository.WasCardDisplayedAsync(creatorId, sessionId, viewer.Id, cancellationToken)) return Reject("Not shown: this person already surfaced automatically in the active LIVE.");
        if (eventType == ChatEventType.Comment)
        {
            // The cooldown never rejects a first comment; it only changes the reason text and the
            // reported delay.
            if (!isFirstComment) return Reject("Not shown: repeated chat from this viewer in the active session.");
            // Priority order: an unresolved reminder first, then a new viewer, then a returning
            // viewer.
            var priority = hasUnresolvedReminder ? ViewerCardPriority.UnresolvedReminder : isNewViewer ? ViewerCardPriority.NewViewerFirstComment : ViewerCardPriority.ReturningViewerFirstComment;
            // Remaining seconds are rounded up, so 17.2s reads as "18s".
            var reason = remaining > TimeSpan.Zero ? $"Queued: first chat this session; per-viewer cooldown has {Math.Ceiling(remaining.TotalSeconds)}s remaining."
                : isNewViewer ? "Queued: first chat this session from a new viewer." : "Queued: first chat this session from a returning viewer.";
            return new ViewerCardDecision(true, reason, priority, remaining, true, hasApprovedMemories, hasUnresolvedReminder, lastShownAt, remaining);
        }
        var isJoin = eventType == ChatEventType.Joined; var isInteraction = eventType is ChatEventType.Follow or ChatEventType.Gift or ChatEventType.Share or ChatEventType.Subscription;
        // Event types other than comment, join, follow, gift, share and subscription never produce
        // a card.
        if (!isJoin && !isInteraction) return Reject("Not shown: this event type does not trigger viewer cards.");
        // A join or interaction only counts when the viewer hasn't been active and this event type
        // hasn't been seen in the session.
        if (viewerAlreadyActive || eventAlreadyObserved) return Reject(isJoin ? "Not shown: join card was already considered for this person in the active LIVE." : "Not shown: this was not the person's first reliable activity in the active LIVE.");
        // New viewers get cards only for a first comment, never for joins or interactions.
        if (isNewViewer) return Reject(isJoin ? "Not shown: join had no existing viewer context." : "Not shown: first activity had no existing viewer context.");
        // At least one reason must hold; approved memories count only when
        // showJoinCardsWithMemories is set, and showAllReturningJoins lets any returning viewer
        // through.
        if (!hasUnresolvedReminder && !(showJoinCardsWithMemories && hasApprovedMemories) && !isVip && !isReturningAfterLongAbsence && !showAllReturningJoins) return Reject(isJoin ? "Not shown: join had no reminder, meaningful approved context, VIP status, milestone, or long absence." : "Not shown: first activity had no reminder, meaningful approved context, VIP status, milestone, or long absence.");
        var activityPriority = hasUnresolvedReminder ? ViewerCardPriority.UnresolvedReminder : ViewerCardPriority.ContextualJoin; var event_ = eventType switch { ChatEventType.Gift => "gift", ChatEventType.Follow => "follow", ChatEventType.Share => "share", ChatEventType.Subscription => "subscription", _ => "activity" };
        // The reason follows a fixed order: cooldown, then reminder, VIP, long absence, memories
        // and, last, the creator setting.
        var reason_ = isJoin ? remaining > TimeSpan.Zero ? $"Queued: contextual join; per-viewer cooldown has {Math.Ceiling(remaining.TotalSeconds)}s remaining." : hasUnresolvedReminder ? "Queued: returning join with an unresolved reminder." : isVip ? "Queued: VIP viewer joined." : isReturningAfterLongAbsence ? "Queued: viewer returned after a long absence." : hasApprovedMemories ? "Queued: returning join with approved memories." : "Queued: returning join enabled by creator setting."
            : remaining > TimeSpan.Zero ? $"Queued: first {event_} activity this LIVE; per-viewer cooldown has {Math.Ceiling(remaining.TotalSeconds)}s remaining." : hasUnresolvedReminder ? $"Queued: first {event_} activity this LIVE with an unresolved reminder." : isVip ? $"Queued: first {event_} activity this LIVE from a VIP viewer." : isReturningAfterLongAbsence ? $"Queued: first {event_} activity this LIVE from someone back after a long absence." : hasApprovedMemories ? $"Queued: first {event_} activity this LIVE with approved memories." : $"Queued: first {event_} activity this LIVE for a returning viewer.";
        return new ViewerCardDecision(true, reason_, activityPriority, remaining, false, hasApprovedMemories, hasUnresolvedReminder, lastShownAt, remaining);

        // This local function captures the values computed above, so later rejections still report
        // the first-comment, memory, reminder and cooldown context.
        ViewerCardDecision Reject(string reason) => new(false, reason, ViewerCardPriority.Preview, TimeSpan.Zero, isFirstComment, hasApprovedMemories, hasUnresolvedReminder, lastShownAt, remaining);
    }

    private async Task<bool> IsCreatorsOwnAccountAsync(ViewerProfile viewer, CancellationToken cancellationToken)
    {
        // Without an identity store, no viewer is treated as the creator.
        if (identities is null) return false;
        var identity = await identities.LoadAsync(cancellationToken);
        // The profile's primary platform id is matched without a username, while linked identities
        // are also matched by username.
        return identity.Matches(viewer.Platform, viewer.StablePlatformViewerId, null) ||
            viewer.Identities.Any(account => identity.Matches(account.Platform, account.StablePlatformViewerId, account.Username));
    }
    /// <summary>
    /// Memories in the Other category count only with a follow-up date or approval within 90 days,
    /// so an Other memory approved 100 days ago with no follow-up is ignored.
    /// </summary>
    private static bool IsMeaningful(ViewerMemory memory) { var now = DateTimeOffset.UtcNow; return !memory.IsArchived && memory.LifecycleState == MemoryLifecycleState.Active && (memory.ExpiresAt is null || memory.ExpiresAt > now) && (memory.Category != MemoryCategory.Other || memory.FollowUpAt is not null || memory.ApprovedAt >= now.AddDays(-90)); }
}
