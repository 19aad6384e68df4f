// Stands in for the game's network session (ZNet) and its link to a server (ZRpc), joining the stand-in
// servers the host declares: reach the server, the server asks for the handshake, a password answer is checked.
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using TMPro;
using UnityEngine;

public partial class ZNet : MonoBehaviour
{
    public enum ConnectionStatus
    {
        None, Connecting, Connected, ErrorVersion, ErrorDisconnected, ErrorConnectFailed, ErrorPassword,
        ErrorAlreadyConnected, ErrorBanned, ErrorFull, ErrorPlatformExcluded, ErrorCrossplayPrivilege, ErrorKicked
    }

    public static ZNet? instance;
    public static ConnectionStatus m_connectionStatus;
    public bool m_isServer;
    public ServerJoinData m_joinData;
    public ZRpc? m_serverRpc;
    public string m_serverPasswordSalt = "";
    public GameObject? m_passwordDialog;
    private string? sentPassword;

    private void Awake() => instance = this;
    private void OnDestroy() { m_serverRpc?.Close(); if (ReferenceEquals(instance, this)) instance = null; }

    public static ConnectionStatus GetConnectionStatus() => m_connectionStatus;
    public bool IsServer() => m_isServer;
    public ZRpc? GetServerRPC() => m_serverRpc;

    internal void Connect(ServerJoinData target) { m_joinData = target; m_connectionStatus = ConnectionStatus.Connecting; }

    // One step a frame: reach the server, which asks for the handshake; later the server answers what was sent.
    private void Update()
    {
        if (m_connectionStatus != ConnectionStatus.Connecting) return;
        if (m_serverRpc == null)
        {
            StandInServer? server = StandInServer.Find(m_joinData);
            if (server == null) { m_connectionStatus = ConnectionStatus.ErrorConnectFailed; return; }
            m_serverRpc = new ZRpc(server);
            RPC_ClientHandshake(m_serverRpc, !string.IsNullOrEmpty(server.Password), server.Salt);
        }
        else if (sentPassword != null)
        {
            bool accepted = m_serverRpc.Server.Accepts(sentPassword);
            sentPassword = null;
            m_connectionStatus = accepted ? ConnectionStatus.Connected : ConnectionStatus.ErrorPassword;
            if (!accepted) m_serverRpc.Close();
        }
    }

    // The server asks; a password already given for the join is sent at once, otherwise the player is asked.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_ClientHandshake(ZRpc rpc, bool needPassword, string serverPasswordSalt)
    {
        m_serverPasswordSalt = serverPasswordSalt;
        if (!needPassword) SendPeerInfo(rpc, "");
        else if (!string.IsNullOrEmpty(FejdStartup.ServerPassword)) OnPasswordEntered(FejdStartup.ServerPassword);
        else ShowPasswordDialog();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnPasswordEntered(string pwd)
    {
        if (m_serverRpc == null || !m_serverRpc.IsConnected()) return;
        if (m_passwordDialog != null) { m_passwordDialog.GetComponentInChildren<TMP_InputField>(true)?.DeactivateInputField(); m_passwordDialog.SetActive(false); }
        SendPeerInfo(m_serverRpc, pwd);
    }

    public bool InPasswordDialog() => m_passwordDialog != null && m_passwordDialog.activeInHierarchy;

    private void ShowPasswordDialog()
    {
        if (m_passwordDialog == null)
        {
            gameObject.AddComponent<Canvas>();
            m_passwordDialog = StandInUi.Prompt(transform, "PasswordDialog", "Password", true, OnPasswordEntered);
        }
        StandInUi.Show(m_passwordDialog);
    }

    // Only a salted hash of the password travels.
    private void SendPeerInfo(ZRpc rpc, string password) => sentPassword = password.Length == 0 ? "" : HashPassword(password, m_serverPasswordSalt);

    internal static string HashPassword(string password, string salt) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password + salt)));
}

public partial class ZRpc
{
    private bool connected = true;
    internal ZRpc(StandInServer server) { Server = server; }
    internal StandInServer Server { get; }
    public bool IsConnected() => connected;
    internal void Close() => connected = false;
}

// Host side: a reachable game server with the password it asks (none when null or empty).
public sealed partial class StandInServer
{
    private static readonly List<StandInServer> servers = new();

    private StandInServer(ServerJoinData address, string salt) { Address = address; Salt = salt; }
    public ServerJoinData Address { get; }
    public string Salt { get; }
    public string? Password { get; set; }

    // Declares a server, or changes the password of one already declared.
    public static StandInServer Declare(string address, string? password)
    {
        if (!ServerJoinData.TryParse(address, out ServerJoinData data)) throw new FormatException("Not a server address: " + address);
        StandInServer server = Find(data) ?? new StandInServer(data, "salt" + (servers.Count + 1));
        if (!servers.Contains(server)) servers.Add(server);
        server.Password = password;
        return server;
    }

    // Drops the current connection as a network failure would; the game then returns to its menu.
    public static bool DropConnection()
    {
        ZNet? net = ZNet.instance;
        if (net == null || net.m_serverRpc == null || !net.m_serverRpc.IsConnected()) return false;
        net.m_serverRpc.Close();
        ZNet.m_connectionStatus = ZNet.ConnectionStatus.ErrorDisconnected;
        return true;
    }

    internal static StandInServer? Find(ServerJoinData data) =>
        servers.FirstOrDefault(s => string.Equals(s.Address.ToString(), data.ToString(), StringComparison.OrdinalIgnoreCase));

    internal bool Accepts(string sent) => string.IsNullOrEmpty(Password) || sent == ZNet.HashPassword(Password, Salt);
}
