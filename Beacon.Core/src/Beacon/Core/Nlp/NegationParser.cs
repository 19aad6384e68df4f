using System.Text.RegularExpressions;

namespace Beacon.Core.Nlp
{
    /// <summary>
    /// Implements Negex-like rules to detect if a word in a sentence is negated
    /// </summary>
    public static partial class NegationParser
    {

        /// <summary>
        /// Regex detect negation words and expressions
        /// </summary>
        [GeneratedRegex(@"\b(?:(?:do|does|did)\s+not|don['’]?t|doesn['’]?t|didn['’]?t|(?:am|is|are|was|were)\s+not|isn['’]?t|aren['’]?t|wasn['’]?t|weren['’]?t|haven['’]?t|hasn['’]?t|hadn['’]?t|can['’]?t\s+(?!stand\b)|cannot\s+(?!stand\b)|won['’]?t|wouldn['’]?t|couldn['’]?t|shouldn['’]?t|never|not\s+(?:going|planning|working|living|studying|having|owning)|no\s+longer)\b",
            RegexOptions.IgnoreCase)]
        private static partial Regex NegatedContractionRegex();

        /// <summary>
        /// Return true if sentence contains negation
        /// </summary>
        /// <param name="sentence">Input sentence</param>
        /// <returns></returns>
        public static bool SentenceContainsNegations(string sentence)
        {
            // A bare "not" counts only before going, planning, working, living, studying, having
            // or owning. "Can't" and "cannot" count only when whitespace and a word other than
            // "stand" follow. The apostrophe is optional, so "dont" matches. A null sentence
            // throws ArgumentNullException.
            return NegatedContractionRegex().IsMatch(sentence);
        }
    }
}
