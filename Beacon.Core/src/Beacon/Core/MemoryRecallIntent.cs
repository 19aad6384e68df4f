/*
 * Carries a parsed recall request; GenericWords defaults to Keywords unless set on init.
 */
namespace Beacon.Core;

public sealed record MemoryRecallIntent(
    string? Topic,
    MemoryCategory? Category,
    IReadOnlyList<string> Keywords)
{
    public RecallMode Mode { get; init; }
    public IReadOnlyList<string> GenericWords { get; init; } = Keywords;
}
