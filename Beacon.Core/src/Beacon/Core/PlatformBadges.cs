/*
 * Builds the platform badges shown beside a viewer. PlatformBadge maps each Platform to a label,
 * an accent colour and whether it is shown at all. ViewerIdentityBadges turns a viewer's linked
 * accounts into ViewerIdentityBadge records and marks which of them the current event came from.
 */
using System.Collections.Generic;
using System.Linq;

namespace Beacon.Core;

public static class PlatformBadge
{
    public static bool IsShown(Platform platform)
        => platform == Platform.TikTok || platform == Platform.Twitch;

    public static string Label(Platform platform) => platform switch
    {
        Platform.TikTok => "TikTok",
        Platform.Twitch => "Twitch",
        Platform.Local => "Local",
        _ => "Simulated"
    };

    public static string? Accent(Platform platform) => platform switch
    {
        Platform.TikTok => "#25F4EE",
        Platform.Twitch => "#9146FF",
        _ => null
    };
}

public sealed record ViewerIdentityBadge(Platform Platform, string Username, bool IsCurrentSource)
{
    public string Label => PlatformBadge.Label(this.Platform);
    public string Handle => string.IsNullOrWhiteSpace(this.Username) ? string.Empty : "@" + this.Username.TrimStart('@');
    public string? Accent => PlatformBadge.Accent(this.Platform);
}

public static class ViewerIdentityBadges
{
    public static IReadOnlyList<ViewerIdentityBadge> For(
        ViewerProfile viewer,
        IReadOnlyList<ViewerPlatformIdentity>? accounts,
        Platform? source = null,
        string? sourceStableId = null)
    {
        // Linked accounts take precedence when there is at least one; a null or empty list falls
        // back to the profile's own identity as the single candidate.
        var identities = accounts is { Count: > 0 }
            ? accounts.Select(x => (x.Platform, x.Username, x.StablePlatformViewerId)).ToList()
            : [(viewer.Platform, viewer.Username, viewer.StablePlatformViewerId)];

        var visible = identities.Where(x => PlatformBadge.IsShown(x.Platform)).ToList();
        // True only when a shown identity matches both the source platform and the source stable
        // id.
        var exact = source.HasValue
            && !string.IsNullOrWhiteSpace(sourceStableId)
            && visible.Any(x => x.Platform == source.Value && x.StablePlatformViewerId == sourceStableId);
        // With an exact match, only that account is marked current; otherwise every shown account
        // on the source platform is marked. For example, two TikTok accounts and an unknown id
        // both get IsCurrentSource.
        return visible
            .Select(x => new ViewerIdentityBadge(
                x.Platform,
                x.Username,
                x.Platform == source && (!exact || x.StablePlatformViewerId == sourceStableId)))
            .ToList();
    }
}
