namespace Beacon.Core;

/// <summary>
/// The canonical evidence-backed decision used both to present and to atomically
/// persist a reviewed memory proposal. It deliberately composes neutral signals
/// rather than an action-verb lexicon: analysis identifies evidence, eligibility
/// classifies utility, update analysis finds the memory a turn revises, and model
/// predictions must be grounded in the exact snapshot under review.
/// </summary>
public static class MemoryCandidateCommitPolicy
{
    public static bool Allows(
        MemoryCandidate candidate,
        IReadOnlyList<ViewerMemory> approvedMemories,
        IMemoryEligibility eligibility)
    {
        if (string.IsNullOrWhiteSpace(candidate.OriginalSourceMessage)) return false;
        var evidence = MemoryReferentResolver.AnalysisEvidence(candidate);
        var decisionParts = MemoryThoughtSegmenter.Split(evidence);
        // When the whole utterance is not required, the first segment that entails the summary
        // decides eligibility, and the full evidence is the fallback when none does.
        var decisionEvidence = MemorySemanticIntegrity.RequiresWholeUtterance(evidence)
            ? evidence
            : decisionParts.FirstOrDefault(part => MemorySemanticIntegrity.IsEntailed(candidate.ProposedSummary, part)) ?? evidence;
        var requestedEligibility = eligibility.Evaluate(decisionEvidence, candidate.ContinuesSourceMessage is not null);
        var update = MemoryUpdateDetector.Detect(candidate, approvedMemories);
        var occasionAt = candidate.FollowUpAt;
        var occasion = occasionAt.HasValue && MemoryEligibilityGate.IsFollowUpOccasion(evidence);
        // A candidate survives only if at least one reason holds: useful content, a revision of an
        // approved memory, a transition plan, or a dated follow-up occasion.
        if (!requestedEligibility.IsUseful && update is null && candidate.TransitionPlan is null && !occasion) return false;
        // The proposed atom is the only thing that can be accepted durably.
        // A nearby fragment must therefore not justify storing a standalone
        // sentence it never said.
        if (!MemoryCanonicalizer.IsStandalone(candidate.ProposedSummary)) return false;
        var antecedent = candidate.ResolvedAntecedent;
        var proposedAssertion = antecedent is null ? evidence : $"{antecedent} {MemorySemanticIntegrity.CanonicalAssertion(evidence)}";
        // Retraction plans skip the entailment check; all other candidates must be
        // entailed by some segment or by the antecedent-prefixed assertion.
        if (candidate.TransitionPlan is not { Kind: MemoryTransitionKind.Retraction } &&
            !decisionParts.Any(part => MemorySemanticIntegrity.IsEntailed(candidate.ProposedSummary, part)) &&
            !MemorySemanticIntegrity.IsEntailed(candidate.ProposedSummary, proposedAssertion)) return false;
        var deterministic = LocalRuleMemoryExtractionService.ClassifyCategory(candidate.ProposedSummary);
        // Follow-up occasions bypass the category check, and a summary the local rules cannot
        // classify is accepted under any category.
        return occasion || deterministic is not { } category || category == candidate.Category;
    }
}
