/*
 * Builds the answer returned for an audience question, with ready-made replies for questions the
 * recorded history cannot answer, and the entry type for each listed viewer.
 */
namespace Beacon.Core;

/// <summary>Evidence-backed answer returned by the LIVEBeacon question layer.</summary>
public sealed record CommunityAnswer(
    bool Handled,
    string Summary,
    string Evidence,
    IReadOnlyList<CommunityAnswerPerson> People,
    IReadOnlyDictionary<string, string> Metrics)
{
    /// <summary>
    /// Handled stays true: the question was understood and only the data falls short. Callers may
    /// pass their own detail in place of the default hint.
    /// </summary>
    public static CommunityAnswer Insufficient(string detail = "Record more completed LIVEs and try again.")
        => new(true, "I don’t have enough recorded LIVE history to answer that yet.", detail, Array.Empty<CommunityAnswerPerson>(), new Dictionary<string, string>());

    /// <summary>
    /// Expression-bodied property, so each read builds a new answer with empty people and metrics
    /// rather than sharing one instance.
    /// </summary>
    public static CommunityAnswer UnsupportedWatchTime
        => new(
            true,
            "WelriTia doesn’t track individual watch time, so I can’t tell who watched the longest.",
            "I can show who appeared in the most recorded LIVEs or who commented the most instead.",
            Array.Empty<CommunityAnswerPerson>(),
            new Dictionary<string, string>());

    /// <summary>
    /// Built like the watch-time reply; its evidence lists the activity kinds that can be asked
    /// about instead.
    /// </summary>
    public static CommunityAnswer Unsupported
        => new(
            true,
            "WelriTia doesn’t record that as structured LIVE activity.",
            "Try comments, shares, gifts, follows, subscriptions, treasure chests, joins, LIVE appearances, new people, comebacks, regulars, first seen, or last seen.",
            Array.Empty<CommunityAnswerPerson>(),
            new Dictionary<string, string>());
}

/// <summary>
/// Evidence here is this viewer's own supporting text, separate from the answer-level Evidence.
/// </summary>
public sealed record CommunityAnswerPerson(
    Guid ViewerId,
    string DisplayName,
    string Username,
    string Evidence);
