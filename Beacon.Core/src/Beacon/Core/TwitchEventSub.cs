/*
 * Decodes Twitch EventSub WebSocket frames into flat TwitchEventSubMessage records and decides
 * what to do when that socket closes. Parse reads the metadata, session, subscription and event
 * sections through the Text, Seconds and Moment helpers, which return an empty or fallback value
 * instead of throwing. Empty strings become null only when the record is built.
 * IsUsableReconnectUrl screens a reconnect address, while ShouldReconnect and Describe classify a
 * close code independently of parsing.
 */
using System.Text.Json;

namespace Beacon.Core;

/// <summary>
/// Twitch EventSub over its own WebSocket.
/// </summary>
public sealed record TwitchEventSubMessage(
    TwitchEventSubMessageType Type,
    string MessageId,
    DateTimeOffset Timestamp,
    string? SessionId = null,
    TimeSpan? KeepaliveTimeout = null,
    string? ReconnectUrl = null,
    string? SubscriptionType = null,
    string? SubscriptionStatus = null,
    JsonElement Event = default);

public static class TwitchEventSubProtocol
{
    public const string Endpoint = "wss://eventsub.wss.twitch.tv/ws";

    public const int KeepaliveSeconds = 10;

    /// <summary>
    /// Built once from the two constants above, giving the endpoint with
    /// ?keepalive_timeout_seconds=10 appended.
    /// </summary>
    public static Uri EndpointUri { get; } = new(
        $"{Endpoint}?keepalive_timeout_seconds={KeepaliveSeconds}");

    /// <summary>
    /// Parses one EventSub frame. Never throws: a frame that cannot be
    /// understood yields null.
    /// </summary>
    public static TwitchEventSubMessage? Parse(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        JsonDocument document;
        try
        {
            // Malformed JSON throws JsonException here, and catching it keeps Parse from throwing.
            document = JsonDocument.Parse(json);
        }
        catch (JsonException)
        {
            return null;
        }

        using (document)
        {
            var root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            if (!root.TryGetProperty("metadata", out var metadata) ||
                metadata.ValueKind != JsonValueKind.Object)
            {
                return null;
            }
            var messageId = Text(metadata, "message_id");
            // A frame without a non-empty string message_id is dropped entirely, whatever else it
            // holds.
            if (string.IsNullOrEmpty(messageId))
            {
                return null;
            }

            var timestamp = Moment(metadata, "message_timestamp");
            // An unrecognised message_type still yields a message, typed Unknown, rather than
            // null.
            var type = Kind(Text(metadata, "message_type"));

            // If payload is absent it stays default with ValueKind Undefined, so every later read
            // checks for Object first.
            root.TryGetProperty("payload", out var payload);

            JsonElement session = default;
            var hasSession = payload.ValueKind == JsonValueKind.Object &&
                             payload.TryGetProperty("session", out session);
            var sessionId = hasSession ? Text(session, "id") : "";
            var keepalive = hasSession ? Seconds(session, "keepalive_timeout_seconds") : null;
            var reconnectUrl = hasSession ? Text(session, "reconnect_url") : "";

            var subscriptionType = Text(metadata, "subscription_type");

            string? status = null;
            if (payload.ValueKind == JsonValueKind.Object &&
                payload.TryGetProperty("subscription", out var subscription))
            {
                var raw = Text(subscription, "status");
                // An empty or non-string status is stored as null, matching the other optional
                // fields.
                status = raw.Length > 0 ? raw : null;
            }

            JsonElement eventElement;
            JsonElement eventPayload;
            // Without an event the record keeps a default JsonElement, whose ValueKind is
            // Undefined, so readers such as Text treat every event field as missing.
            if (payload.ValueKind != JsonValueKind.Object ||
                !payload.TryGetProperty("event", out eventElement))
            {
                eventPayload = default;
            }
            else
            {
                // Clone so the element survives disposing the document.
                eventPayload = eventElement.Clone();
            }

            return new TwitchEventSubMessage(
                type,
                messageId,
                timestamp,
                sessionId.Length > 0 ? sessionId : null,
                keepalive,
                reconnectUrl.Length > 0 ? reconnectUrl : null,
                subscriptionType.Length > 0 ? subscriptionType : null,
                status,
                eventPayload);
        }
    }

