/*
 * Turns one JSON object from the BetterTok feed into a ChatEvent, or null when the object is not
 * an object, has an event kind Beacon ignores, or lacks a username. Parse reads fields through
 * small typed accessors that return null for missing or wrongly typed values. FirstNonEmpty and
 * the numeric helpers then supply the fallbacks and defaults.
 */
using System.Text.Json;

namespace Beacon.Core;

/// <summary>
/// Parses one upstream BetterTok feed object into an engine event. Kept separate from transport code so the exact
/// field mapping can be unit-tested.
/// </summary>
public static class BetterTokEventParser
{
    /// <summary>
    /// Returns null for event kinds Beacon does not act on, or for an object without a usable username.
    /// <paramref name="utf8Json"/> is the newline-delimited JSON object exactly as BetterTok served it.
    /// </summary>
    public static ChatEvent? Parse(ReadOnlyMemory<byte> utf8Json)
    {
        using JsonDocument document = JsonDocument.Parse(utf8Json);
        JsonElement root = document.RootElement;
        if (root.ValueKind != JsonValueKind.Object) return null;

        // Matching trims and lowercases the kind, so " Chat " maps to Comment; "join" and "member"
        // both map to Joined.
        string? kind = Str(root, "event")?.Trim();
        ChatEventType? type = kind?.ToLowerInvariant() switch
        {
            "chat" => ChatEventType.Comment,
            "follow" => ChatEventType.Follow,
            "share" => ChatEventType.Share,
            "gift" => ChatEventType.Gift,
            "subscribe" => ChatEventType.Subscription,
            "join" or "member" => ChatEventType.Joined,
            _ => null,
        };
        if (type is null) return null;

        // Str yields null for a numeric userId, which leaves the viewer id empty.
        string userId = Str(root, "userId") ?? string.Empty;
        // The value1 field is used only when username is missing or whitespace.
        string? uniqueId = FirstNonEmpty(Str(root, "username"), Str(root, "value1"));
        if (string.IsNullOrWhiteSpace(uniqueId)) return null;

        // uniqueId is non-null here, so the display name always has a value.
        string? nickname = FirstNonEmpty(Str(root, "nickname"), uniqueId);
        string? avatar = Str(root, "avatar_url");
        string? message = type == ChatEventType.Comment ? FirstNonEmpty(Str(root, "comment"), Str(root, "content")) : null;
        // A missing or out-of-range timestamp falls back to the current UTC time.
        DateTimeOffset received = FromUnixMilliseconds(Num(root, "timestamp")) ?? DateTimeOffset.UtcNow;

        var metadata = new ChatEventMetadata(
            GiftId: Str(root, "giftId"),
            GiftName: Str(root, "giftName"),
            DiamondCount: IntOf(Num(root, "coins")),
            RepeatCount: Math.Max(1, IntOf(Num(root, "repeatCount")) ?? 1));

        return new ChatEvent(
            StableViewerId: userId,
            Username: uniqueId.Trim(),
            DisplayName: nickname.Trim(),
            Type: type.Value,
            Message: message,
            OccurredAt: received,
            AvatarUrl: avatar,
            RawEventType: kind,
            Metadata: metadata,
            Platform: Platform.TikTok);
    }

    private static string? Str(JsonElement root, string name) =>
        root.TryGetProperty(name, out JsonElement element) && element.ValueKind == JsonValueKind.String ? element.GetString() : null;

    private static double? Num(JsonElement root, string name) =>
        root.TryGetProperty(name, out JsonElement element) && element.ValueKind == JsonValueKind.Number && element.TryGetDouble(out double value)
            ? value : null;

    /// <summary>
    /// Math.Round rounds ties to even, so 2.5 becomes 2. A value outside the int range throws
    /// OverflowException.
    /// </summary>
    private static int? IntOf(double? value) => value is null ? null : checked((int)Math.Round(value.Value));

    private static string? FirstNonEmpty(string? first, string? second) =>
        string.IsNullOrWhiteSpace(first) ? (string.IsNullOrWhiteSpace(second) ? null : second) : first;

    private static DateTimeOffset? FromUnixMilliseconds(double? value)
    {
        if (value is null) return null;
        // The cast drops any fractional milliseconds.
        try { return DateTimeOffset.FromUnixTimeMilliseconds((long)value.Value); }
        catch (ArgumentOutOfRangeException) { return null; }
    }
}
