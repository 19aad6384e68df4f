/*
 * Plain data holders for a local event feed connection: a profile carries the endpoint,
 * identifiers, usage bookkeeping and per-event-kind switches, and a collection groups profiles
 * with an active-profile id. Immutable records report source, dock, endpoint and connection-test
 * outcomes, with optional fields defaulting to null.
 */
using System.Text.Json.Serialization;

namespace Beacon.Core;

public sealed class TikFinityConnectionProfile
{
    /// <summary>
    /// A random id is assigned on construction, and a deserializer setting this property replaces
    /// it with the stored value.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    public string Name { get; set; } = "Main TikTok";

    public string EventEndpoint { get; set; } = "ws://localhost:21213/";

    public Guid? CommunityId { get; set; }

    /// <summary>
    /// The attribute makes System.Text.Json skip this property when serializing and deserializing.
    /// </summary>
    [JsonIgnore]
    public string? PersonalSourceUrl { get; set; }

    public string? SourceCustomerId { get; set; }

    public string? DockId { get; set; }

    public string? WidgetType { get; set; }

    public bool AdvancedEndpointEnabled { get; set; }

    public bool AutoConnect { get; set; }

    public DateTimeOffset? LastUsedAt { get; set; }

    public DateTimeOffset? LastSuccessfulConnectionAt { get; set; }

    public int ReconnectCount { get; set; }

    /// <summary>
    /// Every event-kind switch starts true, so a new profile has all kinds enabled.
    /// </summary>
    public bool ProcessChat { get; set; } = true;

    public bool ProcessJoins { get; set; } = true;

    public bool ProcessFollows { get; set; } = true;

    public bool ProcessShares { get; set; } = true;

    public bool ProcessGifts { get; set; } = true;

    public bool ProcessSubscriptions { get; set; } = true;

    public bool ProcessTreasureChests { get; set; } = true;
}

public sealed class TikFinityProfileCollection
{
    public Guid ActiveProfileId { get; set; }

    public List<TikFinityConnectionProfile> Profiles { get; set; } = [];
}

public sealed record TikFinitySourceValidation(
    bool IsValid,
    string Message,
    string? CustomerId = null,
    string? DockId = null,
    string? WidgetType = null,
    Uri? SanitizedUri = null);

public sealed record TikFinityDockSetup(
    bool IsValid,
    string Message,
    Uri? Endpoint = null,
    string? CustomerId = null,
    string? DockId = null,
    string? WidgetType = null,
    Uri? SanitizedUri = null);

public sealed record TikFinityEndpointValidation(bool IsValid, string Message, Uri? Endpoint = null);

public sealed record TikFinityConnectionTestResult(
    bool Success,
    string Status,
    string Message,
    DateTimeOffset CheckedAt);
