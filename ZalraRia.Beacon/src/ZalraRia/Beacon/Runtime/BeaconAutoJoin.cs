/*
 * Runs the one-time auto-join countdown and the reconnect retry loop. It is driven by a per-frame
 * Tick and by BeaconJoin's events. Initialize hooks JoinStarted, ReturnedToMenu and Connected, and
 * those handlers feed one shared ReconnectSession. Tick refreshes the reconnect policy, watches
 * the cancel button, fires due reconnects, starts the countdown and keeps the join card matched to
 * whichever wait is live. All state is static, so Reset must undo the subscriptions and clear it
 * before Initialize is called again.
 */
using ZalraRia.Beacon.Config;
using ZalraRia.Beacon.Joining;
using ZalraRia.Beacon.Servers;
using ZalraRia.Cyribex.Crucible;

namespace ZalraRia.Beacon.Runtime
{
    public static class BeaconAutoJoin
    {
        /// <summary>
        /// Owns the retry schedule: the join events feed it outcomes and Tick polls it with Now to
        /// learn when an attempt is due.
        /// </summary>
        private static readonly ReconnectSession reconnect = new ReconnectSession();
        /// <summary>
        /// countdown, countdownServer and countdownCharacter are set together by StartCountdown and
        /// cleared together when the countdown fires, is canceled or a join starts; -1 means no
        /// character has been picked.
        /// </summary>
        private static AutoJoinCountdown countdown;
        private static ServerEntry countdownServer;
        private static int countdownCharacter = -1;
        /// <summary>
        /// Latches true once the launch-time decision has run, a join has started or the player
        /// canceled, so the countdown is offered at most once until Reset.
        /// </summary>
        private static bool autoJoinDecided;
        private static bool subscribed;
        /// <summary>
        /// Copied from the last Scheduled plan only so the join card can show the attempt number
        /// and limit.
        /// </summary>
        private static int reconnectAttempt;
        private static int reconnectLimit;

        /// <summary>
        /// Real time since startup, which ignores time scale, so reconnect delays keep counting
        /// while game time is slowed or stopped.
        /// </summary>
        private static double Now
        {
            get { return UnityEngine.Time.realtimeSinceStartup; }
        }

        /// <summary>Subscribes to the join events; repeat calls are harmless.</summary>
        public static void Initialize()
        {
            // Guards against adding the handlers twice, which would make each event run them
            // twice.
            if (subscribed)
            {
                return;
            }

            BeaconJoin.JoinStarted += OnJoinStarted;
            BeaconJoin.ReturnedToMenu += OnMenu;
            BeaconJoin.Connected += OnConnected;
            subscribed = true;
        }

        /// <summary>
        /// Stands the countdown or pending reconnect down and switches it off
        /// for this session. Returns the announcement, or null if neither was
        /// waiting. Idempotent.
        /// </summary>
        public static string Cancel(CyribexLog log)
        {
            // Set even when nothing was waiting, so a later Tick never starts the countdown this
            // session.
            autoJoinDecided = true;
            string message = null;
            // When a countdown is running only it is stood down; a true result from
            // reconnect.Cancel selects the reconnect message.
            if (countdown != null)
            {
                countdown.Cancel();
                countdown = null;
                countdownServer = null;
                message = BeaconText.Text("autojoin_canceled");
            }
            else if (reconnect.Cancel())
            {
                message = BeaconText.Text("reconnect_canceled");
            }

            if (message != null)
            {
                log?.Info(message);
            }

            // The card is removed even when nothing was waiting.
            BeaconJoinCard.Remove();
            return message;
        }

        public static bool Waiting
        {
            get { return countdown != null || reconnect.Pending; }
        }

