using System.Text.RegularExpressions;

namespace Beacon.Core;

/// <summary>
/// Normalizes date-shaped speech into dates the assistant can write back out.
///
/// Deterministic only: there is no model call and no network. A phrase is either resolved or it
/// is not - the most likely single reading is used, and every reading carries a
/// <c>Confidence</c> so a caller can choose to ask before it trusts a weak one. A word this
/// resolver cannot read is never replaced by a guess.
///
/// The shapes it understands are deliberately small and are the ordinary ways this app hears a
/// date: <c>today</c>/<c>tonight</c>/<c>yesterday</c>, <c>tomorrow</c>/<c>tmw</c>/<c>tmr</c>, a
/// weekday name (the next occurrence of it) or <c>next</c> + weekday, <c>this</c>/<c>next</c>
/// week or month, <c>this</c>/<c>next</c> weekend, <c>10th of May</c>/<c>May 10th</c>,
/// <c>the 10th of next month</c>, <c>on the 10th</c>, and <c>in 3 days</c> /
/// <c>in 2 weeks</c> / <c>in 3 months</c>. Anything else, including a task's own relative
/// <c>"in 20 minutes"</c>, is left alone - that is a duration.
///
/// The resolver is anchored on a specific instant the caller supplies, rather than reading the
/// clock itself, so relative words (<c>tomorrow</c>, <c>next Monday</c>) and a bare day-number
/// (<c>on the 10th</c>, which means the 10th of this month or, if that day has passed, next
/// month) resolve from the moment the message was received, in the caller's zone.
/// </summary>
public static partial class TemporalResolver
{
    public const double UncertainConfidence = 0.8;

    /// <summary>
    /// Monday, because this speaker's "this week" matches how they plan - a week starts on
    /// Monday.
    /// </summary>
    public const DayOfWeek FirstDayOfWeek = DayOfWeek.Monday;

    public const int FollowUpDays = 7;

    public static TemporalReading Resolve(string text, DateTimeOffset sourceInstant, TimeZoneInfo zone)
        => Read(text, sourceInstant, zone).Reading;

    public static TemporalOutcome Read(string text, DateTimeOffset sourceInstant, TimeZoneInfo zone)
    {
        if (string.IsNullOrWhiteSpace(text)) return TemporalOutcome.Nothing;
        // The calendar day is taken in the caller's zone, so a message sent late in the evening in
        // one zone can already be tomorrow in UTC without shifting the reading.
        var today = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(sourceInstant, zone).DateTime);
        var normalized = LocalRuleMemoryExtractionService.Normalize(text);

        foreach (var (pattern, resolve) in Shapes)
        {
            // Shapes are tried in array order and the first match that yields a reading wins; a
            // match that yields Nothing lets the next shape try.
            var match = pattern().Match(normalized);
            if (!match.Success) continue;
            var shaped = resolve(match, today);
            // A day that no candidate month has ends the search here, so a later, looser shape
            // never gets to reinterpret the same words as some other date.
            if (shaped.NamesAnImpossibleDay) return new TemporalOutcome(null, match.Value.Trim());
            if (shaped.Reading is { } reading)
                return new TemporalOutcome(reading with
                {
                    SourceExpression = match.Value.Trim(),
                    Recurrence = IsAnnual(normalized) && reading.Precision == OccurrencePrecision.Day
                        ? OccurrenceRecurrence.Yearly : OccurrenceRecurrence.None
                }, null);
        }

