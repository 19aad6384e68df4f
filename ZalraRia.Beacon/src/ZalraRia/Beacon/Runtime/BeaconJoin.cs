/*
 * Hooks the client join flow to inject a server's stored password and to capture one the player
 * types. OnJoinServer tells the shared JoinCoordinator which target and entry are in play. For a
 * synchronous store, BeforeHandshake writes the secret into FejdStartup.ServerPassword and
 * AfterHandshake clears it. For an async store, DeferHandshake holds the handshake and starts a
 * read, and TickHandshake replays the handshake with the result. Accept, run from Tick once
 * connected, saves a typed password or offers to save it, and OnMenu turns outcomes into events
 * such as a password rejoin; each secret kept in a field is tracked by the redactor until cleared.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZalraRia.Beacon.Config;
using ZalraRia.Beacon.Joining;
using ZalraRia.Beacon.Secrets;
using ZalraRia.Beacon.Servers;
using ZalraRia.Cyribex.Crucible;

namespace ZalraRia.Beacon.Runtime
{
    public static class BeaconJoin
    {
        private static readonly JoinCoordinator coordinator = new JoinCoordinator();
        /// <summary>
        /// The stored secret injected for the current handshake, kept only so ForgetSecrets can
        /// untrack it.
        /// </summary>
        private static string sentStored;
        /// <summary>
        /// The password the player typed for the current target, held until Accept decides whether
        /// to store it or offer to save it.
        /// </summary>
        private static string typed;
        /// <summary>
        /// True only when this class wrote FejdStartup.ServerPassword, so AfterHandshake clears
        /// only a value it set itself.
        /// </summary>
        private static bool injected;
        /// <summary>
        /// Stops BeforePasswordEntered from capturing during a handshake whose password came from
        /// the launch line or from the store.
        /// </summary>
        private static bool suppressCapture;
        /// <summary>
        /// Set by OnMenu on a Retry outcome and consumed by Tick, which rejoins once the menu is
        /// ready.
        /// </summary>
        private static ServerAddress rejoinForPassword;
        /// <summary>
        /// Async read state: DeferHandshake sets these fields together and ClearRead clears them
        /// together; the net, rpc and salt fields are the arguments needed to replay the handshake.
        /// </summary>
        private static CancellationTokenSource readCancel;
        private static Task<SecretReadResult> read;
        private static LinuxKeyringStore readLinux;
        /// <summary>
        /// Linux keyring fallback revision taken when the read started; TickHandshake discards the
        /// result if IsReadCurrent rejects it against this value.
        /// </summary>
        private static long readFallbackRevision;
        private static ZNet deferredNet;
        private static ZRpc deferredRpc;
        private static string deferredSalt;
        private static ServerAddress deferredTarget;
        /// <summary>
        /// Secret from a finished async read, which BeforeHandshake injects during the replayed
        /// handshake.
        /// </summary>
        private static string resumedSecret;
        /// <summary>
        /// True only for the duration of the replayed handshake call, so DeferHandshake lets that
        /// call through instead of holding it again.
        /// </summary>
        private static bool resuming;
        /// <summary>
        /// Background save of a typed password, with its secret in savingSecret; both are released
        /// by ClearSave.
        /// </summary>
        private static IDisposable saveOperation;
        private static string savingSecret;

        internal static JoinCoordinator Coordinator
        {
            get { return coordinator; }
        }

        public static bool Active
        {
            get { return BeaconModules.Active(BeaconModule.Join); }
        }

        public static bool Joining
        {
            get { return coordinator.AwaitingConnection; }
        }

        internal static void OnJoinServer(ServerJoinData data)
        {
            if (!Active || Plugin.Settings == null)
            {
                return;
            }

            ServerAddress target = TargetOf(data);
            // A join to a different target abandons any async read started for the previous one.
            if (target != coordinator.Target)
            {
                ClearRead();
            }

            BeaconConfig settings = Plugin.Settings;
            // With an async store every entry counts as having a secret, because nothing is read
            // here; a sync store is asked through Contains.
            coordinator.OnJoinStarted(target, BeaconServers.List, entry => BeaconSecrets.Store is IAsyncSecretStore || BeaconSecrets.Store.Contains(entry.SecretRef), new JoinOptions(
                settings.Get(BeaconSettings.General.SkipPasswordPrompt),
                settings.Get(BeaconSettings.General.OfferToSavePasswords)));
            JoinStarted?.Invoke(target);
        }

        internal static event Action<ServerAddress> JoinStarted;

        internal static event Action<MenuOutcome> ReturnedToMenu;

        internal static event Action<ServerAddress> Connected;

        internal static void BeforeHandshake(bool needPassword)
        {
            // Both flags reset for every handshake, including ones that need no password.
            injected = false;
            suppressCapture = false;
            if (!needPassword || !Active)
            {
                return;
            }

            if (FejdStartup.ServerPassword != null)
            {
                // Beacon cannot release a launch password, and must not
                // record it as the server's secret.
                suppressCapture = true;
                return;
            }

            // The coordinator decides whether to inject; any other action leaves the password
            // unset.
            if (coordinator.OnPasswordRequested() != JoinAction.Inject)
            {
                return;
            }

            ServerEntry entry = coordinator.Entry;
            ISecretStore store = BeaconSecrets.Store;
            string secret = resumedSecret;
            // A secret from a finished async read is used first; otherwise only a sync store is
            // read here, because async stores go through DeferHandshake.
            bool found = resumedSecret != null || (!(store is IAsyncSecretStore) && entry != null && store.TryRead(entry.SecretRef, out secret));
            if (entry == null || !found || string.IsNullOrEmpty(secret))
            {
                coordinator.OnStoredUnreadable();
                // A Missing failure with a known entry gets the message naming the server; any
                // other failure gets the generic one.
                Report(store.LastFailure == SecretFailure.Missing && entry != null
                    ? BeaconText.Format("secret_stored_elsewhere", entry.Name)
                    : BeaconText.Text("secret_store_failed"));
                return;
            }

            // Tracked before use so that log text passed through Redactor.Clean cannot show it.
            BeaconSecrets.Redactor.Track(secret);
            sentStored = secret;
            // Capture is suppressed so the injected value is not recorded as a typed password.
            suppressCapture = true;
            injected = true;
            FejdStartup.ServerPassword = secret;
        }

        internal static void AfterHandshake()
        {
            if (injected)
            {
                FejdStartup.ServerPassword = null;
            }

            injected = false;
            suppressCapture = false;
        }

        internal static void BeforePasswordEntered(string password)
        {
            // Skipped for empty input, when there is no target and while capture is suppressed.
            if (suppressCapture || !Active || string.IsNullOrEmpty(password)
                || coordinator.Target == null)
            {
                return;
            }

            // Replaces any earlier typed password, which is untracked first.
            ForgetTyped();
            typed = password;
            BeaconSecrets.Redactor.Track(password);
            coordinator.OnPlayerTyped();
        }

        internal static void OnMenu(GameStatus status)
        {
            // Pending reads, saves and held secrets are dropped, and an injected password is
            // cleared, before the coordinator reports the outcome.
            ResetAsyncSecrets();
            AfterHandshake();
            ForgetSecrets();

            MenuOutcome outcome = coordinator.OnReturnedToMenu(status);
            if (outcome.Target == null)
            {
                return;
            }

            // Retry queues a rejoin that Tick issues once the menu is ready.
            if (outcome.Step == MenuStep.Retry)
            {
                rejoinForPassword = outcome.Target;
            }

            ReturnedToMenu?.Invoke(outcome);
        }

        public static void Tick(CyribexLog log)
        {
            // While the module is inactive, a held handshake is replayed without a secret and all
            // async state is dropped.
            if (!Active)
            {
                ResumeWithoutSecret();
                ResetAsyncSecrets();
                return;
            }

            TickHandshake();

            // Accept runs once a client connection reports Connected while the coordinator is
            // awaiting a connection; a host is skipped.
            if (coordinator.AwaitingConnection && ZNet.instance != null
                && !ZNet.instance.IsServer()
                && ZNet.GetConnectionStatus() == ZNet.ConnectionStatus.Connected)
            {
                Accept(log);
            }

            if (rejoinForPassword != null && BeaconMenu.Ready)
            {
                // Cleared before joining so the rejoin is issued once.
                ServerAddress target = rejoinForPassword;
                rejoinForPassword = null;
                BeaconMenu.Join(target);
            }
        }

        private static void Accept(CyribexLog log)
        {
            ServerAddress target = coordinator.Target;
            ServerEntry entry = coordinator.Entry;
            JoinAction action = coordinator.OnConnected();

            // StoreTyped saves directly: in the background for an async store, or inline for a
            // sync store with the result logged.
            if (action == JoinAction.StoreTyped && entry != null && typed != null)
            {
                if (BeaconSecrets.Store is IAsyncSecretStore)
                {
                    SaveTypedAsync(entry.SecretRef, typed, entry.Name);
                }
                else if (BeaconSecrets.Store.Store(entry.SecretRef, typed))
                {
                    log.Info(BeaconSecrets.Redactor.Clean(BeaconText.Format("password_saved", entry.Name)));
                }
                else
                {
                    Report(BeaconText.Text("secret_store_failed"));
                }
            }

            // Read before ForgetSecrets clears typed; OfferSave offers a save instead of saving
            // directly.
            string recent = action == JoinAction.OfferSave ? typed : null;
            ForgetSecrets();
            if (!string.IsNullOrEmpty(recent))
            {
                BeaconSaveOffer.Offer(target, recent);
            }

            Connected?.Invoke(target);
        }

        public static ServerAddress TargetOf(ServerJoinData data)
        {
            // Unknown join types give null, which OnJoinServer passes on as the target.
            switch (data.m_type)
            {
                case ServerJoinDataType.Dedicated:
                    return JoinTargets.FromHost(data.Dedicated.m_host, data.Dedicated.m_port);
                case ServerJoinDataType.SteamUser:
                    return JoinTargets.FromSteam(data.SteamUser.m_joinUserID.m_SteamID);
                case ServerJoinDataType.PlayFabUser:
                    return JoinTargets.FromPlayFab(data.PlayFabUser.m_remotePlayerId);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The reverse of TargetOf: data stays None and false is returned for an unknown kind or a
        /// Steam address whose id cannot be read.
        /// </summary>
        public static bool TryJoinData(ServerAddress address, out ServerJoinData data)
        {
            data = ServerJoinData.None;
            switch (address.Kind)
            {
                case AddressKind.Lan:
                    data = new ServerJoinData(
                        new ServerJoinDataDedicated(address.Host, (ushort)address.Port));
                    return data.IsValid;
                case AddressKind.Steam:
                    ulong steamId;
                    if (!JoinTargets.TryGetSteamId(address, out steamId))
                    {
                        return false;
                    }
                    data = new ServerJoinData(new ServerJoinDataSteamUser(steamId));
                    return data.IsValid;
                case AddressKind.PlayFab:
                    data = new ServerJoinData(new ServerJoinDataPlayFabUser(address.Host));
                    return data.IsValid;
                default:
                    return false;
            }
        }

        private static void Report(string text)
        {
            var log = Plugin.Log;
            if (log != null)
            {
                // Warnings are cleaned by the redactor, so a tracked secret never reaches the log
                // through this path.
                log.Warning(BeaconSecrets.Redactor.Clean(text));
            }
        }

        private static void ForgetTyped()
        {
            BeaconSecrets.Redactor.Untrack(typed);
            typed = null;
        }

        private static void ForgetSecrets()
        {
            ForgetTyped();
            BeaconSecrets.Redactor.Untrack(sentStored);
            sentStored = null;
        }

        /// <summary>
        /// Clearing the three events drops every subscriber, so listeners must attach again after
        /// this.
        /// </summary>
        public static void Reset()
        {
            ResetAsyncSecrets();
            AfterHandshake();
            ForgetSecrets();
            coordinator.Reset();
            rejoinForPassword = null;
            JoinStarted = null;
            ReturnedToMenu = null;
            Connected = null;
        }

        /// <summary>
        /// Returns true when the caller should hold the handshake until an async read finishes.
        /// </summary>
        internal static bool DeferHandshake(ZNet net, ZRpc rpc, bool needPassword, string salt)
        {
            // Outside a replay, an inactive module or a launch password abandons an in-flight read
            // and marks the stored secret unreadable.
            if (!resuming && (!Active || FejdStartup.ServerPassword != null))
            {
                if (read != null)
                {
                    ClearRead();
                    coordinator.OnStoredUnreadable();
                }
            }

            // Only a password-requiring handshake with an async store, a known entry and no launch
            // password is held; the replay itself always passes.
            if (resuming || !needPassword || !Active || FejdStartup.ServerPassword != null
                || !(BeaconSecrets.Store is IAsyncSecretStore store) || coordinator.Entry == null)
            {
                return false;
            }

            // A repeat request from the same net and rpc while a read is in flight stays held
            // without starting a second read.
            if (read != null && deferredNet == net && deferredRpc == rpc)
            {
                return true;
            }

            if (coordinator.OnPasswordRequested() != JoinAction.Inject)
            {
                return false;
            }

            // Any earlier read is canceled before the new token source and read are created.
            ClearRead();
            readCancel = new CancellationTokenSource();
            readLinux = store as LinuxKeyringStore;
            readFallbackRevision = readLinux?.FallbackRevision ?? 0;
            read = store.ReadAsync(coordinator.Entry.SecretRef, readCancel.Token);
            deferredNet = net;
            deferredRpc = rpc;
            deferredSalt = salt;
            deferredTarget = coordinator.Target;
            return true;
        }

        private static void TickHandshake()
        {
            if (read == null)
            {
                return;
            }

            // The read is dropped without a replay if the join moved on, the net instance changed
            // or the rpc disconnected.
            if (!coordinator.AwaitingConnection || deferredTarget != coordinator.Target
                || deferredNet == null || deferredNet != ZNet.instance
                || deferredRpc == null || !deferredRpc.IsConnected())
            {
                ClearRead();
                return;
            }

            if (!read.IsCompleted)
            {
                return;
            }

            SecretReadResult defaultResult = default(SecretReadResult);
            // Canceled, faulted or stale reads are treated as a default result, meaning not found.
            SecretReadResult result = read.IsCanceled || read.IsFaulted || (readLinux != null && !readLinux.IsReadCurrent(readFallbackRevision)) ? defaultResult : read.Result;

            ZNet net = deferredNet;
            ZRpc rpc = deferredRpc;
            string salt = deferredSalt;
            // State is copied and then cleared so the replay starts with no read in flight.
            ClearRead();

            // If a password appeared in FejdStartup meanwhile, the read result is ignored and the
            // stored secret marked unreadable.
            bool injectedNative = FejdStartup.ServerPassword != null;
            if (injectedNative)
            {
                coordinator.OnStoredUnreadable();
            }

            if (!injectedNative && result.Found && !string.IsNullOrEmpty(result.Value))
            {
                resumedSecret = result.Value;
                BeaconSecrets.Redactor.Track(resumedSecret);
            }
            else if (!injectedNative)
            {
                coordinator.OnStoredUnreadable();
                // A failure is reported only if the store recorded one; a plain not-found stays
                // quiet.
                if (BeaconSecrets.Store.LastFailure != SecretFailure.None)
                {
                    Report(BeaconText.Text("secret_store_failed"));
                }
            }

            try
            {
                // resuming makes the replayed call pass DeferHandshake, so BeforeHandshake can
                // inject resumedSecret.
                resuming = true;
                net.RPC_ClientHandshake(rpc, true, salt);
            }
            catch (Exception error)
            {
                // Only the exception type name is logged.
                Plugin.Log?.Warning("Beacon resumed handshake: " + error.GetType().Name);
            }
            finally
            {
                resuming = false;
                // The secret is untracked and dropped whether or not the replay threw.
                BeaconSecrets.Redactor.Untrack(resumedSecret);
                resumedSecret = null;
            }
        }

        private static void ResumeWithoutSecret()
        {
            if (read == null)
            {
                return;
            }

            // The same checks as in TickHandshake, computed before ClearRead wipes the fields they
            // read.
            bool current = coordinator.AwaitingConnection && deferredTarget == coordinator.Target
                && deferredNet != null && deferredNet == ZNet.instance && deferredRpc != null
                && deferredRpc.IsConnected();
            ZNet net = deferredNet;
            ZRpc rpc = deferredRpc;
            string salt = deferredSalt;
            ClearRead();
            // The stored secret is always marked unreadable here; the handshake is replayed only
            // if the held connection is still current.
            coordinator.OnStoredUnreadable();
            if (!current)
            {
                return;
            }

            try
            {
                resuming = true;
                net.RPC_ClientHandshake(rpc, true, salt);
            }
            catch (Exception error)
            {
                Plugin.Log?.Warning("Beacon native handshake fallback: " + error.GetType().Name);
            }
            finally
            {
                resuming = false;
            }
        }

        private static void SaveTypedAsync(string reference, string secret, string name)
        {
            // Any earlier save is released first, so at most one save is held at a time.
            ClearSave();
            savingSecret = secret;
            BeaconSecrets.Redactor.Track(secret);
            // The first callback handles the save result, and the last one reports a store
            // failure; both release the operation through ClearSave.
            saveOperation = BeaconSecretActions.Run(
                cancel => BeaconSecretActions.Store(reference, secret, cancel),
                saved =>
                {
                    if (saved)
                    {
                        Plugin.Log?.Info(BeaconSecrets.Redactor.Clean(BeaconText.Format("password_saved", name)));
                    }
                    else
                    {
                        Report(BeaconText.Text("secret_store_failed"));
                    }

                    ClearSave();
                },
                () =>
                {
                    Report(BeaconText.Text("secret_store_failed"));
                    ClearSave();
                });
        }

        private static void ClearSave()
        {
            saveOperation?.Dispose();
            saveOperation = null;
            BeaconSecrets.Redactor.Untrack(savingSecret);
            savingSecret = null;
        }

        private static void ClearRead()
        {
            // The read is canceled before its token source is disposed.
            readCancel?.Cancel();
            readCancel?.Dispose();
            readCancel = null;
            readLinux = null;
            read = null;
            deferredNet = null;
            deferredRpc = null;
            deferredSalt = null;
            deferredTarget = null;
        }

        private static void ResetAsyncSecrets()
        {
            ClearRead();
            ClearSave();
            BeaconSecrets.Redactor.Untrack(resumedSecret);
            resumedSecret = null;
            resuming = false;
        }
    }
}
