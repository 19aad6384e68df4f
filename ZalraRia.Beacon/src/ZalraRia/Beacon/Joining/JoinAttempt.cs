using ZalraRia.Beacon.Servers;

namespace ZalraRia.Beacon.Joining
{
    /// <summary>
    /// One join attempt's relationship to its saved password, where that password came from, and
    /// what to do when it is asked for. Nothing here draws UI or touches the network stack: the
    /// client invokes these transitions on the game's lifecycle signals and acts on the answer.
    /// </summary>
    public sealed class JoinAttempt
    {
        /// <summary>
        /// Fixed for the attempt's lifetime; only AfterRejection yields a copy with storedRejected
        /// set, so a retried attempt is rebuilt rather than mutated.
        /// </summary>
        private readonly bool hasStored;
        private readonly bool skipPrompt;
        private readonly bool offerToSave;
        private readonly bool alreadyOffered;
        private readonly bool storedRejected;

        /// <summary>
        /// Set only when the saved password was actually sent, so a later rejection can be told
        /// apart from the player's own typo.
        /// </summary>
        private bool sentStored;
        private bool typed;

        public JoinAttempt(ServerEntry entry, bool hasStored, bool skipPrompt, bool offerToSave,
                           bool alreadyOffered) : this(entry, hasStored, skipPrompt, offerToSave, alreadyOffered, false)
        {
        }

        private JoinAttempt(ServerEntry entry, bool hasStored, bool skipPrompt, bool offerToSave,
                            bool alreadyOffered, bool storedRejected)
        {
            Entry = entry;
            this.hasStored = hasStored;
            this.skipPrompt = skipPrompt;
            this.offerToSave = offerToSave;
            this.alreadyOffered = alreadyOffered;
            this.storedRejected = storedRejected;
        }

        /// <summary>The saved entry the attempt resolved to, or null if the address is unsaved.</summary>
        public ServerEntry Entry
        {
            get;
        }

        /// <summary>
        /// The game asked for the password. Send the saved one when it should be sent, otherwise
        /// fall through to asking the player.
        /// </summary>
        public JoinAction OnPasswordRequested()
        {
            // All four must hold: an unsaved address, no stored password, a player who wants the
            // prompt, or a stored password already refused all fall back to asking.
            if (Entry != null && hasStored && skipPrompt && !storedRejected)
            {
                sentStored = true;
                return JoinAction.Inject;
            }
            return JoinAction.AskPlayer;
        }

        /// <summary>The player submitted a password through the prompt.</summary>
        public void OnPlayerTyped()
        {
            typed = true;
        }

        /// <summary>The server rejected the password on the wire.</summary>
        public JoinAction OnRejected()
        {
            if (sentStored)
            {
                // The player never saw the prompt, so this is not the player's mistake.
                sentStored = false;
                return JoinAction.ReconnectAndAsk;
            }

            // A rejected typed password is not stored, so the flag drops and a later acceptance
            // stores nothing until the player types again.
            typed = false;
            return JoinAction.None;
        }

        /// <summary>The server accepted the attempt and the world loaded.</summary>
        public JoinAction OnAccepted()
        {
            // Acceptance without typing means the stored password (or none) worked; there is
            // nothing new to keep.
            if (!typed)
            {
                return JoinAction.None;
            }

            // A saved entry takes the typed password directly; only unsaved addresses get the
            // once-only offer.
            if (Entry != null)
            {
                return JoinAction.StoreTyped;
            }
            return offerToSave && !alreadyOffered ? JoinAction.OfferSave : JoinAction.None;
        }

        /// <summary>
        /// The same attempt, retried after the server rejected its saved password. Nothing about
        /// the attempt changes but what a rejection means.
        /// </summary>
        public JoinAttempt AfterRejection()
        {
            return new JoinAttempt(Entry, hasStored, skipPrompt, offerToSave, alreadyOffered, storedRejected: true);
        }
    }
}
