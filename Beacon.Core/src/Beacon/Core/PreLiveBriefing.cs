namespace Beacon.Core;

/// <summary>
/// What is worth glancing at before the stream goes live.
///
/// A screen of everyone a creator knows is not a briefing, it is a viewer list
/// with different styling, so each band here is kept to a few rows.
/// </summary>
public static class PreLiveBriefing
{
    /// <summary>Fewer things beats a fuller box.</summary>
    public const int PreLiveItemLimit = 5;

    /// <summary>How quiet a viewer has to have been before it is worth noticing.</summary>
    public const int CheckInAfterDays = 30;

    /// <summary>
    /// Caps the check-in band, which is ordered longest absence first, so only the quietest few are
    /// shown.
    /// </summary>
    public const int CheckInLimit = 3;

    /// <summary>
    /// How far ahead counts as "soon" for a reminder or a follow-up.
    /// </summary>
    public static readonly TimeSpan UpcomingWindow = TimeSpan.FromHours(24);

    /// <summary>
    /// Merges due reminders, dated occasions and follow-up times into one list. Rows are grouped by
    /// band (0 today, 1 tomorrow, 2 later) and sorted by time within a band. A dated occasion's
    /// time is a day number and a reminder's is UTC ticks, so they only share a band's order, not a
    /// scale.
    /// </summary>
    public static IReadOnlyList<BriefingLine> ComingUp(
        IEnumerable<ViewerProfile> viewers,
        DateTimeOffset now,
        int limit = 6,
        TimeZoneInfo? zone = null)
    {
        // Reminders and memory follow-ups must fall between now and 24 hours ahead. Dated
        // occasions are not held to this window and can reach the rest of the week.
        var horizon = now + UpcomingWindow;
        var items = new List<(int Band, long When, BriefingLine Line)>();

        foreach (var viewer in viewers)
        {
            // Reminders without a due time never appear here.
            foreach (var reminder in viewer.Reminders.Where(r => r.DueAt is not null && !r.IsResolved))
            {
                var due = reminder.DueAt!.Value;

                // Both ends are inclusive, so something due exactly now still shows.
                if (!IsUpcoming(due, now, horizon))
                {
                    continue;
                }

                items.Add((
                    Band: BandOf(due, now),
                    When: due.UtcTicks,
                    Line: new BriefingLine(viewer.DisplayName, reminder.Text.Trim(), null, Describe(due, now))));
            }

            // Only memories that may be shared at this moment and are marked for live surfaces are
            // considered.
            foreach (var memory in MemoryVisibility.Shareable(viewer, now).Where(m => m.SurfaceLive))
            {
                // A memory with occurrence data is placed by its occasion:
                // today, tomorrow or this week each have their own band.
                if (memory.Occurrence is not null)
                {
                    var state = MemoryTemporal.StateOf(memory, now, zone);
                    // A dated memory with no current state is dropped outright, even if it also
                    // has a follow-up time.
                    if (state is null)
                    {
                        continue;
                    }

                    var bandOfState = BandOf(state.Value.Relevance);
                    if (bandOfState is { } band)
                    {
                        items.Add((
                            Band: band,
                            When: state.Value.StartsOn.DayNumber,
                            Line: new BriefingLine(viewer.DisplayName, memory.Summary.Trim(), null, Describe(state.Value), memory.Id, viewer.Id)));

                        // A memory placed by its occasion is not also listed by its follow-up
                        // time, so it never appears twice.
                        continue;
                    }

                    // An occasion that has passed and wants a follow-up belongs
                    // to "worth asking about", not to what is coming up.
                    if (state.Value.Relevance == TemporalRelevance.FollowUp)
                    {
                        continue;
                    }
                }

                // Memories with an occurrence that is neither upcoming nor a follow-up fall
                // through to here and are treated like undated ones.
                var when = memory.FollowUpAt;
                if (when is null)
                {
                    continue;
                }

                var due = when.Value;

                if (!IsUpcoming(due, now, horizon))
                {
                    continue;
                }

                items.Add((
                    Band: BandOf(due, now),
                    When: due.UtcTicks,
                    Line: new BriefingLine(viewer.DisplayName, memory.Summary.Trim(), null, Describe(due, now), memory.Id, viewer.Id)));
            }
        }

        // The band groups first, and within a band the sooner one comes first,
        // so what the headings promise is actually what they hold.
        return items
            .OrderBy(x => x.Band)
            .ThenBy(x => x.When)
            .Take(limit)
            .Select(x => x.Line)
            .ToList();
    }

    private static bool IsUpcoming(DateTimeOffset when, DateTimeOffset now, DateTimeOffset horizon)
        => when >= now && when <= horizon;

    /// <summary>
    /// Only today, tomorrow and this week map to a band. Anything else returns null, so the caller
    /// decides.
    /// </summary>
    private static int? BandOf(TemporalRelevance relevance) => relevance switch
    {
        TemporalRelevance.Today => 0,
        TemporalRelevance.Tomorrow => 1,
        TemporalRelevance.ThisWeek => 2,
        _ => null,
    };

