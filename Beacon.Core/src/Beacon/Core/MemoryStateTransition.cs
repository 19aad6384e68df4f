using System.Text.RegularExpressions;

namespace Beacon.Core;

/// <summary>
/// Reads the direction of a user's own corrective wording about remembered
/// state — retraction ("it fell through"), cessation ("no longer working
/// there"), correction ("not X"), replacement ("I now live near Y"),
/// reschedule and completion — and finds the saved or awaiting claim it
/// refers to. The outcome is a plan for a prefilled proposal, never a silent
/// write.
/// </summary>
public static partial class MemoryStateTransition
{
    /// <summary>
    /// Categories whose items may carry a detail sentence (age, name,
    /// description) about the same subject, such as a pet or a relative.
    /// </summary>
    private static readonly HashSet<MemoryCategory> DetailHostCategories = new()
    {
        MemoryCategory.Pets,
        MemoryCategory.Family,
        MemoryCategory.Friends,
        MemoryCategory.Relationship,
        MemoryCategory.Birthday
    };

    /// <summary>
    /// Leading words of a target that are verbs rather than a subject noun;
    /// an anaphoric clause is never rewritten to name one of them.
    /// </summary>
    private static readonly HashSet<string> ElidedSubjectVerbs = new(StringComparer.OrdinalIgnoreCase)
    {
        "works", "work", "lives", "live", "likes", "loves", "hates", "wants",
        "needs", "has", "have", "got", "went", "studies", "studied", "moved",
        "born", "took", "started", "became", "does", "did", "plays", "runs",
        "owns", "keeps", "takes", "goes", "comes", "makes", "prefers"
    };

    /// <summary>Negation words left out of a proposition's word set.</summary>
    private static readonly HashSet<string> NegationTokens = new(StringComparer.OrdinalIgnoreCase)
    {
        "not", "never", "no", "dont", "don't", "doesnt", "doesn't", "didnt", "didn't",
        "isnt", "isn't", "arent", "aren't", "wasnt", "wasn't", "werent", "weren't",
        "wont", "won't", "cant", "can't", "cannot", "without", "non"
    };

    /// <summary>Preference words that all count as the same "pref" word.</summary>
    private static readonly HashSet<string> PreferenceTokens = new(StringComparer.OrdinalIgnoreCase)
    {
        "like", "dislike", "love", "hate", "prefer", "favorite", "favourite", "enjoy"
    };

    /// <summary>Reads direction + comparative context from one message.</summary>
    public static MemoryTransitionReading Read(string message)
    {
        // Null, empty or whitespace input reads as no transition, with every flag false.
        if (string.IsNullOrWhiteSpace(message))
            return new MemoryTransitionReading(MemoryTransitionKind.None, null, MemoryDetailSlot.None, null, false, false, false);

        var normalized = LocalRuleMemoryExtractionService.ForMatching(message);
        // Normalizing can leave nothing to match, for example a message of punctuation only. That
        // also reads as no transition.
        if (normalized.Length == 0)
            return new MemoryTransitionReading(MemoryTransitionKind.None, null, MemoryDetailSlot.None, null, false, false, false);

        // The withdrawn value is read from the raw message, since its regexes run on their own
        // normalization.
        var withdrawnComplement = WithdrawnComplement(message);
        // A polite marker such as "sorry" counts as a repair only when a withdrawn value was also
        // found. This keeps an ordinary apology from reading as a correction.
        var repair = ClassicRepairRegex().IsMatch(normalized)
            || (PoliteRepairRegex().IsMatch(normalized) && withdrawnComplement != null)
            || IsBareValueRepair(message);
        var (detailSlot, detailValue, anaphoric) = DetailOf(message);

        // Polarity is read from the declarative assertion, not the raw turn,
        // and a trailing ", not X" is trimmed first so "I work at Y, not X"
        // is not read as negated.
        var polarityAssertion = TrimWithdrawnComplement(MemoryPropositionInterpreter.Read(message).Assertion);
        var declarativeNegated = NegationRegex().IsMatch(polarityAssertion);

        // Hedged wording returns Uncertain before any other marker is looked at. So "maybe it fell
        // through" is never read as a retraction.
        if (UncertainRegex().IsMatch(normalized))
            return new MemoryTransitionReading(MemoryTransitionKind.Uncertain, withdrawnComplement, detailSlot, detailValue, anaphoric, repair, declarativeNegated);

        // The order is the precedence. Hedging was handled above and wins over everything. After
        // that, retraction beats completion, completion beats supersession, supersession beats
        // reschedule, and reschedule beats cessation. A plain correction is read only when none of
        // these markers matched.
        var kind = RetractionRegex().IsMatch(normalized)
            ? MemoryTransitionKind.Retraction
            : CompletionRegex().IsMatch(normalized)
                ? MemoryTransitionKind.Completion
                : MemoryUpdateDetector.SupersessionMarker(normalized)
                    ? MemoryTransitionKind.Replacement
                    : MemoryUpdateDetector.RescheduleMarker(normalized)
                        ? MemoryTransitionKind.Reschedule
                        : CessationRegex().IsMatch(normalized)
                            ? MemoryTransitionKind.Cessation
                            : repair || withdrawnComplement != null
                                ? MemoryTransitionKind.Correction
                                : declarativeNegated && detailSlot == MemoryDetailSlot.None
                                    ? MemoryTransitionKind.Correction
                                    : detailSlot != MemoryDetailSlot.None && anaphoric
                                        ? MemoryTransitionKind.Uncertain
                                        : MemoryTransitionKind.None;

        // Every field of the reading is kept whatever the kind, so a later planning step can still
        // use the detail and repair flags.
        return new MemoryTransitionReading(kind, withdrawnComplement, detailSlot, detailValue, anaphoric, repair, declarativeNegated);
    }

