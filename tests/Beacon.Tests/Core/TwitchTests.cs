/*
 * Checks the Twitch path from raw EventSub JSON to chat events and sign-in state.
 * TwitchEventSubProtocol.Parse turns one frame into a message record, and TwitchNormalization
 * reads a ChatEvent or the stream state from that record. ChatEventProcessor then consumes the
 * result, which shows how duplicates are dropped. The sign-in tests drive
 * TwitchAuthenticationService through AuthRig, a single object that acts as both the HTTP client
 * and the token store and shares one TestClock with the service. Because the rig advances that
 * clock instead of sleeping, poll counts and token lifetimes can be asserted exactly.
 */
using System.Text.Json;
using Beacon.Core;
using Xunit;
using static Beacon.Tests.Core.CoreTestData;

namespace Beacon.Tests.Core;

public sealed class TwitchTests
{
    /// <summary>
    /// Builds a frame around a fixed metadata timestamp, which the first test expects to equal Now
    /// plus 5 s and 1234567 ticks. subscription_type is written only when a subscription is given,
    /// so session frames carry none. payload is spliced in unquoted and must already be JSON.
    /// </summary>
    private static string Frame(string id, string type, string? subscription = null, string payload = "{}") =>
        $$"""{"metadata":{"message_id":"{{id}}","message_type":"{{type}}","message_timestamp":"2026-12-14T18:00:05.1234567Z"{{(subscription is null ? "" : $",\"subscription_type\":\"{subscription}\"")}}},"payload":{{payload}}}""";

    /// <summary>
    /// Id "42", login, display name and text each land in one ChatEvent field; the first test
    /// checks the mapping.
    /// </summary>
    private const string ChatPayload = """{"subscription":{"type":"channel.chat.message","status":"enabled"},"event":{"chatter_user_id":"42","chatter_user_login":"sam","chatter_user_name":"Sam","message":{"text":"hello chat"}}}""";

    [Fact]
    public void Chat_notification_and_stream_online_are_read()
    {
        // The null-forgiving operator is needed because Parse returns null for an unreadable
        // frame.
        var chat = TwitchEventSubProtocol.Parse(Frame("m-1", "notification", "channel.chat.message", ChatPayload))!;
        Assert.Equal((TwitchEventSubMessageType.Notification, "m-1", "channel.chat.message", "enabled"), (chat.Type, chat.MessageId, chat.SubscriptionType, chat.SubscriptionStatus));
        var comment = TwitchNormalization.ToChatEvent(chat)!;
        // The ChatEvent time comes from the frame's metadata timestamp, not from the event body,
        // and its EventId is the message_id "m-1".
        Assert.Equal(new ChatEvent("42", "sam", "Sam", ChatEventType.Comment, "hello chat", Now.AddSeconds(5).AddTicks(1234567), "m-1", null, "channel.chat.message", null, Platform.Twitch), comment);
        Assert.False(TwitchNormalization.IsStreamOnline(chat));

        // A stream.online notification is recognised from its subscription type, and ToChatEvent
        // gives null for any notification that is not a chat message.
        var online = TwitchEventSubProtocol.Parse(Frame("m-2", "notification", "stream.online", """{"event":{"type":"live","started_at":"2026-12-14T17:58:00Z"}}"""))!;
        Assert.True(TwitchNormalization.IsStreamOnline(online));
        Assert.False(TwitchNormalization.IsStreamOffline(online));
        Assert.Null(TwitchNormalization.ToChatEvent(online));
        // StartedAt reads event.started_at, which is two minutes before Now in this payload.
        Assert.Equal(Now.AddMinutes(-2), TwitchNormalization.StartedAt(online));
        // With Event reset to a default JsonElement (kind Undefined), StartedAt falls back to the
        // frame's own Timestamp.
        Assert.Equal(online.Timestamp, TwitchNormalization.StartedAt(online with { Event = default }));
    }