    /// <summary>
    /// Twitch only accepts the advertised reconnect host; never follow an
    /// arbitrary redirect.
    /// </summary>
    public static bool IsUsableReconnectUrl(string? candidate, out string url)
    {
        // url is set to empty up front, so every false return leaves it empty.
        url = "";
        if (string.IsNullOrWhiteSpace(candidate))
        {
            return false;
        }

        if (!Uri.TryCreate(candidate, UriKind.Absolute, out var uri))
        {
            return false;
        }

        if (uri.Scheme != "wss")
        {
            return false;
        }

        // Matches twitch.tv itself or any subdomain: "eventsub.wss.twitch.tv" passes, but
        // "eviltwitch.tv" and "twitch.tv.example.com" fail because the suffix includes the leading
        // dot.
        if (!uri.Host.Equals("twitch.tv", StringComparison.OrdinalIgnoreCase) &&
            !uri.Host.EndsWith(".twitch.tv", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // Returns the candidate exactly as given, not the Uri's normalised form.
        url = candidate;
        return true;
    }

    /// <summary>
    /// Close codes 4001, 4003 and 4007 are not retried. Every other code,
    /// including unknown ones and no code at all, retries.
    /// </summary>
    public static bool ShouldReconnect(int? closeCode) =>
        closeCode is not (4001 or 4003 or 4007);

    /// <summary>
    /// Null and any code outside 4000 to 4007 fall to the generic closing text.
    /// </summary>
    public static string Describe(int? closeCode) => closeCode switch
    {
        4000 => "Twitch had an internal error.",
        4001 => "WelriTia sent something Twitch did not expect.",
        4002 => "Twitch did not get a reply in time.",
        4003 => "The Twitch connection was not used in time.",
        4004 => "WelriTia did not reconnect to Twitch in time.",
        4005 => "The Twitch connection timed out.",
        4006 => "The Twitch connection had a network error.",
        4007 => "Twitch rejected the reconnect address.",
        _ => "The Twitch connection closed.",
    };

    private static TwitchEventSubMessageType Kind(string messageType) =>
        messageType switch
        {
            "session_welcome" => TwitchEventSubMessageType.Welcome,
            "session_keepalive" => TwitchEventSubMessageType.Keepalive,
            "notification" => TwitchEventSubMessageType.Notification,
            "session_reconnect" => TwitchEventSubMessageType.Reconnect,
            "revocation" => TwitchEventSubMessageType.Revocation,
            _ => TwitchEventSubMessageType.Unknown,
        };

    /// <summary>
    /// Yields an empty string for a non-object element, a missing property or a non-string value
    /// such as a number.
    /// </summary>
    private static string Text(JsonElement element, string name)
    {
        return element.ValueKind == JsonValueKind.Object &&
               element.TryGetProperty(name, out var value) &&
               value.ValueKind == JsonValueKind.String
            ? value.GetString() ?? ""
            : "";
    }

    /// <summary>
    /// Only a positive whole number that fits in an int gives a TimeSpan; a string "10", 10.5, 0 or
    /// -5 all give null.
    /// </summary>
    private static TimeSpan? Seconds(JsonElement element, string name)
    {
        if (element.ValueKind != JsonValueKind.Object ||
            !element.TryGetProperty(name, out var value) ||
            value.ValueKind != JsonValueKind.Number ||
            !value.TryGetInt32(out var seconds) ||
            seconds <= 0)
        {
            return null;
        }

        return TimeSpan.FromSeconds(seconds);
    }

    /// <summary>
    /// Parses with invariant culture and round-trip kind; a missing or unparseable timestamp
    /// becomes the current UTC time, so Timestamp is never default.
    /// </summary>
    private static DateTimeOffset Moment(JsonElement metadata, string name) =>
        DateTimeOffset.TryParse(
            Text(metadata, name),
            System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.RoundtripKind,
            out var value)
            ? value
            : DateTimeOffset.UtcNow;
}
