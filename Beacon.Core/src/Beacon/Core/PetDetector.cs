using System.Text.RegularExpressions;

namespace Beacon.Core;

public static partial class PetDetector
{
    // A message that starts with a narrow ownership claim such as "has a dog".
    [GeneratedRegex(
        @"^\s*(?:has|owns?)\s+(?:an?\s+|the\s+)?(?:dog|cat|pet|pup|puppy|kitten|hamster|bird|rabbit|bunny)s?\b",
        RegexOptions.IgnoreCase)]
    internal static partial Regex PetOwnershipRegex();
}
