/*
 * Checks and reshapes the inputs for the TikFinity connection, and switches between saved
 * connection profiles. The source validator accepts an HTTPS activity-feed or dock URL on the
 * allowed hosts with well-formed cid and did values. The dock parser reuses it for non-loopback
 * links and calls Problem to explain a rejection in plainer words. The endpoint validator and
 * Resolve keep the event connection on this machine, falling back to the default local port. The
 * redactor strips source URLs and identifiers from text, and the switcher persists the chosen
 * profile, copies its flags into the settings and restores a live connection.
 */
using System.Linq;
using System.Text.Json;
using Beacon.Sdk.Contracts;

namespace Beacon.Core;

/// <summary>
/// Validates TikFinity personal sources without storing or logging raw URLs.
/// </summary>
public sealed class TikFinitySourceValidator : ITikFinitySourceValidator
{
    /// <summary>
    /// Compared case-insensitively with the parsed host; Validate and TikFinityDockUrl.Problem both
    /// read this set.
    /// </summary>
    internal static readonly HashSet<string> AllowedHosts = new(StringComparer.OrdinalIgnoreCase)
    {
        "tikfinity.zerody.one",
        "www.tikfinity.zerody.one"
    };

    public TikFinitySourceValidation Validate(string? source)
    {
        // The input is trimmed before parsing; relative or empty input gets the same message.
        if (string.IsNullOrWhiteSpace(source) || !Uri.TryCreate(source.Trim(), UriKind.Absolute, out var uri))
            return new TikFinitySourceValidation(false, "Paste a complete TikFinity HTTPS URL.");
        if (!uri.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
            return new TikFinitySourceValidation(false, "TikFinity personal sources must use HTTPS.");
        // IdnHost is the ASCII form of the host, so an internationalised name that merely looks
        // like an allowed host does not match.
        if (!AllowedHosts.Contains(uri.IdnHost))
            return new TikFinitySourceValidation(false, "This is not an allowed TikFinity source hostname.");

        // Trailing slashes are dropped first, so /widget/dock/ matches the plain dock route and
        // any deeper path under it also counts as a dock, while activity-feed must match exactly.
        var path = uri.AbsolutePath.TrimEnd('/');
        var widgetType = path.Equals("/widget/activity-feed", StringComparison.OrdinalIgnoreCase)
            ? "Activity Feed"
            : path.Equals("/widget/dock", StringComparison.OrdinalIgnoreCase) ||
              path.StartsWith("/widget/dock/", StringComparison.OrdinalIgnoreCase)
                ? "Dock"
                : null;
        if (widgetType is null)
            return new TikFinitySourceValidation(false, "Use a supported TikFinity activity-feed or dock URL.");

        Dictionary<string, string> query;
        // ToDictionary throws on a key repeated ignoring case (cid=a&CID=b), and the catch reports
        // that as a malformed query.
        try { query = ParseQuery(uri.Query); }
        catch { return new TikFinitySourceValidation(false, "The TikFinity URL query is malformed."); }
        query.TryGetValue("cid", out var cid);
        query.TryGetValue("did", out var did);
        if (string.IsNullOrWhiteSpace(cid) || string.IsNullOrWhiteSpace(did) || !SafeIdentifier(cid) || !SafeIdentifier(did))
            return new TikFinitySourceValidation(false, "The TikFinity URL must contain valid cid and did values.");

        return new TikFinitySourceValidation(true, "TikFinity personal source validated.", cid, did, widgetType, uri);
    }

    /// <summary>
    /// One to 80 ASCII letters, digits, underscores or hyphens; the length test runs before the
    /// regex.
    /// </summary>
    private static bool SafeIdentifier(string value) =>
        value.Length is > 0 and <= 80 &&
        System.Text.RegularExpressions.Regex.IsMatch(value, "^[A-Za-z0-9_-]+$");

    /// <summary>
    /// Splits on &amp; and then on the first = only, so a value may contain =; pieces with no = are
    /// skipped, and keys and values are percent-decoded.
    /// </summary>
    private static Dictionary<string, string> ParseQuery(string query) =>
        query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)
            .Select(part => part.Split('=', 2))
            .Where(parts => parts.Length == 2)
            .ToDictionary(parts => Uri.UnescapeDataString(parts[0]), parts => Uri.UnescapeDataString(parts[1]), StringComparer.OrdinalIgnoreCase);
}

