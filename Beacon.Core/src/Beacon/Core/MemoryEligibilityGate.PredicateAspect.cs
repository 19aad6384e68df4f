namespace Beacon.Core;

/// <summary>
/// A datum carries its <b>aspects</b> — negation or cessation, and prospective
/// tense — layered on the datum itself rather than baked into the slot name.
/// </summary>
public static partial class MemoryEligibilityGate
{
    /// <summary>
    /// The two aspect dimensions layered on a datum.
    /// </summary>
    /// <param name="IsNegatedOrCeased">Negated / counterfactual / imagined / past-only / ceased aspect.</param>
    /// <param name="IsProspective">Prospective (future-directed) aspect.</param>
    private readonly partial record struct PredicateAspect(bool IsNegatedOrCeased, bool IsProspective);
}
