/*
 * Source-generated, case-insensitive regexes find phrases like "my dog" or "my two kids".
 */
using System.Text.RegularExpressions;

namespace Beacon.Semantic;

public static partial class RegexPatterns
{
    /// <summary>
    /// Group 1 holds the count word or digits and group 2 holds the noun, so "my 3 puppies" gives
    /// "3" and "puppies".
    /// </summary>
    [GeneratedRegex(@"\bmy\s+(one|two|three|four|five|six|seven|eight|nine|ten|\d+)\s+(kids?|children|dogs?|cats?|pets?|pups?|pupp(?:y|ies)|kittens?|hamsters?|birds?|rabbits?|bunn(?:y|ies))\b", RegexOptions.IgnoreCase)]
    public static partial Regex PetCount();

    /// <summary>
    /// Group 1 captures the singular form, so "my dogs" yields "dog".
    /// </summary>
    [GeneratedRegex(@"\bmy\s+(dog|cat|pet|pup|puppy|kitten|hamster|bird|rabbit|bunny)s?\b", RegexOptions.IgnoreCase)]
    public static partial Regex PetType();
}
