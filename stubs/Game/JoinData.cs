// Stands in for the game's join data and the small services around it: ServerJoinData (a dedicated address,
// a Steam user or a PlayFab user, compared by value), server names, pending invites, cinematics, profiles.
using Steamworks;

public enum ServerJoinDataType { None, Dedicated, SteamUser, PlayFabUser }

public sealed partial record ServerJoinDataDedicated(string m_host, ushort m_port);

public sealed partial record ServerJoinDataSteamUser(CSteamID m_joinUserID)
{
    public ServerJoinDataSteamUser(ulong steamId) : this(new CSteamID(steamId)) { }
}

public sealed partial record ServerJoinDataPlayFabUser(string m_remotePlayerId);

public readonly partial struct ServerJoinData : IEquatable<ServerJoinData>
{
    private readonly object? data;
    public readonly ServerJoinDataType m_type;

    public ServerJoinData(ServerJoinDataDedicated dedicated) { m_type = ServerJoinDataType.Dedicated; data = dedicated; }
    public ServerJoinData(ServerJoinDataSteamUser steamUser) { m_type = ServerJoinDataType.SteamUser; data = steamUser; }
    public ServerJoinData(ServerJoinDataPlayFabUser playFabUser) { m_type = ServerJoinDataType.PlayFabUser; data = playFabUser; }

    public static readonly ServerJoinData None = default;
    public ServerJoinDataDedicated Dedicated => (ServerJoinDataDedicated)data!;
    public ServerJoinDataSteamUser SteamUser => (ServerJoinDataSteamUser)data!;
    public ServerJoinDataPlayFabUser PlayFabUser => (ServerJoinDataPlayFabUser)data!;

    public bool IsValid => data switch
    {
        ServerJoinDataDedicated d => !string.IsNullOrEmpty(d.m_host) && d.m_port != 0,
        ServerJoinDataSteamUser s => s.m_joinUserID.m_SteamID != 0,
        ServerJoinDataPlayFabUser p => !string.IsNullOrEmpty(p.m_remotePlayerId),
        _ => false
    };

    public bool Equals(ServerJoinData other) => m_type == other.m_type && Equals(data, other.data);
    public override bool Equals(object? obj) => obj is ServerJoinData other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(m_type, data);
    public static bool operator ==(ServerJoinData a, ServerJoinData b) => a.Equals(b);
    public static bool operator !=(ServerJoinData a, ServerJoinData b) => !a.Equals(b);

    // The address text: host:port ([ipv6]:port), steam:<id> or playfab:<id>.
    public override string ToString() => data switch
    {
        ServerJoinDataDedicated d => (d.m_host.Contains(':') ? "[" + d.m_host + "]" : d.m_host) + ":" + d.m_port,
        ServerJoinDataSteamUser s => "steam:" + s.m_joinUserID.m_SteamID,
        ServerJoinDataPlayFabUser p => "playfab:" + p.m_remotePlayerId,
        _ => ""
    };

    internal static bool TryParse(string text, out ServerJoinData result)
    {
        text = (text ?? "").Trim();
        result = None;
        int colon = text.LastIndexOf(':');
        if (text.StartsWith("steam:", StringComparison.OrdinalIgnoreCase))
            result = ulong.TryParse(text[6..], out ulong id) ? new ServerJoinData(new ServerJoinDataSteamUser(id)) : None;
        else if (text.StartsWith("playfab:", StringComparison.OrdinalIgnoreCase))
            result = new ServerJoinData(new ServerJoinDataPlayFabUser(text[8..]));
        else if (colon > 0 && ushort.TryParse(text[(colon + 1)..], out ushort port))
            result = new ServerJoinData(new ServerJoinDataDedicated(text[..colon].Trim('[', ']'), port));
        return result.IsValid;
    }
}

public partial struct ServerNameAtTimePoint
{
    public string m_name;
    public DateTime m_timePoint;
    public ServerNameAtTimePoint(string name, DateTime timePoint) { m_name = name; m_timePoint = timePoint; }
}

public static partial class MultiBackendMatchmaking
{
    private static readonly Dictionary<ServerJoinData, ServerNameAtTimePoint> names = new();

    // The newest name seen for a server wins.
    public static void SetServerName(ServerJoinData serverJoinData, ServerNameAtTimePoint serverName)
    {
        if (!names.TryGetValue(serverJoinData, out ServerNameAtTimePoint known) || known.m_timePoint <= serverName.m_timePoint)
            names[serverJoinData] = serverName;
    }

    internal static string? NameOf(ServerJoinData data) => names.TryGetValue(data, out ServerNameAtTimePoint n) ? n.m_name : null;
    internal static bool Known(ServerJoinData data, out ServerNameAtTimePoint name) => names.TryGetValue(data, out name);
}

public static partial class MatchmakingManager
{
    // Host side: an invitation from another player that the game has not acted on yet.
    public static ServerJoinData s_pendingInvite;
    public static bool HasPendingInvite() => s_pendingInvite.IsValid;
}

public static partial class CinematicsManager
{
    // Host side: an intro or cutscene is playing.
    public static bool s_playing;
    public static bool IsStartedPlaying() => s_playing;
}

public partial class PlayerProfile
{
    private readonly string m_filename;
    private readonly string m_playerName;
    public PlayerProfile(string filename, string playerName) { m_filename = filename; m_playerName = playerName; }
    public string GetName() => m_playerName;
    public string GetFilename() => m_filename;
}

namespace Steamworks
{
    // Stands in for the Steam library's user id.
    public partial struct CSteamID
    {
        /// <summary>
        /// Steamworks.NET's CSteamID overrides ToString to give the id number; this stub overrides
        /// nothing, so ToString gives the type name and code here reads m_SteamID directly.
        /// </summary>
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
    }
}
