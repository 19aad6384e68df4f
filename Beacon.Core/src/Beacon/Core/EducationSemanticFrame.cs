/*
 * Classifies one piece of text as a first-person statement about the speaker's own schooling or
 * training, using case-insensitive, culture-invariant regular expressions. Text that opens with
 * "my" and a listed relation, followed by an education verb, is rejected first. Otherwise the text
 * needs an education verb phrase and an education object. The verb phrase comes either at the
 * start with an optional I/we subject or at the opening of a clause whose subject is dropped. The
 * object is an institution or credential word, a named field after a study verb, or the word
 * "graduated".
 */
using System.Text.RegularExpressions;

namespace Beacon.Core;

internal static class EducationSemanticFrame {
    private static readonly Regex ViewerEducation = new(
        "^\\s*(?:(?:i|we)(?:['’]?(?:m|re|ve))?\\s+(?:(?:am|are|was|were|have\\s+been|recently|just)\\s+)?|(?:finally|back|now)\\s+)?(?:" +
        "major(?:s|ed|ing)?\\s+in|" +
        "minor(?:s|ed|ing)?\\s+in|" +
        "enroll(?:ed|ing)?\\s+in|" +
        "attend(?:ing|ed)?|" +
        "drop(?:ped|ping)?\\s+out\\s+of|" +
        "leave|left|leaving|" +
        "withdraw(?:n|ing)?\\s+from|" +
        "(?:get|gets|getting|got|gotten)\\s+(?:my|our)\\s+(?:degree|diploma|license|licence|certificate|certification|credential|GED|GCSE)|" +
        "became\\s+a\\s+certified|" +
        "stud(?:y|ies|ying)(?!\\s+(?:for|to)\\b)|" +
        "graduated|graduating|" +
        "finish(?:es|ed|ing)?\\s+(?:my|our)|" +
        "do(?:es|ing)?\\s+(?:an?\\s+)?(?:apprenticeship|internship|residency|fellowship|course|program)|" +
        "tak(?:e|es|ing|en)\\s+(?:[\\p{L}][\\p{L}'-]*\\s+){0,3}?(?:classes|courses|lessons)|" +
        "in\\s+(?:an?\\s+)?(?:[\\p{L}][\\p{L}'-]*\\s+){0,3}?(?:school|college|university|academy|institute|campus|conservatory)" +
        ")\\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Catches subject-dropped clauses at the start or after a comma or period, as in "Moved last
    /// year, studying nursing now."
    /// </summary>
    private static readonly Regex ElidedStudyClause = new(
        "(?:^|,\\s*|\\.\\s*)\\s*(?:" +
        "stud(?:y|ies|ying)(?!\\s+(?:for|to)\\b)|" +
        "major(?:s|ed|ing)?\\s+in|" +
        "graduated|graduating|" +
        "finish(?:es|ed|ing)?\\s+(?:my|our)|" +
        "(?:do(?:es|ing)?|tak(?:e|es|ing|en))\\s+(?:an?\\s+)?(?:[\\p{L}][\\p{L}'-]*\\s+){0,2}?(?:apprenticeship|internship|residency|fellowship|classes|courses|lessons)" +
        ")\\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Supplies the object when no payload word appears, so "majoring in biology" passes even
    /// though biology is not in EducationPayload.
    /// </summary>
    private static readonly Regex BareFieldObject = new("\\b(?:stud(?:y|ies|ying)|major(?:s|ed|ing)?\\s+in|minor(?:s|ed|ing)?\\s+in)\\s+(?!(?:for|to)\\b)[\\p{L}][\\p{L}'-]*\\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static readonly Regex EducationPayload = new(
        "\\b(?:school|college|university|program(?:me)?|courses?|classes?|lessons?|apprenticeships?|internships?|residenc(?:y|ies)|fellowships?|campus|major(?:s|ing)?|minor(?:s|ing)?|degree|GED|GCSE|ph\\.?d|masters?|bachelors?|trade\\s+school|art\\s+school|dental\\s+school|culinary\\s+arts|license|licence|certificate|certification|instructor|trade|flight)\\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Example: "My sister just graduated from college" matches, because "graduated" falls within
    /// 45 characters that contain no . ! ? or ;.
    /// </summary>
    private static readonly Regex ThirdPartyEducation = new(
        "^\\s*my\\s+(?:roommate|housemate|neighbor|neighbour|friend|bestie|coworker|co[- ]?worker|colleague|boss|landlord|sister|brother|cousin|aunt|uncle|mother|father|mom|dad|son|daughter|wife|husband|partner|kid|kids)\\b" +
        "[^.!?;]{0,45}\\b(?:major(?:s|ed|ing)?|minor(?:s|ed|ing)?|enroll(?:ed|ing)?|attend(?:ing|ed)?|drop(?:ped|ping)?\\s+out|withdraw(?:n|ing)?|stud(?:y|ies|ying|ied)|tak(?:e|es|ing|en)|do(?:es|ing)?|finish(?:es|ed|ing)?|graduated|graduating)\\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    internal static bool IsViewerState(string value) {
        // The third-party veto runs before anything else, so it wins even when the viewer patterns
        // would match.
        if (ThirdPartyEducation.IsMatch(value)) return false;
        if (!ViewerEducation.IsMatch(value) && !ElidedStudyClause.IsMatch(value)) return false;
        return EducationPayload.IsMatch(value) || BareFieldObject.IsMatch(value) || Regex.IsMatch(value, "\\bgraduated\\b");
    }
}
