using System.Text.RegularExpressions;

namespace Beacon.Core;

public static partial class MemoryEligibilityGate
{
    /// <summary>True when an expression is a bounded first-person act/update,
    /// attached speaker work/status, or compound predicate rather than subjectless phrasing.</summary>
    internal static bool IsSpeakerOwnClause(string clause)
    {
        // Null, empty or whitespace-only input is rejected before normalization is attempted.
        if (string.IsNullOrWhiteSpace(clause)) return false;
        // The clause is trimmed after ForMatching so the start-anchored clause patterns line up
        // with its first word.
        string c = LocalRuleMemoryExtractionService.ForMatching(clause).Trim();
        return FirstPersonActivityClauseRegex().IsMatch(c)
            || SpeakerElidedClauseRegex().IsMatch(c);
    }
    /// <summary>
    /// This is true only when Evaluate, called with the false flag, reports the text as useful.
    /// </summary>
    public static bool HasPotential(string text) => Evaluate(text, false).IsUseful;

    public static bool IsFollowUpOccasion(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return false;
        // Leading filler is stripped after normalization so the patterns anchored with ^ see the
        // real head of the clause rather than the filler.
        string normalized = LeadingFillerRegex().Replace(LocalRuleMemoryExtractionService.Normalize(text), string.Empty).Trim();
        // This is computed once and shared by the bloodwork branch and the occasion check below.
        bool future = FutureTimeAnchorRegex().IsMatch(normalized);
        // A dated one-off blood test is a follow-up occasion unless it is only speculative.
        if (future && OneOffBloodworkRegex().IsMatch(normalized))
            return !SpeculativeFollowUpRegex().IsMatch(normalized);
        // A named third party's upcoming event is context about a person, not the
        // speaker's own dated occasion (third-party / non-speaker gate).
        if (ThirdPartyUpcomingEventRegex().IsMatch(normalized)) return false;
        // This rejects only when both paths fail. A future anchor paired with any of the four
        // occasion forms passes, and a valuable plan passes even with no future anchor.
        if (!(future && (FollowUpOccasionNominalRegex().IsMatch(normalized)
                          || AdditionalFollowUpOccasionNominalRegex().IsMatch(normalized)
                          || MedicalSemanticFrame.IsViewerUpcomingOccasion(normalized)
                          || UpcomingOccasionFrameRegex().IsMatch(normalized)))
            && !ValuablePlanRegex().IsMatch(normalized)) return false;
        // Even after passing the occasion checks, the text must still be useful under the general
        // evaluation. The same false flag is passed as in HasPotential.
        return Evaluate(normalized, false).IsUseful;
    }

    /// <summary>
    /// The pattern is anchored at the start, so only a leading hedge counts. "tomorrow i might get
    /// bloodwork" is not treated as speculative here.
    /// </summary>
    [GeneratedRegex(@"^\s*(?:i\s+)?(?:might|maybe|hopefully|thinking\s+about|possibly)\b", RegexOptions.IgnoreCase)]
    private static partial Regex SpeculativeFollowUpRegex();

    /// <summary>
    /// Each gap stops at sentence punctuation and is capped (100, 80, 60 characters), so the
    /// relative, the verb, the event and the time must all sit in one clause in that order.
    /// "tomorrow my sister has surgery" does not match, because the time word must come last.
    /// </summary>
    [GeneratedRegex(@"^\s*my\s+(?:friend|bestie|coworker|co[- ]?worker|colleague|roommate|housemate|neighbor|neighbour|boss|landlord|sister|brother|mom|mum|dad|mother|father|partner|girlfriend|boyfriend|cousin|aunt|uncle)\b[^.!?;]{0,100}\b(?:has|have|gets?|getting|is|are|starts?|begins?|goes?|going|takes?|taking|does|will)\b[^.!?;]{0,80}\b(?:appointment|interview|exam|test|x-?ray|xray|scan|surgery|operation|procedure|school|job|birthday|moving|move|vacation|trip|travel)\b[^.!?;]{0,60}\b(?:tomorrow|today|tonight|monday|tuesday|wednesday|thursday|friday|saturday|sunday|next\s+(?:week|month)|this\s+(?:week|month))\b", RegexOptions.IgnoreCase)]
    private static partial Regex ThirdPartyUpcomingEventRegex();