        return TemporalOutcome.Nothing;
    }

    private static bool IsAnnual(string text)
        => AnnualRegex().IsMatch(text);

    /// <summary>
    /// Every resolved shape of a single day. <paramref name="date"/> is already the concrete
    /// calendar day; the confidence records how much the resolver had to assume to get there.
    /// </summary>
    private static TemporalReading Day(DateOnly date, double confidence) =>
        new(date, date, OccurrencePrecision.Day, OccurrenceRecurrence.None, string.Empty, confidence);

    private static TemporalReading Span(DateOnly startsOn, DateOnly endsOn,
        OccurrencePrecision precision, double confidence) =>
        new(startsOn, endsOn, precision, OccurrenceRecurrence.None, string.Empty, confidence);

    /// <summary>The next occurrence of a named month and day, on or after <paramref name="today"/>.</summary>
    private static ShapeReading NamedDate(int month, int day, DateOnly today)
    {
        if (day is < 1 or > 31) return ShapeReading.Nothing;
        // A day beyond the longest possible length of the month (30 April, 31 April) can never
        // exist, so it is reported as impossible rather than as nothing.
        if (day > LongestMonth(month)) return ShapeReading.Impossible;

        // Nine candidate years keep the loop bounded while still reaching a day (a leap day)
        // that exists only in some years.
        for (var year = today.Year; year <= today.Year + 8; year++)
            if (day <= DateTime.DaysInMonth(year, month))
            {
                var candidate = new DateOnly(year, month, day);
                if (candidate >= today) return Day(candidate, 1.0);
            }

        // Reached only if no year in the nine has this day on or after today.
        return ShapeReading.Impossible;
    }

    private static int LongestMonth(int month)
        => month == 2 ? 29 : DateTime.DaysInMonth(2001, month);

    private static int? Number(Match match, params string[] groups)
        => int.TryParse(Text(match, groups), out var value) ? value : null;

    private static string? Text(Match match, params string[] groups)
    {
        foreach (var group in groups)
        {
            // The first group that took part in the match is used, in the order given.
            if (match.Groups[group].Success) return match.Groups[group].Value;
        }

        return null;
    }

    private static DateOnly StartOfWeek(DateOnly date)
        => date.AddDays(-(((int)date.DayOfWeek - (int)FirstDayOfWeek + 7) % 7));

    private static bool TryMonth(string value, out int month)
    {
        // A prefix match, so "sept", "september" and "sep" all find index 8, giving month 9; the
        // result is 0 when nothing matches.
        month = Array.FindIndex(Months, x => value.StartsWith(x, StringComparison.OrdinalIgnoreCase)) + 1;
        return month > 0;
    }

    private static bool TryWeekday(string value, out DayOfWeek day)
        => Enum.TryParse(value.Trim(), ignoreCase: true, out day);

    private static readonly string[] Months = ["jan", "feb", "mar", "apr", "may", "jun", "jul", "aug", "sep", "oct", "nov", "dec"];

    private static readonly string[] CountWords =
    [
        "a", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten", "eleven", "twelve"
    ];

    private static int? ParseCount(string value)
    {
        if (int.TryParse(value, System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out var digits))
        {
            // A date this far out is not something this resolver can be right about; asking is
            // the honest answer, so nothing is resolved.
            return digits is > 0 and <= 52 * 10 ? digits : null;
        }

        var word = value.Trim();
        // "one" is checked apart because position 0 of CountWords holds "a", which also means one.
        if (word.Equals("one", StringComparison.OrdinalIgnoreCase)) return 1;

        var index = Array.FindIndex(CountWords,
            x => string.Equals(x, word, StringComparison.OrdinalIgnoreCase));
        // Position in the list plus one is the count: "a" is 1, "twelve" is 12.
        return index >= 0 ? index + 1 : null;
    }

    /// <summary>See <see cref="TemporalRelevance"/>: where a reading sits in the week around its day.</summary>
    public static TemporalRelevance RelevanceOf(DateOnly startsOn, DateOnly endsOn,
        OccurrenceRecurrence recurrence, DateOnly today)
    {
        (startsOn, endsOn) = ProjectedFor(startsOn, endsOn, recurrence, today);

        if (today < startsOn)
        {
            // Day gaps ahead: 1 is Tomorrow, 2 to 7 is ThisWeek, more is Future.
            if (startsOn.DayNumber - today.DayNumber == 1) return TemporalRelevance.Tomorrow;
            return startsOn.DayNumber - today.DayNumber <= 7
                ? TemporalRelevance.ThisWeek
                : TemporalRelevance.Future;
        }

        // Any day from the start through the end of a span counts as Today.
        if (today <= endsOn) return TemporalRelevance.Today;

        // Up to seven days after the end is FollowUp; after that, Historical.
        return today.DayNumber - endsOn.DayNumber <= FollowUpDays
            ? TemporalRelevance.FollowUp
            : TemporalRelevance.Historical;
    }

    /// <summary>
    /// A yearly reading's occurrence anchored to the date <paramref name="today"/> asks about
    /// instead of its stored year, so a last-year anniversary can neither read as Today now nor
    /// expire before it has come round.
    /// </summary>
    public static (DateOnly StartsOn, DateOnly EndsOn) ProjectedFor(DateOnly startsOn, DateOnly endsOn,
        OccurrenceRecurrence recurrence, DateOnly today)
    {
        if (recurrence != OccurrenceRecurrence.Yearly) return (startsOn, endsOn);

        // A stored end before its start is treated as a single day.
        var length = Math.Max(0, endsOn.DayNumber - startsOn.DayNumber);
        var next = NextAnnual(startsOn, today);
        // Last year's occurrence is kept for up to seven days after it ends so a just-passed
        // anniversary can still read as FollowUp. For a birthday on 1 March and today 5 March,
        // next is 1 March of next year, but this year's 1 March ended four days ago and is
        // returned.
        var lastYear = SafeDate(next.Year - 1, startsOn.Month, startsOn.Day);
        var lastEnd = lastYear.AddDays(length);
        return lastEnd < today && today.DayNumber - lastEnd.DayNumber <= FollowUpDays
            ? (lastYear, lastEnd)
            : (next, next.AddDays(length));
    }

    public static DateOnly NextAnnual(DateOnly date, DateOnly today)
    {
        var thisYear = SafeDate(today.Year, date.Month, date.Day);
        // An occurrence today counts as this year's, not next year's.
        return thisYear < today ? SafeDate(today.Year + 1, date.Month, date.Day) : thisYear;
    }

    public static DateOnly AnnualIn(int year, DateOnly date)
        => SafeDate(year, date.Month, date.Day);

    private static DateOnly SafeDate(int year, int month, int day)
        => new(year, month, Math.Min(day, DateTime.DaysInMonth(year, month)));

    [GeneratedRegex(@"\b(?<month>jan(?:uary)?|feb(?:ruary)?|mar(?:ch)?|apr(?:il)?|may|jun(?:e)?|jul(?:y)?|aug(?:ust)?|sep(?:t|tember)?|oct(?:ober)?|nov(?:ember)?|dec(?:ember)?)\s+(?<day>\d{1,2})(?:st|nd|rd|th)?\b", RegexOptions.IgnoreCase)]
    private static partial Regex MonthDayRegex();

    [GeneratedRegex(@"\bin\s+(?<count>\d{1,3}|a|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve)\s+(?<unit>days?|weeks?|months?)\b", RegexOptions.IgnoreCase)]
    private static partial Regex InOffsetRegex();

    [GeneratedRegex(@"\b(?:(?:on\s+)?(?:the\s+)?(?<day>\d{1,2})(?:st|nd|rd|th)\s+(?:of\s+)?(?<which>next|this)\s+month|(?<which2>next|this)\s+month\s+(?:on\s+)?(?:the\s+)?(?<day2>\d{1,2})(?:st|nd|rd|th))\b", RegexOptions.IgnoreCase)]
    private static partial Regex OrdinalOfMonthRegex();

    [GeneratedRegex(@"\b(?:on\s+)?(?:the\s+)?(?:(?<day>\d{1,2})(?:st|nd|rd|th)\s+(?:of\s+)?|(?<day2>\d{1,2})\s+of\s+)(?<month>jan(?:uary)?|feb(?:ruary)?|mar(?:ch)?|apr(?:il)?|may|jun(?:e)?|jul(?:y)?|aug(?:ust)?|sep(?:t|tember)?|oct(?:ober)?|nov(?:ember)?|dec(?:ember)?)\b", RegexOptions.IgnoreCase)]
    private static partial Regex DayOfMonthNameRegex();

    // Excludes ordinal spans that name a count of occasions rather than a day of the month
    // ("1st try", "2nd attempt") - "on the 1st try" must not become a date.
    [GeneratedRegex(@"\bon\s+the\s+(?<day>\d{1,2})(?:st|nd|rd|th)\b(?!\s+(?:try|tries|attempt|attempts|time|times|place|go|round|chance|one|anniversary))", RegexOptions.IgnoreCase)]
    private static partial Regex BareOrdinalRegex();

    [GeneratedRegex(@"\b(?:(?<next>next)|this)\s+weekend\b", RegexOptions.IgnoreCase)]
    private static partial Regex WeekendRegex();

    [GeneratedRegex(@"\b(?:(?<next>next)|this)\s+week\b", RegexOptions.IgnoreCase)]
    private static partial Regex WeekRegex();

    [GeneratedRegex(@"\b(?:(?<next>next)|this)\s+month\b", RegexOptions.IgnoreCase)]
    private static partial Regex MonthSpanRegex();

    [GeneratedRegex(@"\bnext\s+(?<day>monday|tuesday|wednesday|thursday|friday|saturday|sunday)\b", RegexOptions.IgnoreCase)]
    private static partial Regex NextWeekdayRegex();

    [GeneratedRegex(@"\b(?:today|tonight|tomorrow|tmrw|tmr|tmw|yesterday|this\s+morning|this\s+afternoon|this\s+evening)\b", RegexOptions.IgnoreCase)]
    private static partial Regex RelativeDayRegex();

    [GeneratedRegex(@"\b(?:monday|tuesday|wednesday|thursday|friday|saturday|sunday)\b", RegexOptions.IgnoreCase)]
    private static partial Regex WeekdayRegex();

    // Deliberately narrow: "in three months", "monthly", "one month" and similar would each
    // name a recurrence this resolver cannot hold.
    [GeneratedRegex(@"\b(?:birthday|bday|anniversary|every\s+year|each\s+year|annually)\b|\bturns?\s+(?:\d{1,2}|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|thirteen|fourteen|fifteen|sixteen|seventeen|eighteen)\b", RegexOptions.IgnoreCase)]
    private static partial Regex AnnualRegex();

    /// <summary>
    /// One resolved reading, plus whether the spoken date names a day that no candidate month
    /// has (the 31st of April): a value, not an exception.
    /// </summary>
    private readonly record struct ShapeReading(TemporalReading? Reading, bool NamesAnImpossibleDay)
    {
        public static ShapeReading Nothing => default;
        public static ShapeReading Impossible => new(null, true);

        public static implicit operator ShapeReading(TemporalReading reading) => new(reading, false);
    }

    // Specific before general: "the 10th of next month" must not be read as the 10th of this
    // month, and "next Monday" must not fall through to a bare weekday.
    private static readonly (Func<Regex> Pattern, Func<Match, DateOnly, ShapeReading> Resolve)[] Shapes =
    [
        (OrdinalOfMonthRegex, (match, today) =>
        {
            var day = Number(match, "day", "day2");
            var which = Text(match, "which", "which2");
            // Either numbered form of the pattern may have matched, so both group names are tried.
            if (day is null || which is null) return ShapeReading.Nothing;
            if (day is < 1 or > 31) return ShapeReading.Nothing;
            var month = new DateOnly(today.Year, today.Month, 1);
            if (which.Equals("next", StringComparison.OrdinalIgnoreCase)) month = month.AddMonths(1);
            // A day the chosen month lacks, such as the 31st of next month when that month has 30
            // days, is impossible rather than rolled over.
            if (day > DateTime.DaysInMonth(month.Year, month.Month)) return ShapeReading.Impossible;
            return Day(new DateOnly(month.Year, month.Month, day.Value), 1.0);
        }),

        (DayOfMonthNameRegex, (match, today) =>
        {
            if (!TryMonth(match.Groups["month"].Value, out var month)) return ShapeReading.Nothing;
            var day = Number(match, "day", "day2");
            return day is null ? ShapeReading.Nothing : NamedDate(month, day.Value, today);
        }),

        (MonthDayRegex, (match, today) =>
            TryMonth(match.Groups["month"].Value, out var month) && int.TryParse(match.Groups["day"].Value, out var monthDay)
                ? NamedDate(month, monthDay, today)
                : ShapeReading.Nothing),

        (BareOrdinalRegex, (match, today) =>
        {
            if (!int.TryParse(match.Groups["day"].Value, out var day)) return ShapeReading.Nothing;
            if (day is < 1 or > 31) return ShapeReading.Nothing;

            // "the 10th" means the nearest 10th that has not yet happened, including this month's.
            for (var offset = 0; offset < 13; offset++)
            {
                var month = new DateOnly(today.Year, today.Month, 1).AddMonths(offset);
                if (day > DateTime.DaysInMonth(month.Year, month.Month)) continue;
                var candidate = new DateOnly(month.Year, month.Month, day);
                // A bare day number carries less confidence than a named month because the month
                // is assumed.
                if (candidate >= today) return Day(candidate, 0.85);
            }

            return ShapeReading.Nothing;
        }),

        (InOffsetRegex, (match, today) =>
        {
            if (ParseCount(match.Groups["count"].Value) is not { } count) return ShapeReading.Nothing;
            var unit = match.Groups["unit"].Value;
            if (unit.StartsWith("day", StringComparison.OrdinalIgnoreCase))
                return Day(today.AddDays(count), 1.0);
            if (unit.StartsWith("week", StringComparison.OrdinalIgnoreCase))
                return Day(today.AddDays(7 * count), 1.0);
            if (unit.StartsWith("month", StringComparison.OrdinalIgnoreCase))
            {
                var month = new DateOnly(today.Year, today.Month, 1).AddMonths(count);
                // "in 3 months" names a whole calendar month, not an exact day, hence Month
                // precision and the low confidence.
                return Span(month, month.AddMonths(1).AddDays(-1), OccurrencePrecision.Month, 0.7);
            }

            return ShapeReading.Nothing;
        }),

        (WeekendRegex, (match, today) =>
        {
            var saturday = StartOfWeek(today);
            if (match.Groups["next"].Success) saturday = saturday.AddDays(7);
            // Counting from the Monday, +5 is Saturday and +6 is Sunday. "this weekend" spoken on
            // a Sunday therefore gives the weekend that ends today.
            return Span(saturday.AddDays(5), saturday.AddDays(6), OccurrencePrecision.Week, 0.9);
        }),

        (WeekRegex, (match, today) =>
        {
            var start = StartOfWeek(today);
            if (match.Groups["next"].Success) start = start.AddDays(7);
            // "this week" is less certain than "next week" and so gets a lower confidence.
            return Span(start, start.AddDays(6), OccurrencePrecision.Week, match.Groups["next"].Success ? 1.0 : UncertainConfidence);
        }),

        (MonthSpanRegex, (match, today) =>
        {
            var month = new DateOnly(today.Year, today.Month, 1);
            if (match.Groups["next"].Success) month = month.AddMonths(1);
            return Span(month, month.AddMonths(1).AddDays(-1), OccurrencePrecision.Month, match.Groups["next"].Success ? 1.0 : UncertainConfidence);
        }),

        (NextWeekdayRegex, (match, today) =>
        {
            if (!TryWeekday(match.Groups["day"].Value, out var weekday)) return ShapeReading.Nothing;
            // "next Monday" is Monday of next week, even when that Monday is only days away.
            var monday = StartOfWeek(today).AddDays(7);
            // Offset of the weekday from that Monday. Monday gives 0, Sunday gives (0 - 1 + 7) % 7
            // = 6.
            return Day(monday.AddDays(((int)weekday - (int)DayOfWeek.Monday + 7) % 7), 1.0);
        }),

        (RelativeDayRegex, (match, today) => match.Value.Trim().ToLowerInvariant() switch
        {
            "today" or "tonight" or "this morning" or "this afternoon" or "this evening" => Day(today, 1.0),
            "yesterday" => Day(today.AddDays(-1), 1.0),
            _ => Day(today.AddDays(1), 1.0) // tomorrow, tmrw, tmr, tmw
        }),

        (WeekdayRegex, (match, today) =>
        {
            if (!TryWeekday(match.Value, out var weekday)) return ShapeReading.Nothing;
            // Days ahead to the named weekday. From a Friday, "Monday" gives (1 - 5 + 7) % 7 = 3.
            var difference = ((int)weekday - (int)today.DayOfWeek + 7) % 7;
            // Same weekday spoken as "Monday" means the next Monday, not today.
            return Day(today.AddDays(difference == 0 ? 7 : difference), 0.9);
        })
    ];
}
