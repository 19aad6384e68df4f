using System.Globalization;
using System.Text.RegularExpressions;

namespace Beacon.Core;

/// <summary>
/// A clean-room, deterministic reasoner. It reads grammar, negation, first-person
/// scope, subordinate clauses and known misspellings rather than matching fixed
/// messages.
/// </summary>
public sealed partial class LocalRuleMemoryExtractionService : IMemoryExtractionService
{
    // A thought that rambles past three minutes should not silently become a
    // memory of something said twenty minutes ago.
    public static readonly TimeSpan ContinuationWindow = TimeSpan.FromMinutes(3);
    // Common chat/English words. A word that is absent is not "unknown": it is
    // a fragment, name, location, place or app from someone else's life.
    private static readonly HashSet<string> MemoryVocabulary = new(StringComparer.OrdinalIgnoreCase)
    {
        "saying", "quoted", "quotes", "writes", "wrote", "posted",
        "career", "careers", "hired", "fired", "promoted", "promotion",
        "promotions", "manager", "managers", "engineer", "engineers",
        "engineering", "technician", "technicians", "nurse", "nurses",
        "nursing", "retail", "warehouse", "warehouses", "factory",
        "factories", "carpentry", "freelance", "business", "businesses",
        "unemployed", "unemployment", "salary", "office", "offices",
        "remote", "overtime", "shift", "shifts", "coworker", "coworkers",
        "colleague", "colleagues", "boss", "bosses", "waiter", "waitress",
        "bartender", "teacher", "teachers", "teaching", "designer", "design",
        "developer", "developers", "software", "mechanic", "mechanics",
        "electrician", "plumber", "contractor", "interview", "interns",
        "internship", "internships", "overnight", "mornings", "evenings",
        "working", "worked", "volunteer", "volunteering", "coaching",
        "community", "charity",
        "school", "schools", "college", "colleges", "university",
        "universities", "studying", "studied", "student", "students",
        "major", "majors", "majoring", "semester", "semesters", "degree",
        "degrees", "graduated", "graduating", "graduation", "enrolled",
        "culinary", "program", "programs", "course", "courses", "exams",
        "finals", "campus", "library", "homework", "psychology",
        "mathematics", "biochemistry", "chemistry", "physics", "history",
        "french", "spanish", "english", "scholarship", "academic", "bachelors",
        "masters", "doctorate", "thesis", "classroom", "kindergarten",
        "preschool", "elementary", "professor", "professors", "lectures",
        "lecture",
        "family", "families", "pregnant", "pregnancy", "expecting",
        "babies", "twins", "daughter", "daughters", "brother", "brothers",
        "sister", "sisters", "adopted", "adoption", "child", "children",
        "husband", "partner", "partners", "father", "fathers", "mother",
        "mothers", "parents", "grandma", "grandpa", "nephew", "niece",
        "cousins", "cousin", "newborn", "toddler", "childcare", "babysitter",
        "roommate", "roommates", "housemate", "landlord", "landlords",
        "neighbors", "neighbour", "caregiver", "carer", "family",
        "boyfriend", "boyfriends", "girlfriend", "girlfriends", "dating",
        "engaged", "engagement", "married", "marriage", "divorce",
        "divorced", "separated", "anniversary", "relationship",
        "relationships", "together", "breakup", "proposal", "proposed",
        "fiance", "fiancee", "spouse", "wedding", "weddings", "single",
        "friend", "friends",
        "vehicle", "vehicles", "civic", "honda", "toyota", "sedan", "sedans",
        "truck", "trucks", "motorcycle", "hatchback", "dealership",
        "insurance", "license", "licenses", "driver", "drivers", "driving",
        "commute", "commuting", "mileage", "engine", "engines", "tires",
        "wheels", "repair", "repairs", "garage", "garages", "electric",
        "hybrid", "tesla", "subaru", "mazda", "nissan", "wrangler", "pickup",
        "minivan",
        "puppy", "puppies", "kitten", "kittens", "named", "called", "golden",
        "retriever", "shepherd", "husky", "parrot", "parrots", "parakeet",
        "hamster", "hamsters", "rabbit", "rabbits", "bunny", "bunnies", "ferret",
        "ferrets", "turtle", "turtles", "gecko", "lizards", "snake", "snakes",
        "birds", "budgie", "cockatiel", "tabby", "tuxedo", "rescue", "shelter",
        "veterinary", "veterinarian", "barking", "singing", "chased", "chasing",
        "doctor", "doctors", "surgery", "surgeries", "surgeon", "dentist",
        "dentists", "dental", "therapist", "therapists", "therapy", "psychiatric",
        "medication", "medications", "medicine", "medicines", "prescription",
        "prescriptions", "allergy", "allergies", "allergic", "peanuts", "peanut",
        "gluten", "lactose", "vegetarian", "diabetic", "diabetes", "asthma",
        "asthmatic", "migraine", "migraines", "anxiety", "depression",
        "endoscopy", "colonoscopy", "biopsy", "ultrasound", "bloodwork",
        "screening", "immunotherapy", "dialysis", "infusion", "infusions",
        "treatment", "treatments", "appointment", "appointments", "hospital",
        "hospitals", "clinic", "clinics", "recovery", "recovering", "injury",
        "injured", "chronic", "diagnosed", "physiotherapy", "chiropractor",
        "optometrist", "glasses", "vaccine", "vaccinated", "booster", "thyroid",
        "cancer", "physical", "wellness", "allergic",
        "moved", "moving", "moves", "apartment", "apartments", "house",
        "houses", "homes", "condo", "townhouse", "farmhouse", "cabin",
        "duplex", "upstairs", "downstairs", "downtown", "neighborhood",
        "neighborhoods", "florida", "austin", "texas", "chicago", "california",
        "colorado", "seattle", "portland", "denver", "boston", "phoenix",
        "suburb", "suburbs", "village", "hometown",
        "hobby", "hobbies", "guitar", "guitars", "lessons", "lesson",
        "painting", "paintings", "drawing", "drawings", "gaming", "games",
        "valorant", "minecraft", "league", "legends", "fortnite", "climbing",
        "pottery", "gardening", "cooking", "baking", "photography", "photos",
        "piano", "violin", "drums", "choir", "dance", "dancing", "hiking",
        "camping", "fishing", "hunting", "knitting", "sewing", "woodworking",
        "blacksmithing", "chess", "poker", "running", "jogging", "cycling",
        "swimming", "workout", "workouts", "marathon", "marathons",
        "birthday", "birthdays", "yesterday", "tomorrow", "tonight", "today",
        "morning", "mornings", "afternoon", "evening", "evenings", "nights",
        "weeks", "month", "months", "years", "since", "until", "january",
        "february",
        "march", "april", "august", "september", "october", "november",
        "december", "monday", "tuesday", "wednesday", "thursday", "friday",
        "saturday", "sundays", "saturday", "weekend", "weekends", "summer",
        "spring", "winter", "autumn", "holiday", "holidays", "vacation",
        "vacations", "christmas", "halloween", "thanksgiving", "easter",
        "finally", "currently", "recently", "honestly", "literally",
        "actually", "probably", "definitely", "sometimes", "usually",
        "always", "never", "anymore", "without", "cannot", "twice", "weekly",
        "monthly", "yearly", "annual", "milestone", "milestones",
        "i'm", "i've", "i'll", "i'd", "you're", "you've", "you'll", "we're",
        "we've", "we'll", "they're", "they've", "it's", "that's", "there's",
        "here's", "he's", "she's", "what's", "who's", "isn't", "aren't",
        "wasn't", "weren't", "don't", "doesn't", "didn't", "can't", "won't",
        "wouldn't", "shouldn't", "couldn't", "haven't", "hasn't", "hadn't",
        "let's", "taking", "took", "taken", "started", "starting", "stopped",
        "stopping", "dropped", "dropping", "switched", "switching", "attending",
        "attended", "assisted", "assisting", "share", "shared", "sharing",
        "drive", "drives", "drove", "driven", "rental", "renting", "staying",
        "stay",
        "stays", "younger", "older", "elder", "early", "earlier", "late",
        "later",
        "final", "first", "last", "next", "weekend", "weekends", "account",
        "accounts", "condition", "critical", "workin", "playin", "trainin",
        "studyin", "bought", "buying", "purchase", "purchased", "rent",
        "rented", "suzuki", "yamaha", "kawasaki", "harley", "dodge", "jeep",
        "ford", "chevrolet", "chevy", "gmc", "volkswagen", "hyundai", "kia",
        "volvo", "audi", "mitsubishi", "vespa", "mustang", "camry", "corolla",
        "accord", "altima", "outback", "forester", "elantra", "sportage",
        "cruze", "rogue", "miata", "focus", "golf", "tacoma", "silverado",
        "ranger", "crosstrek", "neighbor", "household", "basically",
        "essentially", "german", "gallon", "aquarium", "freshwater",
        "planted", "foster", "fostering", "honeybees", "blacksmithing",
        "department", "walk", "walked", "walking", "estate", "getting",
        "return", "returning", "ranked", "collect",
        "collecting", "restore", "restoring", "training", "learning", "relocate",
        "relocating", "turn", "turns", "turning", "start", "starts", "grind",
        "grinding", "try", "tries", "tried", "trying", "build", "builds",
        "built",
        "building"
    };