    // A valid eligible clause has explicit grammar linking the durable value to a self-described, shorthand, or related-person subject, plus at least two content words.
    private static bool HasConcreteSubject(string value)
    {
        // Any one of the four subject forms is enough to go on to the content-word count.
        if (!OpenSelfDescriptionRegex().IsMatch(value)
            && !PersonalShorthandRegex().IsMatch(value)
            && !NamedViewerRelationshipRegex().IsMatch(value)
            && !RelationshipShorthandRegex().IsMatch(value))
            return false;
        return HasContentWords(value);
    }

    /// <summary>
    /// Words are lowercased before the NonSubjectWords lookup, and single-letter words never count.
    /// At least two qualifying words are required.
    /// </summary>
    private static bool HasContentWords(string value) => WordRegex().Matches(value).Select(x => x.Value.ToLowerInvariant()).Where(x => x.Length > 1 && !NonSubjectWords.Contains(x)).ToList().Count >= 2;
    private static bool HasConcretePreferenceSubject(string value)
    {
        // With the preference language removed, a concrete non-filler word must remain as the subject of the preference.
        string withoutPreferenceLanguage = PreferenceLanguageRegex().Replace(value.ToLowerInvariant(), " ");
        // One remaining word longer than one letter is enough here, unlike the two required by
        // HasContentWords.
        return WordRegex().Matches(withoutPreferenceLanguage).Select(x => x.Value).Any(x => x.Length > 1 && !NonSubjectWords.Contains(x));
    }
    private static bool IsExpressivePreference(string value) => ExpressivePreferenceRegex().IsMatch(value);
    private static bool IsNegatedPreference(string value) => NegatedPreferenceRegex().IsMatch(value);

    /// <summary>
    /// Any role without its own arm, including values added later, is described as unresolved.
    /// </summary>
    public static string DescribeSubject(MemorySubjectRole role) => role switch
    {
        MemorySubjectRole.Viewer => "the viewer",
        MemorySubjectRole.ViewerRelationship => "a person explicitly related to the viewer",
        MemorySubjectRole.ImplicitViewer => "the viewer, stated in chat shorthand",
        _ => "an unresolved subject"
    };

    // A currently stated short-lived state or near-term situation (work, errands) in the current session.
    [GeneratedRegex(@"\b(?:gotta|have\s+to|need\s+to|work(?:ing)?|covering|taking|picking\s+up)\b[^.!?;]{0,70}\b(?:early\s+tomorrow|this\s+(?:saturday|sunday|weekend|week)|tonight|tomorrow|later|soon|right\s+now|rn)\b|\bpicking\s+up\b[^.!?;]{0,50}\b(?:for\s+someone|someone)\b", RegexOptions.IgnoreCase)]
    private static partial Regex BoundedSessionWorkOrErrandRegex();

    // Completed one-off chat history (got home, went shopping, watched something, called a doctor, picked up a meal).
    [GeneratedRegex(@"^\s*(?:i\s+)?(?:just\s+got\s+home|went\s+shopping|finally\s+watched\s+the\s+[^.!?;]+|called\s+(?:my\s+)?(?:doctor|dentist)|picked\s+up\s+(?:lunch|dinner))\b", RegexOptions.IgnoreCase)]
    private static partial Regex CompletedOneOffChatRegex();
    // A bare reaction to the active experience is one-off chat, not long-term self description.
    [GeneratedRegex(@"^\s*(?:i|we)\s+(?:like|love|hate|prefer|enjoy|dislike)\s+(?:(?:actually|honestly|literally)\s+|(?:this|that|it|them|those|here)(?:\s|$))", RegexOptions.IgnoreCase)]
    private static partial Regex ContextDependentPreferenceReactionRegex();

