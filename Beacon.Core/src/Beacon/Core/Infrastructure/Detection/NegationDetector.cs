/*
 * Supplies a source-generated, case-insensitive regex that finds English negation phrases such as
 * "did not" or "won't".
 */
using System.Text.RegularExpressions;

namespace Beacon.Core.Infrastructure.Detection
{
    partial class NegationDetector
    {
        /// <summary>
        /// Apostrophes may be straight, curly or missing; "cannot"/"can't" before "stand" is
        /// skipped, so "can't stand cats" fails to match.
        /// </summary>
        [GeneratedRegex(@"\b(?:(?:do|does|did)\s+not|don['’]?t|doesn['’]?t|didn['’]?t|(?:am|is|are|was|were)\s+not|isn['’]?t|aren['’]?t|wasn['’]?t|weren['’]?t|no\s+longer|never|not\s+(?:going|planning|working|living|studying|having|owning)|cannot\s+(?!stand\b)|can['’]?t\s+(?!stand\b)|won['’]?t|wouldn['’]?t|couldn['’]?t|shouldn['’]?t)\b", RegexOptions.IgnoreCase)]
        private static partial Regex NegatedContractionRegex2();
    }
}
