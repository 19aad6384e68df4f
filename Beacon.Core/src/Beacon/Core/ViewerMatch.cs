namespace Beacon.Core;

/// <summary>Outcome of resolving a viewer by name, with the candidates when the name is ambiguous.</summary>
public sealed record ViewerMatch(
    ViewerMatchOutcome Outcome,
    ViewerProfile? Viewer,
    string Name,
    IReadOnlyList<ViewerProfile> Candidates)
{
    public static readonly ViewerMatch None = new(ViewerMatchOutcome.NoMatch, null, string.Empty, []);
    public bool IsAmbiguous => Outcome == ViewerMatchOutcome.Ambiguous;
    public string HandleHint => string.Join(" or ", Candidates.Select(x => "@" + x.Username.TrimStart('@')));
}
