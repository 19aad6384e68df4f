/*
 * Checks auto-join at launch and reconnect after a drop, first end to end and then rule by rule.
 * The integration tests start a host Session, send console-style commands (server, drop, beacon
 * cancel, key/pad/click input) and advance frames, then assert on the console output and the text
 * from Session.Screen. The later tests call ConnectionOutcomes, ReconnectRules, ReconnectSession,
 * AutoJoinRules and AutoJoinCountdown directly with plain numbers, so the timings seen end to end
 * can be traced to a rule. Setup writes the config before each Session starts, and Dispose deletes
 * it afterwards.
 */
using BeaconHost;
using ZalraRia.Beacon.Joining;
using ZalraRia.Beacon.Runtime;
using ZalraRia.Beacon.Servers;
using Xunit;
using static Beacon.Tests.PluginCollection;

namespace Beacon.Tests;

// Auto-join at launch (countdown card, cancel, launch arguments) and reconnect after a drop (backoff, Attempts, server lock).
[Collection("Plugin")]
public sealed class AutoJoinTests : IDisposable
{
    /// <summary>
    /// Home matches the address of the saved default server, and InWorld is the screen text that
    /// appears once the session has joined it.
    /// </summary>
    private const string Home = "127.0.0.1:2456";
    private const string InWorld = "In the world (Game: " + Home + ")";
    /// <summary>
    /// Dispose removes the folder's parent rather than the folder itself, so everything created
    /// under it for this test is deleted.
    /// </summary>
    private readonly string folder = Session.NewFolder();

    /// <summary>
    /// Formats the same localized string the plug-in prints, so a change to the text does not break
    /// these assertions.
    /// </summary>
    private static string Text(string key, params object[] args) => string.Format(En[key], args);

    public void Dispose()
    {
        if (Directory.Exists(folder)) Directory.Delete(Path.GetDirectoryName(folder)!, true);
    }

    // Home (the default) and Friends saved; the .cfg holds the given lines (AutoJoin on unless they say otherwise).
    private void Setup(string cfg = "")
    {
        // The server list sits under config/Cyribex/beacon and the .cfg at the config root, both
        // of which must exist before Session.Start reads them.
        string config = Path.Combine(folder, "config");
        Directory.CreateDirectory(Path.Combine(config, "Cyribex", "beacon"));
        File.WriteAllText(Path.Combine(config, "Cyribex", "beacon", "servers.json"), """
            {"servers":[{"name":"Home","address":"127.0.0.1:2456","secretRef":"0123456789abcdef0123456789abcdef","default":true},
             {"name":"Friends","address":"play.example.org:2457","secretRef":"fedcba9876543210fedcba9876543210"}]}
            """);
        // Semicolons become newlines, so one InlineData string can hold several lines. Keys before
        // any header fall under [AutoJoin], and a "[Reconnect]" entry opens a new section.
        File.WriteAllText(Path.Combine(config, "com.cyribex.beacon.cfg"), "[AutoJoin]\nEnabled = true\n" + cfg.Replace(";", "\n"));
    }

    [Fact]
    public void Countdown_card_counts_down_and_joins_the_default_server_as_the_set_character()
    {
        // In the host's frame timing, 60 frames move the card from 3 to 2. The world is not
        // reached by frame 160 but is by frame 180, just after the 3 s countdown ends.
        Setup("Character = bjorn;CountdownSeconds = 3");
        using Session session = Session.Start(folder, launchArgs: Array.Empty<string>());
        session.Run("server " + Home);
        Assert.Contains(Text("autojoin_countdown", "Home", 3), session.Output);
        Assert.Contains(Text("card_autojoin", "Home", 3), Session.Screen());
        session.Frames(60);
        Assert.Contains(Text("card_autojoin", "Home", 2), Session.Screen());
        session.Frames(100);
        Assert.DoesNotContain("In the world", Session.Screen());
        session.Frames(20);
        Assert.Contains(InWorld, Session.Screen());
        Assert.DoesNotContain("BeaconJoinCard", Session.Screen());
        // The configured character name is matched against the profile name regardless of case.
        Assert.Equal("Bjorn", session.Menu.m_profiles[session.Menu.m_profileIndex].GetName());
    }

