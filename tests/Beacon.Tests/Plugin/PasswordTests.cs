/*
 * Joins a test server that demands a password, with Home saved in servers.json under this
 * instance's reference. The checks cover when a stored password is sent, when the game prompts,
 * and when a typed password is saved or offered. Helpers read game state from Game.instance and
 * ZNet, and poll frames until background store work finishes. Two tests use BeaconSecretActions
 * and LinuxKeyringStore directly. The last runs the test assembly as a separate process with no
 * reachable bus.
 */
using System.Diagnostics;
using BeaconHost;
using ZalraRia.Beacon.Runtime;
using ZalraRia.Beacon.Secrets;
using Xunit;
using static Beacon.Tests.PluginCollection;

namespace Beacon.Tests;

// Saved passwords. Under CI's Secret Service the plug-in stores in the keyring, elsewhere in its session-only fallback:
// these tests hold under both (each uses its own secret reference).
[Collection("Plugin")]
public sealed class PasswordTests : IDisposable
{
    private readonly string folder = Session.NewFolder();
    /// <summary>
    /// Format "N" gives 32 hex digits without dashes, the form the saved list's secretRef takes in
    /// these tests.
    /// </summary>
    private readonly string reference = Guid.NewGuid().ToString("N");

    public PasswordTests()
    {
        string path = Path.Combine(folder, "config", "Cyribex", "beacon", "servers.json");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // A $$ raw string keeps single braces as literal JSON and interpolates only {{reference}}.
        File.WriteAllText(path, $$"""{"servers":[{"name":"Home","address":"127.0.0.1:2456","secretRef":"{{reference}}"}]}""");
    }

    public void Dispose() => Directory.Delete(Path.GetDirectoryName(folder)!, true);

    private static bool InWorld => Game.instance != null;
    private static bool Asked => ZNet.instance?.InPasswordDialog() == true;
    /// <summary>
    /// True only if the dialog was never created, which is stricter than Asked being false.
    /// </summary>
    private static bool NeverAsked => ZNet.instance?.m_passwordDialog == null;
    private static bool Offered => Session.Screen().Contains(string.Format(En["offer_save"], "127.0.0.9:2456"));
    private static string Saved(string name) => string.Format(En["password_saved"], name);
    private static string Status(int servers, int stored) =>
        string.Format(En["cmd_status"], servers, stored, En[SecretStores.StorageLineKey(BeaconSecrets.Store.Backend)]);

    // Store work (a keyring, a join's deferred read) finishes in the background: frames pass until it did.
    private static void Until(Session session, Func<bool> done)
    {
        // Up to 1000 frames with 2 ms sleeps; the final assert makes a timeout fail instead of
        // passing silently.
        for (int i = 0; i < 1000 && !done(); i++) { session.Frames(1); Thread.Sleep(2); }
        Assert.True(done());
    }

    private static void Join(Session session, string line = "beacon join Home")
    {
        session.Run(line);
        // A join ends in one of two ways: the player is in the world, or the prompt is shown.
        Until(session, () => InWorld || Asked);
    }

