using System.Text.RegularExpressions;

namespace Beacon.Core.Intelligence;

public static partial class CalendarEventExtractor
{
    /// <summary>
    /// Combined gate: event keyword and time reference within the same line, in
    /// either order (event first or time first), or a leading name followed by
    /// "next week" / "next month".
    /// </summary>
    [GeneratedRegex(
        @"\b(?:interview|exam|appointment|appt|birthday|bday|turning\s+\d+|trip|vacation|flight|wedding|concert|graduate|graduates|graduation|graduating|moving|move|going|getting\s+(?:an?\s+)?(?:pet|dog|cat|puppy|kitten)|adopting\s+(?:an?\s+)?(?:pet|dog|cat|puppy|kitten)|travel|travels|traveling|travelling|fly|flies|flying|starts?|starting|visit|visiting|surgery|checkup|new\s+job)\b.*\b(?:(?:today|tonight|tomorrow|tmr|tmrw|tmw|this\s+(?:week|weekend|month|spring|summer|fall|autumn|winter)|next\s+(?:week|weekend|month|year|monday|tuesday|wednesday|thursday|friday|saturday|sunday|spring|summer|fall|autumn|winter)|in\s+(?:a|an|one|two|three|four|five|six|seven|eight|nine|ten|\d+)\s+(?:days?|weeks?|months?)|(?:one|two|three|four|five|six|seven|eight|nine|ten|\d+)\s+(?:days?|weeks?|months?)\s+from\s+(?:now|today)|a\s+(?:day|week|month|year)\s+from\s+(?:now|today)|monday|tuesday|wednesday|thursday|friday|saturday|sunday|january|february|march|april|may|june|july|august|september|october|november|december))\b|\b(?:(?:today|tonight|tomorrow|tmr|tmrw|tmw|this\s+(?:week|weekend|month|spring|summer|fall|autumn|winter)|next\s+(?:week|weekend|month|year|monday|tuesday|wednesday|thursday|friday|saturday|sunday|spring|summer|fall|autumn|winter)|in\s+(?:a|an|one|two|three|four|five|six|seven|eight|nine|ten|\d+)\s+(?:days?|weeks?|months?)|(?:one|two|three|four|five|six|seven|eight|nine|ten|\d+)\s+(?:days?|weeks?|months?)\s+from\s+(?:now|today)|a\s+(?:day|week|month|year)\s+from\s+(?:now|today)|monday|tuesday|wednesday|thursday|friday|saturday|sunday|january|february|march|april|may|june|july|august|september|october|november|december))\b.*\b(?:interview|exam|appointment|appt|birthday|trip|vacation|moving|wedding|concert|graduate|graduation|surgery|checkup)\b|^[\p{L}][\p{L}'-]+\s+next\s+(?:week|month)\b",
        RegexOptions.IgnoreCase)]
    internal static partial Regex EventDateRegex();
}
