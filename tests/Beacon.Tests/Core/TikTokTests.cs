/*
 * Checks TikTok ingestion: parsing raw event JSON into chat events, switching between saved
 * connection profiles, and validating and redacting connection sources and endpoints. Profile
 * switching runs against SwitchRig, one fake that acts as the profile store, settings store,
 * connector and session at once. It records each call in Log, so the tests can assert the exact
 * order of disconnect, saves, connect and start.
 */
using System.Text;
using System.Text.Json;
using Beacon.Core;
using Beacon.Sdk.Contracts;
using Xunit;

namespace Beacon.Tests.Core;

public sealed class TikTokTests
{
    /// <summary>
    /// The parser takes bytes, so each test payload is UTF-8 encoded first.
    /// </summary>
    private static ChatEvent? Parse(string json) => BetterTokEventParser.Parse(Encoding.UTF8.GetBytes(json));

    [Fact]
    public void BetterTok_chat_gift_and_join_become_chat_events()
    {
        // The event name and username are trimmed and the name is matched case-insensitively,
        // while RawEventType keeps the trimmed original; the millisecond timestamp becomes
        // CoreTestData.Now.
        var chat = Parse("""{"event":" Chat ","userId":"7001","username":" sam_tt ","nickname":"Sam","comment":"hi all","avatar_url":"https://a/s.png","timestamp":1797271200000}""");
        Assert.Equal((ChatEventType.Comment, "7001", "sam_tt", "Sam", "hi all", "Chat", Platform.TikTok),
            (chat!.Type, chat.StableViewerId, chat.Username, chat.DisplayName, chat.Message, chat.RawEventType, chat.Platform));
        Assert.Equal((CoreTestData.Now, "https://a/s.png"), (chat.OccurredAt, chat.AvatarUrl));

        // With no username, value1 supplies both the username and the display name; a gift carries
        // no message, so the comment is dropped.
        var gift = Parse("""{"event":"gift","userId":"7002","value1":"jo","giftId":"5655","giftName":"Rose","coins":1.4,"repeatCount":0,"comment":"ignored"}""");
        Assert.Equal((ChatEventType.Gift, "jo", "jo", null), (gift!.Type, gift.Username, gift.DisplayName, gift.Message));
        // Both trailing numbers come out as a whole 1, from coins of 1.4 and a repeat count of 0.
        Assert.Equal(new ChatEventMetadata("5655", "Rose", 1, 1), gift.Metadata);

        // A member event becomes Joined. With no userId the stable id is empty, content is not
        // used as a message, and an unreadable timestamp falls back to the current time.
        var join = Parse("""{"event":"member","username":"kit","content":"x","timestamp":"soon"}""");
        Assert.Equal((ChatEventType.Joined, "", "kit", null), (join!.Type, join.StableViewerId, join.Username, join.Message));
        Assert.InRange(join.OccurredAt, DateTimeOffset.UtcNow.AddMinutes(-1), DateTimeOffset.UtcNow);
        Assert.Equal(ChatEventType.Follow, Parse("""{"event":"FOLLOW","username":"a"}""")!.Type);
    }

    /// <summary>
    /// Cases: an event kind that is not handled, no event field, a username and value1 that are
    /// both blank, and a JSON array instead of an object.
    /// </summary>
    [Theory]
    [InlineData("""{"event":"like","username":"sam"}""")]
    [InlineData("""{"username":"sam","comment":"hi"}""")]
    [InlineData("""{"event":"chat","username":"  ","value1":"","comment":"hi"}""")]
    [InlineData("""["chat"]""")]
    public void BetterTok_ignores_unknown_kinds_nameless_viewers_and_non_objects(string json) => Assert.Null(Parse(json));

