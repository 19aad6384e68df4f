using System.Text.RegularExpressions;

namespace Beacon.Core.Privacy;

/// <summary>
/// Recognises appointment/event references that mention a third party:
///   "my friend has an appointment tomorrow", "my coworker starts a new job Monday"
/// </summary>
public static partial class AppointmentMasker
{
    /// <summary>
    /// Without Multiline, ^ anchors to the start of the whole input, so only text opening with "my
    /// &lt;relation&gt;" matches. The bounded gaps exclude . ! ? ; so relation, verb, event and day
    /// must appear in that order within one sentence.
    /// </summary>
    [GeneratedRegex(@"^\s*my\s+(?:friend|bestie|coworker|co[- ]?worker|colleague|roommate|housemate|neighbor|neighbour|boss|landlord|sister|brother|mom|mum|dad|mother|father|partner|girlfriend|boyfriend|cousin|aunt|uncle)\b[^.!?;]{0,100}\b(?:has|have|gets?|getting|is|are|starts?|begins?|goes?|going|takes?|taking|does|will)\b[^.!?;]{0,80}\b(?:appointment|interview|exam|test|x-?ray|xray|scan|surgery|operation|procedure|school|job|birthday|moving|move|vacation|trip|travel)\b[^.!?;]{0,60}\b(?:tomorrow|today|tonight|monday|tuesday|wednesday|thursday|friday|saturday|sunday|next\s+(?:week|month)|this\s+(?:week|month))\b", RegexOptions.IgnoreCase)]
    internal static partial Regex FamilyEventScheduleRegex();
}
