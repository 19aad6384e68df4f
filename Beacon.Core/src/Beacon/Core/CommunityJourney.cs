/*
 * Builds each viewer's newcomer journey from LIVE recaps that have ended by the given time. The
 * constructor orders the sessions, keeps a rolling attendance count to find when each viewer first
 * became a regular and who is one now, and then gathers each viewer's first session, first return
 * and LIVE count. Cohort picks the people whose first activity falls in a period and wraps them in
 * a JourneySnapshot, which derives counts and a comeback rate.
 */
namespace Beacon.Core;

// A newcomer is anyone this community has never met. This does not collapse people by
// display name, username, or a best-effort identity bridge: ViewerId is the only identity.
// Viewers whose first activity cannot be placed inside their first session are
// deliberately excluded from cohorts rather than guessed at.
public sealed record JourneyPerson(
    Guid ViewerId,
    string DisplayName,
    string Username,
    Guid FirstSessionId,
    DateTimeOffset FirstSeen,
    DateTimeOffset? FirstReturn,
    int LivesSeen,
    bool Eligible,
    bool IsRegular,
    DateTimeOffset? BecameRegularAt)
{
    /// <summary>
    /// Dates are formatted in the machine's local time zone; a single LIVE reads as "1 LIVE".
    /// </summary>
    public string Evidence =>
        $"First LIVE {FirstSeen.LocalDateTime:MMM d, yyyy} · " +
        (FirstReturn is { } return_
            ? $"First return {return_.LocalDateTime:MMM d} · "
            : "No later appearance yet · ") +
        $"{LivesSeen} {(LivesSeen == 1 ? "LIVE" : "LIVEs")}" +
        (IsRegular ? " · Currently a regular" : "");
}

public sealed record JourneySnapshot(CommunityPeriod Period, IReadOnlyList<JourneyPerson> People)
{
    public int NewPeople => People.Count;
    public int Eligible => People.Count(x => x.Eligible);
    public int CameBack => People.Count(x => x.FirstReturn is not null);
    public int BecameRegular => People.Count(x => x.BecameRegularAt is not null);

    /// <summary>
    /// The rate stays null until at least five newcomers are eligible; for example, 3 comebacks out
    /// of 7 eligible gives 42.86, which rounds to 43.
    /// </summary>
    public int? ComebackRate =>
        Eligible >= 5
            ? (int)Math.Round(100.0 * CameBack / Eligible)
            : null;

    public string RateLabel =>
        ComebackRate is { } rate
            ? $"{rate}% of eligible newcomers came back"
            : "Still building comeback history";
}

public sealed class CommunityJourney
{
    public LiveRecap[] Sessions { get; }
    public IReadOnlyDictionary<Guid, JourneyPerson> People { get; }

