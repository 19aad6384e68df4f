/*
 * Defines the data shapes for chat events, their optional gift, chest and like details, and
 * connector status reports, plus settings that decide which event types get processed. A ChatEvent
 * can carry a ChatEventMetadata, and a ConnectorStatus wraps a ConnectorState.
 * TikFinitySettings.IsEnabled maps each event type to one of its toggles.
 */
using System;
using System.Text.Json.Serialization;

namespace Beacon.Core;

public enum ConnectorState
{
    Disconnected,
    Connecting,
    Connected,
    Reconnecting,
    Faulted
}

public enum ChatEventType
{
    Comment,
    Joined,
    Follow,
    Share,
    Gift,
    Like,
    Subscription,
    SuperFan,
    TreasureChest,
    Unknown,
    /// <summary>
    /// Cheer follows Unknown, so its underlying value is 10, and any reordering above it would
    /// shift that number.
    /// </summary>
    Cheer
}

/// <summary>
/// Positional record, so two events with equal fields compare equal, and optional fields left out
/// default to null.
/// </summary>
public sealed record ChatEvent(
    string StableViewerId,
    string Username,
    string DisplayName,
    ChatEventType Type,
    string Message,
    DateTimeOffset OccurredAt,
    string? EventId = null,
    string? AvatarUrl = null,
    string? RawEventType = null,
    ChatEventMetadata? Metadata = null,
    Platform Platform = Platform.Simulated);

/// <summary>
/// RepeatCount defaults to 1 and LikeCount to 0, while nullable fields stay null when the source
/// gives no value.
/// </summary>
public sealed record ChatEventMetadata(
    string? GiftId = null,
    string? GiftName = null,
    int? DiamondCount = null,
    int RepeatCount = 1,
    bool? RepeatEnd = null,
    string? SubscriptionType = null,
    string? TreasureChestId = null,
    int? TreasureChestDiamonds = null,
    int? TreasureChestPeople = null,
    string? RawPayloadJson = null,
    int LikeCount = 0,
    string? GiftGroupId = null,
    int? GiftType = null);

public sealed record ConnectorStatus(
    ConnectorState State,
    string Message,
    DateTimeOffset? LastEventAt = null,
    int ReconnectAttempt = 0,
    DateTimeOffset? LiveEndedAt = null,
    Platform? Platform = null,
    DateTimeOffset? LiveStartedAt = null);

public sealed class TikFinitySettings
{
    public const string DocumentedEndpoint = "ws://localhost:21213/";

    public bool AutoConnect { get; set; }
    public string ProviderId { get; set; } = "tikfinity";

    public bool ProcessChat { get; set; } = true;
    public bool ProcessJoins { get; set; } = true;
    public bool ProcessFollows { get; set; } = true;
    public bool ProcessShares { get; set; } = true;
    public bool ProcessGifts { get; set; } = true;
    public bool ProcessSubscriptions { get; set; } = true;
    public bool ProcessTreasureChests { get; set; } = true;
    public bool TrackJoins { get; set; } = true;
    public int JoinTrackingPolicyVersion { get; set; } = 1;

    /// <summary>
    /// Like returns true whatever the toggles say, while SuperFan, Cheer and Unknown fall to the
    /// default arm, so a Cheer event gives false even with every flag set.
    /// </summary>
    public bool IsEnabled(ChatEventType type) => type switch
    {
        ChatEventType.Comment => ProcessChat,
        ChatEventType.Joined => ProcessJoins,
        ChatEventType.Follow => ProcessFollows,
        ChatEventType.Share => ProcessShares,
        ChatEventType.Gift => ProcessGifts,
        ChatEventType.Like => true,
        ChatEventType.Subscription => ProcessSubscriptions,
        ChatEventType.TreasureChest => ProcessTreasureChests,
        _ => false
    };

    public bool DeveloperMode { get; set; }
    public bool ShowAllReturningJoins { get; set; }
    public bool ShowJoinCardsWithMemories { get; set; } = true;
}
