/*
 * Declares two source-generated, case-insensitive regexes that detect phrases where someone denies
 * something or says they have no plans; both match "not planning".
 */
using System.Text.RegularExpressions;

namespace Beacon.Runtime;

public static partial class DomCommitmentPresentationEnforcement
{
    /// <summary>
    /// Whole phrases only, because of the word boundaries; the apostrophe in "don't" may be
    /// straight, curly or missing.
    /// </summary>
    [GeneratedRegex(
      @"\b(?:not\s+planning|never\s+(?:did|have|lived|worked|owned|said|got)|don['’]?t\s+(?:have|live|work|plan|know|care|mind|want)|nobody\s+(?:told|asked)|no\s+one\s+(?:told|asked)|(?:am|are|'m)\s+staying\s+here)\b",
      RegexOptions.IgnoreCase)]
    private static partial Regex DenialPhraseRegex();

    // "not planning", "don't plan", "no plan", "no plans", "wouldn't", "not going to"
    [GeneratedRegex(
      @"\b(?:not\s+planning|don['’]?t\s+plan|no\s+plans?|wouldn['’]?t|not\s+going\s+to)\b",
      RegexOptions.IgnoreCase)]
    private static partial Regex NoPlanRegex();
}