    public LocalRuleMemoryExtractionService(IMemoryEligibility? eligibility = null) =>
        Eligibility = eligibility ?? MemoryEligibilityService.Deterministic;

    public IMemoryEligibility Eligibility { get; }

    public Task<IReadOnlyList<MemoryCandidate>> ExtractAsync(MemoryExtractionContext context,
        MemoryIntelligenceSettings settings, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var message = context.CurrentMessage.Trim();
        if (message.Length == 0)
            return Task.FromResult<IReadOnlyList<MemoryCandidate>>(Array.Empty<MemoryCandidate>());

        // A continued thought takes priority. A quoted-subject resolution is only tried when the
        // current message does not continue the previous one.
        var prior = PrecedingThought(context);
        var quotedSource = (string?)null;
        var analysis = message;
        if (prior is not null)
            analysis = Join(prior, message);
        else if (PriorMessage(context) is { } priorMessage &&
                 MemoryReferentResolver.ResolveSubject(priorMessage.Text, message) is { } quotedSubject)
        {
            // The resolved subject replaces the message for analysis. The prior text is kept as
            // the antecedent so the candidate can show what it answered.
            analysis = quotedSubject;
            quotedSource = priorMessage.Text;
        }
        // Evidence spans the prior text too, so privacy and whole-utterance checks see the full
        // joined thought, not just the fragment.
        var evidence = MemorySemanticIntegrity.SourceEvidence(context.CurrentMessage, prior ?? quotedSource);
        var clauses = MemoryThoughtSegmenter.Split(analysis);
        var preserveWholeThought = MemorySemanticIntegrity.RequiresWholeUtterance(analysis);
        var fullDecision = Eligibility.Evaluate(analysis, prior is not null);
        // When the utterance must be judged whole and the whole is not useful, nothing is
        // extracted. The exception is when existing memories or suggestions exist that a clause
        // could correct or update.
        if (preserveWholeThought && !fullDecision.IsUseful && context.ApprovedMemories.Count == 0 && context.ExistingSuggestions.Count == 0)
            return Task.FromResult<IReadOnlyList<MemoryCandidate>>(Array.Empty<MemoryCandidate>());

        var candidates = new List<MemoryCandidate>();
        var assertions = new Dictionary<MemoryCandidate, string>();
        foreach (var rawClause in clauses)
        {
            // A sensitive phrase is blocked no matter how useful the sentence is.
            var sensitivity = MemoryPrivacyClassifier.Classify(evidence);
            if (sensitivity == SensitivityLevel.Blocked) continue;

            var clauseDecision = Eligibility.Evaluate(rawClause, prior is not null);
            var clause = Normalize(MemorySemanticIntegrity.CanonicalAssertion(rawClause));
            // The canonical rewrite is only re-evaluated when it differs from the raw clause, the
            // raw clause reads as a reliable assertion, and the rewrite stands on its own or is
            // first person. This stops a rewrite from turning noise into a claim.
            if (!clauseDecision.IsUseful &&
                !string.Equals(clause, Normalize(rawClause), StringComparison.OrdinalIgnoreCase) &&
                MemoryPropositionInterpreter.Read(rawClause).IsReliableAssertion &&
                (MemoryPropositionInterpreter.IsIndependentAssertion(clause) ||
                 MemoryPropositionInterpreter.IsFirstPersonClause(clause)))
            {
                clauseDecision = Eligibility.Evaluate(clause, prior is not null);
            }

            // A clause no category pattern recognises still proceeds as Other, so settings decide
            // whether Other is allowed.
            var category = ClassifyCategory(clause) ?? MemoryCategory.Other;
            if (!settings.IsAllowed(category)) continue;

            var parsed = TemporalPhraseParser.Parse(clause, context.CurrentTimestamp);
            // Never pair a recurring life stage ("since high school") with an
            // unrelated follow-up reminder merely because an adjacent sentence
            // contains the word "worked". A typed result remains available for
            // explanation, but the reminder requires an occasion.
            var followUpDate = settings.AutoCreateFollowUpSuggestions &&
                (clauseDecision.IsUseful || MemoryEligibilityGate.IsFollowUpOccasion(clause)) &&
                MemoryFollowUpPolicy.IsEligible(parsed.NormalizedDate, context.CurrentTimestamp, clause)
                    ? parsed.NormalizedDate : null;
            // A clause that is only kept because of its dated follow-up is filed as an upcoming
            // event, whatever its wording classified as.
            if (followUpDate is not null && !clauseDecision.IsUseful)
                category = MemoryCategory.UpcomingEvents;
            var summary = BuildSummary(category, clause);

            // An explicit date on an upcoming event is the highest-value
            // scheduling signal in the application.
            var followUp = parsed.NormalizedDate is { } date && category == MemoryCategory.UpcomingEvents
                ? date.AddDays(14)
                : (DateTimeOffset?)null;
            // Clauses kept without being useful, through a follow-up date or a transition plan,
            // get a fixed 0.82. When the whole thought must be preserved, the clause can score no
            // higher than the whole.
            var utility = clauseDecision.IsUseful ? preserveWholeThought ? Math.Min(clauseDecision.UtilityScore, fullDecision.UtilityScore) : clauseDecision.UtilityScore : 0.82m;
            // Same rule as utility: 0.82 for a non-useful clause, or the lower of the clause and
            // whole-thought confidence.
            var confidence = clauseDecision.IsUseful ? preserveWholeThought ? Math.Min(clauseDecision.InterpretationConfidence, fullDecision.InterpretationConfidence) : clauseDecision.InterpretationConfidence : 0.82m;
            // An ambiguous date caps confidence at 0.72, and evidence that needs its whole
            // utterance caps it at 0.88. Both caps only ever lower the value.
            if (parsed.HadAmbiguousDate) confidence = Math.Min(confidence, 0.72m);
            if (MemorySemanticIntegrity.RequiresWholeUtterance(evidence)) confidence = Math.Min(confidence, 0.88m);
            var explanation = $"{clauseDecision.Reason} Subject: {MemoryEligibilityGate.DescribeSubject(clauseDecision.SubjectRole)}. " +
                $"{MemorySubjects.Name(category)} was identified at {utility:P0} usefulness and {confidence:P0} interpretation confidence. " +
                "The complete utterance was retained and evaluated for semantic scope.";

            var candidate = new MemoryCandidate(
                category, summary, parsed.OriginalWording, evidence, confidence, utility, sensitivity,
                followUpDate, followUp, parsed.IsInferred, explanation,
                DuplicateDisposition: DuplicateDisposition.None,
                ContinuesSourceMessage: prior, SourceTimestamp: context.CurrentTimestamp,
                TransitionPlan: null, ResolvedAntecedent: quotedSource);
            var plan = MemoryStateTransition.Plan(evidence, rawClause, category,
                context.ExistingSuggestions, context.ApprovedMemories);
            // A deterministic state marker without matching prior memory is only
            // an explicit repair/clear when it stands as its own assertion.
            if (plan is null)
            {
                var reading = MemoryStateTransition.Read(rawClause);
                // Without a matching prior memory, a repair, retraction or replacement marker is dropped
                // unless its clause is an independent, first-person or speaker-owned assertion. A
                // bare "actually no" then clears nothing.
                if ((reading.IsRepair || reading.Kind is MemoryTransitionKind.Retraction or MemoryTransitionKind.Replacement) &&
                    !MemoryPropositionInterpreter.IsIndependentAssertion(clause) &&
                    !MemoryPropositionInterpreter.IsFirstPersonClause(clause) &&
                    !MemoryEligibilityGate.IsSpeakerOwnClause(clause))
                    continue;
            }
            // During a continuation with no plan, a clause that only adds a pronoun-led detail is
            // dropped, because it refers to the prior line rather than asserting something new.
            if (plan is null && prior is not null && MemoryStateTransition.DetailOf(rawClause) is { Slot: not MemoryDetailSlot.None, Anaphoric: true })
                continue;
            // A clause survives only if it is useful, plans a state change, or carries an eligible
            // follow-up date.
            if (!clauseDecision.IsUseful && plan is null && followUpDate is null) continue;
            if (plan?.WordingFromTarget == true && plan.UpdateTargetText is { } targetText && plan.UpdateTargetCategory is { } targetCategory)
            {
                var detail = MemoryStateTransition.DetailOf(rawClause);
                // Only the first line of the target text is used as the antecedent, so a
                // multi-line memory contributes its headline rather than every detail line.
                var antecedent = targetText.Trim().Split('\n')[0];
                category = targetCategory;
                // With no detail slot, the summary is the clause with its referent rewritten to
                // the antecedent. Otherwise the detail is merged into the antecedent's wording.
                summary = detail.Slot == MemoryDetailSlot.None
                    ? BuildSummary(targetCategory, MemoryStateTransition.RewriteReferent(clause, antecedent))
                    : MemoryStateTransition.MergeDetail(antecedent, detail.Slot, detail.Value);
                candidate = candidate with { Category = targetCategory, ProposedSummary = summary, ResolvedAntecedent = antecedent, ExtractionReason = $"Resolved to the claim it corrects: “{antecedent}”." };
            }
            candidate = candidate with { TransitionPlan = plan };
            candidates.Add(candidate);
            assertions[candidate] = clause;
        }
        // A correction fragment should not become a second memory beside the
        // antecedent-backed replacement. Keep the ordinary fragment when the
        // current message is the whole durable memory.
        if (candidates.Count > 1)
        {
            // Bare continuations are removed only when other candidates exist. A single candidate
            // is kept even if it is a bare fragment, because then it is the whole memory.
            candidates = candidates.Where(candidate =>
                !MemorySemanticIntegrity.IsBareContinuation(assertions[candidate])).ToList();
        }
        return Task.FromResult<IReadOnlyList<MemoryCandidate>>(candidates);
    }

