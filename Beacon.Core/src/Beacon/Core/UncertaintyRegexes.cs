using System.Text.RegularExpressions;

namespace Beacon.Core;

/// <summary>
/// Precompiled, source-generated patterns used to surface vague or "floaty" phrasing
/// for review.
/// </summary>
public static partial class UncertaintyRegexes
{
    #region Source-generated patterns

    /// <summary>
    /// Recurring time expressions such as "every day", "twice a week",
    /// "on Mondays" or "usually".
    /// </summary>
    [GeneratedRegex(
        @"\b(?:(?:every|each)\s+(?:(?:single|other|couple(?:\s+of)?|few|several|many|\d+)\s+)?(?:weekday|weekend|day|week|month|year|morning|afternoon|evening|night|monday|tuesday|wednesday|thursday|friday|saturday|sunday)s?|on\s+(?:mondays|tuesdays|wednesdays|thursdays|fridays|saturdays|sundays|weekdays|weekends)|(?:monday|tuesday|wednesday|thursday|friday|saturday|sunday)s?\s+(?:mornings|afternoons|evenings|nights)|most\s+(?:days|weeks|weekends|months|mornings|evenings|nights|afternoons|mondays|tuesdays|wednesdays|thursdays|fridays|saturdays|sundays)|(?:once|twice|\d+\s+times?|(?:one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve)\s+times?)\s+(?:a|per)\s+(?:day|week|month|year)|(?:one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|\d+)\s+(?:days?|times?)\s+(?:a|per)\s+(?:week|month|year)|(?:usually|normally|typically|generally)\s+)\b",
        RegexOptions.IgnoreCase
    )]
    internal static partial Regex RecurrencePhraseRegex();

    #endregion
}
