/*
 * Unit tests of ServerList, ServerListCodec and ServerAddress without a plug-in session. A list is
 * written, read back and rewritten to the same text, and omitted optional fields take defaults.
 * Malformed JSON and addresses fail with FormatException, and each accepted address form is
 * reduced to one canonical text.
 */
using ZalraRia.Beacon.Servers;
using Xunit;

namespace Beacon.Tests;

public sealed class ServersTests
{
    [Fact]
    public void Servers_json_round_trips()
    {
        var list = new ServerList();
        list.Add("Home", ServerAddress.Parse("127.0.0.1:2456"));
        // Friends carries a Steam alias and a bracketed IPv6 alias, and Lobby mixes a non-ASCII
        // name with a playfab address.
        list.Add("Friends", ServerAddress.Parse("play.example.org:2457"),
            new[] { ServerAddress.Parse("steam:76561198000000001"), ServerAddress.Parse("[::1]:2457") });
        list.Add("Lobby ✓", ServerAddress.Parse("playfab:AbC-1_2.x"));
        list.SetDefault("Friends");

        string text = ServerListCodec.Write(list);
        ServerList read = ServerListCodec.Read(text);

        // Rewriting the read list yields identical text, so the output depends only on the list's
        // content.
        Assert.Equal(text, ServerListCodec.Write(read));
        Assert.Equal(list.Entries.Select(e => (e.Name, e.Address, e.SecretRef, e.IsDefault)),
            read.Entries.Select(e => (e.Name, e.Address, e.SecretRef, e.IsDefault)));
        // Aliases are compared separately as an element-wise sequence.
        Assert.Equal(list.Entries[1].Aliases, read.Entries[1].Aliases);
        // The non-ASCII name is written as is, not as an escape sequence, with a space after the
        // colon.
        Assert.Contains("\"name\": \"Lobby ✓\"", text);
        Assert.DoesNotContain("\r", text);
    }

    [Fact]
    public void Optional_fields_may_be_left_out()
    {
        ServerList read = ServerListCodec.Read("""{"servers":[{"name":"Home","address":"Home.Example.org:2456","secretRef":"0123456789abcdef0123456789abcdef"}]}""");
        ServerEntry entry = Assert.Single(read.Entries);
        // The host is lowercased on read.
        Assert.Equal("home.example.org:2456", entry.Address.ToString());
        Assert.Empty(entry.Aliases);
        // Without aliases or default, an entry has none and is not the default.
        Assert.False(entry.IsDefault);
    }

    /// <summary>
    /// In order the cases are: empty text, a bare array, no name, no port, a malformed secretRef,
    /// two defaults, names equal after trimming and case folding, and one address used twice after
    /// lowercasing.
    /// </summary>
    [Theory]
    [InlineData("")]
    [InlineData("[]")]
    [InlineData("""{"servers":[{"address":"a.org:1","secretRef":"0123456789abcdef0123456789abcdef"}]}""")]
    [InlineData("""{"servers":[{"name":"A","address":"a.org","secretRef":"0123456789abcdef0123456789abcdef"}]}""")]
    [InlineData("""{"servers":[{"name":"A","address":"a.org:1","secretRef":"not a reference"}]}""")]
    [InlineData("""{"servers":[{"name":"A","address":"a.org:1","secretRef":"0123456789abcdef0123456789abcdef","default":true},{"name":"B","address":"b.org:1","secretRef":"fedcba9876543210fedcba9876543210","default":true}]}""")]
    [InlineData("""{"servers":[{"name":"A","address":"a.org:1","secretRef":"0123456789abcdef0123456789abcdef"},{"name":" a ","address":"b.org:1","secretRef":"fedcba9876543210fedcba9876543210"}]}""")]
    [InlineData("""{"servers":[{"name":"A","address":"a.org:1","secretRef":"0123456789abcdef0123456789abcdef"},{"name":"B","address":"A.org:1","secretRef":"fedcba9876543210fedcba9876543210"}]}""")]
    public void Bad_servers_json_is_a_FormatException(string text) =>
        Assert.Throws<FormatException>(() => ServerListCodec.Read(text));

    [Theory]
    [InlineData(" steam:0076561198000000001 ", AddressKind.Steam, "steam:76561198000000001")]
    [InlineData("PlayFab:AbC-1_2.x", AddressKind.PlayFab, "playfab:AbC-1_2.x")]
    [InlineData("[0:0:0:0:0:0:0:1]:2456", AddressKind.Lan, "[::1]:2456")]
    [InlineData("Play.Example.ORG:2457", AddressKind.Lan, "play.example.org:2457")]
    public void Address_text_forms_are_canonical(string text, AddressKind kind, string canonical)
    {
        ServerAddress address = ServerAddress.Parse(text);
        Assert.Equal(kind, address.Kind);
        Assert.Equal(canonical, address.ToString());
        Assert.Equal(address, ServerAddress.Parse(canonical));
        // A Lan port comes from the text after the last colon, so "[::1]:2456" gives 2456; Steam
        // and PlayFab addresses report port 0.
        Assert.Equal(kind == AddressKind.Lan ? int.Parse(canonical[(canonical.LastIndexOf(':') + 1)..]) : 0, address.Port);
    }

    [Theory]
    [InlineData("")]
    [InlineData("example.org")]
    [InlineData("example.org:0")]
    [InlineData("::1:2456")]
    [InlineData("[127.0.0.1]:2456")]
    [InlineData("bad host:2456")]
    [InlineData("steam:0")]
    [InlineData("playfab:a/b")]
    public void Address_rejects(string? text)
    {
        Assert.False(ServerAddress.TryParse(text, out _));
        Assert.Throws<FormatException>(() => ServerAddress.Parse(text!));
    }
}