    /// <summary>
    /// Provisional capture check that may run before any relationship
    /// resolution has happened.
    /// </summary>
    public static bool IsPotentiallyUseful(string message)
    {
        if (string.IsNullOrWhiteSpace(message)) return false;
        var trimmed = message.Trim();
        // Under four characters, before and after normalisation, nothing meaningful can be
        // asserted. Normalisation can shrink text, so the length is checked twice.
        if (trimmed.Length < 4) return false;
        if (SpamRegex().IsMatch(trimmed)) return false;
        var normalized = ForMatching(trimmed);
        if (normalized.Length < 4) return false;
        // Laughter, acknowledgements and thinking sounds are explicit relational
        // noise; never make a stable durable memory from them.
        if (NoiseOnlyRegex().IsMatch(normalized)) return false;
        if (GreetingOnlyRegex().IsMatch(normalized)) return false;
        // A question asks Beacon for an answer, or expresses uncertainty about
        // a third person. It never declares anything about the speaker.
        if (IsAsking(normalized)) return false;
        // This check runs with no prior context, so it can only judge the message on its own.
        return MemoryEligibilityGate.Evaluate(normalized, usesRecentContext: false).IsUseful;
    }

    /// <summary>
    /// The earlier message that an unfinished thought continues, when it is
    /// recent enough and itself a reliable assertion.
    /// </summary>
    private static string? PrecedingThought(MemoryExtractionContext context)
    {
        var history = context.RecentViewerHistory;
        if (history is null || history.Count == 0) return null;
        var normalized = Normalize(context.CurrentMessage);
        // Text about someone else's career is not treated as a continuation of the viewer's own
        // prior line.
        if (CareerSemanticFrame.HasThirdPartyCareerSubject(normalized)) return null;
        if (!IsUnfinished(normalized) && !MemorySemanticIntegrity.StartsCorrection(normalized)) return null;

        // Only the most recent history entry is considered. Earlier lines are never joined.
        var prior = history[^1];
        // The prior line must fall within three minutes before the current one. A timestamp later
        // than the current message is rejected too, so a negative gap never counts as recent.
        if (context.CurrentTimestamp - prior.At > ContinuationWindow) return null;
        if (context.CurrentTimestamp < prior.At) return null;

        var priorNormalized = Normalize(prior.Text);
        // An unfinished prior line would make a chain of fragments, so only a complete prior
        // thought can be continued.
        if (IsUnfinished(priorNormalized)) return null; // never chain unbounded fragments
        if (!MemoryPropositionInterpreter.Read(prior.Text).IsReliableAssertion) return null;
        // The prior line must either name a life topic or pass the full capture check on its own.
        if (!TopicSignalRegex().IsMatch(priorNormalized) &&
            !IsPotentiallyUseful(prior.Text)) return null;
        return prior.Text.Trim();
    }

    private static ViewerMessage? PriorMessage(MemoryExtractionContext context)
    {
        // An inline question names its subject and is answered by the next line
        // ("birthday?" / "friday"). Only used when the message declares nothing
        // of its own, so no prior subject can leak onto a new one.
        var history = context.RecentViewerHistory;
        if (history is null || history.Count == 0) return null;
        var prior = history[^1];
        // Same time window as continuation: at most three minutes old and never later than the
        // current message.
        if (context.CurrentTimestamp - prior.At > ContinuationWindow || context.CurrentTimestamp < prior.At) return null;
        return prior;
    }

