/*
 * Turns detected memory candidates into pending suggestions that a creator can review, and carries
 * out the review actions: accept, deny and snooze. It also records categories a creator no longer
 * wants proposed for a viewer. The three create entry points all funnel into
 * PersistCandidateAsync. That method reloads the viewer, applies the opt-out, suppression and
 * sensitivity gates, and expires any stale pending proposals named by the candidate. It then
 * stores the new suggestion and retires proposals from a message the candidate continues. The
 * suppressed categories live on the viewer as one comma-separated string, which
 * SuppressCategoryAsync writes and IsSuppressed reads.
 */
namespace Beacon.Core;

/// <summary>Converts reviewable memory proposals into acceptable suggestions while enforcing consent rules.</summary>
public sealed class MemoryWorkflowService(IBeaconRepository repository, IMemoryEligibility? eligibility = null) : IMemoryWorkflowService
{
    private readonly IBeaconRepository repository = repository;
    /// <summary>
    /// Set only by the constructor that takes a settings store; it stays null when the primary
    /// constructor is used.
    /// </summary>
    private readonly IMemoryIntelligenceSettingsStore? settingsStore;
    private readonly IMemoryEligibility eligibility = eligibility ?? MemoryEligibilityService.Deterministic;

    /// <summary>
    /// Choose this constructor when acceptance should follow the stored RetainSourceMessages
    /// setting.
    /// </summary>
    public MemoryWorkflowService(IBeaconRepository repository, IMemoryIntelligenceSettingsStore settingsStore, IMemoryEligibility? eligibility = null)
        : this(repository, eligibility) => this.settingsStore = settingsStore;

    /// <summary>
    /// Wraps a plain draft as a candidate with Normal sensitivity and the draft's confidence
    /// supplied in two positions; it goes through the path without the release check.
    /// </summary>
    public async Task<MemorySuggestion?> CreateSuggestionAsync(Guid creatorId, Guid viewerId, MemorySuggestionDraft draft, CancellationToken cancellationToken = default) =>
        await CreateCandidateSuggestionAsync(creatorId, viewerId, new MemoryCandidate(draft.Category, draft.Summary, draft.Details, draft.SourceMessage, draft.Confidence, draft.Confidence, SensitivityLevel.Normal, null, null, false, "Detected by the deterministic fallback."), cancellationToken);

    public async Task<MemorySuggestion?> CreateCandidateSuggestionAsync(Guid creatorId, Guid viewerId, MemoryCandidate candidate, CancellationToken cancellationToken = default) =>
        await PersistCandidateAsync(creatorId, viewerId, candidate, enforceReleaseInvariant: false, cancellationToken);

    /// <summary>
    /// Automated candidates must also pass MemoryCandidateCommitPolicy against the viewer's current
    /// memories before anything is stored.
    /// </summary>
    public async Task<MemorySuggestion?> CreateAutomatedCandidateSuggestionAsync(Guid creatorId, Guid viewerId, MemoryCandidate candidate, CancellationToken cancellationToken = default) =>
        await PersistCandidateAsync(creatorId, viewerId, candidate, enforceReleaseInvariant: true, cancellationToken);

    private async Task<MemorySuggestion?> PersistCandidateAsync(Guid creatorId, Guid viewerId, MemoryCandidate candidate, bool enforceReleaseInvariant, CancellationToken cancellationToken)
    {
        var viewer = await repository.GetViewerAsync(creatorId, viewerId, cancellationToken);
        // These gates run before any withdrawal, so an opted-out viewer, a suppressed category or
        // Blocked sensitivity returns null and leaves stale proposals untouched.
        if (viewer is null || viewer.MemoryOptOut || IsSuppressed(viewer, candidate.Category) || candidate.SensitivityLevel == SensitivityLevel.Blocked) return null;
        // A resolved subject withdraws its pending proposals first: whether the successor is committed or the
        // candidate is rejected, the stale proposal must not strand as a parallel fact in the review queue.
        if (candidate.TransitionPlan is { } plan)
        {
            foreach (var id in plan.WithdrawSuggestionIds)
            {
                // Ids that aren't among the viewer's loaded suggestions are skipped without error.
                if (viewer.Suggestions.FirstOrDefault(x => x.Id == id) is not { } stale) continue;
                // Suggestions in a status that can't be awaiting review keep their resolution;
                // each expired one is saved on its own.
                if (MemoryReviewQueue.CouldBeAwaitingReview(stale.Status)) { stale.Status = SuggestionStatus.Expired; stale.ResolvedAt = DateTimeOffset.UtcNow; await repository.UpdateSuggestionAsync(stale, cancellationToken); }
            }
            // A plan that emits no suggestion has nothing to propose once the withdrawals are done.
            if (!plan.EmitsSuggestion) return null;
        }
        // The release invariant is checked here, at the commit point, against the viewer's current memories
        // before a reviewable proposal is created.
        if (enforceReleaseInvariant && !MemoryCandidateCommitPolicy.Allows(candidate, viewer.Memories, eligibility)) return null;
        // The summary and details are trimmed, and the scores are clamped to 0..1, so a confidence
        // of 1.4 is stored as 1 and -0.2 as 0; DetectedAt falls back to the current time.
        var suggestion = new MemorySuggestion
        {
            CreatorAccountId = creatorId,
            ViewerProfileId = viewerId,
            Category = candidate.Category,
            ProposedSummary = candidate.ProposedSummary.Trim(),
            Details = candidate.ProposedDetails?.Trim(),
            OriginalSourceMessage = candidate.OriginalSourceMessage,
            Confidence = Math.Clamp(candidate.Confidence, 0, 1),
            RelevanceScore = Math.Clamp(candidate.RelevanceScore, 0, 1),
            SensitivityLevel = candidate.SensitivityLevel,
            ExtractionReason = candidate.ExtractionReason,
            FollowUpAt = candidate.FollowUpAt,
            ExpiresAt = candidate.ExpiresAt,
            IsDateInferred = candidate.IsDateInferred,
            RelatedMemoryId = candidate.RelatedMemoryId,
            DetectedAt = candidate.SourceTimestamp ?? DateTimeOffset.UtcNow
        };
        // The new suggestion is stored before older partial proposals are retired.
        await repository.AddSuggestionAsync(suggestion, cancellationToken);
        // A candidate that continues an earlier message supersedes the pending proposals drawn from that message.
        await RetirePartialAsync(viewer, candidate, cancellationToken);
        return suggestion;
    }

