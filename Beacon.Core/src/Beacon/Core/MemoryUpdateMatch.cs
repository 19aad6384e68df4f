/*
 * Carries one match against a stored memory: its id and summary, the update kind, and the reason.
 */
using System;

namespace Beacon.Core;

/// <summary>
/// As a record, two matches with equal fields compare equal.
/// </summary>
public sealed record MemoryUpdateMatch(Guid MemoryId, MemoryUpdateKind Kind, string ExistingSummary, string Reason);