    private static bool IsUnfinished(string normalized)
    {
        var words = normalized.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // More than five words is treated as a complete thought. For example, "at the vet with her
        // tomorrow" has six words and is never a fragment.
        if (words.Length > 5) return false;                     // a full thought, not a stub
        // A back-reference points at something said before.
        if (BackReferenceRegex().IsMatch(normalized)) return true;
        // A correction stands alone as its whole meaning: "actually sisters".
        if (StandsAloneRegex().IsMatch(normalized)) return false;
        // A time phrase alone ("next friday") is a fragment only when it names no topic,
        // self-description or verdict. Otherwise it carries its own meaning.
        return FragmentOpenerRegex().IsMatch(normalized) ||
            (TimeSignalRegex().IsMatch(normalized) && !TopicSignalRegex().IsMatch(normalized) &&
             !SelfDescriptionRegex().IsMatch(normalized) && !EvaluationRegex().IsMatch(normalized));
    }

    private static string Join(string previous, string current)
    {
        var left = Clean(previous);
        var right = Clean(current);
        // "I want to be a bartender" plus "at Denny's" reads as one sentence;
        // "my dog is named Nova" plus "I love her" is two unrelated thoughts.
        if (ContinuesSentenceRegex().IsMatch(Normalize(right)))
            return left + " " + right;
        return left + " — " + right;
    }

    private static string Clean(string value) =>
        // Collapse whitespace and strip trailing full stops, exclamation and
        // question marks.
        Regex.Replace(value.Trim(), "\\s+", " ").TrimEnd('.', '!', '?', ' ');

    /// <summary>Recognise a question so it is never mined as a claim about the viewer.</summary>
    private static bool IsAsking(string value) =>
        LeadingInterrogativeRegex().IsMatch(value) || MemoryRecall.DetectIntent(value, false) is not null;

    /// <summary>
    /// The single comparison form for wording. Typographic quotes, repeated
    /// characters and whitespace must not masquerade as independent changes.
    /// </summary>
    public static string Normalize(string value)
    {
        return CanonicalSpelling(value);
    }

    /// <summary>Normalized wording with setup discourse removed, for topic checks.</summary>
    internal static string ForMatching(string value)
    {
        return StripDiscourse(Normalize(value));
    }

    /// <summary>
    /// Repair text written as it is typed. Only canonical spellings already in
    /// Beacon's vocabulary may replace a word, an ambiguous fragment is left
    /// alone rather than guessed at, and an unfamiliar name is never changed.
    /// </summary>
    internal static string CanonicalSpelling(string value)
    {
        var trimmed = value.Trim();
        // Chat runs letters together to show emphasis: "soooo", "hellooo",
        // "loooove". Runs of three or more of the same letter collapse to one.
        // Double letters are left alone: they are real and plentiful ("passed",
        // "rare", "need", "file", "bloodwork", "appointment").
        trimmed = Regex.Replace(trimmed, @"(\p{L})\1{2,}", "$1");
        // Order matters here. Curly and other apostrophe marks become a plain "'" before typo
        // repair, because the vocabulary spells contractions with a plain apostrophe. "sis" and
        // "nite"/"nites" are expanded first so the repair sees whole words.
        var result = RepairChatTypos(Regex.Replace(Regex.Replace(Regex.Replace(Regex.Replace(trimmed, @"\s+", " "),
            "[‘’‚‛ʼ´]", "'"), @"\b(?:sis)\b", "sister", RegexOptions.IgnoreCase),
            @"\bnites?\b", match => match.Value.EndsWith('s') ? "nights" : "night", RegexOptions.IgnoreCase));
        // Dropped-g endings are restored after typo repair. These short forms are kept as they
        // stand here, so "workin" becomes "working".
        return Regex.Replace(result,
            @"\b(workin|playin|trainin|studyin|gettin|goin|movin|savin|learnin)\b",
            match => match.Value.ToLowerInvariant() switch
            {
                "workin" => "working", "playin" => "playing", "trainin" => "training",
                "studyin" => "studying", "gettin" => "getting", "goin" => "going",
                "movin" => "moving", "savin" => "saving", _ => "learning"
            }, RegexOptions.IgnoreCase);
    }

    private static string StripDiscourse(string normalized)
    {
        normalized = LeadingSymbolRegex().Replace(normalized, string.Empty);
        normalized = LeadingDiscourseRegex().Replace(normalized, string.Empty).Trim();
        normalized = TrailingDiscourseRegex().Replace(normalized, string.Empty).Trim();
        // Chat decoration after grammar: "live in NC! <3" and "sister????".
        normalized = Regex.Replace(normalized, @"(?:[\p{P}\p{S}]|[\uD800-\uDBFF][\uDC00-\uDFFF])+$",
            match => match.Value.Contains('?') ? "?" : string.Empty).Trim();
        return normalized;
    }


    /// <summary>
    /// Change a misspelling into the word it stands for. Only a word one interior
    /// letter away from a canonical word may change, so "runing" becomes
    /// "running" while a plain misspelling such as "definately" is deliberately
    /// left alone rather than guessed at.
    /// </summary>
    private static string RepairChatTypos(string value) =>
        TypoWordRegex().Replace(value, match => ApplyPossessive(match.Value, RepairWord));

    /// <summary>Repair a word, carrying a trailing possessive across the change.</summary>
    private static string ApplyPossessive(string word, Func<string, string> repair)
    {
        // The possessive is split off before the repair and added back afterwards, so "runing's"
        // is checked as "runing". The length guard keeps a bare "'s" from becoming an empty word.
        if (word.Length > 2 && word.EndsWith("'s", StringComparison.OrdinalIgnoreCase))
            return repair(word[..^2]) + "'s";
        // A plural possessive keeps its "s" for the repair and only the trailing apostrophe is
        // carried across.
        if (word.Length > 2 && word.EndsWith("s'", StringComparison.OrdinalIgnoreCase))
            return repair(word[..^1]) + "'";
        return repair(word);
    }

    /// <summary>
    /// Change a mistyping into the word it stands for. Only a word missing one
    /// character, or carrying one doubled letter, may change: substitutions and
    /// transpositions are where a typed word turns into a different word, and
    /// those must be left for meaning to read rather than guessed at here.
    /// </summary>
    private static string RepairWord(string word)
    {
        var folded = word.ToLowerInvariant();
        // Short words and words already in the vocabulary are returned untouched, so a correct
        // word is never rewritten into a near neighbour.
        if (folded.Length < 5 || MemoryVocabulary.Contains(folded)) return word;
        string? match = null;
        foreach (var candidate in MemoryVocabulary)
        {
            // Matching an apostrophe against a word without one invents a change.
            if (folded.Contains('\'') != candidate.Contains('\'')) continue;
            // The doubled-letter test below only applies when the typed word is the longer one. A
            // typed word that is one letter short passes on the omission test alone.
            if (!IsMissingInteriorCharacter(folded, candidate)) continue;
            // A typed word one letter longer than a canonical word is only a typo
            // when the extra letter doubles the character beside it.
            if (folded.Length > candidate.Length && !DoublesNeighbour(folded, candidate)) continue;
            // A second candidate within one omission makes the repair ambiguous, and the original
            // word is kept rather than picking by set enumeration order.
            if (match is not null) return word; // ambiguous: leave it for meaning to read
            match = candidate;
        }
        if (match is null) return word;
        // Only the first letter's case is carried over. "Runing" becomes "Running", while the rest
        // of the vocabulary word stays lower case.
        return char.IsUpper(word[0]) ? char.ToUpperInvariant(match[0]) + match[1..] : match;
    }

    /// <summary>True when the two words differ by exactly one omitted character.</summary>
    private static bool IsMissingInteriorCharacter(string left, string right)
    {
        // Comparison is symmetric: either word may be the shorter, so the same check covers a
        // dropped letter and an extra letter.
        var (shorter, longer) = left.Length <= right.Length ? (left, right) : (right, left);
        if (longer.Length - shorter.Length != 1) return false;
        var i = 0;
        var j = 0;
        var skipped = -1;
        while (i < longer.Length && j < shorter.Length)
        {
            if (longer[i] == shorter[j]) { i++; j++; continue; }
            // Any second mismatch means the words differ by more than one omission, so the pair is
            // rejected outright.
            if (skipped >= 0) return false;   // a second difference is not a single omission
            skipped = j;
            i++;
        }
        // Only an omission strictly inside the word is meaningful: a leading or
        // trailing letter is too often a different word entirely ("knit" / "knits",
        // "drama" / "drive").
        return skipped > 0 && skipped < shorter.Length;
    }