    [Fact]
    public void BetterTok_malformed_payload_throws()
    {
        // A truncated object surfaces as JsonException or a subtype, not as null.
        Assert.ThrowsAny<JsonException>(() => Parse("""{"event":"chat","username":"sam" """));
        // A coin count too large for its target type throws OverflowException instead of being
        // clamped.
        Assert.Throws<OverflowException>(() => Parse("""{"event":"gift","username":"sam","coins":1e12}"""));
    }

    [Fact]
    public async Task Switching_profile_disconnects_saves_copies_settings_and_reconnects()
    {
        // The target turns off chat, gift and treasure-chest processing but leaves joins at their
        // default, and the saved settings then mirror exactly that.
        var target = new TikFinityConnectionProfile { Name = "Alt", AutoConnect = true, ProcessChat = false, ProcessGifts = false, ProcessTreasureChests = false };
        var main = new TikFinityConnectionProfile();
        var rig = new SwitchRig(main, target, ConnectorState.Connected);
        var creator = Guid.NewGuid();

        // No LIVE session is active, so no confirmation is asked; the callback throws to prove it
        // is never invoked.
        Assert.Equal(TikFinityProfileSwitchResult.Switched, await rig.Switcher.SwitchAsync(creator, target.Id, false, () => throw new InvalidOperationException()));

        Assert.Equal(target.Id, rig.Profiles.ActiveProfileId);
        // Only the profile switched to is stamped as last used.
        Assert.InRange(target.LastUsedAt!.Value, DateTimeOffset.UtcNow.AddMinutes(-1), DateTimeOffset.UtcNow);
        Assert.Null(main.LastUsedAt);
        var s = rig.Saved!;
        Assert.Equal((true, false, true, false, false), (s.AutoConnect, s.ProcessChat, s.ProcessJoins, s.ProcessGifts, s.ProcessTreasureChests));
        // The connector is disconnected before either store is saved, and it reconnects for the
        // given creator only afterwards.
        Assert.Equal(["disconnect", "save-profiles", "save-settings", $"connect {creator}", "start"], rig.Log);
    }

    /// <summary>
    /// Cases: an unknown id, a user who declines during a LIVE, re-picking the active profile, a
    /// connector already disconnected (saved but not reconnected), and a reconnecting connector
    /// with no LIVE running (full cycle, no prompt).
    /// </summary>
    [Theory]
    [InlineData("missing", false, false, ConnectorState.Connected, TikFinityProfileSwitchResult.NotFound, "")]
    [InlineData("target", true, false, ConnectorState.Connected, TikFinityProfileSwitchResult.Cancelled, "confirm")]
    [InlineData("active", true, true, ConnectorState.Connected, TikFinityProfileSwitchResult.Switched, "confirm")]
    [InlineData("target", true, true, ConnectorState.Disconnected, TikFinityProfileSwitchResult.Switched, "confirm,disconnect,save-profiles,save-settings")]
    [InlineData("target", false, false, ConnectorState.Reconnecting, TikFinityProfileSwitchResult.Switched, "disconnect,save-profiles,save-settings,connect,start")]
    public async Task Profile_switch_paths(string pick, bool sessionActive, bool answer, ConnectorState state, TikFinityProfileSwitchResult expected, string log)
    {
        var active = new TikFinityConnectionProfile();
        var target = new TikFinityConnectionProfile();
        var rig = new SwitchRig(active, target, state);
        var id = pick switch { "target" => target.Id, "active" => active.Id, _ => Guid.NewGuid() };

        // The confirmation callback logs itself, so the prompt's position in the call order is
        // checked too.
        var result = await rig.Switcher.SwitchAsync(Guid.Empty, id, sessionActive, () => { rig.Log.Add("confirm"); return Task.FromResult(answer); });

        Assert.Equal(expected, result);
        // Only the first word of each entry is compared, so the creator id appended to connect
        // does not matter.
        Assert.Equal(log, string.Join(',', rig.Log.Select(x => x.Split(' ')[0])));
        // The active profile changes only on paths that saved the profile collection.
        Assert.Equal(log.Contains("save-profiles") ? id : active.Id, rig.Profiles.ActiveProfileId);
    }