    [Fact]
    public async Task A_repeated_message_id_is_dropped_by_the_chat_processor()
    {
        // One frame is parsed twice, so both ChatEvents share EventId "dup-7", which is what the
        // processor deduplicates on.
        var frame = Frame("dup-7", "notification", "channel.chat.message", ChatPayload);
        var repository = new InMemoryBeaconRepository();
        var processor = new ChatEventProcessor(repository, new MemoryWorkflowService(repository), Extractor(), new SettingsStore(), new ViewerCardPolicy(repository));
        var (creator, live) = (Guid.NewGuid(), Guid.NewGuid());
        var results = new List<ChatProcessingResult>();
        // Looping over the two characters of "12" just runs the body twice.
        foreach (var _ in "12")
        {
            var comment = TwitchNormalization.ToChatEvent(TwitchEventSubProtocol.Parse(frame)!)!;
            Assert.Equal("dup-7", comment.EventId);
            results.Add(await processor.ProcessAsync(creator, live, comment, new TikFinitySettings(), TimeSpan.FromSeconds(30)));
        }
        // Only the second pass is ignored, and it reports the duplicate as the reason.
        Assert.Equal((false, true, "Not shown: duplicate incoming event."), (results[0].WasIgnored, results[1].WasIgnored, results[1].Details));
        var viewer = Assert.Single(repository.Viewers);
        // A single profile with one observed comment shows that the ignored duplicate changed
        // nothing in the repository.
        Assert.Equal((Platform.Twitch, "42", "sam", 1), (viewer.Platform, viewer.StablePlatformViewerId, viewer.Username, viewer.TotalCommentsObserved));
    }

    [Fact]
    public void Session_frames_are_read()
    {
        // Keepalive seconds become a TimeSpan, a JSON null reconnect_url stays null, and a frame
        // with no event gives Event.ValueKind Undefined.
        var welcome = TwitchEventSubProtocol.Parse(Frame("w", "session_welcome", payload: """{"session":{"id":"S1","keepalive_timeout_seconds":10,"reconnect_url":null}}"""))!;
        Assert.Equal((TwitchEventSubMessageType.Welcome, "S1", TimeSpan.FromSeconds(10), null, JsonValueKind.Undefined),
            (welcome.Type, welcome.SessionId, welcome.KeepaliveTimeout, welcome.ReconnectUrl, welcome.Event.ValueKind));
        // keepalive_timeout_seconds of 0 is read as no timeout (null) rather than TimeSpan.Zero.
        var reconnect = TwitchEventSubProtocol.Parse(Frame("r", "session_reconnect", payload: """{"session":{"id":"S1","keepalive_timeout_seconds":0,"reconnect_url":"wss://eventsub.wss.twitch.tv/ws?x=1"}}"""))!;
        Assert.Equal((TwitchEventSubMessageType.Reconnect, null, "wss://eventsub.wss.twitch.tv/ws?x=1"), (reconnect.Type, reconnect.KeepaliveTimeout, reconnect.ReconnectUrl));
        Assert.Equal(TwitchEventSubMessageType.Revocation, TwitchEventSubProtocol.Parse(Frame("v", "revocation", "channel.chat.message", """{"subscription":{"status":"authorization_revoked"}}"""))!.Type);
        // This frame has no payload and an unparseable timestamp, yet it still parses; Timestamp
        // then falls back to the current time, so the assertion allows any value from the last
        // minute.
        var keepalive = TwitchEventSubProtocol.Parse("""{"metadata":{"message_id":"k","message_type":"session_keepalive","message_timestamp":"later"}}""")!;
        Assert.Equal((TwitchEventSubMessageType.Keepalive, null), (keepalive.Type, TwitchNormalization.ToChatEvent(keepalive)));
        Assert.InRange(keepalive.Timestamp, DateTimeOffset.UtcNow.AddMinutes(-1), DateTimeOffset.UtcNow);
    }

