/*
 * Names the EventSub subscription types the app handles and builds the subscription list for a
 * broadcaster id.
 */
namespace Beacon.Core;

/// <summary>
/// The EventSub subscriptions WelriTia creates for one broadcaster.
/// </summary>
public static class TwitchSubscriptions
{
    public const string ChatMessage = "channel.chat.message";

    public const string StreamOnline = "stream.online";

    public const string StreamOffline = "stream.offline";

    /// <summary>
    /// Each call builds three fresh entries in a fixed order, all at version 1; only the chat
    /// message entry also sets user_id, to the same broadcaster id.
    /// </summary>
    public static IReadOnlyList<(string Type, string Version, IReadOnlyDictionary<string, string> Condition)>
        For(string broadcasterUserId) =>
    [
        (StreamOnline, "1", new Dictionary<string, string>
        {
            ["broadcaster_user_id"] = broadcasterUserId,
        }),
        (StreamOffline, "1", new Dictionary<string, string>
        {
            ["broadcaster_user_id"] = broadcasterUserId,
        }),
        (ChatMessage, "1", new Dictionary<string, string>
        {
            ["broadcaster_user_id"] = broadcasterUserId,
            ["user_id"] = broadcasterUserId,
        }),
    ];
}