    /// <summary>
    /// True when the current message resolves to an awaiting or approved
    /// claim that it would change.
    /// </summary>
    public static bool HasTarget(MemoryExtractionContext context)
        => Plan(context.CurrentMessage, context.CurrentMessage, null, context.ExistingSuggestions, context.ApprovedMemories) is not null;

    /// <summary>
    /// The plan for a clause that corrects, replaces, reschedules, retracts, ends or adds a detail
    /// to exactly one awaiting suggestion or, failing that, one approved memory; null when the
    /// clause changes nothing or no single claim is its target.
    /// </summary>
    public static MemoryStateTransitionPlan? Plan(
        string evidence,
        string clause,
        MemoryCategory? category,
        IReadOnlyList<MemorySuggestion> suggestions,
        IReadOnlyList<ViewerMemory> memories)
    {
        if (string.IsNullOrWhiteSpace(clause)) return null;
        var awaiting = suggestions.Where(x => MemoryReviewQueue.CouldBeAwaitingReview(x.Status))
            .Select(x => new Claim(x.Id, x.Category, x.ProposedSummary)).ToList();
        var live = memories.Where(x => !x.IsArchived && x.LifecycleState == MemoryLifecycleState.Active)
            .Select(x => new Claim(x.Id, x.Category, string.IsNullOrWhiteSpace(x.Details) ? x.Summary : x.Summary + "\n" + x.Details)).ToList();
        // A role statement ("Sam is my brother") replaces a claim without any correction marker.
        if (RelationalRoleSwap(clause, awaiting, live) is { } swap) return swap;

        var reading = Read(clause);
        // An age, name or pronoun-led description refines its target ("she is 5") or corrects it
        // ("actually his name is Rex"); a hedged one ("maybe she's 5") settles nothing.
        var detail = reading.DetailSlot != MemoryDetailSlot.None
            && (reading.IsAnaphoric || reading.DetailSlot != MemoryDetailSlot.Description)
            && reading.Kind is MemoryTransitionKind.None or MemoryTransitionKind.Uncertain or MemoryTransitionKind.Correction
            && !UncertainRegex().IsMatch(LocalRuleMemoryExtractionService.ForMatching(clause));
        var kind = reading.Kind switch
        {
            MemoryTransitionKind.None or MemoryTransitionKind.Cessation when ReplacementIn(clause) => MemoryTransitionKind.Replacement,
            MemoryTransitionKind.None or MemoryTransitionKind.Uncertain when detail => MemoryTransitionKind.Refinement,
            var read => read
        };
        if (kind is MemoryTransitionKind.None or MemoryTransitionKind.Uncertain) return null;
        reading = reading with { Kind = kind };
        // A correction read from negation alone ("I don't have a dog") only denies a claim that
        // states the same proposition, like and dislike counting as one.
        var denial = kind == MemoryTransitionKind.Correction && reading.Negated && !reading.IsRepair && reading.WithdrawnComplement is null;
        var denied = PropositionWords(clause);

        Claim? Target(List<Claim> claims)
        {
            if (detail) claims = claims.Where(x => DetailHostCategories.Contains(x.Category) && DetailSubjectFits(clause, x.Text)).ToList();
            if (denial) claims = claims.Where(x => denied.IsSubsetOf(PropositionWords(x.Text))).ToList();
            // The clause's own words first, then the whole evidence, which carries the line an
            // anaphoric clause points back to; a pronoun-led detail with no words takes its only host.
            return SelectIn(claims, clause, category, reading)
                ?? (evidence != clause ? SelectIn(claims, evidence, category, reading) : null)
                ?? (detail && reading.IsAnaphoric && claims.Count == 1 ? claims[0] : null);
        }

        var target = Target(awaiting);
        var awaitingTarget = target is not null;
        target ??= Target(live);
        if (target is null) return null;

        // An awaiting claim that is only withdrawn leaves nothing to propose; an approved one is
        // never changed silently, so its change is always proposed for review.
        var withdrawnOnly = kind == MemoryTransitionKind.Retraction || denial;
        var lead = RepairInitiatorRegex().Replace(clause.Trim(), string.Empty).Trim(' ', ',', ':', '!', '-');
        // A pronoun lead is reworded to name the target ("she hates baths" -> "my dog hates baths"); a contracted
        // "it's"/"he's" cannot be ("my dog s Rex"), so it keeps its own words.
        var wordingFromTarget = detail
            || CessationSlot(clause) is not null
            || kind != MemoryTransitionKind.Retraction && DetailHostCategories.Contains(target.Category) && AnaphoricLeadRegex().IsMatch(lead)
                && !Regex.IsMatch(lead, @"^(?:he|she|it)['’]?s\b", RegexOptions.IgnoreCase);
        return new MemoryStateTransitionPlan(
            kind,
            UpdateKindOf(kind),
            awaitingTarget ? new[] { target.Id } : Array.Empty<Guid>(),
            awaitingTarget ? null : target.Id,
            target.Text,
            target.Category,
            ReasonFor(kind, target.Text),
            EmitsSuggestion: !(awaitingTarget && withdrawnOnly),
            WordingFromTarget: wordingFromTarget);
    }