    /// <summary>
    /// Parse returns null instead of throwing for each of these: null input, malformed JSON, an
    /// array root, missing metadata, and an empty message_id.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("{not json")]
    [InlineData("[1]")]
    [InlineData("""{"payload":{}}""")]
    [InlineData("""{"metadata":{"message_id":"","message_type":"notification"}}""")]
    public void Unreadable_frames_give_null(string? json) => Assert.Null(TwitchEventSubProtocol.Parse(json));

    /// <summary>
    /// The expected string is id|login|display|text. A login alone is enough and also fills the
    /// display name. An id alone leaves the other fields empty. A display name with neither id nor
    /// login gives null.
    /// </summary>
    [Theory]
    [InlineData("""{"chatter_user_login":"sam","message":{"text":"hi"}}""", "|sam|sam|hi")]
    [InlineData("""{"chatter_user_id":"42"}""", "42|||")]
    [InlineData("""{"chatter_user_name":"Sam","message":{"text":"hi"}}""", null)]
    public void Chat_needs_an_id_or_a_login(string chatEvent, string? expected)
    {
        var message = TwitchEventSubProtocol.Parse(Frame("m", "notification", "channel.chat.message", $$"""{"event":{{chatEvent}}}"""))!;
        var comment = TwitchNormalization.ToChatEvent(message);
        Assert.Equal(expected, comment is null ? null : $"{comment.StableViewerId}|{comment.Username}|{comment.DisplayName}|{comment.Message}");
    }

    /// <summary>
    /// This is the validation answer for every access token except "bad". Its 4-hour lifetime, not
    /// the token's own expiry, sets the saved ExpiresAt.
    /// </summary>
    private static readonly TwitchValidation Sam = new("42", "sam", [TwitchAuth.ReadChatScope], TimeSpan.FromHours(4));

    /// <summary>
    /// The refresh token is "r" plus the access token, so "at-1" pairs with "rat-1". userId and
    /// login default to empty so the tests can see where the saved values come from.
    /// </summary>
    private static TwitchTokens Tokens(string access, string userId = "", string login = "") => new(access, "r" + access, Now.AddHours(1), [TwitchAuth.ReadChatScope], userId, login);

    [Fact]
    public async Task Device_code_sign_in_then_token_renewal_then_disconnect()
    {
        // Two Pending answers and then a grant make three polls. The 5 s interval is waited only
        // between polls, so the clock ends at Now + 10 s.
        var rig = new AuthRig(TwitchTokenResult.Pending(), TwitchTokenResult.Pending(), TwitchTokenResult.Granted(Tokens("at-1")));
        var authorization = await rig.Service.BeginAsync();
        Assert.Equal((TwitchAuthState.AwaitingAuthorization, "ABCD-EFGH", "Enter ABCD-EFGH at https://www.twitch.tv/activate to finish connecting Twitch."),
            (rig.Service.Status.State, rig.Service.Status.UserCode, rig.Service.Status.Message));

        var status = await rig.Service.CompleteAsync(authorization);

        Assert.Equal((TwitchAuthState.Connected, "Connected to Twitch as sam.", "sam"), (status.State, status.Message, status.Login));
        Assert.Equal((3, Now.AddSeconds(10)), (rig.Polls, rig.Clock.Now));
        // Expiry is the completion time (Now + 10 s) plus the 4-hour validation lifetime; the
        // one-hour expiry in Tokens is not used.
        Assert.Equal(("at-1", "42", Now.AddSeconds(10).AddHours(4)), (rig.Saved!.AccessToken, rig.Saved.UserId, rig.Saved.ExpiresAt));
        Assert.Equal("at-1", await rig.Service.GetAccessTokenAsync());

        // The clock moves to four minutes before the saved expiry, and the next
        // GetAccessTokenAsync already renews instead of returning "at-1".
        rig.Clock.Now += TimeSpan.FromHours(4) - TimeSpan.FromMinutes(4);
        rig.Refresh = TwitchTokenResult.Granted(Tokens("at-2"));
        Assert.Equal("at-2", await rig.Service.GetAccessTokenAsync());
        // Renewal sends the saved refresh token. The stored record keeps user id "42" and its
        // login even though the refreshed Tokens have both empty.
        Assert.Equal(("rat-1", "at-2", "42", "sam"), (rig.RefreshedWith, rig.Saved.AccessToken, rig.Saved.UserId, rig.Saved.Login));

        await rig.Service.DisconnectAsync();
        // Disconnect empties the store and resets Status, after which no token or broadcaster id
        // is available.
        Assert.Equal((null, TwitchAuthState.NotConnected, TwitchAuthStatus.DisconnectedMessage), (rig.Saved, rig.Service.Status.State, rig.Service.Status.Message));
        Assert.Null(await rig.Service.GetAccessTokenAsync());
        Assert.Null(rig.Service.BroadcasterUserId);
    }