    /// <summary>
    /// Accepted sources may have surrounding spaces, an upper-case or www host, a nested dock path,
    /// and an upper-case, percent-encoded query. Rejected ones cover a missing scheme, plain HTTP,
    /// a lookalike host suffix, an unsupported widget, a repeated parameter, a did containing a dot
    /// and a missing did.
    /// </summary>
    [Theory]
    [InlineData(" https://tikfinity.zerody.one/widget/activity-feed?cid=C_1&did=d-2 ", "Activity Feed C_1 d-2", "TikFinity personal source validated.")]
    [InlineData("https://WWW.tikfinity.zerody.one/widget/dock/chat/?CID=abc&did=x%5Fy", "Dock abc x_y", "TikFinity personal source validated.")]
    [InlineData("tikfinity.zerody.one/widget/dock?cid=a&did=b", null, "Paste a complete TikFinity HTTPS URL.")]
    [InlineData("http://tikfinity.zerody.one/widget/dock?cid=a&did=b", null, "TikFinity personal sources must use HTTPS.")]
    [InlineData("https://tikfinity.zerody.one.evil.io/widget/dock?cid=a&did=b", null, "This is not an allowed TikFinity source hostname.")]
    [InlineData("https://tikfinity.zerody.one/widget/goal?cid=a&did=b", null, "Use a supported TikFinity activity-feed or dock URL.")]
    [InlineData("https://tikfinity.zerody.one/widget/dock?cid=a&cid=b&did=c", null, "The TikFinity URL query is malformed.")]
    [InlineData("https://tikfinity.zerody.one/widget/dock?cid=a&did=b.c", null, "The TikFinity URL must contain valid cid and did values.")]
    [InlineData("https://tikfinity.zerody.one/widget/dock?cid=a", null, "The TikFinity URL must contain valid cid and did values.")]
    public void Source_validator(string source, string? accepted, string message)
    {
        var result = new TikFinitySourceValidator().Validate(source);
        Assert.Equal((accepted is not null, message), (result.IsValid, result.Message));
        // A valid result is flattened to widget type, customer id and dock id, so it can be
        // compared as one string.
        Assert.Equal(accepted, result.IsValid ? $"{result.WidgetType} {result.CustomerId} {result.DockId}" : null);
    }

    /// <summary>
    /// A null endpoint falls back to the default. Custom endpoints are accepted in Advanced mode
    /// for loopback IPv4, IPv6 and a .local name, and refused for an http scheme and a LAN address.
    /// </summary>
    [Theory]
    [InlineData(null, false, true, "ws://localhost:21213/", "Using the documented TikFinity local Event API.")]
    [InlineData("ws://127.0.0.1:9000/", false, false, null, "Enable Advanced mode before changing the documented endpoint.")]
    [InlineData("ws://127.0.0.1:9000/", true, true, "ws://127.0.0.1:9000/", "Advanced local endpoint accepted. Changing it may break TikFinity integration.")]
    [InlineData("wss://[::1]:9000/", true, true, "wss://[::1]:9000/", "Advanced local endpoint accepted. Changing it may break TikFinity integration.")]
    [InlineData("ws://studio.local:21213/", true, true, "ws://studio.local:21213/", "Advanced local endpoint accepted. Changing it may break TikFinity integration.")]
    [InlineData("http://localhost:21213/", true, false, null, "Use a valid ws:// or wss:// endpoint.")]
    [InlineData("ws://192.168.1.20:21213/", true, false, null, "TikFinity Event Connection endpoints must stay on this computer (localhost).")]
    public void Endpoint_validator(string? endpoint, bool advanced, bool valid, string? uri, string message)
    {
        var result = new TikFinityEndpointValidator().Validate(endpoint, advanced);
        Assert.Equal((valid, uri, message), (result.IsValid, result.Endpoint?.ToString(), result.Message));
    }