/// <summary>
/// Validates TikFinity's documented local Event Connection endpoint.
/// </summary>
public sealed class TikFinityEndpointValidator : ITikFinityEndpointValidator
{
    public TikFinityEndpointValidation Validate(string? endpoint, bool advancedEnabled)
    {
        // A blank endpoint means the default local address, which always validates without
        // Advanced mode.
        var value = string.IsNullOrWhiteSpace(endpoint) ? "ws://localhost:21213/" : endpoint.Trim();
        if (!advancedEnabled && !value.Equals("ws://localhost:21213/", StringComparison.OrdinalIgnoreCase))
            return new TikFinityEndpointValidation(false, "Enable Advanced mode before changing the documented endpoint.");
        if (!Uri.TryCreate(value, UriKind.Absolute, out var uri) || uri.Scheme is not ("ws" or "wss"))
            return new TikFinityEndpointValidation(false, "Use a valid ws:// or wss:// endpoint.");
        // Advanced mode can change scheme, port or path, never the host.
        if (!IsLocal(uri.Host))
            return new TikFinityEndpointValidation(false, "TikFinity Event Connection endpoints must stay on this computer (localhost).");

        return new TikFinityEndpointValidation(true,
            value.Equals("ws://localhost:21213/", StringComparison.OrdinalIgnoreCase)
                ? "Using the documented TikFinity local Event API."
                : "Advanced local endpoint accepted. Changing it may break TikFinity integration.",
            uri);
    }

    /// <summary>
    /// Accepts localhost, any name ending in .local, or a loopback IP; brackets are trimmed because
    /// Uri.Host keeps them around an IPv6 literal such as [::1].
    /// </summary>
    private static bool IsLocal(string host) =>
        host.Equals("localhost", StringComparison.OrdinalIgnoreCase) ||
        host.EndsWith(".local", StringComparison.OrdinalIgnoreCase) ||
        System.Net.IPAddress.TryParse(host.Trim('[', ']'), out var ip) && System.Net.IPAddress.IsLoopback(ip);
}

/// <summary>
/// Understands the OBS Dock URL copied from TikFinity and turns it into
/// connection settings.
/// </summary>
public static class TikFinityDockUrl
{
    public const int DefaultPort = 21213;

    private const string DockAdvice = "In TikFinity, open Overlays → OBS Docks and copy the dock URL.";

    /// <summary>
    /// Dock setup from a URL copied from TikFinity.
    /// </summary>
    public static TikFinityDockSetup Parse(string? dockUrl)
    {
        var trimmed = dockUrl?.Trim();
        if (string.IsNullOrWhiteSpace(trimmed))
        {
            return new TikFinityDockSetup(
                false,
                "Paste the OBS Dock URL you copied from TikFinity.");
        }

        if (!Uri.TryCreate(trimmed, UriKind.Absolute, out var uri) ||
            uri.Scheme is not ("http" or "https" or "ws" or "wss"))
        {
            return new TikFinityDockSetup(
                false,
                "That doesn't look like a web address. Copy the whole OBS Dock URL " +
                "from TikFinity and paste it here. " + DockAdvice);
        }

        if (uri.IsLoopback)
        {
            var loopbackPort = uri.IsDefaultPort ? DefaultPort : uri.Port;
            return new TikFinityDockSetup(
                true,
                "TikFinity dock accepted.",
                new Uri($"ws://localhost:{loopbackPort}/"),
                null,
                null,
                "Dock",
                uri);
        }

        // A non-loopback link must pass full source validation; the event endpoint is then the
        // default local one whatever port the link carried.
        var result = new TikFinitySourceValidator().Validate(trimmed);
        if (!result.IsValid)
            return new TikFinityDockSetup(false, Problem(uri));

        return new TikFinityDockSetup(
            true,
            "TikFinity dock accepted.",
            new Uri($"ws://localhost:{DefaultPort}/"),
            result.CustomerId,
            result.DockId,
            result.WidgetType,
            result.SanitizedUri);
    }

    /// <summary>
    /// The profile's Event Connection endpoint when it is a loopback ws:// or
    /// wss:// address; otherwise the documented local endpoint.
    /// </summary>
    public static Uri Resolve(TikFinityConnectionProfile? profile)
    {
        // A null profile or endpoint fails TryCreate and gets the default, as does a non-loopback
        // host.
        if (Uri.TryCreate(profile?.EventEndpoint, UriKind.Absolute, out var endpoint) &&
            endpoint.IsLoopback &&
            endpoint.Scheme is "ws" or "wss")
        {
            return endpoint;
        }

        return new Uri($"ws://localhost:{DefaultPort}/");
    }

    /// <summary>
    /// The shareable presentation URL for a dock profile: TikFinity's own
    /// host, route, and identifiers.
    /// </summary>
    public static string? Describe(TikFinityConnectionProfile? profile)
    {
        if (profile is null)
            return null;

        // With both identifiers the URL is rebuilt from stored values on the bare host; any widget
        // type other than Activity Feed maps to the dock route.
        if (!string.IsNullOrWhiteSpace(profile.SourceCustomerId) &&
            !string.IsNullOrWhiteSpace(profile.DockId))
        {
            var path = string.Equals(profile.WidgetType, "Activity Feed", StringComparison.OrdinalIgnoreCase)
                ? "activity-feed"
                : "dock";
            return $"https://tikfinity.zerody.one/widget/{path}?cid={profile.SourceCustomerId}&did={profile.DockId}";
        }

        var endpoint = Resolve(profile);
        return endpoint.Port == DefaultPort ? null : $"http://localhost:{endpoint.Port}/";
    }

