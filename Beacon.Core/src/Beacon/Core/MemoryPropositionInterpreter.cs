using System.Text.RegularExpressions;

namespace Beacon.Core;

/// <summary>
/// Resolves the current proposition held by a complete utterance before memory credibility and
/// extraction stages make their rule-based decisions. The complete utterance is canonical over any
/// partial transcript taken before the speaker pauses or rephrases.
/// </summary>
public static partial class MemoryPropositionInterpreter
{
    public static MemoryPropositionReading Read(string completeUtterance)
    {
        // Null, empty and whitespace-only input returns an empty proposition that is neither
        // committed, hypothetical nor unresolved.
        if (string.IsNullOrWhiteSpace(completeUtterance))
        {
            return new MemoryPropositionReading(string.Empty, false, false, false,"No utterance was present.");
        }

        var authoritative = Clean(completeUtterance);
        var resolved = ResolveFinalCommitment(authoritative);
        // Both the retraction and abandoned-commitment patterns are searched on the cleaned
        // utterance, and the match that ends last wins, so the latest withdrawal decides the
        // outcome.
        var retraction = RetractionOrFabricationRegex().Matches(authoritative)
            .Cast<Match>()
            .Concat(AbandonedCommitmentRegex().Matches(authoritative).Cast<Match>())
            .OrderBy(x => x.Index + x.Length)
            .LastOrDefault();
        // A retraction is honoured only when nothing after it supplies a fresh first-person,
        // possessive or favourite assertion; otherwise the resolved replacement goes on to the
        // later checks.
        if (retraction is not null && !HasIndependentReplacementAfter(authoritative, retraction, resolved))
        {
            return new(WithdrawalClause(authoritative), false, true, HasUnresolvedReference(resolved),"The speaker explicitly withdrew or marked the claim as fabricated.");
        }

        // Negated intent counts as hypothetical only inside a conditional frame, while the weak
        // negatives count anywhere in the resolved clause.
        var hypothetical = WeakNegativeRegex().IsMatch(resolved) || (ConditionalFrameRegex().IsMatch(authoritative) && NegatedIntentRegex().IsMatch(resolved));
        var unresolved = HasUnresolvedReference(resolved);
        // The reported-claim frame is also tried against the canonical spelling, so a frame
        // written in a variant spelling is still caught.
        var reported = ReportedQuotationFrameRegex().IsMatch(authoritative) || ReportedClaimFrameRegex().IsMatch(authoritative) || ReportedClaimFrameRegex().IsMatch(LocalRuleMemoryExtractionService.CanonicalSpelling(authoritative));

        var directViewer = !string.Equals(resolved, authoritative, StringComparison.Ordinal) && DirectViewerAssertionRegex().IsMatch(resolved);
        if (reported && !directViewer)
        {
            return new(resolved, false, hypothetical, unresolved, "The proposition is a third-party claim rather than the viewer's own assertion.");
        }

        // A conditional frame makes the result hypothetical unless resolution detached a separate
        // clause carrying a real commitment verb; an unchanged utterance under a conditional frame
        // is always treated as hypothetical.
        if (ConditionalFrameRegex().IsMatch(authoritative) && (!DetachedRealCommitmentRegex().IsMatch(resolved) || string.Equals(resolved, authoritative, StringComparison.Ordinal)))
        {
            return new(resolved, false, true, unresolved, "The proposition is hypothetical or counterfactual rather than a current plan.");
        }

        return new(resolved, true, hypothetical, unresolved, string.Equals(resolved, authoritative, StringComparison.Ordinal) ? "The complete utterance is the authoritative proposition." : "The final current commitment was resolved from the complete utterance.");
    }

