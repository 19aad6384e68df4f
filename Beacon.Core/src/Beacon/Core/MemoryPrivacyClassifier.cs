/*
 * Assigns text a sensitivity level by regex matching. Blocked patterns are checked first, then
 * protected-attribute and review patterns, and anything else is Normal.
 */
using System.CodeDom.Compiler;
using System.Text.RegularExpressions;
namespace Beacon.Core;
public static partial class MemoryPrivacyClassifier {
    /// <summary>
    /// Matches credential words, three-two-four digit groups, runs of 13 to 19 digits with optional
    /// spaces or hyphens, email and phone shapes, sexual terms, current-location phrases and
    /// self-harm terms.
    /// </summary>
    [GeneratedRegex(@"\b(?:password|passcode|pin)\b|\b\d{3}[-.\s]\d{2}[-.\s]\d{4}\b|\b(?:\d[ -]*?){13,19}\b|\b[A-Z0-9._%+-]+@[A-Z0-9.-]+\.[A-Z]{2,}\b|\b(?:\+?1[-.\s]?)?\(?\d{3}\)?[-.\s]\d{3}[-.\s]\d{4}\b|\b(?:sexual|sex life)\b|\b(?:right now at|currently at)\b|\b(?:suicidal|self[-\s]?harm\w*|overdose)\b", RegexOptions.IgnoreCase)] private static partial Regex BlockedRegex();
    /// <summary>
    /// A number of up to six digits, one to five words and a street suffix, so "12 Oak Lane"
    /// matches.
    /// </summary>
    [GeneratedRegex(@"\b\d{1,6}\s+[A-Za-z0-9.'-]+(?:\s+[A-Za-z0-9.'-]+){0,4}\s+(?:street|st|avenue|ave|road|rd|lane|ln|drive|dr|boulevard|blvd)\b", RegexOptions.IgnoreCase)] private static partial Regex ExactAddressRegex();
    [GeneratedRegex(@"\b(?:depressed|depression|bipolar|schizophreni\w*|psychosis|anorexi\w*|bulimi\w*|ptsd)\b|\b(?:alcoholic|addiction|rehab|relapse|sobriety|sober)\b|\b(?:gay|lesbian|bisexual|transgender|trans|nonbinary|non[-\s]binary|asexual|queer|closeted)\b|\b(?:my|the)\s+(?:therapist|psychiatrist|counsellor|counselor|medication|meds|diagnosis|prescription)\b|\b(?:chemo|chemotherapy|miscarriage|abortion)\b|\b(?:diagnosed with|i have)\s+(?:cancer|diabetes|depression|bipolar|hiv|aids)\b|\b(?:democrat|republican|liberal|conservative|christian|muslim|jewish|hindu|atheist)\b", RegexOptions.IgnoreCase)] private static partial Regex ProtectedAttributeRegex();
    [GeneratedRegex(@"\b(?:i (?:had|need|am having) surgery|i(?:'m| am) in (?:the )?hospital|health issue)\b", RegexOptions.IgnoreCase)] private static partial Regex ReviewRegex();
    /// <summary>
    /// Because blocked checks come first, text matching both a blocked and a review pattern is
    /// Blocked.
    /// </summary>
    public static SensitivityLevel Classify(string text) { if (BlockedRegex().IsMatch(text) || ExactAddressRegex().IsMatch(text)) return SensitivityLevel.Blocked; if (IsProtectedAttribute(text) || ReviewRegex().IsMatch(text)) return SensitivityLevel.ReviewRequired; return SensitivityLevel.Normal; }
    /// <summary>
    /// Null, empty or whitespace text is reported as not protected.
    /// </summary>
    public static bool IsProtectedAttribute(string text) => !string.IsNullOrWhiteSpace(text) && ProtectedAttributeRegex().IsMatch(text);
}
