using System.Text.RegularExpressions;

namespace Beacon.Core;

/// <summary>
/// <para>
/// Decides whether a classified <c>NewMemory</c> conversation turn is actually <b>an update to a
/// memory already saved</b> rather than a new memory that happens to be similar - and, if so,
/// proposes the single <see cref="MemoryUpdateMatch"/> being revised.
/// </para>
/// <para>
/// <b>Two signals are both required:</b>
/// <list type="number">
/// <item>The candidate's source sentence must read as a change (correction, reschedule,
/// cancellation or supersession) according to <c>MemoryStateTransition</c>.</item>
/// <item>There must be exactly one active memory of compatible category that the change is about:
/// first by the withdrawn value the sentence names, then by shared subject words, and finally -
/// for an anaphoric reschedule or a supersession - by the whole compatible set.</item>
/// </list>
/// Zero matches, or more than one, means no proposal: a correction aimed at the wrong memory is
/// worse than one that falls through to the ordinary new-memory review.
/// </para>
/// </summary>
public static partial class MemoryUpdateDetector
{
    /// <param name="candidate">The conversation-derived candidate, carrying
    /// <c>OriginalSourceMessage</c> (the user's own words) and <c>Category</c>.</param>
    /// <param name="approved">The viewer's approved memories.</param>
    public static MemoryUpdateMatch? Detect(MemoryCandidate candidate, IReadOnlyList<ViewerMemory> approved)
    {
        // A null source message is read as empty, so a candidate with no words of its own is never
        // proposed as an update.
        var text = LocalRuleMemoryExtractionService.Normalize(candidate.OriginalSourceMessage ?? string.Empty);
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        // The change kind is read before any memory is looked at; a sentence that reads as no
        // change, or an uncertain one, ends detection however similar the memories are.
        if (KindOf(text) is not { } kind)
        {
            return null;
        }

        // An already-archived or inactive memory cannot be what a present-tense correction is about.
        var active = approved.Where(x => !x.IsArchived && x.LifecycleState == MemoryLifecycleState.Active).ToList();
        if (active.Count == 0)
        {
            return null;
        }

        // Compatibility depends on the kind, so a birthday reschedule can reach a family record
        // while a birthday correction cannot.
        var compatible = active.Where(x => CategoriesCompatible(candidate.Category, x.Category, kind)).ToList();
        if (compatible.Count == 0)
        {
            return null;
        }

        // The withdrawn value is tried first because it is the most specific signal; when it
        // matches several memories, subject words are not consulted and the result is ambiguous.
        var matches = SelectByWithdrawnValue(text, compatible);          // "withdrawing the old fact"
        if (matches.Count == 0)
        {
            // Otherwise a memory is about the same thing when it shares a subject word with the sentence.
            var subjects = SubjectWordsOf(text);
            // Summary and details are normalised together exactly like the sentence, so both sides
            // of the overlap are tokenised the same way.
            matches = compatible.Where(x => SubjectWordsOf(LocalRuleMemoryExtractionService.Normalize(x.Summary + " " + x.Details)).Overlaps(subjects)).ToList();
        }

        // This fallback needs both a reschedule and a pronoun opening; a reschedule that names a
        // subject no memory shares stays unmatched.
        if (matches.Count == 0 && kind == MemoryUpdateKind.Reschedule && AnaphoricCorrectionRegex().IsMatch(text))
        {
            // A sentence that opens with a pronoun ("Actually, it moved to Saturday") names no subject;
            // it can only be about the one compatible memory, if there is exactly one.
            matches = compatible;
        }

        if (matches.Count == 0 && kind == MemoryUpdateKind.Supersession)
        {
            // A supersession ("I just started a new job at ...") with no shared subject word can only
            // replace the one compatible memory, if there is exactly one.
            matches = compatible;
        }

        // Each fallback assigns the whole compatible list, so with two compatible memories this
        // rejects the proposal instead of picking one.
        if (matches.Count != 1)
        {
            return null;                                     // zero: nothing to update; several: ambiguous
        }

        var target = matches[0];

        // A withdrawal aimed at a record with no occurrence and no follow-up has nothing to cancel;
        // it is treated as a new current fact instead.
        if (kind == MemoryUpdateKind.Cancellation && target.Occurrence is null && !target.FollowUpAt.HasValue)
        {
            // The downgrade happens after the target is chosen because it depends on the target's
            // own dates, not on the sentence.
            kind = MemoryUpdateKind.Supersession;
        }

        return new MemoryUpdateMatch(
            target.Id,
            kind,
            target.Summary,
            kind switch
            {
                MemoryUpdateKind.Reschedule => $"Looks like a new date for something already saved: “{target.Summary}”",
                MemoryUpdateKind.Cancellation => $"Looks like this is no longer happening: “{target.Summary}”",
                MemoryUpdateKind.Supersession => $"Looks like a current fact replaces something already saved: “{target.Summary}”",
                _ => $"Looks like a correction to something already saved: “{target.Summary}”",
            });
    }

