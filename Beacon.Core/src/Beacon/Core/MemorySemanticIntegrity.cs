using System.Text.RegularExpressions;

namespace Beacon.Core;

public static partial class MemorySemanticIntegrity
{
    public static string SourceEvidence(string currentMessage, string? precedingMessage = null)
    {
        // Do not silently weld an unrelated prior thought onto a newer bare
        // correction. Durable callers may carry the preceding turn only when the
        // caller itself is making a source-coverage bargain; the current sentence
        // remains complete and can still abstain independently if it is ambiguous.
        return string.IsNullOrWhiteSpace(precedingMessage)
            ? currentMessage
            : $"{precedingMessage}{Environment.NewLine}{currentMessage}";
    }

    public static bool RequiresWholeUtterance(string text)
    {
        // Blank text is never treated as whole-utterance.
        if (string.IsNullOrWhiteSpace(text)) return false;
        // A closed segmenter has already isolated independently revocable thoughts.
        // "but" inside that emitted segment is source material, not permission to
        // erase the preserved state while editing it. Unknown or relational language
        // still reaches the abstaining path below.
        if (MemoryThoughtSegmenter.HasIndependentContrast(text)) return false;
        // Text without any correction or negation marker never needs the whole utterance.
        if (!ScopeChangingLanguageRegex().IsMatch(text)) return false;

        // A predicate-level correction is allowed to canonicalize the whole
        // source to the edited predicate while excluding the obsolete assertion.
        // A stance adjunct after a reliable rename must not erase that valid
        // correction merely because it begins clause-level evidence acquisition.
        return !StanceAdjunctTailRegex().IsMatch(text);
    }

