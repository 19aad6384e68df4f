using System.CodeDom.Compiler;

namespace System.Text.RegularExpressions.Generated
{
    [GeneratedCode("System.Text.RegularExpressions.Generator", "8.0.14.42015")]
    internal sealed class ChangeIntentRegex : Regex
    {
        /// <summary>Cached, thread-safe singleton instance.</summary>
        internal static readonly ChangeIntentRegex Instance = new ChangeIntentRegex();

        /// <summary>Initializes the instance.</summary>
        private ChangeIntentRegex()
            : base("\\b(?:i|we|i['’]?m|im|we['’]?re|i['’]?ve|ive|we['’]?ve|weve)\\s+(?:(?:am|are|have|had)\\s+)?(?:been\\s+)?(?:(?:finally|recently|now)\\s+)?(?:to\\s+)?(?:chang(?:e|ed|ing)|switch(?:ed|ing)?|mov(?:e|ed|ing)|rearrang(?:e|ed|ing)|adjust(?:ed|ing)?|reduc(?:e|ed|ing)|cut(?:ting)?\\s+back(?:\\s+on)?|stop(?:ped|ping)?|quit(?:ting)?|gave\\s+up|giv(?:e|ing)\\s+up|paus(?:e|ed|ing)|leave|leaving|left|start(?:ed|ing)?|begin|began|beginning|open(?:ed|ing)?|launch(?:ed|ing)?|found(?:ed|ing)?|creat(?:e|ed|ing)|tak(?:e|ing)|took|taken)\\b",
                   RegexOptions.IgnoreCase)
        {
        }
    }
}
