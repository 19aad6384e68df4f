using System.Text.RegularExpressions;

namespace Beacon.Core;

public static partial class MemoryThoughtSegmenter
{
    internal static bool HasIndependentContrast(string text)
    {
        // The split needs exactly two parts, so "but" must occur once and be surrounded by
        // whitespace. A text with two "but"s is never treated as a contrast.
        var parts = Regex.Split(text, @"\s+but\s+", RegexOptions.IgnoreCase);
        if (parts.Length != 2 ||
            Regex.IsMatch(text, @"\b(?:actually|instead|i\s+meant|wait\s+no)\b", RegexOptions.IgnoreCase))
        {
            return false;
        }

        var left = parts[0].Trim();
        var right = parts[1].Trim();
        // Both conjuncts must open on a first-person word; only the left may be hedged with
        // "maybe" or "perhaps" or be in future form ("ill", "i'll").
        if (!Regex.IsMatch(left, @"^(?:(?:maybe|perhaps)\s+)?(?:i|im|i'm|ill|i'll|we|my|our)\b", RegexOptions.IgnoreCase) ||
            !Regex.IsMatch(right, @"^(?:i|im|i'm|we|my|our)\b", RegexOptions.IgnoreCase))
        {
            return false;
        }

        // A right conjunct that opens on another person in the viewer's life
        // (coworker, colleague, roommate, neighbour, boss) is a separate claim.
        if (Regex.IsMatch(right, @"^(?:my|our)\s+(?:coworker|colleague|roommate|neighbor|neighbour|boss)\b", RegexOptions.IgnoreCase))
        {
            return true;
        }

        var leftCategory = LocalRuleMemoryExtractionService.ClassifyCategory(left);
        var rightCategory = LocalRuleMemoryExtractionService.ClassifyCategory(right);
        if (Regex.IsMatch(left, @"\b(?:favorite|favourite|prefer|love|like|enjoy|hate|dislike|cannot\s+stand|cant\s+stand|can't\s+stand)\b", RegexOptions.IgnoreCase) &&
            Regex.IsMatch(right, @"\b(?:favorite|favourite|prefer|love|like|enjoy|hate|dislike|cannot\s+stand|cant\s+stand|can't\s+stand)\b", RegexOptions.IgnoreCase))
        {
            return false;
        }

        // Differing categories split, including one classified conjunct against an unclassified
        // (null) one; two nulls fall through to the pet check.
        if (leftCategory != rightCategory && (leftCategory != null || rightCategory != null))
        {
            return true;
        }

        var leftEntity = Regex.Match(left, @"\b(dogs?|cats?|rabbits?|birds?)\b", RegexOptions.IgnoreCase);
        var rightEntity = Regex.Match(right, @"\b(dogs?|cats?|rabbits?|birds?)\b", RegexOptions.IgnoreCase);
        // Plurals are reduced with TrimEnd('s'), so "dogs" and "dog" count as the same animal. The
        // right conjunct must also carry a negation.
        return leftEntity.Success &&
               rightEntity.Success &&
               leftEntity.Value.TrimEnd('s') != rightEntity.Value.TrimEnd('s') &&
               Regex.IsMatch(right, @"\b(?:not|dont|don't|no)\b", RegexOptions.IgnoreCase);
    }

    public static IReadOnlyList<string> Split(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return Array.Empty<string>();
        }

        // An independent contrast splits at "but"; each conjunct is then
        // segmented on its own.
        if (HasIndependentContrast(text))
        {
            // Each conjunct is segmented again recursively. Recursion stops because each part has
            // no "but", so HasIndependentContrast fails on it.
            return Regex.Split(text, @"\s+but\s+", RegexOptions.IgnoreCase).SelectMany(Split).ToArray();
        }

        if (MemorySemanticIntegrity.RequiresWholeUtterance(text))
        {
            return [text.Trim()];
        }

        // Sentence/punctuation segmentation (a sentence-terminating mark followed
        // by whitespace). This is structural — a sentence is bounded by
        // punctuation — and not a meaning rule.
        var sentences = SentenceBoundaryRegex().Split(text)
            .Select(x => x.Trim(' ', '.', '!', '?', ';'))
            .Where(x => x.Length > 0);

        // A conjunction followed by a first-person clause may open a new fact.
        // The sentence is split there only when its first part carries a clause
        // head (see ViewerClauseHeadRegex); otherwise it stays whole.
        var parts = new List<string>();
        foreach (var sentence in sentences)
        {
            var major = NewFactConjunctionRegex().Split(sentence)
                .Select(x => x.Trim(' ', ',', ';'))
                .Where(x => x.Length > 0)
                .ToList();
            // With no clause head before the conjunction, the whole sentence is kept so a fragment
            // is not split off as a fact of its own.
            if (major.Count > 1 && !ViewerClauseHeadRegex().IsMatch(major[0]))
            {
                parts.Add(sentence.Trim(' ', ',', ';'));
            }
            else
            {
                parts.AddRange(major);
            }
        }

        // When every sentence trims to empty (e.g. text of only punctuation), the trimmed input is
        // returned, so a non-blank input always gives at least one part.
        return parts.Count == 0 ? [text.Trim()] : parts;
    }

    [GeneratedRegex(@"(?<=[.!?;])\s+")]
    private static partial Regex SentenceBoundaryRegex();

    /// <summary>
    /// A conjunction followed by a first-person clause — the point where one
    /// sentence may carry a second fact ("I did good at <c>work and</c> I finished
    /// my app in a month"), even with NO comma between them.
    /// </summary>
    [GeneratedRegex(@"\s+(?:and|plus)\s+(?=\s*(?:(?:actually|really|honestly|genuinely|lowkey|kinda|still|just|also|even|now)\s+)*(?:i|i'm|im|i've|ive|my|we|our)\b)", RegexOptions.IgnoreCase)]
    private static partial Regex NewFactConjunctionRegex();

    /// <summary>
    /// A first-person clause head, or a perfective/participial event word (an
    /// -ed/-ing verb or a common past-tense verb).
    /// </summary>
    [GeneratedRegex(@"\b(?:i|i'm|im|i've|ive|we|we're|we've)\b\s+\p{L}|\b\p{L}{2,}(?:ed|ing|ne|te)\b|\b(?:got|gotten|made|built|bought|paid|finished|started|moved|adopted|completed|spent|took|went|came|left|began|found)\b", RegexOptions.IgnoreCase)]
    private static partial Regex ViewerClauseHeadRegex();
}
