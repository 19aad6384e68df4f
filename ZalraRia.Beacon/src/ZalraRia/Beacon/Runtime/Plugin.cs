/*
 * BepInEx entry point that wires Beacon into Crucible and the game loop. Awake registers with
 * Crucible and binds settings, stopping there on a headless process. Start, which only runs past
 * its check when Awake set Ready, loads modules, secrets and servers, applies Harmony patches and
 * registers the console command. Update ticks the runtime classes in a fixed order each frame. A
 * failure in Awake or Start, and OnDestroy, all call Shutdown, which unpatches and then resets
 * each class in isolation.
 */
using BepInEx;
using BepInEx.Bootstrap;
using ZalraRia.Beacon.Config;
using ZalraRia.Beacon.Integration;
using ZalraRia.Cyribex.Crucible;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using System;
using Jotunn.Utils;
using UnityEngine;

namespace ZalraRia.Beacon.Runtime;

[BepInPlugin(Guid, Name, Version)]
[BepInDependency("com.cyribex.crucible", "0.3.26")]
[BepInDependency("com.cyribex.crucible.ui", "0.3.19")]
[BepInDependency("com.jotunn.jotunn", "2.30.2")]
[NetworkCompatibility(CompatibilityLevel.NotEnforced,
    VersionStrictness.None)]
public sealed class Plugin : BaseUnityPlugin
{
    public const string Guid = "com.cyribex.beacon";
    public const string Name = "Beacon";
    public const string Version = "0.1.14";
    public const string Family = "Runestone";
    private const string CrucibleUiGuid = "com.cyribex.crucible.ui";

    private ProductRegistration registration;
    private CyribexLog log;
    private Harmony harmony;
    private bool started;

    /// <summary>
    /// Looks up the loaded instance through the chainloader so static callers get its registration;
    /// null if the plugin is absent or its instance is not this type.
    /// </summary>
    internal static ProductRegistration Source
    {
        get
        {
            return BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue(Guid, out BepInEx.PluginInfo info)
                ? (info.Instance as Plugin)?.registration
                : null;
        }
    }

    /// <summary>
    /// True only after Awake succeeded on a UI-capable process; Start and Update do nothing
    /// otherwise.
    /// </summary>
    public static bool Ready { get; private set; }
    public static BeaconConfig Settings { get; private set; }
    public static CyribexLog Log { get; private set; }

    private void Awake()
    {
        log = CyribexLog.For(Logger, Name);
        // Set before the try so that failures in Awake can be logged.
        Log = log;
        try
        {
            // Throwing here routes to Shutdown instead of registering without Crucible.
            if (!Cyribex.Crucible.Plugin.IsReady)
                throw new System.InvalidOperationException(
                    "Required Crucible is not ready");
            registration = Cyribex.Crucible.Plugin.Services.Register(
                new ProductMetadata(Guid, Name, new System.Version(Version),
                    new System.Version(0, 1), new System.Version(0, 1),
                    MultiplayerPolicy.DecidedByServer, Family));
            Settings = BeaconConfig.Bind(Config, log);
            if (!CyribexHeadless.AllowsUi)
            {
                // A dedicated server loads nothing visual and asks the library
                // nothing; its saved policy binding above is all it gets.
                log.Debug("Beacon loaded on a headless process: server policy "
                    + "bound; no UI, password storage or joining.");
                return;
            }
            BeaconText.Initialize(Info.Metadata, Logger);
            // Set last, so a headless process or an exception leaves Ready false.
            Ready = true;
        }
        catch (Exception e)
        {
            log.Error("Beacon initialization rejected: " + e.GetType().Name);
            Shutdown();
        }
    }

    private void Start()
    {
        // Joining classes patch only when the client module is active.
        if (!Ready || log == null) return;
        try
        {
            BeaconModules.Decide(log);
            BeaconSecrets.Initialize(Settings, log);
            BeaconServers.Load(log);
            // The join and favourite patches, and auto-join, depend on the Join module.
            if (BeaconModules.Active(BeaconModule.Join))
            {
                harmony = new Harmony(Guid);
                harmony.CreateClassProcessor(
                    typeof(BeaconJoinPatches)).Patch();
                harmony.CreateClassProcessor(
                    typeof(BeaconFavoritePatches)).Patch();
                BeaconAutoJoin.Initialize();
            }
            // The server-list patches apply regardless of the client module.
            if (harmony == null) harmony = new Harmony(Guid);
            harmony.CreateClassProcessor(typeof(BeaconServerListPatches)).Patch();
            CommandManager.Instance.AddConsoleCommand(new BeaconCommand());
            BeaconConversion.Register();
            started = true;
        }
        catch (Exception e)
        {
            log.Error("Beacon modules rejected: " + e.GetType().Name);
            Shutdown();
        }
    }

    private void Update()
    {
        if (!Ready) return;
        // Text ticks from the first frame after Awake, before Start has completed.
        BeaconText.Tick();
        if (!started || log == null) return;
        BeaconModules.Tick(log);
        BeaconSecrets.Tick(log);
        BeaconSecretActions.Tick();
        BeaconFavorites.Tick();
        BeaconMenuBack.Tick();
        BeaconPanel.Tick();
        BeaconJoin.Tick(log);
        BeaconAutoJoin.Tick(log);
        BeaconSaveOffer.Tick();
    }

    private void OnDestroy() => Shutdown();

    private void Shutdown()
    {
        // Clearing both flags first stops Update from ticking half-torn-down classes.
        Ready = false;
        started = false;
        try
        {
            harmony?.UnpatchAll(harmony.Id);
        }
        catch (Exception e)
        {
            log?.Warning("Beacon unpatch: " + e.GetType().Name);
        }
        harmony = null;
        // Each reset runs in its own try, so one failure does not skip the rest.
        Action[] cleanup =
        {
            BeaconConversion.Reset, BeaconAutoJoin.Reset, BeaconSaveOffer.Reset,
            BeaconFavorites.Reset, BeaconPanel.Reset, BeaconImportSecrets.Reset,
            BeaconJoin.Reset, BeaconSecretActions.Reset, BeaconServers.Unload,
            BeaconSecrets.Shutdown, BeaconModules.Reset, BeaconText.Shutdown
        };
        foreach (Action action in cleanup)
        {
            try { action(); }
            catch (Exception e)
            {
                log?.Warning("Beacon teardown: " + e.GetType().Name);
            }
        }
        // Released last and set to null, so a second Shutdown from OnDestroy after a failed Awake
        // or Start finds nothing to release twice.
        Settings?.Shutdown();
        Settings = null;
        registration?.Dispose();
        registration = null;
    }
}