    /// <summary>
    /// Puts a detail value into the target text: an age or name already in
    /// the text is replaced in place, otherwise the value is appended unless
    /// the text already holds it.
    /// </summary>
    public static string MergeDetail(string targetText, MemoryDetailSlot slot, string value)
    {
        if (slot == MemoryDetailSlot.None || string.IsNullOrWhiteSpace(value))
            return targetText;

        // A Description slot has no in-place pattern, so it always takes the append path below.
        var existing = slot switch
        {
            MemoryDetailSlot.Age => AgeInSummaryRegex().Match(targetText),
            MemoryDetailSlot.Name => NameInSummaryRegex().Match(targetText),
            _ => null
        };
        if (existing is { Success: true })
        {
            string replacement;
            // If the age found in the text is bare, with no "old" or "yrs", only the number from
            // the new value replaces it. This keeps the text's bare style: "Rex, 3" with "5 years
            // old" becomes "Rex, 5".
            if (slot == MemoryDetailSlot.Age && !existing.Value.Contains("old") && !existing.Value.Contains("yrs"))
            {
                var number = AgeNumberRegex().Match(value);
                replacement = number.Success ? number.Value : value;
            }
            else if (slot == MemoryDetailSlot.Name)
            {
                // A name match includes its "named"/"called" word. That word is rewritten as
                // "named", so "called Max" with "Oliver" becomes "named Oliver".
                replacement = "named " + value;
            }
            else
            {
                replacement = value;
            }

            // The new value is spliced in at the old match's position. Only the first age or name
            // in the text is changed.
            return targetText[..existing.Index] + replacement + targetText[(existing.Index + existing.Length)..];
        }

        // If the text already holds the value (case ignored), nothing is added, so merging the
        // same detail twice changes nothing.
        if (targetText.Contains(value, StringComparison.OrdinalIgnoreCase))
            return targetText;

        var appended = slot == MemoryDetailSlot.Name ? "named " + value : value;
        // Trailing spaces, dots and semicolons are dropped before "; " is added. For example, "my
        // dog Rex." with Age "5 years old" gives "my dog Rex; 5 years old".
        return targetText.TrimEnd(' ', '.', ';') + "; " + appended;
    }

    /// <summary>
    /// The age, name or description a clause gives about an unnamed referent
    /// ("she is 5", "his name is Oliver", "they are labradors"), and whether
    /// the clause leads with a pronoun.
    /// </summary>
    internal static (MemoryDetailSlot Slot, string? Value, bool Anaphoric) DetailOf(string message)
    {
        // The whole message is tried before its clauses, and the first clause that yields a detail
        // wins.
        foreach (var clause in Clauses(message))
        {
            var text = LocalRuleMemoryExtractionService.ForMatching(clause);
            text = RepairInitiatorRegex().Replace(text, string.Empty).Trim(' ', ',', ':', '!', '-');
            // "the dog is ..." is rewritten to "it is ..." so that the pronoun-led regexes below
            // also match a named animal kind.
            text = Regex.Replace(text, @"^the\s+(?:dog|cat|rabbit|bird)\s+(?=(?:is|was)\b)", "it ", RegexOptions.IgnoreCase);
            // Only a clause that leads with a pronoun, or that cannot stand alone, is read for a
            // detail. A full sentence about a named subject is skipped.
            if (AnaphoricLeadRegex().IsMatch(text) || !LocalRuleMemoryExtractionService.StandsAlone(text))
            {
                var age = AnaphoricAgeRegex().Match(text);
                if (age.Success)
                {
                    var rest = age.Groups["rest"].Value.Trim();
                    // A time phrase after the number is kept. "she turns 6 next month" gives "6
                    // next month", while "she is 5" gives "5 years old".
                    var ageValue = rest.Length == 0
                        ? age.Groups["n"].Value + " years old"
                        : age.Groups["n"].Value + " " + rest;
                    // The anaphoric flag is checked again on the clause text. An age given without
                    // a pronoun lead still counts, but with the flag false.
                    return (MemoryDetailSlot.Age, ageValue, AnaphoricLeadRegex().IsMatch(text));
                }

                var name = AnaphoricNameRegex().Match(text);
                if (name.Success)
                    return (MemoryDetailSlot.Name, name.Groups["n"].Value, AnaphoricLeadRegex().IsMatch(text));

                var breed = Regex.Match(
                    text,
                    @"^(?:they|their)\s+(?:are|were)\s+(?<n>(?:golden\s+retrievers|german\s+shepherds|labradors|retrievers|shepherds|huskies))\s*$",
                    RegexOptions.IgnoreCase);
                // Only these fixed breed names are read here, and the lead is always "they/their",
                // so the flag is always true.
                if (breed.Success)
                    return (MemoryDetailSlot.Description, breed.Groups["n"].Value, true);

                var description = AnaphoricDescriptionRegex().Match(text);
                if (description.Success)
                    return (MemoryDetailSlot.Description, description.Groups["n"].Value.Trim(), AnaphoricLeadRegex().IsMatch(text));
            }
        }

        return (MemoryDetailSlot.None, null, false);
    }

