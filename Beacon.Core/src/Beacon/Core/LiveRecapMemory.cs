using System;

namespace Beacon.Core;

/// <summary>Creator-saved note attached to a live recap person.</summary>
public sealed record LiveRecapMemory(
    Guid MemoryId,
    Guid ViewerId,
    string DisplayName,
    string Username,
    string Summary,
    DateTimeOffset SavedAt);
