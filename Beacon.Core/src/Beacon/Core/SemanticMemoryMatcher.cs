using System.Text.RegularExpressions;

namespace Beacon.Core;

/// <summary>
/// One claim, read as what it states, whether it is negative, and which
/// attribute it is about, if any.
/// </summary>
public sealed partial record MemoryAssertion(string Value, bool IsNegative, string? Attribute = null)
{
    /// <summary>
    /// What a question is allowed to be matched against: the attribute when the
    /// claim names one, the whole claim otherwise.
    /// </summary>
    public string Comparable => Attribute ?? Value;

    /// <summary>
    /// Summary and Details are joined so a claim split across both is still read; trimming handles
    /// an empty Details.
    /// </summary>
    public static MemoryAssertion Of(ViewerMemory memory) => Of((memory.Summary + " " + memory.Details).Trim());

    public static MemoryAssertion Of(string text)
    {
        var normalized = LocalRuleMemoryExtractionService.Normalize(text);
        var isNegative = DislikeRegex().IsMatch(normalized);
        // If stripping the framing leaves nothing, the normalized text is kept whole, so Value is
        // never emptier than the input.
        var value = FramingRegex().Replace(normalized, string.Empty).Trim(' ', ':', '-', '—', '.', ',');

        // "My favorite snake is Ninja" is about snakes, so the attribute names
        // what the claim is about.
        var match = AttributeRegex().Match(normalized);
        // Only one alternative of AttributeRegex can match, so the first non-empty group is the
        // captured attribute word.
        var attribute = match.Success
            ? new[] { 1, 2, 3 }.Select(group => match.Groups[group].Value).FirstOrDefault(found => found.Length > 0)
            : null;

        // The attribute is lowered so "Snake" and "snake" encode alike.
        return new MemoryAssertion(value.Length == 0 ? normalized : value, isNegative, attribute?.ToLowerInvariant());
    }

    // A favourite, lucky or named thing at the start of a claim: the captured
    // word is the attribute the claim is about.
    [GeneratedRegex(
        @"^(?:my\s+)?(?:favorite|favourite|fav|lucky|least\s+favorite)\s+(\p{L}+)\s+(?:is|are|was)\b" +
        @"|^(?:my\s+)?(\p{L}+)\s+(?:name\s+is|is\s+named|is\s+called)\b" +
        @"|^(\p{L}+)\s+(?:named|called)\s+\p{L}",
        RegexOptions.IgnoreCase)]
    private static partial Regex AttributeRegex();

    // The framing in front of what a claim states: preferences, favourites,
    // names, possessions and work.
    [GeneratedRegex(
        @"^(?:does\s+not\s+|doesn't\s+|do\s+not\s+|don't\s+|dont\s+|never\s+|not\s+)?(?:really\s+|much\s+)?(?:like[sd]?|love[sd]?|hate[sd]?|enjoy[sd]?|prefer[sd]?|want[sd]?)\s+" +
        @"|^(?:my\s+)?(?:favorite|favourite|fav|lucky|least\s+favorite)\s+\p{L}+\s+(?:is|are|was)\s+" +
        @"|^(?:my\s+)?\p{L}+\s+(?:is|are|was)\s+(?:named|called)\s+" +
        @"|^(?:has|have|had|got|owns?)\s+(?:an?\s+)?" +
        @"|^(?:works?|working)\s+(?:as|at|for)\s+(?:an?\s+)?",
        RegexOptions.IgnoreCase)]
    private static partial Regex FramingRegex();

    // Word-anchored negation and dislike anywhere in the claim.
    [GeneratedRegex(@"\b(?:not|dont|don't|doesnt|doesn't|didnt|didn't|cant|can't|never|hate[sd]?|dislike[sd]?|avoids?)\b", RegexOptions.IgnoreCase)]
    private static partial Regex DislikeRegex();
}

/// <summary>
/// Picks the memory a question is about from embeddings rather than words.
/// <para>
/// Each candidate is scored by its average similarity to the question, less
/// its average similarity to a set of generic background words.
/// </para>
/// </summary>
public sealed class SemanticMemoryMatcher(ISemanticEncoder encoder)
{
    /// <summary>
    /// The least relevance above the background a plain claim needs.
    /// </summary>
    public const double MinimumRelevance = 0.07;

