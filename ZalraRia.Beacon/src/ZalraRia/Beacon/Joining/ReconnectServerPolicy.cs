using ZalraRia.Beacon.Servers;

namespace ZalraRia.Beacon.Joining
{
    /// <summary>
    /// Tracks whether the server of one reconnect attempt has denied reconnecting to it.
    /// </summary>
    public sealed class ReconnectServerPolicy
    {
        private bool denied;

        public ServerAddress Target
        {
            get;
            private set;
        }

        /// <summary>A reconnect attempt started: remembers its target and forgets any earlier denial.</summary>
        public void Begin(ServerAddress target)
        {
            Target = target;
            denied = false;
        }

        /// <summary>
        /// The client authenticated with a server: records a denied reply for the attempt in
        /// flight to it. An unauthenticated sighting is no verdict on whether a reconnect may
        /// follow.
        /// </summary>
        public void Observe(ServerAddress target, bool authenticated, bool allowsReconnect)
        {
            // Replies from other servers or unauthenticated ones never change the verdict.
            if (!authenticated || target == null || target != Target)
            {
                return;
            }
            // A later authenticated allow clears an earlier denial for the same target.
            denied = !allowsReconnect;
        }

        /// <summary>Whether a reconnect to this target is locked out by the server's denial.</summary>
        public bool LockedFor(ServerAddress target)
        {
            // A denial applies only to the target it was recorded for; a null target is never
            // locked.
            return denied && target != null && target == Target;
        }

        /// <summary>Clears the policy outright, as leaving the game does.</summary>
        public void Reset()
        {
            Target = null;
            denied = false;
        }
    }
}
