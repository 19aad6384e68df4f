namespace ZalraRia.Beacon.Joining
{
    /// <summary>
    /// The Escape screen, split off from Harmony and UnityEngine so every press of it can be
    /// exercised in a plain console harness.
    /// </summary>
    public static class MenuBack
    {
        /// <summary>Decides what one Escape press on the menu does.</summary>
        public static MenuBackAction Decide(MenuBackState state)
        {
            // Escape is ignored while text is being typed or was typed the frame before, so
            // closing a text field does not also close the menu.
            if (!state.Escape || state.Typing || state.TypedLastFrame)
            {
                return MenuBackAction.None;
            }

            // The innermost thing first: a dialog on top of the board must be the layer Escape
            // backs out of rather than the board behind it.
            if (state.DialogOpen)
            {
                // A dialog with an active text field swallows Escape entirely rather than falling
                // through to the board.
                return state.DialogTyping ? MenuBackAction.None : MenuBackAction.CloseDialog;
            }
            if (state.SaveOfferOpen)
            {
                return MenuBackAction.DeclineSaveOffer;
            }
            if (state.PanelOpen)
            {
                return MenuBackAction.ClosePanel;
            }
            // With nothing open, Escape cancels a pending reconnect wait if there is one.
            return state.WaitPending ? MenuBackAction.CancelWait : MenuBackAction.None;
        }
    }
}
