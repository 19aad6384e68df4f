/*
 * Declares the pattern vocabulary the eligibility gate uses to sort short chat lines into settled
 * self-facts, passing moments, hedges and third-party remarks. Most members are source-generated,
 * case-insensitive regexes, each built at compile time by the .NET regex generator and returned as
 * a cached instance. They recognize sentence shapes such as moves, stays, procedures, errands,
 * chores, schoolwork, schedules, home purchases, relationship and family changes, shorthand
 * self-facts and preferences. A small record struct bundles three reading flags, and two
 * case-insensitive word sets hold tokens. Everything here is private and static, so only
 * MemoryEligibilityGate's own code can reach it, and nothing is reassigned after type
 * initialization.
 */
namespace Beacon.Core;

/// <summary>
/// Structural write-time gate for ordinary conversational facts.
///
/// This intentionally contains no gift/commerce word list and no
/// universe-specific branches. The shape is simple: a first-person fact is
/// eligible when it contains substantive predicate structure around the self,
/// such as an activity, taste, relationship, role, place, or collection.
/// Brand-only reactions and "I'm <feeling>" turns stay ambient;
/// "I'm a vegetarian" remains eligible because it has a meal predicate.
/// </summary>
public static partial class MemoryEligibilityGate
{
    /// <summary>
    /// Bundles three independent flags into one immutable value. The positional parameters become
    /// init-only properties, and as a readonly record struct it compares by those three flags and
    /// needs no heap object.
    /// </summary>
    private readonly record struct EstablishedContextReading(
        bool HasTemporalEvidence,
        bool HasMeaningfulContext,
        bool IsTrivialSelfMaintenance);

