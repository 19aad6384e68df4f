/*
 * Picks one workspace and at most one community from a creator's accounts, classifies each account
 * against those picks, and decides which duplicate viewer profiles to merge and how their totals
 * combine. ChooseWorkspace has to run before ChooseCommunity, which excludes the workspace id, and
 * Classify uses both results. OwnershipPlan carries the resulting counts and warnings.
 */
namespace Beacon.Core;

public sealed record OwnershipPlan(
    Guid? WorkspaceId,
    Guid? CommunityId,
    IReadOnlyList<(Guid AccountId, string Name, CreatorAccountKind OldKind, CreatorAccountKind NewKind)> Classifications,
    int ViewersMoved,
    int ActivitiesMoved,
    int SessionsMoved,
    int MemoriesMoved,
    int SuggestionsMoved,
    int RemindersMoved,
    int NotesMoved,
    int TagsMoved,
    IReadOnlyList<ViewerConsolidation> Consolidations,
    IReadOnlyList<string> Warnings)
{
    /// <summary>
    /// Only kind changes, moved viewers or sessions, and consolidations make this true. Moving only
    /// activities, memories, notes or the other counted items leaves it false.
    /// </summary>
    public bool RequiresChanges =>
        Classifications.Any(x => x.OldKind != x.NewKind) || ViewersMoved > 0 || SessionsMoved > 0 || Consolidations.Count > 0;
}

public static class CreatorOwnershipRules
{
    public static CreatorAccount? ChooseWorkspace(IReadOnlyList<CreatorAccount> accounts, Func<Guid, int> storyTopicCount)
    {
        if (accounts.Count == 0) return null;
        var workspaces = accounts.Where(x => x.Kind == CreatorAccountKind.Workspace).ToList();
        if (workspaces.Count == 1) return workspaces[0];
        // With no single Workspace-kind account, ranks all workspaces, or every account if there
        // are none, by story topic count, then the platform-id tiebreak, then earliest creation,
        // then id, so the same input always gives the same pick.
        return (workspaces.Count > 1 ? workspaces : accounts)
                .OrderByDescending(x => storyTopicCount(x.Id))
                .ThenByDescending(x => string.IsNullOrWhiteSpace(x.StablePlatformAccountId)) // accounts without a platform id win ties
                .ThenBy(x => x.CreatedAt)
                .ThenBy(x => x.Id)
                .First();
    }

    public static CreatorAccount? ChooseCommunity(
        IReadOnlyList<CreatorAccount> accounts,
        Guid workspaceId,
        Guid? activeProfileCommunityId,
        Func<Guid, int> viewerCount)
    {
        var communities = accounts.Where(x => x.Kind == CreatorAccountKind.Community).ToList();
        if (communities.Count == 1) return communities[0];
        // Reached only when there is not exactly one Community account. The linked id wins if it
        // matches any given account, even one of another kind or the workspace itself.
        if (activeProfileCommunityId is { } linked && accounts.FirstOrDefault(x => x.Id == linked) is { } current) return current;
        var candidates = (communities.Count > 1 ? communities : accounts).Where(x => x.Id != workspaceId).ToList();
        // Null when nothing but the workspace is left, for example a single account that is not
        // Community kind.
        if (candidates.Count == 0) return null;
        return candidates.OrderByDescending(x => viewerCount(x.Id)).ThenBy(x => x.CreatedAt).ThenBy(x => x.Id).First();
    }

    public static CreatorAccountKind Classify(Guid accountId, Guid workspaceId, Guid? communityId)
    {
        if (accountId == workspaceId) return CreatorAccountKind.Workspace;
        if (communityId is { } community && accountId == community) return CreatorAccountKind.Community;
        return CreatorAccountKind.LegacyProfileOwner;
    }

    /// <summary>
    /// The merged first-seen is the earlier of the two and last-seen the later. Session and comment
    /// totals add, so 3 and 5 sessions give 8.
    /// </summary>
    public static (
        DateTimeOffset FirstSeenAt,
        DateTimeOffset LastSeenAt,
        int TotalSessionsSeen,
        int TotalCommentsObserved)
        Reconcile(ViewerProfile canonical, ViewerProfile duplicate)
        => (
            canonical.FirstSeenAt <= duplicate.FirstSeenAt ? canonical.FirstSeenAt : duplicate.FirstSeenAt,
            canonical.LastSeenAt >= duplicate.LastSeenAt ? canonical.LastSeenAt : duplicate.LastSeenAt,
            canonical.TotalSessionsSeen + duplicate.TotalSessionsSeen,
            canonical.TotalCommentsObserved + duplicate.TotalCommentsObserved);

    public static bool CanConsolidate(ViewerProfile left, ViewerProfile right) =>
        left.Id != right.Id &&
        left.Platform == right.Platform &&
        IsRealStableId(left.StablePlatformViewerId) &&
        IsRealStableId(right.StablePlatformViewerId) &&
        string.Equals(left.StablePlatformViewerId!.Trim(), right.StablePlatformViewerId!.Trim(), StringComparison.Ordinal);

    /// <summary>
    /// An id starting with "username:" in any case, after leading whitespace, is not stable, so
    /// profiles keyed only by username never pass CanConsolidate.
    /// </summary>
    public static bool IsRealStableId(string? value) =>
        !string.IsNullOrWhiteSpace(value) && !value.TrimStart().StartsWith("username:", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Only a confirmed identity filters anything. Otherwise the sequence comes back as given.
    /// </summary>
    public static IEnumerable<ViewerProfile> ExcludeCreatorSelf(this IEnumerable<ViewerProfile> viewers, CreatorIdentity? identity) =>
        identity is { IsConfirmed: true }
            ? viewers.Where(x => !identity.Matches(x.Platform, x.StablePlatformViewerId, x.Username))
            : viewers;

    public static (ViewerProfile Canonical, ViewerProfile Duplicate) ChooseCanonical(ViewerProfile left, ViewerProfile right)
    {
        var leftScore = (left.Activities.Count, left.TotalCommentsObserved, left.Memories.Count);
        var rightScore = (right.Activities.Count, right.TotalCommentsObserved, right.Memories.Count);
        // Tuples compare by activities, then comments, then memories, and a full tie keeps left as
        // canonical. For example, (4,10,0) beats (4,2,9).
        return leftScore.CompareTo(rightScore) >= 0 ? (left, right) : (right, left);
    }
}
