namespace System.Text.RegularExpressions.Generated
{
    using System.Text.RegularExpressions;

    /// <summary>Regex matching a relative or friend being quoted, such as "my mom said" or "my friend recommends".</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("System.Text.RegularExpressions.Generator", "8.0.14.42015")]
    internal sealed class FamilyQuoteRegex : Regex
    {
        /// <summary>
        /// Both ends need word boundaries, so "my sons said" or "my mom saidso" never match. Any
        /// whitespace run, including line breaks, may separate the words. Only "wants" requires a
        /// following "me to" before it counts.
        /// </summary>
        private const string Pattern = "\\b(?:my\\s+(?:mom|mum|dad|mother|father|sister|brother|wife|husband|partner|girlfriend|boyfriend|son|daughter|kid|friend|bestie|roommate|housemate|fiance|fiancee|cousin)\\s+(?:said|says|told|thinks|believes|reckons|asked|suggested|suggests|recommended|recommends|wants\\s+me\\s+to))\\b";

        /// <summary>Cached, thread-safe singleton instance.</summary>
        internal static readonly FamilyQuoteRegex Instance = new FamilyQuoteRegex();

        /// <summary>Initializes the instance.</summary>
        private FamilyQuoteRegex()
            : base(Pattern, RegexOptions.IgnoreCase)
        {
        }
    }
}