    [System.Text.RegularExpressions.GeneratedRegex(
        @"^(?:i\s+am|i'?m|im|we\s+are|we're|weve|we)\s+(?:moving|staying|living)\s+(?:to|in|with)\s+[\p{L}'-]+",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex UnboundedResidenceFrameRegex();

    /// <summary>
    /// Has three independent alternatives, any of which may match anywhere in the text. In "for a
    /// few weeks", the lazy group takes "a " and "few " (it allows at most three words) before
    /// "weeks". "until Friday" only needs a letter after "until", and "this weekend" stands alone.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(
        @"\bfor\s+(?:\p{L}+\s+){0,3}?(?:weekend|weeks?|nights?|days?|month|summer|winter)\b|\buntil\s+\p{L}|\bthis\s+(?:week|weekend|month)\b",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex BoundedStayWindowRegex();

    /// <summary>
    /// The first alternative pairs a get/have/take verb with a completion participle no more than
    /// 25 non-punctuation characters later. In "getting my teeth cleaned", " my teeth " fills that
    /// span, and any . ! ? or ; in between stops it. The other alternatives catch "went back for"
    /// and booking phrases such as "booked for" or "due on".
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(
        @"\b(?:get|gets|getting|got|have|has|having|had|take|takes|taking|took)\s+[^.!?;]{0,25}?\b(?:done|checked|cleaned|examined|tested|scanned|x-?rayed|looked\s+at|seen\s+to)\b|\b(?:going|went)\s+(?:in|back)\s+for\b|\b(?:scheduled|booked|due)\s+(?:for|in|on|at)\b",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex UndergoProcedureFrameRegex();

    /// <summary>
    /// A hedged wish/conditional is not a settled self-fact: "might get a
    /// higher grade", "wish I could have more chances", "thinking about
    /// booking pottery".
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(
        @"\b(?:might|maybe|perhaps|possibly|thinking\s+about|considering|tempted\s+to|debating|not\s+sure\s+if|wondering\s+if|would\s+like\s+to|want\s+to)\s+(?:\p{L}+\s+){0,2}?(?:get|getting|got|have|having|go|going|take|taking|book|booking|schedule|scheduling|sit|sitting|attend|attending|do|doing|start|starting|see|seeing|make|making|plan|planning|register|registering)\b|\b(?:hope|hoping)\s+to\s+(?:get|have|be|take|go|attend)\b|\bif\s+(?:i|we)\s+(?:get|have|pass|fail|win)\b",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex HedgedEventIntentRegex();

    /// <summary>
    /// The optional suffix covers "canceled", "cancelled", "cancelling", "cancelation" and
    /// "cancellation", while the second alternative catches "called off". The \b on each side keeps
    /// it from matching inside longer words.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(
        @"\bcancel(?:l?ed|ling|l?ation)?\b|\bcalled\s+off\b",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex CancelledEventRegex();

    /// <summary>
    /// Flags wording that places an event before now. This is either a fixed past time phrase
    /// ("last weekend", "earlier today") or "already" followed by a completion verb ("already found
    /// out").
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(
        @"\b(?:yesterday|last\s+(?:night|week|weekend|month|year)|earlier\s+today)\b|\balready\s+(?:had|did|done|been|finished|completed|found\s+out)\b",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex PastOccasionRegex();

    /// <summary>
    /// Ordinary daily personal logistics. These are true conversational
    /// events ("Now off to grocery shopping") but bounded to the present
    /// moment: routine errands, pickups/returns, haircuts, family visits
    /// and short trips.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(
        @"\b(?:get|gets|getting|got|go|going|pick(?:s|ing)?\s+up|drop(?:s|ping)?\s+off|drop|run(?:s|ning)?|do|does|doing|grab(?:s|bing)?|stop\s+by|return(?:s|ed|ing)?)\b[^.!?;]{0,35}?\b(?:grocer(?:y|ies)|shopping|errands?|supplies|the\s+mail|post\s+office|dry\s+clean(?:ers?|ing)|gas|fuel|petrol|takeaway|takeout|packages?|parcels?|flowers?|library\s+books|allergy\s+pills|prescriptions?)\b|\b(?:get|getting|have|having)\s+(?:my\s+)?hair\s+cut\b|\bgoing\s+to\b[^.!?;]{0,40}\bto\s+(?:pick\s+up|return|drop\s+off|buy|grab)\b|\bgoing\s+on\s+(?:a|my)\s+first\s+date\b|\bvisit(?:ing)?\s+(?:my\s+)?(?:parents?|mom|mum|dad|sister|brother|aunt|uncle|cousin|grandma|grandpa)\b[^.!?;]{0,35}\b(?:lunch|dinner|today|tonight|this\s+weekend)\b|\brent(?:ed|ing)?\s+(?:a|an|the|my)\s+(?:car|vehicle|truck|van)\b[^.!?;]{0,40}\b(?:trip|conference|weekend)\b|\bvisit(?:ing)?\s+[\p{L}][\p{L}'’-]*\s+for\s+(?:a\s+)?conference\b",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex RoutineErrandFrameRegex();

    /// <summary>
    /// A wishful, conditional, or offhand remark is not the same claim as an
    /// actual event, purchase, or commitment. "Wish I had a dog" is a desire,
    /// not dog ownership. "Friday I get off work early" is an offhand aside
    /// about the speaker's schedule, not a new declared work-schedule fact.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(
        @"\b(?:wish|wishes|wished|hoping|hope\s+to|might|maybe|probably|someday|one\s+day)\b[^.!?;]{0,45}\b(?:have|had|adopt|adopted|getting|got)\s+(?:a\s+|an\s+)?(?:dog|cat|pet|puppy|kitten|house|home|car)\b|\b(?:monday|tuesday|wednesday|thursday|friday|saturday|sunday|today|tomorrow|tonight)\b[^.!?;]{0,50}\b(?:work|shift)\b[^.!?;]{0,20}\b(?:off|early|overtime)\b",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex UncommittedOrBoundedErrandRegex();

    /// <summary>
    /// Only base, third-person and -ing verb forms are listed, so a past form such as "took" cannot
    /// open a match. In "mowing the lawn", the lazy span of at most 30 characters takes " the "
    /// before "lawn".
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(
        @"\b(?:take|takes|taking|do|does|doing|clean|cleans|cleaning|mow|mows|mowing|wash|washes|washing|fold|folds|folding|empty|empties|emptying)\b[^.!?;]{0,30}?\b(?:trash|recycling|dishes|laundry|bathroom|kitchen|lawn|grass|vacuum|floors?|chores?)\b",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex OrdinaryChoreFrameRegex();

    /// <summary>
    /// Both alternatives require a closing time word, so "studying for the bar exam" alone does not
    /// match. Tracing "studying for my chem exam tonight": "studying", then " " before "for", then
    /// " my chem " before "exam", then " " before "tonight". The second alternative covers
    /// handed-in work, as in "submitted my essay today".
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(
        @"\b(?:study|studying|cram|cramming|review|reviewing)\b[^.!?;]{0,55}\b(?:for|on)\b[^.!?;]{0,45}\b(?:test|exam|quiz|finals?|midterm|essay|homework|assignment|paper|project)\b[^.!?;]{0,25}\b(?:today|tonight|tomorrow|tmr|tmrw|right\s+now|rn|later|this\s+(?:afternoon|evening|morning|week|weekend))\b|\b(?:finished|completed|turned\s+in|submitted)\s+(?:my|the|an?|that)\s+[^.!?;]{0,45}\b(?:essay|homework|assignment|paper|worksheet|report)\b[^.!?;]{0,25}\b(?:today|tonight|yesterday|this\s+(?:afternoon|evening|morning))\b",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex RoutineSchoolworkFrameRegex();

    /// <summary>
    /// Anchored at the start, with an optional "I" or "we", so the ride must lead the text. "Taking
    /// the train to Boston tonight" matches: "Taking", "the", "train", then " " before "to Boston",
    /// then " " before "tonight". A destination is required, either "home" or "to" plus a word, and
    /// so is a time word.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(
        @"^\s*(?:(?:i|we)\s+)?(?:tak(?:e|ing)|took|rid(?:e|ing|den))\s+(?:the\s+)?(?:bus|train|subway|metro)\b[^.!?;]{0,45}\b(?:home|to\s+[\p{L}][\p{L}'’-]*)\b[^.!?;]{0,35}\b(?:today|tonight|yesterday|tomorrow|this\s+(?:morning|afternoon|evening))\b",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex TemporaryTransitFrameRegex();

    /// <summary>
    /// Tracing "My boss has me on permanent nights": the first alternative fails because "nights"
    /// is not shifts, schedule or duty. The third alternative then matches "boss has me on
    /// permanent nights". A bare "permanent night shift" is caught by the second alternative.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(
        @"\b(?:has|have|keeps?|put)\s+me\s+on\s+(?:a\s+)?(?:permanent|regular|overnight|night|day|morning|evening|weekend)\s+(?:shifts?|schedule|duty)\b|\b(?:permanent|regular)\s+(?:overnight|night|day|morning|evening|weekend)\s+shifts?\b|\b[\p{L}][\p{L}'’-]*\s+has\s+me\s+on\s+(?:permanent|regular)\s+(?:overnights?|nights?|days?|weekends?)\b",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex ViewerScheduleStateRegex();

    /// <summary>
    /// In the closing alternative, up to three determiner or adjective words may precede the
    /// property noun. For example, "closing on our new place" consumes "our " and "new " and then
    /// "place". The purchase alternative allows one optional determiner and one of old, new or
    /// first, as in "finally got our first house".
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(
        @"\b(?:finally\s+)?(?:got|bought)\s+(?:(?:a|an|my|our|the)\s+)?(?:(?:old|new|first)\s+)?(?:farmhouse|farm\s+house|cabin|house|home|place)\b|\b(?:close|closing)\s+on\s+(?:(?:a|an|my|our|the|new|first|that|this)\s+){0,3}(?:house|home|place|apartment|condo|property|land|cabin|farmhouse|townhouse|flat|studio|duplex|loft)\b",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex ViewerHomeAcquisitionRegex();

    /// <summary>
    /// A third party's divorce is social/gossip colour, not a fact about the
    /// speaker's shared household.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(
        @"\b(?:he|she|they|my\s+(?:cousin|sister|brother|friend|coworker|colleague|roommate))\s+(?:got|was|were|is|are|getting|finalized|finalised)\s+(?:a\s+)?divorc(?:e|ed|ing)\b",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex ThirdPartyDivorceRegex();

    /// <summary>
    /// A relationship milestone of the speaker: a celebrated anniversary, a
    /// stated length of time together, or a divorce.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(
        @"^(?:my\s+)?(?:partner|girlfriend|boyfriend|wife|husband|spouse|fianc[eé]e?)\s+[\p{L}][\p{L}'’-]*\s+and\s+i\s+(?:just\s+)?celebrated\b|^(?:we|my\s+(?:partner|girlfriend|boyfriend|wife|husband|spouse|fianc[eé]e?))\b[^.!?;]{0,35}\b(?:have\s+been\s+)?(?:together|dating|married|engaged)\s+(?:for\s+)?(?:\d+|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve)\s+(?:years?|months?)\b|^my\s+divorce\s+(?:was\s+)?(?:finally\s+)?(?:finalized|completed|granted)\b|^(?:i|we)\s+(?:got|was|were|am|are)\s+divorced\b",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex ViewerRelationshipMilestoneRegex();

    [System.Text.RegularExpressions.GeneratedRegex(
        @"^\s*i\s+(?:left|quit|walked\s+away\s+from)\s+[^.!?;]{1,80}\b(?:and|then)\s+(?:opened|started|launched|founded|built)\s+[^.!?;]{2,80}$",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex ViewerCareerTransitionRegex();

    /// <summary>
    /// A scheduled/ongoing personal program is a timestamped state report,
    /// not a lasting identity declaration.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(
        @"^\s*(?:my|our)\s+(?:[\p{L}][\p{L}'-]*\s+){0,3}(?:program|course|training|certificate|certification)\b[^.!?;]{0,60}\b(?:runs?|continues?|lasts?|goes?)\s+(?:through|until|into)\b",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex ViewerOwnedProgramStateRegex();

    [System.Text.RegularExpressions.GeneratedRegex(
        @"\b(?:we|i)\s+(?:welcomed|had|have|raised|raise)\s+(?:a\s+)?(?:new\s+)?(?:baby|infant|child|daughter|son)\b|\b(?:we|i)\s+(?:became|are)\s+(?:new\s+)?parents?\b",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex ViewerFamilyTransitionRegex();

    [System.Text.RegularExpressions.GeneratedRegex(
        @"\b(?:(?:i|we)\s+(?:am|are|was|were|have been|haven't been|have not been)|i['’]?m|im|we['’]?re)\s+(?:not\s+)?(?:dating|seeing)\s+(?:anyone|someone)\b|\b(?:(?:i|we)\s+(?:am|are)|i['’]?m|im|we['’]?re)\s+single\b",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex ViewerRelationshipStatusRegex();

    /// <summary>
    /// Matches both the affirmative "we are together" and the negatives "we aren't together
    /// anymore" and "we are not together". The pattern itself does not tell them apart.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(
        @"\bwe\s+(?:are|aren't|are not)\s+together(?:\s+anymore)?\b",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex RelationshipStatusChangeRegex();

    [System.Text.RegularExpressions.GeneratedRegex(
        @"^\s*(?:i|we)\s+(?:share|rent|live)\s+(?:an?\s+)?(?:(?:rental|shared|small|large|family|detached|town|mobile)\s+){0,2}(?:apartment|flat|house|home|townhouse)\b|^\s*(?:i|we)\s+(?:have|share)\s+(?:an?\s+)?roommates?\b",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex ViewerLivingArrangementRegex();

    /// <summary>
    /// A short self-fact written without ever naming "I": a new job or pet,
    /// a shift, "from X", "vegan here", a role ("teacher here"), a workplace,
    /// a study or hobby, or a subject-elided pet fact ("Dog sleeping").
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(
        @"^(?:new\s+(?:job|role|puppy|dog|cat|pet|car|house|home|apartment|flat)|(?:night|day|evening|morning)\s+shifts?(?:\s+again)?(?:\s+(?:today|tonight))?|from\s+[\p{L}][\p{L}'-]+|vegan(?:\s+here)?|vegetarian(?:\s+here)?|allergic\s+\S+|(?:dog|cat|pup|puppy|kitten)\s+[\p{L}][\p{L}'-]+|(?:one|two|three|four|five|\d+)\s+(?:kids?|dogs?|cats?)|[\p{L}]{3,}(?:er|or|ist|ian|ant|ent)\s+here|(?:works?|started)\s+at\s+[\p{L}\d][\p{L}\d' -]{1,60}(?:\s+now)?|work(?:ing|in)?\s+(?:\p{L}[\p{L}'-]*\s+){0,3}?at\s+(?:the\s+|a\s+|an\s+|this\s+)?[\p{L}][\p{L}'-]+|work(?:ing|in)?\s+(?:nights?|days?|mornings?|evenings?|overnights?|weekends?)\b|(?:studying|starting|started)\s+[\p{L}\d][\p{L}\d' -]{1,60}|(?:been\s+)?(?:playing|grinding|training|learning)\s+[\p{L}\d][\p{L}\d' -]{1,60}|plays?\s+[\p{L}\d][\p{L}\d' -]{1,60}|went\s+(?:hiking|running|camping|fishing)(?:\s+(?:today|yesterday|this\s+week(?:end)?|last\s+week(?:end)?))?)$",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex ShortSelfContainedFactRegex();

    /// <summary>
    /// Anchored at both ends, and an article or count word after "got" is mandatory. So "got two
    /// new chickens" matches, while "got chickens" does not. The noun phrase may run up to 61
    /// characters of letters, digits, spaces, apostrophes and hyphens.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(
        @"^got\s+(?:(?:an?|the|one|two|three|four|five|six|seven|eight|nine|ten|\d+)\s+)(?:new\s+)?[\p{L}\d][\p{L}\d' -]{0,60}$",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex BareAcquisitionShorthandRegex();

    /// <summary>
    /// Has five alternatives: a stated favorite, a leading like/love-style verb, a whole text
    /// praising one thing ("pizza is the best", anchored at both ends), slang praise found anywhere
    /// ("slaps"), and an "A &gt; B" ranking. "tacos &gt; burritos" matches the last one, which
    /// needs 2 to 45 non-punctuation characters on each side of "&gt;".
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(
        @"^(?:favorite|favourite|fav)\s+\p{L}[\p{L}'-]*(?:\s+(?:is|are))?\s+\S+|^(?:never\s+liked|like|likes|love|loves|hate|hates|prefer|prefers|dislike|dislikes|can'?t\s+stand)\b|^[\p{L}\d][\p{L}\d' -]{1,60}\s+(?:is|are)\s+(?:great|amazing|awesome|delicious|excellent|the\s+best)$|\b(?:is\s+life|is\s+goated|is\s+elite|is\s+everything|clears|slaps|hits\s+different|my\s+comfort|(?:is|are)\s+my\s+thing)\b|^[^.;!?]{2,45}>[^.;!?]{2,45}",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex ExpressivePreferenceRegex();

    [System.Text.RegularExpressions.GeneratedRegex(
        @"^(?:lol|lmao|omg|wow|okay|ok|so|well|finally|just|honestly|actually|lowkey|bro+)[,!:.\s]+",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex LeadingFillerRegex();

    /// <summary>
    /// A bare temporal milestone ("26 this Wednesday") without any ownership
    /// or first-person versus third-person subject. This is narrow metadata
    /// recognition over a short token shape (an integer followed by
    /// "this"/"next" and a weekday), never owner/subject inference.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(
        @"^\d{1,3}\s+(?:this|next)\s+(?:monday|tuesday|wednesday|thursday|friday|saturday|sunday)$",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex AgeMilestoneShorthandRegex();

    /// <summary>
    /// Anchored at both ends, the text must end in one of the listed time phrases, while the
    /// article is optional. Both "bought a kayak yesterday" and "got new boots today" match, but
    /// "got new boots" does not.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(
        @"^(?:got|bought)\s+(?:a\s+|an\s+)?[\p{L}\d][\p{L}\d' -]{1,60}\s+(?:today|yesterday|this\s+week|last\s+(?:week|month))$",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex AcquisitionShorthandRegex();

    [System.Text.RegularExpressions.GeneratedRegex(
        @"\bi'?m\s+(?:an?\s+)?[\p{L}][\p{L}'-]{2,}|\bmy\s+(?:[\p{L}\d][\p{L}\d'-]*\s+){0,2}[\p{L}\d][\p{L}\d'-]*\s+(?:is|are|has|have|was|were)\b|\b[\p{L}\d][\p{L}\d'-]*\s+(?:is|was|has\s+always\s+been)\s+my\s+(?:[\p{L}\d][\p{L}\d'-]*\s*){1,3}\b|\b[\p{L}\d][\p{L}\d'-]*'?s\s+my\s+(?:[\p{L}\d][\p{L}\d'-]*\s*){1,3}\b|\bi(?:'ve)?\s+(?:been\s+)?(?:work|live|study|own|drive|play|listen|read|collect|paint|draw|garden|bake|run|hike|volunteer|coach|teach|make|build|start|started|graduate|graduated|get|got|have|had|adopt)\w*\b",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex OpenSelfDescriptionRegex();

    /// <summary>
    /// The pattern is an unanchored list of whole words. Because plain "is", "with" and "stand" are
    /// in it, any text containing one of them matches, so this reports whether such vocabulary is
    /// present rather than a preference shape.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(
        @"\b(?:favorite|favourite|fav|prefer|enjoy|enjoys|love|loves|hate|hates|can'?t|cannot|stand|dislike|dislikes|obsessed|with|allergic|vegan|vegetarian|comfort|is|life|goated|clears|slaps|hits|different)\b",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex PreferenceLanguageRegex();

    [System.Text.RegularExpressions.GeneratedRegex(@"[\p{L}\d']+")]
    private static partial System.Text.RegularExpressions.Regex WordRegex();

    /// <summary>
    /// The lookup ignores ordinal case, so "My" and "MY" hit the entry "my". The entries use the
    /// shapes WordRegex produces, such as "i'm" and "i've" with an ASCII apostrophe. The set holds
    /// pronouns, articles, auxiliaries, prepositions, fillers and preference verbs.
    /// </summary>
    private static readonly HashSet<string> NonSubjectWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "i", "im", "i'm", "ive", "i've", "me", "my", "mine", "we", "our", "ours",
        "a", "an", "the", "is", "are", "was", "were", "be", "been", "being",
        "have", "has", "had", "do", "does", "did", "to", "for", "from", "in",
        "on", "at", "of", "and", "or", "but", "so", "just", "really", "very",
        "this", "that", "it", "them", "those", "here", "there", "today", "tonight", "now",
        "lol", "lmao", "like", "love", "hate", "favorite", "favourite", "fav",
        "prefer", "enjoy", "dislike"
    };

    /// <summary>
    /// The set holds adverbs, auxiliaries and verb forms, and lookups ignore case. "wont" sits
    /// beside "won't" and "cant" beside "can't", so the apostrophe-less spellings are found as
    /// well.
    /// </summary>
    private static readonly HashSet<string> PetPredicateWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "just", "still", "really", "always", "never", "keeps", "keep", "is", "are",
        "was", "were", "has", "had", "got", "went", "woke", "says", "said",
        "likes", "loves", "hates", "needs", "knocked", "wont", "won't", "cant", "can't"
    };
}