    /// <summary>
    /// This matches only "my appointment is" at the very start. The possessive profile-date pattern
    /// excludes this head separately.
    /// </summary>
    [GeneratedRegex(@"^\s*my\s+appointment\s+is\b", RegexOptions.IgnoreCase)]
    private static partial Regex GenericOneOffAppointmentRegex();

    /// <summary>
    /// The time word must follow "going out/away" within 40 characters, in the same clause.
    /// </summary>
    [GeneratedRegex(@"\bgoing\s+(?:out|away)\b[^.!?;]{0,40}\b(?:tomorrow|tonight|this\s+weekend|next\s+week)\b", RegexOptions.IgnoreCase)]
    private static partial Regex GoingOutNearTermRegex();

    // Hedged first-person opinion chat is similarly non-durable until asserted.
    [GeneratedRegex(@"^\s*(?:i|we)\s+(?:guess|think|kinda|kind\s+of|maybe)\s+(?:i\s+)?(?:like|love|hate|prefer|enjoy|dislike)\b", RegexOptions.IgnoreCase)]
    private static partial Regex HedgedPreferenceRegex();

    [GeneratedRegex(@"\b(?:head(?:ing)?\s+to\s+bed|go(?:ing)?\s+to\s+bed|go(?:ing)?\s+to\s+sleep|sleep(?:ing)?|crash(?:ing)?|turn\s+in)\b[^.!?;]{0,80}\b(?:now|tonight|tomorrow|early\s+(?:morning|start)|in\s+the\s+morning)\b", RegexOptions.IgnoreCase)]
    private static partial Regex NearTermSessionPlanRegex();

    // A dated one-off bloodwork test; periodic monitoring is matched separately.
    [GeneratedRegex(@"\b(?:got|have|had|get|getting)\s+(?:my\s+)?(?:bloodwork|blood\s+tests?)\b[^.!?;]{0,35}\b(?:today|this\s+morning|tomorrow|this\s+afternoon|this\s+week|friday|saturday|sunday)\b", RegexOptions.IgnoreCase)]
    private static partial Regex OneOffBloodworkRegex();

    // Acute third-person pet episode ("my dog/cat barked…, ate…")…
    [GeneratedRegex(@"^\s*my\s+(?:dog|cat|pet|puppy|kitten|hamster|bird|rabbit|bunny)\b[^.!?;]{0,60}\b(?:barked|ate|eating|slept|sleeping|knocked|ran|ran\s+away|is\s+sleeping|is\s+eating|woke|vomited|threw\s+up)\b", RegexOptions.IgnoreCase)]
    private static partial Regex PetOneOffEventRegex();

    /// <summary>
    /// Up to three words may sit between "picking" and "up", so "picking the kids up for someone"
    /// matches as well as "picking up someone".
    /// </summary>
    [GeneratedRegex(@"\bpicking(?:\s+\p{L}+){0,3}\s+up\b[^.!?;]{0,50}\b(?:for\s+someone|someone)\b", RegexOptions.IgnoreCase)]
    private static partial Regex PickingUpForSomeoneRegex();

    // …whereas a recurring role/context retains durable third-party identity.
    [GeneratedRegex(@"\b(?:i|we)\s+(?:get|gets|have|has|do|does|need)\s+(?:my\s+)?(?:bloodwork|blood\s+tests?)\b[^.!?;]{0,50}\bevery\s+(?:\d+|one|two|three|four|five|six|\w+)\s+(?:days?|weeks?|months?|years?)\b|\bmy\s+doctor\s+(?:wants|has)\s+(?:me\s+to\s+)?(?:(?:get|have|do)\s+)?(?:bloodwork|blood\s+tests?)\b[^.!?;]{0,50}\bevery\s+(?:\d+|one|two|three|four|five|six|\w+)\s+(?:days?|weeks?|months?|years?)\b", RegexOptions.IgnoreCase)]
    private static partial Regex RecurringMedicalContextRegex();

