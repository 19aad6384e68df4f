using System;
using System.Collections.Generic;
using ZalraRia.Beacon.Servers;

namespace ZalraRia.Beacon.Joining
{
    /// <summary>
    /// The whole of one Beacon join, its connection and its ending, wired into one pure-logic
    /// thing without Harmony: the client reports what the game did on each hook (join started,
    /// password requested, connected, returned to the menu) and acts on what this says in answer.
    /// </summary>
    public sealed class JoinCoordinator
    {
        /// <summary>
        /// Addresses already offered a save, kept across joins until Reset so the offer is made at
        /// most once per server.
        /// </summary>
        private readonly HashSet<ServerAddress> offered = new HashSet<ServerAddress>();

        private JoinAttempt attempt;
        /// <summary>
        /// Set when a stale saved password forced a re-join; the next join to the same address
        /// starts already rejected so it asks instead of resending.
        /// </summary>
        private ServerAddress rejoinForPassword;
        /// <summary>
        /// Once the password has been asked for, a repeated join hook for the same target counts as
        /// a new attempt.
        /// </summary>
        private bool requested;

        /// <summary>The address of the attempt in flight, or null when Beacon is not joining.</summary>
        public ServerAddress Target
        {
            get;
            private set;
        }

        /// <summary>The saved entry the attempt resolved to, or null when its address is unsaved or none asked.</summary>
        public ServerEntry Entry => attempt?.Entry;

        /// <summary>Whether the attempt has reached the world at least once.</summary>
        public bool Connected
        {
            get;
            private set;
        }

        /// <summary>Whether Beacon is joining and the attempt has not reached the world yet.</summary>
        public bool AwaitingConnection => Target != null && attempt != null && !Connected;

        /// <summary>A join the client started, named by the address the game was handed.</summary>
        /// <param name="target">The join's target, or null.</param>
        /// <param name="list">The saved server list the target is looked up in.</param>
        /// <param name="hasStored">Whether the stored password for a given entry counts as usable.</param>
        /// <param name="options">The player's two join preferences.</param>
        public void OnJoinStarted(ServerAddress target, ServerList list, Func<ServerEntry, bool> hasStored, JoinOptions options)
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }
            if (hasStored == null)
            {
                throw new ArgumentNullException(nameof(hasStored));
            }
            // A second hook for what is already in flight is the same join, not a new one.
            if (target != null && target == Target && attempt != null && !requested && !Connected)
            {
                return;
            }

            Target = target;
            Connected = false;
            requested = false;
            if (target == null)
            {
                attempt = null;
                rejoinForPassword = null;
                return;
            }

            ServerEntry entry = list.Find(target);
            JoinAttempt next = new JoinAttempt(entry, entry != null && hasStored(entry), options.SkipPrompt,
                                               options.OfferToSave, offered.Contains(target));
            // Consumed on any join, matching or not, so a re-join marker never outlives the next
            // attempt.
            if (rejoinForPassword == target)
            {
                next = next.AfterRejection();
            }
            rejoinForPassword = null;
            attempt = next;
        }

        /// <summary>The game asked for the password. Says whether to send the saved one or ask the player.</summary>
        public JoinAction OnPasswordRequested()
        {
            // Ignores requests with no attempt or after the world loaded, which are not part of
            // this join.
            if (attempt == null || Connected)
            {
                return JoinAction.None;
            }
            requested = true;
            return attempt.OnPasswordRequested();
        }

        /// <summary>The saved password could not be decrypted any more, so the attempt falls through to asking the player.</summary>
        public void OnStoredUnreadable()
        {
            if (attempt != null)
            {
                // Handled like a server rejection so the next request asks the player rather than
                // resending.
                attempt = attempt.AfterRejection();
            }
        }

        /// <summary>The player submitted a password through the prompt.</summary>
        public void OnPlayerTyped()
        {
            attempt?.OnPlayerTyped();
        }

        /// <summary>The server accepted the attempt and the world loaded. Says what, if anything, to offer the player.</summary>
        public JoinAction OnConnected()
        {
            // Only the first connection of an attempt decides storing or offering.
            if (attempt == null || Connected)
            {
                return JoinAction.None;
            }
            Connected = true;
            JoinAction action = attempt.OnAccepted();
            if (action == JoinAction.OfferSave)
            {
                // Once per server until reset: offering again the next time this one is typed for
                // is the same nuisance this whole feature exists to remove.
                offered.Add(Target);
            }
            return action;
        }

        /// <summary>
        /// The client is back at the menu. Turns that into what happened and what to do about it.
        /// </summary>
        public MenuOutcome OnReturnedToMenu(GameStatus status)
        {
            // Captured before clearing so state is reset even when classification or rejection
            // handling returns early.
            ServerAddress target = Target;
            bool wasConnected = Connected;
            JoinAttempt finished = attempt;

            Target = null;
            attempt = null;
            Connected = false;
            requested = false;

            if (target == null)
            {
                return new MenuOutcome(DisconnectKind.Unknown, null, MenuStep.None, false);
            }

            DisconnectKind kind = ConnectionOutcomes.Classify(status, wasConnected);

            // A refused saved password means the stored one is stale: the player never saw the
            // prompt, so the player did nothing wrong - re-join and ask.
            if (kind == DisconnectKind.WrongPassword && finished != null && finished.OnRejected() == JoinAction.ReconnectAndAsk)
            {
                rejoinForPassword = target;
                return new MenuOutcome(kind, target, MenuStep.Retry, wasConnected);
            }

            return new MenuOutcome(kind, target, MenuStep.None, wasConnected);
        }

        /// <summary>
        /// Forgets everything about the join in flight and the servers already offered, so a later
        /// join does not inherit this one's attempt or pending password re-join.
        /// </summary>
        public void Reset()
        {
            offered.Clear();
            attempt = null;
            rejoinForPassword = null;
            Target = null;
            Connected = false;
            requested = false;
        }
    }
}
