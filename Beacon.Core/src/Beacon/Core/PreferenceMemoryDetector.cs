using System.Text.RegularExpressions;

namespace Beacon.Core;

/// <summary>
/// Detects first-person phrasings of preferences, identities, and constraints
/// that would otherwise disappear between sessions ("my wife is...", "our house was ...").
/// </summary>
public static partial class PreferenceMemoryDetector
{
    // "my X is/was/will be ..." — possessive + noun + copular + value clause.
    //
    // The lookbehind guards against function-words as "nouns": we don't want
    // "for my dad is in Hospital." or "at my house is closed." Only true
    // possessives — declarations where the noun actually names a person or
    // relationship — should fire.
    [GeneratedRegex(
        @"(?<!\b(?:for|of|with|about|to|from|at|on|in|by|near|after|before|than|since|like|over|under|around|into|onto|toward|towards|against|without|within|beside|beyond|during|between|among)\s)\b((?:my|our)\s+[\p{L}\d][\p{L}\d' -]{1,60}?)\s+(?:is|was|will\s+be)\s+[^,;.!?\u2014]+(?=[,;.!?\u2014]|$)",
        RegexOptions.IgnoreCase)]
    private static partial Regex OwnershipPhraseRegex();

}
