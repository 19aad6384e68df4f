/*
 * Turns a community's session history into return-rate insights grouped by LIVE type label. Build
 * walks the journey's sessions by index and makes one LiveInsightSession row for each session that
 * has a non-blank label. A row counts the viewers first seen during that session, how many of them
 * appear in the next five sessions, and how many became regulars within the next ten. Rows are
 * then grouped by label, ignoring case, into LiveInsightType aggregates, ordered by rate.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Beacon.Core;

public sealed record LiveInsightSession(
    Guid SessionId,
    DateTimeOffset At,
    string Label,
    int NewPeople,
    int LaterLives,
    int? Returned,
    int? Regulars,
    bool Excluded)
{
    /// <summary>
    /// Percent of new people who returned, rounded with Math.Round's default to-even rule: 3 of 8
    /// gives 37.5, which becomes 38. It is null when Returned is null or there were no new people.
    /// </summary>
    public int? Rate => Returned is int n && NewPeople > 0
        ? (int)Math.Round(100.0 * n / NewPeople)
        : null;

    public string Status => Excluded
        ? "Excluded: recorded connection gap"
        : LaterLives is >= 5
            ? Rate is int r ? $"{r}% came back within 5 LIVEs" : "No new people in this LIVE"
            : $"Still collecting return data ({LaterLives}/5 later LIVEs)";
}

public sealed record LiveInsightType(
    string Label,
    IReadOnlyList<LiveInsightSession> Sessions)
{
    public int EligibleLives => Sessions.Count(x => !x.Excluded);
    /// <summary>
    /// Only rows with a Returned value count here, so the denominator covers the same rows that the
    /// Returned total draws from.
    /// </summary>
    public int NewPeople => Sessions.Where(x => x.Returned is not null).Sum(x => x.NewPeople);
    public int Returned => Sessions.Where(x => !x.Excluded).Sum(x => x.Returned ?? 0);
    public int? Rate => NewPeople == 0 ? null : (int)Math.Round(100.0 * Returned / NewPeople);
    public string Summary => $"{EligibleLives} eligible LIVEs · {NewPeople} new people · {Returned} came back";
    public string RateLabel => Rate is int r ? $"{r}%" : "Collecting data";
    /// <summary>
    /// Regular counts are summed only over rows whose Regulars is set, which requires ten later
    /// LIVEs with no coverage warning.
    /// </summary>
    public string RegularLabel => Sessions.Any(s => s.Regulars is not null && s.LaterLives >= 10)
        ? $"{Sessions.Sum(s => s.Regulars ?? 0)} became regulars across {Sessions.Count(s => s.Regulars is not null)} LIVEs with 10 later LIVEs"
        : Sessions.Any(s => s.LaterLives >= 10)
            ? "Regular conversion unavailable: recorded connection gap"
            : "Regular conversion needs 10 later LIVEs";
}

public static class LiveInsights
{
    public static IReadOnlyList<LiveInsightType> Build(CommunityHistory history, DateTimeOffset now)
        => Build(history, new CommunityJourney(history.Sessions, now));

    public static IReadOnlyList<LiveInsightType> Build(CommunityHistory history, CommunityJourney journey)
    {
        var ordered = journey.Sessions;
        var sessionsById = ordered.ToDictionary(x => x.SessionId);
        // A person counts as new for a session only if their FirstSeen lies within that session's
        // start and end times.
        var newByPerson = journey.People.Values
            .Where(p => p.FirstSeen != DateTimeOffset.MinValue
                && sessionsById.TryGetValue(p.FirstSessionId, out var first)
                && p.FirstSeen >= first.StartedAt
                && p.FirstSeen <= first.EndedAt)
            .GroupBy(p => p.FirstSessionId)
            .ToDictionary(g => g.Key, g => g.Select(p => p.ViewerId).ToHashSet());
        var rows = new List<LiveInsightSession>();
        for (var i = 0; i < ordered.Length; i++)
        {
            var session = ordered[i];
            if (!history.LiveTypes.TryGetValue(session.SessionId, out var label) || string.IsNullOrWhiteSpace(label))
                continue;
            var newPeople = newByPerson.GetValueOrDefault(session.SessionId) ?? [];
            // Up to ten sessions after index i, fewer near the end of the list.
            var later = ordered.Skip(i + 1).Take(10).ToArray();
            var excluded = session.HasCoverageWarning || later.Take(5).Any(x => x.HasCoverageWarning);
            int? returned = later.Length >= 5 && !excluded
                ? later.Take(5).SelectMany(x => x.People).Select(x => x.ViewerId).Distinct().Count(newPeople.Contains)
                : null;
            int? regulars = null;
            // Regulars need all ten later sessions with no coverage warning, and a BecameRegularAt
            // after this session ends but no later than the tenth session's end.
            if (later.Length == 10 && !excluded && !later.Any(x => x.HasCoverageWarning))
            {
                var windowEnd = later[^1].EndedAt;
                regulars = newPeople.Count(id =>
                    journey.People[id].BecameRegularAt is { } at && at > session.EndedAt && at <= windowEnd);
            }
            rows.Add(new LiveInsightSession(
                session.SessionId, session.StartedAt, label, newPeople.Count,
                ordered.Length - i - 1, returned, regulars, excluded));
        }

        // Null rates sort last under OrderByDescending. Each group keeps the label casing of its
        // first row.
        return rows
            .GroupBy(x => x.Label, StringComparer.OrdinalIgnoreCase)
            .Select(g => new LiveInsightType(g.Key, g.OrderByDescending(x => x.At).ToArray()))
            .OrderByDescending(x => x.Rate)
            .ThenBy(x => x.Label)
            .ToArray();
    }
}
