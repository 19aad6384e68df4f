/*
 * Flags sentences where a named activity is called the viewer's own obsession, passion or hobby
 * for a stated length of time, using one regex.
 */
using System.Text.RegularExpressions;

namespace Beacon.Core;

/// <summary>
/// Recognizes first-person duration claims that may be mislabeled as a third person's hobby.
/// </summary>
internal static class ViewerActivitySemanticFrame
{
    private const string Duration =
        "(?:(?:(?:about|almost|nearly)\\s+)?(?:\\d+|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|many|several)\\s+)?(?:days?|weeks?|months?|years?)";

    internal static bool IsOngoingPersonalObsession(string value) =>
        OngoingPersonalObsession.IsMatch(value);

    /// <summary>
    /// The lookahead rejects a pronoun or article opener, which leaves a topic of one to six words:
    /// "Chess has been my obsession for years" matches, "His chess has been..." does not.
    /// </summary>
    private static readonly Regex OngoingPersonalObsession =
        new($@"^(?!\s*(?:i|we|my|our|his|her|their|a|an|the)\b)[\p{{L}}][\p{{L}}'’-]*(?:[ -][\p{{L}}][\p{{L}}'’-]*){{0,5}}\s+(?:has|have)\s+been\s+(?:my|our)\s+(?:(?:main|current|weekend|longstanding|long[- ]time)\s+)?(?:obsession|passion|hobby)\b[^.!?;]{{0,35}}\b(?:for|since)\s+(?:{Duration})\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
}
