/*
 * Tests importing servers from a YAML list into the saved servers.json, through the session's
 * console commands and through the conversion command. Each test starts from a three-entry YAML
 * and a one-entry saved list, and preview sorts the YAML entries into Add, InvalidAddress and
 * AlreadySaved. Apply succeeds only against the preview last shown, and only while the YAML and
 * the saved list are unchanged. Passwords move from the YAML into the secret store in the
 * background, so tests wait for the saved message before reading the store. The last two tests
 * call Parse and Plan directly, without a session.
 */
using BeaconHost;
using ZalraRia.Beacon.Conversion;
using ZalraRia.Beacon.Runtime;
using ZalraRia.Beacon.Secrets;
using ZalraRia.Beacon.Servers;
using Xunit;
using static Beacon.Tests.PluginCollection;

namespace Beacon.Tests;

[Collection("Plugin")]
public sealed class ImportTests : IDisposable
{
    /// <summary>
    /// Each entry hits one outcome. Friends is new and has an alias and a password, Broken has an
    /// unparsable address, and Home again shares the saved Home's address, giving "1 to add, 2 to
    /// skip". The trailing blank line is part of the text that the blank-source test compares
    /// against.
    /// </summary>
    private const string Yaml = """
        # AutoConnector servers
        - name: Friends
          address: play.example.org:2457
          aliases:
            - steam:76561198000000001
          password: hunter2   # the shared one
        - name: Broken
          address: not an address
          password: ''
        - name: Home again
          address: 127.0.0.1:2456
          password: hunter2

        """;
    /// <summary>
    /// Its address makes the YAML's Home again AlreadySaved, and the conversion test expects the
    /// .bak backup to equal this exact text.
    /// </summary>
    private const string Saved = """{"servers":[{"name":"Home","address":"127.0.0.1:2456","secretRef":"0123456789abcdef0123456789abcdef"}]}""";

    private readonly string folder = Session.NewFolder();
    private string YamlPath => Path.Combine(folder, "config", "AutoConnector", "servers.yaml");
    private string JsonPath => Path.Combine(folder, "config", "Cyribex", "beacon", "servers.json");

