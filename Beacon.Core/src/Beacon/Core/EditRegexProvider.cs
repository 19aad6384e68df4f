/*
 * Exposes one case-insensitive, source-generated regex that flags phrases pairing a verb with a
 * pronoun, such as "love it" or "no longer have them", plus "been there" and "there for" or "there
 * since".
 */
using System.Text.RegularExpressions;

namespace Beacon.Core;

public sealed partial class EditRegexProvider : IEditRegexProvider
{
    private const RegexOptions EditSignalRegexOptions = RegexOptions.IgnoreCase;

    /// <summary>
    /// The trailing \b stops partial words from matching, so "use them" matches but "use theme"
    /// does not.
    /// </summary>
    [GeneratedRegex(
        "\\b(?:like|love|hate|prefer|enjoy|dislike|want|got|bought|own|have|keep|keeping|call|respect|miss|know|visit|help|support|build|building|make|making|finish|finishing|start|starting|repair|repairing|restore|restoring|create|creating|write|writing|paint|painting|sew|sewing|install|installing|use|using|take|taking)\\s+(?:it|that|this|those|these|them|him|her)\\b|\\b(?:had|have|having|kept|missing|dont\\s+have|no\\s+longer\\s+have)\\s+(?:it|that|this|those|these|them|him|her)\\b|\\bbeen\\s+there\\b|\\bthere\\s+(?:for|since)\\b",
        EditSignalRegexOptions)]
    private static partial Regex OpinionRegex();

    public Regex GetEditSignalRegex() => OpinionRegex();
}
