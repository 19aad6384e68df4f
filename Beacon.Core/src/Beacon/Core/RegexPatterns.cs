/*
 * Three source-generated, case-insensitive regexes that spot name introductions, scheduled events
 * and school-level mentions in text.
 */
using System.Text.RegularExpressions;

namespace Beacon.Core;

internal static partial class RegexPatterns
{
    /// <summary>
    /// The value group takes a letter plus at least one more letter, apostrophe or hyphen, so "goes
    /// by Mary-Ann" captures Mary-Ann.
    /// </summary>
    [GeneratedRegex(@"\b(?:named|called|nicknamed|name\s+is|goes\s+by)\s+(?<value>\p{L}[\p{L}'-]{1,})\b", RegexOptions.Compiled | RegexOptions.IgnoreCase)]
    internal static partial Regex NameIntroductionRegex();

    [GeneratedRegex(@"\b(?:interview|appointment|surgery|wedding|graduation|concert|vacation|audition|exam)\b", RegexOptions.Compiled | RegexOptions.IgnoreCase)]
    internal static partial Regex AppointmentRegex();

    /// <summary>
    /// A preposition must come first: "in high school" matches, a bare "high school" does not.
    /// </summary>
    [GeneratedRegex(@"\b(?:since|after|before|during|in|at|from|when\s+i\s+was\s+(?:in|at))\s+(?:middle|high|elementary|grade|primary|secondary|grammar)\s+school\b", RegexOptions.Compiled | RegexOptions.IgnoreCase)]
    internal static partial Regex SchoolLevelRegex();
}
