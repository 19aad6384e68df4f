namespace ZalraRia.Beacon.Joining;

/// <summary>
/// The game's connection states, by the game's own names (ConnectionOutcomes.Parse reads them by name).
/// Unknown is Beacon's own, for any name not listed.
/// </summary>
public enum GameStatus
{
    Unknown,
    Connected,
    ErrorVersion,
    ErrorDisconnected,
    ErrorConnectFailed,
    ErrorPassword,
    ErrorAlreadyConnected,
    ErrorBanned,
    ErrorFull,
    ErrorPlatformExcluded,
    ErrorCrossplayPrivilege,
    ErrorKicked
}

/// <summary>Why a join ended, in Beacon's terms (see ConnectionOutcomes.Classify).</summary>
public enum DisconnectKind
{
    Unknown,
    PlayerQuit,
    WrongPassword,
    Kicked,
    Banned,
    VersionMismatch,
    ServerFull,
    Refused,
    /// <summary>The join failed before reaching a world.</summary>
    ConnectFailed,
    /// <summary>A world that was reached was lost: the drop reconnect retries.</summary>
    Unexpected
}

/// <summary>What the client does about a join's password.</summary>
public enum JoinAction
{
    None,
    AskPlayer,
    /// <summary>Send the saved password without asking.</summary>
    Inject,
    /// <summary>The saved password was refused: join again and ask the player.</summary>
    ReconnectAndAsk,
    /// <summary>Save the typed password under the joined entry.</summary>
    StoreTyped,
    /// <summary>Offer to save the typed password for an unsaved address.</summary>
    OfferSave
}

public enum MenuStep
{
    None,
    /// <summary>Join the same server again so the player is asked for the password.</summary>
    Retry
}

public enum MenuBackAction
{
    None,
    CloseDialog,
    DeclineSaveOffer,
    ClosePanel,
    CancelWait
}

/// <summary>What one frame at the menu looks like to an Escape press.</summary>
public sealed class MenuBackState
{
    public bool Escape { get; set; }
    public bool Typing { get; set; }
    public bool TypedLastFrame { get; set; }
    public bool DialogOpen { get; set; }
    public bool DialogTyping { get; set; }
    public bool SaveOfferOpen { get; set; }
    public bool PanelOpen { get; set; }
    public bool WaitPending { get; set; }
}

public enum ReconnectDecision
{
    Off,
    Locked,
    NotAfterThis,
    Retry,
    OutOfAttempts
}

public enum ReconnectStep
{
    None,
    Scheduled,
    Locked,
    /// <summary>Retries were made and have stopped.</summary>
    Grounded
}

public enum CountdownState
{
    Counting = 0,
    Join,
    Cancelled
}

public enum AutoJoinSkip
{
    None,
    Disabled,
    LaunchConnect,
    AlreadyRan,
    NoServer,
    UnknownServer
}
