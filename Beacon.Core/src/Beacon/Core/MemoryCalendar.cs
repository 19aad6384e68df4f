using System;
using System.Collections.Generic;
using System.Linq;

namespace Beacon.Core;

/// <summary>
/// The calendar's arithmetic, kept beside the data it describes and free of the clock.
/// </summary>
public static class MemoryCalendar
{
    public const DayOfWeek FirstDayOfWeek = DayOfWeek.Monday;

    /// <summary>The grid is always six weeks, so the month never shifts its own ground.</summary>
    public const int GridWeeks = 6;

    /// <summary>Every span of an occurrence that meets the window, one per year when it recurs yearly.</summary>
    public static IEnumerable<(DateOnly Start, DateOnly End)> Spans(MemoryOccurrence occurrence, DateOnly from, DateOnly to)
    {
        // Clamped at zero so an end before the start is treated as a single day rather than a
        // negative length.
        var span = Math.Max(0, occurrence.EndsOn.DayNumber - occurrence.StartsOn.DayNumber);
        if (occurrence.Recurrence != OccurrenceRecurrence.Yearly)
        {
            if (occurrence.StartsOn <= to && occurrence.EndsOn >= from)
                yield return (occurrence.StartsOn, occurrence.EndsOn);
            yield break;
        }

        // Years on each side of the window are tried so that a span starting in the prior year can
        // still reach into it, e.g. a Dec 30 to Jan 2 yearly span seen from January.
        for (var year = from.Year - 1; year <= to.Year + 1; year++)
        {
            var start = TemporalResolver.AnnualIn(year, occurrence.StartsOn);
            // The end follows the rebased start by the stored length, so a span crossing a year
            // end keeps its length.
            var end = start.AddDays(span);
            if (start <= to && end >= from)
                yield return (start, end);
        }
    }

    /// <summary>Every dated memory's presence in the visible window, drill-down-ready.</summary>
    public static IReadOnlyList<CalendarEntry> Entries(IEnumerable<(ViewerProfile Viewer, ViewerMemory Memory)> shareable, DateOnly from, DateOnly to) =>
        shareable.Where(x => x.Memory.Occurrence is not null)
            .SelectMany(x => Spans(x.Memory.Occurrence!, from, to)
                .Select(span => new CalendarEntry(
                    x.Memory.Id,
                    x.Viewer.Id,
                    DisplayNameOf(x.Viewer),
                    x.Memory.Summary.Trim(),
                    x.Memory.Category,
                    span.Start,
                    span.End,
                    x.Memory.Occurrence!.Recurrence,
                    x.Memory.Occurrence!.StartsOn,
                    TitleFor(x.Memory),
                    x.Memory.Occurrence!.Precision,
                    x.Memory.TemporalSource)))
            .OrderBy(x => x.StartsOn)
            .ThenBy(x => x.ViewerName, StringComparer.OrdinalIgnoreCase)
            .ThenBy(x => x.Summary, StringComparer.OrdinalIgnoreCase)
            .ThenBy(x => x.MemoryId)
            .ToList();

    /// <summary>
    /// Shareable memories the resolver could not place yet, plus the one asked for by id.
    /// </summary>
    public static IReadOnlyList<UnplacedMemory> NeedingADate(IEnumerable<(ViewerProfile Viewer, ViewerMemory Memory)> shareable, Guid? alsoInclude = null) =>
        shareable.Where(x => x.Memory.Occurrence is null)
            .Select(x => new
            {
                x.Viewer,
                x.Memory,
                Need = MemoryScheduling.Of(x.Memory)
            })
            .Where(x => x.Need.NeedsADate || x.Memory.Id == alsoInclude)
            .Select(x => new UnplacedMemory(
                x.Memory.Id,
                x.Viewer.Id,
                DisplayNameOf(x.Viewer),
                TitleFor(x.Memory),
                x.Memory.Summary.Trim(),
                "No day yet",
                x.Need.SourceExpression))
            .OrderBy(x => x.ViewerName, StringComparer.OrdinalIgnoreCase)
            .ThenBy(x => x.Title, StringComparer.OrdinalIgnoreCase)
            .ThenBy(x => x.MemoryId)
            .ToList();

    /// <summary>A calendar entry shown as a dated item placed only by its month.</summary>
    public static UnplacedMemory AsUnplaced(CalendarEntry entry) =>
        new(entry.MemoryId, entry.ViewerProfileId, entry.ViewerName, entry.Title, entry.Summary, $"Sometime in {entry.StartsOn:MMMM yyyy}", IsDated: true);

    /// <summary>The year rebase, stated once for both the calendar caption and the day drill.</summary>
    public static (DateOnly Start, DateOnly End) ProjectedSpan(MemoryOccurrence occurrence, DateOnly today) =>
        TemporalResolver.ProjectedFor(occurrence.StartsOn, occurrence.EndsOn, occurrence.Recurrence, today);

