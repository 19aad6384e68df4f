/*
 * Names the localization keys the beacon formats and records, in one read-only table, how many
 * format arguments each key takes. Code refers to the constants instead of repeating strings. All
 * lists those keys plus UI label and help keys that exist only as literals in the table. Nothing
 * here holds translated text.
 */
namespace ZalraRia.Beacon.Localization;

/// <summary>
/// Pairs a key with the number of values lines using it supply; JoinCard passes two values for
/// card_autojoin, and the table lists 2.
/// </summary>
public readonly struct TextKey
{
    public TextKey(string key, int arguments)
    {
        Key = key;
        Arguments = arguments;
    }

    public string Key { get; }

    /// <summary>
    /// A count, not the values themselves; 0 means lines using the key carry no values.
    /// </summary>
    public int Arguments { get; }
}

/// <summary>
/// The constant values are the keys; renaming a member leaves lookups unchanged, while changing a
/// string value changes the key every lookup uses.
/// </summary>
public static class BeaconTextKeys
{
    public const string StepAsideJoin = "step_aside_join";
    /// <summary>
    /// The four storage keys are also returned as literals by SecretStores.StorageLineKey, so their
    /// values have to stay equal to those strings.
    /// </summary>
    public const string StorageWindows = "storage_windows";
    public const string StorageKeyring = "storage_keyring";
    public const string StorageSession = "storage_session";
    public const string StorageDisabled = "storage_disabled";
    public const string SecretStoreFailed = "secret_store_failed";
    public const string SecretStoredElsewhere = "secret_stored_elsewhere";
    public const string OfferSave = "offer_save";
    public const string PasswordSaved = "password_saved";
    public const string PasswordForgotten = "password_forgotten";
    public const string PasswordsForgottenAll = "passwords_forgotten_all";
    public const string AutoJoinCountdown = "autojoin_countdown";
    /// <summary>
    /// The value is spelled autojoin_canceled while the member says Cancelled, and
    /// ReconnectCancelled below does the same; lookups use the string.
    /// </summary>
    public const string AutoJoinCancelled = "autojoin_canceled";
    public const string AutoJoinUnknownServer = "autojoin_unknown_server";
    public const string Reconnecting = "reconnecting";
    public const string ReconnectLocked = "reconnect_locked";
    public const string FavoriteRemoved = "favorite_removed";
    public const string ImportNone = "import_none";
    public const string ImportDone = "import_done";
    public const string ImportPasswordNotStored = "import_password_not_stored";
    public const string ImportSourcePlain = "import_source_plain";
    public const string ImportBlankDone = "import_blank_done";
    /// <summary>
    /// CommandStatus takes three arguments, the highest count in All, shared only with
    /// CardReconnect.
    /// </summary>
    public const string CommandHelp = "cmd_help";
    public const string CommandStatus = "cmd_status";
    public const string CommandUsage = "cmd_usage";
    public const string CommandUnknownVerb = "cmd_unknown_verb";
    public const string CommandConfirmBlank = "cmd_confirm_blank";
    public const string CommandJoinUnknown = "cmd_join_unknown";
    public const string CommandJoinNotReady = "cmd_join_not_ready";
    public const string CommandJoinStarted = "cmd_join_started";
    public const string ReconnectCancelled = "reconnect_canceled";
    public const string ReconnectStopped = "reconnect_stopped";
    public const string CommandCancelNone = "cmd_cancel_none";
    public const string AutoJoinUnknownCharacter = "autojoin_unknown_character";
    /// <summary>
    /// These repeat the literals JoinCard passes to CardLine, so a value changed here has to change
    /// there too.
    /// </summary>
    public const string CardAutoJoin = "card_autojoin";
    public const string CardReconnect = "card_reconnect";
    public const string CardCancelHint = "card_cancel_hint";

    /// <summary>
    /// Built once as a read-only wrapper over an array. Entries after CardCancelHint are UI label
    /// and help keys with no constant; among them only ui_alias_count, ui_remove_confirm and
    /// ui_forget_confirm take an argument.
    /// </summary>
    public static IReadOnlyList<TextKey> All { get; } = Array.AsReadOnly<TextKey>(
    [
        new(StepAsideJoin, 1), new(StorageWindows, 0), new(StorageKeyring, 0),
        new(StorageSession, 0), new(StorageDisabled, 0), new(SecretStoreFailed, 0),
        new(SecretStoredElsewhere, 1), new(OfferSave, 1), new(PasswordSaved, 1),
        new(PasswordForgotten, 1), new(PasswordsForgottenAll, 1),
        new(AutoJoinCountdown, 2), new(AutoJoinCancelled, 0),
        new(AutoJoinUnknownServer, 1), new(Reconnecting, 2), new(ReconnectLocked, 0),
        new(FavoriteRemoved, 1), new(ImportNone, 0), new(ImportDone, 2),
        new(ImportPasswordNotStored, 1), new(ImportSourcePlain, 0),
        new(ImportBlankDone, 1), new(CommandHelp, 0), new(CommandStatus, 3),
        new(CommandUsage, 0), new(CommandUnknownVerb, 1), new(CommandConfirmBlank, 0),
        new(CommandJoinUnknown, 1), new(CommandJoinNotReady, 0),
        new(CommandJoinStarted, 1), new(ReconnectCancelled, 0), new(ReconnectStopped, 1),
        new(CommandCancelNone, 0), new(AutoJoinUnknownCharacter, 1),
        new(CardAutoJoin, 2), new(CardReconnect, 3), new(CardCancelHint, 0),
        new("ui_servers", 0), new("ui_previous", 0), new("ui_next", 0),
        new("ui_add", 0), new("ui_edit", 0), new("ui_join", 0),
        new("ui_remove", 0), new("ui_up", 0), new("ui_down", 0),
        new("ui_default", 0), new("ui_close", 0), new("ui_forget", 0),
        new("ui_forget_all", 0), new("ui_confirm", 0), new("ui_cancel", 0),
        new("ui_save", 0), new("ui_name", 0), new("ui_address", 0),
        new("ui_aliases", 0), new("ui_password", 0), new("ui_password_hint", 0),
        new("ui_stored", 0), new("ui_empty", 0), new("ui_read_only", 0),
        new("ui_step_aside", 0), new("ui_write_failed", 0), new("ui_invalid", 0),
        new("ui_forget_all_confirm", 0), new("ui_alias_count", 1),
        new("ui_remove_confirm", 1), new("ui_forget_confirm", 1), new("ui_import", 0),
        new("import_preview_again", 0), new("import_write_failed", 0),
        new("import_password_pending", 0), new("ui_import_apply", 0),
        new("ui_import_blank", 0), new("ui_import_blank_confirm", 0),
        new("ui_import_results", 0), new("ui_undo", 0), new("ui_undo_conflict", 0),
        new("ui_favorite_save_failed", 0), new("ui_help_servers", 0),
        new("ui_help_previous", 0), new("ui_help_next", 0), new("ui_help_add", 0),
        new("ui_help_edit", 0), new("ui_help_join", 0), new("ui_help_remove", 0),
        new("ui_help_up", 0), new("ui_help_down", 0),
        new("ui_help_default", 0), new("ui_help_close", 0),
        new("ui_help_forget", 0), new("ui_help_forget_all", 0),
        new("ui_help_import", 0), new("ui_help_select", 0), new("ui_help_cancel", 0),
        new("ui_help_save", 0), new("ui_help_name", 0), new("ui_help_address", 0),
        new("ui_help_aliases", 0), new("ui_help_save_password", 0),
        new("ui_help_undo", 0), new("ui_help_import_apply", 0)
    ]);
}
