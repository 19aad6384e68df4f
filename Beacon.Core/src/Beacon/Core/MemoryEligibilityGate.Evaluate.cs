/*
 * Decides whether one chat statement is worth keeping as lasting memory about the viewer,
 * returning either a rejection with a reason or an acceptance with a subject role, two decimal
 * scores and a summary. Evaluate reads the statement in several forms: a matching form and a
 * canonical spelling of the raw text, a canonical form of the interpreted assertion, and a core
 * that has filler removed. A long run of rejections comes first, in fixed order, so the first rule
 * that fires supplies the reason. It then derives many boolean signals from regexes and
 * semantic-frame helpers and combines them into gates. Further rejections follow for third
 * parties, negation, prospective plans and one-off chores. Finally the first scoring branch whose
 * conditions hold sets the scores.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Beacon.Core;

public static partial class MemoryEligibilityGate
{
    /// <summary>
    /// Returns at the first rule that fires, and every path ends in either a Reject result or one
    /// accepted decision. usesRecentContext widens acceptance: it enables the completed-fact plan
    /// signal, switches off the recent-acquisition rejection, and lowers the assistant score in
    /// three scoring branches.
    /// </summary>
    public static MemoryEligibilityDecision Evaluate(string text, bool usesRecentContext = false)
    {
        // Blank or null input is rejected before any reader is called, so every later helper
        // receives non-empty text.
        if (string.IsNullOrWhiteSpace(text))
        {
            return Reject("No statement was present.");
        }

        // Four readings are used below. matching and canonicalMatching come from the raw text, and
        // canonicalMatching feeds only the two figurative checks. canonical comes from the
        // interpreted assertion, and core is later derived from canonical. Moving a check to
        // another variable changes which wording it sees.
        var proposition = MemoryPropositionInterpreter.Read(text);
        var matching = LocalRuleMemoryExtractionService.ForMatching(text).Trim();
        var canonicalMatching = LocalRuleMemoryExtractionService.CanonicalSpelling(text).Trim();
        // Only a reliable assertion continues, and the interpreter's own reason becomes the
        // rejection reason, so the message shown depends on MemoryPropositionInterpreter.
        if (!proposition.IsReliableAssertion)
        {
            return Reject(proposition.Reason);
        }

        // Tested on the interpreted assertion, not on the raw text. A match lets an unresolved
        // reference through here. Later it also blocks standingPossession and elidedPossession and
        // exempts the statement from the negation rejection.
        var independentDependentCount = IndependentDependentCountRegex().IsMatch(proposition.Assertion);
        if (proposition.HasUnresolvedReference && !independentDependentCount)
        {
            return Reject("The current proposition still depends on an unresolved person, place, or object.");
        }

        // True only when AnymoreRegex or NoLongerRegex matches and a current replacement state
        // appears somewhere in matching. For example, "i work at the library now" fits the second
        // pattern because "at the library " stays within the 40-character gap before "now". The
        // third pattern needs "now" within 30 characters after a have/got/own clause.
        var stablePersonalCessation =
            (AnymoreRegex().IsMatch(matching) || NoLongerRegex().IsMatch(matching)) &&
            (
                Regex.IsMatch(matching, @"\b(?:im|i'?m|i\s+am)\s+(?:at|in)\s+\p{L}", RegexOptions.IgnoreCase) ||
                Regex.IsMatch(matching, @"\b(?:i|we)\s+(?:work|works|live|lives|study|studies|play|plays|volunteer|coach)s?\b[^.!?;]{0,40}?\bnow\b", RegexOptions.IgnoreCase) ||
                Regex.IsMatch(matching, @"\b(?:(?:i|we)\s+(?:have|has|got|own)|(?:i|we)['’]?ve(?:\s+got)?)\b[^.!?;]{0,30}\bnow\b", RegexOptions.IgnoreCase));
        // Feeds only durableViewerFact and durableFactGate; it exempts nothing from a rejection.
        var impersonalElapsedAbsence = ImpersonalElapsedSpanRegex().IsMatch(matching);
        // && binds tighter than ||, so this reads as a stated condition, or a relationship change,
        // or (a cessation verb and an elapsed-span-ago phrase in digits or words). A cessation
        // verb alone does not count.
        var reportedPersonalChange =
            StatedPersonalConditionRegex().IsMatch(matching) ||
            RelationshipStatusChangeRegex().IsMatch(matching) ||
            CessationVerbRegex().IsMatch(matching) &&
            (ElapsedSpanAgoRegex().IsMatch(matching) || SpelledElapsedSpanAgoRegex().IsMatch(matching));

        // A weak negative survives only if it carries a cessation with a current replacement or a
        // reported personal change. Every other denial stops here, before the length and form
        // checks.
        if (proposition.IsWeakNegative &&
            !stablePersonalCessation &&
            !reportedPersonalChange)
        {
            return Reject("A denial or abandoned hypothetical does not by itself have future conversational value.");
        }

        // Length is measured on the interpreted assertion after ForMatching, so filler the
        // interpreter dropped does not count. For example, a canonical of "ok" (2 characters) is
        // rejected, while "i ski" (5 characters) continues.
        var canonical = LocalRuleMemoryExtractionService.ForMatching(proposition.Assertion);
        if (canonical.Length < 4)
        {
            return Reject("Too little meaning to reuse later.");
        }

        // From here a series of form checks runs on canonical. The first match decides the reason,
        // so reordering them changes the reported reason even when the result is still a
        // rejection.
        if (QuestionRegex().IsMatch(canonical))
        {
            return Reject("A question does not assert a viewer fact.");
        }

        if (CommandRegex().IsMatch(canonical))
        {
            return Reject("A command or instruction is not viewer context.");
        }

        if (PureReactionRegex().IsMatch(canonical))
        {
            return Reject("A reaction is not reusable viewer context.");
        }

        // Anchored at both ends, so only a whole statement such as "i really loved this stream" is
        // rejected here. "i loved this stream and the music" does not match, because text follows
        // the session noun.
        if (Regex.IsMatch(
            canonical,
            @"^(?:i|we)\s+(?:really\s+)?(?:liked|loved|enjoyed)\s+(?:this|that|the|your)\s+(?:stream|live|match|round|session)\s*[.!]?\s*$",
            RegexOptions.IgnoreCase))
        {
            return Reject("A reaction to this interaction is not a standing preference.");
        }

        // Read from matching rather than canonical. When true, it exempts the statement from the
        // transient-state rejection and from the present-location-today rejection below.
        var durableProfessionalTransition = CareerSemanticFrame.IsViewerTransition(matching);
        // A fitness progress milestone also escapes this rejection, so transient wording that
        // reports progress carries on to later rules.
        if (TransientStateRegex().IsMatch(canonical) &&
            !FitnessProgressMilestoneRegex().IsMatch(canonical) &&
            !durableProfessionalTransition)
        {
            return Reject("A temporary state from the current conversation is not a memory.");
        }

        // "i'm at the beach today" matches: the word boundary before the apostrophe lets "'m"
        // count as the verb, "the beach " fits the 45-character gap, and "today" closes the match.
        // "im at the beach today" does not match, because no word boundary falls between "i" and
        // "m".
        if (Regex.IsMatch(
                canonical,
                @"\b(?:am|is|are|was|were|['’]?m|['’]?s|['’]?re)\s+(?:just\s+|currently\s+|still\s+)?(?:at|in|near|over\s+at|visiting|staying|out\s+at)\b[^.!?;]{0,45}\b(?:today|tonight|this\s+(?:morning|afternoon|evening|week|weekend))\b",
                RegexOptions.IgnoreCase) &&
            !durableProfessionalTransition)
        {
            return Reject("A temporary situation of the moment is not durable viewer context.");
        }

        if (TransientRespiteRegex().IsMatch(canonical))
        {
            return Reject("A break from an activity is a temporary pause, not durable viewer context.");
        }

        // Figurative wording is tested on both raw readings here and again on core after filler
        // removal. Either spelling can trigger the rejection.
        if (FigurativeLanguageGuard.IsFigurative(matching) || FigurativeLanguageGuard.IsFigurative(canonicalMatching))
        {
            return Reject("The wording is figurative or hyperbolic rather than a reliable personal fact.");
        }

        // Because the check is nested, a durable intent only avoids this one rejection. The
        // statement must still pass every later rule and earn a scoring branch.
        if (TechnicalOrGameplayRegex().IsMatch(matching) || CurrentArtifactRegex().IsMatch(matching))
        {
            if (!DurableIntentRegex().IsMatch(canonical))
            {
                return Reject("This describes the current stream, game, or technical setup rather than the viewer.");
            }
        }

        if (ContextBoundEvaluationRegex().IsMatch(matching))
        {
            return Reject("An evaluation of the current conversation or situation has no durable viewer subject.");
        }

        if (TransientQuantityRegex().IsMatch(canonical))
        {
            return Reject("A changing score, balance, count, or other session quantity has no future conversational value.");
        }

        // && binds tighter than ||. The value is true for either a reported-instruction phrase
        // plus a frequency word anywhere in matching, or the anchored "my X wants me to ... every
        // ..." pattern. For example, "my doctor wants me to get bloodwork every year" contains
        // "wants me to" and "every ", so it is true.
        var explicitIndependentRoutine =
            (matching.Contains("wants me to", StringComparison.OrdinalIgnoreCase) ||
             matching.Contains("advises me to", StringComparison.OrdinalIgnoreCase) ||
             matching.Contains("requires me to", StringComparison.OrdinalIgnoreCase)) &&
            (
                matching.Contains("every ", StringComparison.OrdinalIgnoreCase) ||
                matching.Contains("each ", StringComparison.OrdinalIgnoreCase) ||
                matching.Contains("weekly", StringComparison.OrdinalIgnoreCase) ||
                matching.Contains("monthly", StringComparison.OrdinalIgnoreCase) ||
                matching.Contains("quarterly", StringComparison.OrdinalIgnoreCase)) ||
            Regex.IsMatch(
                matching,
                @"^\s*my\s+\p{L}+\s+(?:wants?|tells?|advises?|requires?)\s+(?:me|us)\s+to\s+[^.!?;]{1,90}\b(?:every|each|weekly|monthly|quarterly|twice\s+a\s+(?:year|month|week))\b",
                RegexOptions.IgnoreCase);

        // Reported speech is rejected unless it describes a recurring instruction as in
        // explicitIndependentRoutine, which also counts later as an established viewer fact.
        if (ReportedSpeechRegex().IsMatch(canonical) && !explicitIndependentRoutine)
        {
            return Reject("Something a related person said is not itself a fact about the viewer or that relationship.");
        }

        // A statement about a third party continues only when either named-person regex also
        // matches, so the person is tied to the viewer.
        if (AmbiguousThirdPartyRegex().IsMatch(canonical) &&
            !NamedViewerRelationshipRegex().IsMatch(canonical) &&
            !NamedViewerDependentRegex().IsMatch(canonical))
        {
            return Reject("The statement is about an unidentified third party, so attribution is unsafe.");
        }

        if (DeicticOpinionRegex().IsMatch(canonical))
        {
            return Reject("The subject only makes sense inside the current conversation.");
        }

        if (ContextDependentPreferenceReactionRegex().IsMatch(canonical))
        {
            return Reject("A conversational reaction is not a sufficiently self-contained durable preference.");
        }

        if (NearTermSessionPlanRegex().IsMatch(canonical))
        {
            return Reject("A bounded near-term or session plan is not durable viewer context.");
        }

        if (OneOffBloodworkRegex().IsMatch(canonical))
        {
            return Reject("A one-off near-term medical task is not durable viewer context.");
        }

        // By precedence this groups as (bounded session work and not an education state), or
        // picking up for someone, or going out soon. An education state exempts only the first
        // pattern; the other two reject regardless.
        if (BoundedSessionWorkOrErrandRegex().IsMatch(canonical) &&
            !EducationSemanticFrame.IsViewerState(canonical) ||
            PickingUpForSomeoneRegex().IsMatch(canonical) ||
            GoingOutNearTermRegex().IsMatch(canonical))
        {
            return Reject("A one-off session task or errand is not durable viewer context.");
        }

        if (ThirdPartyDatedOccasionRegex().IsMatch(canonical))
        {
            return Reject("A related person's dated occasion is not viewer context.");
        }

        if (HedgedPreferenceRegex().IsMatch(canonical))
        {
            return Reject("A hedged conversational reaction is not a durable preference.");
        }

        if (SpeculativeNearTermIntentRegex().IsMatch(canonical))
        {
            return Reject("A speculative or near-term intention is not established viewer context.");
        }

        // The exemption looks at the raw text through MemorySemanticIntegrity, not at canonical,
        // so wording outside the interpreted assertion can keep an appointment.
        if (GenericOneOffAppointmentRegex().IsMatch(canonical) &&
            !MemorySemanticIntegrity.RequiresWholeUtterance(text))
        {
            return Reject("An undifferentiated one-off appointment is not durable viewer context.");
        }

        // A pet event is kept when HasImplicitPetIdentity finds the pet identified. The same
        // helper later sets sharedPet.
        if (PetOneOffEventRegex().IsMatch(canonical) && !HasImplicitPetIdentity(canonical))
        {
            return Reject("A pet's one-off session event is not durable viewer context.");
        }

        if (CompletedOneOffChatRegex().IsMatch(canonical))
        {
            return Reject("A completed one-off chat event is not durable viewer context.");
        }

        if (TemporaryMoodRegex().IsMatch(canonical))
        {
            return Reject("A temporary mood or bodily state is not durable viewer context.");
        }

        if (JokeOnlyRegex().IsMatch(canonical))
        {
            return Reject("The wording is a joke or exaggeration, not a reliable fact.");
        }

        if (VagueObligationRegex().IsMatch(canonical))
        {
            return Reject("An obligation to do something unnamed is not durable viewer context.");
        }

        // core is canonical with leading filler removed. All remaining signals and rejections use
        // core, and matching is consulted only where a signal needs the full raw wording.
        var core = LeadingFillerRegex().Replace(canonical, string.Empty).Trim();
        // Runs the figurative test again on core, whose filler prefix is gone, and reports its own
        // reason wording.
        if (FigurativeLanguageGuard.IsFigurative(core) || FigurativeLanguageGuard.IsFigurative(canonicalMatching))
        {
            return Reject("The statement uses obvious hyperbole or personification rather than a literal viewer fact.");
        }

        // The three pet-frame checks run in order: third-party ownership, then speculative age,
        // then transient activity. Each rejects with its own reason.
        if (PetSemanticFrame.IsThirdPartyOwnedPet(core))
        {
            return Reject("The pet belongs to a third party, not the viewer.");
        }

        if (PetSemanticFrame.IsSpeculativeAge(core))
        {
            return Reject("A speculative pet age is not an established viewer fact.");
        }

        if (PetSemanticFrame.IsTransientActivity(core))
        {
            return Reject("A temporary pet activity is not a durable pet identity or relationship fact.");
        }

        // These two signals are read before the leading-token strip below, so they see core with
        // that token still present. Every signal after the strip sees the shortened text.
        var countedPetOwnership = PetSemanticFrame.HasCountedOwnership(core);
        var stablePersonalFact = StablePersonalFactRegex().IsMatch(core);
        // If the first word has three or more characters and consists only of the lowercase
        // letters b, o and r, it is dropped. For example, "brooo i have two dogs" has its first
        // space at index 5 and becomes "i have two dogs". With no space, IndexOf returns -1 and
        // nothing changes. The character test is case-sensitive.
        var leadingSlotIndex = core.IndexOf(' ');
        if (leadingSlotIndex >= 3 && core[..leadingSlotIndex].All(character => character is 'b' or 'o' or 'r'))
        {
            core = core[(leadingSlotIndex + 1)..].TrimStart();
        }

        // ReadEstablishedContext supplies three facts. Trivial self-maintenance causes an
        // immediate rejection, and HasTemporalEvidence together with HasMeaningfulContext opens
        // one late scoring branch.
        var establishedContext = ReadEstablishedContext(core);
        if (establishedContext.IsTrivialSelfMaintenance)
        {
            return Reject("A routine of ordinary self-maintenance has no durable conversational value.");
        }

        // predicateAspect carries IsProspective and IsNegatedOrCeased. These gate destinationPlan,
        // the negation rejection and the prospective-plan rejection further down.
        var predicateAspect = ReadPredicateAspect(core);
        var boundViewerFact = ViewerBoundFactRegex().IsMatch(core);
        // True when matching begins with "i do", "i work(s)", "im a" or "i'm a" (e.g. "i'm a
        // nurse"), or when it says "got hired" with no third-party career subject. The regex is
        // anchored at the start, so "my sister works ..." does not qualify.
        var actionableViewerCareerFact =
            Regex.IsMatch(matching, @"^i\s+(?:do|work|works)\b|^(?:im|i'm)\s+a\b", RegexOptions.IgnoreCase) ||
            (
                matching.Contains("got hired", StringComparison.OrdinalIgnoreCase) &&
                !CareerSemanticFrame.HasThirdPartyCareerSubject(matching));
        // Plain substring tests on matching. This flag later keeps such statements out of the
        // negation rejection, which they would otherwise hit.
        var viewerPartnershipClosed =
            matching.Contains("we aren't together", StringComparison.OrdinalIgnoreCase) ||
            matching.Contains("we are not together", StringComparison.OrdinalIgnoreCase);
        var vehicleOwnership = VehicleSemanticFrame.IsCountedOwnership(matching);
        // Each noun is searched with a leading space, so it must follow another word: "i have 3
        // nieces" qualifies, but a core starting with "siblings" does not. Only the plural forms
        // are listed.
        var largeFamily =
            core.Contains(" nieces", StringComparison.OrdinalIgnoreCase) ||
            core.Contains(" nephews", StringComparison.OrdinalIgnoreCase) ||
            core.Contains(" siblings", StringComparison.OrdinalIgnoreCase);
        // Tested on core after the filler and the leading token are removed. Besides counting as
        // durable, a habitual qualifier paired with relationshipOwnedSubject later causes a
        // third-party rejection.
        var habitualQualifier =
            core.StartsWith("usually ", StringComparison.OrdinalIgnoreCase) ||
            core.StartsWith("often ", StringComparison.OrdinalIgnoreCase) ||
            core.StartsWith("normally ", StringComparison.OrdinalIgnoreCase);
        var viewerScheduleState = ViewerScheduleStateRegex().IsMatch(core);
        var durableCareerSemanticRole = CareerSemanticFrame.IsViewerTransition(core);
        // Category returns a nullable category. Any value makes the statement an established
        // viewer fact and reaches a scoring branch of its own. A Health value also exempts the
        // statement from the negation rejection.
        var viewerStandingContext = ViewerStandingContextFrame.Category(core);
        var viewerCredential = CareerSemanticFrame.IsViewerCredential(core);
        var durableAnimalCare = AnimalCareSemanticFrame.IsViewerPractice(core);
        var ongoingPersonalObsession = ViewerActivitySemanticFrame.IsOngoingPersonalObsession(core);
        var recurringTreatment = MedicalSemanticFrame.IsViewerRecurringTreatment(core);
        // Read from matching, not core, so it sees the unstripped wording.
        // viewerControlledOccasion below makes the same call on the same text.
        var viewerControlledUpcomingOccasion = MedicalSemanticFrame.IsViewerUpcomingOccasion(matching);
        var viewerProgramState = ViewerOwnedProgramStateRegex().IsMatch(core);
        var viewerFamilyTransition =
            FamilySemanticFrame.IsViewerTransition(core) ||
            FamilySemanticFrame.IsViewerPartnerTransition(core);
        var closeRelativeLifeEvent = CloseRelativeLifeEventFrame.IsRelationshipLifeEvent(core);
        var viewerEducationState = EducationSemanticFrame.IsViewerState(core);
        var viewerRelationshipMilestone = ViewerRelationshipMilestoneFrame.IsViewerFact(core);
        var viewerHomeAcquisition = ViewerHomeAcquisitionRegex().IsMatch(core);
        var viewerRelationshipStatus =
            ViewerRelationshipStatusRegex().IsMatch(core) ||
            RelationshipStatusChangeRegex().IsMatch(core);
        // For the inline pattern, "we rent a small apartment" matches as subject "we", verb
        // "rent", article "a", one modifier "small" and housing noun "apartment". Up to three
        // modifiers may sit between the article and the noun.
        var viewerLivingArrangement =
            ViewerLivingArrangementRegex().IsMatch(core) ||
            Regex.IsMatch(
                core,
                @"^(?:we(?:['’]?re)?|i(?:['’]?m)?|im)?\s*(?:rent|rents|renting|rented|lease|leasing|leased)\s+(?:a|an|the|out)\s+(?:[\p{L}][\p{L}'-]*\s+){0,3}?(?:apartment|apartments|studio|studios|house|houses|home|homes|place|places|room|rooms|condo|condos|flat|flats|duplex|loft|lofts|cabin|unit|units|townhouse|farmhouse)\b",
                RegexOptions.IgnoreCase);
        // "i have been playing guitar for ten years" matches: "playing guitar" fills the word run,
        // which allows at most nine words, and " for " follows. The pattern uses literal spaces
        // and ASCII letters only, so tabs or accented letters stop the match.
        var viewerDurationOwnership = Regex.IsMatch(
            core,
            @"^i[ ]+have[ ]+(?:been[ ]+)?[A-Za-z][A-Za-z'-]*(?:[ ]+[A-Za-z][A-Za-z'-]*){0,8}[ ]+(?:for|since|every|each)[ ]",
            RegexOptions.IgnoreCase);
        // The stricter of the two fact unions. It alone selects the Viewer subject role and raises
        // the preference scores. durableViewerFact below contains all of it plus looser signals.
        var establishedViewerFact =
            viewerStandingContext.HasValue ||
            RecurringMedicalContextRegex().IsMatch(core) ||
            ViewerAttributionRegex().IsMatch(core) ||
            boundViewerFact ||
            viewerDurationOwnership ||
            explicitIndependentRoutine ||
            actionableViewerCareerFact ||
            viewerPartnershipClosed ||
            vehicleOwnership ||
            stablePersonalFact ||
            viewerCredential ||
            durableAnimalCare ||
            recurringTreatment ||
            viewerControlledUpcomingOccasion ||
            ongoingPersonalObsession ||
            viewerEducationState ||
            viewerRelationshipMilestone ||
            viewerHomeAcquisition ||
            AgeFactRegex().IsMatch(core);

        var elidedViewerActivityClause = ElidedViewerActivityClauseRegex().IsMatch(core);
        var speakerElidedClause = SpeakerElidedClauseRegex().IsMatch(core);
        var enduringBiographicalOrigin = EnduringBiographicalOriginRegex().IsMatch(core);
        // Needs a ceased activity, then "and" or "but" followed later in the same sentence by
        // "now". The gap after the connective has no length limit up to the next . ! ? or ;.
        var ceasedActivityWithReplacement =
            CeasedActivityRegex().IsMatch(core) &&
            Regex.IsMatch(core, @"\b(?:and|but)\b[^.!?;]*\bnow\b", RegexOptions.IgnoreCase);
        var durableCausalCondition = DurableCausalConditionRegex().IsMatch(core);
        var enduringLastingAvoidance = IsEnduringLastingAvoidance(core);
        var enduringLearnedSkill = IsEnduringLearnedSkill(core);
        // A stated condition counts unless core also denies owning a counted or determined object.
        // For example, "i don't have a car" is excluded by the determiner "a". "i don't have time"
        // is not excluded, because no determiner follows.
        var durableViewerCondition =
            !Regex.IsMatch(
                core,
                @"\b(?:do(?:es)?\s+not|don['’]?t|dont)\s+(?:have|own|got)\s+(?:(?:a|an|the|any|this|that|some|my|our|his|her|their|one|two|three|four|five|six|seven|eight|nine|ten)\s+)",
                RegexOptions.IgnoreCase) &&
            StatedPersonalConditionRegex().IsMatch(core);
        var simpleActivityIdentity = SimpleActivityIdentityRegex().IsMatch(core);
        // The exclusion pattern removes cases where the stopped thing starts with a determiner,
        // such as "quit my job two years ago". When the determiner only begins a span like "a few
        // weeks ago", the negative lookahead fails. Nothing is excluded then, so "i quit a few
        // weeks ago" still counts if the other two regexes match.
        var viewerRemovedEnrollment =
            CessationVerbRegex().IsMatch(core) &&
            (ElapsedSpanAgoRegex().IsMatch(core) || SpelledElapsedSpanAgoRegex().IsMatch(core)) &&
            !Regex.IsMatch(
                core,
                @"\b(?:quit|quitting|stopped|stopping|gave|giving|dropped|dropping)\s+(?:up\s+)?(?:\p{L}[\p{L}'-]*\s+){0,2}?(?:the|a|an|my|our)\b(?!\s+(?:few\s+|couple\s+(?:of\s+)?)?(?:days?|weeks?|months?|years?)\s+ago\b)",
                RegexOptions.IgnoreCase);
        // Needs a cessation verb and a connective followed within 40 characters by a verb of
        // starting or doing, as in "... but now im doing yoga".
        var switchedActivity =
            CessationVerbRegex().IsMatch(core) &&
            Regex.IsMatch(
                core,
                @"\b(?:and|but|instead|now)\b[^.!?;]{0,40}?\b(?:started?|starting|began|beginning|doing|playing|going|drink|eating|drinking|using|switched|im|i'?m)\b",
                RegexOptions.IgnoreCase);
        // Unlike stablePersonalCessation, only the anymore/no-longer test reads matching. The
        // replacement-state patterns read just the clause that ReplacementClause extracts from
        // core, and they accept a wider set of states, including with, near, manage, run, moved,
        // switched and rent.
        var replacementClause = ReplacementClause(core);
        var replacedStandingState =
            (AnymoreRegex().IsMatch(matching) || NoLongerRegex().IsMatch(matching)) &&
            (
                Regex.IsMatch(replacementClause, @"\b(?:im|i'?m|i\s+am)\s+(?:at|in|with|near)\s+\p{L}", RegexOptions.IgnoreCase) ||
                Regex.IsMatch(replacementClause, @"\b(?:i|we)\s+(?:work|works|live|lives|study|studies|play|plays|volunteer|coach|have|has|got|own|manage|run)s?\b[^.!?;]{0,40}?\bnow\b", RegexOptions.IgnoreCase) ||
                Regex.IsMatch(replacementClause, @"\b(?:(?:i|we)\s+(?:have|has|got|own)|(?:i|we)['’]?ve(?:\s+got)?)\b", RegexOptions.IgnoreCase) ||
                Regex.IsMatch(replacementClause, @"\b(?:i|we)\s+(?:moved|relocated|switched|transferred|changed)\b", RegexOptions.IgnoreCase) ||
                Regex.IsMatch(replacementClause, @"\b(?:i|we)\s+(?:live|work|study|rent)\s+(?:in|at|near|on)\s+\p{L}", RegexOptions.IgnoreCase));
        var standingVehicle =
            VehicleSemanticFrame.IsStandingOwnership(core) ||
            VehicleSemanticFrame.HasNamedApposition(core);
        var vehicleAcquisition = VehicleSemanticFrame.IsAcquisition(core);
        // A profile date needs both a date-bearing phrase (born on, a possessed date, or one
        // coming up) and a date anchor or payload. bornOnDate on its own is also added to the fact
        // unions.
        var profileDateFact =
            (BornOnDateRegex().IsMatch(core) ||
             PossessedProfileDateRegex().IsMatch(core) ||
             PossessedProfileDateComingUpRegex().IsMatch(core)) &&
            (NounDateAnchorRegex().IsMatch(core) || ProfileDatePayloadRegex().IsMatch(core));
        var bornOnDate = BornOnDateRegex().IsMatch(core);
        var fitnessMilestone =
            FitnessProgressMilestoneRegex().IsMatch(core) ||
            MetricMilestoneRegex().IsMatch(core);
        var namedRelationshipNoun = ViewerNamedRelationshipNounRegex().IsMatch(core);
        var academicProgramChange =
            AcademicProgramChangeRegex().IsMatch(core) ||
            core.Contains("switched major", StringComparison.OrdinalIgnoreCase) ||
            core.Contains("switched majors", StringComparison.OrdinalIgnoreCase);
        // "goal is" and "plan is" are matched anywhere in core. For example, "my main goal is to
        // finish my degree" qualifies through the substring test as well as through the anchored
        // pattern.
        var statedGoalOrPlan =
            core.Contains("goal is", StringComparison.OrdinalIgnoreCase) ||
            core.Contains("plan is", StringComparison.OrdinalIgnoreCase) ||
            Regex.IsMatch(core, @"^\s*(?:my|our)\s+(?:(?:long[- ]term|main|career)\s+)?(?:goal|plan)\s+is\b", RegexOptions.IgnoreCase);
        var relationshipEnded = RelationshipEndRegex().IsMatch(core);
        // "i've finished a 5k every month" matches: "i" + "'ve", a past participle ending in -ed,
        // then a frequency word within 90 characters.
        var recurringCompletedRoutine = Regex.IsMatch(
            core,
            @"^\s*(?:i|we)(?:['’]ve|\s+have)\s+\p{L}+(?:ed|en)\b[^.!?;]{1,90}\b(?:every|each|weekly|monthly|quarterly|twice\s+a\s+(?:week|month|year)|once\s+a\s+(?:week|month|year))\b",
            RegexOptions.IgnoreCase);
        // Checked on both core and matching, so filler or a token stripped from core does not hide
        // an arrival.
        var acquisitionArrival =
            ViewerAcquisitionArrivalRegex().IsMatch(core) ||
            ViewerAcquisitionArrivalRegex().IsMatch(matching);
        // The broad union of signals that the statement is a lasting fact about the viewer. It
        // feeds the ImplicitViewer role, most scoring branches and selfContainedDurableFact.
        var durableViewerFact =
            acquisitionArrival ||
            establishedViewerFact ||
            elidedViewerActivityClause ||
            speakerElidedClause ||
            enduringBiographicalOrigin ||
            ceasedActivityWithReplacement ||
            durableCausalCondition ||
            enduringLastingAvoidance ||
            enduringLearnedSkill ||
            durableViewerCondition ||
            simpleActivityIdentity ||
            viewerDurationOwnership ||
            viewerScheduleState ||
            durableCareerSemanticRole ||
            viewerProgramState ||
            viewerFamilyTransition ||
            viewerEducationState ||
            viewerRelationshipMilestone ||
            viewerHomeAcquisition ||
            viewerRelationshipStatus ||
            viewerLivingArrangement ||
            explicitIndependentRoutine ||
            actionableViewerCareerFact ||
            viewerPartnershipClosed ||
            vehicleOwnership ||
            vehicleAcquisition ||
            recurringCompletedRoutine ||
            largeFamily ||
            habitualQualifier ||
            academicProgramChange ||
            statedGoalOrPlan ||
            viewerCredential ||
            durableAnimalCare ||
            recurringTreatment ||
            viewerControlledUpcomingOccasion ||
            ongoingPersonalObsession ||
            viewerRemovedEnrollment ||
            switchedActivity ||
            impersonalElapsedAbsence ||
            replacedStandingState ||
            standingVehicle ||
            relationshipEnded ||
            bornOnDate ||
            PetMilestoneRegex().IsMatch(core);

        // These three flags decide whether a statement about another person or a pet is still
        // attributed to the viewer. They are used both in relationshipGate and in the third-party
        // rejections further down.
        var sharedPet = HasImplicitPetIdentity(core);
        var namedRelationship =
            NamedViewerRelationshipRegex().IsMatch(core) ||
            RelationshipShorthandRegex().IsMatch(core);
        var namedViewerPerson = namedRelationship || NamedViewerDependentRegex().IsMatch(core);

        // Catches pet-age guesses that PetSemanticFrame.IsSpeculativeAge let through. It needs a
        // hedge word, then be or turn and a number within 30 characters. "she might turn 3"
        // matches when the pet is implicitly identified.
        if (sharedPet &&
            Regex.IsMatch(core, @"\b(?:might|may|maybe|could|probably)\b[^.!?;]{0,30}\b(?:be|turn|turns|turning)\s+(?:\d{1,3}|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve)\b", RegexOptions.IgnoreCase))
        {
            return Reject("A speculative pet age is not an established viewer fact.");
        }

        // "my son starts school" fits the first pattern, because the relative stands within 45
        // characters of "starts". The statement must also match FutureTimeAnchorRegex.
        var familyOccasionWithDate =
            Regex.IsMatch(core, @"^\s*my\s+(?:son|daughter|kid|kids|child|children|baby|babies|toddler|toddlers)\b[^.!?;]{0,45}?\b(?:has|have|is|are|starts?|begins?|turns?|graduates?|graduating)\b", RegexOptions.IgnoreCase) &&
            FutureTimeAnchorRegex().IsMatch(core);

        // With a named relationship, this needs a relationship state, a shared first-person
        // activity or a dated family occasion. Without one, it needs a named viewer person who
        // shares a pet. A close relative's life event passes on its own. A true value selects the
        // ViewerRelationship role.
        var relationshipGate = closeRelativeLifeEvent ||
                                (namedRelationship
                                    ? RelationshipStatePredicateRegex().IsMatch(core) ||
                                      FirstPersonSharedActivityRegex().IsMatch(core) ||
                                      familyOccasionWithDate
                                    : namedViewerPerson && sharedPet);
        var standingFamilyRole = IsDurableFamilyRole(core);
        var relationshipComplement = RelationshipComplementAfterThirdPartySubjectRegex().IsMatch(core);
        // Paired with durableViewerFact or relationshipGate, this gate opens the first and highest
        // scoring branch. It also feeds hasDurableSignal, which arms the negation and prospective
        // rejections further down.
        var durableFactGate = closeRelativeLifeEvent ||
                              relationshipComplement ||
                              countedPetOwnership ||
                              stablePersonalFact ||
                              AdditionalStablePersonalFactRegex().IsMatch(core) ||
                              boundViewerFact ||
                              RelationshipCareEventRegex().IsMatch(core) ||
                              acquisitionArrival ||
                              RelationshipDurableContextRegex().IsMatch(core) ||
                              (sharedPet && IsAssertedPetIdentity(core)) ||
                              relationshipGate ||
                              viewerEducationState ||
                              viewerRelationshipMilestone ||
                              viewerHomeAcquisition ||
                              viewerCredential ||
                              durableAnimalCare ||
                              recurringTreatment ||
                              viewerControlledUpcomingOccasion ||
                              ongoingPersonalObsession ||
                              enduringBiographicalOrigin ||
                              ceasedActivityWithReplacement ||
                              durableCausalCondition ||
                              enduringLastingAvoidance ||
                              enduringLearnedSkill ||
                              standingFamilyRole ||
                              ElidedPersonalConditionRegex().IsMatch(core) ||
                              durableViewerCondition ||
                              simpleActivityIdentity ||
                              viewerDurationOwnership ||
                              viewerScheduleState ||
                              durableCareerSemanticRole ||
                              viewerProgramState ||
                              viewerFamilyTransition ||
                              viewerRelationshipStatus ||
                              viewerLivingArrangement ||
                              largeFamily ||
                              habitualQualifier ||
                              statedGoalOrPlan ||
                              actionableViewerCareerFact ||
                              viewerPartnershipClosed ||
                              vehicleOwnership ||
                              vehicleAcquisition ||
                              recurringCompletedRoutine ||
                              explicitIndependentRoutine ||
                              standingVehicle ||
                              profileDateFact ||
                              namedRelationshipNoun ||
                              academicProgramChange ||
                              relationshipEnded ||
                              AcademicMilestoneRegex().IsMatch(core) ||
                              fitnessMilestone ||
                              viewerRemovedEnrollment ||
                              switchedActivity ||
                              replacedStandingState ||
                              impersonalElapsedAbsence ||
                              EnduringLearnedSkillRegex().IsMatch(core) ||
                              bornOnDate ||
                              EnduringBiographicalOriginRegex().IsMatch(core) ||
                              AgeFactRegex().IsMatch(core) ||
                              RelationshipComplementAfterThirdPartySubjectRegex().IsMatch(core) ||
                              PetMilestoneRegex().IsMatch(core);
        // destinationPlan needs a predicate that is not prospective. contextRecentFact needs the
        // caller to set usesRecentContext. Either one can make plannedEvent true.
        var projectPlan = PersonalProjectPlanRegex().IsMatch(core);
        var destinationPlan =
            DestinationPlanShorthandRegex().IsMatch(core) && !predicateAspect.IsProspective;
        var contextRecentFact = usesRecentContext && ContextCompletedFactRegex().IsMatch(core);
        var upcomingOccasionFrame = UpcomingOccasionFrameRegex().IsMatch(core);
        var unboundedResidence =
            UnboundedResidenceFrameRegex().IsMatch(core) &&
            !BoundedStayWindowRegex().IsMatch(core);
        var viewerControlledOccasion =
            MedicalSemanticFrame.IsViewerUpcomingOccasion(matching);
        // Requires a future time anchor plus some follow-up occasion wording. When true, it also
        // runs the extra occasion checks after the chore rejections.
        var eventFollowUp = FutureTimeAnchorRegex().IsMatch(core) &&
                            (FollowUpOccasionNominalRegex().IsMatch(core) ||
                             AdditionalFollowUpOccasionNominalRegex().IsMatch(core) ||
                             upcomingOccasionFrame ||
                             viewerControlledOccasion);
        var plannedEvent = ValuablePlanRegex().IsMatch(core) ||
                           projectPlan ||
                           destinationPlan ||
                           contextRecentFact ||
                           FuturePersonalEventRegex().IsMatch(core) ||
                           eventFollowUp ||
                           unboundedResidence ||
                           viewerControlledOccasion;
        var meaningfulGoal = GoalRegex().IsMatch(core);
        // meaningfulMilestone blocks the recent-acquisition rejection and elidedPossession, and it
        // selects the milestone scoring branch.
        var meaningfulMilestone =
            MilestoneRegex().IsMatch(core) ||
            AdditionalMilestoneRegex().IsMatch(core) ||
            countedPetOwnership ||
            FirstAcquisitionMilestoneRegex().IsMatch(core) ||
            FamilyRoleTransitionRegex().IsMatch(core) ||
            viewerRemovedEnrollment ||
            switchedActivity ||
            replacedStandingState ||
            profileDateFact ||
            standingVehicle ||
            namedRelationshipNoun ||
            AcademicMilestoneRegex().IsMatch(core) ||
            fitnessMilestone ||
            viewerEducationState ||
            viewerControlledOccasion ||
            ongoingPersonalObsession ||
            academicProgramChange ||
            relationshipEnded ||
            viewerRelationshipMilestone ||
            viewerHomeAcquisition ||
            viewerCredential ||
            PetMilestoneRegex().IsMatch(core) ||
            closeRelativeLifeEvent;
        // meaningfulLifeChange also rules out elided possession. Combined with a named viewer
        // person, it exempts a statement from the negation rejection.
        var meaningfulLifeChange = IsMeaningfulContextualLifeChange(core);
        var establishedTemporalEvidence = EstablishedTemporalEvidenceRegex().IsMatch(core);
        // Groups as (a first-person or elided activity clause together with established temporal
        // evidence), or an additional habitual pattern, or an exclusive personal choice. A bare
        // activity clause without timing does not count.
        var habitualActivity =
            (FirstPersonActivityClauseRegex().IsMatch(core) || elidedViewerActivityClause) && establishedTemporalEvidence ||
            AdditionalHabitualActivityRegex().IsMatch(core) ||
            ExclusivePersonalChoiceRegex().IsMatch(core);
        // A strong preference counts only when HasConcretePreferenceSubject finds a concrete
        // subject.
        var strongPreference = StrongPreferenceRegex().IsMatch(core) && HasConcretePreferenceSubject(core);
        var shorthandMilestone = PersonalShorthandRegex().IsMatch(core) || fitnessMilestone;
        var eventShorthand = FollowUpEventShorthandRegex().IsMatch(core);

        var surfacedClause = UnauthoredViewerClauseRegex().IsMatch(core);
        var resolvedRelationshipSubject =
            namedRelationship || RelationshipFrontingRegex().IsMatch(core) || MarriedToRegex().IsMatch(core);
        // A move verb without a viewer location state counts as a residual report. Such a report
        // stops a relationship state predicate from counting toward responsibilityState.
        var residualLocationReport =
            Regex.IsMatch(core, @"\b(?:moved?|moving)\b", RegexOptions.IgnoreCase) &&
            !ViewerLocationStateRegex().IsMatch(core);
        // "i have two older sisters" matches: subject "i have", number word "two", qualifier
        // "older", noun "sisters". Up to two qualifiers are allowed, as in "two younger half
        // brothers".
        var unresolvedHouseholdCountReport =
            Regex.IsMatch(
                core,
                @"\b(?:(?:i|we)\s+(?:have|has|got|grew\s+up\s+with)|(?:i|we)['’]?ve)\s+(?:one|two|three|four|five|six|seven|eight|nine|ten|\d+)\s+(?:(?:younger|older|elder|half|step|twin)\s+){0,2}(?:siblings?|brothers?|sisters?|nieces?|nephews?|cousins?)\b",
                RegexOptions.IgnoreCase);
        // Any of four patterns marks household formation, for example "we adopted two kittens" or
        // "i have a girlfriend". It blocks the recent-acquisition rejection and both possession
        // flags, and it counts as an elided viewer state.
        var householdFormation = IndependentDependentCountRegex().IsMatch(core) ||
            unresolvedHouseholdCountReport ||
            Regex.IsMatch(
                core,
                @"\b(?:have|has|had|got|gotten|adopted)\s+(?:(?:a|an|the|one|two|three|four|five|six|seven|eight|nine|ten|\d+|twin)\s+)?(?:new\s+)?(?:kids?|children|child|sons?|daughters?|boys?|girls?|dogs?|cats?|pets?|pups?|pupp(?:y|ies)|kittens?|kitt(?:y|ies)|hamsters?|birds?|rabbits?|bunn(?:y|ies)|parakeets?|finches?|parrots?|cockatiels?|budgies?|fish|turtles?|tortoises?|geckos?|lizards?|snakes?|ferrets?|guinea\s+pigs?|chickens?|ducks?|goats?|horses?|pon(?:y|ies))\b",
                RegexOptions.IgnoreCase) ||
            Regex.IsMatch(
                core,
                @"\b(?:have|has|had|got|gotten)\s+(?:(?:a|an|one|two|three|four|five|six|seven|eight|nine|ten|\d+)\s+)?(?:wife|husband|partner|girlfriend|boyfriend|gf|bf|fianc[eé]e?|sisters?|brothers?|siblings?|cousins?|aunts?|uncles?|grandparents)\b",
                RegexOptions.IgnoreCase);

        // The same pattern is applied to core and to matching, each with the same exclusions.
        // Anchored at both ends, it needs the time word to end the string: "i bought a new lamp
        // yesterday" matches, but any text after "yesterday" prevents the match. usesRecentContext
        // always disables this rejection.
        if (Regex.IsMatch(
                core,
                @"^\s*(?:i\s+)?(?:got|bought|ordered|received)\s+(?:a|an|my|the|some)\s+[^.!?;]{1,80}\b(?:today|yesterday|tonight|this\s+week|last\s+(?:week|month))\b$",
                RegexOptions.IgnoreCase)
                && !meaningfulMilestone
                && !householdFormation
                && !establishedTemporalEvidence
                && !namedRelationshipNoun
                && !vehicleAcquisition
                && !usesRecentContext ||
            Regex.IsMatch(
                matching,
                @"^\s*(?:i\s+)?(?:got|bought|ordered|received)\s+(?:a|an|my|the|some)\s+[^.!?;]{1,80}\b(?:today|yesterday|tonight|this\s+week|last\s+(?:week|month))\b$",
                RegexOptions.IgnoreCase)
                && !meaningfulMilestone
                && !householdFormation
                && !establishedTemporalEvidence
                && !namedRelationshipNoun
                && !vehicleAcquisition
                && !usesRecentContext)
        {
            return Reject("A recent ordinary acquisition has no established durable relevance.");
        }

        // Marks a possession with nothing to anchor it: no person, dependent, household, timing,
        // location, enrollment or relationship. It is used in the negative, so such a possession
        // does not count toward responsibilityState.
        var standingPossession =
            ViewerPossessionStateRegex().IsMatch(core) &&
            !namedViewerPerson &&
            !independentDependentCount &&
            !householdFormation &&
            !establishedTemporalEvidence &&
            !ViewerLocationStateRegex().IsMatch(core) &&
            !EnrollmentStateRegex().IsMatch(core) &&
            !RelationshipIdentityRegex().IsMatch(core);
        // Uses the same exclusions as standingPossession, plus milestone, life change and a "now"
        // standing possession. elidedViewerState below counts an elided possession only when this
        // flag is false, meaning at least one exclusion held.
        var elidedPossession = ElidedPossessionRegex().IsMatch(core) &&
                               !namedViewerPerson &&
                               !independentDependentCount &&
                               !householdFormation &&
                               !establishedTemporalEvidence &&
                               !ViewerLocationStateRegex().IsMatch(core) &&
                               !EnrollmentStateRegex().IsMatch(core) &&
                               !RelationshipIdentityRegex().IsMatch(core) &&
                               !meaningfulMilestone &&
                               !meaningfulLifeChange &&
                               !StandingPossessionNowRegex().IsMatch(core);
        var elidedViewerState =
            ElidedDependentCountRegex().IsMatch(core) ||
            householdFormation ||
            ElidedRoleTenureRegex().IsMatch(core) ||
            ElidedPersonalConditionRegex().IsMatch(core) ||
            ElidedElapsedSpanRegex().IsMatch(core) ||
            ElidedChangeOfStateRegex().IsMatch(core) ||
            ElidedWorkspaceStateRegex().IsMatch(core) ||
            ElidedResponsibilityRegex().IsMatch(core) ||
            (ElidedPossessionRegex().IsMatch(core) && !elidedPossession);
        // The second half of canStandAlone's evidence test: a durable fact stands alone when it
        // has either established timing or one of these states.
        var responsibilityState =
            (RelationshipStatePredicateRegex().IsMatch(core) && !residualLocationReport) ||
            RelationshipIdentityRegex().IsMatch(core) ||
            ResponsibilityContextRegex().IsMatch(core) ||
            (ViewerPossessionStateRegex().IsMatch(core) && !standingPossession) ||
            ViewerLocationStateRegex().IsMatch(core) ||
            PossessiveAttributeStateRegex().IsMatch(core) ||
            EnrollmentStateRegex().IsMatch(core) ||
            WorkspaceStateRegex().IsMatch(core) ||
            ResumedActivityStateRegex().IsMatch(core) ||
            elidedViewerState;
        var relationshipIdentity =
            RelationshipStatePredicateRegex().IsMatch(core) ||
            RelationshipIdentityRegex().IsMatch(core) ||
            Regex.IsMatch(
                core,
                @"\b(?:is|are)\s+(?:\p{L}+ly\s+)?(?:allergic\s+to|lactose\s+intolerant|gluten\s+intolerant|coeliac|celiac|diabetic|asthmatic|vegetarian|vegan|pescatarian)\b",
                RegexOptions.IgnoreCase);
        // A resolved relationship subject with an identity or condition, such as "my wife is
        // vegetarian", counts as self-contained and standalone. A later rule still rejects such a
        // condition when namedRelationship holds and no named dependent is found.
        var relationshipCondition =
            resolvedRelationshipSubject &&
            relationshipIdentity;
        var selfContainedDurableFact =
            durableViewerFact ||
            surfacedClause ||
            relationshipCondition;

        // Accepts two forms. A possessive occasion such as "my sister's wedding is ..." needs no
        // date. A rescheduled appointment or trip such as "my interview got moved ..." also needs
        // FutureTimeAnchorRegex, because && binds only to the second pattern.
        var possessedOccasion =
            Regex.IsMatch(
                core,
                @"^\s*(?:my|our)\s+\p{L}[\p{L}'’-]*(?:['’]s|s'|s)\s+\p{L}[^.;!?]{0,30}?\s+(?:is|are|was|were|starts?|begins?|happens?|takes\s+place)\b",
                RegexOptions.IgnoreCase) ||
            Regex.IsMatch(
                core,
                @"^\s*(?:my|our)\s+(?:(?:job\s+)?(?:interview|exam|appointment|appt|call|meeting|orientation|audition|tryout|hearing|checkup|check-?up|procedure|screening|consultation|physical|inspection)|(?:\p{L}[\p{L}'’-]*\s+){0,2}(?:flight|train|bus))\s+(?:got?\s+|was\s+|is\s+)?(?:moved|rescheduled|resched|pushed|postponed|switched|changed|bumped)\b",
                RegexOptions.IgnoreCase) &&
            FutureTimeAnchorRegex().IsMatch(core);
        var reportedActivityVerb = Regex.IsMatch(
            core,
            @"\b(?:fly|flies|flying|flew|travels?|travelling|traveling|visits?|visiting|comes?|coming|arrives?|arriving|stays?|staying|heads?|heading|works?|worked|working|lives?|lived|living|studies|studying|graduated|graduating|retired|retiring|recovering|moves|moved|moving|married|engaged|divorced|separated|hired|promoted)\b",
            RegexOptions.IgnoreCase);
        // Treats a statement as news about someone else when it starts with "my" or "our", has an
        // activity verb, and lacks a first-person clause, a named viewer person, an owned occasion
        // and a close-relative event. For example, "my brother is moving to denver" qualifies when
        // the relationship regexes do not match. It is rejected further down.
        var thirdPartyActivityReport =
            !namedViewerPerson &&
            !possessedOccasion &&
            !closeRelativeLifeEvent &&
            !FirstPersonClauseRegex().IsMatch(core) &&
            Regex.IsMatch(core, @"^\s*(?:my|our)\s+", RegexOptions.IgnoreCase) &&
            reportedActivityVerb &&
            !PossessedProfileDateComingUpRegex().IsMatch(core);
        // True when the subject is a named relationship and none of the viewer-side clauses or
        // exemptions apply. It blocks canStandAlone and, together with a habitual qualifier,
        // causes the third-party rejection.
        var relationshipOwnedSubject =
            namedRelationship &&
            !FirstPersonClauseRegex().IsMatch(core) &&
            !RelationshipFrontingRegex().IsMatch(core) &&
            !MarriedToRegex().IsMatch(core) &&
            !speakerElidedClause &&
            !elidedViewerActivityClause &&
            !surfacedClause &&
            !enduringBiographicalOrigin &&
            !ceasedActivityWithReplacement &&
            !durableCausalCondition;
        var thirdPartyPossessiveSubject = ThirdPartyPossessiveSubjectRegex().IsMatch(core);

        // "my boss's wife ..." or "my mom's car is ..." matches: a relation noun, a possessive 's,
        // then a word. A leading "nah", "no", "wait" or "actually" is allowed. This leads to
        // rejection unless an owned occasion, a named relationship noun or a close-relative event
        // applies.
        var spokenIntroduction = Regex.IsMatch(
            core,
            @"^(?:nah\s+that\s+was\s+|nah|no|wait|actually,?\s+)?\s*my\s+(?:(?:old|former|ex|current)\s+)?(?:mom|mum|dad|mother|father|sister|brother|wife|husband|partner|girlfriend|boyfriend|friend|bestie|roommate|housemate|neighbor|neighbour|boss|coworker|co[- ]?worker|colleague|landlord|uncle|aunt|cousin|grandma|grandpa)(?:['’]?s|s['’])\s+\p{L}",
            RegexOptions.IgnoreCase);

        // Matches a friend-type relation followed by a possessive and another person, as in "my
        // friend's son". The person described is two steps from the viewer, and a match leads to
        // rejection.
        var thirdPartyNamedChild = Regex.IsMatch(
            core,
            @"^\s*my\s+(?:(?:old|former|ex|current)\s+)?(?:friend|bestie|buddy|roommate|housemate|neighbor|neighbour|coworker|co[- ]?worker|colleague|boss|manager|landlord)(?:['’]?s|s['’])\s+(?:mom|mum|dad|mother|father|parent|sisters?|brothers?|cousin|nephew|niece|uncle|aunt|grandma|grandpa|grandmother|grandfather|sons?|daughters?|kids?|children|child|friend|bestie|buddy|roommate|housemate|neighbor|neighbour|coworker|colleague|boss|manager|landlord|wife|husband|partner|girlfriend|boyfriend|fianc[eé]e|guy|girl|man|woman|lady|dude|person|people)\b",
            RegexOptions.IgnoreCase);
        // "my neighbor's daughter starts ..." together with a future anchor matches.
        var thirdPartyChildOccasion = Regex.IsMatch(
            core,
            @"^\s*my\s+(?:roommate|housemate|neighbor|neighbour|friend|bestie|coworker|co[- ]?worker|colleague|boss|landlord)(?:['’]?s|s)\s+(?:son|daughter|kids?|children|child)\s+[^.!?;]{0,30}?(?:is\s+)?(?:starts?|begins?|turns?|graduates?|heads?|moves?|leaves?|getting)\b",
            RegexOptions.IgnoreCase) && FutureTimeAnchorRegex().IsMatch(core);
        // A friend-type subject with an action verb and a future anchor describes that person's
        // own occasion. It is rejected together with the getting/having patterns below.
        var thirdPartyRelationshipOccasion = Regex.IsMatch(
            core,
            @"^\s*my\s+(?:roommate|housemate|neighbor|neighbour|friend|bestie|coworker|co[- ]?worker|colleague|boss|landlord)\b[^.!?;]{0,30}?\b(?:is|are|was|were|has|have|starts?|started|begins?|began|going|visiting|traveling|travelling|flying|working|studying|promoted|hired)\b",
            RegexOptions.IgnoreCase) &&
            FutureTimeAnchorRegex().IsMatch(core);

        // "my wife is allergic to peanuts" is rejected unless NamedViewerDependentRegex also
        // matches. The leading "my X" must stand within 30 characters of the verb, and an adverb
        // ending in -ly may come before the condition.
        if (namedRelationship &&
            !NamedViewerDependentRegex().IsMatch(core) &&
            Regex.IsMatch(
                core,
                @"^\s*(?:my|our)\s+(?:mom|mum|dad|mother|father|sister|brother|wife|husband|partner|girlfriend|boyfriend|friend|bestie|roommate|housemate|fiance|fiancee|nephew|niece|cousin|uncle|aunt|grandma|grandpa|neighbor|neighbour|landlord)\b[^.!?;]{0,30}?\b(?:is|are|'s|am)\s+(?:\p{L}+ly\s+)?(?:allergic\s+to|lactose\s+intolerant|gluten\s+intolerant|coeliac|celiac|diabetic|asthmatic|vegetarian|vegan|pescatarian|colour?blind|deaf)\b",
                RegexOptions.IgnoreCase))
        {
            return Reject("Another person's medical condition is their fact, not the viewer's.");
        }

        // "my roommate is getting a tattoo" matches the first pattern. The second pattern catches
        // the same verbs followed directly by a word without an article.
        if (Regex.IsMatch(
                core,
                @"^\s*my\s+(?:roommate|housemate|neighbor|neighbour|friend|bestie|coworker|co[- ]?worker|colleague|boss|landlord)s?\s+(?:is|are|was|were)\s+(?:getting|having|having\s+done|attending|going\s+to)\s+(?:an?|the|my|our|his|her|their)\b",
                RegexOptions.IgnoreCase) ||
            Regex.IsMatch(
                core,
                @"^\s*my\s+(?:roommate|housemate|neighbor|neighbour|friend|bestie|coworker|co[- ]?worker|colleague|boss|landlord)s?\s+(?:is|are|was|were)\s+(?:getting|having|attending)\s+\p{L}",
                RegexOptions.IgnoreCase) ||
            thirdPartyRelationshipOccasion)
        {
            return Reject("The occasion belongs to someone else.");
        }

        // Meeting a lasting relationship person counts as standalone unless the relationship ended
        // or the subject is a third party's possessive.
        var completedMetDurablePerson =
            MetDurableRelationshipPersonRegex().IsMatch(core) &&
            !relationshipEnded &&
            !thirdPartyPossessiveSubject;
        // Matters only in the last scoring branch. A self-contained fact also needs a subject
        // owned by the viewer, plus established timing or a responsibility state.
        // relationshipCondition and completedMetDurablePerson stand alone without those.
        var canStandAlone = relationshipCondition ||
                            completedMetDurablePerson ||
                            (selfContainedDurableFact &&
                             !relationshipOwnedSubject &&
                             !thirdPartyPossessiveSubject &&
                             (establishedTemporalEvidence || responsibilityState));

        // The order sets the precedence: ViewerRelationship comes before Viewer, which comes before
        // ImplicitViewer. The role is recorded only when a later branch accepts the message.
        var subjectRole = relationshipGate
            ? MemorySubjectRole.ViewerRelationship
            : establishedViewerFact
                ? MemorySubjectRole.Viewer
                : durableViewerFact || shorthandMilestone || upcomingOccasionFrame
                    ? MemorySubjectRole.ImplicitViewer
                    : MemorySubjectRole.Unknown;

        // Arms the two broad rejections that follow, one for a negated or ceased predicate and one
        // for a prospective predicate.
        var hasDurableSignal = habitualActivity ||
                               durableFactGate ||
                               establishedTemporalEvidence;

        // "my sister bought a house" matches the first pattern. The negative lookahead skips
        // outcomes that are the relative's own milestones, so "my son got his first job" does not
        // match. The second pattern covers gifts such as "i bought my mom a new phone".
        var thirdPartyEventRole = Regex.IsMatch(
            core,
            @"^\s*my\s+(?:mom|mum|dad|mother|father|parents?|sisters?|brothers?|wife|husband|partner|girlfriends?|boyfriends?|fianc[eé]e|sons?|daughters?|kids?|children|friend|bestie|buddies?|roommates?|housemates?|neighbors?|neighbours?|coworkers?|co[- ]?workers?|colleagues?|boss|manager|landlord|cousins?|uncles?|aunts?|grandmas?|grandpas?|nephews?|nieces?)\b[^.!?;]{0,30}?\b(?:got|bought|purchased|picked\s+up|received|acquired|ordered|adopted)\b(?!\s+(?:accepted|promoted|hired|married|engaged|(?:his|her|their)\s+(?:driver['’]?s|driving)\s+licen[cs]e|(?:his|her|their)\s+first\s+job)\b)\s+(?:a|an|the|her|his|their|some|one|two|three|four|five|another|new\b)",
            RegexOptions.IgnoreCase) ||
            Regex.IsMatch(
                core,
                @"^\s*(?:i|we|i['’]?ve|we['’]?ve)\s+(?:got|bought|purchased|picked\s+up|ordered|adopted|fostered|rescued)\s+(?:my|our)\s+(?:mom|mum|dad|mother|father|parents?|sisters?|brothers?|wife|husband|partner|girlfriends?|boyfriends?|fianc[eé]e|sons?|daughters?|kids?|children|friend|bestie|roommates?|housemates?|neighbors?|neighbours?|coworkers?|co[- ]?workers?|colleagues?|cousins?|uncles?|aunts?|grandmas?|grandpas?|nephews?|nieces?)\b[^.!?;]{0,20}\s+(?:a|an|the|her|his|their|some|one|two|three|another|new\b)",
                RegexOptions.IgnoreCase);
        // Any one of these third-party signals leads to rejection, and all of them share one
        // reason.
        if (thirdPartyActivityReport ||
            thirdPartyChildOccasion ||
            PetSemanticFrame.IsThirdPartyOwnedPet(core) ||
            FamilySemanticFrame.IsThirdPartyPregnancy(core) ||
            ThirdPartyDivorceRegex().IsMatch(core) ||
            (habitualQualifier && relationshipOwnedSubject) ||
            thirdPartyNamedChild ||
            (thirdPartyEventRole && !closeRelativeLifeEvent) ||
            (spokenIntroduction && !possessedOccasion && !namedRelationshipNoun && !closeRelativeLifeEvent))
        {
            return Reject("The occasion belongs to someone else.");
        }

        var namedLifeChange = namedViewerPerson && meaningfulLifeChange;
        var surfacedTemporalClause = surfacedClause && establishedTemporalEvidence;
        // Rejects a negated or ceased predicate that otherwise looks durable. Many exemptions show
        // cases where the negation is itself the fact: a change with a replacement, an ended
        // relationship, a removed enrollment, a pet identity, a Health standing context and
        // similar. Any new kind of durable negative fact must also be exempted here, or this rule
        // rejects it.
        if (predicateAspect.IsNegatedOrCeased &&
            (hasDurableSignal || selfContainedDurableFact) &&
            !(sharedPet && IsAssertedPetIdentity(core)) &&
            !countedPetOwnership &&
            !(predicateAspect.IsProspective && durableViewerFact && CareerSemanticFrame.IsViewerTransition(core)) &&
            !independentDependentCount &&
            !IsNegatedPreference(core) &&
            !strongPreference &&
            !namedLifeChange &&
            !enduringBiographicalOrigin &&
            !ceasedActivityWithReplacement &&
            !durableCausalCondition &&
            !enduringLastingAvoidance &&
            !enduringLearnedSkill &&
            !surfacedTemporalClause &&
            !ElidedPersonalConditionRegex().IsMatch(core) &&
            !durableViewerCondition &&
            !simpleActivityIdentity &&
            !viewerRemovedEnrollment &&
            !switchedActivity &&
            !replacedStandingState &&
            !standingVehicle &&
            !profileDateFact &&
            !namedRelationshipNoun &&
            !academicProgramChange &&
            !relationshipEnded &&
            !viewerPartnershipClosed &&
            viewerStandingContext.GetValueOrDefault() != MemoryCategory.Health &&
            !PetMilestoneRegex().IsMatch(core) &&
            !EnduringLearnedSkillRegex().IsMatch(core))
        {
            return Reject("A denied or ceased activity is not a current viewer fact.");
        }

        // Splits core at the first comma. The part before the comma must carry no prospective
        // marker and must show established timing or a goal, and the part from the comma on must
        // carry the marker. Without a comma, IndexOf is -1 and the flag is false. The slice from
        // the comma includes the comma itself.
        var leadingQualifier = core.IndexOf(',');
        var leadingGoalIsEstablished =
            leadingQualifier >= 0 &&
            !ProspectiveMarkerRegex().IsMatch(core[..leadingQualifier]) &&
            ProspectiveMarkerRegex().IsMatch(core[leadingQualifier..]) &&
            (EstablishedTemporalEvidenceRegex().IsMatch(core[..leadingQualifier]) ||
             GoalRegex().IsMatch(core[..leadingQualifier]));
        // Only the first prospective marker is used, and FirstOrDefault yields null when there is
        // none. A future anchor must appear before that marker, and a follow-up occasion noun may
        // appear anywhere in core. A marker at index 0 leaves an empty prefix, so that case fails.
        var marker = ProspectiveMarkerRegex().Matches(core).Cast<Match>().FirstOrDefault();
        var clauseScopedFutureEvent =
            marker is not null &&
            marker.Success &&
            FutureTimeAnchorRegex().IsMatch(core[..marker.Index]) &&
            FollowUpOccasionNominalRegex().IsMatch(core);
        // Either exemption keeps an established goal, or a dated occasion phrased with a future
        // marker. Otherwise a prospective predicate with any durable signal or goal is rejected.
        if (predicateAspect.IsProspective &&
            (hasDurableSignal || meaningfulGoal || selfContainedDurableFact) &&
            !leadingGoalIsEstablished &&
            !clauseScopedFutureEvent)
        {
            return Reject("A hoped-for or planned activity is not yet established viewer context.");
        }

        // Needs both favor wording and a single point in time. For example, "helped my brother
        // move last weekend" matches "help" plus a word and "last weekend".
        var ordinaryUnitPersonalFavor =
            (
                Regex.IsMatch(core, @"\bhelp(?:ed|ing)?\s+\p{L}", RegexOptions.IgnoreCase) ||
                Regex.IsMatch(core, @"\bgav(?:e|ing)\s+\p{L}[\p{L}'-]*\s+a\s+ride\b", RegexOptions.IgnoreCase) ||
                Regex.IsMatch(core, @"\b(?:drove|driving)\s+(?:\p{L}[\p{L}'-]*\s+){1,3}?to\s+\p{L}", RegexOptions.IgnoreCase) ||
                Regex.IsMatch(core, @"\btak(?:e|ing)\s+(?:\p{L}[\p{L}'-]*\s+){0,3}?to\s+(?:the\s+)?\p{L}", RegexOptions.IgnoreCase) ||
                Regex.IsMatch(core, @"\btak(?:e|ing)\s+(?:my|our)\s+(?:\p{L}[\p{L}'-]*\s+){0,2}?\p{L}+ing\b", RegexOptions.IgnoreCase) ||
                Regex.IsMatch(core, @"\bpick(?:ing)?\s+up\s+\p{L}[\p{L}'-]*(?:\s+\p{L}[\p{L}'-]*){0,3}?\s+for\s+(?:my\s+)?\p{L}", RegexOptions.IgnoreCase)) &&
            (
                ElapsedSpanAgoRegex().IsMatch(core) ||
                FutureTimeAnchorRegex().IsMatch(core) ||
                Regex.IsMatch(core, @"\b(?:this|next|last)\s+(?:weekend|week|friday|saturday|sunday|monday|tuesday|wednesday|thursday|morning|afternoon|evening|night)\b", RegexOptions.IgnoreCase) ||
                Regex.IsMatch(core, @"\byesterday\b", RegexOptions.IgnoreCase) ||
                Regex.IsMatch(core, @"\bafter\s+(?:my\s+|the\s+)?(?:work|shift)s?\b", RegexOptions.IgnoreCase));
        // "picking up my son from practice later" matches: an errand verb at the start, "my son"
        // within 40 characters, "from" within 50 more, and "later" as the time.
        var ordinaryUnitErrand =
            Regex.IsMatch(
                core,
                @"^\s*(?:drop(?:ping)?|pick(?:ing)?\s+up|tak(?:e|ing)|driv(?:e|ing))\b[^.!?;]{0,40}\b(?:my|our)\s+(?:mom|mum|dad|mother|father|sister|brother|wife|husband|partner|girlfriend|boyfriend|son|daughter|child|children|kid|kids|baby|babies|toddler|toddlers|friend|bestie|roommate|housemate|nephew|niece|cousin|uncle|aunt|grandma|grandpa)\b[^.!?;]{0,50}\b(?:off|from|to|at)\b",
                RegexOptions.IgnoreCase) &&
            (FutureTimeAnchorRegex().IsMatch(core) || Regex.IsMatch(core, @"\blater\b", RegexOptions.IgnoreCase));
        // A schedule state, career role, family transition, ended relationship, habit or
        // established timing keeps such wording. Anything else is rejected as a single favor or
        // errand.
        if ((ordinaryUnitPersonalFavor || ordinaryUnitErrand) &&
            !viewerScheduleState &&
            !durableCareerSemanticRole &&
            !viewerFamilyTransition &&
            !relationshipEnded &&
            !habitualActivity &&
            !establishedTemporalEvidence)
        {
            return Reject("A one-off favor or errand is not a durable role.");
        }

        if (UncommittedOrBoundedErrandRegex().IsMatch(core))
        {
            return Reject("A wish or one-off errand is not a committed durable fact.");
        }

        if (RoutineSchoolworkFrameRegex().IsMatch(core))
        {
            return Reject("A bounded study task or completed assignment is not a durable education fact.");
        }

        if (TemporaryTransitFrameRegex().IsMatch(core))
        {
            return Reject("A one-off transit choice is not durable viewer context.");
        }

        // "covering for a coworker tonight" matches "covering" and "tonight". A lasting career
        // role, a schedule state, a habit or established timing keeps the statement.
        var residualTemporaryWorkState =
            Regex.IsMatch(
                core,
                @"\b(?:cover(?:ed|ing)?|called\s+in|worked?\s+late|working\s+late|worked?\s+overtime|overtime|on\s+(?:the\s+)?(?:closing|opening|extra)\s+shift|leaving\s+work\s+early|taking\s+(?:tomorrow|today|the\s+day)\s+off\s+from\s+(?:my\s+)?work)\b",
                RegexOptions.IgnoreCase) &&
            (
                FutureTimeAnchorRegex().IsMatch(core) ||
                ElapsedSpanAgoRegex().IsMatch(core) ||
                Regex.IsMatch(core, @"\b(?:today|tonight|yesterday|earlier|later|this\s+(?:morning|evening|week|weekend))\b", RegexOptions.IgnoreCase)) &&
            !durableCareerSemanticRole &&
            !viewerScheduleState &&
            !habitualActivity &&
            !establishedTemporalEvidence;
        if (residualTemporaryWorkState)
        {
            return Reject("A single work shift or late workday is not durable viewer context.");
        }

        if (CancelledEventRegex().IsMatch(core))
        {
            return Reject("A cancelled occasion is not a current viewer fact.");
        }

        // Uses the same pair of regexes as unboundedResidence. A residence frame with a bounded
        // stay window, which made unboundedResidence false, is rejected here.
        if (UnboundedResidenceFrameRegex().IsMatch(core) && BoundedStayWindowRegex().IsMatch(core))
        {
            return Reject("A bounded stay is temporary rather than a durable living arrangement.");
        }

        // Needs an avoidance word and an end or trial window. "im off sugar until friday" matches
        // through "off" and "until friday", and "cutting out dairy for a few weeks" matches as
        // well.
        if (Regex.IsMatch(
                core,
                @"\b(?:off|avoid(?:ing)?|cut(?:ting)?\s+out|skipping|giving\s+up|not\s+eating|not\s+drinking|not\s+having)\b",
                RegexOptions.IgnoreCase) &&
            Regex.IsMatch(
                core,
                @"\b(?:this|next)\s+(?:week|month)\b|\buntil\s+\p{L}|\bto\s+(?:test|see|try)\b|\bfor\s+the\s+(?:rest\s+of\s+the\s+)?(?:week|month)\b|\bfor\s+(?:a\s+)?(?:few\s+)?(?:days?|weeks?)\b",
                RegexOptions.IgnoreCase))
        {
            return Reject("A restriction with a stated end or trial window is temporary.");
        }

        // As with the earlier technical check, DurableIntentRegex only lifts this rejection.
        // Ranked grinding needs a session object as well before it counts.
        if (SessionFrameActivityRegex().IsMatch(core) ||
            SessionLadderRegex().IsMatch(core) ||
            (RankedGrindRegex().IsMatch(core) && SessionObjectRegex().IsMatch(core)))
        {
            if (!DurableIntentRegex().IsMatch(core))
            {
                return Reject("This describes activity inside the current game or stream session rather than durable viewer context.");
            }
        }

        // Groups as (household upkeep object and upkeep action) or (domestic space and cleaning
        // action).
        var routineLifeAdmin =
            HouseholdUpkeepObjectRegex().IsMatch(core) && UpkeepActionRegex().IsMatch(core) ||
            DomesticSpaceObjectRegex().IsMatch(core) && RoutineCleaningActionRegex().IsMatch(core);

        var ordinaryHouseholdChore = OrdinaryChoreFrameRegex().IsMatch(core);

        // An errand frame survives only when habitualActivity is true, and a habitual errand then
        // faces the upkeep rule below.
        if (RoutineErrandFrameRegex().IsMatch(core) && !habitualActivity)
        {
            return Reject("An ordinary errand is not durable viewer context.");
        }

        // A recurring upkeep routine is kept only when it involves a named relationship, a
        // community setting or a venture.
        if (habitualActivity &&
            routineLifeAdmin &&
            !NamedViewerRelationshipRegex().IsMatch(core) &&
            !CommunitySettingRegex().IsMatch(core) &&
            !VentureContextRegex().IsMatch(core))
        {
            return Reject("A routine of ordinary household upkeep has no durable conversational value.");
        }

        // These checks apply only to statements that would count as a dated follow-up, so a chore
        // with a date is not scored as an occasion to ask about. A procedure the viewer undergoes
        // keeps chore-like wording.
        if (eventFollowUp)
        {
            if (HedgedEventIntentRegex().IsMatch(core) && !leadingGoalIsEstablished)
            {
                return Reject("A hoped-for or uncommitted plan is not yet an event worth following up on.");
            }

            if (CancelledEventRegex().IsMatch(core))
            {
                return Reject("A cancelled occasion is not something to ask about later.");
            }

            if (PastOccasionRegex().IsMatch(core))
            {
                return Reject("An occasion that has already happened is not an upcoming follow-up.");
            }

            if ((routineLifeAdmin || ordinaryHouseholdChore || RoutineErrandFrameRegex().IsMatch(core))
                && !UndergoProcedureFrameRegex().IsMatch(core)
                && !NamedViewerRelationshipRegex().IsMatch(core)
                && !CommunitySettingRegex().IsMatch(core)
                && !VentureContextRegex().IsMatch(core))
            {
                return Reject("An ordinary chore or errand is not an occasion worth following up on.");
            }
        }

        // Scoring takes the first branch whose test holds, and the order sets precedence. A
        // statement that meets several tests gets the earliest pair of scores. Across these
        // branches, expressive and assistant range from 0.72 to 0.96.
        decimal expressive;
        decimal assistant;
        string summary;
        if ((durableViewerFact || relationshipGate) && durableFactGate)
        {
            expressive = 0.94m;
            assistant = 0.96m;
            summary = "Explicit, durable person-level information.";
        }
        else if (plannedEvent &&
                 (durableViewerFact || relationshipGate || shorthandMilestone || eventShorthand ||
                  projectPlan || destinationPlan || contextRecentFact || upcomingOccasionFrame ||
                  eventFollowUp && !namedViewerPerson && ViewerOwnedOccasionRegex().IsMatch(core)))
        {
            expressive = 0.92m;
            assistant = usesRecentContext ? 0.82m : 0.94m;
            summary = "A concrete plan or event that can support a later follow-up.";
        }
        else if ((durableViewerFact || relationshipGate || shorthandMilestone || usesRecentContext) && meaningfulMilestone)
        {
            expressive = 0.90m;
            assistant = usesRecentContext ? 0.82m : 0.92m;
            summary = "A meaningful viewer milestone or life change.";
        }
        else if ((durableViewerFact || relationshipGate) && meaningfulLifeChange)
        {
            expressive = 0.90m;
            assistant = 0.91m;
            summary = "A durable life change links the viewer's routine, responsibilities, relationships, or long-running plans.";
        }
        else if ((durableViewerFact || shorthandMilestone || usesRecentContext || CompactGoalRegex().IsMatch(core)) && meaningfulGoal)
        {
            expressive = 0.87m;
            assistant = usesRecentContext ? 0.80m : 0.90m;
            summary = "A concrete goal or ongoing project worth asking about again.";
        }
        else if ((durableViewerFact || IsExpressivePreference(core)) && strongPreference)
        {
            expressive = establishedViewerFact ? 0.84m : 0.72m;
            assistant = establishedViewerFact ? 0.91m : 0.79m;
            summary = "A specific preference that can personalize a future conversation.";
        }
        else if ((durableViewerFact || shorthandMilestone) && habitualActivity)
        {
            expressive = 0.84m;
            assistant = 0.88m;
            summary = "A recurring personal activity is durable viewer context.";
        }
        else if (durableViewerFact && establishedContext.HasTemporalEvidence && establishedContext.HasMeaningfulContext)
        {
            expressive = 0.86m;
            assistant = 0.90m;
            summary = "Established timing or duration is paired with meaningful viewer context.";
        }
        else if (AgeMilestoneShorthandRegex().IsMatch(core) || AcquisitionShorthandRegex().IsMatch(core))
        {
            expressive = 0.82m;
            assistant = 0.84m;
            summary = "A concise milestone or acquired item is useful viewer context.";
        }
        else if (shorthandMilestone &&
                 (ShortSelfContainedFactRegex().IsMatch(core) ||
                  BareAcquisitionShorthandRegex().IsMatch(core) && (householdFormation || meaningfulMilestone)))
        {
            expressive = 0.80m;
            assistant = 0.84m;
            summary = "A short chat-style statement still identifies a specific viewer fact.";
        }
        else if (viewerStandingContext.HasValue)
        {
            expressive = 0.90m;
            assistant = 0.94m;
            summary = "An explicitly owned standing state or committed meaningful occasion.";
        }
        else if (selfContainedDurableFact && canStandAlone)
        {
            expressive = 0.86m;
            assistant = 0.88m;
            summary = "A durable state of the viewer or of someone they are responsible for.";
        }
        else
        {
            return Reject("No durable or follow-up-worthy person-level information was established.");
        }

        // The subject role was fixed before scoring. It depends on relationshipGate and the fact
        // unions, not on the branch that set the scores.
        return new MemoryEligibilityDecision(true, subjectRole, expressive, assistant, summary);
    }
}
