using System.Collections.Generic;
using System;

namespace Beacon.Core;

/// <summary>
/// Snapshot of how visible suggestions and remembered truth should be reconciled.
/// </summary>
public sealed record MemoryStateTransitionPlan(
    MemoryTransitionKind Kind,
    MemoryUpdateKind ReviewKind,
    IReadOnlyList<Guid> WithdrawSuggestionIds,
    Guid? UpdateMemoryId,
    string UpdateTargetText,
    MemoryCategory? UpdateTargetCategory,
    string Reason,
    bool EmitsSuggestion,
    bool WordingFromTarget);
