namespace Beacon.Core;

/// <summary>
/// The plain-language preference labels a streamer sees. The underlying memory
/// categories are an internal fact about how Beacon stores information; the streamer
/// thinks in terms of these.
/// </summary>
public static class LiveInformationCategories
{
    /// <summary>
    /// Groups the many stored memory categories into the fewer labels a streamer sees. Categories
    /// not listed fall under Other. No memory category maps to Reminders.
    /// </summary>
    public static LiveInformationCategory For(MemoryCategory category)
    {
        return category switch
        {
            MemoryCategory.Milestones or MemoryCategory.UpcomingEvents or MemoryCategory.Birthday
                or MemoryCategory.Travel => LiveInformationCategory.ImportantDates,
            MemoryCategory.Pets => LiveInformationCategory.Pets,
            MemoryCategory.Work or MemoryCategory.Education => LiveInformationCategory.WorkAndSchool,
            MemoryCategory.Hobbies or MemoryCategory.Preferences or MemoryCategory.Activity => LiveInformationCategory.Hobbies,
            MemoryCategory.Family or MemoryCategory.Relationship or MemoryCategory.Friends => LiveInformationCategory.Family,
            MemoryCategory.Goals => LiveInformationCategory.Goals,
            MemoryCategory.BroadLocation => LiveInformationCategory.Location,
            _ => LiveInformationCategory.Other
        };
    }

    public static string Label(LiveInformationCategory category)
    {
        return category switch
        {
            LiveInformationCategory.Reminders => "Follow-ups",
            LiveInformationCategory.ImportantDates => "Birthdays and important dates",
            LiveInformationCategory.Pets => "Pets",
            LiveInformationCategory.WorkAndSchool => "Work and school",
            LiveInformationCategory.Hobbies => "Hobbies and interests",
            LiveInformationCategory.Family => "Family",
            LiveInformationCategory.Goals => "Goals and plans",
            LiveInformationCategory.Location => "Where they're from",
            _ => "Anything else you've approved"
        };
    }

    public static string Description(LiveInformationCategory category)
    {
        return category switch
        {
            LiveInformationCategory.Reminders => "Things you asked to be reminded to follow up on",
            LiveInformationCategory.ImportantDates => "Birthdays, anniversaries, and dates they mentioned",
            LiveInformationCategory.Pets => "Their pets' names and details",
            LiveInformationCategory.WorkAndSchool => "Jobs, studies, interviews, shifts",
            LiveInformationCategory.Hobbies => "Games, music, what they're into",
            LiveInformationCategory.Family => "Partners, children, relatives",
            LiveInformationCategory.Goals => "What they're working towards",
            LiveInformationCategory.Location => "Country or region only, never an address",
            _ => "Approved memories that don't fit the groups above"
        };
    }

    /// <summary>Every label a streamer can see, in the order they should appear.</summary>
    public static IReadOnlyList<LiveInformationCategory> All { get; } = Enum.GetValues<LiveInformationCategory>();
}

public sealed class LiveInformationPreferences
{
    public Dictionary<LiveInformationCategory, LivePreference> Values { get; set; } = [];

    public static LivePreference DefaultFor(LiveInformationCategory category)
    {
        return category switch
        {
            // Follow-ups and important dates start emphasised; everything else
            // starts normal.
            LiveInformationCategory.Reminders => LivePreference.Priority,
            LiveInformationCategory.ImportantDates => LivePreference.Priority,
            _ => LivePreference.Normal
        };
    }

    public LivePreference For(LiveInformationCategory category)
    {
        // A category with no stored value uses its default, so an empty dictionary already gives
        // full default behaviour.
        return Values.TryGetValue(category, out var value) ? value : DefaultFor(category);
    }

    /// <summary>Convenience for code that works directly with memories, which are stored by category.</summary>
    public LivePreference ForMemory(MemoryCategory category)
    {
        return For(LiveInformationCategories.For(category));
    }

    public void Set(LiveInformationCategory category, LivePreference preference)
    {
        Values[category] = preference;
    }