    [Theory]
    [InlineData("beacon cancel")]
    [InlineData("key Escape")]
    [InlineData("pad DpadDown")]
    [InlineData("click Cancel")]
    [InlineData("click Start;click Meadworks_Beacon")]
    public void Cancel_stops_the_countdown(string lines)
    {
        Setup();
        using Session session = Session.Start(folder, launchArgs: Array.Empty<string>());
        session.Run("server " + Home);
        // The output of every input is concatenated, so the cancel message may come from any step
        // of the path.
        string said = string.Concat(lines.Split(';').Select(session.Run));
        Assert.Contains(Text("autojoin_canceled"), said);
        session.Frames(400);
        Assert.DoesNotContain("BeaconJoinCard", Session.Screen());
        Assert.DoesNotContain("In the world", Session.Screen());
        Assert.Contains(En["cmd_cancel_none"], session.Run("beacon cancel"));
    }

    // The plug-in reads the process's own command line: the start runs as a child process.
    [Theory]
    [InlineData("+connect", Home)]
    [InlineData("-joincode", "ABC123")]
    public void A_launch_connect_argument_makes_auto_join_step_aside(string flag, string value)
    {
        Setup();
        // The script joins and waits 400 frames, well past the default 5 s countdown. The plug-in
        // must never start that countdown, show the card or join.
        string output = Session.RunProgram("server " + Home + "\nframes 400\nscreen\n", "--bepinex", folder, flag, value);
        Assert.Contains("BepInEx folder: " + folder, output);
        Assert.DoesNotContain(Text("autojoin_countdown", "Home", 5), output);
        Assert.DoesNotContain("BeaconJoinCard", output);
        Assert.DoesNotContain("In the world", output);
    }

    [Fact]
    public void A_dropped_connection_reconnects_with_backoff_up_to_Attempts_then_stops()
    {
        // With Attempts = 2, the first drop retries after 5 s (not joined by frame 291, joined by
        // frame 306), and the second drop waits 10 s.
        Setup("[Reconnect];Attempts = 2");
        using Session session = Session.Start(folder, launchArgs: Array.Empty<string>());
        session.Run("server " + Home);
        session.Frames(300);
        Assert.Contains(InWorld, Session.Screen());
        Assert.Contains(Text("reconnecting", 1, 2), session.Run("drop"));
        session.Frames(1);
        Assert.Contains(Text("card_reconnect", 1, 2, 5), Session.Screen());
        session.Frames(290);
        Assert.DoesNotContain("In the world", Session.Screen());
        session.Frames(15);
        Assert.Contains(InWorld, Session.Screen());

        Assert.Contains(Text("reconnecting", 2, 2), session.Run("drop"));
        session.Frames(1);
        Assert.Contains(Text("card_reconnect", 2, 2, 10), Session.Screen());
        session.Frames(590);
        // 591 frames is still inside the 10 s backoff, so no network instance exists yet.
        Assert.Null(ZNet.instance);
        // The second retry fails before reaching the world: that spends the last attempt.
        while (ZNet.instance?.GetServerRPC() == null) session.Frames(1);
        // Connecting here confirms that the next drop falls during the join itself.
        Assert.Equal(ZNet.ConnectionStatus.Connecting, ZNet.GetConnectionStatus());
        Assert.Contains(Text("reconnect_stopped", 2), session.Run("drop"));
        // 1250 frames is long past any further backoff, so nothing rejoins.
        session.Frames(1250);
        Assert.DoesNotContain("BeaconJoinCard", Session.Screen());
        Assert.DoesNotContain("In the world", Session.Screen());
    }

    [Fact]
    public void Beacon_cancel_stops_a_pending_reconnect()
    {
        Setup();
        using Session session = Session.Start(folder, launchArgs: Array.Empty<string>());
        session.Run("server " + Home);
        session.Frames(300);
        session.Run("drop");
        // The drop has scheduled a 5 s retry, and cancel discards it; 400 frames then outlast that
        // delay.
        Assert.Contains(Text("reconnect_canceled"), session.Run("beacon cancel"));
        session.Frames(400);
        Assert.DoesNotContain("BeaconJoinCard", Session.Screen());
        Assert.DoesNotContain("In the world", Session.Screen());
    }

