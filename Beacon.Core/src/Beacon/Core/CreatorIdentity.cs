/*
 * Records which platform accounts a creator has confirmed. Entries per platform sit in Accounts
 * next to a single set of top-level fields. SetAccount and ClearAccount keep the two in step
 * through CopyPrimary, so the top-level fields mirror one chosen account. AccountFor and Matches
 * look at the per-platform entries first and fall back to the top-level fields, and every username
 * comparison goes through NormalizeUsername.
 */
using System.Text.Json.Serialization;

namespace Beacon.Core;

public sealed partial class CreatorPlatformIdentity
{
    public Platform Platform { get; set; }
    public string StablePlatformUserId { get; set; } = string.Empty;
    public string Username { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public DateTimeOffset? ConfirmedAt { get; set; }
    /// <summary>
    /// This is derived from ConfirmedAt and left out of JSON, so only the timestamp is stored.
    /// </summary>
    [JsonIgnore]
    public bool IsConfirmed => ConfirmedAt is not null;

    public bool Matches(Platform platform, string? stablePlatformUserId, string? username)
    {
        if (!IsConfirmed || platform != Platform) return false;
        if (!string.IsNullOrWhiteSpace(StablePlatformUserId) &&
            !string.IsNullOrWhiteSpace(stablePlatformUserId) &&
            string.Equals(stablePlatformUserId.Trim(), StablePlatformUserId.Trim(), StringComparison.Ordinal))
        {
            return true;
        }

        return !string.IsNullOrWhiteSpace(Username) &&
               !string.IsNullOrWhiteSpace(username) &&
               string.Equals(CreatorIdentity.NormalizeUsername(username), CreatorIdentity.NormalizeUsername(Username),
                   StringComparison.OrdinalIgnoreCase);
    }
}

public sealed partial class CreatorIdentity
{
    public Platform Platform { get; set; }
    public string StablePlatformUserId { get; set; } = string.Empty;
    public string Username { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public DateTimeOffset? ConfirmedAt { get; set; }
    public List<CreatorPlatformIdentity> Accounts { get; set; } = new();

    [JsonIgnore]
    public bool IsConfirmed => IsLegacyConfirmed || Accounts.Any(x => x.IsConfirmed);
    /// <summary>
    /// The top-level fields from before per-platform accounts count as confirmed once ConfirmedAt is set.
    /// </summary>
    [JsonIgnore]
    public bool IsLegacyConfirmed => ConfirmedAt is not null;

    public CreatorPlatformIdentity? AccountFor(Platform platform)
    {
        // LastOrDefault picks the most recently added confirmed entry if a platform somehow has
        // several.
        var direct = Accounts.LastOrDefault(x => x.Platform == platform && x.IsConfirmed);
        if (direct is not null) return direct;
        if (!IsLegacyConfirmed || Platform != platform) return null;
        // The fallback builds a new object from the top-level fields and does not add it to
        // Accounts, so changes made to the returned object are not kept.
        return new CreatorPlatformIdentity
        {
            Platform = Platform,
            StablePlatformUserId = StablePlatformUserId,
            Username = Username,
            DisplayName = DisplayName,
            ConfirmedAt = ConfirmedAt
        };
    }

    public void SetAccount(Platform platform, string stablePlatformUserId, string username, DateTimeOffset confirmedAt)
    {
        // Every entry for the platform is removed first, so the platform has exactly one entry
        // after the add.
        Accounts.RemoveAll(x => x.Platform == platform);
        var account = new CreatorPlatformIdentity
        {
            Platform = platform,
            StablePlatformUserId = stablePlatformUserId,
            Username = username,
            DisplayName = username,
            ConfirmedAt = confirmedAt
        };
        Accounts.Add(account);
        // The top-level fields are overwritten only when they are unconfirmed, when the new
        // platform is Local, or when they already describe this platform. For example, if the top
        // level is confirmed for platform A, setting platform B leaves it on A.
        if (!IsLegacyConfirmed || platform == Platform.Local || Platform == platform) CopyPrimary(account);
    }

    public void ClearAccount(Platform platform)
    {
        Accounts.RemoveAll(x => x.Platform == platform);
        if (!IsLegacyConfirmed || Platform != platform) return;
        // If the cleared platform was the one mirrored at the top level, the first remaining
        // confirmed entry takes its place. With none left, the fields are blanked and ConfirmedAt
        // is nulled, which makes IsLegacyConfirmed false while Platform keeps its old value.
        var other = Accounts.FirstOrDefault(x => x.IsConfirmed);
        if (other is null)
        {
            Username = DisplayName = StablePlatformUserId = string.Empty;
            ConfirmedAt = null;
        }
        else CopyPrimary(other);
    }

    private void CopyPrimary(CreatorPlatformIdentity account)
    {
        Platform = account.Platform;
        StablePlatformUserId = account.StablePlatformUserId;
        Username = account.Username;
        DisplayName = account.DisplayName;
        ConfirmedAt = account.ConfirmedAt;
    }

    public bool Matches(Platform platform, string? stablePlatformUserId, string? username = null)
    {
        if (Accounts.Any(x => x.Matches(platform, stablePlatformUserId, username))) return true;
        if (!IsLegacyConfirmed || platform != Platform) return false;

        // Unlike the per-account check, only the argument is trimmed here, not the stored id.
        if (!string.IsNullOrWhiteSpace(StablePlatformUserId) &&
            !string.IsNullOrWhiteSpace(stablePlatformUserId) &&
            string.Equals(stablePlatformUserId.Trim(), StablePlatformUserId, StringComparison.Ordinal))
        {
            return true;
        }

        return !string.IsNullOrWhiteSpace(Username) &&
               !string.IsNullOrWhiteSpace(username) &&
               string.Equals(NormalizeUsername(username), NormalizeUsername(Username), StringComparison.OrdinalIgnoreCase);
    }

    public static string NormalizeUsername(string value) => value.Trim().TrimStart('@').ToLowerInvariant();
}