    /// <summary>
    /// Selects the terminal assertion in a complete utterance while retaining prior clauses that are
    /// not detached by the later commitment. This handles both sentence-final repairs and internal
    /// phrases such as "actually, my favourite food is ice cream but ice cream is my favourite".
    /// </summary>
    public static string ResolveFinalCommitment(string evidence)
    {
        if (string.IsNullOrWhiteSpace(evidence)) return string.Empty;
        var value = Clean(evidence);
        // The trailing wish is trimmed first so the boundary search below cannot pick "hopefully"
        // as the final clause.
        value = TrimTrailingWish(value);
        // Withdrawn complements are removed before the replacement and boundary searches, so those
        // searches never see them.
        value = MemoryStateTransition.TrimWithdrawnComplement(value);
        // Replacement grammar ("used to…, now…") is tried before the general boundary search
        // because its correction clause has no first-person subject of its own.
        var replacement = CurrentStateReplacement(value); if (replacement is not null) return replacement;
        var boundary = LastCommitmentBoundary(value);
        if (boundary is null) return value;

        var hasExplicitCorrection = boundary.Value.BoundaryIsCorrection;
        var prefix = value[..boundary.Value.Index].Trim();
        // Surrounding punctuation and dashes are stripped so a correction at the very end of the
        // utterance yields an empty tail, which keeps the whole utterance.
        var tail = value[boundary.Value.EndIndex..].Trim(' ', ',', ':', ';', '-', '—', '.', '!', '?');
        if (tail.Length == 0) return value;

        tail = CorrectionLeadRegex().Replace(tail, string.Empty).Trim();
        // Action adverbs are not withdrawal language. They may precede the asserted clause in the
        // same contrast, e.g. "I actually live in Chicago" versus the stale "I live in Austin".
        tail = ViewerAssertionAdverbRegex().Replace(tail, "$1 ").Trim();
        // When the tail holds several independent clauses, the last one that stands alone as an
        // assertion is kept; if none does, the whole tail stays.
        var independentClauses = IndependentClauseBoundaryRegex().Split(tail).Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
        if (independentClauses.Length > 1)
        {
            var candidate = independentClauses.LastOrDefault(IsIndependentAssertion);
            if (!string.IsNullOrWhiteSpace(candidate)) tail = candidate;
        }

        // Pronouns in the tail are bound to the subject or object named in the prefix before
        // detail merging, so "my car is red, actually it is blue" becomes "my car is blue".
        tail = ResolveBackReference(prefix, tail);
        // "I actually live in Chicago" / "I work remote not onsite": the correction edits detail the
        // head already named rather than restating the whole proposition — recognisable only from the
        // two clauses together.
        if (hasExplicitCorrection)
        {
            var merged = AmendDetail(prefix, tail);
            if (merged is not null) return Clean(merged);
        }

        if (!IsIndependentAssertion(tail))
        {
            // A non-assertion tail is accepted only after an explicit correction; it must be a
            // first-person clause or be completed by ellipsis, and otherwise the whole utterance
            // is kept.
            if (!hasExplicitCorrection || !CorrectionClauseRegex().IsMatch(tail))
            {
                // Never commit a bare clause fragment. It may be an excuse, report or continuation
                // ("because it is delayed", "she says she lives…") rather than a full proposition.
                if (!hasExplicitCorrection) return value;

                var ellipsed = ResolveEllipsis(prefix, tail);
                // Ellipsis that cannot rebuild the clause returns the tail unchanged, which is
                // treated as a failure and falls back to the full utterance.
                if (string.Equals(ellipsed, tail, StringComparison.Ordinal)) return value;
                tail = ellipsed;
            }
        }

        return Clean(tail);
    }

    /// <summary>
    /// Some speakers accompany a committed assertion with a trailing expression of hope
    /// ("…the trip's in March, hopefully"). The wish names no value of its own: if it were
    /// treated as an assertion, the ordinary "commit the final clause" rule below would resolve
    /// the proposition to "hopefully" and the sentence would evade memory capture and the
    /// durable-claim gate entirely.
    /// </summary>
    private static string TrimTrailingWish(string value)
    {
        // The loop peels off wishes one at a time from the right, so several trailing wishes are
        // all removed while each remaining prefix still opens with a commitment.
        for (var found = TrailingWishBoundaryRegex().Match(value); found.Success;)
        {
            var committed = value[..found.Index].Trim(' ', ',', ';', '-', '.', '!', '?');
            // Trim only when a commitment opens the utterance. Otherwise "i hope it's my favorite"
            // would lose its assertion and be read as a bare, durable favourite.
            if (committed.Length == 0 || !CommittedPrefixRegex().IsMatch(committed)) return value;
            value = committed;
            found = TrailingWishBoundaryRegex().Match(value);
        }
        return value;
    }

    [GeneratedRegex("^(?:i\\s+|we\\s+)?(?:used\\s+to|no\\s+longer)\\b|^(?:i\\s+|we\\s+)?was\\s+\\p{L}+ing\\b[^.;!?]*\\buntil\\b|^(?:i\\s+|we\\s+)?\\p{L}+ed\\b[^.;!?]*\\buntil\\b", RegexOptions.IgnoreCase)]
    private static partial Regex WithdrawnStateOpeningRegex();

    [GeneratedRegex("\\s*,?\\s*hopefully\\s+(?=(?:they|he|she|it|everything|things|all|we|i)\\b)", RegexOptions.IgnoreCase)]
    private static partial Regex TrailingWishBoundaryRegex();

