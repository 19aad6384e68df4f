using System.Text.RegularExpressions;

namespace Beacon.Core;

public static partial class ChangeDetector
{
    // Correction markers such as "but", "actually", "however", "instead",
    // "changed my mind", "i meant", "i take that back", "correction" and
    // "to correct (that)", each bounded by word boundaries, or a leading
    // "no" followed by punctuation, e.g. "no, the API is down".
    [GeneratedRegex(
        @"\b(?:but|actually|however|instead|changed\s+my\s+mind(?:\s*[:,;-]\s*)?|i\s+meant|i\s+take\s+that\s+back|correction(?:\s*[:,;-]\s*)?|to\s+correct(?:\s+that)?)\b"
        + @"|\bno\s*[,!:;]\s*",
        RegexOptions.IgnoreCase)]
    internal static partial Regex CorrectionMarkerRegex();
}