    [Theory]
    [InlineData("[Reconnect];Enabled = false", "", null)]
    [InlineData("", " noreconnect", "reconnect_locked")]
    public void Reconnect_switched_off_or_locked_by_the_server_does_not_rejoin(string cfg, string server, string? key)
    {
        Setup(cfg);
        using Session session = Session.Start(folder, launchArgs: Array.Empty<string>());
        // The " noreconnect" suffix starts the server so that the plug-in reports reconnect_locked
        // on a drop. The config case switches reconnect off without any message.
        session.Run("server " + Home + server);
        session.Frames(300);
        Assert.Contains(InWorld, Session.Screen());
        // Output from the 400 frames is included, so any message printed during them counts.
        string said = session.Run("drop") + session.Frames(400);
        // "1 of 3" is what a default retry would print, so its absence shows no retry started.
        Assert.DoesNotContain(Text("reconnecting", 1, 3), said);
        if (key != null) Assert.Contains(Text(key), said);
        Assert.DoesNotContain("BeaconJoinCard", Session.Screen());
        Assert.DoesNotContain("In the world", Session.Screen());
    }

    [Theory]
    [InlineData("Server = Nowhere", "autojoin_unknown_server", "Nowhere")]
    [InlineData("Character = Cnut", "autojoin_unknown_character", "Cnut")]
    public void An_unknown_server_or_character_skips_auto_join_with_its_message(string cfg, string key, string name)
    {
        Setup(cfg);
        using Session session = Session.Start(folder, launchArgs: Array.Empty<string>());
        session.Run("server " + Home);
        // The unknown name is reported when the server starts, and nothing joins within 400
        // frames.
        Assert.Contains(Text(key, name), session.Output);
        session.Frames(400);
        Assert.DoesNotContain("In the world", Session.Screen());
    }

    // The rules under reconnect: the game's status, read by name, classified, then decided.
    [Theory]
    [InlineData("ErrorDisconnected", true, DisconnectKind.Unexpected, ReconnectDecision.Retry)]
    [InlineData("ErrorConnectFailed", true, DisconnectKind.Unexpected, ReconnectDecision.Retry)]
    [InlineData("ErrorDisconnected", false, DisconnectKind.ConnectFailed, ReconnectDecision.NotAfterThis)]
    [InlineData("ErrorPassword", true, DisconnectKind.WrongPassword, ReconnectDecision.NotAfterThis)]
    [InlineData("ErrorKicked", true, DisconnectKind.Kicked, ReconnectDecision.NotAfterThis)]
    [InlineData("Connected", true, DisconnectKind.PlayerQuit, ReconnectDecision.NotAfterThis)]
    [InlineData("3", true, DisconnectKind.Unknown, ReconnectDecision.NotAfterThis)]
    public void Only_an_unexpected_drop_is_retried(string status, bool wasConnected, DisconnectKind kind, ReconnectDecision decision)
    {
        // A disconnect or connect error after having been connected is Unexpected, while the same
        // error before any connection is ConnectFailed. "Connected" at disconnect time means the
        // player quit, and "3" maps to Unknown. With reconnect on, no lock, 0 attempts used and a
        // limit of 3, only Unexpected is retried.
        DisconnectKind classified = ConnectionOutcomes.Classify(ConnectionOutcomes.Parse(status), wasConnected);
        Assert.Equal(kind, classified);
        Assert.Equal(decision, ReconnectRules.Decide(true, false, classified, 0, 3));
    }

