/*
 * Declares Beacon's config entries as typed static objects grouped by section. The abstract
 * BeaconSetting holds what any entry needs without its type: section, key, description, hotkey
 * flag, boxed default and value type. That lets entries of mixed types share one list.
 * BeaconSetting<T> adds the typed default, the scope, optional whole-number bounds and Normalize,
 * which repairs a value read from the file. Section and Key come from nameof, so renaming a nested
 * class or field also renames its config key.
 */
using ZalraRia.Beacon.Joining;
using ZalraRia.Beacon.Secrets;

namespace ZalraRia.Beacon.Config;

/// <summary>
/// Local is first, so a defaulted scope is Local.
/// </summary>
public enum SettingScope
{
    /// <summary>The player's own config file decides.</summary>
    Local,
    /// <summary>The connected server's synced value decides.</summary>
    ServerAuthoritative
}

/// <summary>One entry of Beacon's config file. Settings key dictionaries, so they compare by reference.</summary>
public abstract class BeaconSetting
{
    /// <summary>
    /// Being private protected, this constructor can be used only by derived types in this
    /// assembly.
    /// </summary>
    private protected BeaconSetting(string section, string key, string description, bool hotkey)
    {
        Section = section;
        Key = key;
        Description = description;
        Hotkey = hotkey;
    }

    /// <summary>
    /// Joins section and key with a dot, e.g. "AutoJoin.Enabled".
    /// </summary>
    public string Id => Section + "." + Key;

    public string Section { get; }

    public string Key { get; }

    public string Description { get; }

    /// <summary>A keyboard shortcut, whose default is the serialized shortcut text.</summary>
    public bool Hotkey { get; }

    /// <summary>
    /// Boxes the default so code holding only the non-generic base can still read it.
    /// </summary>
    public abstract object DefaultValue { get; }

    public abstract Type ValueType { get; }
}

public sealed class BeaconSetting<T> : BeaconSetting
{
    /// <summary>
    /// Being internal, this constructor means settings can only be declared in this assembly.
    /// Bounds are optional and default to null.
    /// </summary>
    internal BeaconSetting(string section, string key, T defaultValue, string description,
        SettingScope scope = SettingScope.Local, bool hotkey = false, int? minimum = null, int? maximum = null)
        : base(section, key, description, hotkey)
    {
        Default = defaultValue;
        Scope = scope;
        // Normalize clamps only when both bounds are set; with either one missing, any int passes
        // through unchanged.
        Minimum = minimum;
        Maximum = maximum;
    }

    public T Default { get; }

    /// <summary>
    /// Stored per entry, but only the base-free generic type exposes it.
    /// </summary>
    public SettingScope Scope { get; }

    /// <summary>The smallest and largest value of a whole-number setting; null for other settings.</summary>
    public int? Minimum { get; }

    public int? Maximum { get; }

    /// <summary>
    /// The ! only silences the nullable warning; a null default would still box to null.
    /// </summary>
    public override object DefaultValue => Default!;

    public override Type ValueType => typeof(T);

    /// <summary>
    /// A whole number is clamped into its range; a missing value, or an enum value the type does not
    /// define, reads as the default.
    /// </summary>
    public T Normalize(T value) => value switch
    {
        null => Default,
        int number when Minimum.HasValue && Maximum.HasValue => (T)(object)Math.Clamp(number, Minimum.Value, Maximum.Value),
        Enum when !Enum.IsDefined(typeof(T), value) => Default,
        _ => value
    };
}

/// <summary>Every Beacon setting: 12 local ones and one server policy.</summary>
public static class BeaconSettings
{
    public static class General
    {
        /// <summary>
        /// Id is "General.PanelKey". The empty default is a real value here, not a missing one.
        /// </summary>
        public static readonly BeaconSetting<string> PanelKey = new(nameof(General), nameof(PanelKey), "",
            "Opens or closes the Beacon server panel on the start menu. Empty: no key (the start menu's Beacon button opens it).",
            hotkey: true);

        public static readonly BeaconSetting<bool> RemoveEntryWithFavorite = new(nameof(General), nameof(RemoveEntryWithFavorite), false,
            "Removing a saved server from the game's favorites also removes it from Beacon (with undo).");