    public bool AllowsAutomaticSurfacing(LiveInformationCategory category)
    {
        return For(category) != LivePreference.Off;
    }

    public bool AllowsAutomaticSurfacing(MemoryCategory category)
    {
        return ForMemory(category) != LivePreference.Off;
    }
}

public static class LiveSurfacing
{
    /// <summary>
    /// Shareable memories that are marked to surface live and whose category is not
    /// switched off. An empty result is a valid answer.
    /// </summary>
    public static IReadOnlyList<ViewerMemory> Eligible(ViewerProfile viewer, LiveInformationPreferences preferences, DateTimeOffset now)
        => Eligible(MemoryVisibility.Shareable(viewer, now), preferences);

    public static IReadOnlyList<ViewerMemory> Eligible(IEnumerable<ViewerMemory> shareable, LiveInformationPreferences preferences)
    {
        return shareable
            .Where(x => x.SurfaceLive)
            .Where(x => preferences.AllowsAutomaticSurfacing(x.Category))
            .ToList();
    }

    /// <summary>
    /// Whether the memory's occurrence or follow-up date lies before today in the
    /// given time zone.
    /// </summary>
    public static bool DateHasPassed(ViewerMemory memory, DateTimeOffset now, TimeZoneInfo? zone = null)
    {
        // Passed or ended occurrences take precedence. A follow-up date is checked only when the
        // memory has no occurrence.
        var today = MemoryTemporal.TodayIn(now, zone);
        if (memory.Occurrence is { } occurrence)
        {
            var relevance = MemoryTemporal.StateOf(occurrence, today).Relevance;
            return relevance is TemporalRelevance.FollowUp or TemporalRelevance.Historical;
        }

        if (memory.FollowUpAt is { } follow)
        {
            // Takes the calendar date of the follow-up's own offset, not the given zone, and
            // compares it with today in the zone.
            return DateOnly.FromDateTime(follow.DateTime) < today;
        }

        return false;
    }

    /// <summary>
    /// The bands a card can occupy. Lower is more urgent.
    /// </summary>
    public enum SurfacingTier
    {
        /// <summary>A follow-up the streamer asked for, due now or recently.</summary>
        ActionableNow = 0,
        /// <summary>Something with a date that lands within the next week.</summary>
        Imminent = 1,
        /// <summary>Something with a date within the next fortnight.</summary>
        Upcoming = 2,
        /// <summary>
        /// Undated information the streamer has marked as a priority - matters on
        /// stream, but there is no date on it to be urgent about.
        /// </summary>
        PriorityCategory = 3,
        /// <summary>Anything with nothing topical about it.</summary>
        Evergreen = 4
    }

    /// <summary>
    /// How close a date has to be before it earns the streamer's attention. These are
    /// deliberately modest: a card that is emphatic about something six months away is
    /// the streamer-hostile behaviour this whole feature is meant to avoid.
    /// </summary>
    public static readonly TimeSpan ImminentWindow = TimeSpan.FromDays(7);
    /// <summary>
    /// Fourteen days. A future occurrence starting within this many days is ranked as Upcoming.
    /// </summary>
    public static readonly TimeSpan UpcomingWindow = TimeSpan.FromDays(14);
    /// <summary>
    /// Seven days. An overdue follow-up stays actionable for this long after it falls due, then
    /// drops to Evergreen.
    /// </summary>
    public static readonly TimeSpan FollowUpWindow = TimeSpan.FromDays(7);

    public static SurfacingTier TierOf(ViewerMemory memory, LiveInformationPreferences preferences, DateTimeOffset now)
        => TierOf(memory, preferences, now, null);

