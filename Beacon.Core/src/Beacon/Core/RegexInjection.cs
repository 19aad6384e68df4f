using System.Text.RegularExpressions;

namespace Beacon.Core;

public static partial class RegexInjection
{
    // Matches common first-person self-references.
    [GeneratedRegex(@"\b(?:i'?m|i'?ve|we'?re|we'?ve|i|we|im|ive|weve)(?:\s+(?:am|are|is|have|had))?\s+(?:\p{L}+ly\s+)?\p{L}[\p{L}'-]*\b", RegexOptions.IgnoreCase)]
    public static partial Regex FirstPersonVerbRegex();

    // (?:^|\b)(?:my|our)\s+\p{L}+\s+(?:and|&)\s+(?:i|we)\b | \b(?:i|we)\s+(?:and|&)\s+my\s+\p{L}+\b | \bme\s+and\s+my\s+\p{L}+\b
    // Matches my X and I constructs.
    // Loose matching of my..and..I
    [GeneratedRegex(@"(?:^|\b)(?:my|our)\s+\p{L}+\s+(?:and|&)\s+(?:i|we)\b|\b(?:i|we)\s+(?:and|&)\s+my\s+\p{L}+\b|\bme\s+and\s+my\s+\p{L}+\b", RegexOptions.IgnoreCase)]
    public static partial Regex MyAndPhraseRegex();
}