    /// <summary>
    /// The pattern is anchored at the start, so only an opening hedge marks the intent as
    /// speculative.
    /// </summary>
    [GeneratedRegex(@"^\s*(?:i\s+might|maybe\s+i(?:'ll|ll)|i\s+should\s+probably|i\s+want\s+to\s+maybe|thinking\s+about|hopefully\s+i)\b", RegexOptions.IgnoreCase)]
    private static partial Regex SpeculativeNearTermIntentRegex();

    /// <summary>
    /// Intensifiers may stack any number of times before the mood word, e.g. "i'm so really tired".
    /// The match must start the clause.
    /// </summary>
    [GeneratedRegex(@"^\s*(?:i\s+(?:was|am|feel|feeling)|im|i'm)\s+(?:(?:so|really|very|kinda|kind\s+of|like)\s+)*(?:tired|exhausted|sleepy|bored|hungry|cold|freezing|stressed|overwhelmed|sick|wiped)\b", RegexOptions.IgnoreCase)]
    private static partial Regex TemporaryMoodRegex();

    // A friend's or relative's dated medical occasion is third-party context, not the speaker's own follow-up.
    [GeneratedRegex(@"^\s*my\s+(?:friend|coworker|colleague|roommate|housemate|aunt|uncle|cousin|neighbor|neighbour|sister|brother|mom|mum|dad|mother|father|partner)\b[^.!?;]{0,100}\b(?:appointment|dentist|doctor|x-?ray|xray|surgery|operation|procedure|checkup)\b[^.!?;]{0,60}\b(?:tomorrow|today|tonight|friday|saturday|sunday|next\s+(?:week|month)|this\s+(?:week|month))\b", RegexOptions.IgnoreCase)]
    private static partial Regex ThirdPartyDatedOccasionRegex();

    // Detects a negated preference stance (do not/don't/doesn't/didn't like, never liked, can't stand, dislike) so "I do not like X" is not read as a positive preference.
    [GeneratedRegex(@"\b(?:do|does|did)\s+not\s+(?:like|love|enjoy|prefer)\b|\b(?:don['’]?t|doesn['’]?t|didn['’]?t)\s+(?:like|love|enjoy|prefer)\b|\bnever\s+liked\b|\b(?:can'?t|cannot)\s+stand\b|\bdislike[sd]?\b", RegexOptions.IgnoreCase)]
    private static partial Regex NegatedPreferenceRegex();

    /// <summary>
    /// The three readings are independent flags taken from the same text. Each pattern runs once.
    /// </summary>
    private static EstablishedContextReading ReadEstablishedContext(string value) => new(
        EstablishedTemporalEvidenceRegex().IsMatch(value),
        MeaningfulEstablishedContextRegex().IsMatch(value),
        TrivialSelfMaintenanceRoutineRegex().IsMatch(value));

    /// <summary>
    /// The first flag gathers every form of negation or discontinuation, including "used to", "no
    /// longer", "anymore" and ceased activities. The second gathers prospective and conditional
    /// framing.
    /// </summary>
    private static PredicateAspect ReadPredicateAspect(string value) => new(
        GrammaticalNegationGateRegex().IsMatch(value) || UsedToRegex().IsMatch(value)
        || NoLongerRegex().IsMatch(value) || AnymoreRegex().IsMatch(value)
        || CeasedActivityRegex().IsMatch(value),
        ProspectiveMarkerRegex().IsMatch(value) || ConditionalFrameGateRegex().IsMatch(value));

    /// <summary>
    /// A gerund or one of the listed activity words must follow the stop verb. "quit my job" is
    /// left to the career-transition pattern instead.
    /// </summary>
    [GeneratedRegex(@"\b(?:stopped?|quit|quitting|(?:gave|given)\s+up|(?:paused|pausing)|cease[sd]?|ceasing)\s+(?:\p{L}+ing|doing|playing|going|working|volunteering|coaching|training|teaching|helping)\b", RegexOptions.IgnoreCase)]
    private static partial Regex CeasedActivityRegex();

