namespace Beacon.Core;

/// <summary>A single relevant memory drawn into Ask Beacon's context, carried over SSE as an {kind:"spark"} frame so the channel page can animate it flying to the Q&amp;A box. The VERBATIM memory plus who/whose/when let the card render exactly as if it lived in MyMemories.</summary>
public sealed record AskWelriTiaResult(
    Guid ViewerId, Guid MemoryId, string DisplayName, string Username, string MemoryText,
    MemoryCategory Category, DateTimeOffset SavedAt, MemoryOccurrence? Occurrence, double Relevance);
