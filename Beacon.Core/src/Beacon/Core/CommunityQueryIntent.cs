namespace Beacon.Core;

/// <summary>Structured interpretation of an audience question.</summary>
public sealed record CommunityQueryIntent(
    CommunityQueryMetric Metric,
    CommunityPeriod Period,
    int Limit,
    int? LastLives,
    string? Person,
    bool CountOnly,
    CommunityResultMode ResultMode);