    // A durable origin/identity fact: who raised the speaker, where they grew up, or the loss of a close relative.
    [GeneratedRegex(@"^(?:(?:i\s+|we\s+)?(?:was|were)\s+)?raised\s+by\b|^grew\s+up\s+in\b|^grew\s+up\b|^spent\s+[\p{L}\s]{1,25}?(?:childhood|early\s+years|upbringing)\s+(?:being\s+)?raised\s+by\b|^for\s+(?:most|all|much)\s+of\s+(?:my|our)\s+childhood\b[^.!?]{0,20}\braised\s+by\b|^growing\s+up\b[^.!?]{0,60}?\braised\s+me\b|\bmy\s+(?:mom|mum|dad|mother|father|grandma|grandpa|grandmother|grandfather|aunt|uncle|parents|grandparents|sister|brother)(?:\s+and\s+(?:my\s+)?(?:mom|mum|dad|mother|father|grandma|grandpa|grandmother|grandfather|aunt|uncle))?(?:\s+\p{L}+ly|\s+pretty\s+much)?\s+raised\s+me\b|\blost\s+my\s+(?:mom|mum|dad|mother|father|grandma|grandpa|grandmother|grandfather|sister|brother|wife|husband|partner)\b|^\s*(?:my|our)\s+(?:mom|mum|dad|mother|father|grandma|grandpa|grandmother|grandfather|sister|brother|wife|husband|partner)\b[^.!?;]{0,45}\b(?:passed\s+(?:away|on)|died|passed(?!\s+(?:the|a|an|his|her|their|my|our)\b))\b|\b(?:i|we)\s+grew\s+up\s+in\b", RegexOptions.IgnoreCase)]
    private static partial Regex EnduringBiographicalOriginRegex();

    // A possessed birthday/anniversary that is coming up.
    [GeneratedRegex(@"\b(?:my|our)\s+(?:birthday|bday|anniversary)\s+(?:is|are|will\s+be)\s+coming\s+up\b", RegexOptions.IgnoreCase)]
    private static partial Regex PossessedProfileDateComingUpRegex();

    // A first-person profile occasion (my birthday/bday/anniversary is May 4) is durable identity context. Requires the clean "my birthday/anniversary is" head so an ordinary "my appointment is tomorrow" does not match.
    [GeneratedRegex(@"\bmy\s+(?:birthday|bday|anniversary)\s+(?:is|will\s+be)\b", RegexOptions.IgnoreCase)]
    private static partial Regex PossessedProfileDateRegex();

    /// <summary>
    /// This takes three to nine letters, an optional dot, then a one- or two-digit day with an
    /// optional ordinal. "May 4", "Sept. 21st" and "Wednesday 5" all match.
    /// </summary>
    [GeneratedRegex(@"\b\p{L}{3,9}\.?\s+\d{1,2}(?:st|nd|rd|th)?\b", RegexOptions.IgnoreCase)]
    private static partial Regex ProfileDatePayloadRegex();

    // A causal clause naming a bodily or recurring condition ("because my stomach hurts", "because it makes me sick").
    [GeneratedRegex(@"\bbecause\s+(?:my|his|her|their|our)\s+(?:\p{L}[\p{L}'-]*\s+){0,2}(?:gets?|needs?|feels?|looks?|sounds?|is|are|has|have|hurts?|aches?|upsets?\s+(?:my|his|her|their|our)\s+stomach|bothers?\s+me|irritates?\s+me|aggravates?\s+(?:it|me)|triggers?\s+(?:a\s+reaction|me)|messes?\s+with\s+me|breaks?\s+me\s+out|makes?\s+me\s+(?:(?:\p{L}+ly|so|pretty|quite|really|very)\s+)?(?:sick|ill|nauseous|nauseated|break\s+out|feel\s+(?:sick|awful|terrible|ill)))\b|\bbecause\s+(?:it|that|this|they)\s+(?:hurts?|aches?|upsets?\s+(?:my|his|her|their|our)\s+stomach|bothers?\s+me|irritates?\s+me|aggravates?\s+(?:it|me)|triggers?\s+(?:a\s+reaction|me)|messes?\s+with\s+me|breaks?\s+me\s+out|makes?\s+me\s+(?:(?:\p{L}+ly|so|pretty|quite|really|very)\s+)?(?:sick|ill|nauseous|nauseated|break\s+out|feel\s+(?:sick|awful|terrible|ill)))\b", RegexOptions.IgnoreCase)]
    private static partial Regex DurableCausalConditionRegex();