    /// <summary>
    /// Both files are written before any session starts, so every test begins from the same source
    /// and saved list.
    /// </summary>
    public ImportTests()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(YamlPath)!);
        Directory.CreateDirectory(Path.GetDirectoryName(JsonPath)!);
        File.WriteAllText(YamlPath, Yaml);
        File.WriteAllText(JsonPath, Saved);
    }

    /// <summary>
    /// Deletes the parent directory of the folder, with everything in it.
    /// </summary>
    public void Dispose() => Directory.Delete(Path.GetDirectoryName(folder)!, true);

    // The passwords of an apply are saved in the background: let frames pass until the store answered.
    private static void SavePasswords(Session session)
    {
        string saved = string.Format(En["password_saved"], "Friends");
        // Polls up to 400 frames with a 5 ms sleep after each; the assert below fails the test if
        // the message never came. Only Friends is imported with a password, so its name is the one
        // awaited.
        for (int i = 0; i < 400 && !session.Output.Contains(saved); i++) { session.Frames(1); Thread.Sleep(5); }
        Assert.Contains(saved, session.Output);
    }

    [Fact]
    public void Preview_then_apply_adds_the_new_servers_and_stores_the_password_apart()
    {
        using Session session = Session.Start(folder);
        string preview = session.Run("beacon import preview");
        Assert.Contains("AutoConnector import preview: 1 to add, 2 to skip.", preview);
        Assert.Contains("Add: Friends (play.example.org:2457), password present", preview);
        Assert.Contains("InvalidAddress: Broken", preview);
        Assert.Contains("AlreadySaved: Home again (127.0.0.1:2456)", preview);
        // The preview reports only that a password is present, never its text.
        Assert.DoesNotContain("hunter2", preview);

        string apply = session.Run("beacon import apply");
        Assert.Contains(string.Format(En["import_done"], 1, 2), apply);
        Assert.Contains(En["cmd_confirm_blank"], apply);
        SavePasswords(session);

        string json = File.ReadAllText(JsonPath);
        ServerEntry friends = ServerListCodec.Read(json).FindByName("Friends");
        Assert.Equal(new[] { ServerAddress.Parse("steam:76561198000000001") }, friends.Aliases);
        Assert.DoesNotContain("hunter2", json);
        Assert.DoesNotContain("hunter2", session.Output);
        string? password = null;
        // The store may answer asynchronously or not. The async branch blocks on Result, and
        // either branch is true only when a value was read into password.
        Assert.True(BeaconSecrets.Store is IAsyncSecretStore store
            ? (password = store.ReadAsync(friends.SecretRef).Result.Value) != null : BeaconSecrets.Store.TryRead(friends.SecretRef, out password));
        Assert.Equal("hunter2", password);
        // 2 servers (Home and Friends) and 1 stored password, with the storage line of the current
        // backend.
        Assert.Contains(string.Format(En["cmd_status"], 2, 1, En[SecretStores.StorageLineKey(BeaconSecrets.Store.Backend)]),
            session.Run("beacon status"));
    }

    [Theory]
    [InlineData("no preview")]
    [InlineData("yaml edited")]
    [InlineData("list changed")]
    [InlineData("applied already")]
    public void Apply_needs_a_current_preview(string change)
    {
        using Session session = Session.Start(folder);
        // Each case makes the last preview missing or stale; apply must answer
        // import_preview_again and leave servers.json untouched.
        if (change != "no preview") session.Run("beacon import preview");
        if (change == "yaml edited") File.AppendAllText(YamlPath, "- name: Late\n  address: late.example.org:2456\n");
        // Adds a server through the menu editor, so the saved list changes after the preview.
        if (change == "list changed")
            foreach (string action in new[] { "click Start", "click Meadworks_Beacon", "click add", "type name Lan", "type address 127.0.0.5:2456", "click Save" })
                session.Run(action);
        // A second apply of the same preview counts as stale.
        if (change == "applied already") { session.Run("beacon import apply"); SavePasswords(session); }
        // Taken after setup, so only the final apply is checked; in "applied already" the first
        // apply has already rewritten the file.
        string json = File.ReadAllText(JsonPath);

        string apply = session.Run("beacon import apply");
        Assert.Contains(En["import_preview_again"], apply);
        Assert.DoesNotContain(string.Format(En["import_done"], 1, 2), apply);
        Assert.Equal(json, File.ReadAllText(JsonPath));
    }

    [Fact]
    public void Blank_source_needs_an_apply_then_empties_only_the_passwords()
    {
        using Session session = Session.Start(folder);
        session.Run("beacon import preview");
        // Blanking before any apply is refused like a stale preview.
        Assert.Contains(En["import_preview_again"], session.Run("beacon import blank-source confirm"));
        session.Run("beacon import apply");
        SavePasswords(session);
        // Without confirm, blank-source only asks and leaves the YAML byte-for-byte as it was.
        Assert.Contains(En["cmd_confirm_blank"], session.Run("beacon import blank-source"));
        Assert.Equal(Yaml, File.ReadAllText(YamlPath));

        Assert.Contains(string.Format(En["import_blank_done"], 2), session.Run("beacon import blank-source confirm"));
        // Count 2 means Friends and Home again, the two entries that held hunter2. Each becomes
        // "", while the comment, Broken's '' and everything else stay.
        Assert.Equal(Yaml.Replace("hunter2", "\"\""), File.ReadAllText(YamlPath));
    }

    // Crucible's conversion screen, from the start: open (preview), accept (apply the preview last shown, with the backup).
    [Fact]
    public void Conversion_applies_a_current_preview_with_a_backup_and_refuses_a_stale_one()
    {
        using Session session = Session.Start(folder);
        // An unknown conversion id is named in the answer.
        Assert.Contains("No conversion other.id is registered.", session.Run("convert other.id"));
        Assert.Contains("1 to add, 2 to skip", session.Run("convert beacon.autoconnector"));
        File.AppendAllText(YamlPath, "- name: Late\n  address: late.example.org:2456\n");
        // The YAML gained Late after the open, so accept refuses and servers.json keeps the seeded
        // text.
        Assert.Contains(En["import_preview_again"], session.Run("convert beacon.autoconnector apply"));
        Assert.Equal(Saved, File.ReadAllText(JsonPath));

        // The new preview counts Late too: Friends and Late to add, Broken and Home again to skip.
        Assert.Contains("2 to add, 2 to skip", session.Run("convert beacon.autoconnector"));
        Assert.Contains(string.Format(En["import_done"], 2, 2), session.Run("convert beacon.autoconnector apply"));
        Assert.Equal(Saved, File.ReadAllText(JsonPath + ".bak"));
        // Home plus the two added entries gives 3.
        Assert.Equal(3, ServerListCodec.Read(File.ReadAllText(JsonPath)).Count);
        Assert.Contains(En["import_preview_again"], session.Run("convert beacon.autoconnector apply"));
        // Refusing the repeated accept leaves the backup with the pre-apply text.
        Assert.Equal(Saved, File.ReadAllText(JsonPath + ".bak"));
        SavePasswords(session);
    }

    [Theory]
    [InlineData("name: Friends\naddress: play.example.org:2457\n")]
    public void A_servers_yaml_that_is_not_a_list_is_a_FormatException(string yaml) =>
        Assert.Throws<FormatException>(() => AutoConnectorImport.Parse(yaml));

    [Fact]
    public void A_name_or_address_twice_in_the_file_is_added_once()
    {
        var imported = AutoConnectorImport.Parse("""
            - {name: A, address: a.example.org:1}
            - {name: a, address: b.example.org:1}
            - {name: C, address: c.example.org:1, aliases: A.example.org:1}
            """);
        // Plan is run against an empty list. "a" differs from A only by case, so it is a
        // DuplicateName. C's alias A.example.org:1 is lowercased to A's address, so an entry
        // planned earlier in the file counts as already saved. The file also shows that a single
        // scalar alias is accepted.
        Assert.Equal(new[] { ImportOutcome.Add, ImportOutcome.DuplicateName, ImportOutcome.AlreadySaved },
            AutoConnectorImport.Plan(new ServerList(), imported).Select(i => i.Outcome));
    }
}
