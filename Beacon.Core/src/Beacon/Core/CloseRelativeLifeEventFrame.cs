/*
 * Detects a sentence that opens with "my" or "our" plus a close family member or partner, then
 * reports a life event for that person, such as a pregnancy, new job, retirement, move, engagement
 * or diagnosis. The single regex joins SubjectPrefix, up to three auxiliary or adverb words, and
 * LifeEvent.
 */
using System.Text.RegularExpressions;

namespace Beacon.Core;

/// <summary>
/// Recognizes the speech act of reporting another close person's life event. The predicate is
/// intentionally close-person scoped; a relationship-only statement is not a life-event occasion.
/// </summary>
internal static class CloseRelativeLifeEventFrame
{
    private const string CloseRelative =
        "(?:moms?|mums?|dads?|mothers?|fathers?|parents?|sisters?|brothers?|wife|wives|husbands?|spouse|partners?|fianc[eé]e?s?|girlfriends?|boyfriends?|sons?|daughters?|children|kids?|step[- ]?(?:moms?|dads?|mother|father|sister|brother|son|daughter))";

    /// <summary>
    /// A name plus copula may follow the relative: "my brother Jake is getting married" matches,
    /// with Jake as the 2-to-15-letter name and "getting married" taken from LifeEvent.
    /// </summary>
    private const string SubjectPrefix =
        "^\\s*(?:my|our)\\s+(?:(?:little|big|younger|older|twin|baby)\\s+)?" + CloseRelative +
        "(?:['’]s)?\\s+(?:(?:[\\p{L}][\\p{L}'’-]{1,14})\\s+(?:is|are|was|were)\\s+)?";

    private const string LifeEvent =
        "(?:(?:\\d+|one|two|three|four|five|six|seven|eight|nine|ten)\\s+(?:months?|weeks?)\\s+)?pregnant\\b|" +
        "expecting\\b|due\\s+(?:in|on|around)\\b|having\\s+a\\s+baby\\b|had\\s+a\\s+baby\\b|gave\\s+birth\\b|" +
        "promot(?:ed|ion)\\b|start(?:s|ed|ing)?\\s+(?:a\\s+|an\\s+|the\\s+|her\\s+|his\\s+|their\\s+)?(?:new\\s+)?job\\b|" +
        "got\\s+(?:a\\s+|an\\s+|the\\s+|her\\s+|his\\s+|their\\s+)?(?:new\\s+)?(?:job|position|role)\\b|" +
        "landed\\s+(?:a\\s+|an\\s+|the\\s+)?(?:new\\s+)?(?:job|position|role)\\b|got\\s+hired\\b|" +
        "retir(?:ed|ing)\\b|" +
        "mov(?:e|es|ed|ing)\\s+(?:in\\s+with\\s+(?:us|me)\\b|in\\b|out\\b|out\\s+of\\b|to\\b|into\\b|away\\b|back\\s+(?:in|home)\\b)|" +
        "(?:get(?:s|ting)?|got|became|keeps?)\\s+(?:getting\\s+)?(?:married|engaged)\\b|proposed\\b|" +
        "diagnosed\\s+with\\b|had\\s+(?:a\\s+)?(?:heart\\s+attack|stroke|seizure)\\b";

    /// <summary>
    /// Up to three filler words may precede the event, as in "my mom was just diagnosed with"; a
    /// fourth one stops the match.
    /// </summary>
    private static readonly Regex CloseRelativeLifeEvent = new(
        SubjectPrefix +
        "(?:(?:is|are|was|were|has|have|had|got|gets|just|recently|finally|about|gonna|going\\s+to|will|be|been)\\s+){0,3}" +
        $"(?:{LifeEvent})\\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    internal static bool IsRelationshipLifeEvent(string value) =>
        CloseRelativeLifeEvent.IsMatch(value);
}