    public static SurfacingTier TierOf(ViewerMemory memory, LiveInformationPreferences preferences, DateTimeOffset now, TimeZoneInfo? zone)
    {
        // A dismissed occurrence loses its date-based emphasis until the dismissal lapses.
        if (IsEmphasisDismissed(memory, now))
        {
            return UndatedTier(memory, preferences);
        }

        var dated = false;
        var best = SurfacingTier.Evergreen;

        // Date relevance only ever improves the tier. The occurrence and the follow-up each give a
        // tier, and the more urgent of the two is kept.
        if (MemoryTemporal.StateOf(memory, now, zone) is { } state)
        {
            dated = true;
            var tier = state.Relevance switch
            {
                TemporalRelevance.Today => SurfacingTier.ActionableNow,
                TemporalRelevance.ThisWeek or TemporalRelevance.Tomorrow => SurfacingTier.Imminent,
                TemporalRelevance.FollowUp => SurfacingTier.Upcoming,
                TemporalRelevance.Future when state.DaysUntilStart <= UpcomingWindow.TotalDays => SurfacingTier.Upcoming,
                _ => SurfacingTier.Evergreen
            };
            best = tier;
        }

        if (memory.FollowUpAt is { } due)
        {
            dated = true;
            // For example, a follow-up due in 10 days is Upcoming, in 3 days Imminent, and 2 days
            // overdue is ActionableNow.
            var gap = due - now;
            var tier = due <= now
                ? (now - due <= FollowUpWindow ? SurfacingTier.ActionableNow : SurfacingTier.Evergreen)
                : gap <= ImminentWindow ? SurfacingTier.Imminent
                : gap <= UpcomingWindow ? SurfacingTier.Upcoming
                : SurfacingTier.Evergreen;
            if (tier < best)
            {
                best = tier;
            }
        }

        // A dated memory whose dates are all out of range stays Evergreen. The category priority
        // is applied only to memories with no date at all.
        return dated ? best : UndatedTier(memory, preferences);
    }

    private static bool IsEmphasisDismissed(ViewerMemory memory, DateTimeOffset now)
        => memory.Occurrence is { EmphasisDismissedUntil: { } until } && until > now;

    private static SurfacingTier UndatedTier(ViewerMemory memory, LiveInformationPreferences preferences)
    {
        // Undated memories still surface when their category is a priority - your pet's
        // name does not need a date - but always behind anything actually time-bound.
        return preferences.ForMemory(memory.Category) == LivePreference.Priority
            ? SurfacingTier.PriorityCategory
            : SurfacingTier.Evergreen;
    }

    /// <summary>
    /// Orders eligible memories into the bands, most urgent first.
    ///
    /// Within a band nearer-dated information comes first, and the rest falls back to
    /// most recently touched.
    /// </summary>
    public static IReadOnlyList<ViewerMemory> Rank(IEnumerable<ViewerMemory> eligible, LiveInformationPreferences preferences, DateTimeOffset now, TimeZoneInfo? zone = null)
    {
        // The final ordering by Id makes the sort total, so ties come out in the same order every
        // time.
        return eligible
            .Select(x => (Memory: x, Tier: TierOf(x, preferences, now, zone)))
            .OrderBy(x => (int)x.Tier)
            // Dated inside an undated band would be meaningless, so this is only
            // consulted where it is.
            .ThenBy(x => x.Tier <= SurfacingTier.Upcoming ? SortDate(x.Memory, now, zone) : DateTimeOffset.MaxValue)
            .ThenByDescending(x => x.Memory.LastUpdatedAt)
            .ThenBy(x => x.Memory.Id)
            .Select(x => x.Memory)
            .ToList();
    }

    private static DateTimeOffset SortDate(ViewerMemory memory, DateTimeOffset now, TimeZoneInfo? zone)
    {
        // The occurrence start is read as midnight UTC. The earlier of it and the follow-up
        // decides the order, and a missing date sorts last.
        var occurred = MemoryTemporal.StateOf(memory, now, zone) is { } state
            ? new DateTimeOffset(state.StartsOn.ToDateTime(TimeOnly.MinValue), TimeSpan.Zero)
            : DateTimeOffset.MaxValue;
        var follow = memory.FollowUpAt ?? DateTimeOffset.MaxValue;
        return occurred <= follow ? occurred : follow;
    }

    public static IReadOnlyList<ViewerMemory> EligibleAndRanked(ViewerProfile viewer, LiveInformationPreferences preferences, DateTimeOffset now, TimeZoneInfo? zone = null)
        => Rank(Eligible(viewer, preferences, now), preferences, now, zone);
}