    /// <summary>True when the longer word differs only by having its matched character doubled.</summary>
    private static bool DoublesNeighbour(string longer, string shorter)
    {
        // Rather than re-deriving positions, require that some character appears
        // twice in the longer word around the difference, which holds precisely
        // for the doubled-consonant missetyping this path exists to repair.
        var i = 0;
        var j = 0;
        while (i < longer.Length && j < shorter.Length)
        {
            if (longer[i] == shorter[j]) { i++; j++; continue; }
            // At the first mismatch, the extra character must equal a neighbour. For "nursse"
            // against "nurse", index 4 holds 's' and index 3 also holds 's', so it counts as a
            // doubled letter. "nurzse" has no such neighbour and is rejected.
            return i > 0 && (longer[i] == longer[i - 1] || (i + 1 < longer.Length && longer[i] == longer[i + 1]));
        }
        return false;
    }

    internal static MemoryCategory? ClassifyCategory(string raw)
    {
        // Categories come from the main assertion; the full wording is kept for
        // the semantic frames that need the surrounding clause.
        var normalized = ForMatching(raw);
        var classificationScope = normalized;
        // Category patterns below read only the main assertion, while classificationScope keeps
        // the full wording for the medical, education and career frames.
        normalized = MainAssertionScope(normalized);
        if (ViewerStandingContextFrame.Category(normalized) is { } standingCategory)
            return standingCategory;
        // Goal wording is checked before topic nouns, so "training for a marathon" files as a goal
        // rather than a hobby.
        if (Regex.IsMatch(normalized, @"\b((?:my\s+)?goal\s+is|trying to|saving for|hope to|hoping|hopefully|want to|aiming|working towards?|training for|studying for|preparing for|practicing for|practising for|learning)\b",
            RegexOptions.IgnoreCase)) return MemoryCategory.Goals;
        // A health occurrence is a forward commitment when it has a concrete
        // date/occasion; a repeated medication or treatment remains a standing
        // health fact.
        if (MedicalSemanticFrame.IsMedicalProcedure(classificationScope) ||
            Regex.IsMatch(classificationScope, @"\b(?:bloodwork|lab\s+work)\b", RegexOptions.IgnoreCase))
            return MedicalSemanticFrame.IsViewerUpcomingOccasion(classificationScope)
                ? MemoryCategory.UpcomingEvents : MemoryCategory.Health;
        if (MedicalSemanticFrame.IsViewerRecurringTreatment(normalized) ||
            Regex.IsMatch(normalized, @"\b(surgery|surgeon|operation|procedure|treatment|prescription|medication|meds|therapy|therapist|physio|vet\s+(?:visit|appointment)|(?:doctor|dental|dentist)\s+appointment|diagnosed|recovery|recovering|injury|injured|migraine|migraines|immunotherapy|dialysis|infusion|bloodwork|screening|MRI|endoscopy|colonoscopy|biopsy|ultrasound|x-?ray)\b",
            RegexOptions.IgnoreCase)) return MemoryCategory.Health;
        if (AnimalCareSemanticFrame.IsHobbyPractice(normalized)) return MemoryCategory.Hobbies;
        if (AnimalCareSemanticFrame.IsPetCarePractice(normalized) ||
            Regex.IsMatch(normalized, @"\b(dogs?|cats?|pets?|pup|puppy|puppies|kitten|kitty|hamster|bird|fish|rabbit|bunny|retriever)\b", RegexOptions.IgnoreCase))
            return MemoryCategory.Pets;
        // Decade-style school anchors are blanked before the education check, so "since high
        // school" alone does not make a work statement into education.
        if (Regex.IsMatch(LifeStageAnchorRegex().Replace(normalized, " "),
            @"\b(school|college|university|class|classes|exams?|degree|major|semester|nursing school|graduate|graduates|graduation|graduating|study|studies|studying|student)\b",
            RegexOptions.IgnoreCase) || EducationSemanticFrame.IsViewerState(classificationScope))
            return MemoryCategory.Education;
        if (Regex.IsMatch(normalized,
            @"\b(job|jobs|work|works|working|worked|interview|promotion|hired|career|company|boss|shift|shifts|overtime|paycheck|barista|nurse|teacher|waiter|waitress|cashier|driver|manager|engineer)\b|\b(?:start|starts|started|starting|hired|quit|left|works?)\s+at\b|(?:\b(?:i|we)\s+|^)\p{L}+(?:\s+\p{L}+){0,6}\s+for\s+a\s+living\b(?!\s+room)",
            RegexOptions.IgnoreCase) || CareerSemanticFrame.IsViewerCredential(classificationScope))
            return MemoryCategory.Work;
        if (Regex.IsMatch(normalized, @"\b(birthday|bday|turning)\b", RegexOptions.IgnoreCase)) return MemoryCategory.Birthday;
        // Holidays and travel are standing journeys, not upcoming calendar
        // events unless the same sentence names a date.
        if (Regex.IsMatch(normalized, @"\b(flights?|holidays?|vacation|trips?|travel|travelling|traveling|abroad|airport|cruise|road\s+trip|moving\s+to|relocating)\b", RegexOptions.IgnoreCase))
            return MemoryCategory.Travel;
        if (Regex.IsMatch(normalized, @"^(?:my\s+)?(?:friend|bestie|roommate|housemate)\b", RegexOptions.IgnoreCase)) return MemoryCategory.Friends;
        // A partner is relationship worth remembering even when the life is
        // otherwise busy; do not hide this behind generic life-stage logic.
        if (Regex.IsMatch(normalized, @"^(?:i(?:'m|\s+am)\s+)?(?:married|engaged)\s+to\b", RegexOptions.IgnoreCase)) return MemoryCategory.Relationship;
        if (Regex.IsMatch(normalized, @"^(?:my\s+)?(?:partner|girlfriend|boyfriend|fiance|fiancee)\b", RegexOptions.IgnoreCase)) return MemoryCategory.Relationship;
        if (Regex.IsMatch(normalized,
            @"^\s*(?:(?:my|i\s+have|i\s+got|ive\s+got)\s+)(?:one|two|three|four|five|six|seven|eight|nine|ten|\d+)\s+(?:kids?|children)\b",
            RegexOptions.IgnoreCase)) return MemoryCategory.Family;
        if (Regex.IsMatch(normalized,
            @"^(?:my\s+)?(?:mom|mum|dad|mother|father|sister|brother|wife|husband|son|daughter|kids?|family|grandma|grandpa)\b",
            RegexOptions.IgnoreCase)) return MemoryCategory.Family;
        if (Regex.IsMatch(normalized,
            @"^(?:(?:me|us)\s+and\s+(?:my|our)\s+|(?:my|our)\s+[\p{L}][\p{L}'-]*\s+and\s+(?:me|i)\s+)(?:mom|mum|dad|mother|father|sister|brother|wife|husband|son|daughter|kids?|children|family|grandma|grandpa)\b",
            RegexOptions.IgnoreCase)) return MemoryCategory.Family;
        if (Regex.IsMatch(normalized,
            @"^(?:(?:me|us)\s+and\s+(?:my|our)\s+|(?:my|our)\s+[\p{L}][\p{L}'-]*\s+and\s+(?:me|i)\s+)(?:partner|girlfriend|boyfriend|fiance|fiancee)\b",
            RegexOptions.IgnoreCase)) return MemoryCategory.Relationship;
        if (Regex.IsMatch(normalized,
            @"\b(?:engaged|engagement|wedding|anniversary|broke\s+up|breakup|divorce)\b",
            RegexOptions.IgnoreCase)) return MemoryCategory.Relationship;
        if (Regex.IsMatch(normalized,
            @"\b(appointment|concert|endoscopies|colonoscopy|biopsy|MRI|CT\s+scan|ultrasound|x-?ray|next (?:monday|tuesday|wednesday|thursday|friday|saturday|sunday|week|month|year)|tomorrow|friday)\b",
            RegexOptions.IgnoreCase)) return MemoryCategory.UpcomingEvents;
        // Negated dislike must be tested before the dislike pattern, because "don't hate" contains
        // "hate".
        if (Regex.IsMatch(normalized, @"\b(?:do|does|did)\s+not\s+(?:hate|dislike)|\b(?:don['’]?t|doesn['’]?t|didn['’]?t)\s+(?:hate|dislike)\b", RegexOptions.IgnoreCase)) return MemoryCategory.Preferences;
        if (Regex.IsMatch(normalized, @"\b(hate|hates|hated|dislike|dislikes|can'?t\s+stand|cannot\s+stand|never\s+liked|no\s+longer\s+(?:likes?|loves?|enjoys?|prefers?)|(?:do\s+not|don'?t)\s+(?:like|love|enjoy|prefer))\b", RegexOptions.IgnoreCase)) return MemoryCategory.Dislikes;
        if (Regex.IsMatch(normalized, @"\b(food|foods|eat|eats|eating|ate|meal|meals|breakfast|lunch|dinner|snack|snacks|cook|cooks|cooking|cooked|recipe|recipes|pizza|chicken|coffee|tea|noodles?|takeaway|takeout|restaurant|cafe|dessert|chocolate|hungry|vegan|vegetarian|allergic to)\b", RegexOptions.IgnoreCase)) return MemoryCategory.Food;
        if (Regex.IsMatch(normalized, @"\b(music|song|songs|album|albums|band|bands|artist|singer|rapper|concert|gig|playlist|spotify|guitar|piano|drums|violin|sings?|singing|listens? to)\b", RegexOptions.IgnoreCase)) return MemoryCategory.Music;
        // Video games are overwhelmingly an activity ("grinding Valorant")
        // rather than a "hobby", so they are classified here and never left to
        // reach the greedy first-person "I'm ..." capture, which would file
        // them as Work ("I'm grinding Marvel Rivals").
        if (Regex.IsMatch(normalized,
            @"\b(game|games|gaming|gamer|grinding|speedrun|rpg|fps|mmo|moba|roguelike|platformer|shooter|sandbox|simulator|co-?op|lobby|ranked|campaign|dlc|console|controller|playstation|xbox|nintendo|switch|steam)\b",
            RegexOptions.IgnoreCase)) return MemoryCategory.Games;
        if (Regex.IsMatch(normalized,
            @"\b(hobby|hobbies|paint|painting|crochet|garden|gardening|bake|baking|running|hiking|knitting|guitar|piano|drums|games?|gaming|gamer|play|plays|playing|played|grinding|speedrun|sim|simulator|rpg|fps|mmo|moba|roguelike|platformer|shooter|sandbox|beekeeping|apiary|apiaries|co-?op|lobby|queue|ranked|rank|boss|campaign|dlc|console|pc|controller|anime|movies?|shows?|series|music|band|album|song|book|books|reading|watching|stream|streaming)\b",
            RegexOptions.IgnoreCase)) return MemoryCategory.Hobbies;
        if (Regex.IsMatch(normalized, @"\b(favorite|favourite|fav|prefer|prefers|love|loves|like|likes|liked|hate|hates|enjoy|enjoys|obsessed|addicted|allergic|vegan|vegetarian|always order|lucky|number|color|colour|season|sign)\b", RegexOptions.IgnoreCase) ||
            EvaluationRegex().IsMatch(normalized))
        {
            // An approximate "like 7 hours" is not a preference. With no other match, such text
            // falls through to the location and milestone checks.
            if (!ApproximativeLikeRegex().IsMatch(normalized)) return MemoryCategory.Preferences;
        }
        if (Regex.IsMatch(normalized, @"\b(live in|lives in|living in|staying in|from|hometown\s+is|moved to|moved back (?:home\s+)?to|relocated to|relocating to|based in)\s+[A-Za-z]{2,}", RegexOptions.IgnoreCase))
            return MemoryCategory.BroadLocation;
        // A completed tangible purchase/achievement is a milestone.
        if (Regex.IsMatch(normalized,
            @"\b(finally|completed|finished|won|passed|graduated|adopted|paid\s+off)\b|\bmoved\s+(?:into\s+)?(?:an?\s+)?(?:new\s+)?(?:apartments?|houses?|homes?)\b|\b(?:got|bought)\s+(?:(?:a|an|my|our|the)\s+)?(?:(?:new|used|old)\s+)?(?:(?:19|20)\d{2}\s+)?(?:car|truck|motorcycle|vehicle|civic|corolla|accord|camry|altima|subaru|outback|forester|rav4|mustang|wrangler|crosstrek|[A-Z]{1,3}[- ]?\d{2,4})\b|\b(?:got|bought)\s+(?:a\s+)?(?:new\s+)?(?:house|home)\b|\b(?:got|bought|purchased|acquired)\s+(?:(?:a|an|my|our|the)\s+)?(?:(?:brand\s+new|new|used|old|first|pre[- ]owned)\s+)*(?:house|home|farmhouse|townhouse|townhome|condo|condominium|cabin|duplex|apartment)\b",
            RegexOptions.IgnoreCase)) return MemoryCategory.Milestones;
        // "I'm an ultrasound ..." is a statement of work, not a broad location
        // or a passing request. Protect medical/identity attributes first.
        if (!MemoryPrivacyClassifier.IsProtectedAttribute(normalized) &&
            Regex.IsMatch(normalized, @"\bi'?m\s+an?\s+\p{L}{3,}", RegexOptions.IgnoreCase))
            return MemoryCategory.Work;
        // Null means no category. The caller treats it as Other.
        return null;
    }