    // Home asks pw1; the store already holds `stored` for it.
    private Session Start(string stored, params string[] launch)
    {
        Session session = Session.Start(folder, launchArgs: launch);
        session.Run("server 127.0.0.1:2456 pw1");
        // The store is written synchronously before the join and must report success.
        Assert.True(BeaconSecretActions.Store(reference, stored, default).GetAwaiter().GetResult());
        return session;
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Stored_password_is_sent_at_the_handshake_unless_the_player_wants_the_prompt(bool skipPrompt)
    {
        Directory.CreateDirectory(Path.Combine(folder, "config"));
        File.WriteAllText(Path.Combine(folder, "config", "com.cyribex.beacon.cfg"), $"[General]\nSkipPasswordPrompt = {skipPrompt.ToString().ToLowerInvariant()}\n");
        using Session session = Start("pw1");
        Join(session);
        // With the setting on, the player gets in without the dialog ever being created; with it
        // off, the prompt shows despite the stored pw1.
        Assert.Equal(skipPrompt, InWorld && NeverAsked);
        Assert.Equal(!skipPrompt, Asked);
        // The stored password is not passed through FejdStartup.ServerPassword, the field the
        // launch-line test expects to hold pw1.
        Assert.Null(FejdStartup.ServerPassword);
    }

    [Fact]
    public void Typed_password_is_saved_for_the_saved_entry_and_sent_next_time()
    {
        using Session session = Session.Start(folder);
        session.Run("server 127.0.0.1:2456 pw1");
        Join(session);
        Assert.True(Asked);
        session.Run("password pw1");
        Until(session, () => session.Output.Contains(Saved("Home")));
        // Home was saved, so the typed password is stored for it: 1 server, 1 stored.
        Assert.Contains(Status(1, 1), session.Run("beacon status"));

        session.Run("leave");
        Join(session);
        Assert.True(InWorld && NeverAsked);
    }

    [Fact]
    public void Stale_stored_password_leads_back_to_the_menu_and_the_rejoin_asks()
    {
        using Session session = Start("old");
        Join(session);
        // The server rejects the stored "old", and the game reports it on the menu before the
        // prompt.
        Assert.Equal("Incorrect password", session.Menu.m_connectionFailedError.text);
        Assert.True(Asked);
        session.Run("password pw1");
        // The correct typed password replaces the stale one and the join completes.
        Until(session, () => session.Output.Contains(Saved("Home")));
        Assert.True(InWorld);
    }

    [Fact]
    public void Launch_line_password_wins_and_is_not_saved()
    {
        using Session session = Start("old", "+connect", "127.0.0.1:2456", "+password", "pw1");
        session.Run("click Start");
        Until(session, () => InWorld);
        // Extra frames give a save time to appear before the output is checked for its absence.
        session.Frames(30);
        Assert.Equal("pw1", FejdStartup.ServerPassword);
        Assert.DoesNotContain(Saved("Home"), session.Output);
    }

    // Joins the unsaved 127.0.0.9:2456 from the game's own list, types its password, leaves: the offer shows on the menu.
    private static void JoinUnsavedAndLeave(Session session)
    {
        session.Run("server 127.0.0.9:2456 other");
        session.Run("click Start");
        session.Run("click AddServer");
        session.Run("type AddServerDialogInput 127.0.0.9:2456");
        session.Run("click AddServerDialogOk");
        JoinListedAndLeave(session);
    }

    // Joins the game list's second row, types its password, gets in and leaves.
    private static void JoinListedAndLeave(Session session)
    {
        session.Run("select 1");
        Join(session, "click JoinGame");
        session.Run("password other");
        Until(session, () => InWorld);
        session.Run("leave");
        session.Frames(2);
    }

    [Fact]
    public void Save_offer_accepted_saves_the_server_and_its_password()
    {
        using Session session = Session.Start(folder);
        JoinUnsavedAndLeave(session);
        Assert.True(Offered);
        // While the offer is pending, the typed password is masked in text passed to the redactor.
        Assert.Equal("typed " + SecretRedactor.Mask, BeaconSecrets.Redactor.Clean("typed other"));
        session.Run("click OfferSave");
        Until(session, () => Session.Screen().Contains(Saved("127.0.0.9:2456")));
        // Once saved, the mask no longer applies, and the same text passes through unchanged.
        Assert.Equal("typed other", BeaconSecrets.Redactor.Clean("typed other"));
        // The offer added the server as a second entry, with its password as the only stored one.
        Assert.Contains(Status(2, 1), session.Run("beacon status"));
        Join(session, "beacon join 127.0.0.9:2456");
        Assert.True(InWorld && NeverAsked);
    }

    [Fact]
    public void Save_offer_declined_by_Escape_saves_nothing_and_is_made_once_per_server()
    {
        using Session session = Session.Start(folder);
        JoinUnsavedAndLeave(session);
        Assert.True(Offered);
        session.Run("key Escape");
        Assert.False(Offered);
        // Declining leaves Home as the only server, with no stored password.
        Assert.Contains(Status(1, 0), session.Run("beacon status"));

        session.Run("click Start");
        JoinListedAndLeave(session);
        // Joining the same server again brings no second offer.
        Assert.False(Offered);
    }

    [Fact]
    public void Secret_action_results_come_back_from_Tick_only_and_never_after_Dispose()
    {
        int results = 0, failures = 0;
        // Run only queues the work; nothing is delivered before Tick.
        BeaconSecretActions.Run(_ => Task.FromResult(1), r => results += r, () => failures++);
        IDisposable dropped = BeaconSecretActions.Run(_ => Task.FromResult(10), r => results += r, () => failures++);
        // The throwing action counts as a failure, so its 100 is never added.
        BeaconSecretActions.Run<bool>(_ => throw new ArgumentException(), _ => results += 100, () => failures++);
        Assert.Equal((0, 0), (results, failures));
        dropped.Dispose();
        BeaconSecretActions.Tick();
        // After Tick: 1 from the first action and nothing from the disposed one, so results is 1;
        // the throw makes failures 1.
        Assert.Equal((1, 1), (results, failures));
    }

    // Against the session's Secret Service (CI runs the tests in dbus-run-session with gnome-keyring unlocked).
    [Fact]
    public async Task Keyring_store_keeps_reads_and_forgets_a_password_in_the_Secret_Service()
    {
        string key = "beacon-test-" + reference;
        // The first store is disposed before a second one reads, so the value must come from the
        // service.
        using (var store = new LinuxKeyringStore(LinuxFallback.SessionOnly))
        {
            // False means no Secret Service could be reached, and the message tells how to provide
            // one.
            Assert.True(await store.RefreshAsync(), "No Secret Service: run inside dbus-run-session with gnome-keyring (see .ci/run).");
            // A space and a non-ASCII character check that the value round-trips unchanged.
            Assert.True(await store.StoreAsync(key, "pw ✓ 1"));
            Assert.True(store.Contains(key));
        }

        // A new store finds it in the service, not in its memory.
        using var again = new LinuxKeyringStore(LinuxFallback.SessionOnly);
        Assert.True(await again.RefreshAsync());
        Assert.True(again.Contains(key));
        Assert.Equal(new SecretReadResult(true, "pw ✓ 1"), await again.ReadAsync(key));
        Assert.True(await again.ForgetAsync(key));
        // The second forget finds nothing and reports false, and a read then returns the default
        // result.
        Assert.False(await again.ForgetAsync(key));
        Assert.Equal(default, await again.ReadAsync(key));
        // After all of this, the store still reports the keyring backend and no failure.
        Assert.Equal((SecretBackend.LinuxKeyring, SecretFailure.None), (again.Backend, again.LastFailure));
    }

    // The start as its own process with no reachable session bus: the store falls back by the LinuxFallback setting.
    [Theory]
    [InlineData(LinuxFallback.SessionOnly, "storage_session", 1)]
    [InlineData(LinuxFallback.Disabled, "storage_disabled", 0)]
    public void Without_a_Secret_Service_the_store_falls_back_by_the_setting(LinuxFallback fallback, string line, int stored)
    {
        // The constructor already created the config folder, since servers.json lives beneath it.
        File.WriteAllText(Path.Combine(folder, "config", "com.cyribex.beacon.cfg"), $"[Passwords]\nLinuxFallback = {fallback}\n");
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
        start.ArgumentList.Add(typeof(Session).Assembly.Location);
        start.ArgumentList.Add("--bepinex");
        start.ArgumentList.Add(folder);
        // The bus address points at a socket path that does not exist, so no Secret Service can be
        // reached.
        start.Environment["DBUS_SESSION_BUS_ADDRESS"] = "unix:path=/nonexistent/beacon-bus";
        using Process process = Process.Start(start)!;
        // The script joins Home, types pw1, runs frames so the save can finish, asks for status,
        // then quits.
        process.StandardInput.Write("server 127.0.0.1:2456 pw1\nbeacon join Home\nframes 20\npassword pw1\nframes 200\nbeacon status\nquit\n");
        process.StandardInput.Close();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();

        Assert.Contains(En["secret_store_failed"] + " " + En[line], output);
        Assert.Contains(string.Format(En["cmd_status"], 1, stored, En[line]), output);
        // SessionOnly keeps the password in memory, so 1 is stored and the saved message appears;
        // Disabled stores nothing.
        Assert.Equal(stored == 1, output.Contains(Saved("Home")));
    }
}
