/*
 * Recognizes sentences about a pregnancy, a new child, or a relative moving into residential care,
 * and tells the speaker's own case apart from a partner's or another person's. IsViewerTransition
 * accepts any of four cases: an explicit first-person or partner pregnancy, a birth or parenthood
 * clause, a care move for a listed relative, or a loose pregnancy cue in text that starts with
 * I/we or matches the partner pattern. IsViewerPartnerTransition and IsThirdPartyPregnancy each
 * expose a single pattern. The three methods share no state.
 */
using System.Text.RegularExpressions;

namespace Beacon.Core;

internal static class FamilySemanticFrame {
    private static readonly Regex ViewerPregnancy = new(
        "^\\s*(?:i|we)\\s+(?:(?:am|are|was|were|have\\s+been)\\s+)(?:(?:\\d+|one|two|three|four|five|six|seven|eight|nine|ten)\\s+(?:months?|weeks?)\\s+)?pregnant\\b" +
        "|^\\s*(?:i|we)\\s+(?:am|are|were)\\s+expecting\\s+(?:(?:a|an|our|the)\\s+)?(?:(?:first|second|third|fourth|fifth)\\s+)?(?:baby|babies|child|children|twins?|son|daughter|boy|girl)\\b" +
        "|^\\s*my\\s+(?:wife|husband|partner|girlfriend|boyfriend|spouse|fianc[eé]e?)\\s+(?:is|are|was|were|has\\s+been)\\s+(?:(?:\\d+|one|two|three|four|five|six|seven|eight|nine|ten)\\s+(?:months?|weeks?)\\s+)?pregnant\\b" +
        "|^\\s*my\\s+(?:wife|husband|partner|girlfriend|boyfriend|spouse|fianc[eé]e?)\\s+(?:is|are|was|were|has\\s+been)\\s+expecting\\s+(?:(?:a|an|our|the)\\s+)?(?:(?:first|second|third|fourth|fifth)\\s+)?(?:baby|babies|child|children|twins?|son|daughter|boy|girl)\\b" +
        "|^\\s*my\\s+(?:wife|husband|partner|girlfriend|boyfriend|spouse|fianc[eé]e?)\\s+and\\s+i\\s+(?:am|are)\\s+expecting\\s+(?:(?:a|an|our|the)\\s+)?(?:(?:first|second|third|fourth|fifth)\\s+)?(?:baby|babies|child|children|twins?|son|daughter|boy|girl)\\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Example: "My coworker from accounting is pregnant" matches, because the predicate falls
    /// within 35 characters that contain no terminator.
    /// </summary>
    private static readonly Regex OtherPersonPregnancy = new(
        "^\\s*my\\s+(?:coworker|co[- ]?worker|colleague|roommate|housemate|neighbor|neighbour|friend|bestie|boss|manager|landlord|cousin|aunt|uncle)\\b[^.!?;]{0,35}\\b(?:is|are|was|were|has\\s+been)\\s+(?:(?:\\d+|one|two|three|four|five|six|seven|eight|nine|ten)\\s+(?:months?|weeks?)\\s+)?(?:pregnant|expecting)\\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Unlike ViewerPregnancy, this does not require a child noun after "expecting". So "my wife is
    /// expecting" returns true from IsViewerPartnerTransition, yet false from IsViewerTransition,
    /// where PregnancyCues needs a word after "expecting".
    /// </summary>
    private static readonly Regex PartnerPregnancy = new(
        "^\\s*my\\s+(?:wife|husband|partner|girlfriend|boyfriend|spouse|fianc[eé]e?)\\s+(?:is|are|was|were|has\\s+been)\\s+(?:(?:\\d+|one|two|three|four|five|six|seven|eight|nine|ten)\\s+(?:months?|weeks?)\\s+)?(?:pregnant|expecting)\\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Example: "My mom was moved into a nursing home" matches, with "was" inside the 45-character
    /// gap.
    /// </summary>
    private static readonly Regex ViewerFamilyCareTransition = new(
        "^\\s*my\\s+(?:mom|mum|dad|mother|father|parent|parents|grandma|grandpa|grandmother|grandfather|aunt|uncle|sister|brother|wife|husband|partner|son|daughter|child|children)\\b[^.!?;]{0,45}\\b(?:moved?|moving|placed|placing|transferred|transferring)\\s+(?:into|to)\\s+(?:an?\\s+)?(?:assisted\\s+living(?:\\s+home|\\s+facility)?|nursing\\s+home|memory\\s+care|care\\s+home|residential\\s+care)\\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static readonly Regex ExistingFamilyChange = new(
        "\\b(?:we|i)\\s+(?:welcomed|had|have|raised|raise)\\s+(?:a\\s+)?(?:new\\s+)?(?:baby|infant|child|daughter|son)\\b" +
        "|\\b(?:we|i)\\s+(?:became|are)\\s+(?:new\\s+)?parents?\\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static readonly Regex PregnancyCues = new(
        "\\b(?:pregnant|expecting\\s+(?:a|an|our|the|first|second|third|baby|babies|child|children|twins?|son|daughter|boy|girl))\\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so the I/we-or-partner requirement applies only to the
    /// PregnancyCues branch.
    /// </summary>
    internal static bool IsViewerTransition(string value) {
        return ViewerPregnancy.IsMatch(value) ||
            ExistingFamilyChange.IsMatch(value) ||
            ViewerFamilyCareTransition.IsMatch(value) ||
            PregnancyCues.IsMatch(value) &&
                (Regex.IsMatch(value, "^\\s*(?:i|we)\\b", RegexOptions.IgnoreCase) || PartnerPregnancy.IsMatch(value));
    }

    internal static bool IsViewerPartnerTransition(string value) {
        return PartnerPregnancy.IsMatch(value);
    }

    internal static bool IsThirdPartyPregnancy(string value) {
        return OtherPersonPregnancy.IsMatch(value);
    }
}
