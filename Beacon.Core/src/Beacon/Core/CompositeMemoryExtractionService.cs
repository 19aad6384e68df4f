/*
 * Merges local-rule and AI candidates, then rebinds each one to evidence from the current message
 * and rebuilds its category and summary from that evidence. Each candidate is then filtered by
 * eligibility, entailment, settings, suppressed categories, privacy and duplicates, and its
 * confidence and relevance are capped. Candidates are processed from most to least confident, so
 * when two accepted candidates collide, the earlier and stronger one is kept. A viewer who opted
 * out gets nothing, and AI failures leave the local-rule results intact.
 */
namespace Beacon.Core;
public sealed class CompositeMemoryExtractionService(LocalRuleMemoryExtractionService localRules, AiMemoryExtractionService ai, IMemoryDuplicateDetector duplicateDetector) : IMemoryExtractionService {
    public async Task<IReadOnlyList<MemoryCandidate>> ExtractAsync(MemoryExtractionContext context, MemoryIntelligenceSettings settings, CancellationToken cancellationToken = default) {
        if (context.Viewer.MemoryOptOut) return [];
        // Suppressed categories come from a comma-separated setting on the viewer.
        HashSet<MemoryCategory> suppressed = ParseSuppressed(context.Viewer.SuppressedMemoryCategories);
        List<MemoryCandidate> candidates = new(await localRules.ExtractAsync(context, settings, cancellationToken));
        // Any AI failure is swallowed so local candidates still flow through. Only a cancellation
        // actually requested through this token is rethrown.
        try { candidates.AddRange(await ai.ExtractAsync(context, settings, cancellationToken)); }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) { throw; }
        catch { }