    /// <summary>
    /// The <b>change kind of one utterance</b> - the single reading shared by detection and review, so
    /// they cannot drift onto different authorities.
    /// </summary>
    /// <remarks>
    /// <paramref name="text"/> is the stored source sentence and is normalised here. Null when the
    /// sentence carries no recognised change.
    /// </remarks>
    public static MemoryUpdateKind? ChangeKindOf(string? text)
        => string.IsNullOrWhiteSpace(text)
            ? null
            : KindOf(LocalRuleMemoryExtractionService.Normalize(text));

    /// <summary>
    /// The original sentence's semantic transition is the authority for update
    /// detection; no transition, or an uncertain one, is no change.
    /// </summary>
    internal static MemoryUpdateKind? KindOf(string text)
    {
        // Read is given the already normalised text; ChangeKindOf normalises before calling here,
        // and Detect passes the normalised sentence.
        var parsed = MemoryStateTransition.Read(text);
        return parsed.Kind is MemoryTransitionKind.None or MemoryTransitionKind.Uncertain
            ? null
            : MemoryStateTransition.UpdateKindOf(parsed.Kind);
    }

    internal static bool IsAnaphoricCorrection(string text)
        => AnaphoricCorrectionRegex().IsMatch(text);

    internal static bool RescheduleMarker(string text)
        => RescheduleRegex().IsMatch(text);

    internal static bool SupersessionMarker(string text)
        => SupersessionRegex().IsMatch(text);

