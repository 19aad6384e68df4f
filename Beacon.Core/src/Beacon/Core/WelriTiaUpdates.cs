namespace Beacon.Core;

/// <summary>
/// Where app updates are published, and the limits an installer must meet.
/// </summary>
public static class WelriTiaUpdates
{
    public const string ManifestUrl = "https://updates.example/updates/welritia.json";

    public const int SupportedSchemaVersion = 1;

    /// <summary>
    /// Hosts an installer may be served from.
    /// </summary>
    public static readonly IReadOnlyList<string> AllowedInstallerHosts =
    [
        "updates.example",
        "www.updates.example",
        "downloads.example",
    ];

    /// <summary>
    /// 512 MiB, i.e. 536,870,912 bytes.
    /// </summary>
    public const long MaxInstallerBytes = 512L * 1024 * 1024;
}