    [GeneratedRegex("^(?:(?:i|we)\\s+\\p{L}|(?:im|i'm|we're|weve)\\s+\\p{L}|(?:getting|having|taking|sitting|attending|undergoing|scheduled|booked|gotta|going)\\b|\\bmy\\s+\\p{L})", RegexOptions.IgnoreCase)]
    private static partial Regex CommittedPrefixRegex();

    /// <summary>
    /// Recognises the current-state replacement grammar, which supplies no
    /// independent first-person bridge in the correction clause: "I used to
    /// live in Austin, now Chicago" or "I was renting until I moved into a
    /// house". Returns null when the opening is not such a statement or when
    /// no correction boundary separates the two states.
    /// </summary>
    private static string? CurrentStateReplacement(string evidence)
    {
        // Only openings that mark a past or ended state qualify; any other opening returns null so
        // the general boundary logic runs.
        if (!WithdrawnStateOpeningRegex().IsMatch(evidence)) return null;
        var boundary = ReplacementBoundaryRegex().Match(evidence);
        if (!boundary.Success) return null;
        var tail = evidence[(boundary.Index + boundary.Length)..].Trim(' ', ',', ':', ';', '-', '—', '.', '!', '?');
        tail = CorrectionLeadRegex().Replace(tail, string.Empty).Trim();
        var stance = TrailingStanceRegex().Match(tail);
        if (stance is not null && stance.Success) tail = stance.Groups["head"].Value.Trim();
        if (tail.Length == 0) return null;
        // A tail that does not look like a state clause returns null rather than a fragment.
        return CurrentStateClauseRegex().IsMatch(tail) ? tail : null;
    }

    [GeneratedRegex("\\b(?:but|however|instead)\\b|\\bnow\\b|,", RegexOptions.IgnoreCase)]
    private static partial Regex ReplacementBoundaryRegex();

    [GeneratedRegex("^(?<head>.+?)(?:\\s*,?\\s*(?:and|plus)\\s*|\\s*,\\s*)(?:(?:actually|really|honestly|genuinely|lowkey|kinda|just)\\s+)*(?:(?:i|im|i'm|i've|ive|we|we're)\\s+)?(?:(?:actually|really|honestly|genuinely|lowkey|kinda|just|still|also|even|now)\\s+)*(?:like|love|enjoy|hate|prefer|dislike|miss|feel)\\s+(?:it|that|this|there|them|those|these|her|him)\\b", RegexOptions.IgnoreCase)]
    private static partial Regex TrailingStanceRegex();

    [GeneratedRegex("^(?:(?:i|i'm|im|i've|ive|we|we're|we've|weve)\\s+\\p{L}|(?:at|with|in|near)\\s+\\p{L}|(?:moved?|live|living|based)\\b|\\p{L}+s?\\s+(?:a|an|the|my|our)\\s+\\p{L})", RegexOptions.IgnoreCase)]
    private static partial Regex CurrentStateClauseRegex();

    private readonly record struct CommitmentBoundary(int Index, int EndIndex, bool BoundaryIsCorrection);

    private static CommitmentBoundary? LastCommitmentBoundary(string value)
    {
        // Contrasts are scanned first and corrections or retractions replace them only when they
        // start strictly later, so at an equal index the contrast is kept, flagged as a
        // non-correction.
        Match? best = null;
        var bestIsCorrection = false;
        // Destructive contrast opens a new assertion too. "…living in Houston. But I thought it would
        // be easier to live in Dallas." is a replacement, not detail to merge, so the clause after
        // "but" must be read as a proposition.
        foreach (Match contrast in DestructiveContrastBoundaryRegex().Matches(value)) best = contrast;
        foreach (Match correction in ExplicitCorrectionBoundaryRegex().Matches(value))
            if (best is null || correction.Index > best.Index)
            {
                bestIsCorrection = true;
                best = correction;
            }

        foreach (Match retraction in RetractionOrFabricationRegex().Matches(value))
            if (best is null || retraction.Index > best.Index)
            {
                bestIsCorrection = true;
                best = retraction;
            }

        // EndIndex points just past the matched boundary words, so the clause that follows starts
        // there.
        return best is null ? null : new CommitmentBoundary(best.Index, best.Index + best.Length, bestIsCorrection);
    }

