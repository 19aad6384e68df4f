namespace MyBeacon.Core.Refactory;

using System.Text.RegularExpressions;

/// <summary>
/// Detects whether a piece of free text mentions a personal medical event
/// (surgery, operation, procedure, treatment, vet or medical visit) about the
/// writer, someone close to them, or one of their pets.
/// </summary>
public static partial class PetCohortTagger
{
    /// <summary>
    /// 'i', 'my &lt;relative/friend&gt;' or 'my &lt;pet&gt; [name]', followed by
    /// had/has/needs/is having/was recovering from and a medical keyword.
    /// </summary>
    [GeneratedRegex(
        @"\b(?:i|my\s+(?:(?:mom|mum|dad|mother|father|sister|brother|wife|husband|partner|girlfriend|boyfriend|son|daughter|kid|friend|roommate|fiance|fiancee|cousin)|(?:dog|cat|pet|puppy|kitten)(?:\s+[\p{L}][\p{L}'-]{1,})?))\s+(?:just\s+)?(?:had|has|needs?|is\s+(?:having|recovering\s+from)|was\s+(?:having|recovering\s+from))\s+(?:an?\s+)?(?:surgery|operation|procedure|treatment|vet\s+(?:visit|appointment)|medical\s+(?:visit|appointment))\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex FamilyMedicalEventRegex();

    /// <summary>
    /// Returns true when the text mentions a personal medical event.
    /// </summary>
    /// <param name="text">The free text to check.</param>
    /// <returns>True on a match; false for null, empty or non-matching text.</returns>
    public static bool IsPersonalMedical(string? text)
    {
        return string.IsNullOrEmpty(text)
            ? false
            : FamilyMedicalEventRegex().IsMatch(text);
    }
}
