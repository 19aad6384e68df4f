// Stands in for the game's start scene: FejdStartup (character menu, join flow, connection errors), Game,
// the server list (ServerListGui over LocalServerList files), MessageHud and the in-game Console.
using System.Runtime.CompilerServices;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class FejdStartup : MonoBehaviour
{
    public static FejdStartup? instance;
    public static string? ServerPassword;
    public GameObject m_mainMenu, m_serverListPanel, m_connectionFailedPanel, m_connectingPanel;
    public TMP_Text m_characterName, m_connectionFailedError, m_connectingText;
    public List<PlayerProfile> m_profiles = new();
    public int m_profileIndex;
    public ServerJoinData m_queuedJoinServer;
    public ServerJoinData m_joinServer;

    private void Awake() => instance = this;
    private void OnDestroy() { if (ReferenceEquals(instance, this)) instance = null; }

    // Host side: builds the start scene with one profile per character name; the server lists live in dataPath.
    public static FejdStartup Create(string dataPath, params string[] characters)
    {
        new GameObject("Console").AddComponent<Console>();
        new GameObject("Hud", typeof(Canvas)).AddComponent<MessageHud>();
        var root = new GameObject("StartGui", typeof(Canvas));
        ((RectTransform)root.transform).sizeDelta = new Vector2(1920, 1080);
        FejdStartup f = root.AddComponent<FejdStartup>();
        f.m_profiles = characters.Select(c => new PlayerProfile(c.ToLowerInvariant(), c)).ToList();
        f.m_mainMenu = StandInUi.Panel(root.transform, "MainMenu", new Vector2(1920, 1080));
        f.m_characterName = StandInUi.Label(f.m_mainMenu.transform, "CharacterName", "");
        StandInUi.Button(f.m_mainMenu.transform, "PreviousCharacter", "<", () => f.SelectCharacter(-1), new Vector2(-200, 0), new Vector2(60, 40));
        StandInUi.Button(f.m_mainMenu.transform, "NextCharacter", ">", () => f.SelectCharacter(1), new Vector2(200, 0), new Vector2(60, 40));
        StandInUi.Button(f.m_mainMenu.transform, "Start", "Start", f.OnCharacterStart, new Vector2(0, -100), new Vector2(200, 50));
        f.m_serverListPanel = StandInUi.Panel(root.transform, "ServerList", new Vector2(1200, 800));
        ServerListGui.Build(f.m_serverListPanel, dataPath);
        f.m_serverListPanel.SetActive(false);
        f.m_connectionFailedPanel = StandInUi.Panel(root.transform, "ConnectionFailed", new Vector2(600, 200));
        f.m_connectionFailedError = StandInUi.Label(f.m_connectionFailedPanel.transform, "ConnectionFailedText", "");
        StandInUi.Button(f.m_connectionFailedPanel.transform, "ConnectionFailedOk", "OK", () => f.m_connectionFailedPanel.SetActive(false), new Vector2(0, -60), new Vector2(150, 40));
        f.m_connectionFailedPanel.SetActive(false);
        f.m_connectingPanel = StandInUi.Panel(root.transform, "Connecting", new Vector2(600, 200));
        f.m_connectingText = StandInUi.Label(f.m_connectingPanel.transform, "ConnectingText", "");
        f.m_connectingPanel.SetActive(false);
        f.SelectCharacter(0);
        return f;
    }

    private void SelectCharacter(int step)
    {
        if (m_profiles.Count > 0) m_profileIndex = ((m_profileIndex + step) % m_profiles.Count + m_profiles.Count) % m_profiles.Count;
        m_characterName.text = m_profiles.Count > 0 ? m_profiles[m_profileIndex].GetName() : "";
    }

    // A queued join starts at once; otherwise the server list opens.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnCharacterStart()
    {
        if (m_profileIndex < 0 || m_profileIndex >= m_profiles.Count) return;
        SelectCharacter(0);
        if (m_queuedJoinServer.IsValid)
        {
            m_joinServer = m_queuedJoinServer;
            m_queuedJoinServer = ServerJoinData.None;
            JoinServer();
            return;
        }
        m_mainMenu.SetActive(false);
        m_serverListPanel.SetActive(true);
        ServerListGui.UpdateServerListGuiStatic();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void JoinServer()
    {
        if (!m_joinServer.IsValid) return;
        if (ZNet.instance != null) DestroyImmediate(ZNet.instance.gameObject);
        m_mainMenu.SetActive(false);
        m_serverListPanel.SetActive(false);
        m_connectionFailedPanel.SetActive(false);
        m_connectingText.text = "Connecting to " + m_joinServer;
        m_connectingPanel.SetActive(true);
        new GameObject("ZNet").AddComponent<ZNet>().Connect(m_joinServer);
    }

    // Follows the connection: into the world once connected, back to the menu with the error when it fails.
    private void Update()
    {
        ZNet? net = ZNet.instance;
        if (net == null) return;
        ZNet.ConnectionStatus status = ZNet.GetConnectionStatus();
        if (status == ZNet.ConnectionStatus.Connected && Game.instance == null)
        {
            m_connectingPanel.SetActive(false);
            new GameObject("Game: " + m_joinServer).AddComponent<Game>();
            ServerListGui.s_instance?.Joined(m_joinServer);
        }
        else if (status >= ZNet.ConnectionStatus.ErrorVersion)
        {
            if (Game.instance != null) DestroyImmediate(Game.instance.gameObject);
            DestroyImmediate(net.gameObject);
            m_connectingPanel.SetActive(false);
            m_mainMenu.SetActive(true);
            ShowConnectError();
        }
    }

    // Host side: the player logs out of the world; the game is back at its start menu, with no error.
    public bool Logout()
    {
        if (Game.instance == null) return false;
        DestroyImmediate(Game.instance.gameObject);
        if (ZNet.instance != null) DestroyImmediate(ZNet.instance.gameObject);
        ZNet.m_connectionStatus = ZNet.ConnectionStatus.None;
        m_mainMenu.SetActive(true);
        return true;
    }

    // Without an override the live connection status is shown.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowConnectError(ZNet.ConnectionStatus statusOverride = ZNet.ConnectionStatus.None)
    {
        ZNet.ConnectionStatus status = statusOverride != ZNet.ConnectionStatus.None ? statusOverride : ZNet.GetConnectionStatus();
        m_connectionFailedError.text = status switch
        {
            ZNet.ConnectionStatus.ErrorPassword => "Incorrect password",
            ZNet.ConnectionStatus.ErrorDisconnected => "Disconnected from the server",
            ZNet.ConnectionStatus.ErrorConnectFailed => "Could not connect to the server",
            _ => status.ToString()
        };
        m_connectionFailedPanel.SetActive(true);
    }
}

public partial class Game : MonoBehaviour
{
    public static Game? instance;
    private void Awake() { instance = this; StandInServer.GameStarted(); }
    private void OnDestroy() { if (ReferenceEquals(instance, this)) { instance = null; StandInServer.GameEnded(); } }
}

public enum SaveStatusCode { Success, NothingToSave, Failed }

// One saved server list, a file of address lines; a named server's line adds, tab-separated, when its name was seen and the name.
public partial class LocalServerList
{
    private readonly List<ServerJoinData> servers = new();
    private readonly string path;
    private bool changed;

    public LocalServerList(string path)
    {
        this.path = path;
        if (!File.Exists(path)) return;
        foreach (string[] line in File.ReadAllLines(path).Select(l => l.Split('\t', 3)))
        {
            if (!ServerJoinData.TryParse(line[0], out ServerJoinData data) || servers.Contains(data)) continue;
            servers.Add(data);
            if (line.Length == 3 && DateTime.TryParse(line[1], null, System.Globalization.DateTimeStyles.RoundtripKind, out DateTime seen))
                MultiBackendMatchmaking.SetServerName(data, new ServerNameAtTimePoint(line[2], seen));
        }
    }

    public int Count => servers.Count;
    public ServerJoinData this[int index] => servers[index];
    public bool Contains(ServerJoinData data) => servers.Contains(data);
    public void Add(ServerJoinData data) { if (!servers.Contains(data)) { servers.Add(data); changed = true; } }
    public bool Remove(ServerJoinData data) { bool removed = servers.Remove(data); changed |= removed; return removed; }

    // Unchanged lists are written only when forced.
    public SaveStatusCode Save(bool force)
    {
        if (!changed && !force) return SaveStatusCode.NothingToSave;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            File.WriteAllLines(path, servers.Select(s => MultiBackendMatchmaking.Known(s, out ServerNameAtTimePoint n)
                ? s + "\t" + n.m_timePoint.ToString("o") + "\t" + n.m_name : s.ToString()));
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { return SaveStatusCode.Failed; }
        changed = false;
        return SaveStatusCode.Success;
    }
}

public partial class ServerStatus
{
    public ServerStatus(ServerJoinData joinData) { m_joinData = joinData; }
    public ServerJoinData m_joinData;
}

public partial class ServerListGui : MonoBehaviour
{
    public static ServerListGui? s_instance;
    public LocalServerList m_favoriteServersList, m_recentServersList;
    public List<LocalServerList> m_serverLists = new();
    public int m_currentServerList;
    public bool m_filteredListOutdated = true;
    public Button m_addServerButton, m_joinGameButton, m_removeServerButton;
    public TMP_Text m_listTitle, m_serverListText;
    public GameObject m_addServerDialog;
    private readonly List<ServerStatus> filtered = new();
    private int selected = -1;
    private bool buttonsOutdated = true;

    private void Awake() => s_instance = this;
    private void OnDestroy() { if (ReferenceEquals(s_instance, this)) s_instance = null; }
    private void Update() { if (m_filteredListOutdated || buttonsOutdated) UpdateServerListGui(); }

    internal static void Build(GameObject panel, string dataPath)
    {
        ServerListGui gui = panel.AddComponent<ServerListGui>();
        gui.m_favoriteServersList = new LocalServerList(Path.Combine(dataPath, "favorites.txt"));
        gui.m_recentServersList = new LocalServerList(Path.Combine(dataPath, "recent.txt"));
        gui.m_serverLists = new() { gui.m_favoriteServersList, gui.m_recentServersList };
        gui.m_listTitle = StandInUi.Label(panel.transform, "ServerListTitle", "");
        StandInUi.Button(panel.transform, "FavoritesTab", "Favorites", () => gui.SetCurrentServerList(0), new Vector2(-100, 350), new Vector2(150, 40));
        StandInUi.Button(panel.transform, "RecentTab", "Recent", () => gui.SetCurrentServerList(1), new Vector2(100, 350), new Vector2(150, 40));
        gui.m_serverListText = StandInUi.Label(panel.transform, "Servers", "");
        Transform row = StandInUi.Panel(panel.transform, "ServerListButtons", new Vector2(1000, 50)).transform;
        StandInUi.Button(row, "Back", "Back", gui.Back, new Vector2(-400, 0), new Vector2(150, 40));
        gui.m_addServerButton = StandInUi.Button(row, "AddServer", "Add server", () => StandInUi.Show(gui.m_addServerDialog), new Vector2(-200, 0), new Vector2(150, 40));
        gui.m_removeServerButton = StandInUi.Button(row, "RemoveServer", "Remove", gui.OnRemoveServerConfirm, new Vector2(0, 0), new Vector2(150, 40));
        gui.m_joinGameButton = StandInUi.Button(row, "JoinGame", "Join", gui.OnJoin, new Vector2(400, 0), new Vector2(150, 40));
        gui.m_addServerDialog = StandInUi.Prompt(panel.transform, "AddServerDialog", "Server address", false, gui.AddServer);
    }

    public List<ServerStatus> CurrentServerListFiltered { get { if (m_filteredListOutdated) Filter(); return filtered; } }
    public int GetSelectedServer() => selected;

    // Host side: selects a row of the shown list (-1 for none).
    public void SetSelectedServer(int index) { selected = index >= 0 && index < CurrentServerListFiltered.Count ? index : -1; UpdateServerListGui(); }

    public void SetCurrentServerList(int index) { m_currentServerList = index; selected = -1; m_filteredListOutdated = true; UpdateServerListGui(); }
    public void SetButtonsOutdated() => buttonsOutdated = true;
    public static void UpdateServerListGuiStatic() => s_instance?.UpdateServerListGui();

    private void Filter()
    {
        LocalServerList list = m_serverLists[m_currentServerList];
        filtered.Clear();
        for (int i = 0; i < list.Count; i++) filtered.Add(new ServerStatus(list[i]));
        if (selected >= filtered.Count) selected = -1;
        m_filteredListOutdated = false;
    }

    private void UpdateServerListGui()
    {
        List<ServerStatus> rows = CurrentServerListFiltered;
        m_listTitle.text = m_currentServerList == 0 ? "Favorites" : "Recent";
        m_serverListText.text = string.Join("\n", rows.Select((r, i) =>
            (i == selected ? "> " : "  ") + i + ": " + (MultiBackendMatchmaking.NameOf(r.m_joinData) ?? r.m_joinData.ToString()) + "  " + r.m_joinData));
        m_joinGameButton.interactable = m_removeServerButton.interactable = selected >= 0;
        buttonsOutdated = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnRemoveServerConfirm()
    {
        List<ServerStatus> rows = CurrentServerListFiltered;
        if (selected < 0 || selected >= rows.Count) return;
        LocalServerList list = m_serverLists[m_currentServerList];
        list.Remove(rows[selected].m_joinData);
        list.Save(false);
        selected = -1;
        m_filteredListOutdated = true;
        UpdateServerListGui();
    }

    private void OnJoin()
    {
        FejdStartup? f = FejdStartup.instance;
        if (f == null || selected < 0 || selected >= CurrentServerListFiltered.Count) return;
        f.m_joinServer = filtered[selected].m_joinData;
        f.JoinServer();
    }

    private void AddServer(string text)
    {
        m_addServerDialog.SetActive(false);
        if (!ServerJoinData.TryParse(text, out ServerJoinData data)) return;
        m_favoriteServersList.Add(data);
        m_favoriteServersList.Save(false);
        m_filteredListOutdated = true;
        UpdateServerListGui();
    }

    private void Back()
    {
        gameObject.SetActive(false);
        FejdStartup.instance?.m_mainMenu.SetActive(true);
    }

    internal void Joined(ServerJoinData data)
    {
        m_recentServersList.Add(data);
        m_recentServersList.Save(false);
        m_filteredListOutdated = true;
    }
}

public partial class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }
    public static MessageHud? instance;
    private readonly Dictionary<MessageType, TMP_Text> labels = new();

    private void Awake() => instance = this;
    private void OnDestroy() { if (ReferenceEquals(instance, this)) instance = null; }

    // A queued message joins the one shown (as a new line); otherwise it replaces it. There is no translation here.
    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite? icon = null, bool queue = false, bool translate = true)
    {
        // The icon argument is ignored in this stub, while the game draws it beside a top-left
        // message.
        if (!labels.TryGetValue(type, out TMP_Text? label)) labels[type] = label = StandInUi.Label(transform, type + "Message", "");
        string line = amount > 0 ? text + " x" + amount : text;
        label.text = queue && label.text.Length > 0 ? label.text + "\n" + line : line;
    }
}

public partial class Console : MonoBehaviour
{
    public static Console? instance;
    private readonly List<string> lines = new();

    private void Awake() => instance = this;
    private void OnDestroy() { if (ReferenceEquals(instance, this)) instance = null; }

    // Host side: what was printed so far.
    public IReadOnlyList<string> Lines => lines;

    public void Print(string text)
    {
        lines.Add(text);
        System.Console.WriteLine(text);
    }

    // Host side: a line typed at the console; its first word names a registered command, the rest are its arguments.
    public bool TryRunCommand(string line)
    {
        string[] words = (line ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return false;
        Print("> " + line!.Trim());
        Jotunn.Entities.ConsoleCommand? command = CommandManager.Instance.Find(words[0]);
        if (command == null) { Print("Unknown command: " + words[0]); return false; }
        command.Run(words.Skip(1).ToArray());
        return true;
    }
}
