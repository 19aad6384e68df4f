using ZalraRia.Beacon.Servers;

namespace ZalraRia.Beacon.Joining
{
    /// <summary>
    /// What to do about the menu the client has just found itself at - what the game just told
    /// it, and where that leaves Beacon.
    /// </summary>
    public readonly struct MenuOutcome
    {
        /// <summary>
        /// Built only by JoinCoordinator.OnReturnedToMenu; with no join in flight it carries
        /// Unknown, a null target and no step.
        /// </summary>
        public MenuOutcome(DisconnectKind kind, ServerAddress target, MenuStep step, bool wasConnected)
        {
            Kind = kind;
            Target = target;
            Step = step;
            WasConnected = wasConnected;
        }

        /// <summary>Why the menu was reached.</summary>
        public DisconnectKind Kind
        {
            get;
        }

        /// <summary>The attempt that just ended, or null when Beacon was not joining at all.</summary>
        public ServerAddress Target
        {
            get;
        }

        /// <summary>What to do about it.</summary>
        public MenuStep Step
        {
            get;
        }

        /// <summary>Whether the attempt had reached a world before it ended.</summary>
        public bool WasConnected
        {
            get;
        }
    }
}
