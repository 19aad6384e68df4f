namespace Beacon.Core;

/// <summary>
/// The proposition an utterance commits to, whether it is a reliable assertion, a weak negative or
/// hypothetical, whether it leans on an unresolved reference, and why.
/// </summary>
public sealed record MemoryPropositionReading(string Assertion, bool IsReliableAssertion, bool IsWeakNegative, bool HasUnresolvedReference, string Reason);