        public static readonly BeaconSetting<bool> AddToFavorites = new(nameof(General), nameof(AddToFavorites), true,
            "Shows Beacon's saved servers in the game's favorites.");

        public static readonly BeaconSetting<bool> SkipPasswordPrompt = new(nameof(General), nameof(SkipPasswordPrompt), true,
            "Sends a saved password without asking.");

        public static readonly BeaconSetting<bool> OfferToSavePasswords = new(nameof(General), nameof(OfferToSavePasswords), true,
            "Offers to save a password typed for a server Beacon has not saved.");
    }

    public static class Passwords
    {
        /// <summary>
        /// The default comes from SecretStores rather than a literal. Because this is an enum
        /// setting, Normalize turns any value the enum does not define back into that default.
        /// </summary>
        public static readonly BeaconSetting<LinuxFallback> LinuxFallback = new(nameof(Passwords), nameof(LinuxFallback),
            SecretStores.DefaultLinuxFallback,
            "On Linux without a working keyring: SessionOnly keeps passwords until the game closes, Disabled keeps none.");
    }

    public static class Server
    {
        /// <summary>
        /// The scope is passed positionally after the description. Every other entry keeps the
        /// Local default.
        /// </summary>
        public static readonly BeaconSetting<bool> AllowReconnect = new(nameof(Server), nameof(AllowReconnect), true,
            "Server policy: whether clients may reconnect on their own after a dropped connection.",
            SettingScope.ServerAuthoritative);
    }

    public static class AutoJoin
    {
        public static readonly BeaconSetting<bool> Enabled = new(nameof(AutoJoin), nameof(Enabled), false,
            "Joins a saved server after a countdown when the start menu appears.");

        /// <summary>
        /// Inside AutoJoin, this field's name hides the sibling Server class, so that class must be
        /// qualified from within AutoJoin.
        /// </summary>
        public static readonly BeaconSetting<string> Server = new(nameof(AutoJoin), nameof(Server), "",
            "The saved server's name. Empty: the list's default server.");

        public static readonly BeaconSetting<string> Character = new(nameof(AutoJoin), nameof(Character), "",
            "The character's name. Empty: the character selected on the menu.");

        /// <summary>
        /// Clamped to 0 through AutoJoinCountdown.MaxSeconds: a file value of -2 normalizes to 0.
        /// </summary>
        public static readonly BeaconSetting<int> CountdownSeconds = new(nameof(AutoJoin), nameof(CountdownSeconds), 5,
            "Seconds to wait, for a chance to cancel.", minimum: 0, maximum: AutoJoinCountdown.MaxSeconds);
    }

    public static class Reconnect
    {
        public static readonly BeaconSetting<bool> Enabled = new(nameof(Reconnect), nameof(Enabled), true,
            "Joins again after a dropped connection, waiting longer each time.");

        /// <summary>
        /// Both bounds come from ReconnectRules, so a larger file value is clamped down to
        /// ReconnectRules.MaxAttempts.
        /// </summary>
        public static readonly BeaconSetting<int> Attempts = new(nameof(Reconnect), nameof(Attempts), 3,
            "How many times to try after one drop.", minimum: ReconnectRules.MinAttempts, maximum: ReconnectRules.MaxAttempts);
    }

    /// <summary>
    /// The list is written out by hand, so a new setting is missing here until it is added.
    /// Array.AsReadOnly stops callers from replacing entries, and the order follows the
    /// declarations, section by section.
    /// </summary>
    public static IReadOnlyList<BeaconSetting> All { get; } = Array.AsReadOnly(new BeaconSetting[]
    {
        General.PanelKey, General.RemoveEntryWithFavorite, General.AddToFavorites, General.SkipPasswordPrompt,
        General.OfferToSavePasswords, Passwords.LinuxFallback, Server.AllowReconnect, AutoJoin.Enabled, AutoJoin.Server,
        AutoJoin.Character, AutoJoin.CountdownSeconds, Reconnect.Enabled, Reconnect.Attempts
    });
}
