/*
 * Two case-insensitive patterns that flag likely questions in text, each capturing in group 1 the
 * word or words asked about.
 */
using System.Text.RegularExpressions;

namespace Beacon.Core
{
    public static partial class BeaconIntentRegexes
    {
        public static readonly Regex ProbableQuestion = VerbQuestionRegex();

        public static readonly Regex ProbableContentQuestion = WhQuestionRegex();

        /// <summary>
        /// Matches only at text start or after . ? or !; "ok so is the server down" skips two
        /// fillers and captures "the server".
        /// </summary>
        [GeneratedRegex(
            @"(?:^|[.?!]\s*)(?:(?:so|and|but|wait|ok|okay|hey|yo|also|hmm|oh|omg)\s+){0,2}" +
                @"(?:does|did|do|is|was|are|were|has|have|had|can|could|will|would)\s+" +
                @"(" +
                    @"(?:\p{L}[\p{L}\p{N}_]*\s+){0,1}\p{L}[\p{L}\p{N}_]*" + // captures optional modifier + noun
                @")\b",
            RegexOptions.IgnoreCase
        )]
        private static partial Regex VerbQuestionRegex();

        /// <summary>
        /// Needs a contraction such as "what's" or "whats"; "what's up" captures "up".
        /// </summary>
        [GeneratedRegex(
            @"\b(?:what|when|why|who|whose|which)[’']?s\s+(\p{L}[\p{L}\p{N}_]*)\b",
            RegexOptions.IgnoreCase
        )]
        private static partial Regex WhQuestionRegex();
    }
}
