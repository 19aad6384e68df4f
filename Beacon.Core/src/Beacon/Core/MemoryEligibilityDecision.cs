namespace Beacon.Core;

/// <summary>
/// A language-independent eligibility arbiter for one long-term memory candidate.
///
/// Use speech acts, referent evidence, transition structure, confidence and
/// recurrence rather than task-specific wording such as names of actions or
/// objects. The result is intentionally low-cardinality: callers ask one useful
/// question at a time instead of tuning unrelated per-message thresholds.
/// </summary>
public sealed record MemoryEligibilityDecision(
    bool IsUseful,
    MemorySubjectRole SubjectRole,
    decimal UtilityScore,
    decimal InterpretationConfidence,
    string Reason);
