/*
 * Decides whether text states a relationship milestone of the speaker: a shared duration with a
 * partner, or the speaker's own divorce. IsViewerFact returns false whenever a listed relative or
 * acquaintance is followed by a divorce predicate, even if a viewer pattern also matches.
 */
using System.Text.RegularExpressions;

namespace Beacon.Core;

internal static class ViewerRelationshipMilestoneFrame {
    /// <summary>
    /// The partner form needs exactly one name word between the relation and "and i", so "my wife
    /// and I" fails here. "we have been married for 12 years" matches through the "we" branch.
    /// </summary>
    private static readonly Regex SharedDuration = new(
        "^\\s*(?:my\\s+(?:partner|girlfriend|boyfriend|wife|husband|spouse|fianc[eé]e?)\\s+[\\p{L}][\\p{L}'’-]*\\s+and\\s+i|we)\\s+(?:have\\s+been\\s+)?(?:together|dating|married|engaged)\\s+(?:for\\s+)?(?:\\d+|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve)\\s+(?:years?|months?)\\b" +
        "|^\\s*my\\s+(?:partner|girlfriend|boyfriend|wife|husband|spouse|fianc[eé]e?)\\s+[\\p{L}][\\p{L}'’-]*\\s+and\\s+i\\s+(?:just\\s+)?celebrated\\s+(?:\\d+|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve)\\s+(?:years?|months?)\\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static readonly Regex SoleViewerDivorce = new(
        "^\\s*my\\s+divorce\\s+(?:was\\s+)?(?:finally\\s+)?(?:finalized|completed|granted)\\b" +
        "|^\\s*(?:i|we)\\s+(?:got|was|were|am|are)\\s+divorced\\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static readonly Regex ThirdPartyDivorce = new(
        "^\\s*my\\s+(?:cousin|sister|brother|friend|coworker|co[- ]?worker|colleague|roommate|housemate|neighbor|neighbour|boss|landlord)\\b[^.!?;]{0,50}\\b(?:got|was|were|is|are|getting|finalized|finalised)\\s+(?:a\\s+)?divorc(?:e|ed|ing)\\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    internal static bool IsViewerFact(string value) {
        return !ThirdPartyDivorce.IsMatch(value) && (SharedDuration.IsMatch(value) || SoleViewerDivorce.IsMatch(value));
    }
}