    /// <summary>
    /// Trace for 8 s: with a 5 s interval, polls run at 0 s and 5 s, and the next due time of 10 s
    /// is past expiry, giving 2 polls. A code that has already expired is never polled.
    /// </summary>
    [Theory]
    [InlineData(8, 2)]
    [InlineData(0, 0)]
    public async Task An_expired_device_code_stops_polling(int expiresInSeconds, int polls)
    {
        var rig = new AuthRig(TwitchTokenResult.Pending(), TwitchTokenResult.Pending(), TwitchTokenResult.Pending());
        // BeginAsync gives a 30-minute code; the with expression shortens it for this case.
        var authorization = (await rig.Service.BeginAsync()) with { ExpiresAt = Now.AddSeconds(expiresInSeconds) };
        var status = await rig.Service.CompleteAsync(authorization);
        Assert.Equal((TwitchAuthState.NotConnected, "That Twitch code expired before it was entered. Start again to get a new one."), (status.State, status.Message));
        Assert.Equal((polls, (object?)null), (rig.Polls, rig.Saved));
    }

    /// <summary>
    /// declined and failed stop after one poll with no waiting. SlowDown makes the next wait 10 s
    /// instead of 5 s. A Granted result with no tokens is polled again after the normal 5 s. Tokens
    /// that fail validation ("bad") end the flow unsaved.
    /// </summary>
    [Theory]
    [InlineData("declined", TwitchAuthState.NotConnected, 1, 0, "Twitch did not complete the connection. Start again to get a new code.")]
    [InlineData("failed", TwitchAuthState.Unavailable, 1, 0, "WelriTia could not reach Twitch. Check your connection and try again.")]
    [InlineData("slow", TwitchAuthState.Connected, 2, 10, "Connected to Twitch as sam.")]
    [InlineData("empty-grant", TwitchAuthState.Connected, 2, 5, "Connected to Twitch as sam.")]
    [InlineData("refused-token", TwitchAuthState.NotConnected, 1, 0, "Twitch did not accept that connection. Try again.")]
    public async Task Device_code_poll_outcomes(string first, TwitchAuthState state, int polls, int seconds, string message)
    {
        // The second scripted result is always a grant, and only two results exist, so a third
        // poll would index past the array.
        var rig = new AuthRig(first switch
        {
            "declined" => TwitchTokenResult.Declined("no"),
            "failed" => TwitchTokenResult.Failed("down"),
            "slow" => TwitchTokenResult.SlowDown(),
            "empty-grant" => new TwitchTokenResult(TwitchTokenOutcome.Granted),
            _ => TwitchTokenResult.Granted(Tokens("bad")),
        }, TwitchTokenResult.Granted(Tokens("at-1")));
        var status = await rig.Service.CompleteAsync(await rig.Service.BeginAsync());
        Assert.Equal((state, message, polls, Now.AddSeconds(seconds)), (status.State, status.Message, rig.Polls, rig.Clock.Now));
        // Tokens are stored exactly when the final state is Connected.
        Assert.Equal(state == TwitchAuthState.Connected, rig.Saved is not null);
    }

