using System.Text.RegularExpressions;

namespace Lantedor.Rendatra;

/// <summary>
/// Holds the pattern for recognizing simple statement forms in text.
/// </summary>
public static partial class EvidenceParser
{
    /// <summary>
    /// Matches a pronoun followed by a common verb, or a word followed by a linking verb and another word.
    /// </summary>
    [GeneratedRegex(@"\b(?:i|we|he|she|they|it|that|this|there|you)\s+(?:am|is|are|was|were|have|has|had|do|does|did|will|would|can|could|like|likes|love|loves|hate|hates|work|works|play|plays|got|get|gets)\b|\b\p{L}{2,}\s+(?:is|are|was|were)\s+\p{L}", RegexOptions.IgnoreCase)]
    private static partial Regex PronounVerbRegex();
}