    /// <summary>
    /// The whole message, then its comma/semicolon/dash clauses from the last
    /// one back to the second.
    /// </summary>
    private static IEnumerable<string> Clauses(string message)
    {
        // The whole message comes first, then the parts from the last one back to the second. The
        // first part is never yielded on its own. For example, "Rex, he is 5" yields "Rex, he is
        // 5" and then "he is 5".
        yield return message;
        var parts = message.Split(new[] { ',', ';', '—' }, StringSplitOptions.RemoveEmptyEntries);
        for (var i = parts.Length - 1; i >= 1; i--)
            yield return parts[i].Trim();
    }

    /// <summary>
    /// Rewrites a repair clause so it names its target: a cessation of a
    /// work/residence claim names the ended place ("I quit my job at X"),
    /// and a pronoun lead is replaced by the target's first word ("she is 5"
    /// under "dog ..." → "my dog is 5"). Repair initiators are stripped;
    /// other clauses pass through.
    /// </summary>
    public static string RewriteReferent(string clause, string targetText)
    {
        var cessation = CessationSlot(clause);
        if (cessation is { } endedSlot)
        {
            // Only Work and BroadLocation come out of a cessation slot, so anything that is not
            // Work is treated as residence.
            var activity = endedSlot == MemoryCategory.Work ? "work" : "live";
            var activityValue = Regex.Match(
                targetText,
                activity == "work"
                    ? @"^works?\s+(?:nights?\s+)?(?:at|as)\s+(?<value>.+)$"
                    : @"^lives?\s+(?:in|at|near)\s+(?<value>.+)$",
                RegexOptions.IgnoreCase);
            // The rewrite names the place only when the target text starts with "works at/as" or
            // "lives in/at/near". Otherwise the clause goes through the pronoun path below.
            if (activityValue.Success)
                return activity == "work"
                    ? "I quit my job at " + activityValue.Groups["value"].Value
                    : "I moved away from " + activityValue.Groups["value"].Value;
        }

        var trimmed = RepairInitiatorRegex().Replace(clause.Trim(), string.Empty).Trim(' ', ',', ':', '!', '-');
        if (!AnaphoricSubjectRegex().IsMatch(trimmed))
            return trimmed;

        var subject = WordRegex().Matches(targetText).Select(m => m.Value).FirstOrDefault(w => !w.Equals("my", StringComparison.OrdinalIgnoreCase));
        // The first word of a target like "works at X" is a verb, not a subject. Substituting it
        // would give "my works", so the clause is left as it is.
        if (subject is null || ElidedSubjectVerbs.Contains(subject))
            return trimmed;

        // Only the leading pronoun is replaced: "she is 5" under "dog named Rex" gives "my dog is
        // 5".
        return AnaphoricSubjectRegex().Replace(trimmed, "my " + subject.ToLowerInvariant() + " ", count: 1);
    }

    /// <summary>
    /// A role statement ("X is my brother") supersedes the claim that gives
    /// the same name a different role: exactly one awaiting match first,
    /// otherwise exactly one live match; null when none or several match.
    /// </summary>
    private static MemoryStateTransitionPlan? RelationalRoleSwap(
        string text,
        IReadOnlyList<Claim> awaiting,
        IReadOnlyList<Claim> live)
    {
        var frame = RelationalRoleFrame(text);
        if (frame is null) return null;
        (var subject, var role) = frame.Value;

        // A claim opposes when it names the same subject, case ignored, with a different role. If
        // the role is the same, there is nothing to replace.
        bool Opposes(Claim claim)
            => RelationalRoleFrame(claim.Text) is var theirs && theirs is not null
            && string.Equals(theirs.Value.Subject, subject, StringComparison.OrdinalIgnoreCase)
            && !string.Equals(theirs.Value.Role, role, StringComparison.OrdinalIgnoreCase);

        var matches = awaiting.Where(Opposes).ToList();
        // Several opposing awaiting claims give null. The code does not then fall back to approved
        // memories, so an ambiguous match never picks one.
        if (matches.Count > 1) return null;
        if (matches.Count == 1)
        {
            var target = matches[0];
            // An awaiting target goes into the list of proposals to replace, and the
            // approved-memory id is left null.
            return new MemoryStateTransitionPlan(
                MemoryTransitionKind.Replacement,
                MemoryUpdateKind.Supersession,
                new[] { target.Id },
                null,
                target.Text,
                target.Category,
                "Looks like a current fact replaces something already saved: “" + Head(target.Text) + "”",
                EmitsSuggestion: true,
                WordingFromTarget: false);
        }

        var approved = live.Where(Opposes).ToList();
        // An approved claim is used only when no awaiting claim opposed, and only if exactly one
        // approved claim does.
        if (approved.Count != 1) return null;
        return new MemoryStateTransitionPlan(
            MemoryTransitionKind.Replacement,
            MemoryUpdateKind.Supersession,
            Array.Empty<Guid>(),
            approved[0].Id,
            approved[0].Text,
            approved[0].Category,
            "Looks like a current fact replaces something already saved: “" + Head(approved[0].Text) + "”",
            EmitsSuggestion: true,
            WordingFromTarget: false);
    }

    private static (string Subject, string Role)? RelationalRoleFrame(string text)
    {
        var match = RelationalRoleRegex().Match(LocalRuleMemoryExtractionService.ForMatching(text));
        if (!match.Success) return null;
        return (match.Groups["name"].Value, match.Groups["role"].Value);
    }

