/*
 * Converts a ServerList to and from the text of its JSON file. Read parses the whole text with
 * JsonDocument and feeds each server object to ServerList.Load in file order, so the list's own
 * checks reject duplicate names, addresses or secret references and a second default. Every
 * failure Read expects comes out as a FormatException. Write goes through Entries in order with a
 * Utf8JsonWriter and emits every key for each entry, including an empty aliases array and a false
 * default.
 */
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace ZalraRia.Beacon.Servers;

/// <summary>
/// servers.json: {"servers":[{"name":..,"address":..,"aliases":[..],"secretRef":..,"default":false}]} in list
/// order. Write is deterministic (equal lists give equal text) and Read(Write(list)) gives the same list back.
/// </summary>
public static class ServerListCodec
{
    private static readonly JsonWriterOptions Options = new()
    {
        Indented = true,
        NewLine = "\n",
        // Names stay readable in the file rather than escaped to \uXXXX.
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    /// <summary>Throws FormatException on anything that is not a valid list; "aliases" and "default" may be left out.</summary>
    public static ServerList Read(string text)
    {
        try
        {
            using var document = JsonDocument.Parse(text ?? "");
            var list = new ServerList();
            foreach (var server in document.RootElement.GetProperty("servers").EnumerateArray())
            {
                // A missing "aliases" gives an empty list. A value that is not an array makes
                // EnumerateArray throw InvalidOperationException. A bad or null alias string makes
                // Parse throw its own FormatException, which leaves Read unwrapped.
                var aliases = server.TryGetProperty("aliases", out var found)
                    ? found.EnumerateArray().Select(a => ServerAddress.Parse(a.GetString())).ToList()
                    : [];
                list.Load(server.GetProperty("name").GetString(), ServerAddress.Parse(server.GetProperty("address").GetString()),
                    aliases, server.GetProperty("secretRef").GetString(),
                    server.TryGetProperty("default", out var flag) && flag.GetBoolean());
            }

            return list;
        }
        catch (Exception e) when (e is JsonException or KeyNotFoundException or InvalidOperationException or ArgumentException)
        {
            // A missing key throws KeyNotFoundException from GetProperty, and a wrong JSON kind
            // throws InvalidOperationException. Load's name, secret-reference and two-default
            // checks throw ArgumentException or a subclass of it. All of these are wrapped here.
            throw new FormatException("Not a Beacon server list.", e);
        }
    }

    public static string Write(ServerList list)
    {
        using var stream = new MemoryStream();
        using (var writer = new Utf8JsonWriter(stream, Options))
        {
            writer.WriteStartObject();
            writer.WriteStartArray("servers");
            foreach (var entry in list.Entries)
            {
                writer.WriteStartObject();
                writer.WriteString("name", entry.Name);
                writer.WriteString("address", entry.Address.ToString());
                writer.WriteStartArray("aliases");
                foreach (var alias in entry.Aliases)
                {
                    writer.WriteStringValue(alias.ToString());
                }

                writer.WriteEndArray();
                writer.WriteString("secretRef", entry.SecretRef);
                writer.WriteBoolean("default", entry.IsDefault);
                writer.WriteEndObject();
            }

            writer.WriteEndArray();
            writer.WriteEndObject();
        }

        // The writer adds nothing after the closing brace, so the file's last newline is appended
        // here.
        return Encoding.UTF8.GetString(stream.ToArray()) + "\n";
    }
}