    private async Task RetirePartialAsync(ViewerProfile viewer, MemoryCandidate candidate, CancellationToken cancellationToken)
    {
        // Only candidates that name a continued source message retire anything.
        if (candidate.ContinuesSourceMessage is not { } previous) return;
        var now = DateTimeOffset.UtcNow;
        // Source messages are compared trimmed and ignoring case, so " Hi there" matches "hi
        // there"; this check is time-aware, unlike the status-only check used for withdrawals.
        foreach (var stale in viewer.Suggestions.Where(x => MemoryReviewQueue.IsAwaitingReview(x, now) &&
            string.Equals(x.OriginalSourceMessage.Trim(), previous.Trim(), StringComparison.OrdinalIgnoreCase)))
        { stale.Status = SuggestionStatus.Expired; stale.ResolvedAt = now; await repository.UpdateSuggestionAsync(stale, cancellationToken); }
    }
    /// <summary>
    /// Returns null when refused; otherwise the result comes from the repository's accept.
    /// </summary>
    public async Task<ViewerMemory?> AcceptAsync(Guid creatorId, Guid suggestionId, string? editedSummary = null, CancellationToken cancellationToken = default)
    {
        // Review-required claims can never become active profile memory without an explicit edited
        // summary; an unedited approval is refused so no caller can commit one by accident.
        if ((await repository.GetSuggestionAsync(creatorId, suggestionId, cancellationToken))?.SensitivityLevel == SensitivityLevel.ReviewRequired
            && string.IsNullOrWhiteSpace(editedSummary)) return null;
        // With no settings store, source messages are retained; with one, the setting is loaded
        // again on every accept.
        var retain = settingsStore is null || (await settingsStore.LoadAsync(cancellationToken)).RetainSourceMessages;
        return await repository.AcceptSuggestionAsync(creatorId, suggestionId, editedSummary, retain, cancellationToken);
    }

    /// <summary>
    /// Denial is left entirely to the repository.
    /// </summary>
    public async Task DenyAsync(Guid creatorId, Guid suggestionId, CancellationToken cancellationToken = default) => await repository.DenySuggestionAsync(creatorId, suggestionId, cancellationToken);

    public async Task SnoozeAsync(Guid creatorId, Guid suggestionId, DateTimeOffset until, CancellationToken cancellationToken = default)
    {
        var suggestion = await repository.GetSuggestionAsync(creatorId, suggestionId, cancellationToken);
        // Only Pending or Snoozed suggestions can be snoozed, and snoozing again replaces the
        // earlier SnoozedUntil.
        if (suggestion is null || suggestion.Status is not (SuggestionStatus.Pending or SuggestionStatus.Snoozed)) return;
        suggestion.Status = SuggestionStatus.Snoozed;
        suggestion.SnoozedUntil = until;
        await repository.UpdateSuggestionAsync(suggestion, cancellationToken);
    }

    public async Task SuppressCategoryAsync(Guid creatorId, Guid viewerId, MemoryCategory category, CancellationToken cancellationToken = default)
    {
        // Unlike the create path, a missing viewer here throws rather than returning null.
        var viewer = await repository.GetViewerAsync(creatorId, viewerId, cancellationToken) ?? throw new InvalidOperationException("Viewer not found.");
        // Duplicates are removed ignoring case, so "Family" and "family" count once.
        var suppressed = viewer.SuppressedMemoryCategories.Split(',', StringSplitOptions.RemoveEmptyEntries).ToHashSet(StringComparer.OrdinalIgnoreCase);
        suppressed.Add(category.ToString());
        // The list is stored sorted, so "Health,family" plus Family yields "family,Health",
        // keeping the spelling already present.
        viewer.SuppressedMemoryCategories = string.Join(',', suppressed.OrderBy(x => x, StringComparer.OrdinalIgnoreCase));
        await repository.UpdateViewerAsync(viewer, cancellationToken);
    }

    /// <summary>
    /// Parses the same comma format written by SuppressCategoryAsync and compares enum names
    /// ignoring case.
    /// </summary>
    private static bool IsSuppressed(ViewerProfile viewer, MemoryCategory category) => viewer.SuppressedMemoryCategories.Split(',', StringSplitOptions.RemoveEmptyEntries)
        .Any(value => string.Equals(value, category.ToString(), StringComparison.OrdinalIgnoreCase));
}