    /// <summary>
    /// The name must be at least two letters and lead the text. So "X is my brother" matches, but a
    /// pronoun-led sentence of the same shape also matches with the pronoun as the name.
    /// </summary>
    [GeneratedRegex(@"^(?<name>[\p{L}][\p{L}']{1,30})\s+(?:is|was|['’]s)\s+(?:my|our)\s+(?:new\s+)?(?<role>[\p{L}][\p{L}']{1,20})\b", RegexOptions.IgnoreCase)]
    private static partial Regex RelationalRoleRegex();

    private static string? Head(string text)
        => text.Trim().Split('\n')[0];

    private static HashSet<string> PropositionWords(string text)
        => MemorySemanticIntegrity.ContentTokens(text)
            .Where(token => !NegationTokens.Contains(token))
            .Select(token => PreferenceTokens.Contains(token) ? "pref" : token)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The single claim a message targets, or null when none or several fit:
    /// a cessation picks its ended category, a bare value repair a work or
    /// residence claim; otherwise category-compatible claims are narrowed by
    /// the withdrawn value, then by shared subject words.
    /// </summary>
    private static Claim? SelectIn(
        IReadOnlyList<Claim> claims,
        string text,
        MemoryCategory? category,
        MemoryTransitionReading reading)
    {
        if (claims.Count == 0) return null;

        // A cessation sentence settles the target by category alone. If there is not exactly one
        // claim in the ended category, the result is null and no other rule is tried.
        if (CessationSlot(text) is { } endedSlot)
        {
            var ended = claims.Where(x => x.Category == endedSlot).ToList();
            return ended.Count == 1 ? ended[0] : null;
        }

        if (IsBareValueRepair(text))
        {
            // A bare value repair ("sorry, Springfield") can only mean a work or residence value,
            // and again exactly one such claim must exist.
            var valued = claims.Where(x => x.Category is MemoryCategory.Work or MemoryCategory.BroadLocation).ToList();
            return valued.Count == 1 ? valued[0] : null;
        }

        var kind = UpdateKindOf(reading.Kind);
        var compatible = category is { } wanted
            ? claims.Where(x => MemoryUpdateDetector.CategoriesCompatible(wanted, x.Category, kind)).ToList()
            : claims.ToList();
        // If the category filter leaves nothing, every claim is tried instead. The exception is
        // supersession, where a replacement must stay within a compatible category.
        if (compatible.Count == 0 && kind != MemoryUpdateKind.Supersession)
            compatible = claims.ToList();

        // A named withdrawn value is the strongest signal, so subject words are tried only when it
        // matched nothing.
        var matches = SelectByWithdrawnValue(reading, compatible);
        if (matches.Count == 0)
        {
            var subjects = MemoryUpdateDetector.SubjectWordsOf(text);
            matches = compatible.Where(x => MemoryUpdateDetector.SubjectWordsOf(x.Text).Overlaps(subjects)).ToList();
        }

        // A correction that points back ("that's wrong") with no shared words accepts the whole
        // compatible set. It still resolves only if exactly one is left.
        if (matches.Count == 0
            && reading.Kind == MemoryTransitionKind.Correction
            && MemoryUpdateDetector.IsAnaphoricCorrection(text))
            matches = compatible;

        if (matches.Count == 0
            && reading.Kind is MemoryTransitionKind.Replacement or MemoryTransitionKind.Completion)
        {
            // A completion may also land on an upcoming event outside the compatible set, since
            // the plan it finishes was saved as an event.
            matches = reading.Kind == MemoryTransitionKind.Completion
                ? claims.Where(x => compatible.Contains(x) || x.Category == MemoryCategory.UpcomingEvents).ToList()
                : compatible;
        }

        // "the trip fell through" names no specific subject, so a retraction or cessation falls
        // back to upcoming events.
        if (matches.Count == 0
            && (reading.Kind is MemoryTransitionKind.Retraction or MemoryTransitionKind.Cessation)
            && IsGenericPlanSubject(text))
            matches = claims.Where(x => x.Category == MemoryCategory.UpcomingEvents).ToList();

        // Several remaining candidates give null, never a guess.
        return matches.Count == 1 ? matches[0] : null;
    }

    /// <summary>
    /// Whether a detail clause can describe the target: a named animal kind
    /// must appear in the target, and a target about several animals or
    /// children only takes a plural ("they/their") clause.
    /// </summary>
    private static bool DetailSubjectFits(string source, string target)
    {
        var kind = Regex.Match(source, @"^(?:actually\s+)?the\s+(?<kind>dog|cat|rabbit|bird)\b", RegexOptions.IgnoreCase);
        // "the cat is 5" cannot describe a target about a dog. The kind, or its plural, must
        // appear in the target text.
        if (kind.Success && !Regex.IsMatch(target, @"\b" + kind.Groups["kind"].Value + @"s?\b", RegexOptions.IgnoreCase))
            return false;

        var referents = Regex.Matches(target, @"\b(?:dogs?|cats?|rabbits?|birds?|sons?|daughters?|kids?|children)\b", RegexOptions.IgnoreCase);
        var plural = Regex.IsMatch(source, @"^(?:actually\s+)?(?:they|their)\b", RegexOptions.IgnoreCase);
        // Plurals are folded by trimming one "s", so "dogs" and "dog" count as one kind. "dog and
        // cat" is two kinds, as is "two dogs" through the count pattern.
        var several = referents.Select(x => x.Value.TrimEnd('s').ToLowerInvariant()).Distinct().Count() > 1
            || Regex.IsMatch(
                target,
                @"\band\s+(?:a|an|the|my)\s+(?:dog|cat|rabbit|bird|son|daughter)\b|\b(?:two|three|four|five|[2-9])\s+(?:dogs|cats|rabbits|birds|sons|daughters|kids|children)\b",
                RegexOptions.IgnoreCase);
        // A single referent accepts any clause. A target about several referents accepts only a
        // "they/their" clause.
        return !several || plural;
    }

