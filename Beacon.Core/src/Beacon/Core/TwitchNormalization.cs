/*
 * Maps parsed EventSub messages onto the app's shared ChatEvent and onto stream-state checks. Each
 * decision is made on the message's Type and SubscriptionType first. Event fields are read through
 * a Text helper that turns anything missing into an empty string.
 */
using System.Text.Json;

namespace Beacon.Core;

/// <summary>
/// Turns decoded Twitch messages into the app's shared chat shape.
/// </summary>
public static class TwitchNormalization
{
    /// <summary>
    /// A chat notification becomes a Comment. Everything else yields null.
    /// </summary>
    public static ChatEvent? ToChatEvent(TwitchEventSubMessage message)
    {
        if (message.Type != TwitchEventSubMessageType.Notification)
        {
            return null;
        }

        if (message.SubscriptionType != TwitchSubscriptions.ChatMessage)
        {
            return null;
        }

        var id = Text(message.Event, "chatter_user_id");
        var login = Text(message.Event, "chatter_user_login");
        var display = Text(message.Event, "chatter_user_name");
        // A viewer needs a user id or a login; a frame with both blank is dropped, while one with
        // only a login gives an empty StableViewerId.
        if (string.IsNullOrWhiteSpace(id) && string.IsNullOrWhiteSpace(login))
        {
            return null;
        }

        // DisplayName falls back to the login when chatter_user_name is blank, and Message comes
        // from the nested message.text, or is empty when that object is absent.
        return new ChatEvent(
            StableViewerId: id,
            Username: login,
            DisplayName: string.IsNullOrWhiteSpace(display) ? login : display,
            Type: ChatEventType.Comment,
            Message: message.Event.ValueKind == JsonValueKind.Object &&
                  message.Event.TryGetProperty("message", out var body)
                ? Text(body, "text")
                : "",
            OccurredAt: message.Timestamp,
            EventId: message.MessageId,
            RawEventType: TwitchSubscriptions.ChatMessage,
            Metadata: null,
            Platform: Platform.Twitch);
    }

    public static bool IsStreamOnline(TwitchEventSubMessage message) =>
        message.Type == TwitchEventSubMessageType.Notification &&
        message.SubscriptionType == TwitchSubscriptions.StreamOnline;

    public static bool IsStreamOffline(TwitchEventSubMessage message) =>
        message.Type == TwitchEventSubMessageType.Notification &&
        message.SubscriptionType == TwitchSubscriptions.StreamOffline;

    /// <summary>
    /// Prefers the event's started_at; if it is missing or unparseable, the frame's own metadata
    /// timestamp is used instead.
    /// </summary>
    public static DateTimeOffset StartedAt(TwitchEventSubMessage message) =>
        DateTimeOffset.TryParse(
            Text(message.Event, "started_at"),
            System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.RoundtripKind,
            out var value)
            ? value
            : message.Timestamp;

    /// <summary>
    /// Returns an empty string for a non-object element, a missing property or a non-string value,
    /// so a default Event reads as all empty.
    /// </summary>
    private static string Text(JsonElement element, string name)
    {
        return element.ValueKind == JsonValueKind.Object &&
               element.TryGetProperty(name, out var value) &&
               value.ValueKind == JsonValueKind.String
            ? value.GetString() ?? ""
            : "";
    }
}
