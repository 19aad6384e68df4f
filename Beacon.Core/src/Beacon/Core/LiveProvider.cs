using System;
using System.Collections.Generic;
using System.Linq;

namespace Beacon.Core;

/// <summary>
/// Presentation model for a provider choice. <c>Available</c> means a connector
/// implementation exists in this build.
/// </summary>
public sealed record LiveProvider(
    string Id,
    string Name,
    LiveProviderAvailability Availability,
    string Description,
    string UnavailableNote = "")
{
    /// <summary>
    /// Only Available counts; every other availability value makes the provider unconnectable.
    /// </summary>
    public bool CanConnect => Availability == LiveProviderAvailability.Available;

    public string SetupActionLabel => "Set up " + Name;
}

public static class LiveProviderCatalog
{
    /// <summary>
    /// Ids are matched case-insensitively everywhere in this file, so two ids differing only by
    /// case would collide in Find and TypesFor.
    /// </summary>
    public const string TikFinityId = "tikfinity";
    public const string BetterTokId = "bettertok";
    public const string EulerId = "euler";

    public static LiveProvider TikFinity { get; } = new(
        TikFinityId,
        "TikFinity",
        LiveProviderAvailability.Available,
        "Connects WelriTia to your TikTok LIVE through the TikFinity app on this PC.");

    public static LiveProvider BetterTok { get; } = new(
        BetterTokId,
        "BetterTok",
        LiveProviderAvailability.Available,
        "Connects WelriTia to your TikTok LIVE through the BetterTok Desktop app on this PC.");

    public static LiveProvider Euler { get; } = new(
        EulerId,
        "TikTok",
        LiveProviderAvailability.Available,
        "Connect your TikTok LIVE to WelriTia by username - no other app required.");

    /// <summary>
    /// Display order of the connection choices; Connectable keeps this order after filtering.
    /// </summary>
    public static IReadOnlyList<LiveProvider> All { get; } =
        [TikFinity, BetterTok, Euler];

    /// <summary>Providers that can be connected in this build, in display order.</summary>
    public static IReadOnlyList<LiveProvider> Connectable { get; } =
        All.Where(x => x.CanConnect).ToArray();

    /// <summary>
    /// Compatibility default for older single-provider views. New connection UI
    /// should present <see cref="All"/> and switch on the selected provider id.
    /// </summary>
    public static LiveProvider Default => TikFinity;