    /// <summary>
    /// A short corrected value right after an apology at the end of a
    /// message or line ("sorry, Springfield").
    /// </summary>
    internal static bool IsBareValueRepair(string text)
        => Regex.IsMatch(
            text,
            @"(?:^|[\n—])\s*(?:sorry|oops|my\s+bad)\s*[,!:]?\s+(?!(?:i|im|i'm|we|my|our|he|she|they|it|late|about|for|maybe|not|no)\b)(?:[\p{L}][\p{L}'-]*\s*){1,3}$",
            RegexOptions.IgnoreCase);

    /// <summary>
    /// The category a cessation sentence ends ("I quit that job" / "I moved
    /// away from that place"), read from the last line or dash segment.
    /// </summary>
    private static MemoryCategory? CessationSlot(string text)
    {
        var lastSegment = Regex.Split(text, "[\\r\\n—]+").Last().Trim();
        if (Regex.IsMatch(lastSegment, @"^i\s+(?:quit|left|resigned\s+from)\s+(?:that|this)\s+(?:job|role)\s*[.!]?\s*$", RegexOptions.IgnoreCase))
            return MemoryCategory.Work;
        if (Regex.IsMatch(lastSegment, @"^i\s+moved\s+away\s+from\s+(?:that|this)\s+(?:place|home)\s*[.!]?\s*$", RegexOptions.IgnoreCase))
            return MemoryCategory.BroadLocation;
        return null;
    }

    private static bool IsGenericPlanSubject(string text)
        => GenericPlanSubjectRegex().IsMatch(LocalRuleMemoryExtractionService.ForMatching(text));

    [GeneratedRegex(@"^(?:(?:actually|sorry|my\s+bad|oops|wait|no\s+wait|wait\s*no|never\s?mind|nvm|forget\s+(?:it|that))\b[,!:;\s-]*)*(?:(?:the|this|that|my|our)\s+)?(?:whole\s+)?(?:trip|plan|thing|deal|move|visit|party|it|this|that|everything|one)\b", RegexOptions.IgnoreCase)]
    private static partial Regex GenericPlanSubjectRegex();

    private static List<Claim> SelectByWithdrawnValue(
        MemoryTransitionReading reading,
        List<Claim> compatible)
    {
        var complement = reading.WithdrawnComplement;
        if (complement is null) return new List<Claim>();

        // Words shorter than three letters and grammar words are left out, so "the" or "at" in the
        // withdrawn value cannot match every claim.
        var valueWords = WordRegex().Matches(complement.ToLowerInvariant()).Select(m => m.Value)
            .Where(x => x.Length >= 3 && !MemoryUpdateDetector.GrammarWords.Contains(x))
            .ToHashSet(StringComparer.Ordinal);
        // A withdrawn value made only of short or grammar words gives no matches, and selection
        // falls through to subject words.
        if (valueWords.Count == 0) return new List<Claim>();

        return compatible.Where(x => WordRegex().Matches(x.Text.ToLowerInvariant()).Select(m => m.Value)
            .ToHashSet(StringComparer.Ordinal).Overlaps(valueWords)).ToList();
    }

    private static bool ReplacementIn(string text)
        => ReplacementSignalRegex().IsMatch(LocalRuleMemoryExtractionService.ForMatching(text));

    /// <summary>
    /// The memory update kind recorded for a transition kind.
    /// </summary>
    internal static MemoryUpdateKind UpdateKindOf(MemoryTransitionKind kind)
        => kind switch
        {
            MemoryTransitionKind.Reschedule => MemoryUpdateKind.Reschedule,
            MemoryTransitionKind.Replacement => MemoryUpdateKind.Supersession,
            MemoryTransitionKind.Completion => MemoryUpdateKind.Supersession,
            MemoryTransitionKind.Retraction => MemoryUpdateKind.Cancellation,
            MemoryTransitionKind.Cessation => MemoryUpdateKind.Cancellation,
            _ => MemoryUpdateKind.Correction
        };

    private static string ReasonFor(MemoryTransitionKind kind, string targetText)
        => kind switch
        {
            MemoryTransitionKind.Reschedule => "Looks like a new date for something already saved: “" + Head(targetText) + "”",
            MemoryTransitionKind.Replacement => "Looks like a current fact replaces something already saved: “" + Head(targetText) + "”",
            MemoryTransitionKind.Completion => "Looks like a current fact replaces something already saved: “" + Head(targetText) + "”",
            MemoryTransitionKind.Retraction => "Looks like this is no longer happening: “" + Head(targetText) + "”",
            MemoryTransitionKind.Cessation => "Looks like this is no longer happening: “" + Head(targetText) + "”",
            _ => "Looks like a correction to something already saved: “" + Head(targetText) + "”"
        };

