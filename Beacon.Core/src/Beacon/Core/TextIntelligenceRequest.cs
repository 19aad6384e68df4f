/*
 * Bundles a message with recent viewer messages, approved memory summaries, timestamp and session.
 */
namespace Beacon.Core;

public sealed record TextIntelligenceRequest(
    string CurrentMessage,
    IReadOnlyList<string> RecentViewerMessages,
    IReadOnlyList<string> ApprovedMemorySummaries,
    DateTimeOffset CurrentTimestamp,
    Guid StreamSessionId);
