/*
 * Declares a generated, case-insensitive regex matching text that opens with phrases like "it's
 * been three years since" followed by my/our/I/we or a year.
 */
using System.Text.RegularExpressions;

namespace Beacon.Core
{
    public static partial class Filter
    {
        /// <summary>
        /// The year branch needs 19 or 20 plus two digits and a word boundary, so "since 2015"
        /// matches but "since 20155" does not.
        /// </summary>
        [GeneratedRegex(@"^\s*it\s+(?:(?:has|have)\s+been|['’]s\s+been|was|is)\s+(?:(?:about|almost|nearly|over|just|around)\s+)?(?:\d+|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|a\s+couple(?:\s+of)?|a\s+few|several|many)\s+(?:days?|weeks?|months?|years?|decades?)\s+since\s+(?:(?:my|our)\s+[\p{L}]|(?:i|we)\s+[\p{L}]|(?:19|20)\d{2}\b)", RegexOptions.IgnoreCase)]
        private static partial Regex SinceDurationRegex();
    }
}
