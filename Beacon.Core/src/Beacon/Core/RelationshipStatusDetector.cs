using System.Text.RegularExpressions;

namespace Beacon.Core;

/// <summary>
/// Matches message text that reports the end of a relationship.
/// Keep it lean: we only care about breakups and divorces (not engagements or marriages).
/// </summary>
public partial class RelationshipStatusDetector
{
    [GeneratedRegex(
        @"\b(?:" +
        // "me and my <person>" subject
        @"me\s+and\s+(?:my|our)\s+\p{L}+" +
        @"|" +
        // "my <person> and i/me" subject inverted
        @"(?:my|our)\s+\p{L}+\s+and\s+(?:i|me)" +
        @")\s+(?:have\s+|has\s+)?(?:" +
        // "broke up" and variants.
        @"broke\s+up|broken\s+up|split\s+up|separated" +
        @"|are\s+getting\s+(?:a\s+)?divorc(?:e|ed)|got\s+(?:a\s+)?divorc(?:e|ed)" +
        @")\b" +
        @"|" +
        // Named subject: "<Name> and I/we have broke up".
        @"\b\p{Lu}[\p{L}']+\s+and\s+(?:i|we)\s+(?:have\s+)?(?:broke\s+up|broken\s+up|split\s+up|separated)\b" +
        @"|" +
        // "me and <name> have broke up": referring to a partner by name.
        @"\bme\s+and\s+\p{L}[\p{L}']+\s+(?:have\s+)?(?:broke\s+up|broken\s+up|split\s+up|separated)\b" +
        @"|" +
        // Self-report on our own status ("i broke up", "we broke up", "i got divorced").
        @"\b(?:i|we)\s+(?:just\s+)?(?:broke\s+up|split\s+up|got\s+divorced|am\s+getting\s+(?:a\s+)?divorced|am\s+divorced\s+now)\b",
        RegexOptions.IgnoreCase)]
    internal static partial Regex BreakupPhraseRegex();
}
