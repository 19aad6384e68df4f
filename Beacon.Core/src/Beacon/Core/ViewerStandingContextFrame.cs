/*
 * Sorts one viewer statement into a memory category by testing it against a fixed series of
 * case-insensitive regular expressions, each anchored at the start of the text. Most patterns
 * begin with the shared Self prefix, so they only accept first-person openings. Category returns
 * the category of the first pattern that matches.
 */
using System.Text.RegularExpressions;

namespace Beacon.Core;

internal static class ViewerStandingContextFrame
{
    /// <summary>
    /// Accepts a bare "i", "i am", "i have been", "i'm", "we", "we are" or "we're", with a straight
    /// or curly apostrophe or none, and always needs trailing whitespace.
    /// </summary>
    private const string Self =
        """(?:i\s+(?:(?:am|have\s+been)\s+)?|i['’]?m\s+|we\s+(?:are\s+)?|we['’]?re\s+)""";

    /// <summary>
    /// The first match in this order wins, and text that matches nothing yields null. For example,
    /// "we're engaged!" matches Relationship, because that pattern allows only an optional
    /// "happily", a status word and end punctuation.
    /// </summary>
    internal static MemoryCategory? Category(string value)
    {
        if (Enrollment.IsMatch(value)) return MemoryCategory.Education;
        if (CareerTraining.IsMatch(value)) return MemoryCategory.Goals;
        if (Relationship.IsMatch(value)) return MemoryCategory.Relationship;
        if (OwnedBreed.IsMatch(value)) return MemoryCategory.Pets;
        if (HobbyDeclaration.IsMatch(value)) return MemoryCategory.Hobbies;
        if (HabitCessation.IsMatch(value)) return MemoryCategory.Health;
        if (CommittedTravel.IsMatch(value) || DatedAchievement.IsMatch(value))
            return MemoryCategory.UpcomingEvents;
        return NamedRelation.IsMatch(value) ? MemoryCategory.Family : null;
    }

    private static readonly Regex Enrollment = new(
        "^" + Self + """(?:go|going)\s+to\s+(?:a\s+)?(?:university|college|school)\s+(?:for|to\s+study)\s+\p{L}""",
        RegexOptions.IgnoreCase);
    private static readonly Regex CareerTraining = new(
        "^" + Self + """training\s+to\s+(?:become|be)\s+(?:a|an)\s+\p{L}""", RegexOptions.IgnoreCase);
    private static readonly Regex Relationship = new(
        "^" + Self + """(?:happily\s+)?(?:married|engaged|divorced|widowed)\s*[.!]?\s*$""",
        RegexOptions.IgnoreCase);
    /// <summary>
    /// Skips Self and needs "i" or "we" directly before have, own or keep, followed by a count word
    /// or digits.
    /// </summary>
    private static readonly Regex OwnedBreed = new(
        """^(?:i|we)\s+(?:have|own|keep)\s+(?:a|an|one|two|three|\d+)\s+(?:golden\s+retrievers?|german\s+shepherds?|labradors?|retrievers?|shepherds?)\b""",
        RegexOptions.IgnoreCase);
    private static readonly Regex HobbyDeclaration = new(
        """^(?:my|our)\s+hobb(?:y|ies)\s+(?:is|are|includes?)\s+\p{L}""", RegexOptions.IgnoreCase);
    private static readonly Regex HabitCessation = new(
        """^(?:i|we)(?:['’]ve|\s+have)?\s+(?:quit|stopped|gave\s+up)\s+(?:smoking|vaping|drinking\s+alcohol)\s*[.!]?\s*$""",
        RegexOptions.IgnoreCase);
    private static readonly Regex CommittedTravel = new(
        "^" + Self + """(?:booked|reserved|scheduled)\s+(?:a|our|my)\s+(?:trip|vacation|holiday)\s+(?:to|in)\s+\p{L}""",
        RegexOptions.IgnoreCase);
    /// <summary>
    /// The date word must come within 60 characters after the event and cannot cross a period,
    /// exclamation mark or question mark.
    /// </summary>
    private static readonly Regex DatedAchievement = new(
        "^" + Self + """(?:running|competing\s+in|participating\s+in)\s+(?:a|the|my)\s+(?:marathon|triathlon|championship)\b[^.!?]{0,60}\b(?:on|next|this|tomorrow)\b""",
        RegexOptions.IgnoreCase);
    private static readonly Regex NamedRelation = new(
        """^(?:my|our)\s+(?:wife|husband|partner|girlfriend|boyfriend|son|daughter)\s+(?:his|her|their)\s+name\s+is\s+\p{L}""",
        RegexOptions.IgnoreCase);
}
