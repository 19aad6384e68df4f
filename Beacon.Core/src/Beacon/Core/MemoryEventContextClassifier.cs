namespace Beacon.Core;

using System;
using System.Text.RegularExpressions;

public static partial class MemoryEventContextClassifier
{
    public static MemoryEventContext Classify(string? text)
    {
        // Empty input counts as a real event, so EarnsAnOccurrence is true for null or blank text.
        if (string.IsNullOrWhiteSpace(text))
            return MemoryEventContext.RealEvent;

        var normalized = LocalRuleMemoryExtractionService.Normalize(text);

        // Order matters: talk about the product, the wording, or a hypothetical wins over any
        // retrospective cue in the same line.
        if (ProductTalkRegex().IsMatch(normalized))
            return MemoryEventContext.MetaDiscussion;

        if (AboutTheWordsRegex().IsMatch(normalized))
            return MemoryEventContext.MetaDiscussion;

        if (HypotheticalRegex().IsMatch(normalized))
            return MemoryEventContext.MetaDiscussion;

        // Reported speech, or a stretch of time like "three weeks ago", marks the line as looking
        // back rather than a fresh event.
        if (ReportedSpeechRegex().IsMatch(normalized) || TimeHasPassedRegex().IsMatch(normalized))
            return MemoryEventContext.Retrospective;

        return MemoryEventContext.RealEvent;
    }

    /// <summary>
    /// True only for the RealEvent class; every meta or retrospective line returns false.
    /// </summary>
    public static bool EarnsAnOccurrence(string? text) =>
        Classify(text) == MemoryEventContext.RealEvent;

    [GeneratedRegex(@"\bwelritia\b|\b(?:can|could|will|would|does|do|did|should)\s+(?:you|it|this|welritia)\b|\b(?:you|it)(?:'ll|\s+will)\s+(?:notify|remind|save|store|update|remember|put)\b|\b(?:notify|remind)\s+(?:you|me)\b", RegexOptions.IgnoreCase)]
    private static partial Regex ProductTalkRegex();

    [GeneratedRegex(@"\b(?:have\s+to|need\s+to|supposed\s+to|meant\s+to|should\s+i|do\s+i)\s+(?:say|write|type|word|put|enter|tell)\b|\bsay\s+it\s+as\b|\bwhat\s+(?:if|happens)\s+i\s+(?:say|type|tell)\b", RegexOptions.IgnoreCase)]
    private static partial Regex AboutTheWordsRegex();

    [GeneratedRegex(@"\bif\s+i\s+(?:say|tell|type|put|write|give)\b|\bwhat\s+if\b|\bfor\s+example\b", RegexOptions.IgnoreCase)]
    private static partial Regex HypotheticalRegex();

    [GeneratedRegex(@"\b(?:he|she|they|you|we)\s+(?:said|told|mentioned|says)\b|\b(?:said|told)\s+(?:me|you|us)\b", RegexOptions.IgnoreCase)]
    private static partial Regex ReportedSpeechRegex();

    /// <summary>
    /// The \w+ matches any single word, so "its been many days" matches as well as a number.
    /// </summary>
    [GeneratedRegex(@"\b(?:it'?s|its|it\s+has)\s+been\s+\w+\s+(?:day|days|week|weeks|month|months|year|years)\b|\b\w+\s+(?:days?|weeks?|months?|years?)\s+ago\b", RegexOptions.IgnoreCase)]
    private static partial Regex TimeHasPassedRegex();
}
