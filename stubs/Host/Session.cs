// The start: it does the host's part over the stand-ins — BepInEx's loader (config folder, Chainloader) and the game's
// start menu — and carries out the player's actions, one line each. Program and tests drive the same Session.
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZalraRia.Cyribex.Crucible;

namespace BeaconHost;

public sealed class Session : IDisposable
{
    public static readonly string[] DefaultCharacters = { "Astrid", "Bjorn" };

    public const string Actions = """
        Actions, one a line (anything else is typed at the game's console, e.g. beacon help):
          key <KeyCode>[+<KeyCode>...]   press keys (Escape, F8, LeftControl+B ...)
          pad <DpadUp|DpadDown>          press a pad button
          click <button>                 click a button on screen by name
          type <field> [text]            type into a field by name (replaces its text)
          enter <field>                  press Enter in a field
          password <text>                type at the game's password prompt and submit
          server <address> [password] [noreconnect]   declare a reachable server (again: change its password)
          drop                           drop the current connection
          leave                          log out of the world, back to the start menu
          select <index>                 select a row of the game's server list
          convert <id> [apply]           Crucible's conversion screen: show the preview; apply: accept the preview last shown
          frames <N>                     let N frames pass (1/60 s each)
          screen                         print what is on screen
          help, quit
        """;

    private readonly Transcript transcript;
    private readonly TextWriter stdout = System.Console.Out, stderr = System.Console.Error;
    private bool disposed;
    // The preview Crucible's conversion screen last showed, and for which conversion.
    private (string Id, object Preview)? shown;

    private Session(string folder, TextWriter? echo)
    {
        Folder = folder;
        transcript = new Transcript(echo);
        System.Console.SetOut(transcript);
        System.Console.SetError(transcript);
    }

    public string Folder { get; }
    public string DataPath => Path.Combine(Folder, "game");
    public FejdStartup Menu { get; private set; } = null!;
    // Everything printed since the start (game console, logs, the host's own lines).
    public string Output => transcript.Text;
    // Prints each host action (not console lines, which the console echoes) before it runs, for piped input.
    public bool EchoActions { get; set; }

    // A fresh BepInEx folder in the temporary directory.
    public static string NewFolder() => Path.Combine(Path.GetTempPath(), "beacon-host-" + Guid.NewGuid().ToString("N")[..8], "BepInEx");

    // Lays out <folder>/config, loads Crucible then the plug-in as BepInEx would, shows the start menu and runs a few frames.
    // Launch arguments are the game's (+connect, +password); the plug-in itself reads the process's command line.
    public static Session Start(string? folder = null, IEnumerable<string>? characters = null,
        IEnumerable<string>? launchArgs = null, TextWriter? echo = null)
    {
        var session = new Session(Path.GetFullPath(folder ?? NewFolder()), echo);
        try
        {
            Paths.ConfigPath = Path.Combine(session.Folder, "config");
            Directory.CreateDirectory(Paths.ConfigPath);
            Directory.CreateDirectory(session.DataPath);
            System.Console.WriteLine("BepInEx folder: " + session.Folder);
            // Plug-ins are loaded here by naming their assemblies one at a time, Crucible first
            // and then the plug-in DLL from the program's own directory. BepInEx's Chainloader
            // instead finds plug-ins by scanning the plugins folder under the BepInEx directory.
            Chainloader.Load(typeof(ZalraRia.Cyribex.Crucible.Plugin).Assembly);
            Chainloader.Load(Path.Combine(AppContext.BaseDirectory, "ZalraRia.Beacon.dll"));
            session.Menu = FejdStartup.Create(session.DataPath, (characters ?? DefaultCharacters).ToArray());
            session.Menu.ReadLaunchLine((launchArgs ?? Environment.GetCommandLineArgs().Skip(1)).ToList());
            session.Frames(3);
            return session;
        }
        catch
        {
            session.Dispose();
            throw;
        }
    }

    // The start as its own process (so the plug-in sees these launch arguments too): input piped in, output returned.
    public static string RunProgram(string input, params string[] args)
    {
        var start = new System.Diagnostics.ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(typeof(Session).Assembly.Location);
        foreach (string arg in args) start.ArgumentList.Add(arg);
        using var process = System.Diagnostics.Process.Start(start)!;
        Task<string> errors = process.StandardError.ReadToEndAsync();
        process.StandardInput.Write(input);
        process.StandardInput.Close();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output + errors.Result;
    }