    /// <summary>
    /// Resolves a provider by id, case-insensitively. Null when unknown.
    /// </summary>
    public static LiveProvider? Find(string id)
        => All.FirstOrDefault(x => string.Equals(x.Id, id, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Whether a connection through this build's implementation of the provider
    /// is possible today. Unknown ids are not connectable.
    /// </summary>
    public static bool CanConnect(string id) => Find(id)?.CanConnect ?? false;
}

/// <summary>
/// The event types a live-source provider can actually supply, filtered through
/// <see cref="ChatEventType"/> here rather than mapping a provider's own event
/// type names, which are a different vocabulary that leaks low-level terms such
/// as "treasureChestAlert", "ranklistUpdate" and "roomStatusUpdate" to the user.
///
/// This is the single source of truth for both the connection screen's "Available
/// Events" panel and what the connection actually enables in
/// <see cref="GiftConnectorService"/>, so those two places cannot drift apart.
/// </summary>
public static class LiveProviderEventFeed
{
    /// <summary>
    /// Static initialisers run in textual order, so TikFinity, BetterTok and Euler must stay
    /// declared above All; moving All above them would fill it with nulls, and Connectable is built
    /// from All once at type initialisation.
    /// </summary>
    private static readonly IReadOnlyList<ChatEventType> TikFinityTypes =
    [
        ChatEventType.Comment,
        ChatEventType.Follow,
        ChatEventType.Share,
        ChatEventType.Gift,
        ChatEventType.Subscription,
        ChatEventType.TreasureChest,
        ChatEventType.Joined
    ];

    /// <summary>BetterTok's built-in live connection delivers chat only.</summary>
    private static readonly IReadOnlyList<ChatEventType> BetterTokTypes =
        [ChatEventType.Comment];

    /// <summary>Queried per-username live connection: everything TikFinity supplies
    /// except the treasure chest, plus likes.</summary>
    private static readonly IReadOnlyList<ChatEventType> EulerTypes =
    [
        ChatEventType.Comment,
        ChatEventType.Follow,
        ChatEventType.Share,
        ChatEventType.Gift,
        ChatEventType.Subscription,
        ChatEventType.Like,
        ChatEventType.Joined
    ];

    /// <summary>
    /// The event types a connection through this provider can supply. Unknown
    /// provider ids fall back to the TikFinity set.
    /// </summary>
    public static IReadOnlyList<ChatEventType> TypesFor(string providerId)
    {
        // A null or unrecognised id matches neither comparison and gets the TikFinity set, so
        // callers never receive an empty list.
        if (string.Equals(providerId, LiveProviderCatalog.BetterTokId, StringComparison.OrdinalIgnoreCase))
            return BetterTokTypes;
        if (string.Equals(providerId, LiveProviderCatalog.EulerId, StringComparison.OrdinalIgnoreCase))
            return EulerTypes;
        return TikFinityTypes;
    }

    /// <summary>
    /// Plain-language name for an event type, as shown on the connection screen.
    /// Deliberately not <see cref="ChatEventType.ToString"/>, which is only right
    /// for some members ("Comment" is shown as "Chat", "Joined" as "Join").
    /// </summary>
    public static string Label(ChatEventType type) => type switch
    {
        ChatEventType.Comment => "Chat",
        ChatEventType.Follow => "Follow",
        ChatEventType.Share => "Share",
        ChatEventType.Gift => "Gift",
        ChatEventType.Like => "Like",
        ChatEventType.Subscription => "Subscribe",
        ChatEventType.TreasureChest => "Treasure chest",
        ChatEventType.Joined => "Join",
        _ => type.ToString()
    };
}

public static class LiveSessionEnd
{
    public const string TikFinityStreamEndEvent = "streamEnd";
    public const string TikFinityDisconnectedEvent = "disconnected";
    public const string TikFinityConnectedEvent = "connected";

    /// <summary>
    /// Null or whitespace-only input never matches; surrounding whitespace and letter case are
    /// ignored, so " StreamEnd " counts as a stream end.
    /// </summary>
    public static bool IsStreamEndEvent(string? rawEventType)
        => string.Equals(rawEventType?.Trim(), TikFinityStreamEndEvent, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// TikFinity's own status event when the TikTok LIVE connection drops. This
    /// is provider state, independent of WelriTia's WebSocket to TikFinity, so
    /// it must surface even with no active session.
    /// </summary>
    public static bool IsConnectionLostEvent(string? rawEventType)
        => string.Equals(rawEventType?.Trim(), TikFinityDisconnectedEvent, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The matching restore event, clearing <see cref="IsConnectionLostEvent"/>.
    /// </summary>
    public static bool IsConnectionRestoredEvent(string? rawEventType)
        => string.Equals(rawEventType?.Trim(), TikFinityConnectedEvent, StringComparison.OrdinalIgnoreCase);
}

/// <summary>
/// What the connection controls in the dashboard and tray should say for a given
/// <see cref="ConnectorState"/>. Centralising the mapping keeps the window and
/// the tray from disagreeing.
/// </summary>
public sealed record LiveConnectionPresentation(
    bool IsConnected,
    string Headline,
    string Detail,
    bool CanRetry)
{
    /// <summary>
    /// IsConnected is true only for Connected, and CanRetry only for Faulted and the fallback
    /// state, so transitional states offer no retry while the connector is still working.
    /// </summary>
    public static LiveConnectionPresentation From(
        ConnectorState state,
        LiveProvider provider,
        bool hasReceivedEvents) => state switch
    {
        ConnectorState.Connected => hasReceivedEvents
            ? new LiveConnectionPresentation(
                true, $"Connected via {provider.Name}", "Receiving LIVE events", false)
            : new LiveConnectionPresentation(
                true, $"Connected via {provider.Name}", "Waiting for your first LIVE event", false),
        ConnectorState.Connecting => new LiveConnectionPresentation(
            false, $"Connecting to {provider.Name}", "This usually takes a moment.", false),
        ConnectorState.Reconnecting => new LiveConnectionPresentation(
            false, $"Reconnecting to {provider.Name}", "The connection dropped. WelriTia is trying again.", false),
        ConnectorState.Faulted => new LiveConnectionPresentation(
            false, $"Couldn't connect to {provider.Name}", $"Make sure {provider.Name} is running and try again.", true),
        _ => new LiveConnectionPresentation(
            false, $"Not connected to {provider.Name}", $"Open {provider.Name} and connect it to your LIVE, then connect here.", true),
    };
}

/// <summary>
/// Decides whether WelriTia may act on incoming gift/chat/follow events:
/// either the live-source provider's own session is active, or the TikTok
/// platform connector reports itself connected.
/// </summary>
public static class LiveConnectionPolicy
{
    /// <param name="hasProviderSession">Whether the live-source provider's own WebSocket session is active.</param>
    /// <param name="platformState">The TikTok platform's connector state; may be <c>null</c> before the connector has ever reported one.</param>
    public static bool CanProcessEvents(bool hasProviderSession, ConnectorState? platformState)
        => hasProviderSession || platformState == ConnectorState.Connected;
}
