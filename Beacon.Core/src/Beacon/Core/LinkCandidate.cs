namespace Beacon.Core;

/// <summary>A candidate person for account linking, with display information safe for streamer review.</summary>
public sealed record LinkCandidate(
    Guid PersonId,
    string DisplayName,
    string? Nickname,
    IReadOnlyList<PlatformAccountSummary> Accounts)
{
    /// <summary>Best display name: nickname if set, otherwise display name.</summary>
    public string Name => string.IsNullOrWhiteSpace(Nickname) ? DisplayName : Nickname!;

    /// <summary>Account summary line: each account's description, separated by three spaces.</summary>
    public string AccountsLine => Accounts.Count == 0
        ? "No platform account on file"
        : string.Join("   ", Accounts.Select(x => x.Describe()));
}