    // An ongoing inability ("haven't been able to sleep").
    [GeneratedRegex(@"\b(?:haven'?t|hasn'?t)\s+been\s+able\s+to\s+\p{L}[\p{L}'-]*\b", RegexOptions.IgnoreCase)]
    private static partial Regex ModalInabilityRegex();

    // A clause ending in a bare "since" ("ever since").
    [GeneratedRegex(@"\bsince\s*[.!?]?\s*$", RegexOptions.IgnoreCase)]
    private static partial Regex DanglingSinceAnchorRegex();

    // An ongoing inability backed by established duration or a trailing "since".
    private static bool IsEnduringLastingAvoidance(string signal)
        => ModalInabilityRegex().IsMatch(signal)
            && (EstablishedTemporalEvidenceRegex().IsMatch(signal) || DanglingSinceAnchorRegex().IsMatch(signal));

    // Self-taught/learned skill: a discipline the subject learned by taking up the practice.
    // The durable predicate is the still-continuing practice, not the completed learning event.
    [GeneratedRegex(@"\b(?:taught\s+(?:myself|ourselves)|self[-\s]?taught|learned|learnt|picked\s+up|figured\s+out)\b", RegexOptions.IgnoreCase)]
    private static partial Regex LearnedSkillFrameRegex();

    /// <summary>
    /// A letter must follow the marker, so a trailing bare "still" does not count as continuation.
    /// </summary>
    [GeneratedRegex(@"\b(?:still|to\s+this\s+day|even\s+now|nowadays)\s+\p{L}", RegexOptions.IgnoreCase)]
    private static partial Regex StillContinuesRegex();

    private static bool IsEnduringLearnedSkill(string signal)
        => LearnedSkillFrameRegex().IsMatch(signal) && StillContinuesRegex().IsMatch(signal);

    // Family structure/role: an explicit birth-order position plus a dependent role predicate. Only an explicit position marker, never a bare relative-role word.
    [GeneratedRegex(@"\b(?:oldest|eldest|youngest|middle)\s+(?:child|kid|of|sibling)", RegexOptions.IgnoreCase)]
    private static partial Regex FamilyPositionRegex();

    // Others call on, turn to, or rely on the speaker.
    [GeneratedRegex(@"\b(?:person|one)\s+(?:everybody|everyone|people)\s+(?:\p{L}+\s+){0,2}?(?:calls?|comes?\s+to|turns?\s+to|relies?\s+on|leans?\s+on)\b|\b(?:everybody|everyone|people)\s+(?:\p{L}+\s+){0,2}?(?:calls?|comes?\s+to|turns?\s+to|relies?\s+on|leans?\s+on)\s+me\b|\bpeople\s+(?:always\s+)?(?:come\s+to|turn\s+to|rely\s+on|lean\s+on)\s+me\b", RegexOptions.IgnoreCase)]
    private static partial Regex ReliedOnPredicateRegex();

    /// <summary>
    /// A birth-order position alone is not enough. The relied-on predicate must also appear
    /// anywhere in the same text.
    /// </summary>
    private static bool IsDurableFamilyRole(string signal)
        => FamilyPositionRegex().IsMatch(signal) && ReliedOnPredicateRegex().IsMatch(signal);

