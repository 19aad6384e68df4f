/*
 * Holds two source-generated, case-insensitive patterns: one matches text that opens with filler
 * interjections and then a plan-like noun, and the other extracts words.
 */
using System.Text.RegularExpressions;

namespace BeaconNew.Core;

public static partial class CancellationRequestGuard
{
    /// <summary>
    /// The pattern is anchored at the start, so "sorry, the whole trip" matches.
    /// </summary>
    [GeneratedRegex(
        "^(?:(?:actually|sorry|my\\s+bad|oops|wait|no\\s+wait|wait\\s*no|never\\s?mind|nvm|forget\\s+(?:it|that))\\b[,!:;\\s-]*)*(?:(?:the|this|that|my|our)\\s+)?(?:whole\\s+)?(?:trip|plan|thing|deal|move|visit|party|it|this|that|everything|one)\\b",
        RegexOptions.IgnoreCase
    )]
    internal static partial Regex CorrectionPhraseRegex2();

    /// <summary>
    /// Apostrophes stay inside tokens.
    /// </summary>
    [GeneratedRegex("[a-z']+", RegexOptions.IgnoreCase)]
    internal static partial Regex WordRegex();
}
