using System.Text.RegularExpressions;

namespace Beacon.Core;

public static partial class QueryIntentRouting
{
    private static readonly Regex InterrogativeLead = QuestionWordRegex();

    private static readonly Regex DeicticCue = PronounRegex();

    /// <summary>
    /// For root RAG: open-ended questions and pronoun-only queries often have little vector overlap with
    /// stored chunks (see product note: what, which, who, how do I).
    /// </summary>
    public static bool ShouldBlendLedgerWithVectorRag(string? userTurn)
    {
        // Null, empty or whitespace-only turns never blend.
        if (string.IsNullOrWhiteSpace(userTurn))
            return false;
        var u = userTurn.Trim();
        if (InterrogativeLead.IsMatch(u))
            return true;
        // The 100-character limit applies only to the pronoun test; a question-word opening blends
        // at any length, while long text that merely contains "it" or "that" does not.
        if (u.Length <= 100 && DeicticCue.IsMatch(u))
            return true;
        return false;
    }

    /// <summary>
    /// The \b after the alternation keeps "whatever" or "island" from matching, but "is", "do" and
    /// "will" at the start count as questions.
    /// </summary>
    [GeneratedRegex(
        @"^\s*(?:what|whats|what's|where|wheres|where's|when|whens|which|who|whos|who's|whose|how|hows|how's|why|is|are|am|do|does|did|can|could|should|would|will|anyone|anybody|any\s+one)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex QuestionWordRegex();

    [GeneratedRegex(
        @"\b(?:it|that|them|those|him|her|these|this\s+one|there)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex PronounRegex();
}