    /// <summary>
    /// The content a message withdraws: a trailing ", not X", the value
    /// called a typo or mistake, or the last content word of a "not ...
    /// anymore" / "no longer ..." clause.
    /// </summary>
    public static string? WithdrawnComplement(string message)
    {
        if (string.IsNullOrWhiteSpace(message)) return null;
        var normalized = LocalRuleMemoryExtractionService.Normalize(message);
        var negated = TrailingNegatedComplementRegex().Match(normalized);
        if (negated.Success)
            return (negated.Groups["value"].Success ? negated.Groups["value"].Value : negated.Groups["value2"].Value).Trim();
        var typo = TypoMetaValueRegex().Match(normalized);
        // "the 3 was a typo" withdraws "3". The value is at most 21 characters and is matched
        // lazily, so it takes the words closest to "was".
        if (typo.Success) return typo.Groups["value"].Value.Trim();
        // "not ... anymore" / "no longer ..." name no value of their own; the
        // withdrawn complement is the clause's last content word.
        var ceased = CeasedClauseRegex().Match(normalized);
        if (ceased.Success) return LastContentWord(ceased.Groups["clause"].Value);
        var noLonger = NoLongerClauseRegex().Match(normalized);
        // "no longer" must run to the end of the message, so a later sentence stops this fallback
        // from matching.
        if (!noLonger.Success) return null;
        return LastContentWord(noLonger.Groups["clause"].Value);
    }

    private static string? LastContentWord(string clause)
        => WordRegex().Matches(clause.ToLowerInvariant()).Select(m => m.Value)
            .LastOrDefault(x => x.Length >= 3 && !MemoryUpdateDetector.GrammarWords.Contains(x));

    /// <summary>
    /// Strips a trailing negated complement (", not X").
    /// </summary>
    public static string TrimWithdrawnComplement(string value)
        => TrailingNegatedComplementRegex().Replace(value.Trim(), string.Empty).Trim(' ', ',', ';');

    [GeneratedRegex(@"[a-z']+", RegexOptions.IgnoreCase)]
    private static partial Regex WordRegex();

    /// <summary>
    /// Repair initiators that mark a correction on their own ("actually",
    /// "I meant", "scratch that").
    /// </summary>
    [GeneratedRegex(@"\b(?:actually|i\s+meant|i\s+mean|to\s+correct(?:\s+that)?|correction|my\s+mistake|got\s+that\s+wrong|scratch\s+that|ignore\s+that|i\s+lied)\b", RegexOptions.IgnoreCase)]
    private static partial Regex ClassicRepairRegex();

    /// <summary>
    /// Polite repair markers ("sorry", "no wait", "never mind"); they count
    /// as a repair only together with a withdrawn complement.
    /// </summary>
    [GeneratedRegex(@"\b(?:sorry|my\s+bad|oops|ah\s+wait|no\s+wait|wait\s+no|never\s?mind|nvm|forget\s+(?:it|that))\b", RegexOptions.IgnoreCase)]
    private static partial Regex PoliteRepairRegex();

    [GeneratedRegex(@"\b(?:actually|i\s+meant|i\s+mean|to\s+correct(?:\s+that)?|correction|my\s+mistake|got\s+that\s+wrong|scratch\s+that|ignore\s+that|i\s+lied|sorry|my\s+bad|oops|ah\s+wait|no\s+wait|wait\s+no|never\s?mind|nvm|forget\s+(?:it|that))\b", RegexOptions.IgnoreCase)]
    private static partial Regex RepairInitiatorRegex();

    /// <summary>
    /// Hedging wording ("maybe", "probably", "not sure", "we'll see"); a
    /// hedged message reads as uncertain.
    /// </summary>
    [GeneratedRegex(@"\b(?:maybe|might|idk|probably|perhaps|not\s+sure|we(?:'|’)ll\s+see)\b", RegexOptions.IgnoreCase)]
    private static partial Regex UncertainRegex();

    [GeneratedRegex(@"\bfell\s+through\b|\bcall(?:ed)?\s+(?:it\s+)?off\b|\b(?:is|are|was|were)\s+(?:called\s+)?off\b(?! at\b)|\b(?:got|was|were|been)\s+(?:cancelled|canceled|scrapped)\b|\bscrapped\b|\bdropped\s+(?:it|that|the\s+(?:idea|plan|whole\s+thing))\b|\bdid(?:n['’]?t|\s+not)\s+happen\b|\b(?:isn['’]?t|is\s+not|not)\s+(?:going\s+to\s+be\s+)?happening\b|\bnever\s?mind\b|\bnvm\b|\bforget\s+(?:it|that)\b|\b(?:was|were|is)\s+(?:just\s+)?(?:a\s+)?(?:typo|mistake|accident)\b", RegexOptions.IgnoreCase)]
    private static partial Regex RetractionRegex();

    [GeneratedRegex(@"\bended\s+up\s+(?:getting|going|moving|starting|adopting|buying|taking)\b|\b(?:finally\s+)?got\s+(?:it|him|her|them|the\s+(?:dog|cat|puppy|kitten|job|place|apartment|house|car))\b", RegexOptions.IgnoreCase)]
    private static partial Regex CompletionRegex();