    public CommunityJourney(IEnumerable<LiveRecap> source, DateTimeOffset now)
    {
        // A duplicate SessionId keeps its first occurrence, and ties on EndedAt are broken by
        // start and then by id, so the order is deterministic.
        Sessions = source
            .Where(x => x.EndedAt <= now)
            .DistinctBy(x => x.SessionId)
            .OrderBy(x => x.EndedAt)
            .ThenBy(x => x.StartedAt)
            .ThenBy(x => x.SessionId)
            .ToArray();

        // Viewers are deduplicated within each session so that one LIVE adds at most one to any
        // count.
        var viewersPerSession = Sessions
            .Select(s => s.People.DistinctBy(x => x.ViewerId).ToArray())
            .ToArray();
        var firstRegular = new Dictionary<Guid, DateTimeOffset>();
        var rolling = new Dictionary<Guid, int>();

        for (int i = 0; i < Sessions.Length; i++)
        {
            // This is a sliding window: once the window is full, the session that falls out of it
            // lowers each of its viewers' counts. Entries that reach zero are removed, so rolling
            // only holds viewers seen inside the window.
            if (i >= CommunityBuilder.RegularLookbackSessions)
                foreach (var left in viewersPerSession[i - CommunityBuilder.RegularLookbackSessions])
                {
                    int next = rolling[left.ViewerId] - 1;
                    if (next == 0) rolling.Remove(left.ViewerId);
                    else rolling[left.ViewerId] = next;
                }

            foreach (var seen in viewersPerSession[i])
            {
                int count = rolling.GetValueOrDefault(seen.ViewerId) + 1;
                rolling[seen.ViewerId] = count;
                // TryAdd keeps the end time of the earliest session at which the viewer reached
                // the minimum.
                if (count >= CommunityBuilder.RegularMinimumSessions)
                    firstRegular.TryAdd(seen.ViewerId, Sessions[i].EndedAt);
            }
        }

        // After the loop the window covers the latest sessions, so this set holds the viewers who
        // are regulars now.
        var currentRegular = rolling.Where(x => x.Value >= CommunityBuilder.RegularMinimumSessions)
            .Select(x => x.Key)
            .ToHashSet();

        var coverageGapAfter = new bool[Sessions.Length];
        bool gapAfter = false;
        // Scans backwards so that coverageGapAfter[i] is true when any later session has a
        // coverage warning; session i's own warning is added only after its entry is set.
        for (int i = Sessions.Length - 1; i >= 0; i--)
        {
            coverageGapAfter[i] = gapAfter;
            gapAfter |= Sessions[i].HasCoverageWarning;
        }

        var state = new Dictionary<Guid, JourneyAccumulator>();
        for (int i = 0; i < Sessions.Length; i++)
        {
            var session = Sessions[i];
            foreach (var seen in viewersPerSession[i])
                if (!state.TryGetValue(seen.ViewerId, out var current))
                {
                    // A missing first activity, or one outside the session's start and end,
                    // becomes MinValue, which Cohort leaves out.
                    var firstInstant = seen.FirstActivityAt is { } activity &&
                                       activity >= session.StartedAt && activity <= session.EndedAt
                        ? activity
                        : DateTimeOffset.MinValue;
                    state[seen.ViewerId] = new(session.SessionId, firstInstant, i, seen);
                }
                else
                    current.Add(seen);
        }

        People = state.ToDictionary(x => x.Key, x =>
        {
            var acc = x.Value;
            // A viewer first seen in the newest session is never eligible. A viewer who returned
            // is always eligible, while one with no return is eligible only if no later session
            // has a coverage gap.
            bool eligible = acc.FirstSessionIndex < Sessions.Length - 1
                            && (acc.FirstReturn is not null || !coverageGapAfter[acc.FirstSessionIndex]);
            return new JourneyPerson(x.Key, acc.Latest.DisplayName, acc.Latest.Username,
                acc.FirstSessionId, acc.FirstSeen, acc.FirstReturn, acc.LivesSeen,
                eligible, currentRegular.Contains(x.Key),
                firstRegular.TryGetValue(x.Key, out var became) ? became : null);
        });
    }

    /// <summary>
    /// Newest newcomers come first, and ties are ordered by display name.
    /// </summary>
    public JourneySnapshot Cohort(CommunityPeriod period) => new(period, People.Values
        .Where(x => x.FirstSeen != DateTimeOffset.MinValue && period.Contains(x.FirstSeen))
        .OrderByDescending(x => x.FirstSeen).ThenBy(x => x.DisplayName).ToArray());

    private sealed class JourneyAccumulator
    {
        public JourneyAccumulator(Guid firstSessionId, DateTimeOffset firstSeen,
            int firstSessionIndex, LiveRecapPerson first)
        {
            FirstSessionId = firstSessionId;
            FirstSeen = firstSeen;
            FirstSessionIndex = firstSessionIndex;
            LivesSeen = 1;
            Latest = first;
        }

        public Guid FirstSessionId { get; }
        public DateTimeOffset FirstSeen { get; }
        public int FirstSessionIndex { get; }
        public DateTimeOffset? FirstReturn { get; private set; }
        public int LivesSeen { get; private set; }
        public LiveRecapPerson Latest { get; private set; }

        public void Add(LiveRecapPerson person)
        {
            // Sessions arrive in end order, so the second session seen supplies the first return.
            if (LivesSeen == 1)
                FirstReturn = person.ObservedAt;
            LivesSeen++;
            // Because of >=, a tie on ObservedAt goes to the person processed later.
            if (person.ObservedAt >= Latest.ObservedAt)
                Latest = person;
        }
    }
}