    /// <summary>Resolves a bare correction value against a contextual first-person assertion, for example "I have two dogs, three dogs".</summary>
    private static string ResolveEllipsis(string prefix, string tail)
    {
        var bare = BareCorrectionValueRegex().Match(tail);
        if (!bare.Success) return tail;
        var value = bare.Groups[1].Value.Trim();
        // A value that opens with negation, hedging or a pronoun is not a bare replacement and is
        // left as it is.
        if (NonReplacementOpeningRegex().IsMatch(value)) return tail; // "I don't have three dogs"
        var possessionSlot = PossessiveCopularSubjectRegex().Matches(prefix).Cast<Match>().LastOrDefault();
        // When the prefix has a possessive subject, the value fills its slot: "my dog is Rex, Max"
        // becomes "my dog is Max".
        if (possessionSlot is not null && possessionSlot.Success) return possessionSlot.Groups[1].Value + " is " + value;
        var slot = FirstPersonSlotRegex().Matches(prefix).Cast<Match>().LastOrDefault();
        if (slot is null || !slot.Success) return tail;
        var verb = slot.Groups[1].Value.Trim();
        var bareSlotNoun = slot.Groups[2].Value.Trim();
        if (bareSlotNoun.Length > 0 && (value.Contains(bareSlotNoun, StringComparison.OrdinalIgnoreCase) || value.Contains(bareSlotNoun.TrimEnd('s'), StringComparison.OrdinalIgnoreCase))) return "I have " + value;
        return bareSlotNoun.Length == 0 ? "I " + verb + " " + value : "I have " + value + " " + bareSlotNoun;
    }

    private static string ResolveBackReference(string prefix, string tail)
    {
        if (!BackReferenceRegex().IsMatch(tail)) return tail;
        var possessionSlot = PossessiveCopularSubjectRegex().Matches(prefix).Cast<Match>().LastOrDefault();
        if (possessionSlot is not null && possessionSlot.Success)
        {
            var copular = CopularBackReferenceRegex().Match(tail);
            if (copular is not null && copular.Success) return possessionSlot.Groups[1].Value + " is " + copular.Groups[1].Value.Trim();
        }

        // Only the first object pronoun is replaced, and pronouns after a preposition are left
        // alone by the pattern.
        if (possessionSlot is not null && possessionSlot.Success && ObjectBackReferenceRegex().IsMatch(tail)) return ObjectBackReferenceRegex().Replace(tail, possessionSlot.Groups[1].Value, 1);
        var preferenceSlot = PreferenceObjectRegex().Matches(prefix).Cast<Match>().LastOrDefault();
        if (preferenceSlot is not null && preferenceSlot.Success)
        {
            var reference = preferenceSlot.Groups[1].Value.Trim(' ', ',', '.', ';');
            // A preference object replaces every standalone "it" in the tail, not only the first.
            if (reference.Length > 0) return Regex.Replace(tail, "\\bit\\b", reference, RegexOptions.IgnoreCase);
        }

        return tail;
    }

    private static bool HasIndependentReplacementAfter(string evidence, Match retraction, string assertion)
    {
        var suffix = evidence[(retraction.Index + retraction.Length)..].Trim(' ', ',', ':', ';', '-', '—', '.', '!', '?');
        // A retraction that ends the utterance never has a replacement.
        if (suffix.Length == 0) return false;
        // Ordinary negation does not replace an older assertion. "I don't work there"
        // withdraws the association, while "I actually work at the library" supplies the replacement.
        return IsIndependentAssertion(assertion) && (DirectViewerAssertionRegex().IsMatch(suffix) || PossessiveFactRegex().IsMatch(suffix) || FavoritePredicateRegex().IsMatch(suffix) || ExplicitCorrectionBoundaryRegex().IsMatch(suffix));
    }

    private static string WithdrawalClause(string evidence)
    {
        var boundary = LastCommitmentBoundary(evidence);
        if (boundary is null) return evidence;
        // The withdrawn proposition reported is the clause after the last boundary; if that clause
        // is empty, the full utterance is returned.
        var clause = evidence[boundary.Value.EndIndex..].Trim(' ', ',', ':', ';', '-', '—', '.', '!', '?');
        clause = CorrectionLeadRegex().Replace(clause, string.Empty).Trim();
        return clause.Length > 0 ? clause : evidence;
    }

