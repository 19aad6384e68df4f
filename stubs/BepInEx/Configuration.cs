// Stands in for BepInEx.Configuration: a .cfg file of [Section] / "Key = Value" lines that is really read at
// start and written on Save, with typed entries, value ranges and keyboard shortcuts.
using System.Globalization;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    public sealed partial class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        /// <summary>
        /// Section and key are stored as given. BepInEx's constructor rejects null, leading or
        /// trailing whitespace and characters such as = [ ] or a newline, which this stub accepts.
        /// </summary>
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public string Section { get; }
        public string Key { get; }
        public bool Equals(ConfigDefinition? other) => other != null && Section == other.Section && Key == other.Key;
        public override bool Equals(object? obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => (Section, Key).GetHashCode();
        public override string ToString() => Section + "." + Key;
    }

    public partial class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase? acceptableValues = null, params object[] tags)
        { Description = description ?? ""; AcceptableValues = acceptableValues; Tags = tags ?? Array.Empty<object>(); }
        public static ConfigDescription Empty { get; } = new("");
        public string Description { get; }
        public AcceptableValueBase? AcceptableValues { get; }
        public object[] Tags { get; }
    }

    public abstract partial class AcceptableValueBase
    {
        protected AcceptableValueBase(Type valueType) { ValueType = valueType; }
        public Type ValueType { get; }
        public abstract object Clamp(object value);
        public abstract bool IsValid(object value);
        public abstract string ToDescriptionString();
    }

    public partial class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
        {
            // Equal bounds pass here, whereas BepInEx throws unless minValue is strictly below
            // maxValue.
            if (maxValue.CompareTo(minValue) < 0) throw new ArgumentException("maxValue is below minValue");
            MinValue = minValue; MaxValue = maxValue;
        }
        public T MinValue { get; }
        public T MaxValue { get; }
        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        public override bool IsValid(object value) => MinValue.CompareTo(value) <= 0 && MaxValue.CompareTo(value) >= 0;
        public override string ToDescriptionString() => $"# Acceptable value range: From {MinValue} to {MaxValue}";
    }

    public abstract partial class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription? configDescription)
        {
            ConfigFile = configFile; Definition = definition; SettingType = settingType;
            // BepInEx throws when AcceptableValues is for another type than the setting; this stub
            // makes no such check.
            Description = configDescription ?? ConfigDescription.Empty;
            DefaultValue = Description.AcceptableValues?.Clamp(defaultValue) ?? defaultValue;
        }
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => TypeConverter.Write(BoxedValue);
        public void SetSerializedValue(string value)
        {
            // Text that fails to parse is dropped silently here, while BepInEx logs a warning
            // naming the setting and the value. This stub also catches only these three exception
            // types.
            try { BoxedValue = TypeConverter.Read(value, SettingType); }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException) { }
        }

        /// <summary>
        /// This only saves. BepInEx also raises SettingChanged on the entry and on the file, and
        /// the stub has no such event.
        /// </summary>
        protected void OnSettingChanged() { if (ConfigFile.SaveOnConfigSet) ConfigFile.Save(); }

        internal void WriteTo(StringBuilder text)
        {
            if (Description.Description.Length > 0) foreach (string line in Description.Description.Split('\n')) text.AppendLine("## " + line.TrimEnd('\r'));
            text.AppendLine("# Setting type: " + SettingType.Name);
            text.AppendLine("# Default value: " + TypeConverter.Write(DefaultValue));
            if (Description.AcceptableValues != null) text.AppendLine(Description.AcceptableValues.ToDescriptionString());
            else if (SettingType.IsEnum) text.AppendLine("# Acceptable values: " + string.Join(", ", Enum.GetNames(SettingType)));
            text.AppendLine(Definition.Key + " = " + GetSerializedValue());
        }
    }

    public sealed partial class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;
        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription? configDescription)
            : base(configFile, definition, typeof(T), defaultValue!, configDescription)
        { value = (T)DefaultValue; }

        // Values outside the acceptable range are clamped; a change is announced and, with SaveOnConfigSet, saved.
        public T Value
        {
            get => value;
            set
            {
                T next = Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value!) : value;
                if (Equals(this.value, next)) return;
                this.value = next;
                OnSettingChanged();
            }
        }

        public override object BoxedValue { get => Value!; set => Value = (T)value; }
    }

    public partial class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new();
        private readonly Dictionary<ConfigDefinition, string> orphans = new();

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin? ownerMetadata = null)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            OwnerMetadata = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }
        public BepInPlugin? OwnerMetadata { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        /// <summary>
        /// Any T is bound here. BepInEx's Bind throws ArgumentException for a type its converter
        /// does not support.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription? configDescription = null)
        {
            var definition = new ConfigDefinition(section, key);
            if (entries.TryGetValue(definition, out ConfigEntryBase? existing)) return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
            entries.Add(definition, entry);
            // A value read from the file at start replaces the default.
            if (orphans.Remove(definition, out string? saved)) entry.SetSerializedValue(saved);
            if (SaveOnConfigSet) Save();
            return entry;
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        // Reads every "Key = Value" under its [Section]; bound entries take the value, others are kept for a later Bind.
        public void Reload()
        {
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath, Encoding.UTF8))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith('#')) continue;
                if (line.StartsWith('[') && line.EndsWith(']')) { section = line[1..^1].Trim(); continue; }
                int equals = line.IndexOf('=');
                if (equals <= 0) continue;
                var definition = new ConfigDefinition(section, line[..equals].Trim());
                string value = line[(equals + 1)..].Trim();
                if (entries.TryGetValue(definition, out ConfigEntryBase? entry)) entry.SetSerializedValue(value);
                else orphans[definition] = value;
            }
        }

        public void Save()
        {
            var text = new StringBuilder();
            if (OwnerMetadata != null) text.AppendLine($"## Settings file was created by plugin {OwnerMetadata.Name} v{OwnerMetadata.Version}").AppendLine("## Plugin GUID: " + OwnerMetadata.GUID).AppendLine();
            var all = entries.Keys.Concat(orphans.Keys).GroupBy(d => d.Section).OrderBy(g => g.Key, StringComparer.Ordinal);
            foreach (var section in all)
            {
                text.AppendLine("[" + section.Key + "]").AppendLine();
                foreach (ConfigDefinition definition in section.OrderBy(d => d.Key, StringComparer.Ordinal))
                {
                    if (entries.TryGetValue(definition, out ConfigEntryBase? entry)) entry.WriteTo(text);
                    else text.AppendLine(definition.Key + " = " + orphans[definition]);
                    text.AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath)!);
            File.WriteAllText(ConfigFilePath, text.ToString(), new UTF8Encoding(false));
        }

    }

    // Text form of the supported setting types, as the .cfg file holds them.
    internal static class TypeConverter
    {
        public static string Write(object value) => value switch
        {
            bool b => b ? "true" : "false",
            KeyboardShortcut shortcut => shortcut.Serialize(),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            string s => Escape(s),
            _ => value?.ToString() ?? ""
        };

        public static object Read(string text, Type type)
        {
            if (type == typeof(string)) return Unescape(text);
            if (type == typeof(bool)) return bool.Parse(text);
            if (type == typeof(KeyboardShortcut)) return KeyboardShortcut.Deserialize(text);
            if (type.IsEnum) return Enum.Parse(type, text, true);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
        private static string Unescape(string s)
        {
            var text = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { text.Append(s[i]); continue; }
                char next = s[++i];
                text.Append(next switch { 'n' => '\n', 'r' => '\r', 't' => '\t', _ => next });
            }
            return text.ToString();
        }
    }

    public partial struct KeyboardShortcut : IEquatable<KeyboardShortcut>
    {
        private readonly KeyCode[]? keys;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            keys = mainKey == KeyCode.None ? null : new[] { mainKey }.Concat(modifiers.Where(m => m != KeyCode.None && m != mainKey).Distinct().OrderBy(m => m)).ToArray();
        }

        public static readonly KeyboardShortcut Empty = new(KeyCode.None);
        public KeyCode MainKey => keys?[0] ?? KeyCode.None;
        public IEnumerable<KeyCode> Modifiers => keys?.Skip(1) ?? Enumerable.Empty<KeyCode>();

        // "MainKey + Modifier + ..."; text that names no key reads as Empty.
        public string Serialize() => keys == null ? "" : string.Join(" + ", keys);
        /// <summary>
        /// Unreadable text gives Empty without a word here, while BepInEx logs an error before
        /// returning Empty.
        /// </summary>
        public static KeyboardShortcut Deserialize(string str)
        {
            try
            {
                KeyCode[] parsed = (str ?? "").Split(new[] { '+', ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim(), true)).ToArray();
                return parsed.Length == 0 ? Empty : new KeyboardShortcut(parsed[0], parsed.Skip(1).ToArray());
            }
            catch (ArgumentException) { return Empty; }
        }

        /// <summary>
        /// Only the listed modifiers must be held here. BepInEx also requires every other modifier
        /// key to be up, so Ctrl+Shift+K does not trigger a Ctrl+K shortcut there.
        /// </summary>
        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && Modifiers.All(Input.GetKey);

        public bool Equals(KeyboardShortcut other) => Serialize() == other.Serialize();
        public override bool Equals(object? obj) => obj is KeyboardShortcut other && Equals(other);
        public override int GetHashCode() => Serialize().GetHashCode();
        public override string ToString() => keys == null ? "Not set" : Serialize();
    }
}