    /// <summary>
    /// Kind matters only for the birthday rule; equal and locational pairs are compatible for every
    /// kind.
    /// </summary>
    internal static bool CategoriesCompatible(MemoryCategory candidate, MemoryCategory stored, MemoryUpdateKind kind)
    {
        if (candidate == stored)
        {
            return true;
        }

        // Broad-location and travel records describe the same kind of thing, so two reports of
        // one place may revise each other across those two categories.
        bool LooselyLocational(MemoryCategory c) => c is MemoryCategory.BroadLocation or MemoryCategory.Travel;
        // Both sides must be locational, so a travel candidate never revises a non-locational
        // record.
        if (LooselyLocational(candidate) && LooselyLocational(stored))
        {
            return true;
        }

        // A birthday change may revise the person's relational record (family, relationship or
        // friends), where the birthday is kept.
        if (kind == MemoryUpdateKind.Reschedule
            && candidate is MemoryCategory.Birthday
            && stored is MemoryCategory.Family or MemoryCategory.Relationship or MemoryCategory.Friends)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Withdrawn-value selection: the memories that contain the value the sentence
    /// says is no longer true.
    /// </summary>
    private static List<ViewerMemory> SelectByWithdrawnValue(string text, List<ViewerMemory> compatible)
    {
        var complement = MemoryStateTransition.WithdrawnComplement(text);
        if (complement is null)
        {
            return [];
        }

        // Value words keep a three-letter floor, looser than subject words' four, so a short
        // withdrawn value such as "gym" can still match; the memory side is still filtered by
        // SubjectWordsOf, so such a word matches only if it is an entity noun or at least four
        // letters.
        var valueWords = WordRegex().Matches(complement.ToLowerInvariant())
            .Select(x => x.Value)
            .Where(x => x.Length >= 3 && !GrammarWords.Contains(x))
            .ToHashSet(StringComparer.Ordinal);
        if (valueWords.Count == 0)
        {
            return [];
        }

        return compatible.Where(x => SubjectWordsOf(LocalRuleMemoryExtractionService.Normalize(x.Summary + " " + x.Details)).Overlaps(valueWords)).ToList();
    }

    /// <summary>
    /// The CONTENT words of a sentence: lower-cased, with English grammar (<see cref="GrammarWords"/>)
    /// subtracted. A candidate and a memory are about the same thing exactly when these intersect.
    /// </summary>
    internal static HashSet<string> SubjectWordsOf(string text)
        => WordRegex().Matches(text.ToLowerInvariant())
            .Select(x => x.Value)
            // Short entity nouns ("mum", "dog") count as subjects; other words need four letters.
            .Where(x => (x.Length >= 4 || EntityNouns.Contains(x)) && !GrammarWords.Contains(x))
            .ToHashSet(StringComparer.Ordinal);

    /// <summary>
    /// Ordinal comparison is safe because every caller lower-cases the text before tokenising.
    /// </summary>
    private static readonly HashSet<string> EntityNouns = new(StringComparer.Ordinal)
    {
        "mom", "mum", "dad", "son", "kid", "kids", "cat", "dog", "pup", "pet", "pets",
        "aunt", "wife", "twin", "twins", "car", "van", "bike", "boat", "job", "truck",
        "jeep", "sis", "bro",
    };

    /// <summary>
    /// English words that carry no subject: the overlap test asks which word a candidate
    /// shares with a memory, so shared grammar and change vocabulary must never count as one.
    /// </summary>
    internal static readonly HashSet<string> GrammarWords = new(new[]
    {
        "actually", "moved", "move", "moving", "instead", "anymore", "longer", "cancelled",
        "canceled", "cancel", "changed", "change", "rescheduled", "reschedule", "meant",
        "pushed", "sorry", "wait", "that", "this", "they", "them", "their", "there", "then",
        "with", "have", "will", "just", "been", "back", "from", "about", "going", "gonna",
        "still", "really", "think", "know", "work", "works", "worked", "working",
        "live", "lives", "lived", "living", "like", "likes", "liked", "love", "loves",
        "loved", "hate", "hates", "hated", "dislike", "dislikes", "favorite", "favourite",
        "prefers", "prefer", "called", "named", "name", "names", "years", "year", "old", "turns",
        "turned", "fell", "through", "scrapped", "dropped", "happening", "happen",
        "happened", "never", "mind", "forget", "oops", "mistake", "wrong", "correction",
        "correct",
        // Contraction fragments the apostrophe-inclusive tokenizer produces.
        "he's", "she's", "they're", "we're", "i'm", "it's", "you're", "isn't", "aren't", "don't",
    }, StringComparer.Ordinal);

    /// <summary>
    /// Apostrophes are part of a word, so "mum's" is one token and does not equal "mum";
    /// contractions have to be listed whole in GrammarWords.
    /// </summary>
    [GeneratedRegex("[a-z']+", RegexOptions.IgnoreCase)]
    private static partial Regex WordRegex();

    /// <summary>
    /// A message that OPENS with a pronoun instead of naming its subject ("Actually, he made it",
    /// "Sorry, she moved it to Saturday"), optionally after a correction opener.
    /// </summary>
    [GeneratedRegex(@"^(?:(?:actually|correction|i\s+meant|i\s+mean|my\s+mistake|got\s+that\s+wrong|sorry|my\s+bad)\b[,!:;\s-]*)?(?:he|she|they|it|that|this|his|her|their)(?:['’]s|\s+(?:is|are|was|were|has|have|will))?\b", RegexOptions.IgnoreCase)]
    private static partial Regex AnaphoricCorrectionRegex();

    /// <summary>
    /// A move of a date or time: "moved to Saturday", "pushed back", "changed to", "now on", "instead".
    /// </summary>
    [GeneratedRegex(@"\b(?:(?:got|was|is|has\s+been)\s+)?(?:moved|pushed|rescheduled|bumped|shifted)\s+(?:back|forward|up|to\s+(?:next|the|another|a\s+later|(?:mon|tues|wednes|thurs|fri|satur|sun)day|january|february|march|april|may|june|july|august|september|october|november|december)|to\s+\d)\b|,\s*now\s+on\b|\bchanged\s+to\b|\bswitched\s+to\b|\b(?:is\s+)?now\s+on\b|\binstead\b", RegexOptions.IgnoreCase)]
    private static partial Regex RescheduleRegex();

    /// <summary>
    /// A CHANGE OF STATE: a current fact about the speaker's work, home or partner that replaces an
    /// earlier one ("I now work at ...", "my new job", "we broke up").
    /// </summary>
    [GeneratedRegex(@"\b(?:i\s+now\s+work\s+at|i\s+now\s+live\s+in|i\s+moved\s+to|we\s+broke\s+up|i\s+changed\s+jobs?|i\s+(?:just\s+)?started\s+a\s+new\s+job\s+at|my\s+new\s+(?:job|home|place|boyfriend|girlfriend|partner|husband|wife|fianc[eé]e?|roommate)|(?:work|live)\s+(?:nights?\s+)?at\s+.+\s+now|(?:married|engaged|dating|seeing)\s+(?:to\s+)?[\p{L}][\p{L}']{0,20}\s+now)\b", RegexOptions.IgnoreCase)]
    private static partial Regex SupersessionRegex();
}
