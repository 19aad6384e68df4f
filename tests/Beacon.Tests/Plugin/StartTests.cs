/*
 * Tests that start the plug-in against a per-test folder and compare its replies with the embedded
 * English texts. Each test may write servers.json before starting a session, then sends commands
 * or UI actions and checks the output, screen or file. Status builds the expected status line from
 * the store the running session chose, so it must be called while a session is open.
 */
using System.Text.Json;
using BeaconHost;
using ZalraRia.Beacon.Runtime;
using ZalraRia.Beacon.Secrets;
using Xunit;
using static Beacon.Tests.PluginCollection;

namespace Beacon.Tests;

// The plug-in keeps statics and the stand-ins are one game process: plug-in tests run one at a time.
[CollectionDefinition("Plugin", DisableParallelization = true)]
public sealed class PluginCollection
{
    // The player-facing texts the plug-in embeds: expected output is read from them.
    public static readonly Dictionary<string, string> En = JsonSerializer.Deserialize<Dictionary<string, string>>(
        typeof(BeaconCommand).Assembly.GetManifestResourceStream("Beacon.localization.en.json")!)!;
}

[Collection("Plugin")]
public sealed class StartTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance per test, so each test gets its own folder.
    /// </summary>
    private readonly string folder = Session.NewFolder();

    // Read while a session runs: the storage line names the store it chose.
    private static string Status(int servers) =>
        string.Format(En["cmd_status"], servers, 0, En[SecretStores.StorageLineKey(BeaconSecrets.Store.Backend)]);

    /// <summary>
    /// Deletes the directory that contains folder, recursively, so everything created beside it
    /// goes too.
    /// </summary>
    public void Dispose() => Directory.Delete(Path.GetDirectoryName(folder)!, true);

    private string ServersFile(string text)
    {
        string path = Path.Combine(folder, "config", "Cyribex", "beacon", "servers.json");
        // A fresh folder has none of these directories, and WriteAllText would throw without them.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void Fresh_folder_answers_help_and_status()
    {
        using Session session = Session.Start(folder);
        Assert.Contains(En["cmd_help"], session.Run("beacon help"));
        // Nothing has been written yet, so the expected count is 0.
        Assert.Contains(Status(0), session.Run("beacon status"));
    }

    [Fact]
    public void Hand_written_servers_json_is_counted()
    {
        // Two entries, so the expected count is 2; the second also carries aliases and the default
        // flag.
        ServersFile("""
            {"servers":[{"name":"Home","address":"127.0.0.1:2456","secretRef":"0123456789abcdef0123456789abcdef"},
             {"name":"Friends","address":"play.example.org:2457","aliases":["steam:76561198000000001"],
              "secretRef":"fedcba9876543210fedcba9876543210","default":true}]}
            """);
        using Session session = Session.Start(folder);
        Assert.Contains(Status(2), session.Run("beacon status"));
    }

    [Fact]
    public void Broken_servers_json_is_left_untouched_and_logged()
    {
        // The JSON stops inside a string value, so it cannot be parsed.
        const string broken = """{"servers":[{"name":"Home","address":""";
        string path = ServersFile(broken);
        using (Session session = Session.Start(folder))
        {
            // The log line names the exception type the read raised.
            Assert.Contains("could not read servers.json (FormatException)", session.Output);
            Assert.Contains(Status(0), session.Run("beacon status"));
            session.Run("click Start");
            session.Run("click Meadworks_Beacon");
            // The Beacon screen opened from Start shows the read-only notice for the unreadable
            // file.
            Assert.Contains(En["ui_read_only"], Session.Screen());
            foreach (string action in new[] { "click add", "type name Home", "type address 127.0.0.1:2456", "click Save" })
                session.Run(action);
        }
        // Checked after the session is disposed, so the attempted add left no write even at
        // shutdown.
        Assert.Equal(broken, File.ReadAllText(path));
    }

    // The other launcher installed beside Beacon: the join module steps aside, once reported through Crucible.
    [Fact]
    public void Join_module_steps_aside_when_the_other_launcher_is_installed()
    {
        ServersFile("""{"servers":[{"name":"Home","address":"127.0.0.1:2456","secretRef":"0123456789abcdef0123456789abcdef"}]}""");
        string output = Session.RunProgram("beacon join Home\nframes 2\nscreen\n",
            "--bepinex", folder, "--installed", "ExampleAuthor.Autoconnect=AutoConnector");
        string stepAside = string.Format(En["step_aside_join"], "AutoConnector");
        // Carriage returns are stripped so the match holds on either line ending; the notice must
        // follow the echoed command directly.
        Assert.Contains("> beacon join Home\n" + stepAside, output.Replace("\r", ""));
        Assert.DoesNotContain(string.Format(En["cmd_join_started"], "Home"), output);
        Assert.Contains("Notice: Beacon: " + stepAside, output);
    }
}