    [Fact]
    public void Reconnect_rules_switch_lock_cap_and_backoff()
    {
        // Off wins over Locked when both apply. Limit 0 behaves like 1 (retry at 0 used, out at
        // 1), and limit 50 behaves like 10 (retry at 9, out at 10).
        Assert.Equal(ReconnectDecision.Off, ReconnectRules.Decide(false, true, DisconnectKind.Unexpected, 0, 3));
        Assert.Equal(ReconnectDecision.Locked, ReconnectRules.Decide(true, true, DisconnectKind.Unexpected, 0, 3));
        Assert.Equal(ReconnectDecision.Retry, ReconnectRules.Decide(true, false, DisconnectKind.Unexpected, 0, 0));
        Assert.Equal(ReconnectDecision.OutOfAttempts, ReconnectRules.Decide(true, false, DisconnectKind.Unexpected, 1, 0));
        Assert.Equal(ReconnectDecision.Retry, ReconnectRules.Decide(true, false, DisconnectKind.Unexpected, 9, 50));
        Assert.Equal(ReconnectDecision.OutOfAttempts, ReconnectRules.Decide(true, false, DisconnectKind.Unexpected, 10, 50));
        // The delay doubles from 5 s with each attempt and is capped at 60 s, so the 80 s step
        // becomes 60.
        Assert.Equal(new[] { 5, 10, 20, 40, 60, 60 }, Enumerable.Range(0, 6).Select(ReconnectRules.DelaySeconds));
    }

    [Fact]
    public void Reconnect_session_schedules_once_resets_after_a_stable_join_and_forgets_on_another_join()
    {
        ServerAddress home = ServerAddress.Parse(Home), friends = ServerAddress.Parse("play.example.org:2457");
        var session = new ReconnectSession();
        // At time 100, attempt 1 of 3 is scheduled 5 s ahead.
        ReconnectPlan first = session.OnDisconnected(home, DisconnectKind.Unexpected, true, true, false, 3, 100);
        Assert.Equal((ReconnectStep.Scheduled, 1, 3, 5), (first.Step, first.Attempt, first.Limit, first.DelaySeconds));
        Assert.Equal(5, session.SecondsLeft(100));
        // Tick reports due only once: false just before 105, true at 105, and false again
        // afterwards.
        Assert.False(session.Tick(104.9));
        Assert.True(session.Tick(105));
        Assert.False(session.Tick(106));
        session.OnJoinStarted(home);
        session.OnConnected(110);
        // Held the world for 60 s: the next drop starts counting again.
        Assert.Equal(1, session.OnDisconnected(home, DisconnectKind.Unexpected, true, true, false, 3, 170).Attempt);
        session.OnConnected(180);
        // Only 20 s in the world this time, so the count carries on: attempt 2 with the doubled 10
        // s delay.
        ReconnectPlan second = session.OnDisconnected(home, DisconnectKind.Unexpected, true, true, false, 3, 200);
        Assert.Equal((2, 10), (second.Attempt, second.DelaySeconds));
        session.OnJoinStarted(friends);
        // Starting a join to a different server forgets both the pending retry and its target.
        Assert.False(session.Pending);
        Assert.Null(session.Target);

        // A locked server: Locked for a drop, nothing for a wrong password; a first failed join is not retried.
        Assert.Equal(ReconnectStep.Locked, session.OnDisconnected(home, DisconnectKind.Unexpected, true, true, true, 3, 300).Step);
        Assert.Equal(ReconnectStep.None, session.OnDisconnected(home, DisconnectKind.WrongPassword, true, true, true, 3, 300).Step);
        Assert.Equal(ReconnectStep.None, session.OnDisconnected(home, DisconnectKind.ConnectFailed, false, true, false, 3, 300).Step);
    }

    [Theory]
    [InlineData(true, "+connect", "a.org:1")]
    [InlineData(false, "+connect")]
    [InlineData(false, "+CONNECT", "a.org:1")]
    [InlineData(false, "-batchmode", "+password", "x")]
    public void Launch_join_flags_need_a_value_and_match_exactly(bool joins, params string[] args) =>
        Assert.Equal(joins, AutoJoinRules.LaunchJoins(args));

    [Fact]
    public void Countdown_joins_at_zero_and_a_join_outlives_cancel()
    {
        // A zero countdown joins on its first tick, and a Cancel after Join does not undo it.
        var countdown = new AutoJoinCountdown(0);
        Assert.Equal(CountdownState.Join, countdown.Tick(0));
        countdown.Cancel();
        Assert.Equal(CountdownState.Join, countdown.State);
        var cancelled = new AutoJoinCountdown(5);
        cancelled.Cancel();
        // A cancelled countdown stays cancelled even when ticked past its end.
        Assert.Equal(CountdownState.Cancelled, cancelled.Tick(10));
    }
}
