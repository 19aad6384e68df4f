using System.Text.RegularExpressions;

namespace System.Text.RegularExpressions.Generated;

/// <summary>
/// Matches phrases that describe a personal errand or outing: picking up or dropping off everyday items,
/// a haircut, a first date, visiting family for a meal, renting a vehicle for a trip, or visiting someone for a conference.
/// </summary>
internal sealed class ErrandIntentRegex : Regex
{
    private const string Pattern = @"\b(?:get|gets|getting|got|go|going|pick(?:s|ing)?\s+up|drop(?:s|ping)?\s+off|drop|run(?:s|ning)?|do|does|doing|grab(?:s|bing)?|stop\s+by|return(?:s|ed|ing)?)\b[^.!?;]{0,35}?\b(?:grocer(?:y|ies)|shopping|errands?|supplies|the\s+mail|post\s+office|dry\s+clean(?:ers?|ing)|gas|fuel|petrol|takeaway|takeout|packages?|parcels?|flowers?|library\s+books|allergy\s+pills|prescriptions?)\b|\b(?:get|getting|have|having)\s+(?:my\s+)?hair\s+cut\b|\bgoing\s+to\b[^.!?;]{0,40}\bto\s+(?:pick\s+up|return|drop\s+off|buy|grab)\b|\bgoing\s+on\s+(?:a|my)\s+first\s+date\b|\bvisit(?:ing)?\s+(?:my\s+)?(?:parents?|mom|mum|dad|sister|brother|aunt|uncle|cousin|grandma|grandpa)\b[^.!?;]{0,35}\b(?:lunch|dinner|today|tonight|this\s+weekend)\b|\brent(?:ed|ing)?\s+(?:a|an|the|my)\s+(?:car|vehicle|truck|van)\b[^.!?;]{0,40}\b(?:trip|conference|weekend)\b|\bvisit(?:ing)?\s+[\p{L}][\p{L}'’-]*\s+for\s+(?:a\s+)?conference\b";

    internal static readonly ErrandIntentRegex Instance = new();

    private ErrandIntentRegex()
        : base(Pattern, RegexOptions.IgnoreCase)
    {
    }
}
