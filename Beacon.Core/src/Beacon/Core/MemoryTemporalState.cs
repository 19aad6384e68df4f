/*
 * Turns a memory's occurrence into a dated relevance state for a given moment. The viewer-level
 * StateOf returns null for a memory with no occurrence or with emphasis dismissed beyond now.
 * Otherwise it converts now to a calendar day in the given or local zone. The occurrence-level
 * StateOf then asks TemporalResolver for the projected dates and the relevance.
 */
namespace Beacon.Core;

public readonly record struct MemoryTemporalState(
    TemporalRelevance Relevance,
    DateOnly StartsOn,
    DateOnly EndsOn,
    int DaysUntilStart)
{
    public string? Label => Relevance switch
    {
        TemporalRelevance.Today => "TODAY",
        TemporalRelevance.Tomorrow => "TOMORROW",
        TemporalRelevance.ThisWeek => "THIS WEEK",
        TemporalRelevance.FollowUp => "FOLLOW UP",
        _ => null
    };
}

public static class MemoryTemporal
{
    public static MemoryTemporalState? StateOf(ViewerMemory memory, DateTimeOffset now, TimeZoneInfo? zone = null)
    {
        var occurrence = memory.Occurrence;
        if (occurrence is null) return null;
        if (occurrence.EmphasisDismissedUntil is { } dismissedUntil && dismissedUntil > now)
            return null;

        return StateOf(occurrence, TodayIn(now, zone));
    }

    public static MemoryTemporalState StateOf(MemoryOccurrence occurrence, DateOnly today)
    {
        var (starts, ends) = TemporalResolver.ProjectedFor(
            occurrence.StartsOn, occurrence.EndsOn, occurrence.Recurrence, today);

        return new MemoryTemporalState(
            TemporalResolver.RelevanceOf(
                occurrence.StartsOn, occurrence.EndsOn, occurrence.Recurrence, today),
            starts,
            ends,
            starts.DayNumber - today.DayNumber);
    }

    public static DateOnly TodayIn(DateTimeOffset now, TimeZoneInfo? zone = null)
    {
        var effectiveZone = zone ?? TimeZoneInfo.Local;
        return DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(now, effectiveZone).DateTime);
    }
}
