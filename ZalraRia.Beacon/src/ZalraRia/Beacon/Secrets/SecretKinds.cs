namespace ZalraRia.Beacon.Secrets;

/// <summary>Where saved passwords go; SecretStores.StorageLineKey names each for the player.</summary>
public enum SecretBackend
{
    Disabled,
    SessionOnly,
    Memory,
    WindowsDataProtection,
    LinuxKeyring
}

public enum SecretAvailability
{
    Available,
    /// <summary>Kept until the game closes, never written anywhere.</summary>
    SessionOnly,
    Unavailable
}

/// <summary>Why a store's last call failed.</summary>
public enum SecretFailure
{
    None = 0,
    /// <summary>The backend could not be used.</summary>
    Unavailable,
    /// <summary>The reference is known but its secret cannot be found in this store.</summary>
    Missing
}

public enum SecretPlatform
{
    Windows,
    Linux,
    Other
}

/// <summary>What Linux does without a working keyring.</summary>
public enum LinuxFallback
{
    SessionOnly,
    Disabled
}