    // One player action; returns what it printed. All but help, screen and frames are followed by one frame.
    public string Run(string line)
    {
        int mark = transcript.Length;
        (string verb, string rest) = Split(line.Trim());
        (string name, string text) = Split(rest);
        bool frame = true;
        if (EchoActions && verb.Length > 0 && !verb.StartsWith('#') && IsAction(verb)) Say("» " + line.Trim());
        switch (verb.StartsWith('#') ? "" : verb.ToLowerInvariant())
        {
            case "": frame = false; break;
            case "help": System.Console.WriteLine(Actions); frame = false; break;
            case "screen": System.Console.Write(Screen()); frame = false; break;
            case "frames": Frames(int.TryParse(name, out int n) ? n : 1); frame = false; break;
            case "key":
                var keys = name.Split('+').Select(k => Enum.TryParse(k, true, out KeyCode key) ? key : KeyCode.None).ToArray();
                if (keys.Contains(KeyCode.None)) Say("Unknown key: " + name);
                else Input.Press(keys);
                break;
            case "pad":
                if (Enum.TryParse(name, true, out PadButton pad)) CyribexInput.PressPad(pad);
                else Say("Unknown pad button: " + name);
                break;
            case "click":
                if (Find<Button>(name) is Button button && !button.Click()) Say(name + " cannot be clicked now.");
                break;
            case "type":
                if (Find<TMP_InputField>(name) is TMP_InputField field && !field.Type(text)) Say(name + " cannot be typed into now.");
                break;
            case "enter":
                if (Find<TMP_InputField>(name) is TMP_InputField entered && !entered.Submit()) Say(name + " cannot be submitted now.");
                break;
            case "password":
                TMP_InputField? prompt = ZNet.instance != null && ZNet.instance.InPasswordDialog()
                    ? ZNet.instance.m_passwordDialog!.GetComponentInChildren<TMP_InputField>() : null;
                if (prompt == null) Say("No password prompt is open.");
                else { prompt.Type(rest); prompt.Submit(); }
                break;
            case "server": Declare(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries)); break;
            case "drop": Say(StandInServer.DropConnection() ? "Connection dropped." : "No connection to drop."); break;
            case "leave": Say(Menu.Logout() ? "Left the world." : "Not in a world."); break;
            case "select":
                if (ServerListGui.s_instance == null || !int.TryParse(name, out int row)) Say("No server list to select in.");
                else ServerListGui.s_instance.SetSelectedServer(row);
                break;
            case "convert": Conversion(name, text); break;
            default:
                if (global::Console.instance == null) Say("The game's console is gone.");
                else global::Console.instance.TryRunCommand(line);
                break;
        }
        if (frame) Frames(1);
        return transcript.Since(mark);
    }

    // N frames; each lets a millisecond pass for background work (password store), a few while a join waits (connecting).
    public string Frames(int count)
    {
        int mark = transcript.Length;
        for (int i = 0; i < count; i++)
        {
            StandInLoop.Frame();
            Thread.Sleep(ZNet.instance != null && ZNet.GetConnectionStatus() == ZNet.ConnectionStatus.Connecting ? 5 : 1);
        }
        return transcript.Since(mark);
    }

    // The active screen: windows, labels with their text, <buttons>, [fields] with their (masked) text.
    public static string Screen()
    {
        var text = new StringBuilder();
        if (Game.instance != null) text.AppendLine("In the world (" + Game.instance.name + ")");
        foreach (GameObject root in GameObject.Roots) Print(root, 0, text);
        return text.Length > 0 ? text.ToString() : "(nothing on screen)\n";
    }

    private static void Print(GameObject item, int depth, StringBuilder text)
    {
        if (!item.activeSelf || !Shows(item)) return;
        string pad = new string(' ', depth * 2);
        IEnumerable<Transform> children = item.transform.Cast<Transform>();
        if (item.GetComponent<Button>() is Button button)
        {
            string caption = button.GetComponentInChildren<TMP_Text>()?.text ?? "";
            text.AppendLine($"{pad}<{item.name}> {caption.Replace("\n", "\n" + pad + "  ")}{(button.interactable ? "" : " (disabled)")}");
            return;
        }
        if (item.GetComponent<TMP_InputField>() is TMP_InputField field)
        {
            string shown = field.contentType == TMP_InputField.ContentType.Password ? new string('*', field.text.Length) : field.text;
            text.AppendLine($"{pad}[{item.name}] {shown}{(field.isFocused ? " (typing)" : "")}{(field.interactable ? "" : " (disabled)")}");
            children = children.Where(c => field.textComponent == null || c != field.textComponent.transform);
        }
        else if (item.GetComponent<TMP_Text>() is TMP_Text label)
            text.AppendLine(pad + item.name + ": " + label.text.Replace("\n", "\n" + pad + "  "));
        else text.AppendLine(pad + item.name);
        foreach (Transform child in children) Print(child.gameObject, depth + 1, text);
    }

    // Shown: an active object that is, or holds, a button, a field or a label with text.
    private static bool Shows(GameObject item) =>
        item.GetComponentsInChildren<Selectable>().Length > 0 || item.GetComponentsInChildren<TMP_Text>().Any(t => t.text.Length > 0);

    private static T? Find<T>(string name) where T : Component
    {
        var all = GameObject.Roots.SelectMany(r => r.GetComponentsInChildren<T>()).ToList();
        T? found = all.LastOrDefault(c => c.name == name) ?? all.LastOrDefault(c => c.name.Equals(name, StringComparison.OrdinalIgnoreCase));
        if (found == null) Say("No " + name + " on screen.");
        return found;
    }

    private static void Declare(string[] words)
    {
        if (words.Length == 0) { Say("server <address> [password] [noreconnect]"); return; }
        string? password = words.Skip(1).FirstOrDefault(w => w != "noreconnect");
        try
        {
            StandInServer server = StandInServer.Declare(words[0], password);
            server.AllowReconnect = !words.Skip(1).Contains("noreconnect");
            Say($"Server {server.Address}: {(password == null ? "no password" : "password set")}{(server.AllowReconnect ? "" : ", reconnects refused")}.");
        }
        catch (FormatException e) { Say(e.Message); }
    }

    // Crucible's conversion screen: opening a conversion shows its preview; accepting applies the preview last shown, with the backup.
    private void Conversion(string id, string choice)
    {
        if (id.Length == 0) Say("convert <id> [apply]");
        else if (!CyribexConversion.Registered(id)) Say("No conversion " + id + " is registered.");
        else if (choice.Equals("apply", StringComparison.OrdinalIgnoreCase))
            Say(shown?.Id == id ? CyribexConversion.Apply(id, shown.Value.Preview, backup: true).ToString() ?? ""
                : "No preview of " + id + " is shown: convert " + id + " first.");
        else
        {
            object? preview = CyribexConversion.Preview(id);
            shown = preview == null ? null : (id, preview);
            Say(preview?.ToString() ?? "Nothing to convert for " + id + ".");
        }
    }

    private static bool IsAction(string verb) =>
        new[] { "help", "screen", "frames", "key", "pad", "click", "type", "enter", "password", "server", "drop", "leave", "select", "convert" }.Contains(verb.ToLowerInvariant());

    private static (string Head, string Tail) Split(string text)
    {
        int space = text.IndexOf(' ');
        return space < 0 ? (text, "") : (text[..space], text[(space + 1)..].TrimStart());
    }

    private static void Say(string line) => System.Console.WriteLine(line);

    // The game quits: OnDestroy shuts the plug-ins down, then the stand-ins forget the session.
    public void Dispose()
    {
        if (disposed) return;
        disposed = true;
        try { StandInProcess.Quit(); }
        finally
        {
            System.Console.SetOut(stdout);
            System.Console.SetError(stderr);
        }
    }

    // Keeps what is written and passes it on to the echo writer (if any).
    private sealed class Transcript : TextWriter
    {
        private readonly StringBuilder text = new();
        private readonly TextWriter? echo;
        public Transcript(TextWriter? echo) { this.echo = echo; }
        public override Encoding Encoding => Encoding.UTF8;
        public int Length { get { lock (text) return text.Length; } }
        public string Text { get { lock (text) return text.ToString(); } }
        public string Since(int mark) { lock (text) return text.ToString(mark, text.Length - mark); }
        public override void Write(char value) { lock (text) { text.Append(value); echo?.Write(value); } }
        public override void Write(string? value) { lock (text) { text.Append(value); echo?.Write(value); } }
        public override void Flush() => echo?.Flush();
    }
}