    // A belief/report ("my dad told me / my friend thinks / my mom reckons") is a report, not the speaker's own current affirmation.
    [GeneratedRegex(@"\b(?:my\s+(?:mom|mum|dad|mother|father|sister|brother|wife|husband|partner|girlfriend|boyfriend|son|daughter|kid|friend|bestie|roommate|housemate|fiance|fiancee|cousin)\s+(?:said|says|told|thinks|believes|reckons|asked|suggested|suggests|recommended|recommends|wants\s+me\s+to))\b", RegexOptions.IgnoreCase)]
    private static partial Regex ReportedSpeechGateRegex();

    // Grammatical negation/absence of the held/continued state. Expanded beyond do/don't/doesn't / never/cannot so the first-person exclusion also holds for did not / could not / won't / wouldn't.
    [GeneratedRegex(@"\b(?:(?:do|does|did)\s+not|don['’]?t|doesn['’]?t|didn['’]?t|(?:am|is|are|was|were)\s+not|(?:i['’]?m|we['’]re)\s+not|isn['’]?t|aren['’]?t|wasn['’]?t|weren['’]?t|haven['’]?t|hasn['’]?t|hadn['’]?t|can['’]?t\s+(?!stand\b)|cannot\s+(?!stand\b)|won['’]?t|wouldn['’]?t|couldn['’]?t|shouldn['’]?t|never|not\s+(?:going|planning|working|living|studying|having|owning)|no\s+longer)\b", RegexOptions.IgnoreCase)]
    private static partial Regex GrammaticalNegationGateRegex();

    // A condition (if I / if we / if they) names an alternative, not the speaker's present state.
    [GeneratedRegex(@"\b(?:if\s+i|if\s+we|if\s+they|if\s+that|hypothetically|in\s+theory|suppose\s+i)\b", RegexOptions.IgnoreCase)]
    private static partial Regex ConditionalFrameGateRegex();

    private static bool IsMeaningfulContextualLifeChange(string value)
    {
        // A life-change verb and a narrative link are both required before either the family or
        // the venture reading is considered.
        if (!LifeChangeActionRegex().IsMatch(value) || !NarrativeContextLinkRegex().IsMatch(value)) return false;
        // A family household/responsibility change is durable family context, but an ordinary relative life event alone stays excluded.
        bool family = FamilyContextRegex().IsMatch(value) && (LifeStructureRegex().IsMatch(value) || ResponsibilityContextRegex().IsMatch(value));
        // A venture/changeover lasting a long time through an effortful process is a contextual life-change.
        bool venture = VentureContextRegex().IsMatch(value)
               && LongDurationRegex().IsMatch(value)
               && LongEffortRegex().IsMatch(value);
        // Either reading is sufficient. A venture needs all three of context, long duration and
        // long effort.
        return family || venture;
    }

    /// <summary>
    /// This delegates entirely to the pet frame's identity-syntax check.
    /// </summary>
    private static bool HasImplicitPetIdentity(string value)
        => PetSemanticFrame.HasIdentitySyntax(value);

    /// <summary>
    /// This makes the same single call as HasImplicitPetIdentity.
    /// </summary>
    private static bool IsAssertedPetIdentity(string value)
        => PetSemanticFrame.HasIdentitySyntax(value);

    // A career transition (laid off, fired, lost or quit a job, unemployed, job hunting).
    [GeneratedRegex(@"\b(?:laid\s+off|fired|let\s+go|terminated)\b|\b(?:lost|quit|left|walked\s+away\s+from)\s+(?:my|our|the|a|an)\s+[^.!?;]{0,45}\b(?:job|work|career|role|position|employment)\b|\b(?:am\s+|are\s+|currently\s+)?unemployed\b|\bjob\s+hunting\b", RegexOptions.IgnoreCase)]
    private static partial Regex CareerTransitionFrameRegex();

    // A job loss described as a quoted/reported statement ("my cousin said she got laid off") is a report, excluded from durable life-change.
    [GeneratedRegex(@"\b(?:quoted|quote|said|says|told|thinks|believes|heard)\b.{0,40}\b(?:laid\s+off|fired|unemployed|quit\s+(?:my|his|her|their)?\s*job)\b", RegexOptions.IgnoreCase)]
    private static partial Regex QuotedSpeechRegex();
}