        /// <summary>
        /// Runs every frame from Plugin.Update. Decides auto-join once from
        /// the launch line, ticks the countdown, and retries a pending
        /// reconnect on its own schedule.
        /// </summary>
        public static void Tick(CyribexLog log)
        {
            // Nothing runs while the join module is inactive or settings are not loaded.
            if (!BeaconJoin.Active || Plugin.Settings == null)
            {
                return;
            }

            // Refreshed every frame so the reconnect checks below read current settings.
            Plugin.Settings.RefreshReconnectPolicy();

            // The d-pad is only read while something is waiting, so the button press is consumed
            // only then.
            if (countdown != null || reconnect.Pending)
            {
                if (CancelPressed())
                {
                    Cancel(log);
                }
            }

            // While secrets are being imported, cancel still works but no join is issued, no
            // countdown starts and the card is left as it is.
            if (BeaconImportSecrets.Busy)
            {
                return;
            }

            // An attempt is made only when the menu is ready and reconnect.Tick reports it is due
            // at Now.
            if (reconnect.Pending && BeaconMenu.Ready && reconnect.Tick(Now))
            {
                ServerAddress target = reconnect.Target;
                // A missing target or a join the menu refuses drops the pending reconnect.
                if (target == null || !BeaconMenu.Join(target))
                {
                    reconnect.Cancel();
                }
            }

            // Starts at most once, after the menu is ready and only with no join in flight and no
            // reconnect waiting; StartCountdown latches autoJoinDecided whatever it decides.
            if (!autoJoinDecided && BeaconMenu.Ready && !BeaconJoin.Joining && !reconnect.Pending)
            {
                StartCountdown(log);
            }

            if (countdown != null)
            {
                TickCountdown();
            }

            // The countdown takes the card first; a pending reconnect shows only when no countdown
            // is set, and otherwise the card is removed.
            if (countdown != null && countdownServer != null)
            {
                BeaconJoinCard.Show(JoinCard.Countdown(countdownServer.Name, countdown.SecondsShown));
            }
            else if (reconnect.Pending)
            {
                BeaconJoinCard.Show(JoinCard.Reconnect(reconnectAttempt, reconnectLimit,
                    reconnect.SecondsLeft(Now)));
            }
            else
            {
                BeaconJoinCard.Remove();
            }
        }

        private static void StartCountdown(CyribexLog log)
        {
            autoJoinDecided = true;
            var settings = Plugin.Settings;
            string reference = settings.Get(BeaconSettings.AutoJoin.Server);
            // Weighs the enabled setting, the configured server reference, the known servers and
            // any join named on the launch command line.
            AutoJoinDecision decision = AutoJoinRules.Decide(
                settings.Get(BeaconSettings.AutoJoin.Enabled), reference, BeaconServers.List,
                AutoJoinRules.LaunchJoins(System.Environment.GetCommandLineArgs()), false);

            // An unknown server reference is reported with the reference trimmed, and the
            // countdown is not started.
            if (decision.Skip == AutoJoinSkip.UnknownServer)
            {
                log.Info(BeaconText.Format("autojoin_unknown_server", reference.Trim()));
                return;
            }

            if (decision.Skip != AutoJoinSkip.None || decision.Target == null)
            {
                // Every other skip is logged verbosely, except Disabled, which stays silent.
                if (decision.Skip != AutoJoinSkip.Disabled)
                {
                    log.Verbose("Beacon auto-join skipped: " + decision.Skip + ".");
                }
                return;
            }

            string searched = settings.Get(BeaconSettings.AutoJoin.Character);
            var (names, files, selected) = BeaconMenu.Characters();
            // A negative index means the configured character name matched nothing in the menu's
            // list.
            int picked = AutoJoinRules.PickCharacter(names, files, searched, selected);
            if (picked < 0)
            {
                log.Info(BeaconText.Format("autojoin_unknown_character", searched.Trim()));
                return;
            }

            // The countdown length comes from settings, and the same countdown's SecondsShown is
            // announced in the log.
            countdown = new AutoJoinCountdown(settings.Get(BeaconSettings.AutoJoin.CountdownSeconds));
            countdownServer = decision.Target;
            countdownCharacter = picked;
            log.Info(BeaconText.Format("autojoin_countdown", decision.Target.Name, countdown.SecondsShown));
        }

