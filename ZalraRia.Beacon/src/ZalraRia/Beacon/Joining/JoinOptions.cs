namespace ZalraRia.Beacon.Joining
{
    /// <summary>
    /// The player's two join preferences while a saved password is in play. Either can be
    /// disabled - this never forces a prompt or silence onto anyone.
    /// </summary>
    public readonly struct JoinOptions
    {
        /// <summary>
        /// Plain value pair; both false means always prompt and never offer.
        /// </summary>
        public JoinOptions(bool skipPrompt, bool offerToSave)
        {
            SkipPrompt = skipPrompt;
            OfferToSave = offerToSave;
        }

        /// <summary>Send a saved password silently instead of asking first.</summary>
        public bool SkipPrompt
        {
            get;
        }

        /// <summary>Offer to save a password the player typed for a server that has none.</summary>
        public bool OfferToSave
        {
            get;
        }
    }
}