    /// <summary>
    /// What is worth raising the next time this person is here.
    ///
    /// "Coming up" asks what is next. This asks about a dated occasion that
    /// has already passed and still wants a follow-up, most recent first.
    /// </summary>
    public static IReadOnlyList<BriefingLine> WorthAskingAbout(
        IEnumerable<ViewerProfile> viewers,
        DateTimeOffset now,
        int limit = 6,
        TimeZoneInfo? zone = null)
    {
        // Day counts use the given zone, the same one MemoryTemporal uses to decide the follow-up
        // state.
        var today = MemoryTemporal.TodayIn(now, zone);
        var items = new List<(int DaysAgo, BriefingLine Line)>();

        foreach (var viewer in viewers)
        {
            foreach (var memory in MemoryVisibility.Shareable(viewer, now).Where(m => m.SurfaceLive))
            {
                // Only dated memories count here. An occasion that has not
                // happened yet is owned by "Coming up".
                if (memory.Occurrence is not null)
                {
                    var state = MemoryTemporal.StateOf(memory, now, zone);
                    if (state is not null && state.Value.Relevance == TemporalRelevance.FollowUp)
                    {
                        // The days are measured from the end of the span rather
                        // than from its first day.
                        var daysAgo = today.DayNumber - state.Value.EndsOn.DayNumber;

                        items.Add((
                            DaysAgo: daysAgo,
                            Line: new BriefingLine(
                                viewer.DisplayName,
                                memory.Summary.Trim(),
                                null,
                                DescribePassed(daysAgo, state.Value.EndsOn),
                                memory.Id,
                                viewer.Id)));
                    }
                }
            }
        }

        // Fewest days ago first. Ties keep the order the viewers were enumerated in.
        return items
            .OrderBy(x => x.DaysAgo)
            .Take(limit)
            .Select(x => x.Line)
            .ToList();
    }

    /// <summary>
    /// Both pre-live bands under one shared limit. When anything is worth
    /// asking about, "Coming up" leaves one row for it.
    /// </summary>
    public static (IReadOnlyList<BriefingLine> ComingUp, IReadOnlyList<BriefingLine> AskAbout) BeforeYouGoLive(
        IEnumerable<ViewerProfile> viewers,
        DateTimeOffset now,
        int limit = PreLiveItemLimit,
        TimeZoneInfo? zone = null)
    {
        // Materialised once, because both bands enumerate the viewers and a lazy sequence would
        // otherwise run twice.
        var pool = viewers as IReadOnlyCollection<ViewerProfile> ?? viewers.ToList();

        var askAbout = WorthAskingAbout(pool, now, limit, zone);
        // With limit 5 and anything to ask about, "Coming up" gets at most 4 rows. The reserved
        // row is only a minimum: "Ask about" gets whatever "Coming up" leaves.
        var comingUp = ComingUp(pool, now, Math.Max(0, limit - (askAbout.Count > 0 ? 1 : 0)), zone);

        // Example: limit 5 and 2 coming-up rows leave up to 3 ask-about rows. Math.Max keeps Take
        // from receiving a negative count.
        return (comingUp, askAbout.Take(Math.Max(0, limit - comingUp.Count)).ToList());
    }

    /// <summary>
    /// At 1 day ago or less, "Yesterday" is shown. WorthAskingAbout does not let a day count of 0
    /// or below reach here.
    /// </summary>
    private static string DescribePassed(int daysAgo, DateOnly day)
        // The exact weekday rather than a rounded phrase; "Yesterday" for the
        // day before.
        => daysAgo > 1 ? day.DayOfWeek.ToString() : "Yesterday";

    /// <summary>
    /// Uses the machine's local time zone, not the zone parameter, so reminder bands can disagree
    /// with occasion bands when the two zones differ.
    /// </summary>
    private static int BandOf(DateTimeOffset when, DateTimeOffset now)
    {
        // Anything past tomorrow is band 2. Callers only pass times within the next 24 hours.
        var whenDay = when.ToLocalTime().Date;
        var today = now.ToLocalTime().Date;

        if (whenDay == today)
        {
            return 0;
        }

        return whenDay == today.AddDays(1) ? 1 : 2;
    }

    /// <summary>
    /// The band heading for a dated memory. A single day later this week is
    /// named by its weekday; a span of several days reads "This week".
    /// </summary>
    private static string Describe(MemoryTemporalState state) => state.Relevance switch
    {
        TemporalRelevance.Today => "Today",
        TemporalRelevance.Tomorrow => "Tomorrow",
        TemporalRelevance.FollowUp => "Follow up",
        _ => state.StartsOn == state.EndsOn
            ? state.StartsOn.DayOfWeek.ToString()
            : "This week",
    };

