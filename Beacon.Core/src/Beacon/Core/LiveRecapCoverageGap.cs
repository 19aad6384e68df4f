using System;

namespace Beacon.Core;

/// <summary>A span when Stream Assistant had reduced or no chat coverage.</summary>
public sealed record LiveRecapCoverageGap(
    Platform Platform,
    DateTimeOffset StartedAt,
    DateTimeOffset? EndedAt);