    [GeneratedRegex(@"\b(?:we|i)\s+(?:split\s+up|separated|got\s+divorced|quit|resigned|retired|moved\s+away\s+from)\b|\b(?:quit|stopped|gave\s+up)\s+(?:my\s+|the\s+|our\s+)?[\p{L}]{2,}\b|\bno\s+longer\b|\b(?:not|don['’]?t|doesn['’]?t|didn['’]?t)\s+(?:\w+\s+){0,5}(?:any\s*more|anymore)\b", RegexOptions.IgnoreCase)]
    private static partial Regex CessationRegex();

    [GeneratedRegex(@"\b(?:now\s+(?:at|working|living)|i\s+now\s+(?:work|live)|my\s+new\s+(?:job|home|place)|switched\s+to|moved\s+to)\b", RegexOptions.IgnoreCase)]
    private static partial Regex ReplacementSignalRegex();

    [GeneratedRegex(@",\s*(?:but\s+)?not\s+(?:(?:the|my|a|an|this|that|his|her|their|our|your|some|any)\s+)(?<value>[^,.;!?]{1,40})\s*$|,\s*(?:but\s+)?not\s+(?<value2>[\p{L}][\p{L}']{2,})\s*$", RegexOptions.IgnoreCase)]
    private static partial Regex TrailingNegatedComplementRegex();

    [GeneratedRegex(@"(?<value>[\p{L}\d][\p{L}\d'’ -]{0,20}?)\s+(?:one\s+|thing\s+)?was\s+(?:just\s+)?(?:a\s+)?(?:typo|mistake|accident)\b", RegexOptions.IgnoreCase)]
    private static partial Regex TypoMetaValueRegex();

    [GeneratedRegex(@"\b(?:not|don['’]?t|doesn['’]?t|didn['’]?t)\s+(?<clause>[^.;!?]{1,60}?)\s*(?:any\s*more|anymore)\b", RegexOptions.IgnoreCase)]
    private static partial Regex CeasedClauseRegex();

    [GeneratedRegex(@"\bno\s+longer\s+(?<clause>[^.;!?]{1,40})$", RegexOptions.IgnoreCase)]
    private static partial Regex NoLongerClauseRegex();

    [GeneratedRegex(@"^(?:he|she|they|it|his|her|their)(?:['’]?s)?\b", RegexOptions.IgnoreCase)]
    private static partial Regex AnaphoricLeadRegex();

    [GeneratedRegex(@"^(?:(?:he|she|they|it|his|her|their)\s*)?(?:(?:is|was|were|['’]?s|['’]?re|has\s+just|just\s+turn(?:ed|s)|turn(?:s|ing|ed))\s*)*(?:about|almost|nearly|just|only|over)?\s*(?<n>\d{1,2}|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|thirteen|fourteen|fifteen|sixteen|seventeen|eighteen|nineteen|twenty)\s*(?:years?\s*old|yrs?\.?)?\s*(?<rest>(?:in|on|by|before|around|this|next|last)\b[^,.;!?]*)?$", RegexOptions.IgnoreCase)]
    private static partial Regex AnaphoricAgeRegex();

    [GeneratedRegex(@"^(?:(?:he|she|they|it|his|her|their)\b[\p{P}\s]*)", RegexOptions.IgnoreCase)]
    private static partial Regex AnaphoricSubjectRegex();

    [GeneratedRegex(@"^(?:(?:he|she|they|it|his|her|their)(?:['’]s)?\s*)?(?:is|was|were|['’]s)?\s*(?:really\s+|actually\s+)?(?:(?:name\s+(?:is|was))|called|named)\s+(?<n>[\p{L}][\p{L}']{1,30})\s*$", RegexOptions.IgnoreCase)]
    private static partial Regex AnaphoricNameRegex();

    [GeneratedRegex(@"^(?:(?:he|she|they|it|his|her|their)(?:['’]s)?\s*)?(?:is|was|were|['’]s)?\s*(?<n>(?:a|an|the|my)\s+[\p{L}][\p{L} ,'-]{1,40})\s*$", RegexOptions.IgnoreCase)]
    private static partial Regex AnaphoricDescriptionRegex();

    [GeneratedRegex(@"\b(?<n>\d{1,2}|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|thirteen|fourteen|fifteen|sixteen|seventeen|eighteen|nineteen|twenty)(?:\s*(?:years?\s*old|yrs?))?\b", RegexOptions.IgnoreCase)]
    private static partial Regex AgeInSummaryRegex();

    [GeneratedRegex(@"\b(?:named|called)\s+(?<n>[\p{L}][\p{L}']{1,30})", RegexOptions.IgnoreCase)]
    private static partial Regex NameInSummaryRegex();

    [GeneratedRegex(@"\d{1,2}|eleven|twelve|thirteen|fourteen|fifteen|sixteen|seventeen|eighteen|nineteen|twenty|one|two|three|four|five|six|seven|eight|nine|ten", RegexOptions.IgnoreCase)]
    private static partial Regex AgeNumberRegex();

    [GeneratedRegex(@"\b(?:not|never)\b|n['’]t\b|\bno\s+(?!wait\b|sorry\b|thanks\b|problem\b|my\s+bad\b)\p{L}", RegexOptions.IgnoreCase)]
    private static partial Regex NegationRegex();

    /// <summary>A saved or awaiting memory reduced to what matching needs.</summary>
    private sealed record Claim(Guid Id, MemoryCategory Category, string Text);
}
