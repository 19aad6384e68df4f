/*
 * Drives the start menu with click, type and key commands, checking Beacon's panel and editor
 * against three views: the screen text, servers.json and the game's favorites.txt. Favorites are
 * read as tab-separated lines, with the first field taken as the address. Sync runs frames so the
 * mirror can catch up before those files are read. Settings writes the plug-in's cfg, so it must
 * run before Session.Start. The first test starts a second session on the same folder to check
 * what persists.
 */
using BeaconHost;
using ZalraRia.Beacon.Runtime;
using ZalraRia.Beacon.Secrets;
using ZalraRia.Beacon.Servers;
using Xunit;
using static Beacon.Tests.PluginCollection;

namespace Beacon.Tests;

// The start menu: Beacon's panel and editor, the favorites mirror in the game's server list, Escape.
[Collection("Plugin")]
public sealed class MenuTests : IDisposable
{
    private readonly string folder = Session.NewFolder();
    private string JsonPath => Path.Combine(folder, "config", "Cyribex", "beacon", "servers.json");
    private string FavoritesPath => Path.Combine(folder, "game", "favorites.txt");

    public void Dispose() => Directory.Delete(Path.GetDirectoryName(folder)!, true);

    /// <summary>
    /// Empty when the file was never written, so tests can assert nothing was saved before any save
    /// happens.
    /// </summary>
    private IReadOnlyList<ServerEntry> Saved() => File.Exists(JsonPath) ? ServerListCodec.Read(File.ReadAllText(JsonPath)).Entries : [];
    private string[] Favorites() => File.ReadAllLines(FavoritesPath).Select(l => l.Split('\t')[0]).ToArray();

    /// <summary>
    /// Overwrites the cfg with a single [General] section holding the one given line.
    /// </summary>
    private void Settings(string general)
    {
        Directory.CreateDirectory(Path.Combine(folder, "config"));
        File.WriteAllText(Path.Combine(folder, "config", "com.cyribex.beacon.cfg"), "[General]\n" + general + "\n");
    }

    private static void Panel(Session session)
    {
        session.Run("click Start");
        // Fails early if the Start screen lacks Beacon's button, before trying to click it.
        Assert.Contains("<Meadworks_Beacon>", Session.Screen());
        session.Run("click Meadworks_Beacon");
    }

    /// <summary>
    /// Blank aliases or password are still typed, as empty text, before Save.
    /// </summary>
    private static void Editor(Session session, string name, string address, string aliases = "", string password = "")
    {
        session.Run("type name " + name);
        session.Run("type address " + address);
        session.Run("type Aliases " + aliases);
        session.Run("type password " + password);
        session.Run("click Save");
    }

    // The favorites mirror syncs twice a second.
    private static void Sync(Session session) => session.Frames(40);

    [Fact]
    public void Editor_adds_servers_to_the_panel_the_game_favorites_and_servers_json()
    {
        using (Session session = Session.Start(folder))
        {
            Panel(session);
            Assert.Contains(En["ui_empty"], Session.Screen());
            session.Run("click add");
            Editor(session, "Home", "127.0.0.1:2456", "steam:76561198000000001", "secret");
            string saved = string.Format(En["password_saved"], "Home");
            // Waits up to 400 frames for Home's password to be saved before adding Friends; unlike
            // the import helper, it does not assert.
            for (int i = 0; i < 400 && !session.Output.Contains(saved); i++) { session.Frames(1); Thread.Sleep(5); }
            session.Run("click add");
            Editor(session, "Friends", "play.example.org:2457");
            Sync(session);

            string screen = Session.Screen();
            // Rows appear in the order the servers were added.
            Assert.True(screen.IndexOf("Home\n") < screen.IndexOf("Friends\n"));
            Assert.Contains(string.Format(En["ui_alias_count"], 1), screen);
            Assert.DoesNotContain(En["ui_empty"], screen);
            // The game's server list shows Beacon's names beside the addresses, indexed from 0.
            Assert.Contains("0: Home  127.0.0.1:2456", screen);
            Assert.Contains("1: Friends  play.example.org:2457", screen);
            Assert.Equal(["Home", "Friends"], Saved().Select(e => e.Name));
            Assert.Equal("steam:76561198000000001", Assert.Single(Saved()[0].Aliases).ToString());
            // Only Home was given a password, so only its reference is checked in the store.
            Assert.True(BeaconSecrets.Store.Contains(Saved()[0].SecretRef));
            Assert.Equal(["127.0.0.1:2456", "play.example.org:2457"], Favorites());
        }
        // On a later run the game's list still shows Beacon's names, not the raw addresses.
        using (Session again = Session.Start(folder))
        {
            again.Run("click Start");
            Sync(again);
            // Sync runs after Start so the mirror has renamed the rows.
            Assert.Contains("0: Home  127.0.0.1:2456", Session.Screen());
        }
    }

