using System;

namespace Beacon.Core;

/// <summary>A person Stream Assistant recognized, or failed to recognize, during a stream.</summary>
public sealed record LiveRecapPerson(
    Guid ViewerId,
    string DisplayName,
    string Username,
    DateTimeOffset ObservedAt,
    int? DaysSincePreviousActivity = null,
    DateTimeOffset? PreviousActivityAt = null,
    DateTimeOffset? FirstActivityAt = null);
