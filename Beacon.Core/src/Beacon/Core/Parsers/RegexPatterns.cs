/*
 * Source-generated, case-insensitive patterns for relative date phrases. The weekend, week and
 * month patterns share one shape: the next group succeeds only when the word is next, so callers
 * tell next from this by that group.
 */
using System.Text.RegularExpressions;

namespace Beacon.Core.Parsers
{
    public static partial class RegexPatterns
    {
        // Excludes ordinal counts that are not dates (try, tries, attempt, time, place, go, round, etc.)
        [GeneratedRegex(@"\bon\s+the\s+(?<day>\d{1,2})(?:st|nd|rd|th)\b(?!\s+(?:try|tries|attempt|attempts|time|times|place|go|round|chance|one|anniversary))", RegexOptions.IgnoreCase)]
        public static partial Regex OnTheDayOrdinalRegex();
        [GeneratedRegex(@"\b(?:(?<next>next)|this)\s+weekend\b", RegexOptions.IgnoreCase)]
        public static partial Regex NextOrThisWeekendRegex();

        /// <summary>
        /// The trailing \b stops this from matching inside "next weekend".
        /// </summary>
        [GeneratedRegex(@"\b(?:(?<next>next)|this)\s+week\b", RegexOptions.IgnoreCase)]
        public static partial Regex NextOrThisWeekRegex();

        [GeneratedRegex(@"\b(?:(?<next>next)|this)\s+month\b", RegexOptions.IgnoreCase)]
        public static partial Regex NextOrThisMonthRegex();

        /// <summary>
        /// The weekday name is captured in the day group, and only "next" is accepted before it.
        /// </summary>
        [GeneratedRegex(@"\bnext\s+(?<day>monday|tuesday|wednesday|thursday|friday|saturday|sunday)\b", RegexOptions.IgnoreCase)]
        public static partial Regex NextWeekdayRegex2();
    }
}