        private static void TickCountdown()
        {
            // Advances by unscaled frame time; any state other than Join leaves the countdown
            // running.
            if (countdown.Tick(UnityEngine.Time.unscaledDeltaTime) != CountdownState.Join)
            {
                return;
            }

            // The values are copied and the fields cleared before joining, so the countdown fires
            // only once even if the join fails.
            ServerEntry entry = countdownServer;
            int character = countdownCharacter;
            countdown = null;
            countdownServer = null;
            if (entry != null)
            {
                BeaconMenu.Join(entry.Address, character);
            }
        }

        private static bool CancelPressed()
        {
            // No cancel is read while CyribexInput reports typing, so the same button used in text
            // entry does not stand a wait down.
            if (CyribexInput.Typing)
            {
                return false;
            }

            if (!CyribexInput.PadDown(PadButton.DpadDown))
            {
                return false;
            }

            // The press is consumed only when it causes a cancel.
            CyribexInput.PadConsume(PadButton.DpadDown);
            return true;
        }

        /// <summary>
        /// Any join, manual or automatic, ends the auto-join opportunity and the countdown, and
        /// hands the target to the reconnect session.
        /// </summary>
        private static void OnJoinStarted(ServerAddress target)
        {
            var settings = Plugin.Settings;
            if (settings != null)
            {
                settings.BeginReconnectConnection(target);
            }

            autoJoinDecided = true;
            countdown = null;
            countdownServer = null;
            BeaconJoinCard.Remove();
            reconnect.OnJoinStarted(target);
        }

        private static void OnConnected(ServerAddress target)
        {
            reconnect.OnConnected(Now);
        }

        private static void OnMenu(MenuOutcome outcome)
        {
            if (outcome.Target == null || Plugin.Settings == null)
            {
                return;
            }

            // Retry is the password rejoin that BeaconJoin issues itself, so any pending reconnect
            // is dropped instead of competing with it.
            if (outcome.Step == MenuStep.Retry)
            {
                reconnect.Cancel();
                return;
            }

            BeaconConfig settings = Plugin.Settings;
            // Refreshed so LockedFor reads the current policy before the plan is made.
            settings.RefreshReconnectPolicy();
            ReconnectPlan plan = reconnect.OnDisconnected(outcome.Target, outcome.Kind,
                outcome.WasConnected, settings.Get(BeaconSettings.Reconnect.Enabled),
                settings.ReconnectPolicy.LockedFor(outcome.Target),
                settings.Get(BeaconSettings.Reconnect.Attempts), Now);

            CyribexLog log = Plugin.Log;
            // Only Scheduled updates the card counters; Grounded logs only when attempts ran out,
            // and Locked always logs when a log exists.
            switch (plan.Step)
            {
                case ReconnectStep.Scheduled:
                    reconnectAttempt = plan.Attempt;
                    reconnectLimit = plan.Limit;
                    if (log != null)
                    {
                        log.Info(BeaconText.Format("reconnecting", plan.Attempt, plan.Limit));
                    }
                    break;
                case ReconnectStep.Grounded:
                    if (plan.Decision == ReconnectDecision.OutOfAttempts && log != null)
                    {
                        log.Info(BeaconText.Format("reconnect_stopped", plan.Limit));
                    }
                    break;
                case ReconnectStep.Locked:
                    if (log != null)
                    {
                        log.Info(BeaconText.Text("reconnect_locked"));
                    }
                    break;
            }
        }

        /// <summary>
        /// Puts the class back to its first-launch state, so the countdown can be decided again
        /// after a new Initialize.
        /// </summary>
        public static void Reset()
        {
            if (subscribed)
            {
                BeaconJoin.JoinStarted -= OnJoinStarted;
                BeaconJoin.ReturnedToMenu -= OnMenu;
                BeaconJoin.Connected -= OnConnected;
                subscribed = false;
            }

            reconnect.Cancel();
            BeaconJoinCard.Remove();
            countdown = null;
            countdownServer = null;
            countdownCharacter = -1;
            autoJoinDecided = false;
        }
    }
}
