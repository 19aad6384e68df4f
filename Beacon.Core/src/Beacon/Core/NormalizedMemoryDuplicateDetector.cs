/*
 * Decides whether a candidate repeats an existing suggestion or approved memory by comparing
 * normalized word sets. Pending, denied and snoozed suggestions of the same category are checked
 * first, then active, unarchived approved memories of that category. The first match returns
 * Duplicate, and only an approved-memory match carries a memory id. Denied suggestions block only
 * exact word-set repeats within the suppression window. Other comparisons use a Dice similarity
 * threshold.
 */
using System.CodeDom.Compiler;
using System.Text.RegularExpressions;
namespace Beacon.Core;
public sealed partial class NormalizedMemoryDuplicateDetector : IMemoryDuplicateDetector {
    public static readonly TimeSpan DeniedSuppressionWindow = TimeSpan.FromMinutes(30);
    public DuplicateDetectionResult Detect(MemoryCandidate candidate, IReadOnlyList<ViewerMemory> approvedMemories, IReadOnlyList<MemorySuggestion> existingSuggestions) {
        foreach (MemorySuggestion suggestion in existingSuggestions.Where(x => x.Category == candidate.Category && x.Status is SuggestionStatus.Pending or SuggestionStatus.Denied or SuggestionStatus.Snoozed)) {
            // Age runs from the suggestion's detection to the candidate's source time. With no
            // source timestamp, age is zero and counts as recent, while a negative age does not.
            TimeSpan age = candidate.SourceTimestamp is { } sourceTimestamp ? sourceTimestamp - suggestion.DetectedAt : TimeSpan.Zero;
            bool recent = age >= TimeSpan.Zero && age <= DeniedSuppressionWindow;
            // Non-denied suggestions match at .76 summary similarity or .82 source similarity.
            if (suggestion.Status == SuggestionStatus.Denied ? recent && (SameWords(candidate.OriginalSourceMessage, suggestion.OriginalSourceMessage) || SameWords(candidate.ProposedSummary, suggestion.ProposedSummary)) : Similarity(candidate.ProposedSummary, suggestion.ProposedSummary) >= .76 || Similarity(candidate.OriginalSourceMessage, suggestion.OriginalSourceMessage) >= .82) return new(DuplicateDisposition.Duplicate, null, "Matches an existing or previously denied suggestion.");
        }
        foreach (ViewerMemory memory in approvedMemories.Where(x => x.Category == candidate.Category && x.LifecycleState == MemoryLifecycleState.Active && !x.IsArchived)) {
            if (Similarity(candidate.ProposedSummary, memory.Summary) >= .76) return new(DuplicateDisposition.Duplicate, memory.Id, "Matches an approved memory.");
        }
        return new(DuplicateDisposition.None, null, "");
    }
    /// <summary>
    /// This is the Dice coefficient, and an empty token set scores 0. For example, {work, bakery}
    /// against {work, bakery, downtown} gives 2*2/(2+3) = .8.
    /// </summary>
    private static double Similarity(string left, string right) {
        var a = Tokens(left); var b = Tokens(right);
        if (a.Count == 0 || b.Count == 0) return 0;
        int shared = a.Intersect(b).Count();
        return (2d * shared) / (a.Count + b.Count);
    }
    private static bool SameWords(string left, string right) => Tokens(left).SetEquals(Tokens(right));
    private static readonly HashSet<string> StopWords = new(["my", "is", "a", "the", "came", "home", "after", "finally", "and", "to", "i", "we", "our", "has", "have", "had", "named", "called"], StringComparer.Ordinal);
    /// <summary>
    /// Text is lowercased and split into runs of letters, digits and apostrophes. Each run is
    /// stemmed and then canonicalized, and single characters and stop words are dropped.
    /// </summary>
    private static HashSet<string> Tokens(string value) => WordRegex().Matches(value.ToLowerInvariant()).Select(x => Canonical(Stem(x.Value))).Where(x => x.Length > 1 && !StopWords.Contains(x)).ToHashSet(StringComparer.Ordinal);
    /// <summary>
    /// A trailing s is removed only from words longer than four characters, so "cakes" becomes
    /// "cake" while "dogs" is left for the canonical map.
    /// </summary>
    private static string Stem(string value) => value.EndsWith('s') && value.Length > 4 ? value[..^1] : value;
    /// <summary>
    /// Synonyms collapse to one token, so "job" matches "work" and both "from" and "lives" become
    /// "location".
    /// </summary>
    private static string Canonical(string value) => value switch { "job" or "jobs" or "work" or "works" or "worked" or "working" => "work", "fav" or "fave" or "favorite" or "favourite" => "favorite", "like" or "love" or "likes" or "liked" or "loves" or "loved" or "enjoy" or "enjoys" => "like", "hate" or "hates" or "hated" or "dislike" or "dislikes" => "dislike", "from" or "live" or "lives" or "living" => "location", "dog" or "pup" or "dogs" or "puppy" => "dog", "cat" or "cats" or "kitty" or "kitten" => "cat", "bday" => "birthday", "uni" or "college" or "university" => "college", _ => value };
    [GeneratedRegex("[a-z0-9']+")] private static partial Regex WordRegex();
}
