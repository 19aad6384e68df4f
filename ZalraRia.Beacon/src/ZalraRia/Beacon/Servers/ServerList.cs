using ZalraRia.Beacon.Secrets;

namespace ZalraRia.Beacon.Servers;

/// <summary>
/// One saved server. SecretRef keys its stored password, the panel's selection and its favorite, so it
/// never changes while the entry lives, whatever is edited.
/// </summary>
public sealed class ServerEntry
{
    internal ServerEntry(string name, ServerAddress address, IReadOnlyList<ServerAddress> aliases, string secretRef, bool isDefault)
    {
        Name = name;
        Address = address;
        Aliases = aliases;
        SecretRef = secretRef;
        IsDefault = isDefault;
    }

    public string Name { get; }

    public ServerAddress Address { get; }

    /// <summary>Other addresses that reach the same server.</summary>
    public IReadOnlyList<ServerAddress> Aliases { get; }

    public string SecretRef { get; }

    /// <summary>The server auto-join uses when no name is set.</summary>
    public bool IsDefault { get; }

    public bool Matches(ServerAddress address) =>
        address != null && (address == Address || Aliases.Contains(address));
}

/// <summary>A removed entry and where it stood, for <see cref="ServerList.Restore"/>.</summary>
public sealed class ServerRemoval
{
    internal ServerRemoval(ServerEntry entry, int index)
    {
        Entry = entry;
        Index = index;
    }

    public ServerEntry Entry { get; }

    internal int Index { get; }
}

/// <summary>
/// The saved servers in the player's order. Names are unique compared trimmed and ignoring case, and no
/// address (main or alias) belongs to two entries, so a name or an address finds one entry. Every change
/// throws on bad input and leaves the list as it was.
/// </summary>
public sealed class ServerList
{
    private readonly List<ServerEntry> entries = new();

    public int Count => entries.Count;

    public IReadOnlyList<ServerEntry> Entries => entries.AsReadOnly();

    /// <summary>Counts the changes made to this list.</summary>
    public int Revision { get; private set; }

    public ServerEntry? Default => entries.FirstOrDefault(e => e.IsDefault);

    public ServerEntry? Find(ServerAddress address) =>
        address == null ? null : entries.FirstOrDefault(e => e.Matches(address));

    public ServerEntry? FindByName(string name) => entries.FirstOrDefault(e => SameName(e.Name, name));

    /// <summary>Adds an entry at the end under a fresh secret reference.</summary>
    public ServerEntry Add(string name, ServerAddress address, IEnumerable<ServerAddress>? aliases = null) =>
        Put(entries.Count, Make(null, name, address, aliases, Guid.NewGuid().ToString("N"), false));

    /// <summary>Changes name, address and aliases in place; the secret reference and default stay.</summary>
    public ServerEntry Edit(string oldName, string newName, ServerAddress address, IEnumerable<ServerAddress>? aliases = null)
    {
        var old = Require(oldName);
        var entry = Make(old, newName, address, aliases, old.SecretRef, old.IsDefault);
        entries[entries.IndexOf(old)] = entry;
        Revision++;
        return entry;
    }

    public void Remove(string name) => RemoveForUndo(name);

    public void Move(string name, int newIndex)
    {
        var entry = Require(name);
        if (newIndex < 0 || newIndex >= entries.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(newIndex));
        }

        entries.Remove(entry);
        entries.Insert(newIndex, entry);
        Revision++;
    }

    /// <summary>Makes the named entry the only default; null clears the default.</summary>
    public void SetDefault(string? name)
    {
        var chosen = name == null ? null : Require(name);
        for (var i = 0; i < entries.Count; i++)
        {
            var entry = entries[i];
            if (entry.IsDefault != (entry == chosen))
            {
                entries[i] = new ServerEntry(entry.Name, entry.Address, entry.Aliases, entry.SecretRef, entry == chosen);
            }
        }

        Revision++;
    }

    public ServerRemoval RemoveForUndo(string name)
    {
        var entry = Require(name);
        var index = entries.IndexOf(entry);
        entries.RemoveAt(index);
        Revision++;
        return new ServerRemoval(entry, index);
    }

    /// <summary>
    /// Puts a removed entry back where it stood, with its secret reference. Throws when its name, an
    /// address or its reference has since been taken; it comes back as default only if none is set.
    /// </summary>
    public ServerEntry Restore(ServerRemoval removal)
    {
        var entry = removal.Entry;
        return Put(Math.Min(removal.Index, entries.Count),
            Make(null, entry.Name, entry.Address, entry.Aliases, entry.SecretRef, entry.IsDefault && Default == null));
    }

    /// <summary>Appends an entry as read from the file.</summary>
    internal void Load(string name, ServerAddress address, IEnumerable<ServerAddress> aliases, string secretRef, bool isDefault)
    {
        if (isDefault && Default != null)
        {
            throw new ArgumentException("Two default servers.", nameof(isDefault));
        }

        Put(entries.Count, Make(null, name, address, aliases, secretRef, isDefault));
    }

    private ServerEntry Put(int index, ServerEntry entry)
    {
        entries.Insert(index, entry);
        Revision++;
        return entry;
    }

    private ServerEntry Require(string name) =>
        FindByName(name) ?? throw new ArgumentException("No saved server has that name.", nameof(name));

    /// <summary>Checks a new or changed entry against every other one (all but <paramref name="replaced"/>).</summary>
    private ServerEntry Make(ServerEntry? replaced, string name, ServerAddress address, IEnumerable<ServerAddress>? aliases,
        string secretRef, bool isDefault)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("A server needs a name.", nameof(name));
        }

        if (address == null)
        {
            throw new ArgumentNullException(nameof(address));
        }

        if (!SecretReference.IsValid(secretRef))
        {
            throw new ArgumentException("Invalid secret reference.", nameof(secretRef));
        }

        var others = (aliases ?? []).ToList();

        // An alias repeating the main address or another alias adds nothing and is dropped.
        others = others.Distinct().Where(a => a != address).ToList();
        foreach (var other in entries.Where(e => e != replaced))
        {
            if (SameName(other.Name, name) || other.SecretRef == secretRef || other.Matches(address) || others.Any(other.Matches))
            {
                throw new ArgumentException("Another saved server has that name or address.", nameof(name));
            }
        }

        return new ServerEntry(name, address, others.AsReadOnly(), secretRef, isDefault);
    }

    private static bool SameName(string a, string b) =>
        string.Equals((a ?? "").Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
}