    /// <summary>
    /// A declined renewal needs a new sign-in and clears the stored tokens. A failed or throwing
    /// renewal reports Unavailable but keeps the tokens, so BroadcasterUserId is still known.
    /// </summary>
    [Theory]
    [InlineData("declined", TwitchAuthState.SignInRequired, false)]
    [InlineData("failed", TwitchAuthState.Unavailable, true)]
    [InlineData("throws", TwitchAuthState.Unavailable, true)]
    public async Task A_renewal_that_does_not_succeed_gives_no_token(string refresh, TwitchAuthState state, bool kept)
    {
        var rig = new AuthRig();
        // Expiry only two minutes away forces GetAccessTokenAsync to renew first.
        rig.Saved = Tokens("old", "42", "sam") with { ExpiresAt = Now.AddMinutes(2) };
        rig.Refresh = refresh == "declined" ? TwitchTokenResult.Declined("invalid refresh token") : TwitchTokenResult.Failed("timeout");
        rig.RefreshThrows = refresh == "throws";

        Assert.Null(await rig.Service.GetAccessTokenAsync());
        Assert.Equal((state, kept), (rig.Service.Status.State, rig.Saved is not null));
        Assert.Equal(kept ? "42" : null, rig.Service.BroadcasterUserId);
    }

    /// <summary>
    /// One object serves as both auth client and token store, so each test sees the service's saves
    /// directly in Saved. Polls counts exchange calls and also indexes the scripted results in
    /// order.
    /// </summary>
    private sealed class AuthRig : ITwitchAuthClient, ITwitchTokenStore
    {
        private readonly TwitchTokenResult[] polls;

        public AuthRig(params TwitchTokenResult[] polls)
        {
            this.polls = polls;
            // The auto-property initializer for Clock runs before the constructor body, so the
            // service receives a live clock.
            Service = new TwitchAuthenticationService(this, this, Clock);
        }

        public TestClock Clock { get; } = new(Now);
        public TwitchAuthenticationService Service { get; }
        public TwitchTokens? Saved { get; set; }
        public int Polls { get; private set; }
        public TwitchTokenResult? Refresh { get; set; }
        public bool RefreshThrows { get; set; }
        public string? RefreshedWith { get; private set; }

        public Task<TwitchTokens?> LoadAsync(CancellationToken ct) => Task.FromResult(Saved);
        public Task SaveAsync(TwitchTokens tokens, CancellationToken ct) { Saved = tokens; return Task.CompletedTask; }
        public Task ClearAsync(CancellationToken ct) { Saved = null; return Task.CompletedTask; }

        /// <summary>
        /// The device code embeds the requested scopes, so ExchangeDeviceCodeAsync can assert that
        /// the same scopes come back.
        /// </summary>
        public Task<TwitchDeviceAuthorization> StartDeviceAuthorizationAsync(IReadOnlyList<string> scopes, CancellationToken ct) =>
            Task.FromResult(new TwitchDeviceAuthorization("dev-" + string.Join(',', scopes), "ABCD-EFGH", "https://www.twitch.tv/activate", Clock.Now.AddMinutes(30), TimeSpan.FromSeconds(5)));

        public Task<TwitchTokenResult> ExchangeDeviceCodeAsync(string deviceCode, IReadOnlyList<string> scopes, CancellationToken ct)
        {
            Assert.Equal("dev-" + string.Join(',', scopes), deviceCode);
            return Task.FromResult(polls[Polls++]);
        }

        public Task<TwitchTokenResult> RefreshAsync(string refreshToken, CancellationToken ct)
        {
            RefreshedWith = refreshToken;
            // Because this method is not async, the throw expression raises HttpRequestException
            // synchronously, before any Task is returned.
            return RefreshThrows ? throw new HttpRequestException("offline") : Task.FromResult(Refresh!);
        }

        /// <summary>
        /// Returning null for "bad" drives the "refused-token" case.
        /// </summary>
        public Task<TwitchValidation> ValidateAsync(string accessToken, CancellationToken ct) =>
            Task.FromResult(accessToken == "bad" ? null! : Sam);
    }
}
