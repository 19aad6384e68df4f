/*
 * Supplies a source-generated, case-insensitive regex matching first-person claims of a numeric
 * stat or of a balance, score, rank, level or streak.
 */
using System.Text.RegularExpressions;

namespace Beacon.Core.Modeling;

public static partial class NumberEmphasisEngine
{
    /// <summary>
    /// The second alternative accepts any non-space token after is, was or hit, so it need not be a
    /// number.
    /// </summary>
    [GeneratedRegex(
        @"\b(?:i\s+have|i'?ve\s+got|my)\s+\d[\d,.]*\s+(?:points?|coins?|credits?|tokens?|tickets?|gold|gems?|lives?|kills?|wins?|losses?|xp|health|mana|followers?|viewers?|messages?)\b|\bmy\s+(?:balance|score|rank|level|streak)\s+(?:is|was|hit)\s+\S+",
        RegexOptions.IgnoreCase)]
    internal static partial Regex ClaimedStatRegex();
}