    [GeneratedRegex(@"^(?<head>.+?)(?:\s*,?\s*(?:and|plus)\s*|\s*,\s*)(?:(?:actually|really|honestly|genuinely|lowkey|kinda|just)\s+)*(?:i|im|i'm|i've|ive|we|we're)\s+(?:(?:actually|really|honestly|genuinely|lowkey|kinda|just|still|also|even|now|always|never)\s+)*(?:like|love|enjoy|hate|prefer|dislike|miss|can['’]?t\s+stand)\s+(?:it|that|this|there|them|these|those|her|him|us)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex StanceAdjunctTailRegex();

    /// <summary>
    /// Recognizes only an anaphoric coverage request with no propositional payload
    /// of its own ("And me too"), never a complete fact that repeats an earlier one.
    /// </summary>
    public static bool IsBareContinuation(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return false;
        var normalized = LocalRuleMemoryExtractionService.Normalize(text).ToLowerInvariant();
        // Duration phrases such as "for two years" or "lately" are blanked first so they do not
        // count as a new topic.
        var withoutTemporalAdjunct = ContinuationTemporalRegex().Replace(normalized, " ");
        var meaningfulTokens = SemanticTokenRegex().Matches(withoutTemporalAdjunct)
            .Select(m => m.Value)
            .Where(t => t.Length > 1)
            .ToArray();
        // Empty after filtering, as with punctuation or a bare duration, counts as a continuation.
        if (meaningfulTokens.Length == 0) return true;

        // Temporal language may accompany an anaphor without supplying a new topic
        // or predicate. Keep this generic: no fixed person, place, or preferred form.
        return meaningfulTokens.Any(BackReferenceTokens.Contains)
            && meaningfulTokens.All(ContinuationTokens.Contains);
    }

    [GeneratedRegex(
        @"\b(?:for|since|during|over|after|before)\s+(?:the\s+)?(?:(?:about|almost|nearly|roughly|around|over|under|just\s+(?:over|under)|a\s+couple\s+of|a\s+few|a)\s+)?(?:(?:one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|\d+)\s+)?(?:years?|months?|weeks?|days?|decades?)\b|\bsince\s+\d{4}\b|\b(?:a\s+while|ages|lately|recently|now)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex ContinuationTemporalRegex();

    /// <summary>
    /// Conservative opening classifier for whole-source correction semantics.
    /// It is deliberately not shared with the broader negation/stance detector.
    /// </summary>
    public static bool StartsCorrection(string? text)
        => !string.IsNullOrWhiteSpace(text)
            && (CorrectionOpeningRegex().IsMatch(text.Trim())
                || MemoryStateTransition.IsBareValueRepair(text.Trim()));

    public static string? CanonicalAssertion(string completeUtterance)
        => MemoryPropositionInterpreter.Read(completeUtterance).Assertion;

    /// <summary>
    /// Returns true only when the complete contemporaneous evidence grounds the
    /// proposed memory. Corrections are revised against the final commitment rather
    /// than inheriting the revoked thought's meaning.
    /// </summary>
    public static bool IsEntailed(string proposedMemory, string completeEvidence)
    {
        if (string.IsNullOrWhiteSpace(proposedMemory) || string.IsNullOrWhiteSpace(completeEvidence))
            return false;

        var reading = MemoryPropositionInterpreter.Read(completeEvidence);
        // An unreliable reading rejects outright, even before the pet-identity shortcuts.
        if (!reading.IsReliableAssertion) return false;

        // An independent “other” identity is an actor being added to the asserted
        // dependent's name, not a contradiction of the name itself. Preserve that
        // structure locally rather than widening it into arbitrary pet ownership.
        if (PreservesIndependentDependentIdentity(proposedMemory, completeEvidence)
            || PreservesIndependentDependentCount(proposedMemory, completeEvidence))
            return true;

        // A pronoun is semantically under-resolved even when a predicate remains.
        // Never promote "she studies engineering" merely because "studies" is the
        // top-level verb.
        if (reading.HasUnresolvedReference && !RequiresWholeUtterance(completeEvidence))
            return false;

        if (PolarityContradicts(proposedMemory, reading.Assertion)) return false;

        // "My other dog is named Shadow" must keep the identity of the asserted
        // dependent as well as the identity and ownership of the other dependent.
        // The common contract below only measures token overlap and would otherwise
        // collapse both dependents down to the other one.
        if (PreservesIndependentDependentOwnership(proposedMemory, completeEvidence)) return true;
        var evidence = reading.Assertion;

        // Both token sets are canonical and exclude NonMeaningTokens, so an evidence made only of
        // filler or negators yields an empty set and is never entailed.
        var evidenceTokens = MeaningTokens(evidence);
        if (evidenceTokens.Count == 0) return false;

        var proposedTokens = MeaningTokens(proposedMemory);
        if (proposedTokens.Count == 0) return false;
        // Predicate words such as "like" or "work" are set aside so the check counts payload
        // tokens; if the proposal is nothing but predicates, all of them are counted instead.
        var predicateTokens = proposedTokens.Where(token => !CanonicalPredicateVocabulary.Contains(token)).ToList();
        if (predicateTokens.Count == 0) predicateTokens = proposedTokens.ToList();
        var matchedPredicates = predicateTokens.Count(evidenceTokens.Contains);
        // At least 60% of the payload tokens, rounded up and never below one, must appear in the
        // evidence: 5 payload tokens need 3, 1 needs 1, 2 need 2.
        if (matchedPredicates < Math.Max(1, (int)Math.Ceiling(predicateTokens.Count * .6))) return false;

        // A corrected assertion should not need a bridge back to the revoked
        // sub-assertion. One grounded payload token remains enough for an explicit
        // bare correction; an ordinary proposal still needs a compact overlap.
        int minimumOverlap = Math.Min(evidenceTokens.Count, string.Equals(evidence, completeEvidence, StringComparison.Ordinal) ? 2 : 1);
        return evidenceTokens.Count(proposedTokens.Contains) >= minimumOverlap;
    }

    private static bool PolarityContradicts(string proposal, string assertion)
        => SemanticPolarityOf(proposal) != SemanticPolarityOf(assertion);

    private enum SemanticPolarity { Positive, Negative }

    private static SemanticPolarity SemanticPolarityOf(string text)
    {
        var normalized = LocalRuleMemoryExtractionService.Normalize(text);
        var grammaticallyNegative = GrammaticalNegationRegex().IsMatch(normalized);
        var semanticallyNegative = NegativePreferencePredicateRegex().IsMatch(normalized);
        // XOR makes a negated negative predicate positive: "don't hate" reads Positive, "hate" and
        // "don't like" read Negative, "like" reads Positive.
        return semanticallyNegative ^ grammaticallyNegative
            ? SemanticPolarity.Negative
            : SemanticPolarity.Positive;
    }

    private static bool PreservesIndependentDependentIdentity(string proposedMemory, string evidence)
    {
        var match = PossessedDependentIdentityRegex().Match(evidence);
        if (!match.Success) return false;
        var proposalTokens = MeaningTokens(proposedMemory);
        var kind = CanonicalMeaningToken(match.Groups[1].Value.ToLowerInvariant());
        var name = CanonicalMeaningToken(match.Groups[2].Value.ToLowerInvariant());
        return proposalTokens.Contains(kind)
            && proposalTokens.Contains(name)
            && GroundsDependentPayload(proposedMemory, evidence, proposalTokens, kind, name);
    }

    private static bool GroundsDependentPayload(string proposedMemory, string evidence, HashSet<string> proposalTokens, params string[] identityTokens)
    {
        var payload = proposalTokens
            .Where(t => !identityTokens.Contains(t, StringComparer.OrdinalIgnoreCase) && t is not ("name" or "own" or "owns"))
            .ToList();
        if (payload.Count == 0) return true;
        var evidenceTokens = MeaningTokens(evidence);
        return payload.All(evidenceTokens.Contains) && !PolarityContradicts(proposedMemory, evidence);
    }

    private static bool PreservesIndependentDependentCount(string proposedMemory, string evidence)
    {
        var match = PossessedDependentCountRegex().Match(evidence);
        if (!match.Success) return false;
        var proposalTokens = MeaningTokens(proposedMemory);
        var count = CanonicalMeaningToken(match.Groups[1].Value.ToLowerInvariant());
        var kind = CanonicalMeaningToken(match.Groups[2].Value.ToLowerInvariant());
        return proposalTokens.Contains(count)
            && proposalTokens.Contains(kind)
            && GroundsDependentPayload(proposedMemory, evidence, proposalTokens, count, kind);
    }

    private static bool PreservesIndependentDependentOwnership(string proposedMemory, string evidence)
    {
        var match = PossessedDependentOwnershipRegex().Match(evidence);
        if (!match.Success || !OwnershipProposalRegex().IsMatch(proposedMemory)) return false;
        var proposalTokens = MeaningTokens(proposedMemory);
        return proposalTokens.Contains(CanonicalMeaningToken(match.Groups[1].Value.ToLowerInvariant()));
    }

    private static string FinalCommitment(string evidence)
    {
        // "I meant Python, not Java" is itself a complete replacement assertion.
        // Strip only the protocol wrapper; never apply lexical rename corrections
        // after the final value has already survived the replacement parser.
        return MemoryPropositionInterpreter.Read(evidence).Assertion;
    }

    public static HashSet<string> ContentTokens(string text) => MeaningTokens(text);

    private static HashSet<string> MeaningTokens(string text)
    {
        var matchingText = LocalRuleMemoryExtractionService.ForMatching(text);
        // A negated positive preference ('never liked', 'don't like') reads as a dislike.
        bool negativePreference = SemanticPolarityOf(matchingText) == SemanticPolarity.Negative
            && PositivePreferenceRegex().IsMatch(matchingText);
        return SemanticTokenRegex().Matches(matchingText.ToLowerInvariant())
            .Select(match => match.Value.Replace('’', '\'').Trim('\''))
            .Where(token => token.Length > 1 && !NonMeaningTokens.Contains(token))
            .Select(CanonicalMeaningToken)
            .Select(token => negativePreference && token is "like" ? "dislike" : token)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
    }

    private static string CanonicalMeaningToken(string token)
    {
        return token switch
        {
            "like" or "likes" or "liked" or "love" or "loves" or "loved" or "enjoy" or "enjoys" or "enjoyed" => "like",
            "hate" or "hates" or "hated" or "dislike" or "dislikes" or "disliked" or "stand" => "dislike",
            "work" or "works" or "worked" or "working" or "job" => "work",
            "study" or "studies" or "studied" or "studying" => "study",
            "live" or "lives" or "lived" or "living" => "live",
            "call" or "called" or "name" or "named" => "name",
            "move" or "moves" or "moved" or "moving" => "move",
            "push" or "pushed" or "reschedule" or "rescheduled" => "reschedule",
            _ when token.EndsWith("ies", StringComparison.Ordinal) && token.Length > 4 => token[..^3] + "y",
            _ when token.EndsWith('s') && token.Length > 4 => token[..^1],
            _ => token
        };
    }

    [GeneratedRegex(@"[\p{L}\d][\p{L}\d'’-]*")]
    private static partial Regex SemanticTokenRegex();

    [GeneratedRegex(
        @"\bmy\s+(dog|cat|pet|pup|puppy|kitten|hamster|bird|rabbit|bunny)(?:['’]?s)?\s+(?:name\s+is\s+|is\s+named\s+|is\s+called\s+|named\s+|called\s+)?([\p{L}][\p{L}'’-]{1,})\s*(?=(?:is|are|was|were|won['’]?t|doesn['’]?t|isn['’]?t|can['’]?t|never|not|likes?|loves?|hates?|keeps?|has|needs?|woke|says?|went)\b|$)",
        RegexOptions.IgnoreCase)]
    private static partial Regex PossessedDependentIdentityRegex();

    [GeneratedRegex(
        @"\bmy\s+(one|two|three|four|five|six|seven|eight|nine|ten|\d+)\s+(kids?|children|dogs?|cats?|pets?|pups?|pupp(?:y|ies)|kittens?|hamsters?|birds?|rabbits?|bunn(?:y|ies))\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex PossessedDependentCountRegex();

    [GeneratedRegex(
        @"\bmy\s+(dog|cat|pet|pup|puppy|kitten|hamster|bird|rabbit|bunny)s?\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex PossessedDependentOwnershipRegex();

    [GeneratedRegex(
        @"^\s*(?:has|owns?)\s+(?:an?\s+|the\s+)?(?:dog|cat|pet|pup|puppy|kitten|hamster|bird|rabbit|bunny)s?\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex OwnershipProposalRegex();

    [GeneratedRegex(
        @"\b(?:but|actually|however|instead|changed\s+my\s+mind(?:\s*[:,;-]\s*)?|i\s+meant|i\s+take\s+that\s+back|correction(?:\s*[:,;-]\s*)?|to\s+correct(?:\s+that)?)\b|\bno\s*[,!:;]\s*",
        RegexOptions.IgnoreCase)]
    private static partial Regex CorrectionBoundaryRegex();

    [GeneratedRegex(
        @"\b(?:but|actually|except|although|though|however|instead|otherwise|rather\s+than|not|never|no\s+longer|anymore|used\s+to|changed\s+my\s+mind|i\s+meant|correction|correcting|retract|retracted|take\s+that\s+back|don['’]?t|doesn['’]?t|didn['’]?t|isn['’]?t|aren['’]?t|wasn['’]?t|weren['’]?t|haven['’]?t|hasn['’]?t|hadn['’]?t|can['’]?t|cannot|won['’]?t|wouldn['’]?t|shouldn['’]?t|couldn['’]?t)\b|\bno(?=\s*[,!:;])",
        RegexOptions.IgnoreCase)]
    private static partial Regex ScopeChangingLanguageRegex();

    [GeneratedRegex(@"\b(?:it|that|this|those|these|they|them|he|him|she|her)\b", RegexOptions.IgnoreCase)]
    private static partial Regex DependentCommitmentRegex();

    [GeneratedRegex(
        @"\b(?:(?:do|does|did)\s+not|don['’]?t|doesn['’]?t|didn['’]?t|(?:am|is|are|was|were)\s+not|isn['’]?t|aren['’]?t|wasn['’]?t|weren['’]?t|no\s+longer|never|not\s+(?:going|planning|working|living|studying|having|owning)|cannot\s+(?!stand\b)|can['’]?t\s+(?!stand\b)|won['’]?t|wouldn['’]?t|couldn['’]?t|shouldn['’]?t)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex GrammaticalNegationRegex();

    [GeneratedRegex(
        @"\b(?:hate|hates|hated|dislike|dislikes|disliked|can['’]?t\s+stand|cannot\s+stand)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex NegativePreferencePredicateRegex();

    [GeneratedRegex(
        @"\b(?:like|likes|liked|love|loves|loved|prefer|prefers|preferred|enjoy|enjoys|enjoyed|favorite|favourite)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex PositivePreferenceRegex();

    [GeneratedRegex(
        @"^(?:but\b|actually\b|however\b|instead\b|no\s+longer\b|not\s+anymore\b|changed\s+my\s+mind\b|i\s+meant\b|correction\b|to\s+correct\b|i\s+take\s+that\s+back\b|no\s*[,!:;]|wait\s*no\b|no\s+wait\b|never\s?mind\b|nvm\b|forget\s+(?:it|that)\b)",
        RegexOptions.IgnoreCase)]
    private static partial Regex CorrectionOpeningRegex();

    private static readonly HashSet<string> BackReferenceTokens = new(StringComparer.OrdinalIgnoreCase)
    {
        "here", "there", "it", "that", "this", "these", "those", "them"
    };

    private static readonly HashSet<string> ContinuationTokens = new(StringComparer.OrdinalIgnoreCase)
    {
        // deictic references
        "here", "there", "it", "that", "this", "these", "those", "them",
        // copulas & agreement (bare propositional frames)
        "i", "im", "ive", "we", "our", "my", "me", "been", "being", "be", "is", "are",
        "was", "were", "am", "have", "has", "had", "do", "does", "did", "doing", "done",
        // linking & focusing particles
        "and", "so", "still", "also", "even", "just", "always", "ever", "now", "then",
        // articles & prepositions of a thin continuation phrase
        "the", "a", "an", "at", "in", "on", "of", "from", "with", "for", "about", "same",
        // possession filler ('got/getting back/a family dinner', 'got to/getting to go')
        "got", "get", "getting"
    };

    private static readonly HashSet<string> CanonicalPredicateVocabulary = new(StringComparer.OrdinalIgnoreCase)
    {
        "work", "like", "dislike", "prefer", "study", "live", "name", "move", "reschedule", "staying",
        "from", "hometown", "favorite", "goal", "college", "major", "taking", "year", "years", "old",
        "named", "called", "turning", "turns", "turned"
    };

    // Session memories are trusted only as explicit facts about the speaker.
    // Remove shared filler, negators, and tense/person variation without deleting
    // preferences or event names a later prompt may want to recall.
    private static readonly HashSet<string> NonMeaningTokens = new(StringComparer.OrdinalIgnoreCase)
    {
        "i", "i'm", "im", "i've", "ive", "me", "my", "mine", "we", "we're", "our", "ours",
        "a", "an", "the", "this", "that", "it", "its", "to", "of", "for", "at", "in", "on",
        "is", "are", "was", "were", "be", "been", "being", "has", "have", "had", "got", "now", "currently",
        "actually", "however", "but", "instead", "correction", "really", "absolutely", "always", "finally", "recently", "lately", "literally", "honestly", "basically", "seriously", "totally", "definitely", "probably", "completely", "fortunately", "unfortunately", "obviously", "lowkey",
        "not", "never", "no", "longer", "anymore", "just", "as", "do", "did", "does", "am", "will", "would", "could", "should",
        "don't", "dont", "doesn't", "doesnt", "didn't", "didnt", "isn't", "isnt", "aren't", "arent", "wasn't", "wasnt", "weren't", "werent",
        "won't", "wont", "wouldn't", "wouldnt", "couldn't", "couldnt", "shouldn't", "shouldnt", "cannot", "cant", "can't"
    };
}
