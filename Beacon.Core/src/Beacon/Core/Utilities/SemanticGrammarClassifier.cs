using System.Text.RegularExpressions;

namespace Beacon.Core.Utilities;

public static partial class SemanticGrammarClassifier
{
    /// <summary>
    /// First-person personal-fact production: work, residence, study, ownership,
    /// pets and pet names, plus "my/our {name|job|home|...} is ..." shapes.
    /// </summary>
    [GeneratedRegex(@"\b(?:i\s+(?:(?:used\s+to\s+)?work(?:ed)?\s+(?:(?:as|at|in|on|from)\b|(?:weekdays?|weekends?|days?|nights?|mornings?|evenings?|overnight)(?:\s+shifts?)?\b|[\p{L}][\p{L}'-]{2,}\b)|live\s+in|study\b|own\s+(?:an?\s+)?(?:[\p{L}'-]+\s+){0,3}(?:business|shop|store|bookstore)|own\s+(?:an?\s+)?(?:home|house|car)|(?:have|has|got|gotten|adopted)\s+(?:(?:a|an|the)\s+)?(?:new\s+)?(?:dog|cat|pet|pup|puppy|kitten|hamster|bird|rabbit|bunny)s?)|(?:i'm|im|i\s+am)\s+(?:from\s+[\p{L}][\p{L}' -]{1,}|living\s+in\s+[\p{L}][\p{L}' -]{1,}|studying\s+[\p{L}][\p{L}' -]{1,}|an?\s+[\p{L}][\p{L}'-]{2,})|i'?ve\s+worked\s+as|my\s+(?:college\s+)?major\s+is\b|(?:my|our)\s+(?:name|job|work|school|college|major|degree|birthday|anniversary|favorite|favourite|home|hometown|car)\s+(?:is|are|starts?|happens?|falls?|works?|lives?)\b|my\s+(?:dog|cat|pet|pup|puppy|kitten|hamster|bird|rabbit|bunny)s?(?:'s)?\s+(?:name\s+is|is\s+named|is\s+called|named|called|is\s+[\p{L}][\p{L}'-]{1,}\b)|my\s+(?:dog|cat|pet|pup|puppy|kitten|hamster|bird|rabbit|bunny)\s+[\p{L}][\p{L}'-]{1,}\s+(?:is|has|keeps|likes|loves|hates|turns?|won'?t|wont)\b|[\p{L}][\p{L}'-]{1,}\s+is\s+my\s+(?:dog|cat|pet|pup|puppy|kitten|hamster|bird|rabbit|bunny)\b|\b(?:named|called)\s+(?!(?:the|a|an|my|our|his|her|their|its|it|him|them|this|that|me|himself|herself)\b)[\p{L}][\p{L}'-]{1,})\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex PersonalFactRegex2();
}