    /// <summary>
    /// The least relevance above the background a claim about an attribute needs.
    /// </summary>
    public const double MinimumAttributeRelevance = 0.25;

    /// <summary>
    /// How close a second candidate may be before the difference is called
    /// ambiguity rather than relevance.
    /// </summary>
    public const double RivalRelevance = 0.2;

    /// <summary>
    /// A second candidate only makes the result ambiguous when it is close in
    /// absolute terms <em>and</em> close in relative terms, so a strong runner
    /// up next to a dominant winner does not block the answer.
    /// </summary>
    public const double AmbiguousShare = 0.6;

    /// <summary>
    /// Generic words whose average similarity to a memory is subtracted as a
    /// baseline.
    /// </summary>
    private static readonly string[] Background =
        ["thing", "something", "stuff", "item", "object", "detail", "topic", "subject", "matter", "information", "point", "part", "kind", "sort", "way", "case"];

    /// <summary>
    /// Best returns null whenever this is false.
    /// </summary>
    public bool IsAvailable => encoder.IsAvailable;

    public ViewerMemory? Best(IReadOnlyList<ViewerMemory> candidates, IReadOnlyList<string> askedAbout)
    {
        // Null means "no confident answer": no encoder, nothing to pick from, or no question.
        if (!encoder.IsAvailable || candidates.Count == 0 || askedAbout.Count == 0)
        {
            return null;
        }

        // Questions the encoder cannot embed are dropped; if none remain there is nothing to
        // compare.
        var queries = askedAbout.Select(encoder.Encode).Where(vector => vector is not null).Select(vector => vector!).ToList();
        if (queries.Count == 0)
        {
            return null;
        }

        List<(ViewerMemory Memory, double Relevance)> scored = [];

        foreach (var memory in candidates)
        {
            var assertion = MemoryAssertion.Of(memory);
            // Only the attribute, if any, is embedded, so "favorite snake is Ninja" is matched as
            // "snake", not as the name.
            var vector = encoder.Encode(assertion.Comparable);
            if (vector is null)
            {
                // Unencodable memories are skipped rather than scored zero.
                continue;
            }

            // A claim about an attribute must clear the higher floor.
            var floor = assertion.Attribute is null ? MinimumRelevance : MinimumAttributeRelevance;

            // Relevance is average question similarity minus similarity to generic words, e.g.
            // 0.41 - 0.18 = 0.23, which clears 0.07 but not the 0.25 attribute floor.
            var relevance = queries.Average(query => Cosine(query, vector)) - Baseline(vector);
            if (relevance >= floor)
            {
                scored.Add((memory, relevance));
            }
        }

        if (scored.Count == 0)
        {
            return null;
        }

        // Sorted descending, so scored[0] is the best candidate.
        scored.Sort((a, b) => b.Relevance.CompareTo(a.Relevance));
        var winner = scored[0];

        // Ambiguous only if the runner-up is both at least 0.2 and at least 60% of the winner: 0.5
        // vs 0.32 is ambiguous, 0.6 vs 0.3 is not.
        return scored.Count > 1 && scored[1].Relevance >= RivalRelevance && scored[1].Relevance >= winner.Relevance * AmbiguousShare
            ? null
            : winner.Memory;
    }

    /// <summary>
    /// Re-encodes every background word on each call; returns 0 when none encode, so the score is
    /// raw similarity.
    /// </summary>
    private double Baseline(float[] vector)
    {
        double total = 0;
        var count = 0;

        foreach (var word in Background)
        {
            var background = encoder.Encode(word);
            if (background is not null)
            {
                total += Cosine(background, vector);
                count++;
            }
        }

        return count == 0 ? 0 : total / count;
    }

    /// <summary>
    /// A dot product only, which equals cosine similarity only when the encoder returns unit-length
    /// vectors. Mismatched lengths compare the shared prefix.
    /// </summary>
    private static double Cosine(float[] left, float[] right)
    {
        var length = Math.Min(left.Length, right.Length);
        double sum = 0;
        for (var index = 0; index < length; index++)
        {
            sum += left[index] * right[index];
        }

        return sum;
    }
}
