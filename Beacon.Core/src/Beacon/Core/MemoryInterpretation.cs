namespace Beacon.Core;

/// <summary>
/// Everything the optional provider returns: typed findings and a
/// numeric confidence.
/// </summary>
public sealed record MemoryInterpretation(
    bool? MemoryWorthy = null,
    string? EventContext = null,
    string? Relationship = null,
    string? Topic = null,
    string? Attribute = null,
    string? Value = null,
    string? Entity = null,
    string? TemporalExpression = null,
    string? ChangeType = null,
    Guid? RelatedMemoryId = null,
    double Confidence = 0.0);
