/*
 * Matches case-insensitive phrases that introduce the name of a relative, partner or pet, such as
 * "my dog's name is", through one shared instance.
 */
namespace System.Text.RegularExpressions.Generated;

internal sealed class FamilyNameRegex : Regex
{
    /// <summary>
    /// The first branch allows an optional "'s" or "s" before "name is/'s/was"; the second, with a
    /// shorter noun list, needs "is named" or "is called".
    /// </summary>
    private const string FamilyNamePattern =
        @"\bmy\s+(?:wife|husband|partner|girlfriend|boyfriend|gf|bf|fianc[eé]e?|mom|mum|dad|mother|father|sister|brother|son|daughter|kid|kids|child|children|nephew|niece|cousin|uncle|aunt|grandma|grandpa|grandmother|grandfather|dog|cat|pet|puppy|kitten|hamster|bird|rabbit|bunny)(?:'?s)?\s+name\s+(?:is|'s|was)\b|\bmy\s+(?:wife|husband|partner|girlfriend|boyfriend|gf|bf|fianc[eé]e?|son|daughter|kid|child|dog|cat|pet|puppy|kitten|hamster|bird|rabbit|bunny)\s+is\s+(?:named|called)\b";

    internal static readonly FamilyNameRegex Instance = new FamilyNameRegex();

    private FamilyNameRegex()
        : base(FamilyNamePattern, RegexOptions.IgnoreCase)
    {
    }
}
