/*
 * Totals a viewer's likes, follows, shares and gifts from activity rows, optionally limited to one
 * stream session or a trailing window of days. Summarize and SummarizeInWindow both feed
 * SummarizeRange. There, likes, follows and shares come from deduplicated events inside the range,
 * while gift counts are worked out per gift streak.
 */
namespace Beacon.Core;

public sealed record ViewerEngagementTotal(long Likes, long Gifts, long Diamonds, long UnvaluedGifts, long Follows, long Shares, IReadOnlyList<ViewerGiftTotal> GiftTypes);

public static class ViewerEngagement
{
    public static ViewerEngagementTotal Summarize(IEnumerable<ViewerSessionActivity> source, Guid? sessionId = null) => SummarizeRange(source, sessionId, DateTimeOffset.MinValue, DateTimeOffset.MaxValue);

    public static ViewerEngagementTotal SummarizeInWindow(IEnumerable<ViewerSessionActivity> source, DateTimeOffset now, int? days)
    {
        // A null days means no lower bound. Zero, negative values or more than 36500 throw.
        if (days is <= 0 or > 36500) throw new ArgumentOutOfRangeException(nameof(days));
        return SummarizeRange(source, null, days is { } value ? now.AddDays(-value) : DateTimeOffset.MinValue, now);
    }

    private static ViewerEngagementTotal SummarizeRange(IEnumerable<ViewerSessionActivity> source, Guid? sessionId, DateTimeOffset start, DateTimeOffset end)
    {
        // Rows before the start are kept on purpose, because gift streaks need their earlier
        // running totals.
        var rows = source.Where(x => (!sessionId.HasValue || x.StreamSessionId == sessionId.Value) && x.OccurredAt <= end).ToArray();
        // Duplicate deliveries collapse on session, platform, type and provider event id, falling
        // back to the row id. The copy with the highest GiftQuantity, then the latest time, wins.
        var events = rows.Where(x => x.OccurredAt >= start)
            .GroupBy(x => (x.StreamSessionId, x.Platform, x.EventType, string.IsNullOrWhiteSpace(x.ProviderEventId) ? x.Id.ToString() : x.ProviderEventId))
            .Select(g => g.OrderByDescending(x => x.GiftQuantity).ThenByDescending(x => x.OccurredAt).First()).ToArray();
        // A streak's quantity is its highest count in range minus its highest count before start,
        // so a streak at 5 before start and 12 after counts as 7. Diamond value is the latest
        // non-negative one. When there is none, the quantity counts as unvalued and adds no
        // diamonds.
        var gifts = rows.Where(x => x.EventType == ChatEventType.Gift && x.GiftQuantity > 0 && (!string.IsNullOrWhiteSpace(x.GiftGroupId) || x.GiftRepeatEnd != false))
            .GroupBy(x => (x.StreamSessionId, x.Platform, GiftKey(x), !string.IsNullOrWhiteSpace(x.GiftGroupId) ? $"group:{x.GiftGroupId}" : !string.IsNullOrWhiteSpace(x.ProviderEventId) ? $"event:{x.ProviderEventId}" : $"row:{x.Id}"))
            .Select(g => new
            {
                GiftKey = g.Key.Item3,
                Name = g.OrderByDescending(x => x.OccurredAt).Select(x => x.GiftName).FirstOrDefault(x => !string.IsNullOrWhiteSpace(x)) ?? "Unknown gift",
                Quantity = Math.Max(0L, g.Where(x => x.OccurredAt >= start).Select(x => (long)x.GiftQuantity).DefaultIfEmpty().Max() - g.Where(x => x.OccurredAt < start).Select(x => (long)x.GiftQuantity).DefaultIfEmpty().Max()),
                DiamondValue = g.OrderByDescending(x => x.OccurredAt).Select(x => x.GiftDiamondValue).FirstOrDefault(x => x >= 0)
            })
            .Where(x => x.Quantity > 0)
            .GroupBy(x => x.GiftKey)
            .Select(g => new ViewerGiftTotal(g.Key, g.First().Name, g.Sum(x => x.Quantity), g.Sum(x => x.Quantity * x.DiamondValue ?? 0), g.Where(x => !x.DiamondValue.HasValue).Sum(x => x.Quantity)))
            .OrderByDescending(x => x.Quantity).ThenBy(x => x.Name).ToArray();
        // Negative like quantities count as zero.
        return new(events.Sum(x => Math.Max(0, x.LikeQuantity)), gifts.Sum(x => x.Quantity), gifts.Sum(x => x.Diamonds), gifts.Sum(x => x.UnvaluedQuantity), events.LongCount(x => x.EventType == ChatEventType.Follow), events.LongCount(x => x.EventType == ChatEventType.Share), gifts);
    }

    /// <summary>
    /// Without a gift id, gifts on one platform merge by trimmed, lower-cased name.
    /// </summary>
    private static string GiftKey(ViewerSessionActivity row) => $"{row.Platform}:" + (!string.IsNullOrWhiteSpace(row.GiftId) ? "id:" + row.GiftId : "name:" + (row.GiftName?.Trim().ToLowerInvariant() ?? "unknown"));
    /// <summary>
    /// A blank search returns every gift. Otherwise it matches a case-insensitive substring of the
    /// name.
    /// </summary>
    public static IReadOnlyList<ViewerGiftTotal> Filter(IEnumerable<ViewerGiftTotal> gifts, string? search) => gifts.Where(x => string.IsNullOrWhiteSpace(search) || x.Name.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase)).ToArray();

    public static IReadOnlyList<ViewerSessionActivity> InWindow(IEnumerable<ViewerSessionActivity> activities, DateTimeOffset now, int? days)
    {
        if (days is <= 0 or > 36500) throw new ArgumentOutOfRangeException(nameof(days));
        var start = days is { } value ? now.AddDays(-value) : DateTimeOffset.MinValue;
        // Both window ends are inclusive.
        return activities.Where(x => x.OccurredAt >= start && x.OccurredAt <= now).ToArray();
    }
}
