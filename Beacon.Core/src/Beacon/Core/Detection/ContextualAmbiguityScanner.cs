/*
 * Holds one case-insensitive, source-generated regex that tests whether text opens with a
 * life-event phrase, such as a word ending in "ing", a caregiver role, moving or living, close
 * friends, marriage, a school term or "N years into".
 */
using System.Text.RegularExpressions;

namespace Beacon.Core.Detection;

public static partial class ContextualAmbiguityScanner
{
    /// <summary>
    /// Only ^ anchors the pattern, so just the opening must match, and the \b after each
    /// alternative rejects run-on words: "moved away" matches but "movedx" does not.
    /// </summary>
    [GeneratedRegex(
        @"^(?:" +
        @"\p{L}+ing\b" +
        @"|at\s+the\s+same\b" +
        @"|\p{L}[\p{L}'’-]*\s+(?:named|called)\b" +
        @"|(?:main\s+|primary\s+|full[-\s]?time\s+|part[-\s]?time\s+|sole\s+)?caregivers?\b" +
        @"|(?:moved?|moving|live|living|lived|relocat(?:e|ed|ing)|based|back)\b" +
        @"|(?:my\s+)?(?:best|closest|oldest|longest|childhood)\s+(?:friends?|buddies|mate)\b" +
        @"|(?:married|engaged)\s+to\b" +
        @"|(?:first|second|third|fourth|fifth|sixth|final|last|next)\s+(?:semester|year|term|quarter|grade|program(?:me)?|course)s?\b" +
        @"|(?:\d+|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve)\s+(?:years?|months?)\s+into\b" +
        @")",
        RegexOptions.IgnoreCase)]
    internal static partial Regex LifeEventPhraseRegex();
}
