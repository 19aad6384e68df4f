using System.Linq;
using System.Text.RegularExpressions;

namespace Beacon.Core.Routing;

public static partial class TriageService
{
    // Normalize unicode apostrophes before pattern matching
    private static string Normalize(string s) =>
        s.Replace('’', '\'').Replace('‘', '\'');

    [GeneratedRegex(
        @"^(?:i\s+am|i'?m|im|we\s+are|we're|weve|we)\s+(?:moving|staying|living)\s+(?:to|in|with)\s+[\p{L}'-]+",
        RegexOptions.IgnoreCase)]
    private static partial Regex RelocationIntentRegex();

    // Travel detection: "for the weekend", "for two weeks", "this week", "until next month"
    [GeneratedRegex(
        @"\bfor\s+(?:\p{L}+\s+){0,3}?(?:weekend|weeks?|nights?|days?|month|summer|winter)\b|\buntil\s+\p{L}|\bthis\s+(?:week|weekend|month)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex DurationPhraseRegex();

    public static TriageResult Classify(string rawText)
    {
        var text = Normalize(rawText);
        // Staying somewhere for a set time is a trip, not a move.
        if (RelocationIntentRegex().IsMatch(text) &&
            !(text.Contains("staying", StringComparison.OrdinalIgnoreCase) && DurationPhraseRegex().IsMatch(text)))
            return TriageResult.NextMonth;

        if (DurationPhraseRegex().IsMatch(text))
            return TriageResult.TravelMode;

        return TriageResult.Direct;
    }

    /// <summary>
    /// Safety guardrail — always keyword matching, never LLM. Must be checked before any AI call.
    /// </summary>
    public static bool IsSafetyRisk(string text)
    {
        text = Normalize(text).ToLower();
        string[] patterns =
        [
            "hit me", "hurt me", "hurting me", "hits me", "beat me", "beats me",
            "punch", "slap", "kick", "choke", "abuse", "abused", "afraid",
            "scared", "threat", "threaten", "unsafe", "restrain", "left bruise",
            "push me", "pushed me", "force me",
        ];
        return patterns.Any(p => text.Contains(p));
    }
}
