using System.Text.RegularExpressions;

namespace Beacon.Core;

/// <summary>
/// One-shot follow-up eligibility for a memory whose occasion lies in the future.
/// </summary>
public static partial class MemoryFollowUpPolicy
{
    /// <summary>
    /// The recurrence frame — an ordinary, habitual, routine occasion of the
    /// assertion ("follows up <b>every day</b>", "usually lags in the
    /// <b>mornings</b>", "plans to work out <b>a couple of</b> times a week").
    /// Covers recurrence adverbs (<c>usually</c>, <c>typically</c>, <c>normally</c>,
    /// <c>generally</c>), distributive frames (<c>every</c>/<c>each</c>, <c>on
    /// mondays</c>, <c>most days</c>) and counts per unit (<c>twice a week</c>,
    /// <c>4 times a week</c>).
    /// </summary>
    [GeneratedRegex(
        @"\b(?:(?:every|each)\s+(?:(?:single|other|couple(?:\s+of)?|few|several|many|\d+)\s+)?(?:weekday|weekend|day|week|month|year|morning|afternoon|evening|night|monday|tuesday|wednesday|thursday|friday|saturday|sunday)s?|on\s+(?:mondays|tuesdays|wednesdays|thursdays|fridays|saturdays|sundays|weekdays|weekends)|(?:monday|tuesday|wednesday|thursday|friday|saturday|sunday)s?\s+(?:mornings|afternoons|evenings|nights)|most\s+(?:days|weeks|weekends|months|mornings|evenings|nights|afternoons|mondays|tuesdays|wednesdays|thursdays|fridays|saturdays|sundays)|(?:once|twice|\d+\s+times?|(?:one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve)\s+times?|couple\s+of\s+times?)\s+(?:a|per)\s+(?:day|week|month|year)|(?:one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|\d+)\s+(?:days?|times?)\s+(?:a|per)\s+(?:week|month|year)|(?:usually|normally|typically|generally)\s+)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex RecurrenceFrameRegex();

    /// <summary>
    /// True when the date lies in the future, the assertion is not a routine
    /// recurrence, and it names a follow-up occasion.
    /// </summary>
    public static bool IsEligible(DateTimeOffset? date, DateTimeOffset now, string assertion)
    {
        // The date must be present and strictly after now, so an occasion dated exactly at now is
        // not followed up. The recurrence check runs before the occasion check, so a routine
        // activity is refused even when it names an occasion.
        return date is { } d
            && d > now
            && !IsRecurrenceOnly(assertion)
            && MemoryEligibilityGate.IsFollowUpOccasion(assertion);
    }

    /// <summary>
    /// True when any recurrence frame appears anywhere in the assertion, e.g. "every monday" or
    /// "twice a week". One match is enough, even beside a one-off date.
    /// </summary>
    public static bool IsRecurrenceOnly(string assertion)
    {
        return RecurrenceFrameRegex().IsMatch(assertion);
    }
}
