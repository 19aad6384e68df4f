/*
 * Immutable records describing a community: each person's attendance over recent LIVEs,
 * per-session trend counts, and a labelled percent comparison.
 */
namespace Beacon.Core;

public sealed record CommunityPerson(
    Guid ViewerId,
    string DisplayName,
    string Username,
    int SessionsSeen,
    int SessionsConsidered,
    DateTimeOffset LastObservedAt,
    int? DaysSincePreviousActivity = null)
{
    /// <summary>
    /// With SessionsSeen 3 and SessionsConsidered 5 this reads "Seen in 3 of your last 5 LIVEs".
    /// </summary>
    public string PresenceLabel => $"Seen in {SessionsSeen} of your last {SessionsConsidered} LIVEs";
}

public sealed record CommunityTrendPoint(
    Guid SessionId,
    DateTimeOffset At,
    int UniquePeople,
    int ReturningPeople,
    int NewPeople,
    int MemoriesSaved);

public sealed record CommunityComparison(string Label, int PercentChange);