    private static string Describe(DateTimeOffset when, DateTimeOffset now)
    {
        var whenDay = when.ToLocalTime().Date;
        var today = now.ToLocalTime().Date;

        if (whenDay == today)
        {
            return "Later today";
        }

        if (whenDay == today.AddDays(1))
        {
            return "Tomorrow";
        }

        // Reached only when the time is neither today nor tomorrow in local time, which a 24-hour
        // window rarely allows.
        return when.ToLocalTime().ToString("MMM d");
    }

    // ==========================================================
    //  Since last stream
    // ==========================================================

    /// <summary>
    /// What changed since the last time this creator was on air: memories
    /// approved and follow-ups added since then.
    /// </summary>
    public static IReadOnlyList<BriefingLine> SinceLastStream(
        IEnumerable<ViewerProfile> viewers,
        DateTimeOffset? lastStreamEndedAt,
        DateTimeOffset now)
    {
        // With no previous stream there is nothing to compare against, so the column is empty
        // rather than counting everything.
        if (lastStreamEndedAt is not { } since)
        {
            return Array.Empty<BriefingLine>();
        }

        var all = viewers.ToList();

        // Both comparisons are strict, so anything stamped exactly at the end of the last stream
        // is not counted as new.
        var memories = all.SelectMany(x => x.Memories).Count(x => !x.IsArchived && x.ApprovedAt > since);
        var followUps = all.SelectMany(x => x.Reminders).Count(x => !x.IsResolved && x.CreatedAt > since);

        var lines = new List<BriefingLine>();

        if (memories > 0)
        {
            lines.Add(new BriefingLine(
                $"{memories} new {(memories == 1 ? "memory" : "memories")} saved",
                "Approved since your last stream"));
        }

        if (followUps > 0)
        {
            lines.Add(new BriefingLine(
                $"{followUps} new follow-{(followUps == 1 ? "up" : "ups")}",
                "Added since your last stream"));
        }

        return lines;
    }

    // ==========================================================
    //  Check in with
    // ==========================================================

    /// <summary>
    /// The quiet half of the community: people with saved context who used to
    /// turn up and have not been seen for a while.
    /// </summary>
    public static IReadOnlyList<BriefingLine> CheckInWith(
        IEnumerable<ViewerProfile> viewers,
        IReadOnlySet<Guid> withCreatorContext,
        DateTimeOffset now,
        int limit = CheckInLimit,
        TimeZoneInfo? zone = null)
    {
        // A viewer counts as away only after 30 or more calendar days in this zone. Example: last
        // seen on the 1st, today the 31st, is exactly 30 days.
        var today = MemoryTemporal.TodayIn(now, zone);

        // The longest gaps first, because that is who has been absent
        // longest and is therefore furthest from anyone else reaching out.
        //
        // The distance is measured in calendar days, the same unit the
        // ask-about rows use.
        var lapsed = viewers
            .Where(x => ViewerActivity.HasSavedContext(x, withCreatorContext))
            .Select(x => new { Viewer = x, DaysAway = today.DayNumber - MemoryTemporal.TodayIn(x.LastSeenAt, zone).DayNumber })
            .Where(x => x.DaysAway >= CheckInAfterDays)
            .OrderByDescending(x => x.DaysAway)
            .ThenBy(x => x.Viewer.DisplayName, StringComparer.OrdinalIgnoreCase)
            .Take(Math.Max(0, limit));

        return lapsed
            .Select(x => new BriefingLine(
                $"Haven't seen {Name(x.Viewer)} in {x.DaysAway} days",
                "Not here, at least. If they stop by, maybe check in."))
            .ToList();
    }

    private static string Name(ViewerProfile viewer)
        => string.IsNullOrWhiteSpace(viewer.Nickname) ? viewer.DisplayName : viewer.Nickname.Trim();

    /// <summary>
    /// The heading for the since-last-stream column. It names the creator's
    /// last stream rather than a fixed span of days.
    /// </summary>
    public static string DescribeLastStream(DateTimeOffset? lastStreamEndedAt, DateTimeOffset now)
    {
        // Null means no recorded stream, which is treated as the first.
        if (lastStreamEndedAt is not { } since)
        {
            return "This looks like your first stream with WelriTia.";
        }

        var away = now - since;

        if (away < TimeSpan.FromHours(1))
        {
            return "Since your last stream, a few minutes ago";
        }

        if (away < TimeSpan.FromDays(1))
        {
            // Hours are truncated, so 1h59m reads "1h ago".
            return $"Since your last stream, {(int)away.TotalHours}h ago";
        }

        // From 30 days on, the exact date replaces a day count.
        return away < TimeSpan.FromDays(30)
            ? $"Since your last stream, {(int)away.TotalDays} {((int)away.TotalDays == 1 ? "day" : "days")} ago"
            : $"Since your last stream, {since.ToLocalTime():MMM d}";
    }
}