        List<MemoryCandidate> accepted = [];
        foreach (MemoryCandidate extractedCandidate in candidates.OrderByDescending(x => x.Confidence).ThenByDescending(x => x.RelevanceScore)) {
            // A follow-up extracted next to an unrelated fact by the model must
            // not inherit the fact's provenance.
            string sourceEvidence = MemorySemanticIntegrity.SourceEvidence(context.CurrentMessage, extractedCandidate.ContinuesSourceMessage ?? extractedCandidate.ReferentSourceMessage);
            MemoryCandidate sourceBound = extractedCandidate with { OriginalSourceMessage = sourceEvidence };
            string analysisEvidence = MemoryReferentResolver.AnalysisEvidence(sourceBound);
            IReadOnlyList<string> proposalEvidence = MemoryThoughtSegmenter.Split(analysisEvidence);
            // When the evidence needs the whole utterance, binding uses all of it. Otherwise
            // binding uses the first thought segment that entails the proposed summary, falling
            // back to the whole evidence.
            bool resolvedReferent = MemorySemanticIntegrity.RequiresWholeUtterance(analysisEvidence);
            // A negative fact is licensed by the single thought that asserts it,
            // not by proposal that happens to echo an unrelated later negation.
            string bindingEvidence = resolvedReferent ? analysisEvidence : proposalEvidence.FirstOrDefault(part => MemorySemanticIntegrity.IsEntailed(extractedCandidate.ProposedSummary, part)) ?? analysisEvidence;
            // Eligibility is judged on the binding evidence, and the flag marks the candidate as
            // continuing an earlier source message.
            MemoryEligibilityDecision eligibilityEvidence = localRules.Eligibility.Evaluate(bindingEvidence, extractedCandidate.ContinuesSourceMessage != null);
            // A plan that emits no suggestion is accepted with only its source rebound, and none
            // of the later filters are applied to it.
            if (extractedCandidate.TransitionPlan is { EmitsSuggestion: false } deterministicPlan) { accepted.Add(extractedCandidate with { OriginalSourceMessage = sourceEvidence }); continue; }
            // A resolved referent is restated as a canonical assertion. Otherwise the model's
            // proposed summary is normalized and used as the evidence for classification.
            string canonicalEvidence = resolvedReferent ? MemorySemanticIntegrity.CanonicalAssertion(analysisEvidence) : extractedCandidate.ProposedSummary;
            canonicalEvidence = LocalRuleMemoryExtractionService.Normalize(canonicalEvidence);
            bool resolvedContinuation = extractedCandidate.ResolvedAntecedent != null;
            bool resolvedFollowUp = extractedCandidate.FollowUpAt != null && MemoryEligibilityGate.IsFollowUpOccasion(analysisEvidence);
            // An ineligible follow-up with an occasion becomes UpcomingEvents. A resolved
            // continuation keeps the model's category, and anything else is reclassified locally,
            // falling back to Other.
            MemoryCategory category = resolvedFollowUp && !eligibilityEvidence.IsUseful ? MemoryCategory.UpcomingEvents : resolvedContinuation ? extractedCandidate.Category : LocalRuleMemoryExtractionService.ClassifyCategory(canonicalEvidence) ?? MemoryCategory.Other;
            // Continuations keep the model's summary. All other candidates get a summary rebuilt
            // from the chosen category and the canonical evidence.
            string summary = resolvedContinuation ? extractedCandidate.ProposedSummary : LocalRuleMemoryExtractionService.BuildSummary(category, canonicalEvidence);
            if (!MemoryCanonicalizer.IsStandalone(summary)) continue;
            // A candidate without its own source timestamp takes the message timestamp, which the
            // duplicate detector's denial window depends on.
            MemoryCandidate candidate = extractedCandidate with { Category = category, ProposedSummary = summary, OriginalSourceMessage = sourceEvidence, SourceTimestamp = extractedCandidate.SourceTimestamp ?? context.CurrentTimestamp };
            MemoryUpdateMatch? editedExtractedCandidate = MemoryUpdateDetector.Detect(candidate, context.ApprovedMemories);
            // An ineligible candidate survives only if it edits an approved memory, carries a
            // transition plan, or is a resolved follow-up.
            if (!eligibilityEvidence.IsUseful && editedExtractedCandidate == null && candidate.TransitionPlan == null && !resolvedFollowUp) continue;
            bool approvedToolResult = candidate.TransitionPlan is { Kind: MemoryTransitionKind.Retraction };
            // Joining the antecedent lets a summary that names the antecedent still be entailed by
            // a message that only refers to it.
            string resolvedEvidence = candidate.ResolvedAntecedent is null ? analysisEvidence : $"{candidate.ResolvedAntecedent} {MemorySemanticIntegrity.CanonicalAssertion(analysisEvidence)}";
            // Retraction plans skip the entailment check; others must be entailed by one
            // segment or by the antecedent-joined evidence.
            if (!approvedToolResult && !proposalEvidence.Any(part => MemorySemanticIntegrity.IsEntailed(candidate.ProposedSummary, part)) && !MemorySemanticIntegrity.IsEntailed(candidate.ProposedSummary, resolvedEvidence)) continue;
            if (!settings.IsAllowed(candidate.Category) || suppressed.Contains(candidate.Category)) continue;
            // A Blocked level from either the classifier or the candidate drops it. ReviewRequired
            // from either drops it only when sensitive handling is set to Block.
            SensitivityLevel privacy = MemoryPrivacyClassifier.Classify(candidate.OriginalSourceMessage); if (privacy == SensitivityLevel.Blocked || candidate.SensitivityLevel == SensitivityLevel.Blocked || ((privacy == SensitivityLevel.ReviewRequired || candidate.SensitivityLevel == SensitivityLevel.ReviewRequired) && settings.SensitiveSuggestionHandling == SensitiveSuggestionHandling.Block)) continue;
            // Sensitivity takes the higher enum value of the two levels. Confidence is capped by
            // the eligibility confidence, or .82 when not useful, and by .88 for resolved
            // referents. For example, .95 with eligibility .90 and a resolved referent becomes
            // .88. Relevance is capped the same way by the utility score.
            MemoryCandidate safe = candidate with { SensitivityLevel = (SensitivityLevel)Math.Max((int)privacy, (int)candidate.SensitivityLevel), Confidence = Math.Min(Math.Min(candidate.Confidence, eligibilityEvidence.IsUseful ? eligibilityEvidence.InterpretationConfidence : .82m), resolvedReferent ? .88m : 1.0m), RelevanceScore = Math.Min(candidate.RelevanceScore, eligibilityEvidence.IsUseful ? eligibilityEvidence.UtilityScore : .82m), ExtractionReason = editedExtractedCandidate?.Reason ?? $"{eligibilityEvidence.Reason} Subject: {MemoryEligibilityGate.DescribeSubject(eligibilityEvidence.SubjectRole)}." };
            MemoryStateTransitionPlan? plan = safe.TransitionPlan;
            // Suggestions that the plan withdraws are left out so they cannot mark their own
            // replacement as a duplicate.
            IReadOnlyList<MemorySuggestion> plannedSuggestions = plan == null ? context.ExistingSuggestions : [.. context.ExistingSuggestions.Where(x => !plan.WithdrawSuggestionIds.Contains(x.Id))];
            // Continuations are compared only with approved memories, not with pending
            // suggestions.
            DuplicateDetectionResult duplicate = safe.ContinuesSourceMessage == null ? duplicateDetector.Detect(safe, context.ApprovedMemories, plannedSuggestions) : duplicateDetector.Detect(safe, context.ApprovedMemories, []);
            // A duplicate is dropped unless the plan updates exactly the memory it matched.
            if (duplicate.Disposition == DuplicateDisposition.Duplicate && (plan?.UpdateMemoryId is not { } updated || duplicate.RelatedMemoryId != updated)) continue;
            safe = safe with { DuplicateDisposition = duplicate.Disposition, RelatedMemoryId = duplicate.RelatedMemoryId };
            // If no duplicate supplied a related memory, the plan's update target is used, then an
            // update-detector match.
            if (safe.RelatedMemoryId is null && plan?.UpdateMemoryId is { } matchedId) safe = safe with { RelatedMemoryId = matchedId, ExtractionReason = plan.Reason };
            if (safe.RelatedMemoryId is null && (editedExtractedCandidate ?? MemoryUpdateDetector.Detect(safe, context.ApprovedMemories)) is { } match) safe = safe with { RelatedMemoryId = match.MemoryId, ExtractionReason = match.Reason };
            // Accepted candidates are turned into pending suggestions with an empty source, so
            // only summary similarity decides within-batch duplicates.
            if (!accepted.Any(x => duplicateDetector.Detect(safe, [], [ToSuggestion(x)]).Disposition == DuplicateDisposition.Duplicate)) accepted.Add(safe);
        }
        return accepted;
    }

    /// <summary>
    /// Names are parsed case-insensitively, and entries that do not name a category are ignored.
    /// </summary>
    private static HashSet<MemoryCategory> ParseSuppressed(string value) => value.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => Enum.TryParse(x, true, out MemoryCategory c) ? c : (MemoryCategory?)null).Where(x => x.HasValue).Select(x => x!.Value).ToHashSet();
    private static MemorySuggestion ToSuggestion(MemoryCandidate value) => new() { Category = value.Category, ProposedSummary = value.ProposedSummary, OriginalSourceMessage = string.Empty, Status = SuggestionStatus.Pending };
}
