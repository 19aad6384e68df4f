/*
 * Holds two source-generated, case-insensitive regexes that detect well-wishing phrases in text.
 */
using System.Text.RegularExpressions;

namespace Beacon.Core.Internal.Mentions;

internal static partial class Patterns
{
    [GeneratedRegex(
        @"\b(?:good\s+luck|best\s+of\s+luck|happy\s+birthday|congrats|congratulations|welcome\s+back|feel\s+better|safe\s+travels)\s*[,!]?\s+(?:to\s+)?@?(\p{L}[\p{L}\p{N}_]*)\b",
        RegexOptions.IgnoreCase)]
    public static partial Regex GreetingNameRegex();

    /// <summary>
    /// Has no capture group, and the closing \b keeps "hopeful" from matching "hope".
    /// </summary>
    [GeneratedRegex(
        @"\b(?:good\s+luck|best\s+of\s+luck|happy\s+birthday|congrats|congratulations|hope|hoping|wish|wishing|fingers\s+crossed|welcome\s+back|feel\s+better|safe\s+travels|proud\s+of|excited\s+for|thinking\s+of)\b",
        RegexOptions.IgnoreCase)]
    public static partial Regex WishPhraseRegex();
}
