using System.Text.RegularExpressions;

using Beacon.Core.Models;

namespace Beacon.Core.Services;

/// <summary>
/// Hybrid fallback classifier for turns flagged NeedsFallback by the rule-based
/// IntentClassifier. Uses a small regex signal set to catch the high-confidence
/// statement-shape inputs that the parser missed (e.g. names ending in
/// punctuation) without overriding the
/// keyword path. Anything ambiguous falls through to GeneralChat with an
/// Ambiguous tag preserved for diagnostics.
/// </summary>
public sealed class RoutingFallbackClassifier
{
    private static readonly Regex FirstPersonContractionRegex = new(
        @"^(?:i|i'm|im|i've|ive|we|we're|we've|weve)\s+[\p{L}]",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private static readonly Regex CopulaStatementRegex = new(
        @"^(?:it|that|this)(?:\s+(?:is|was|will\s+be)|'s)\s+(.+)$",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private static readonly Regex PreferenceVerbRegex = new(
        @"\b(?:like|liked|love|loved|hate|hated|prefer|preferred|enjoy|enjoyed|can(?:not|'t)\s+stand)\s+([^,;.!?]+?)(?=\s+(?:but|however|instead)\b|$)",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    public RouteClassification Classify(string text, ConversationState state)
    {
        var t = text.Trim();

        // Order matters. Preference signals first so "I love gardening" routes to
        // CorePreference instead of being captured as identity. Identity statement
        // next so a name statement never falls into GeneralChat. Assertion last so
        // bare declaratives like "It's cold today." still land in CoreMemory.
        if (PreferenceVerbRegex.IsMatch(t))
            return new RouteClassification("CorePreference", Confidence: 0.70, NeedsFallback: false, Tags: ["Fallback", "PreferenceStatement"]);

        if (FirstPersonContractionRegex.IsMatch(t))
            return new RouteClassification("CoreIdentity", Confidence: 0.74, NeedsFallback: false, Tags: ["Fallback", "IdentityStatement"]);

        if (CopulaStatementRegex.IsMatch(t))
            return new RouteClassification("CoreMemory", Confidence: 0.64, NeedsFallback: false, Tags: ["Fallback", "AssertionStatement"]);

        // Inputs with mostly question-shape are still treated as conversation so
        // the response model can ask a clarifying question instead of dropping
        // the turn into memory or task fallback.
        if (t.EndsWith('?') || t.StartsWith("what ", StringComparison.OrdinalIgnoreCase)
            || t.StartsWith("do ", StringComparison.OrdinalIgnoreCase)
            || t.StartsWith("does ", StringComparison.OrdinalIgnoreCase)
            || t.StartsWith("is ", StringComparison.OrdinalIgnoreCase)
            || t.StartsWith("are ", StringComparison.OrdinalIgnoreCase)
            || t.StartsWith("can ", StringComparison.OrdinalIgnoreCase)
            || t.StartsWith("how ", StringComparison.OrdinalIgnoreCase)
            || t.StartsWith("why ", StringComparison.OrdinalIgnoreCase)
            || t.StartsWith("when ", StringComparison.OrdinalIgnoreCase)
            || t.StartsWith("where ", StringComparison.OrdinalIgnoreCase))
        {
            return new RouteClassification("GeneralChat", Confidence: 0.60, NeedsFallback: false, Tags: ["Fallback", "Question"]);
        }

        // Anything that hits the classifier is at least a conversational
        // utterance; defaulting to GeneralChat keeps the response model on the
        // user's side instead of pushing token output into persistent state.
        return new RouteClassification(
            "GeneralChat",
            Confidence: 0.55,
            NeedsFallback: true,
            Tags: ["Fallback", "Ambiguous"]);
    }
}
