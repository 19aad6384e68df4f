// Stands in for the Crucible library (ZalraRia.Cyribex.Crucible): the maker's shared plug-in that products register with.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Logging;

namespace ZalraRia.Cyribex.Crucible
{
    [BepInPlugin(Guid, "Crucible", "0.3.26")]
    public partial class Plugin : BaseUnityPlugin
    {
        public const string Guid = "com.cyribex.crucible";
        private static SessionSnapshot session = new SessionSnapshot(0, SessionRole.None, false, "", 0);

        public static bool IsReady { get; private set; }
        public static CrucibleServices Services { get; } = new CrucibleServices();
        public static SessionSnapshot Session => session;

        internal static ManualLogSource? Log { get; private set; }

        private void Awake() { Log = Logger; IsReady = true; }
        private void OnDestroy() { IsReady = false; Log = null; }

        // Host side: the game connected (client) or started a world (server); authority answers arrive later.
        public static void BeginSession(SessionRole role, string sessionId, long worldId)
        {
            CyribexAuthority.Clear();
            session = new SessionSnapshot(session.Generation + 1, role, false, sessionId, worldId);
        }

        // Host side: the connection or world ended.
        public static void EndSession()
        {
            CyribexAuthority.Clear();
            session = new SessionSnapshot(session.Generation + 1, SessionRole.None, false, "", 0);
        }

        internal static void AuthorityArrived() =>
            session = new SessionSnapshot(session.Generation, session.Role, session.Role != SessionRole.None, session.SessionId, session.WorldId);
    }

    public enum SessionRole { None, Client, Server }

    public readonly struct SessionSnapshot
    {
        public SessionSnapshot(long generation, SessionRole role, bool authorityReady, string sessionId, long worldId)
        { Generation = generation; Role = role; AuthorityReady = authorityReady; SessionId = sessionId; WorldId = worldId; }
        public long Generation { get; }
        public SessionRole Role { get; }
        public bool AuthorityReady { get; }
        public string SessionId { get; }
        public long WorldId { get; }
    }

    public enum MultiplayerPolicy { DecidedByServer }

    public sealed partial class ProductMetadata
    {
        public ProductMetadata(string guid, string name, Version version, Version protocol, Version oldestProtocol, MultiplayerPolicy policy, string family)
        {
            if (string.IsNullOrEmpty(guid)) throw new ArgumentException("A product needs a GUID.", nameof(guid));
            if (oldestProtocol > protocol) throw new ArgumentException("The oldest protocol is newer than the protocol.", nameof(oldestProtocol));
            Guid = guid; Name = name; Version = version; Protocol = protocol; OldestProtocol = oldestProtocol; Policy = policy; Family = family;
        }
        public string Guid { get; }
        public string Name { get; }
        public Version Version { get; }
        public Version Protocol { get; }
        public Version OldestProtocol { get; }
        public MultiplayerPolicy Policy { get; }
        public string Family { get; }
    }

    public sealed partial class ProductRegistration : IDisposable
    {
        private readonly CrucibleServices services;
        internal ProductRegistration(CrucibleServices services, ProductMetadata metadata) { this.services = services; Metadata = metadata; }
        public ProductMetadata Metadata { get; }
        public bool IsActive { get; private set; } = true;
        public void Dispose()
        {
            if (!IsActive) return;
            IsActive = false;
            services.Products.Remove(Metadata.Guid);
        }
    }

    public sealed partial class CrucibleServices
    {
        internal readonly Dictionary<string, ProductRegistration> Products = new Dictionary<string, ProductRegistration>();
        public StepAsideRegistry StepAside { get; } = new StepAsideRegistry();

        public ProductRegistration Register(ProductMetadata metadata)
        {
            if (!Plugin.IsReady) throw new InvalidOperationException("Crucible is not ready.");
            if (Products.ContainsKey(metadata.Guid)) throw new InvalidOperationException(metadata.Guid + " is already registered.");
            var registration = new ProductRegistration(this, metadata);
            Products.Add(metadata.Guid, registration);
            return registration;
        }

        internal ProductRegistration? Product(string guid) => Products.TryGetValue(guid, out var found) ? found : null;
    }

    public sealed partial class CyribexLog
    {
        private readonly ManualLogSource source;
        private readonly string name;
        private CyribexLog(ManualLogSource source, string name) { this.source = source; this.name = name; }
        public static CyribexLog For(ManualLogSource source, string name) =>
            new CyribexLog(source ?? throw new ArgumentNullException(nameof(source)), name);
        // Verbose lines are debug lines marked with the product name, so they can be filtered out.
        public void Verbose(string message) => source.LogDebug("[" + name + " verbose] " + message);
        public void Debug(string message) => source.LogDebug(message);
        public void Info(string message) => source.LogInfo(message);
        public void Warning(string message) => source.LogWarning(message);
        public void Error(string message) => source.LogError(message);
    }

    public static partial class CyribexHeadless
    {
        // A dedicated or batch process runs with -batchmode or -nographics, as the engine is started for one.
        public static bool Headless { get; set; } = Environment.GetCommandLineArgs().Any(a => a == "-batchmode" || a == "-nographics");
        public static bool AllowsUi => !Headless;
        public static bool AllowsInput => !Headless;
    }
}
