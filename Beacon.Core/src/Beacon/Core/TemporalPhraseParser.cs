/*
 * Turns the first relative date phrase in a message, such as "tmrw", "next friday" or "this
 * weekend", into a midnight date in the offset of the given now. Parse finds the phrase with a
 * case-insensitive regex and maps its lower-cased wording through a switch. Weekday and weekend
 * wording goes to helpers that count days from now's day of week, all built on StartOfDay.
 */
using System.Text.RegularExpressions;

namespace Beacon.Core;

public static partial class TemporalPhraseParser
{
    public static Result Parse(string message, DateTimeOffset now)
    {
        var match = TemporalRegex().Match(message);
        // With no phrase, every field is null or false; a match always reports IsInferred and
        // never an ambiguous date.
        if (!match.Success)
        {
            return new Result(null, null, false, false);
        }

        var wording = match.Value;
        DateTimeOffset date = wording.ToLowerInvariant() switch
        {
            "tomorrow" or "tmr" or "tmw" or "tmrw" => StartOfDay(now).AddDays(1),
            "today" or "tonight" => StartOfDay(now),
            "yesterday" => StartOfDay(now).AddDays(-1),
            "next week" => StartOfDay(now).AddDays(7),
            "next month" => StartOfDay(now).AddMonths(1),
            "this weekend" => ComingSaturday(now),
            "next weekend" => ComingSaturday(now).AddDays(7),
            var value when value.StartsWith("next ", StringComparison.OrdinalIgnoreCase) => FollowingWeekWeekday(now, value[5..]),
            var value => NextWeekday(now, value)
        };
        return new Result(date, wording, true, false);
    }

    private static DateTimeOffset NextWeekday(DateTimeOffset now, string name)
    {
        if (!Enum.TryParse(name, true, out DayOfWeek target))
        {
            return StartOfDay(now);
        }

        // Days ahead to the target, with today's own name meaning a week later: on a Wednesday,
        // monday gives (1 - 3 + 7) % 7 = 5 and wednesday gives 7.
        var distance = ((int)target - (int)now.DayOfWeek + 7) % 7;
        if (distance == 0)
        {
            distance = 7;
        }

        return StartOfDay(now).AddDays(distance);
    }

    /// <summary>
    /// The Saturday of this weekend: today when today is Saturday, otherwise the next one.
    /// </summary>
    private static DateTimeOffset ComingSaturday(DateTimeOffset now) =>
        StartOfDay(now).AddDays(((int)DayOfWeek.Saturday - (int)now.DayOfWeek + 7) % 7);

    private static DateTimeOffset FollowingWeekWeekday(DateTimeOffset now, string name)
    {
        if (!Enum.TryParse(name, true, out DayOfWeek target))
        {
            return StartOfDay(now);
        }

        // Monday starts the week, so a Sunday counts as 6: from a Sunday, "next monday" is the
        // following day, and from a Thursday, "next sunday" is 10 days away.
        var sinceMonday = (((int)now.DayOfWeek - (int)DayOfWeek.Monday) + 7) % 7;
        return StartOfDay(now).AddDays(-sinceMonday).AddDays(7).AddDays(((int)target - (int)DayOfWeek.Monday + 7) % 7);
    }

    private static DateTimeOffset StartOfDay(DateTimeOffset value) => new(value.Year, value.Month, value.Day, 0, 0, 0, value.Offset);

    [GeneratedRegex(@"\b(?:(?:this|next)\s+weekend|tomorrow|tmrw|tmr|tmw|today|tonight|yesterday|next (?:week|month|monday|tuesday|wednesday|thursday|friday|saturday|sunday)|monday|tuesday|wednesday|thursday|friday|saturday|sunday)\b", RegexOptions.IgnoreCase)]
    private static partial Regex TemporalRegex();

    public sealed record Result(DateTimeOffset? NormalizedDate, string? OriginalWording, bool IsInferred, bool HadAmbiguousDate);
}