    public static bool HasUnresolvedReference(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return false;
        var value = text.Trim();
        // "the other one", "another one": a reference that carries no follower noun of its own.
        if (Regex.IsMatch(value, "^(?:the\\s+)?(?:other\\s+one|another\\s+one)\\b", RegexOptions.IgnoreCase))
            return true;
        var opening = UnresolvedOpeningRegex().Match(value);
        // "It has been three years": an expletive "it" ahead of a duration points at no antecedent.
        var demonstrativeDeterminerAntecedent = opening.Success
            && opening.Value.Equals("it", StringComparison.OrdinalIgnoreCase)
            && ExpletiveDurationSubjectRegex().IsMatch(value);
        // An opening pronoun is unresolved unless it is a determiner over a noun or an expletive
        // duration; a "live there" style place reference is always unresolved.
        if ((opening.Success && !IsDemonstrativeDeterminerReference(value, opening) && !demonstrativeDeterminerAntecedent) || UnresolvedPlaceRegex().IsMatch(text)) return true;
        foreach (Match match in UnresolvedObjectRegex().Matches(text))
        {
            // "These dates were hard to book", "This is the framework I use", "That is what I
            // manage" — a deictic determiner leading a noun that names the event, situation or
            // thing being discussed (dates, framework, project…) presupposes an antecedent its own
            // noun supplies. The same word followed by a clause-initial stance/state word ("this is
            // ruining everything", "that hurt", "those make me sad") keeps its free-sentence
            // character and stays unresolved.
            if (IsDemonstrativeDeterminerReference(text, match)) continue;
            var beforeObject = text[..match.Index];
            // "Traded the 3080 for a 4070, and now I have a 4070": the preceding clause names a
            // noun-headed object the pronoun can denote.
            if (ObjectAntecedentRegex().IsMatch(beforeObject)) continue;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Whether a deictic match followed by a runtime word is a determiner over that word's noun
    /// phrase ("these dates were hard to book", "those three games") rather than an anaphor for
    /// an antecedent clause. Function words ("this is", "that hurt", "those make me") keep the
    /// match unresolved.
    /// </summary>
    private static bool IsDemonstrativeDeterminerReference(string text, Match reference)
    {
        // Only "that", "this", "these" and "those" can act as determiners; the other pronouns are
        // never excused here.
        if (!TrailingDemonstrativeRegex().Match(reference.Value).Success) return false;
        var after = text[(reference.Index + reference.Length)..].TrimStart();
        var next = FirstWordRegex().Match(after);
        // An empty or non-letter follower leaves the reference unresolved.
        return next.Success && !NonNounDemonstrativeFollowerRegex().IsMatch(next.Value);
    }

    private static string? AmendDetail(string prefix, string tail)
    {
        // Detail merging needs a possessive copular head in the prefix to amend; otherwise null
        // sends the caller to ordinary tail handling.
        if (!PossessiveCopularSubjectRegex().IsMatch(prefix)) return null;
        var (slot, detail, _) = MemoryStateTransition.DetailOf(tail);
        // A detail covering the whole proposition is a replacement rather than an amendment, so no
        // merge happens.
        if (slot == MemoryDetailSlot.Whole || string.IsNullOrWhiteSpace(detail)) return null;
        return MemoryStateTransition.MergeDetail(prefix.Trim(), slot, detail);
    }

    /// <summary>Whether the clause stands on its own as an assertion.</summary>
    public static bool IsIndependentAssertion(string clause) =>
        DirectViewerAssertionRegex().IsMatch(clause) || PossessiveFactRegex().IsMatch(clause) || FavoritePredicateRegex().IsMatch(clause) || NominalSubjectClauseRegex().IsMatch(clause);

    /// <summary>Whether the clause opens with a first-person grammatical head.</summary>
    public static bool IsFirstPersonClause(string clause) =>
        !string.IsNullOrWhiteSpace(clause) && CorrectionClauseRegex().IsMatch(clause.Trim());

    /// <summary>A sentential predicate over a strictly nominal subject ("Tuesday works for me", "Lunch sounds good", "Friday is better").</summary>
    [GeneratedRegex(@"^[\p{L}\d][\p{L}\d'’ -]{0,50}\s+(?:is|are|will|won['’]?t|is\s+going|are\s+going|isn['’]?t|aren['’]?t)\b", RegexOptions.IgnoreCase)]
    private static partial Regex NominalSubjectClauseRegex();

    /// <summary>
    /// Line breaks become "; " so clause-boundary patterns treat them as separators, and whitespace
    /// is collapsed so index arithmetic works on a single-spaced string.
    /// </summary>
    private static string Clean(string value) => Regex.Replace(value.Replace("\r\n", "; ").Replace("\r", "; ").Replace("\n", "; "), "\\s+", " ").Trim();

    /// <summary>
    /// Matches a conjunction that introduces an opposing predicate ("but", "however", "instead",
    /// "rather", "though"). "even though" is the ordinary net-contrast marker and never reverses the
    /// preceding assertion, so the spelling is excepted.
    /// </summary>
    [GeneratedRegex(@"(?<!even\s)\b(?:but|however|instead|rather|though)\b\s*", RegexOptions.IgnoreCase)]
    private static partial Regex DestructiveContrastBoundaryRegex();

    /// <summary>
    /// Correction markers count only at the start, after sentence punctuation or dashes, or after a
    /// comma before a subject, so an "actually" in the middle of a clause does not split it.
    /// </summary>
    [GeneratedRegex(@"(?:^|(?<=[.!?;—–-])\s*)(?:(?:actually|correction|to\s+correct(?:\s+that)?|i\s+take\s+that\s+back|(?:i\s+)?changed\s+my\s+mind|sorry|my\s+bad|oops|scratch\s+that|ignore\s+that|i\s+lied|wait\s*no|no\s+wait|never\s?mind|nvm|forget\s+(?:it|that)|wait)\b[,!:;\s-]*|no\s*[,!:;]\s*)|(?<=,)\s*(?:actually|sorry|my\s+bad|oops|scratch\s+that)\s+(?=(?:i|i'm|im|i've|ive|my|we|our|he|she|they|his|her|their|it|this|that)\b)|\b(?:i\s+meant|i\s+mean)\b\s*|\b(?:actually|no)\s+(?=(?:i|i'm|im|i've|ive|we|we're|we've|weve)\s+[\p{L}])|\bwait\s+no\s+(?=[\p{L}])|\banymore\s*,?\s+(?=(?:i|i'm|im|i've|ive|we|we're|weve)\s+[\p{L}])", RegexOptions.IgnoreCase)]
    private static partial Regex ExplicitCorrectionBoundaryRegex();

    [GeneratedRegex(@"^(?:(?:actually|however|instead|sorry|my\s+bad|oops|scratch\s+that|ignore\s+that|correction\s*[:,-]?|to\s+correct(?:\s+that)?|i\s+take\s+that\s+back|(?:i\s+)?changed\s+my\s+mind|i\s+lied|now|wait\s*no|no\s+wait|never\s?mind|nvm|forget\s+(?:it|that)|wait)\s*[,!:;]?\s*)+", RegexOptions.IgnoreCase)]
    private static partial Regex CorrectionLeadRegex();

    [GeneratedRegex(@"^(i|we)\s+actually\s+", RegexOptions.IgnoreCase)]
    private static partial Regex ViewerAssertionAdverbRegex();

    /// <summary>
    /// The split is made only before a subject-like word, so commas inside lists stay inside one
    /// clause.
    /// </summary>
    [GeneratedRegex(@"\s*(?:[,;]|—)\s*(?=(?:i|i'm|im|i've|ive|my|we|our|[\p{L}\d][\p{L}\d' -]{1,50}\s+(?:is|are|has))\b)", RegexOptions.IgnoreCase)]
    private static partial Regex IndependentClauseBoundaryRegex();

    [GeneratedRegex(@"^(?:i\s+(?:meant|mean)\s+)?(.+)$", RegexOptions.IgnoreCase)]
    private static partial Regex BareCorrectionValueRegex();

    [GeneratedRegex(@"^(?:not|never|no\b|except\b|only\b|unless\b|without\b|anymore\b|maybe\b|perhaps\b|probably\b|idk\b|might\b|could\b|not\s+sure\b|(?:i|we|he|she|they)\b)", RegexOptions.IgnoreCase)]
    private static partial Regex NonReplacementOpeningRegex();

    [GeneratedRegex(@"\b(?:i|we)\s+(live\s+in|work\s+at|work\s+as|study|like|love|prefer|enjoy|hate|dislike|own)\s+[^,;.!?—]+|\b(?:i|we)\s+have\s+(?:one|two|three|four|five|six|seven|eight|nine|ten|\d+)\s+(dogs?|cats?|pets?|puppies|kittens|hamsters|birds|rabbits?|bunnies)\b", RegexOptions.IgnoreCase)]
    private static partial Regex FirstPersonSlotRegex();
    /// <summary>
    /// The lookbehind rejects possessives after a preposition, so "for my sister is…" is not taken
    /// as a subject.
    /// </summary>
    [GeneratedRegex(@"(?<!\b(?:for|of|with|about|to|from|at|on|in|by|near|after|before|than|since|like|over|under|around|into|onto|toward|towards|against|without|within|beside|beyond|during|between|among)\s)\b((?:my|our)\s+[\p{L}\d][\p{L}\d' -]{1,60}?)\s+(?:is|was|will\s+be)\s+[^,;.!?—]+(?=[,;.!?—]|$)", RegexOptions.IgnoreCase)]
    private static partial Regex PossessiveCopularSubjectRegex();

    [GeneratedRegex(@"^(?:i|i'm|im|i've|ive|we|we're|we've|weve)\s+[\p{L}]", RegexOptions.IgnoreCase)]
    private static partial Regex CorrectionClauseRegex();

    [GeneratedRegex(@"^(?:it|that|this)(?:\s+(?:is|was|will\s+be)|'s)\s+(.+)$", RegexOptions.IgnoreCase)]
    private static partial Regex CopularBackReferenceRegex();

    [GeneratedRegex(@"\b(?:like|liked|love|loved|hate|hated|prefer|preferred|enjoy|enjoyed|can(?:not|'t)\s+stand)\s+([^,;.!?]+?)(?=\s+(?:but|however|instead)\b|$)", RegexOptions.IgnoreCase)]
    private static partial Regex PreferenceObjectRegex();

    [GeneratedRegex(@"\b(?:it|that|this|those|these|there|them|him|her)\b", RegexOptions.IgnoreCase)]
    private static partial Regex BackReferenceRegex();
    [GeneratedRegex(@"(?<!\b(?:in|with|on|at|for|of|from|about|into|onto|by|near|under|over|to|than)\s)\b(?:it|that|this|those|these|them|him|her)\b", RegexOptions.IgnoreCase)]
    private static partial Regex ObjectBackReferenceRegex();

    [GeneratedRegex(@"^(?:it|that|this|those|these|there|they|them|he|him|she|her)\b", RegexOptions.IgnoreCase)]
    private static partial Regex UnresolvedOpeningRegex();

    [GeneratedRegex(@"\b(?:live|work|study|move|stay|staying|going)\s+there\b", RegexOptions.IgnoreCase)]
    private static partial Regex UnresolvedPlaceRegex();

    [GeneratedRegex(@"\b(?:like|love|hate|prefer|enjoy|dislike|want|got|bought|own|have|keep|keeping|call|respect|miss|know|visit|help|support|build|building|make|making|finish|finishing|start|starting|repair|repairing|restore|restoring|create|creating|write|writing|paint|painting|sew|sewing|install|installing|use|using|take|taking)\s+(?:it|that|this|those|these|them|him|her)\b|\b(?:had|have|having|kept|missing|dont\s+have|no\s+longer\s+have)\s+(?:it|that|this|those|these|them|him|her)\b|\bbeen\s+there\b|\bthere\s+(?:for|since)\b", RegexOptions.IgnoreCase)]
    private static partial Regex UnresolvedObjectRegex();

    [GeneratedRegex(@"(?:that|this|these|those)$", RegexOptions.IgnoreCase)]
    private static partial Regex TrailingDemonstrativeRegex();

    [GeneratedRegex(@"\A[\p{L}][\p{L}\d'’-]*")]
    private static partial Regex FirstWordRegex();

    /// <summary>
    /// Pronouns, auxiliaries, adverbs, prepositions and conjunctions are words after which a
    /// demonstrative is not a determiner.
    /// </summary>
    [GeneratedRegex(@"\A(?:i|we|you|he|she|it|they|me|us|him|her|them|my|our|your|his|its|their|is|are|was|were|am|be|been|being|do|does|did|can|could|would|will|should|might|must|have|has|had|not|never|no|really|very|too|so|just|already|again|today|tonight|tomorrow|yesterday|here|there|now|soon|later|away|back|out|off|up|down|in|on|at|to|for|from|with|by|about|into|onto|over|under|through|of|than|as|and|but|or|nor|because|though|although|while|when|since|if)\z", RegexOptions.IgnoreCase)]
    private static partial Regex NonNounDemonstrativeFollowerRegex();

    [GeneratedRegex(@"\b(?:a|an|the|my|our)\s+[\p{L}\d][\p{L}\d' -]{0,70}|\bhow\s+to\s+\p{L}+\s+[\p{L}\d][\p{L}\d' -]{0,70}", RegexOptions.IgnoreCase)]
    private static partial Regex ObjectAntecedentRegex();

    [GeneratedRegex(@"\b(?:just\s+kidding|only\s+joking|made\s+(?:that|it)\s+up|not\s+really|just\s+to\s+(?:mess|joke|troll)|i\s+take\s+that\s+back)\b|\b(?:was|were|is)\s+(?:just\s+)?(?:a\s+)?(?:typo|mistake|accident)\b", RegexOptions.IgnoreCase)]
    private static partial Regex RetractionOrFabricationRegex();

    [GeneratedRegex(@"\bfell\s+through\b|\bcall(?:ed)?\s+(?:it\s+)?off\b|\b(?:is|are|was|were)\s+(?:called\s+)?off\b(?!\s+(?:to|of|for|with|on|at|work)\b)|\b(?:got|was|were|been)\s+(?:cancelled|canceled|scrapped)\b|\bdid(?:n['’]?t|\s+not)\s+happen\b|\bisn['’]?t\s+(?:happening|going\s+to\s+happen)\b|\bnot\s+happening\b|\bno\s+longer\s+happening\b", RegexOptions.IgnoreCase)]
    private static partial Regex AbandonedCommitmentRegex();

    [GeneratedRegex(@"^\s*it(?:\s+(?:(?:has|have)\s+been|was|is)|['’]s\s+been)\s+(?:(?:about|almost|nearly|over|just|around)\s+)?(?:\d+|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|a\s+couple(?:\s+of)?|a\s+few|several|many)\s+(?:days?|weeks?|months?|years?|decades?)\b", RegexOptions.IgnoreCase)]
    private static partial Regex ExpletiveDurationSubjectRegex();

    [GeneratedRegex(@"\b(?:if\s+i|if\s+we|if\s+they|if\s+that|hypothetically|in\s+theory|i(?:'d|\s+would)|we(?:'d|\s+would)|suppose\s+i)\b", RegexOptions.IgnoreCase)]
    private static partial Regex ConditionalFrameRegex();

    [GeneratedRegex(@"\b(?:i|we)\s+(?:(?:do|did)\s+not\s+(?:work|live|study|own|rent|have|prefer|like|love|hate|enjoy|want|plan)|(?:am\s+|are\s+)?(?:actually\s+)?(?:work|live|study|own|rent|have|prefer|love|hate|cannot|can'?t|start|started|move|moving|go|going|stay|staying|take|taking|plan|planning))\b|\b(?:i'm|im|we're)\s+(?:an?\s+)?[\p{L}]", RegexOptions.IgnoreCase)]
    private static partial Regex DirectViewerAssertionRegex();

    [GeneratedRegex(@"\b(?:my|our)\s+[\p{L}\d][\p{L}\d' -]{0,50}\s+(?:is|are|has|have|starts?|happens?|falls?|lives?|works?)\b", RegexOptions.IgnoreCase)]
    private static partial Regex PossessiveFactRegex();
    [GeneratedRegex(@"\b(?:favorite|favourite|fav)\b", RegexOptions.IgnoreCase)]
    private static partial Regex FavoritePredicateRegex();
    [GeneratedRegex(@"\b(?:not\s+planning|never\s+(?:did|have|lived|worked|owned|said|got)|don['’]?t\s+(?:have|live|work|plan|know|care|mind|want)|nobody\s+(?:told|asked)|no\s+one\s+(?:told|asked)|(?:am|are|'m)\s+staying\s+here)\b", RegexOptions.IgnoreCase)]
    private static partial Regex WeakNegativeRegex();

    [GeneratedRegex(@"\b(?:not\s+planning|don['’]?t\s+plan|no\s+plans?|wouldn['’]?t|not\s+going\s+to)\b", RegexOptions.IgnoreCase)]
    private static partial Regex NegatedIntentRegex();

    [GeneratedRegex(@"\b(?:work|live|study|own|have|prefer|love|hate|start|started|take|taking|plan|planning)\b", RegexOptions.IgnoreCase)]
    private static partial Regex DetachedRealCommitmentRegex();
    /// <summary>
    /// A third-party attribution: a relation, someone, people or chat reporting what was said or
    /// believed ("my friend said…", "someone told me…", "chat thinks…").
    /// </summary>
    [GeneratedRegex(@"\b(?:(?:my\s+)?(?:friend|coworker|colleague|neighbor|neighbour|roommate|sister|brother|mom|mum|dad|partner|girlfriend|boyfriend|cousin)|someone|everybody|everyone|people|chat|the\s+streamer)\s+(?:\w+\s+){0,3}?(?:said|says|told|tells|thinks|believes|claims|reckons|suggests|suggested|recommends|recommended|wants\s+me\s+to|asked\s+me\s+to|keeps\s+(?:saying|telling)|calls?\s+(?:me|him|her|them|us)\s+\p{L})\b", RegexOptions.IgnoreCase)]
    private static partial Regex ReportedClaimFrameRegex();
    /// <summary>
    /// A quotation frame needs an opening quote mark within about a hundred characters of the
    /// reporting verb.
    /// </summary>
    [GeneratedRegex(@"^(?:(?:someone|somebody|the\s+[\p{L}][\p{L} ]{0,40})\s+(?:said|says|say|wrote|writes|posted|was|is)\b|(?:i|we)\s+(?:read|heard|saw)\b[^.!?]{0,80}\b(?:saying|said|says|quote|quoted|wrote)\b)[^.!?]{0,100}[\""“]", RegexOptions.IgnoreCase)]
    private static partial Regex ReportedQuotationFrameRegex();
}
