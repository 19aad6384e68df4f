namespace Beacon.Core;

public sealed class MemoryEligibilityService : IMemoryEligibility
{
    public static MemoryEligibilityService Deterministic { get; } = new();

    /// <summary>
    /// Stateless pass-through to the gate, so the shared Deterministic instance can be reused.
    /// </summary>
    public MemoryEligibilityDecision Evaluate(string text, bool usesRecentContext = false) =>
        MemoryEligibilityGate.Evaluate(text, usesRecentContext);
}