    private static string Problem(Uri uri)
    {
        // Host, then scheme, then path, so the message names the first check that fails; reaching
        // the end means the cid, did or query part failed.
        if (!TikFinitySourceValidator.AllowedHosts.Contains(uri.IdnHost))
            return "That link isn't from TikFinity. " + DockAdvice;

        if (!uri.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
            return "Copy the OBS Dock URL exactly as TikFinity shows it - it should start with https://.";

        var path = uri.AbsolutePath.TrimEnd('/');
        if (!path.Equals("/widget/activity-feed", StringComparison.OrdinalIgnoreCase) &&
            !path.Equals("/widget/dock", StringComparison.OrdinalIgnoreCase) &&
            !path.StartsWith("/widget/dock/", StringComparison.OrdinalIgnoreCase))
        {
            return "That's a TikFinity link, but not an OBS Dock URL. " + DockAdvice;
        }

        return "That OBS Dock URL looks incomplete. Copy the whole link from TikFinity, " +
               "including everything after the question mark.";
    }
}

/// <summary>
/// Removes TikFinity source tokens and Viewer identity values from URL-like text.
/// </summary>
public static class TikFinityLogRedactor
{
    public static string Redact(string? value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        // Matches a source URL on either allowed host up to the next whitespace, replacing its
        // whole path and query with one marker.
        var pattern = "https://(?:www\\.)?" +
            System.Text.RegularExpressions.Regex.Escape("tikfinity.zerody.one") +
            "/\\S+";
        var withoutSource = System.Text.RegularExpressions.Regex.Replace(
            value,
            pattern,
            "[TIKFINITY_SOURCE_REDACTED]",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        // Catches cid or did values outside such a URL: did=abc-12 becomes did=[REDACTED], the
        // lookbehind keeping the key visible.
        return System.Text.RegularExpressions.Regex.Replace(
            withoutSource,
            "(?<=\\b(?:cid|did)=)[A-Za-z0-9_-]+",
            "[REDACTED]",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    }
}

public sealed class TikFinityProfileSwitcher : ITikFinityProfileSwitcher
{
    private readonly ITikFinityProfileStore store;
    private readonly ITikFinityConnector connector;
    private readonly ITikFinitySettingsStore settingsStore;

    public TikFinityProfileSwitcher(
        ITikFinityProfileStore store,
        ITikFinityConnector connector,
        ITikFinitySettingsStore settingsStore)
    {
        this.store = store;
        this.connector = connector;
        this.settingsStore = settingsStore;
    }

    public async Task<TikFinityProfileSwitchResult> SwitchAsync(
        Guid creatorId,
        Guid profileId,
        bool sessionActive,
        Func<Task<bool>> confirm,
        CancellationToken cancellationToken = default)
    {
        var profiles = await store.LoadAsync(cancellationToken);
        var target = profiles.Profiles.FirstOrDefault(x => x.Id == profileId);
        if (target is null)
            return TikFinityProfileSwitchResult.NotFound;
        // Confirmation runs before the already-active check, so reselecting the active profile
        // during a session still prompts; declining changes nothing.
        if (sessionActive && !await confirm())
            return TikFinityProfileSwitchResult.Cancelled;
        if (profiles.ActiveProfileId == profileId)
            return TikFinityProfileSwitchResult.Switched;

        // Read before DisconnectAsync so the reconnect below reflects the state before the switch.
        var reconnect = connector.Status.State is ConnectorState.Connected or ConnectorState.Reconnecting;
        await connector.DisconnectAsync(cancellationToken);

        // Profiles are saved before settings, so a failing settings save leaves the new profile
        // active with the old flags.
        profiles.ActiveProfileId = profileId;
        target.LastUsedAt = DateTimeOffset.UtcNow;
        await store.SaveAsync(profiles, cancellationToken);

        var settings = await settingsStore.LoadAsync(cancellationToken);
        settings.AutoConnect = target.AutoConnect;
        settings.ProcessChat = target.ProcessChat;
        settings.ProcessJoins = target.ProcessJoins;
        settings.ProcessFollows = target.ProcessFollows;
        settings.ProcessShares = target.ProcessShares;
        settings.ProcessGifts = target.ProcessGifts;
        settings.ProcessSubscriptions = target.ProcessSubscriptions;
        settings.ProcessTreasureChests = target.ProcessTreasureChests;
        await settingsStore.SaveAsync(settings, cancellationToken);

        if (reconnect)
        {
            var session = await connector.ConnectAsync(creatorId, cancellationToken);
            await session.StartAsync(cancellationToken);
        }

        return TikFinityProfileSwitchResult.Switched;
    }
}