    /// <summary>
    /// A full source URL is replaced whole, bare cid and did values are masked, and a longer name
    /// that merely ends in cid is left alone; null yields an empty string.
    /// </summary>
    [Theory]
    [InlineData("connect https://www.TikFinity.zerody.one/widget/dock?cid=abc&did=d1 failed", "connect [TIKFINITY_SOURCE_REDACTED] failed")]
    [InlineData("retry cid=abc&did=x-9 code=7", "retry cid=[REDACTED]&did=[REDACTED] code=7")]
    [InlineData("no secrets here: acid=1", "no secrets here: acid=1")]
    [InlineData(null, "")]
    public void Log_redactor(string? line, string expected) => Assert.Equal(expected, TikFinityLogRedactor.Redact(line));

    /// <summary>
    /// Implements every dependency of the switcher in one object, so all calls land in the same
    /// Log; the switcher is built with this for all three arguments.
    /// </summary>
    private sealed class SwitchRig : ITikFinityProfileStore, ITikFinityConnector, ITikFinitySettingsStore, ITikFinitySession
    {
        public SwitchRig(TikFinityConnectionProfile active, TikFinityConnectionProfile other, ConnectorState state)
        {
            Profiles = new TikFinityProfileCollection { ActiveProfileId = active.Id, Profiles = [active, other] };
            Status = new ConnectorStatus(state, state.ToString());
            Switcher = new TikFinityProfileSwitcher(this, this, this);
        }

        public TikFinityProfileSwitcher Switcher { get; }
        public TikFinityProfileCollection Profiles { get; }
        public TikFinitySettings? Saved { get; private set; }
        public List<string> Log { get; } = [];
        public ConnectorStatus Status { get; private set; }

        /// <summary>
        /// Returns the same collection instance, so ActiveProfileId changes made by the switcher
        /// show up in Profiles without a reload.
        /// </summary>
        Task<TikFinityProfileCollection> ITikFinityProfileStore.LoadAsync(CancellationToken ct) => Task.FromResult(Profiles);
        public Task SaveAsync(TikFinityProfileCollection profiles, CancellationToken ct) { Log.Add("save-profiles"); return Task.CompletedTask; }
        /// <summary>
        /// These two members throw, so the switch paths under test must not call them.
        /// </summary>
        public Task<TikFinityConnectionProfile?> GetActiveAsync(CancellationToken ct) => throw new NotSupportedException();
        public Task RemoveSourceAsync(Guid profileId, CancellationToken ct) => throw new NotSupportedException();
        /// <summary>
        /// Settings load as the last saved value, or as defaults before any save.
        /// </summary>
        Task<TikFinitySettings> ITikFinitySettingsStore.LoadAsync(CancellationToken ct) => Task.FromResult(Saved ?? new TikFinitySettings());
        public Task SaveAsync(TikFinitySettings settings, CancellationToken ct) { Saved = settings; Log.Add("save-settings"); return Task.CompletedTask; }

        public Task<ITikFinitySession> ConnectAsync(Guid creatorId, CancellationToken ct)
        {
            Log.Add($"connect {creatorId}");
            // Connecting leaves the status at Connecting; only StartAsync moves it to Connected.
            Status = Status with { State = ConnectorState.Connecting };
            // The rig returns itself as the session, so StartAsync on that session is logged here
            // too.
            return Task.FromResult<ITikFinitySession>(this);
        }

        public Task DisconnectAsync(CancellationToken ct)
        {
            Log.Add("disconnect");
            Status = Status with { State = ConnectorState.Disconnected };
            return Task.CompletedTask;
        }

        public Task StartAsync(CancellationToken ct)
        {
            Log.Add("start");
            Status = Status with { State = ConnectorState.Connected };
            return Task.CompletedTask;
        }
    }
}