    // A life stage anchored to a decade is context, not the speaker's school
    // or work: "at Denny's NA since high school lol" is a place they work,
    // with "since high school" hanging off it. Stripped for classification
    // only, so the saved wording keeps its context intact.
    [GeneratedRegex(@"\b(?:since|after|before|during|in|at|from|when\s+i\s+was\s+(?:in|at))\s+(?:middle|high|elementary|grade|primary|secondary|grammar)\s+school\b", RegexOptions.IgnoreCase)]
    private static partial Regex LifeStageAnchorRegex();

    // A subordinate clause describes circumstances, holds an aside, or scopes
    // a relationship; it does not make a second assertion about the life.
    // "left work because of my health and I'll never work retail again" is one
    // fact (left a job), though "that" is left out on purpose because
    // "my manager that hired me ..." must keep its clause about the manager.
    [GeneratedRegex(@"\s+(?:(?:(?:because|since|after|before|when(?:ever)?|while|although|though|even\s+though|unless|now\s+that|so\s+that|as\s+soon\s+as|in\s+order\s+to|so)\s+?(?=(?:i|i'm|im|i've|ive|we|we're|we've|he|she|they|it|there|you|the|a|an|my|our|his|her|their|its|\p{L}+ing)\b))|(?:because\s+of|due\s+to|for\s+work)\b)[^.;!?]*", RegexOptions.IgnoreCase)]
    private static partial Regex SubordinateClauseRegex();

