namespace Beacon.Core;

/// <summary>
/// A narrow context the interpreter may choose from when interpreting
/// a message. It carries only the memory id and a one-line summary.
/// </summary>
public sealed record InterpretationCandidate(Guid MemoryId, string Summary);

/// <summary>
/// The message, its time context and the candidate memories handed to an
/// interpretation provider.
/// </summary>
public sealed record MemoryInterpretationRequest(
    MemoryInterpretationTask Task,
    string Message,
    DateTimeOffset SourceInstant,
    string? TimeZoneId,
    IReadOnlyList<InterpretationCandidate> Candidates)
{
    /// <summary>
    /// Upper bounds for what a request should carry: at most five candidates and 500 message
    /// characters.
    /// </summary>
    public const int MaximumCandidates = 5;
    public const int MaximumMessageLength = 500;
}
