/*
 * Immutable briefing entry with optional action, timing and linked memory or viewer.
 */
using System;
using Beacon.Core;

namespace Beacon.Core;

public sealed record BriefingLine(
string Headline,
string Detail,
string? Action = null,
string? When = null,
Guid? MemoryId = null,
Guid? ViewerId = null)
{
/// <summary>
/// Whitespace-only Action also counts as not actionable.
/// </summary>
public bool IsActionable => !string.IsNullOrWhiteSpace(Action);
}
