/*
 * Classifies medical mentions from the viewer: a named test or procedure tied to a near date, a
 * treatment repeated on a schedule, or any procedure word at all. Each public check runs its own
 * regexes; the recurring check needs both a frequency phrase and a treatment noun, which may
 * appear in either order.
 */
using System.Text.RegularExpressions;

namespace Beacon.Core;

/// <summary>
/// Recognizes frames in which the viewer reports an upcoming medical procedure or a recurring
/// treatment.
/// </summary>
internal static class MedicalSemanticFrame
{
    private const string Procedure =
        "(?:MRIs?|CT\\s+scans?|PET\\s+scans?|endoscop(?:y|ies)|colonoscopy|colonoscopies|biops(?:y|ies)|ultrasounds?|x-?rays?|bloodwork|lab\\s+work|scans?|procedures?)";

    internal static bool IsViewerUpcomingOccasion(string value) =>
        ViewerUpcomingProcedure.IsMatch(value);

    /// <summary>
    /// Both must match: ViewerRecurringTreatment supplies the subject and frequency,
    /// TreatmentSubject the kind of care.
    /// </summary>
    internal static bool IsViewerRecurringTreatment(string value) =>
        ViewerRecurringTreatment.IsMatch(value) && TreatmentSubject.IsMatch(value);

    /// <summary>
    /// Unanchored, so a procedure word anywhere counts, with no subject or date needed.
    /// </summary>
    internal static bool IsMedicalProcedure(string value) =>
        Regex.IsMatch(value, $@"\b{Procedure}\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private const string FutureAnchor =
        "(?:today|tonight|tomorrow|tmr|tmrw|tmw|this\\s+(?:week|weekend|month)|" +
        "next\\s+(?:week|weekend|month|monday|tuesday|wednesday|thursday|friday|saturday|sunday)|" +
        "on\\s+(?:monday|tuesday|wednesday|thursday|friday|saturday|sunday)|" +
        "monday|tuesday|wednesday|thursday|friday|saturday|sunday|" +
        "january|february|march|april|may|june|july|august|september|october|november|december)";

    private const string Count =
        "(?:one|two|three|four|five|six|seven|eight|nine|ten|\\d+)";

    private static readonly Regex ViewerUpcomingProcedure =
        new($@"^\s*(?:(?:(?:i|we)\s+(?:(?:am|are)\s+)?|(?:am|are)\s+)(?:gotta\s+get|(?:have|has|got)\s+to\s+get|need(?:s)?\s+to\s+get|have|has|got|get|getting|having|undergoing|going\s+for)|(?:i|we)['’]?ve(?:\s+got)?|(?:gotta\s+get|(?:have|got)\s+to\s+get|need\s+to\s+get|have|got|getting|having|undergoing|going\s+for))\s+(?:(?:an?|my|our|the)\s+)?{Procedure}\b[^.!?;]{{0,80}}\b{FutureAnchor}\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static readonly Regex ViewerRecurringTreatment =
        new(@"^\s*(?:i|we)\s+(?:get|gets|receive|receives|take|takes|undergo|undergoes)\s+[^.!?;]{1,80}\b(?:(?:every|each)\s+(?:(?:other|" + Count + @")\s+)?(?:days?|weeks?|months?|years?)|(?:once|twice|" + Count + @"\s+times?)\s+(?:a|per)\s+(?:day|week|month|year))\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static readonly Regex TreatmentSubject =
        new(@"\b(?:shots?|injections?|immunotherapy|dialysis|infusions?|therapy|treatment|bloodwork|screenings?)\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
}
