using System;
using ZalraRia.Beacon.Servers;

namespace ZalraRia.Beacon.Joining
{
    /// <summary>
    /// What a dropped unattended join resolves to, and how long to wait before trying it again.
    /// </summary>
    public readonly struct ReconnectPlan
    {
        public ReconnectPlan(ReconnectStep step, ReconnectDecision decision, int attempt, int limit, int delaySeconds)
        {
            Step = step;
            Decision = decision;
            Attempt = attempt;
            Limit = limit;
            DelaySeconds = delaySeconds;
        }

        /// <summary>What the client should do about it.</summary>
        public ReconnectStep Step
        {
            get;
        }

        /// <summary>Why, as the pure decision decided it.</summary>
        public ReconnectDecision Decision
        {
            get;
        }

        /// <summary>The retry this schedules, counting from 1. Zero when nothing is scheduled.</summary>
        public int Attempt
        {
            get;
        }

        /// <summary>How many retries a single drop is allowed, for the chat line to print.</summary>
        public int Limit
        {
            get;
        }

        /// <summary>The wait before the retry fires. Zero when nothing is scheduled.</summary>
        public int DelaySeconds
        {
            get;
        }
    }

    /// <summary>
    /// The scheduling behind Beacon's reconnect (see <see cref="ReconnectRules"/>): which server
    /// a drop left behind, how many tries it has had, and when the next one is due. The client
    /// feeds it what the game reported - a join starting, a world loading, the game screen
    /// closing - and fires the retry when <see cref="Tick"/> comes true on the clock.
    /// </summary>
    public sealed class ReconnectSession
    {
        /// <summary>
        /// How many seconds a join must have stayed in the world before its drop resets the retry
        /// budget.
        /// </summary>
        public const double StableSeconds = 60;

        private int attempts;
        /// <summary>
        /// -1 marks "not connected since the last drop"; connectedAt and due use negatives as
        /// unset.
        /// </summary>
        private double connectedAt = -1;
        private double due = -1;

        /// <summary>The address Beacon is waiting to rejoin, or null while nothing is scheduled.</summary>
        public ServerAddress Target
        {
            get;
            private set;
        }

        /// <summary>Whether a retry is waiting on the clock.</summary>
        public bool Pending => due >= 0;

        /// <summary>
        /// Seconds left until the pending retry fires, rounded up so a countdown never stops
        /// short of 1. Zero when nothing is scheduled - callers that need to distinguish that
        /// check <see cref="Pending"/> rather than reading a zero here.
        /// </summary>
        public int SecondsLeft(double now)
        {
            // Ceiling keeps the countdown at 1 until it fires, e.g. 0.2 s left shows 1; a passed
            // due shows 0.
            return Pending ? (int)Math.Ceiling(Math.Max(0, due - now)) : 0;
        }

        /// <summary>
        /// A join on <paramref name="joining"/> started. A retry fires the same path, so its own
        /// call here changes nothing; starting any other join ends the wait.
        /// </summary>
        public void OnJoinStarted(ServerAddress joining)
        {
            // A retry's own join has the same target and leaves the schedule alone.
            if (Target != null && joining != Target)
            {
                Cancel();
            }
        }

        /// <summary>
        /// The world loaded. This starts the clock the retry budget resets on after a run that
        /// reached the world and then lost it.
        /// </summary>
        public void OnConnected(double now)
        {
            connectedAt = now;
        }

        /// <summary>
        /// Records a drop's resolved disconnect kind and decides what it leaves the session to do.
        /// Retries one failure mode beyond <see cref="ReconnectRules"/> (see the in-method comment
        /// on <see cref="DisconnectKind.ConnectFailed"/> after a scheduled retry); everything else
        /// is the decision's.
        /// </summary>
        public ReconnectPlan OnDisconnected(ServerAddress target, DisconnectKind kind, bool wasConnected, bool enabled,
                                            bool lockedByServer, int maxAttempts, double now)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            // Any drop clears the old schedule first; only a Retry decision sets a new due.
            due = -1;
            // A drop from a different server starts a fresh retry count.
            if (Target != target)
            {
                Target = target;
                attempts = 0;
            }

            // With StableSeconds at 60, a join that held the world for 60 s or more resets the
            // budget, so a server that drops hourly keeps being retried.
            if (wasConnected && connectedAt >= 0 && now - connectedAt >= StableSeconds)
            {
                // The join that just failed had worked: the server is reachable, so this is a
                // fresh story rather than the next try at the last one.
                attempts = 0;
            }
            connectedAt = -1;

            // A retry we scheduled failed before ever reaching a world. The pure decision
            // classifies a non-connected ConnectFailed as "never joined" (see ReconnectRules);
            // treating it as unexpected here keeps the retries going.
            DisconnectKind decisionKind = kind == DisconnectKind.ConnectFailed && attempts > 0
                ? DisconnectKind.Unexpected
                : kind;

            // Clamped to 1..10 for display only; ReconnectRules still receives the raw
            // maxAttempts.
            int limit = Math.Max(1, Math.Min(10, maxAttempts));
            ReconnectDecision decision = ReconnectRules.Decide(enabled, lockedByServer, decisionKind, attempts, maxAttempts);
            if (decision == ReconnectDecision.Retry)
            {
                // Delay is picked from the tries already made, before the count advances, so the
                // first retry uses DelaySeconds(0).
                int delay = ReconnectRules.DelaySeconds(attempts);
                int attempt = attempts + 1;
                attempts = attempt;
                due = now + delay;
                return new ReconnectPlan(ReconnectStep.Scheduled, decision, attempt, limit, delay);
            }

            // Read before Cancel zeroes attempts: a session that had retried and now stops is
            // Grounded, one that never retried is None.
            bool pending = attempts > 0;
            Cancel();
            // Only drops treated as Unexpected report a server lock; other locked kinds fall to
            // Grounded or None.
            if (decision == ReconnectDecision.Locked && decisionKind == DisconnectKind.Unexpected)
            {
                return new ReconnectPlan(ReconnectStep.Locked, decision, 0, limit, 0);
            }
            return new ReconnectPlan(pending ? ReconnectStep.Grounded : ReconnectStep.None, decision, 0, limit, 0);
        }

        /// <summary>Whether the retry is due, handed back exactly once per scheduling.</summary>
        public bool Tick(double now)
        {
            if (due < 0 || now < due)
            {
                return false;
            }
            // Cleared so the retry fires once; a later Tick returns false until rescheduled.
            due = -1;
            return true;
        }

        /// <summary>Forgets everything, as leaving the game or switching servers does.</summary>
        public bool Cancel()
        {
            // Reports whether there was anything to forget, a pending due or spent tries.
            bool had = due >= 0 || attempts > 0;
            due = -1;
            attempts = 0;
            connectedAt = -1;
            Target = null;
            return had;
        }
    }
}
