// The start's program: `dotnet run --project stubs/Host [-- options and game launch arguments]`, then one action a line on stdin.
// Options: --bepinex <folder> (or BEACON_BEPINEX; default a fresh temporary folder), --characters <name,name,...>,
// --installed <guid>=<name> (another plug-in installed beside Beacon, e.g. the other launcher).
// Other arguments are the game's launch line (+connect <address>, +password <text>), which the plug-in also reads.
using BeaconHost;

string? folder = Environment.GetEnvironmentVariable("BEACON_BEPINEX");
string[] characters = Session.DefaultCharacters;
var launch = new List<string>();
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--bepinex" && i + 1 < args.Length) folder = args[++i];
    else if (args[i] == "--characters" && i + 1 < args.Length) characters = args[++i].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    else if (args[i] == "--installed" && i + 1 < args.Length)
    {
        string[] plugin = args[++i].Split('=', 2);
        BepInEx.Bootstrap.Chainloader.Declare(plugin[0], plugin[^1], "1.0.0");
    }
    else launch.Add(args[i]);
}

using Session session = Session.Start(string.IsNullOrEmpty(folder) ? null : folder, characters, launch, System.Console.Out);
session.EchoActions = System.Console.IsInputRedirected;
if (!System.Console.IsInputRedirected) System.Console.WriteLine("Type help for the actions; quit or end of input leaves.");
for (string? line; (line = System.Console.ReadLine()) != null && line.Trim() != "quit";)
    session.Run(line);