    public static string WhenText(MemoryOccurrence? occurrence, DateOnly today)
    {
        if (occurrence is null) return "No date assigned";
        var (start, end) = ProjectedSpan(occurrence, today);
        if (occurrence.Precision == OccurrencePrecision.Month)
            return $"Sometime in {start:MMMM} {start.Year}";
        // An end at or before the start prints as a single day; otherwise the year is repeated
        // only when the span crosses one, e.g. "March 3–5, 2024".
        var text = end <= start
            ? $"{start:MMMM} {start.Day}, {start.Year}"
            : start.Year != end.Year ? $"{start:MMMM} {start.Day}, {start.Year} – {end:MMMM} {end.Day}, {end.Year}"
            : start.Month == end.Month ? $"{start:MMMM} {start.Day}–{end.Day}, {end.Year}"
            : $"{start:MMMM} {start.Day}–{end:MMMM} {end.Day}, {end.Year}";
        return occurrence.Recurrence == OccurrenceRecurrence.Yearly ? $"{text} · every year" : text;
    }

    /// <summary>The six-week window a month renders into, Monday-first.</summary>
    public static (DateOnly Start, DateOnly End) GridRange(int year, int month)
    {
        var first = new DateOnly(year, month, 1);
        // Days to step back from the 1st to reach Monday; the +7 keeps the value non-negative,
        // e.g. a month starting Sunday (0) gives (0-1+7)%7 = 6.
        var shift = ((int)first.DayOfWeek - (int)FirstDayOfWeek + 7) % 7;
        var start = first.AddDays(-shift);
        // The end is inclusive, so 6×7−1 = 41 days after the start gives 42 cells.
        return (start, start.AddDays(GridWeeks * 7 - 1));
    }

    public static CalendarMonth Build(int year, int month, IEnumerable<CalendarEntry> entries, DateOnly today)
    {
        var (start, end) = GridRange(year, month);
        var first = new DateOnly(year, month, 1);
        var last = first.AddMonths(1).AddDays(-1);
        // Entries touching any of the 42 grid cells, including days from neighbouring months.
        var window = entries.Where(x => x.StartsOn <= end && x.EndsOn >= start).ToList();
        // Only entries meeting the month itself are listed; month-precision entries come from this
        // narrower set, so they never show for a neighbouring month's cells.
        var visible = window.Where(x => x.StartsOn <= last && x.EndsOn >= first).ToList();
        var spanning = visible.Where(x => x.Precision == OccurrencePrecision.Month).ToList();
        // Day-precise entries are drawn on every grid cell they cover, while month-precision ones
        // are kept off the day cells.
        var overlay = window.Where(x => x.Precision != OccurrencePrecision.Month).ToList();

        var days = new List<CalendarDay>(GridWeeks * 7);
        for (var offset = 0; offset < GridWeeks * 7; offset++)
        {
            var date = start.AddDays(offset);
            days.Add(new CalendarDay(
                date,
                date.Month == month && date.Year == year,
                date == today,
                // A day "has memories" when at least one overlay entry covers it.
                overlay.Where(x => x.Covers(date)).ToList()));
        }

        return new CalendarMonth(year, month, first, start, end, days, visible, spanning);
    }

    // --- Placement -------------------------------------------------------------------------------

    public static string TitleFor(ViewerMemory memory)
    {
        var facets = MemoryFacets.FromJson(memory.Facets);
        var summary = (memory.Summary ?? string.Empty).Trim();
        if (facets is not null)
        {
            if (facets.Attribute == "age" && facets.Value is { Length: > 0 } age)
                return Capitalise(((facets.Relationship ?? facets.Entity) ?? "Turns") + " turns " + age).Trim();
            if (facets.Attribute == "birthday")
                return facets.Relationship is { Length: > 0 } relationship ? Capitalise(relationship) + "'s birthday" : "Birthday";
            if (facets.Entity is { Length: > 0 } entity)
                return Capitalise(entity);
        }
        return Shorten(summary);
    }

    /// <summary>
    /// A zero year means no month was chosen, so today's month is shown.
    /// </summary>
    public static (int Year, int Month) MonthToShow(bool followsToday, int year, int month, DateOnly today) =>
        !followsToday && year != 0 ? (year, month) : (today.Year, today.Month);

    private static string Shorten(string value)
    {
        if (value.Length == 0) return string.Empty;
        // Only the first clause is kept, cut at the first sentence or joining break.
        var clause = value.Split([". ", " - ", ", which", ", so ", " because "], StringSplitOptions.None)[0].Trim();
        if (clause.Length <= 38) return clause;
        // The cut goes to the last space within the first 38 characters; a space at index 12 or
        // less would leave too little, so a hard cut at 37 is used instead.
        var cut = clause.LastIndexOf(' ', Math.Min(37, clause.Length - 1));
        return (cut > 12 ? clause[..cut] : clause[..37]).TrimEnd(',', ';', ':', '-') + "…";
    }

    private static string Capitalise(string value) =>
        value.Length == 0 ? value : char.ToUpperInvariant(value[0]) + value[1..];

    public static string DisplayNameOf(ViewerProfile viewer)
    {
        var candidate = ViewerDisplayText.WithoutSymbols(
            !string.IsNullOrWhiteSpace(viewer.DisplayName) ? viewer.DisplayName : viewer.Username);
        // Falls back to "Viewer" when the name is empty after symbols are stripped.
        return string.IsNullOrWhiteSpace(candidate) ? "Viewer" : candidate;
    }
}
