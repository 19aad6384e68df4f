/*
 * Tests how live sessions are tracked and persisted. The coordinator writes a session to the store
 * once per session id and forgets it on completion or End; failed writes leave its memory such
 * that a retry behaves correctly. PlatformLiveState decides when the studio as a whole goes on and
 * off air across platforms, and LiveSessionState holds the current session id and whether it still
 * needs persisting.
 */
using Beacon.Core;
using Xunit;
using static Beacon.Tests.Core.CoreTestData;

namespace Beacon.Tests.Core;

public sealed class LiveSessionTests
{
    /// <summary>
    /// One random creator id shared by every test in this class.
    /// </summary>
    private static readonly Guid Creator = Guid.NewGuid();

    /// <summary>
    /// Fake store: FailNext makes the next add or complete throw once and then clears itself;
    /// completion looks the session up by both session id and creator id.
    /// </summary>
    private sealed class SessionStore : ILiveSessionStore
    {
        public readonly List<StreamSession> Sessions = [];
        public bool FailNext;

        public Task AddStreamSessionAsync(StreamSession session, CancellationToken cancellationToken = default)
        {
            if (FailNext) { FailNext = false; throw new IOException("disk full"); }
            Sessions.Add(session);
            return Task.CompletedTask;
        }

        public Task CompleteStreamSessionAsync(Guid creatorId, Guid sessionId, DateTimeOffset endedAt, CancellationToken cancellationToken = default)
        {
            if (FailNext) { FailNext = false; throw new IOException("disk full"); }
            var session = Sessions.Single(s => s.Id == sessionId && s.CreatorAccountId == creatorId);
            (session.EndedAt, session.EndState) = (endedAt, SessionEndState.Completed);
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task First_streamer_persists_the_session_others_attach_and_complete_forgets_it()
    {
        var store = new SessionStore();
        var coordinator = new LiveSessionCoordinator(store);
        var id = Guid.NewGuid();

        // The first EnsureAsync for an id writes the session; the second returns a new object with
        // its own start time and writes nothing.
        var first = await coordinator.EnsureAsync(Creator, id, isSimulated: true, Now);
        var second = await coordinator.EnsureAsync(Creator, id, isSimulated: true, Now.AddMinutes(2));
        var stored = Assert.Single(store.Sessions);
        Assert.Same(first, stored);
        Assert.Equal((id, Creator, true, Now), (stored.Id, stored.CreatorAccountId, stored.IsSimulated, stored.StartedAt));
        Assert.NotSame(stored, second);
        Assert.Equal(Now.AddMinutes(2), second.StartedAt);

        // Completion stamps the stored session and makes the coordinator forget the id, so the
        // next EnsureAsync writes a second session with the same id.
        await coordinator.CompleteAsync(Creator, id, Now.AddHours(1));
        Assert.Equal((Now.AddHours(1), SessionEndState.Completed), (stored.EndedAt, stored.EndState));
        await coordinator.EnsureAsync(Creator, id, false, Now.AddHours(2));
        Assert.Equal(2, store.Sessions.Count);
    }

    [Fact]
    public async Task A_failed_write_leaves_the_session_for_a_retry_and_a_failed_completion_keeps_it_known()
    {
        var store = new SessionStore { FailNext = true };
        var coordinator = new LiveSessionCoordinator(store);
        var id = Guid.NewGuid();

        // A failed add is rethrown and the id is not remembered, so the retry writes the session.
        await Assert.ThrowsAsync<IOException>(() => coordinator.EnsureAsync(Creator, id, false, Now));
        Assert.Empty(store.Sessions);
        await coordinator.EnsureAsync(Creator, id, false, Now);
        Assert.Single(store.Sessions);

        store.FailNext = true;
        // A failed completion keeps the id known, so EnsureAsync adds nothing; End then forgets it
        // without touching the store.
        await Assert.ThrowsAsync<IOException>(() => coordinator.CompleteAsync(Creator, id, Now.AddHours(1)));
        await coordinator.EnsureAsync(Creator, id, false, Now);
        Assert.Single(store.Sessions);
        coordinator.End(id);
        await coordinator.EnsureAsync(Creator, id, false, Now);
        Assert.Equal(2, store.Sessions.Count);
    }

    [Fact]
    public void Platforms_take_the_studio_on_air_first_and_off_air_last()
    {
        var state = new PlatformLiveState();
        // MarkLive returns true only for the platform that takes the studio on air; later
        // platforms and repeats return false.
        Assert.True(state.MarkLive(Platform.TikTok));
        Assert.False(state.MarkLive(Platform.Twitch));
        Assert.False(state.MarkLive(Platform.TikTok));
        Assert.Equal([Platform.TikTok, Platform.Twitch], state.LivePlatforms.Order());

        // MarkEnded returns true only when the last live platform ends.
        Assert.False(state.MarkEnded(Platform.TikTok, Now));
        Assert.True(state.IsAnyLive);
        Assert.False(state.IsLive(Platform.TikTok));
        Assert.True(state.MarkEnded(Platform.Twitch, Now));
        Assert.False(state.MarkEnded(Platform.Twitch, Now));
        Assert.False(state.IsAnyLive);

        state.MarkLive(Platform.Twitch);
        // After going live again, an end stamped at the same time as the previous end is ignored
        // and the platform stays live; one five minutes later takes it off air.
        Assert.False(state.MarkEnded(Platform.Twitch, Now));
        Assert.True(state.IsLive(Platform.Twitch));
        Assert.True(state.MarkEnded(Platform.Twitch, Now.AddMinutes(5)));
        state.MarkLive(Platform.TikTok);
        // Disconnected reports true once, then false because the platform is no longer live.
        Assert.True(state.Disconnected(Platform.TikTok));
        Assert.False(state.Disconnected(Platform.TikTok));

        // Twitch reports its own live state; TikTok does not.
        Assert.True(PlatformLiveState.ReportsOwnLiveState(Platform.Twitch));
        Assert.False(PlatformLiveState.ReportsOwnLiveState(Platform.TikTok));
    }

    [Fact]
    public void Session_state_begins_with_the_connection_id_attaches_and_takes_fresh_ids_later()
    {
        var state = new LiveSessionState();
        var connection = Guid.NewGuid();

        // The first begin takes the connection id as the session id; a second call while on air
        // keeps the id and start time.
        Assert.True(state.BeginOrResume(connection, Now));
        Assert.Equal((connection, Now, true), (state.SessionId, state.StartedAt, state.NeedsPersisting));
        Assert.False(state.BeginOrResume(Guid.NewGuid(), Now.AddMinutes(1)));
        Assert.Equal((connection, Now), (state.SessionId, state.StartedAt));
        state.MarkPersisted();
        Assert.False(state.NeedsPersisting);

        Assert.True(state.End());
        Assert.False(state.End());
        Assert.Equal((false, false, (DateTimeOffset?)null), (state.IsOnAir, state.IsPersisted, state.StartedAt));
        // After End the same connection id gets a fresh session id, so an ended session is not
        // reused.
        Assert.True(state.BeginOrResume(connection, Now.AddHours(1)));
        Assert.NotEqual(connection, state.SessionId);
        Assert.True(state.NeedsPersisting);

        // Reset clears everything, so the connection id can be used as the session id again.
        state.Reset();
        Assert.Equal((false, Guid.Empty), (state.IsOnAir, state.SessionId));
        state.BeginOrResume(connection, Now.AddHours(2));
        Assert.Equal(connection, state.SessionId);
    }
}
