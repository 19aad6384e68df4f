using System.Globalization;
using System.Net;
using System.Net.Sockets;

namespace ZalraRia.Beacon.Servers;

public enum AddressKind
{
    /// <summary>A host name or IP address with a port.</summary>
    Lan,
    Steam,
    PlayFab
}

/// <summary>
/// A server as Beacon saves it: host:port (a name or IPv4), [IPv6]:port, steam:&lt;decimal id&gt; or
/// playfab:&lt;id&gt;. Parsing makes the text canonical (prefix and host name lowercased, IPv6 as the
/// runtime prints it), so two spellings of one server are equal and ToString gives the saved text.
/// </summary>
public sealed class ServerAddress : IEquatable<ServerAddress>
{
    private const string SteamPrefix = "steam:";
    private const string PlayFabPrefix = "playfab:";

    private ServerAddress(AddressKind kind, string host, int port)
    {
        Kind = kind;
        Host = host;
        Port = port;
    }

    public AddressKind Kind { get; }

    /// <summary>The host (an IPv6 literal without brackets), the Steam id in decimal, or the PlayFab id.</summary>
    public string Host { get; }

    /// <summary>1 to 65535 for a Lan address, 0 for Steam and PlayFab.</summary>
    public int Port { get; }

    public static ServerAddress Parse(string text) =>
        TryParse(text, out var address) ? address : throw new FormatException("Not a server address.");

    public static bool TryParse(string? text, out ServerAddress address)
    {
        address = Read((text ?? "").Trim());
        return address != null;
    }

    private static ServerAddress? Read(string text)
    {
        if (text.StartsWith(SteamPrefix, StringComparison.OrdinalIgnoreCase))
        {
            // A zero id names no lobby.
            return ulong.TryParse(text.AsSpan(SteamPrefix.Length), NumberStyles.None, CultureInfo.InvariantCulture, out var id) && id != 0
                ? new(AddressKind.Steam, id.ToString(CultureInfo.InvariantCulture), 0)
                : null;
        }

        if (text.StartsWith(PlayFabPrefix, StringComparison.OrdinalIgnoreCase))
        {
            var id = text.Substring(PlayFabPrefix.Length);
            return id.Length > 0 && id.All(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_' or '.')
                ? new(AddressKind.PlayFab, id, 0)
                : null;
        }

        // The port follows the last colon and is never guessed when missing.
        var colon = text.LastIndexOf(':');
        if (colon <= 0
            || !int.TryParse(text.AsSpan(colon + 1), NumberStyles.None, CultureInfo.InvariantCulture, out var port)
            || port < 1 || port > 65535)
        {
            return null;
        }

        var host = text.Substring(0, colon);
        if (host.Length > 2 && host[0] == '[' && host[^1] == ']')
        {
            return IPAddress.TryParse(host.AsSpan(1, host.Length - 2), out var ip) && ip.AddressFamily == AddressFamily.InterNetworkV6
                ? new(AddressKind.Lan, ip.ToString(), port)
                : null;
        }

        // An IPv6 literal must be bracketed, so only names and IPv4 addresses pass here.
        return Uri.CheckHostName(host) is UriHostNameType.Dns or UriHostNameType.IPv4
            ? new(AddressKind.Lan, host.ToLowerInvariant(), port)
            : null;
    }

    public override string ToString() => Kind switch
    {
        AddressKind.Steam => SteamPrefix + Host,
        AddressKind.PlayFab => PlayFabPrefix + Host,
        _ => (Host.Contains(':') ? "[" + Host + "]" : Host) + ":" + Port.ToString(CultureInfo.InvariantCulture)
    };

    public bool Equals(ServerAddress? other) =>
        other is not null && Kind == other.Kind && Port == other.Port && string.Equals(Host, other.Host, StringComparison.Ordinal);

    public override bool Equals(object? obj) => Equals(obj as ServerAddress);

    public override int GetHashCode() => HashCode.Combine(Kind, Port, StringComparer.Ordinal.GetHashCode(Host));

    public static bool operator ==(ServerAddress? left, ServerAddress? right) =>
        left is null ? right is null : left.Equals(right);

    public static bool operator !=(ServerAddress? left, ServerAddress? right) => !(left == right);
}
