/*
 * Answers plain-text questions about the viewers seen in recorded LIVE sessions. Interpret uses
 * regexes to turn a question into an intent: a metric (the first pattern that matches wins), a
 * result mode and row limit, either a "last N lives" window or a calendar period from ParsePeriod,
 * an optional person from ParsePerson, and a count-only flag. Answer calls Interpret, keeps
 * completed sessions without duplicates in end-time order, selects the window and branches on the
 * metric. Each branch returns ranked people, a totals table or a not-enough-data answer, and
 * ResolvePeople turns a typed name into viewer ids. IsCommunityQuestion runs Interpret against the
 * current UTC time as a cheap gate.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Beacon.Core;

public static class AskCommunity
{
    /// <summary>
    /// DefaultTopLimit is the row cap for "most" or "top" questions that give no number; MaxLimit
    /// caps every parsed count and is the row cap for plain matching lists.
    /// </summary>
    const int DefaultTopLimit = 10, MaxLimit = 100;
    public static bool IsCommunityQuestion(string query)
    {
        // Personal-memory words turn the question away unless an attendance or chat word also
        // appears. "what did they say about the cat" returns false, while "who commented about the
        // cat" goes on to Interpret because "commented" is in the second pattern.
        if (Regex.IsMatch(query, @"\b(told|tell|said|say|know about|dog|cat|birthday|moving|memory|memories)\b", RegexOptions.IgnoreCase)
            && !Regex.IsMatch(query, @"\b(attendance|regulars?|came back|come back|comeback|appeared|was in|new people|commented|chats?)\b", RegexOptions.IgnoreCase))
            return false;
        // Past the memory filter, the result depends only on whether Metric recognises a pattern;
        // the period, person and limit parsing play no part.
        return Interpret(query, DateTimeOffset.UtcNow).Metric != CommunityQueryMetric.None;
    }
    public static CommunityQueryIntent Interpret(string question, DateTimeOffset now, TimeZoneInfo? zone = null)
    {
        // A null zone falls back to the machine's local zone, which then decides calendar words
        // such as "today" and "last week".
        zone ??= TimeZoneInfo.Local;
        var q = Normalize(question); var metric = Metric(q);
        // An explicit count is written as "top 5" or "show me the 5", with one to three digits.
        var topMatch = Regex.Match(q, @"\b(?:top|show me the)\s+(\d{1,3})\b");
        // The order of checks matters: an explicit number wins, then most/highest/greatest, then a
        // bare "top"; anything else lists all matches.
        var mode = topMatch.Success ? CommunityResultMode.Top
            : Regex.IsMatch(q, @"\b(?:most|highest|greatest)\b") ? CommunityResultMode.MostQuery
            : Regex.IsMatch(q, @"\btop\b") ? CommunityResultMode.Top
            : CommunityResultMode.Matching;
        // "top 250" clamps to 100 and "top 0" clamps to 1. "most comments" with no number gets 10,
        // and a plain matching question gets 100.
        int lim = topMatch.Success && int.TryParse(topMatch.Groups[1].Value, out var parsedLimit)
            ? Math.Clamp(parsedLimit, 1, MaxLimit)
            : mode is CommunityResultMode.MostQuery or CommunityResultMode.Top ? DefaultTopLimit : MaxLimit;
        // "last 3 streams" gives a window of the 3 most recent completed sessions, clamped to
        // 1..100.
        var lastLivesMatch = Regex.Match(q, @"\blast\s+(\d{1,3})\s+(?:lives?|streams?)\b");
        int? lastLives = lastLivesMatch.Success && int.TryParse(lastLivesMatch.Groups[1].Value, out var parsedLastLives)
            ? Math.Clamp(parsedLastLives, 1, MaxLimit)
            : null;
        // A bare "last live" means only the most recent session. This substring test also fires on
        // "last lives" when no number was captured.
        if (q.Contains("last live") && lastLives is null) lastLives = 1;
        var person = ParsePerson(q, metric);
        // Count-only questions start with "how many" or "count", or contain total/altogether/in
        // all anywhere in the text.
        bool wantsCount = q.StartsWith("how many", StringComparison.Ordinal)
            || q.StartsWith("count", StringComparison.Ordinal)
            || Regex.IsMatch(q, @"\b(total|altogether|in all)\b");
        // The session window and the calendar period are exclusive: ParsePeriod runs only when no
        // last-N window was found.
        return new CommunityQueryIntent(metric, lastLives is null ? ParsePeriod(q, now, zone) : null, lim, lastLives, person, wantsCount, mode);
    }
    public static CommunityAnswer Answer(string query, CommunityHistory history, DateTimeOffset now, TimeZoneInfo? zone = null)
    {
        var intent = Interpret(query, now, zone);
        // An unrecognised question comes back as not handled, with empty text, no rows and no
        // values.
        if (intent.Metric == CommunityQueryMetric.None) return new CommunityAnswer(false, "", "", [], new Dictionary<string,string>());
        if (intent.Metric == CommunityQueryMetric.WatchTime) return CommunityAnswer.UnsupportedWatchTime;
        // Both can be null only when ParsePeriod declined the text, for example "next week",
        // "years ago" or "last 5000 days".
        if (intent.LastLives is null && intent.Period is null) return CommunityAnswer.Unsupported;
        // An "at least N times" threshold becomes a minimum count. A number that does not fit an
        // int, or is above MaxLimit, makes the whole question unsupported.
        var timesMatch = Regex.Match(Normalize(query), @"\bat least\s+(\d+)\s+times\b");
        int minimumTimes = 0;
        if (timesMatch.Success && (!int.TryParse(timesMatch.Groups[1].Value, out minimumTimes) || minimumTimes > MaxLimit))
            return CommunityAnswer.Unsupported;
        // Only sessions that ended by now are kept, the first of each SessionId wins, and the
        // result is sorted by end time and then start time. Later branches treat each session's
        // index in this array as its chronological position.
        var all = history.Sessions.Where(x => x.EndedAt <= now).DistinctBy(x => x.SessionId).OrderBy(x => x.EndedAt).ThenBy(x => x.StartedAt).ToArray();
        if (all.Length == 0) return CommunityAnswer.Insufficient("Record more completed LIVEs and try again.");
        // With a last-N window this takes the N most recently ended sessions, or fewer if fewer
        // exist. Otherwise it keeps sessions whose end time lies in the period.
        var selected = intent.LastLives is { } last ? all.TakeLast(last).ToArray() : all.Where(x => (intent.Period ?? new CommunityPeriod(DateTimeOffset.MinValue, now.AddTicks(1), "All recorded history")).Contains(x.EndedAt)).ToArray();
        // For example, a window of 3 is labelled "Last 3 completed LIVEs" and a window of 1 is
        // labelled "Last 1 completed LIVE".
        var rangeLabel = intent.LastLives is { } requestedLast ? $"Last {requestedLast} completed {(requestedLast == 1 ? "LIVE" : "LIVEs")}" : intent.Period?.Label ?? "All recorded history";
        if (selected.Length == 0) return CommunityAnswer.Insufficient($"No completed LIVEs were recorded in {rangeLabel.ToLowerInvariant()}.");
        // People are gathered from all history, not only the selection, so any viewer id met later
        // can be named. The newest observation of each viewer supplies the current name.
        var people = all.SelectMany(x => x.People).GroupBy(x => x.ViewerId).ToDictionary(x => x.Key, x => x.OrderByDescending(p => p.ObservedAt).First());
        // Rows drops repeated viewers, keeping the first (highest-ranked) entry, and applies the
        // intent's limit. The heading is the text before the first '·', so "Most comments · Last
        // week" with 3 rows gives heading "Most comments" and detail "3 matches · Most comments ·
        // Last week". When there are no rows, the heading becomes a no-match message.
        CommunityAnswer Rows(IEnumerable<CommunityAnswerPerson> source, string evidence)
        {
            var rows = source.DistinctBy(x => x.ViewerId).Take(intent.Limit).ToArray();
            var heading = evidence.Split('·', 2)[0].Trim();
            return new CommunityAnswer(true, rows.Length == 0 ? "No matching people in the recorded history." : heading, $"{(rows.Length > 0 ? $"{rows.Length} {(rows.Length == 1 ? "match" : "matches")} · " : "")}{evidence}", rows, new Dictionary<string,string>());
        }
        // Totals builds a single-figure answer with no rows; the detail is always the range label
        // followed by the completed-LIVEs note.
        CommunityAnswer Totals(string title, (string Title, string Value)[] values) => new(true, title, $"{rangeLabel} · Completed LIVEs only", [], values.ToDictionary(x => x.Title, x => x.Value));
        // The id must be a key of people, which holds everyone seen in any completed session.
        CommunityAnswerPerson Ev(Guid id, string evidence) { var p = people[id]; return new(id, p.DisplayName, p.Username, evidence); }
        // Supplies the display name used as a case-insensitive tiebreaker when counts are equal.
        string Name((Guid Id, int Count) x) => people[x.Id].DisplayName;
        // Searches all history rather than the window. Because all is chronological, [0] is the
        // first appearance and [^1] the latest. SessionCount falls to the default case and reports
        // how many sessions include the viewer.
        CommunityAnswerPerson Match(Guid id)
        {
            var appearances = all.Where(x => x.People.Any(p => p.ViewerId == id)).ToArray();
            var evidence = intent.Metric switch
            {
                CommunityQueryMetric.FirstSeen => $"First seen {appearances[0].StartedAt.ToLocalTime():MMM d, yyyy h:mm tt}",
                CommunityQueryMetric.LastSeen => $"Last recorded LIVE: {appearances[^1].StartedAt.ToLocalTime():MMM d, yyyy h:mm tt}",
                _ => $"Appeared in {appearances.Length:N0} recorded {(appearances.Length == 1 ? "LIVE" : "LIVEs")}"
            };
            return Ev(id, evidence);
        }
        // Event-count metrics are answered from per-session activity counts rather than from
        // presence in sessions.
        if (intent.Metric is CommunityQueryMetric.Comments or CommunityQueryMetric.Shares or CommunityQueryMetric.Gifts
            or CommunityQueryMetric.Follows or CommunityQueryMetric.Subscriptions or CommunityQueryMetric.TreasureChests
            or CommunityQueryMetric.Joins)
        {
            var ids = selected.Select(x => x.SessionId).ToHashSet();
            var type = intent.Metric switch
            {
                CommunityQueryMetric.Comments => ChatEventType.Comment,
                CommunityQueryMetric.Shares => ChatEventType.Share,
                CommunityQueryMetric.Gifts => ChatEventType.Gift,
                CommunityQueryMetric.Follows => ChatEventType.Follow,
                CommunityQueryMetric.Subscriptions => ChatEventType.Subscription,
                CommunityQueryMetric.TreasureChests => ChatEventType.TreasureChest,
                _ => ChatEventType.Joined
            };
            // Counts of the chosen event type are summed per viewer over the selected sessions,
            // and viewers absent from people are dropped. A viewer with rows of 3 and 4 totals 7;
            // ties sort by display name.
            var totals = history.ActivityCounts.Where(x => ids.Contains(x.SessionId) && x.Type == type && people.ContainsKey(x.ViewerId))
                .GroupBy(x => x.ViewerId).Select(x => (Id: x.Key, Count: x.Sum(y => y.Count))).OrderByDescending(x => x.Count).ThenBy(Name, StringComparer.OrdinalIgnoreCase).ToArray();
            // The "at least N times" filter is applied before the person and count-only answers,
            // so it also narrows those sums.
            if (timesMatch.Success) totals = totals.Where(x => x.Count >= minimumTimes).ToArray();
            var noun = intent.Metric switch
            {
                CommunityQueryMetric.Comments => "comments",
                CommunityQueryMetric.Shares => "shares",
                CommunityQueryMetric.Gifts => "gift events",
                CommunityQueryMetric.Follows => "follow events",
                CommunityQueryMetric.Subscriptions => "subscription events",
                CommunityQueryMetric.TreasureChests => "treasure chests",
                _ => "joins"
            };
            // A person question sums the totals of every id that matches the name. A name that
            // matches nobody yields 0 rather than an insufficient-data answer.
            if (intent.Person is { } queryPerson)
            {
                var matching = ResolvePeople(queryPerson, people, history.Aliases).ToHashSet();
                var matchingTotal = totals.Where(x => matching.Contains(x.Id)).Sum(x => x.Count);
                // The noun's first letter is upper-cased for the title and value label, e.g. "Gift
                // events from abc" with value "Gift events".
                return Totals($"{char.ToUpperInvariant(noun[0])}{noun[1..]} from {queryPerson}", [($"{char.ToUpperInvariant(noun[0])}{noun[1..]}", $"{matchingTotal:N0}")]);
            }
            if (intent.CountOnly)
            {
                string noun2 = char.ToUpperInvariant(noun[0]) + noun[1..];
                return Totals($"Total {noun}", [(noun2, totals.Sum(x => x.Count).ToString("N0"))]);
            }
            // Ranked lists need at least one counted viewer; the count-only and person answers
            // above report zero instead.
            if (totals.Length == 0) return CommunityAnswer.Insufficient($"No {noun} were recorded in {rangeLabel.ToLowerInvariant()}.");
            return Rows(totals.Select(x => Ev(x.Id, $"{x.Count:N0} {noun}")), $"Most {noun} · {rangeLabel}");
        }
        string? person = intent.Person;
        // The journey is built from all completed history as of now and is shared by the
        // new-people, came-back and regulars branches.
        var journey = new CommunityJourney(all, now);
        if (intent.Metric is CommunityQueryMetric.FirstSeen or CommunityQueryMetric.LastSeen or CommunityQueryMetric.SessionCount)
        {
            // These metrics describe one viewer, so a question without a parsed person is
            // unsupported.
            if (person is null) return CommunityAnswer.Unsupported;
            var ids = ResolvePeople(person, people, history.Aliases).ToArray();
            if (ids.Length == 0) return Rows([], rangeLabel);
            // Results cover the viewer's whole recorded history whatever the window, and a name
            // can match several ids.
            return Rows(ids.Select(Match), "Matching current usernames, display names, nicknames, and linked platform identities.");
        }
        if (intent.Metric == CommunityQueryMetric.Appearances)
        {
            // Each viewer counts at most once per selected session, so Count is the number of
            // selected sessions they appeared in.
            var top = selected.SelectMany(s => s.People.DistinctBy(p => p.ViewerId)).GroupBy(p => p.ViewerId).Select(g => (Id: g.Key, Count: g.Count())).OrderByDescending(x => x.Count).ThenBy(Name, StringComparer.OrdinalIgnoreCase).ToArray();
            // "in 3 of my last 5 lives" keeps viewers present in at least 3 of the selected
            // sessions. If only 4 sessions are recorded, a minimum of 5 exceeds selected.Length
            // and the question is unsupported.
            var ordinalMatch = Regex.Match(Normalize(query), @"\b(?:in|been in|appeared in)\s+(\d+)\s+of (?:my|the|your) last\b");
            if (ordinalMatch.Success)
            {
                if (!int.TryParse(ordinalMatch.Groups[1].Value, out var minimum) || minimum < 1 || minimum > selected.Length) return CommunityAnswer.Unsupported;
                top = top.Where(x => x.Count >= minimum).ToArray();
            }
            if (timesMatch.Success) top = top.Where(x => x.Count >= minimumTimes).ToArray();
            if (person is not null)
            {
                var ids = ResolvePeople(person, people, history.Aliases).ToHashSet();
                // Sums over every id sharing the name after both filters; an unknown name gives 0.
                var total = top.Where(x => ids.Contains(x.Id)).Sum(x => x.Count);
                return Totals($"Recorded LIVE appearances for {person}", [("LIVEs", $"{total:N0}")]);
            }
            return Rows(top.Select(x => Ev(x.Id, $"Seen in {x.Count:N0} completed {(x.Count == 1 ? "LIVE" : "LIVEs")}")), $"Most LIVE appearances · {rangeLabel}");
        }
        if (intent.Metric == CommunityQueryMetric.SeenBefore)
        {
            var selectedIds = selected.Select(x => x.SessionId).ToHashSet();
            // Each distinct viewer per session is paired with that session's chronological index.
            // A viewer qualifies when some appearance inside the window has an earlier appearance
            // anywhere in history. For example, sessions 0 and 4 with 4 selected qualify, but
            // session 4 alone does not. The record shown is from their latest selected appearance.
            var returners = all.SelectMany((session, i) => session.People.DistinctBy(x => x.ViewerId).Select(person => (session, i, person)))
                .GroupBy(x => x.person.ViewerId).Where(group => group.Any(x => selectedIds.Contains(x.session.SessionId) && group.Any(prior => prior.i < x.i)))
                .Select(group => group.Where(x => selectedIds.Contains(x.session.SessionId)).OrderByDescending(x => x.i).First().person).OrderByDescending(x => x.ObservedAt);
            return Rows(returners.Select(x => Ev(x.ViewerId, $"Seen in an earlier completed LIVE · latest appearance {x.ObservedAt.ToLocalTime():MMM d, yyyy}")), $"People WelriTia had seen before · {rangeLabel}");
        }
        if (intent.Metric == CommunityQueryMetric.NewPeople)
        {
            // Without a calendar period (a last-N window), the range runs from the earliest
            // selected start to one tick past the latest selected end.
            var period = intent.Period ?? new(selected.Min(x => x.StartedAt), selected.Max(x => x.EndedAt).AddTicks(1), rangeLabel);
            // A FirstSeen of MinValue marks a journey entry with no recorded first sighting and is
            // excluded.
            var values = journey.People.Values.Where(x => x.FirstSeen != DateTimeOffset.MinValue && period.Contains(x.FirstSeen))
                .OrderByDescending(x => x.FirstSeen).ThenBy(x => x.DisplayName, StringComparer.OrdinalIgnoreCase).ToArray();
            if (intent.CountOnly) return Totals("New people", [("New people", values.Count().ToString("N0"))]);
            // "newest", "latest" or "most recent" keeps only the people who share the single most
            // recent first-seen time.
            if (Regex.IsMatch(Normalize(query), @"\b(?:most recent|latest|newest)\b") && values.Length != 0) values = values.Where(x => x.FirstSeen == values[0].FirstSeen).ToArray();
            return Rows(values.Select(x => new CommunityAnswerPerson(x.ViewerId, x.DisplayName, x.Username, $"First seen {x.FirstSeen.ToLocalTime():MMM d, yyyy}")), rangeLabel);
        }
        if (intent.Metric == CommunityQueryMetric.CameBack)
        {
            // A newcomer question tracks the cohort first seen in the window and which of them
            // appeared again at any later point up to now.
            if (Regex.IsMatch(Normalize(query), @"\b(?:new people|new viewers?|newcomers?)\b"))
            {
                var cohort = journey.Cohort(intent.Period ?? new(selected.Min(x => x.StartedAt), selected.Max(x => x.EndedAt).AddTicks(1), rangeLabel));
                var cohortReturned = cohort.People.Where(x => x.FirstReturn is not null).ToArray();
                // The count answer gives both the cohort size and how many of them returned.
                if (intent.CountOnly) return Totals("Newcomers who came back", [("New people", cohort.NewPeople.ToString("N0")), ("Came back", cohortReturned.Length.ToString("N0"))]);
                return Rows(cohortReturned.Select(x => new CommunityAnswerPerson(x.ViewerId, x.DisplayName, x.Username, $"First returned {x.FirstReturn!.Value.ToLocalTime():MMM d, yyyy} · {x.LivesSeen} recorded LIVEs")), $"{rangeLabel} newcomer cohort · later appearances through now");
            }
            var selectedIds = selected.Select(x => x.SessionId).ToHashSet();
            // Per viewer, the return is their last appearance inside the window that has an
            // earlier appearance anywhere in history.
            var returned = all.SelectMany((session, index) => session.People.DistinctBy(x => x.ViewerId).Select(person => (session, index, person))).GroupBy(x => x.person.ViewerId)
                .Select(group =>
                {
                    var appearances = group.OrderBy(x => x.index).ToArray();
                    // When no appearance qualifies, LastOrDefault yields a default tuple whose
                    // person is null, and the next filter removes that viewer.
                    return (Appearances: appearances, Return: appearances.LastOrDefault(x => selectedIds.Contains(x.session.SessionId) && appearances.Any(prior => prior.index < x.index)));
                })
                .Where(x => x.Return.person is not null)
                .OrderByDescending(x => x.Return.person.ObservedAt).ThenBy(x => x.Return.person.DisplayName, StringComparer.OrdinalIgnoreCase).ToArray();
            if (intent.CountOnly) return Totals("People who came back", [("Came back", returned.Length.ToString("N0"))]);
            return Rows(returned.Select(x => Ev(x.Return.person.ViewerId, $"Returned {x.Return.person.ObservedAt.ToLocalTime():MMM d, yyyy} · {x.Appearances.Length:N0} recorded {(x.Appearances.Length == 1 ? "LIVE" : "LIVEs")} total")), $"People who returned · {rangeLabel}");
        }
        if (intent.Metric == CommunityQueryMetric.Regulars)
        {
            // Regulars are judged from the history up to the last selected session's end, so "last
            // month" reflects standing at that month's final LIVE rather than today.
            var regulars = CommunityBuilder.BuildRegulars(all.Where(x => x.EndedAt <= selected[^1].EndedAt).ToArray());
            // "became" keeps only viewers whose regular-since time falls in the period. With a
            // last-N window there is no period, so any recorded time passes.
            if (Normalize(query).Contains("became")) regulars = regulars.Where(x => journey.People[x.ViewerId].BecameRegularAt is { } stamp && (intent.Period?.Contains(stamp) ?? true)).ToArray();
            if (intent.CountOnly) return Totals("Regulars", [("Regulars", regulars.Count.ToString("N0"))]);
            return Rows(regulars.Select(x => new CommunityAnswerPerson(x.ViewerId, x.DisplayName, x.Username, x.PresenceLabel)), $"{rangeLabel} · Regular means at least 5 of the latest 20 completed LIVEs");
        }
        if (intent.Metric == CommunityQueryMetric.LongTimeReturns)
        {
            // Every observation in the window with a gap of 30 or more days is listed newest
            // first. Rows then keeps each viewer's newest long return.
            var rows = selected.SelectMany(s => s.People).Where(p => p.DaysSincePreviousActivity >= 30)
                .OrderByDescending(p => p.ObservedAt).Select(p => Ev(p.ViewerId, $"Returned after {p.DaysSincePreviousActivity} days on {p.ObservedAt.ToLocalTime():MMM d, yyyy}"));
            return Rows(rows, rangeLabel);
        }
        if (intent.Metric == CommunityQueryMetric.ComebackRateByLiveType)
        {
            // Each live type's sessions are narrowed to the period when there is one, types
            // without a rate are dropped, and the highest rate comes first.
            var qualifying = LiveInsights.Build(history, now).Select(x => new LiveInsightType(x.Label, x.Sessions.Where(s => intent.Period?.Contains(s.At) ?? true).ToArray())).Where(x => x.Rate is not null).OrderByDescending(x => x.Rate).ToArray();
            if (qualifying.Length == 0) return CommunityAnswer.Insufficient("This needs labeled LIVEs with at least 5 later completed LIVEs and no recorded connection gap in the comparison window.");
            var top = qualifying[0];
            // Only the best type is reported, with its rate, eligible LIVE count, newcomer count
            // and returns.
            return new CommunityAnswer(true, top.Label, "Highest observed comeback rate among mature labeled LIVEs. This is an association, not proof of cause.", [], new Dictionary<string, string>{["5 LIVE comeback rate"]=top.RateLabel,["Eligible LIVEs"]=top.EligibleLives.ToString("N0"),["New people"]=top.NewPeople.ToString("N0"),["Came back"]=top.Returned.ToString("N0")});
        }
        return CommunityAnswer.Unsupported;
    }
    /// <summary>
    /// Patterns are tried in order and the first match decides. "who came back after 30 days"
    /// becomes LongTimeReturns because that check precedes CameBack, and "how many comments did abc
    /// send" becomes Comments before any "how many" check.
    /// </summary>
    static CommunityQueryMetric Metric(string q)
    {
        if (Regex.IsMatch(q, @"\b(watch(?:ed)?(?: me)? (?:the )?(?:most|longest)|watch time|hours watched|minutes watched)\b")) return CommunityQueryMetric.WatchTime;
        if (Regex.IsMatch(q, @"\b(comment(?:ed|s|ing|ers?)?|chat(?:ted|s|ting)?|messages?|talk(?:ed|s|ing)?|chatter)\b")) return CommunityQueryMetric.Comments;
        if (Regex.IsMatch(q, @"\b(?:shares?|shared)\b")) return CommunityQueryMetric.Shares;
        if (Regex.IsMatch(q, @"\b(?:gifts?|gifted|gifters?)\b")) return CommunityQueryMetric.Gifts;
        if (Regex.IsMatch(q, @"\b(?:follows?|followed)\b")) return CommunityQueryMetric.Follows;
        if (Regex.IsMatch(q, @"\b(?:subs?|subscriptions?|subscribed)\b")) return CommunityQueryMetric.Subscriptions;
        if (Regex.IsMatch(q, @"\b(?:treasure chests?|chests?)\b")) return CommunityQueryMetric.TreasureChests;
        if (Regex.IsMatch(q, @"\b(?:joins?|joined)\b")) return CommunityQueryMetric.Joins;
        // A comeback-by-type question needs both a live/stream type phrase and a return word.
        if (Regex.IsMatch(q, @"\b(live|stream) types?\b") && Regex.IsMatch(q, @"\b(comeback|come back|came back|return)\b")) return CommunityQueryMetric.ComebackRateByLiveType;
        if (Regex.IsMatch(q, @"\bfirst seen\b|\bfirst (?:here|appear)|\bwhen did .* first\b")) return CommunityQueryMetric.FirstSeen;
        if (Regex.IsMatch(q, @"\blast seen\b|\blast (?:here|appear)|\bwhen was .* last\b|\bwhen was (?:the )?last live .* was in\b")) return CommunityQueryMetric.LastSeen;
        if (Regex.IsMatch(q, @"\bhow many (?:lives?|streams?) (?:has|did)\b|\bhow many (?:lives?|streams?) has .* been in\b")) return CommunityQueryMetric.SessionCount;
        if (Regex.IsMatch(q, @"\blong[ -]?time returns?|\bafter (?:more than )?\d+ days\b")) return CommunityQueryMetric.LongTimeReturns;
        if (Regex.IsMatch(q, @"\bregulars?\b|\bloyal viewers?\b|\bcomes? around a lot\b|\bcoming a regular\b")) return CommunityQueryMetric.Regulars;
        if (Regex.IsMatch(q, @"\b(came back|come back|comeback|returned|newcomers? returned)\b")) return CommunityQueryMetric.CameBack;
        if (Regex.IsMatch(q, @"\b(returning viewers?|repeat viewers?|seen before|been here before)\b")) return CommunityQueryMetric.SeenBefore;
        if (Regex.IsMatch(q, @"\b(new viewers?|new people|first timers?|who (?:was|were|is|are|'s) new)\b")) return CommunityQueryMetric.NewPeople;
        if (Regex.IsMatch(q, @"\b(attendance|appearances?|shows? up|showing up|comes? around|most (?:lives?|streams?)|been in (?:the )?most (?:lives?|streams?)|top people by streams|was in (?:my|the) last|been in \d+ of (?:my|the) last)\b")) return CommunityQueryMetric.Appearances;
        return CommunityQueryMetric.None;
    }
    /// <summary>
    /// Only some metrics have person patterns; any other metric yields no person even if a name is
    /// present.
    /// </summary>
    static string? ParsePerson(string q, CommunityQueryMetric metric)
    {
        string[] patterns = metric switch
        {
            CommunityQueryMetric.FirstSeen => [@"when (?:did|was)\s+@?(.+?)\s+(?:first|first seen)\b", @"first seen\s+(?:for\s+)?@?(.+)$"],
            CommunityQueryMetric.LastSeen => [@"when was (?:the )?last live\s+@?(.+?)\s+was in\b", @"when was\s+@?(.+?)\s+last\b", @"when did\s+@?(.+?)\s+last\b", @"last seen\s+(?:for\s+)?@?(.+)$"],
            CommunityQueryMetric.SessionCount => [@"how many (?:lives?|streams?) has\s+@?(.+?)\s+been in\b", @"how many (?:lives?|streams?) did\s+@?(.+?)\s+(?:attend|appear in)\b"],
            CommunityQueryMetric.Comments => [@"how many (?:comments?|messages?) did\s+@?(.+?)\s+(?:send|make|post|write)\b"],
            CommunityQueryMetric.Shares => [@"how many shares? did\s+@?(.+?)\s+(?:send|make|post)\b", @"how many shares? (?:has|have)\s+@?(.+?)\s+(?:sent|made|posted)\b"],
            CommunityQueryMetric.Gifts => [@"how many gifts? did\s+@?(.+?)\s+(?:send|give)\b", @"how many gifts? (?:has|have)\s+@?(.+?)\s+(?:sent|given)\b"],
            _ => []
        };
        // The first pattern that matches wins. The lazy capture stops at the next keyword and a
        // leading '@' is removed, so "when did @abc first" gives "abc".
        foreach (var m in patterns.Select(p => Regex.Match(q, p)).Where(m => m.Success))
            return m.Groups[1].Value.Trim().TrimStart('@');
        return null;
    }
    /// <summary>
    /// A name matches, ignoring case, a display name, a username with any leading '@' ignored, or
    /// any alias. Several viewers can match, and none matching yields an empty sequence.
    /// </summary>
    static IEnumerable<Guid> ResolvePeople(string name, IReadOnlyDictionary<Guid, LiveRecapPerson> people, IReadOnlyDictionary<Guid, string[]> aliases)
        => people.Where(pair => pair.Value.DisplayName.Equals(name, StringComparison.OrdinalIgnoreCase)
            || pair.Value.Username.TrimStart('@').Equals(name.TrimStart('@'), StringComparison.OrdinalIgnoreCase)
            || (aliases.TryGetValue(pair.Key, out var values) && values.Any(x => x.TrimStart('@').Equals(name.TrimStart('@'), StringComparison.OrdinalIgnoreCase)))).Select(x => x.Key);
    /// <summary>
    /// The text is lower-cased with invariant rules, curly apostrophes become straight ones, and
    /// trailing ?, . and ! are removed, so patterns can use plain lower-case forms.
    /// </summary>
    static string Normalize(string question) => question.Trim().ToLowerInvariant().Replace('’', '\'').TrimEnd('?', '.', '!');
    public static CommunityPeriod? ParsePeriod(string question, DateTimeOffset now, TimeZoneInfo zone)
    {
        var q = Normalize(question);
        // Turns a wall-clock time in the given zone into a UTC-based offset, so period bounds
        // follow the zone's local midnight.
        DateTimeOffset To(DateTime value) => new(TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(value, DateTimeKind.Unspecified), zone));
        var localNow = TimeZoneInfo.ConvertTime(now, zone).DateTime;
        // "last N days" is a rolling window from now back N days, accepted only for N from 1 to
        // 3660; other values return null.
        var lastDays = Regex.Match(q, @"\blast (\d+) days\b");
        if (lastDays.Success)
            return int.TryParse(lastDays.Groups[1].Value, out var days) && days is >= 1 and <= 3660 ? new CommunityPeriod(now.AddDays(-days), now.AddTicks(1), $"Last {days} days") : null;

        DateTime start, end; string label;
        // Keywords are checked in order and the first match wins; "last night" is treated the same
        // as yesterday.
        if (q.Contains("today")) { start = localNow.Date; end = localNow.Date.AddDays(1); label = "Today"; }
        else if (q.Contains("last night") || q.Contains("yesterday")) { start = localNow.Date.AddDays(-1); end = localNow.Date; label = "Yesterday"; }
        else if (q.Contains("last week") || q.Contains("this week"))
        {
            // Weeks start on Monday. On a Wednesday (DayOfWeek 3) this goes back (7+3-1)%7 = 2
            // days; on a Sunday (0) it goes back 6.
            start = localNow.Date.AddDays(-((7 + (int)localNow.DayOfWeek - (int)DayOfWeek.Monday) % 7));
            // Last week runs from the previous Monday up to this Monday; this week runs up to the
            // end of today.
            if (q.Contains("last week")) { end = start; start = start.AddDays(-7); label = "Last week"; } else { end = localNow.Date.AddDays(1); label = "This week"; }
        }
        else if (q.Contains("last month") || q.Contains("this month"))
        {
            start = new DateTime(localNow.Year, localNow.Month, 1);
            // Last month's label uses the month name formatted with the current culture, e.g. the
            // previous calendar month and its year.
            if (q.Contains("last month")) { end = start; start = start.AddMonths(-1); label = start.ToString("MMMM yyyy"); } else { end = start.AddMonths(1); label = "This month"; }
        }
        else
        {
            // Finds the first English month name that appears as a whole word; 0 means none was
            // named.
            int month = Enumerable.Range(1, 12).FirstOrDefault(m => Regex.IsMatch(q, @"\b" + CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(m).ToLowerInvariant() + @"\b"));
            // With no period words, future or relative phrasing returns null and Answer reports
            // unsupported; anything else covers all recorded history.
            if (month == 0) return Regex.IsMatch(q, @"\b(next|tomorrow|weeks ago|months ago|next year|years?)\b") ? null : new(DateTimeOffset.MinValue, now.AddTicks(1), "All recorded history");
            var yearMatch = Regex.Match(q, @"\b(\d{4})\b");
            // Any four-digit number is taken as the year. Otherwise the most recent past
            // occurrence is used, so asking about November in March uses last year.
            int year = yearMatch.Success ? int.Parse(yearMatch.Value) : localNow.Year - (month > localNow.Month ? 1 : 0);
            // Keeping the year between 1900 and 9998 keeps the month arithmetic below within
            // DateTime's range.
            if (year is < 1900 or > 9998) return null;
            start = new DateTime(year, month, 1); end = start.AddMonths(1); label = start.ToString("MMMM yyyy");
        }
        // Both bounds are local times in the zone, converted to UTC offsets.
        return new(To(start), To(end), label);
    }
}