    // "a couple of ...", "few weeks", "like 7 hours" and a string of olds are
    // an anchor to when a habit began, not a fixed quantity the preference
    // holds at. "iced coffee like a couple of weeks after university" is a
    // beginning, so claim that honestly rather than as a complete fact.
    [GeneratedRegex(@"\blike\s+(?:\d|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|thirteen|fourteen|fifteen|sixteen|seventeen|eighteen|nineteen|twenty|thirty|forty|fifty|sixty|hundred|thousand|a\s+(?:couple|few)|couple|several)\b", RegexOptions.IgnoreCase)]
    private static partial Regex ApproximativeLikeRegex();

    /// <summary>
    /// The proposition this clause actually asserts: the part before any
    /// subordinate "because/since/after ..." clause. Returns the whole clause
    /// whenever cutting it would leave nothing, so a bare "I quit because ..."
    /// keeps whatever it meant rather than becoming the clause's absence.
    /// </summary>
    internal static string MainAssertionScope(string message)
    {
        var main = SubordinateClauseRegex().Replace(message, " ");
        main = Regex.Replace(main, @"\s+", " ").Trim().Trim(' ', ',', ';');
        // If fewer than four characters remain, the whole message is returned, so the cut never
        // leaves nothing to classify.
        return main.Length >= 4 ? main : message;
    }

    internal static string BuildSummary(MemoryCategory category, string message)
    {
        return MemoryCanonicalizer.Canonicalize(category, message);
    }

    /// <summary>
    /// Canonical pet subject. It reads a relationship word (dog, cat or pet;
    /// puppy or kitten), whether the name leads or follows it. Names remain
    /// original.
    /// </summary>
    private static string CanonicalPetSummary(string message)
    {
        // "my dog Luna loves playing fetch": the name leads, then a clause about it.
        var leading = Regex.Match(message,
            @"\bmy\s+(dog|cat|pet|puppy|kitten|hamster|bird|rabbit|bunny)\s+([A-Za-z][A-Za-z'-]+)\s+(.+)$",
            RegexOptions.IgnoreCase);
        // The word after the pet noun must not be a common verb or filler. This keeps "my dog
        // loves walks" from naming the dog "loves".
        if (leading.Success && !PetPhrasingWord(leading.Groups[2].Value))
        {
            var label = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(leading.Groups[1].Value.ToLowerInvariant()) + " named " + leading.Groups[2].Value;
            var trailing = leading.Groups[3].Value.Trim().TrimEnd('.', '!', '?');
            // Only a trailing like, love, hate, prefer, enjoy or allergy clause is kept beside the
            // name. Other trailing clauses are dropped from the summary.
            return Regex.IsMatch(trailing, @"^(?:likes?|loves?|hates?|prefers?|enjoys?|is\s+allergic\s+to)\b", RegexOptions.IgnoreCase)
                ? label + "; " + trailing
                : label;
        }
        // The name may follow a naming phrase or a plain "is", so "my cat is Miso" also gives "Cat
        // named Miso". The phrasing filter stops "is very" from counting as a name.
        var named = Regex.Match(message, @"\b(?:my\s+|a\s+|an\s+)?(dog|cat|pet|puppy|kitten|hamster|bird|rabbit|bunny)s?(?:'s)?\s+(?:name\s+is|is\s+named|is\s+called|named|called|is)\s+([A-Za-z][A-Za-z'-]+)",
            RegexOptions.IgnoreCase);
        if (named.Success && !PetPhrasingWord(named.Groups[2].Value))
            return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(named.Groups[1].Value.ToLowerInvariant()) + " named " + named.Groups[2].Value;
        // This handles the name-first form, so "Nova is my dog" gives "Dog named Nova".
        var retriever = Regex.Match(message, @"\b([A-Za-z][A-Za-z'-]+)\s+is\s+my\s+(dog|cat|pet|puppy|kitten)\b", RegexOptions.IgnoreCase);
        if (retriever.Success && !PetPhrasingWord(retriever.Groups[1].Value))
            return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(retriever.Groups[2].Value.ToLowerInvariant()) + " named " + retriever.Groups[1].Value;
        return TrimFirstPerson(message);
    }

    /// <summary>
    /// Common words after a pet noun that a name probe must not treat as a name.
    /// </summary>
    private static bool PetPhrasingWord(string value)
    {
        return value.ToLowerInvariant() switch
        {
            "named" or "still" or "never" or "loves" or "keeps" or "needs" or "likes" or "hates" or "called" or "really" or "always"
                or "name" or "very" or "were" or "just" or "keep" or "went" or "wont" or "cant" or "woke" or "says" or "said" or "a"
                or "an" or "my" or "so" or "is" or "the" or "not" or "are" or "was" or "has" or "had" or "got" or "knocked" => true,
            _ => false
        };
    }

    private static string TrimFirstPerson(string value)
    {
        // Only one leading greeting and one first-person opener are stripped.
        var trimmed = Regex.Replace(value, @"^(?:hey[,!]?\s*)?(?:i\s+|i'm\s+|im\s+|i've\s+|ive\s+|my\s+)", string.Empty, RegexOptions.IgnoreCase);
        // If stripping leaves nothing, the original text is returned unchanged. Otherwise the
        // first remaining letter is upper-cased.
        return trimmed.Length == 0 ? value : char.ToUpperInvariant(trimmed[0]) + trimmed[1..];
    }

    private static string CategoryLabel(MemoryCategory category) => category switch
    {
        MemoryCategory.UpcomingEvents => "upcoming event",
        _ => category.ToString().ToLowerInvariant()
    };

    // A bare greeting carries nothing to remember.
    [GeneratedRegex(@"^(?:hi|hey|hello|yo|good (?:morning|evening)|what'?s up)[!,.\s]*$", RegexOptions.IgnoreCase)]
    private static partial Regex GreetingOnlyRegex();

    // Long character runs, links and promotion phrases.
    [GeneratedRegex(@"(.)\1{7,}|https?://|\b(?:follow me|buy now|free followers)\b", RegexOptions.IgnoreCase)]
    private static partial Regex SpamRegex();

    // Words that name a life topic worth carrying forward.
    [GeneratedRegex(@"\b(?:job|jobs|work|working|works|shift|shifts|nights|boss|hired|hiring|quit|promotion|intern|internship|career|school|college|uni|university|class|classes|course|degree|major|study|studying|studied|exam|exams|graduate|graduating|graduated|graduation|nursing|nurse|teacher|doctor|engineer|student|semester|mom|mum|dad|parents|brother|sister|son|daughter|kid|kids|baby|wife|husband|girlfriend|boyfriend|partner|fiance|fiancee|grandma|grandpa|cousin|roommate|family|engaged|married|wedding|anniversary|dog|dogs|cat|cats|pet|pets|pup|puppy|kitten|hamster|bird|fish|rabbit|bunny|snake|horse|birthday|bday|turning|born|interview|appointment|surgery|concert|festival|holiday|holidays|christmas|vacation|trip|travel|travelling|traveling|flight|flying|beach|moving|moved|move|apartment|apartments|house|home|dorm|city|town|country|live|living|game|games|gaming|play|plays|playing|played|grinding|stream|streaming|watch|watching|anime|movie|movies|show|series|music|band|song|album|book|reading|hobby|hobbies|art|drawing|painting|writing|coding|guitar|piano|drums|gym|workout|running|hiking|sport|team|rank|ranked|diamond|platinum|season|level|food|eat|eating|cook|cooking|coffee|tea|pizza|sushi|favorite|favourite|fav|favs|hate|hates|love|loves|number|numbers|lucky|color|colour|colors|colours|season|seasons|sign|holiday|weekend|routine|schedule|appointment|appt|singer|artist|actor|author|team|teams|like|likes|liked|liking|love|loves|loving|loved|hate|hates|hating|hated|obsessed|addicted|named|name|called|fan|prefer|prefers|allergic|relaxing|comfort|goated|clears|sucks|goal|goals|trying|learning|started|starting|start|starts|finished|passed|bought|buying|got|getting|adopted|saving|built|building)\b", RegexOptions.IgnoreCase)]
    private static partial Regex TopicSignalRegex();

