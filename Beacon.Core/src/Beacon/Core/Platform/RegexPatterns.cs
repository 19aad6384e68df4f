/*
 * Declares a source-generated, case-insensitive regex that finds whole-word phrases about plans,
 * goals or personal things like a job, pet or birthday.
 */
using System.Text.RegularExpressions;

namespace Beacon.Core.PlatformPatterns;

/// <summary>
/// AOT-friendly regex definitions for future/goal-oriented speech detection.
/// </summary>
public static partial class RegexPatterns
{
    /// <summary>
    /// The \b at each end limits matches to whole words, so "working toward" still matches, but "my
    /// goals" does not.
    /// </summary>
    [GeneratedRegex(
        @"\b(?:trying\s+to|training\s+for|saving\s+for|studying\s+for|working\s+towards?|hope\s+to|planning\s+to|my\s+(?:goal|favorite|favourite|job|school|dog|cat|birthday))\b",
        RegexOptions.IgnoreCase)]
    public static partial Regex FutureGoalMotivation();
}