    [Theory]
    [InlineData(" ", "127.0.0.1:2456")]
    [InlineData("Home", "127.0.0.1")]
    [InlineData("Home", "127.0.0.1:2456, not an alias")]
    public void Editor_refuses_an_empty_name_or_a_bad_address(string name, string address)
    {
        using Session session = Session.Start(folder);
        Panel(session);
        session.Run("click add");
        // The third case packs an address and a bad alias into one value split at ", ". The other
        // cases leave aliases empty, so each case fails on exactly one field.
        string[] parts = address.Split(", ");
        Editor(session, name, parts[0], parts.Length > 1 ? parts[1] : "");
        string screen = Session.Screen();
        Assert.Contains("Hint: " + En["ui_invalid"], screen);
        // The editor stays open with its Save button, and nothing reaches servers.json.
        Assert.Contains("<Save>", screen);
        Assert.Empty(Saved());
    }

    [Fact]
    public void Edit_move_and_default_change_the_saved_list_and_favorites()
    {
        using Session session = Session.Start(folder);
        Panel(session);
        session.Run("click add");
        Editor(session, "Home", "127.0.0.1:2456");
        session.Run("click add");
        Editor(session, "Friends", "play.example.org:2457");
        Sync(session);
        string home = Saved()[0].SecretRef;

        session.Run("click edit");
        // Edit acts on Home, the first row, as the assertions below show. Down then moves it below
        // Friends, and default marks it.
        Editor(session, "Home base", "127.0.0.1:2460");
        session.Run("click down");
        session.Run("click default");
        Sync(session);

        Assert.Equal([("Friends", false), ("Home base", true)], Saved().Select(e => (e.Name, e.IsDefault)));
        // The entry keeps its secret reference through the rename, the new address and the move.
        Assert.Equal(home, Saved()[1].SecretRef);
        // Favorites follow the new order and the edited address.
        Assert.Equal(["play.example.org:2457", "127.0.0.1:2460"], Favorites());
        Assert.Contains("1: Home base  127.0.0.1:2460", Session.Screen());
    }

    [Fact]
    public void Remove_asks_first_and_takes_the_favorite_along()
    {
        using Session session = Session.Start(folder);
        Panel(session);
        session.Run("click add");
        Editor(session, "Home", "127.0.0.1:2456");
        Sync(session);

        session.Run("click remove");
        Assert.Contains("Message: " + string.Format(En["ui_remove_confirm"], "Home"), Session.Screen());
        // Cancel keeps the entry; only Confirm removes it.
        session.Run("click Cancel");
        Assert.Single(Saved());
        session.Run("click remove");
        session.Run("click Confirm");
        Sync(session);
        Assert.Empty(Saved());
        // Removing the entry also removes its favorite from the game's list.
        Assert.Empty(Favorites());
        Assert.Contains(En["ui_empty"], Session.Screen());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Removing_a_favorite_removes_the_entry_with_undo_when_set(bool removeEntry)
    {
        // The setting decides whether removing a server from the game's list also removes the
        // saved entry.
        Settings("RemoveEntryWithFavorite = " + removeEntry.ToString().ToLowerInvariant());
        using Session session = Session.Start(folder);
        Panel(session);
        session.Run("click add");
        Editor(session, "Home", "127.0.0.1:2456");
        // Closing the panel leaves the game's own list, where row 0 is Home's favorite.
        session.Run("click close");
        Sync(session);

        session.Run("select 0");
        session.Run("click RemoveServer");
        Sync(session);
        Assert.Empty(Favorites());
        Assert.Equal(removeEntry ? 0 : 1, Saved().Count);
        // With the setting off, the entry stays and no Undo button is offered.
        if (!removeEntry) { Assert.DoesNotContain("<Undo>", Session.Screen()); return; }
        Assert.Contains(string.Format(En["favorite_removed"], "Home"), Session.Screen());
        session.Run("click Undo");
        Sync(session);
        // Undo brings back both the saved entry and its favorite.
        Assert.Equal("Home", Assert.Single(Saved()).Name);
        Assert.Equal(["127.0.0.1:2456"], Favorites());
    }

    [Fact]
    public void Escape_backs_out_of_the_field_the_dialog_then_the_panel()
    {
        using Session session = Session.Start(folder);
        Panel(session);
        session.Run("click add");
        session.Run("type name Home");
        session.Run("key Escape");
        // The first Escape leaves only the text field; the dialog and the typed name remain.
        Assert.Contains("[name] Home\n", Session.Screen());
        Assert.Contains("AlmanacDialog", Session.Screen());
        session.Frames(1);
        // The second Escape closes the dialog but keeps the panel.
        session.Run("key Escape");
        Assert.DoesNotContain("AlmanacDialog", Session.Screen());
        Assert.Contains("Beacon_Servers", Session.Screen());
        session.Run("key Escape");
        Assert.DoesNotContain("Beacon_Servers", Session.Screen());
        // The third Escape closes the panel and returns to the game's start screen.
        Assert.Contains("<AddServer>", Session.Screen());
    }

    [Fact]
    public void Panel_hotkey_opens_and_closes_the_panel()
    {
        Settings("PanelKey = F8");
        using Session session = Session.Start(folder);
        session.Run("click Start");
        // The configured key both opens and closes the panel.
        session.Run("key F8");
        Assert.Contains("Beacon_Servers", Session.Screen());
        session.Run("key F8");
        Assert.DoesNotContain("Beacon_Servers", Session.Screen());
    }
}