    // Days, months and relative time phrases.
    [GeneratedRegex(@"\b(?:today|tonight|tomorrow|tmr|tmrw|tmw|yesterday|monday|tuesday|wednesday|thursday|friday|saturday|sunday|this (?:week|weekend|month|year|morning|afternoon|evening)|next (?:week|weekend|month|year|monday|tuesday|wednesday|thursday|friday|saturday|sunday)|in (?:a|\d+) (?:day|days|week|weeks|month|months)|january|february|march|april|june|july|august|september|october|november|december)\b", RegexOptions.IgnoreCase)]
    private static partial Regex TimeSignalRegex();

    // A first-person statement about the speaker or something of theirs.
    [GeneratedRegex(@"\bi'?m\s+(?:an?\s+)?(?!(?:back|here|tired|dead|dying|done|late|sorry|confused|lost|good|fine|okay|ok|sad|happy|bored|sleepy|crying|screaming|so|just|not|gonna|about|still|always|never|literally|actually|honestly|watching|listening|new|ready|out|in|on|up|off|only|the|too|also|super|kinda|lowkey|weak|down)\b)\p{L}{2,}|\bi'?m\s+(?:from|in)\s+\p{L}{2,}|\bmy\s+\p{L}+\s+(?:is|are|was|were|has|have|named|called|likes|loves|hates|starts|keeps|wont|won't|just)\b|\b[\p{L}\d][\p{L}\d'-]*\s+(?:is|was|has\s+always\s+been|will\s+always\s+be)\s+my\s+\p{L}{2,}|\b[\p{L}\d][\p{L}\d-]*'?s\s+my\s+(?!bad\b|fault\b|point\b|guy\b|man\b|dude\b|bro\b|opinion\b|take\b|turn\b|go\b)\p{L}{2,}|\bi\s+(?:work|works|worked|live|lived|play|played|like|liked|love|loved|hate|hated|prefer|study|studied|own|drive|got|have|had|started|need|want|go|went|used)\b|\b(?:training|studying|saving|preparing|practicing|practising|learning|working|aiming|going|signed up)\s+(?:for|up for)\b", RegexOptions.IgnoreCase)]
    private static partial Regex SelfDescriptionRegex();

    // Slang verdicts on a thing: "pizza is goated", "this song slaps".
    [GeneratedRegex(@"\b\p{L}{2,}\s+(?:is|are)\s+(?:life|goated|elite|everything|unmatched|peak|fire|bussin|amazing|underrated|overrated|the\s+best|the\s+worst|my\s+comfort|my\s+thing)\b|\b\p{L}{2,}\s+(?:clears|slaps|goes\s+hard|hits\s+different)\b", RegexOptions.IgnoreCase)]
    private static partial Regex EvaluationRegex();

    // A message that opens with a question word.
    [GeneratedRegex(@"^\s*(?:what|whats|what's|where|wheres|where's|when|whens|which|who|whos|who's|whose|how|hows|how's|why|is|are|am|do|does|did|can|could|should|would|will|anyone|anybody|any\s+one)\b", RegexOptions.IgnoreCase)]
    private static partial Regex LeadingInterrogativeRegex();

    // Pronouns that point at something said before.
    [GeneratedRegex(@"\b(?:it|that|them|those|him|her|these|this\s+one|there)\b", RegexOptions.IgnoreCase)]
    private static partial Regex BackReferenceRegex();

    // Openers that mark a fragment continuing an earlier line.
    [GeneratedRegex(@"^\s*(?:at|to|in|on|for|with|from|by|about|until|till|around|near|next\s+to|after|before|during|over)\b|^\s*(?:named|called|nicknamed|spelt|spelled)\b|^\s*(?:an?|the)\s+\p{L}|^\s*(?:and|but|or|plus|also|then|so)\b|^\s*\d{1,2}(?::\d{2})?\s*(?:am|pm)?\s*$", RegexOptions.IgnoreCase)]
    private static partial Regex FragmentOpenerRegex();

    // A subject with its verb makes a clause that stands on its own.
    [GeneratedRegex(@"\b(?:i|we|he|she|they|it|that|this|there|you)\s+(?:am|is|are|was|were|have|has|had|do|does|did|will|would|can|could|like|likes|love|loves|hate|hates|work|works|play|plays|got|get|gets)\b|\b\p{L}{2,}\s+(?:is|are|was|were)\s+\p{L}", RegexOptions.IgnoreCase)]
    private static partial Regex StandsAloneRegex();

    internal static bool StandsAlone(string text)
    {
        return StandsAloneRegex().IsMatch(text);
    }

    // Openers that carry the previous sentence on without a break.
    [GeneratedRegex(@"^\s*(?:at|to|in|on|for|with|from|by|about|until|till|around|near|after|before|during|over|named|called|nicknamed|and|but|or|plus|also|then|today|tonight|tomorrow|tmr|tmrw|tmw|monday|tuesday|wednesday|thursday|friday|saturday|sunday|next)\b|^\s*\d{1,2}(?::\d{2})?\s*(?:am|pm)?\s*$", RegexOptions.IgnoreCase)]
    private static partial Regex ContinuesSentenceRegex();

    // Laughter, acknowledgements and reactions with nothing else.
    [GeneratedRegex(@"^[\p{P}\p{S}\s]*(?:lol|lmao|lmfao|rofl|haha+|hehe+|gg|ez|true|fr|frfr|facts|same|mood|bruh|bro|yikes|oof|rip|w|l|ok|okay|k|yes|yeah|yep|no|nah|nope|maybe|idk|what|wut|huh|wow|omg|nice|cool|sad|crazy|wild|no way|thats wild|that's wild|i think so|i guess)[\p{P}\p{S}\s]*$", RegexOptions.IgnoreCase)]
    private static partial Regex NoiseOnlyRegex();

    // Words long enough to be worth repairing.
    [GeneratedRegex(@"[\p{L}][\p{L}']{4,}")]
    private static partial Regex TypoWordRegex();

    // Emoji and symbols at the start of a message.
    [GeneratedRegex(@"^(?:[\p{So}\p{Sk}\p{Cf}\p{Cn}]|[\uD800-\uDBFF][\uDC00-\uDFFF])+")]
    private static partial Regex LeadingSymbolRegex();

    // Fillers and interjections that set up a message.
    [GeneratedRegex(@"^(?:(?:yeah+|yep+|yup+|okay+|ok|kk|sure|so|oh+|ah+|um+|uh+|hm+|well|anyways?|plus|also|and|wow|omg|bruh|bro+|dang|ugh|honestly|literally|ngl|tbf|btw|hey|hello|hi+)\b[\p{P}\s]*)+", RegexOptions.IgnoreCase)]
    private static partial Regex LeadingDiscourseRegex();

    // Fillers and laughter trailing a message.
    [GeneratedRegex(@"(?:\s+(?:btw|ngl|tbh|fr|ig|lol+|lmao+|lmfao|rofl|haha+|hehe+|omg|wow|dang|ugh))+(?:[\p{P}\s]|[\uD800-\uDBFF][\uDC00-\uDFFF])*$", RegexOptions.IgnoreCase)]
    private static partial Regex TrailingDiscourseRegex();
}
