// Pure facet-shape eligibility predicate for memory: decides whether a user
// record qualifies to enter memory bookkeeping at all, based on shape.
//
// This is an eligibility predicate, not a quality score: "I baked a lemon
// sheet cake for a bake sale" is rich and gates OUT (no durable subject);
// "my dog Bowie" is thin and quality-neutral but gates IN.

namespace Beacon.Core;

/// <summary>
/// Facet-shape eligibility predicate: does a user record enter memory
/// bookkeeping at all? A record is eligible iff it establishes at least one
/// durable personal subject — a self-descriptor ("I'm / I am / my name is"),
/// a durable relationship or responsibility naming a person, pet, or
/// household member, a personal health condition or allergy, or a personal
/// profile fact (home city, occupation, employer, tenure) — or an enduring
/// first-person preference naming a specific subject.
/// Bare imperatives, task data, and subject-free conversation are declined.
/// This is an eligibility predicate, not a quality score.
/// Subject anchoring: a preference gates in iff it names a specific
/// subject — "I hate cilantro", "I can't stand cilantro", and "I like the
/// framework design" do; vague "I like it", "I love that", "I like coming
/// home" do not.
///
/// Responsibility-shaped disclosures ("I care for my mom", "I help care
/// for my niece", "take care of my dog Bowie") gate IN.
/// </summary>
public static partial class MemoryEligibilityGate
{
    // Elided-verb health consequence alternation.
    private const string HealthConsequenceVerbFragment =
        @"hurts?|aches?|upsets?\s+(?:my|his|her|their|our)\s+stomach|bothers?\s+me" +
        @"|irritates?\s+me|aggravates?\s+(?:it|me)|triggers?\s+(?:a\s+reaction|me)" +
        @"|messes?\s+with\s+me|breaks?\s+me\s+out" +
        @"|makes?\s+me\s+(?:(?:\p{L}+ly|so|pretty|quite|really|very)\s+)?" +
            @"(?:sick|ill|nauseous|nauseated|break\s+out|feel\s+(?:sick|awful|terrible|ill))";
    /// <summary>
    /// The irregular plurals "puppies", "kitties", "bunnies" and "ponies" are spelled out, because
    /// a trailing s? cannot form them.
    /// </summary>
    private const string OwnedPetSpecies =
        @"dogs?|cats?|pets?|pupp(?:y|ies)|kittens?|kitt(?:y|ies)|hamsters?|birds?|rabbits?|bunn(?:y|ies)|parakeets?|finches?|parrots?|cockatiels?|budgies?" +
        @"|fish|turtles?|tortoises?|geckos?|lizards?|snakes?|ferrets?|guinea\s+pigs?|chickens?|ducks?|goats?|horses?|pon(?:y|ies)";
    /// <summary>
    /// "just two kids" or "only one cat". The \b keeps "cats" from counting as a match on "catsup".
    /// </summary>
    private const string ElidedDependentCountFragment =
        @"(?:just\s+|only\s+)?(?:" + CountWordsFragment + @")" +
        @"\s+(?:" + DependentNounsFragment + @")\b";
    /// <summary>
    /// Only the "diagnosed with" and "not a fan of" branches are anchored with ^. Every other
    /// branch can match mid-text, so the caller's anchoring decides how far in they may appear.
    /// </summary>
    private const string ElidedPersonalConditionFragment =
        @"(?:\p{L}+ly\s+)?(?:allergic\s+to|(?:severe|serious|bad|mild)\s+allergy\s+to|allergy\s+to" +
        @"|lactose\s+intolerant|gluten\s+intolerant|coeliac|celiac|diabetic|asthmatic" +
        @"|colour?blind|hard\s+of\s+hearing|deaf|vegetarian|vegan|pescatarian)\b" +
        // "I can't eat gluten" / "I don't eat pork" / "I haven't eaten dairy".
        @"|(?:can'?t|cannot|don'?t|doesn'?t|never)\s+(?:eat|drink|have|consume)\s+\p{L}[\p{L}'-]*\b" +
        @"|(?:haven'?t|hasn'?t)\s+(?:eaten|drunk|had|consumed)\s+\p{L}[\p{L}'-]*\b" +
        @"|^diagnosed\s+with\s+\p{L}" +
        @"|^not\s+(?:really\s+|much\s+of\s+)?a\s+(?:big\s+)?fan\s+of\s+\p{L}";
    /// <summary>
    /// Third branch covers "been a nurse for 8 years": "been", up to four filler words ("a nurse"),
    /// "for", count "8", span "years". The first branch refuses a lead-in holding "been", so this
    /// branch is what matches that shape.
    /// </summary>
    private const string ElidedRoleTenureFragment =
        // "I've been a nurse for 8 years": a lead-in of at most 12 words that
        // holds no pronoun/determiner start and no copular/auxiliary verb,
        // followed by a "for <span>" or "since <year/word>" tenure clause.
        @"(?!my\b|our\b|the\b|a\b|an\b|this\b|that\b|these\b|those\b" +
        @"|his\b|her\b|their\b|its\b|it\b|there\b|i\b|we\b)" +
        @"(?:(?!(?:been|has|have|had|was|were|is|are|am)\b)\p{L}[\p{L}'’-]*,?\s+){0,12}?" +
        @"(?:for\s+(?:the\s+)?(?:(?:" + SpanHedgeFragment + @")\s+)?(?:(?:" + CountWordsFragment + @")\s+)?(?:" + SpanNounsFragment + @")\b" +
        @"|since\s+(?:\d{4}|\p{L}[\p{L}'’-]*\b(?!\s+(?:is|are|was|were|has|have|does|did|needs?|gets?)\b)))" +
        // Count + span, optionally after "after"/"been", and "been ... for <span>".
        @"|(?:(?:(?!(?:been|has|have|had|was|were|is|are|am|my|our|his|her|their)\b)\p{L}[\p{L}'’-]*,?\s+){0,12}?(?:after|been)\s+(?:\p{L}[\p{L}'’-]*\s+){0,3}?)?(?:" + CountWordsFragment + @")\s+(?:" + SpanNounsFragment + @")\b" +
        @"|(?:(?:(?!(?:been|has|have|had|was|were|is|are|am)\b)\p{L}[\p{L}'’-]*,?\s+){0,12}?)?been\s+(?:\p{L}[\p{L}'’-]*\s+){0,4}?for\s+(?:the\s+)?(?:(?:" + SpanHedgeFragment + @")\s+)?(?:(?:" + CountWordsFragment + @")\s+)?(?:" + SpanNounsFragment + @")\b";
    /// <summary>
    /// Needs a count word or number before the span noun, so "40 weeks pregnant" matches and a bare
    /// "weeks" does not.
    /// </summary>
    private const string ElidedElapsedSpanFragment =
        // Elapsed-span counts: "40 weeks pregnant", "6 months married",
        // "a few weeks sober".
        @"(?:" + CountWordsFragment + @")\s+" +
        @"(?:" + SpanNounsFragment + @")\b";
    /// <summary>
    /// The "left X for good" branch has no determiner and takes any one word, as in "left Ohio for
    /// good".
    /// </summary>
    private const string ElidedChangeOfStateFragment =
        // Change-of-state verbs: "I became a registered nurse",
        // "...paid off the mortgage".
        @"(?:(?:became|become|paid\s+off|lost|gained|finished|completed|quit|left|switched|joined" +
        @"|began|ran|run|hit|reached|crossed|celebrated|published|released|shipped|launched)" +
        @"\s+(?:a|an|the|my|our|one|two|three|four|five|six|seven|eight|nine|ten|twenty|thirty|forty|fifty|\d)" +
        @"|left\s+[\p{L}][\p{L}'-]*\s+for\s+good)\b";
    /// <summary>
    /// After an optional determiner or count, any single word is accepted as the object. Object
    /// meaning is not checked here.
    /// </summary>
    private const string ElidedPossessionFragment =
        // Possession verbs as literal alternations, followed by an optional
        // determiner or count and an object word.
        @"(?:have|had|got|gotten|bought|own|owns" +
        @"|run|runs|manage|manages|operate|operates" +
        @"|drive|drives|keep|keeps|adopted)" +
        @"\s+(?:(?:a|an|the|one|two|three|four|five|six|seven|eight|nine|ten|\d)\s+)?(?:\p{L})[\p{L}'’-]*\b";
    /// <summary>
    /// [^.!?;]{0,24} lets at most 24 characters sit between the shift noun and the time word, and
    /// never lets them cross sentence punctuation. "working nights at the shop lately" fits; a time
    /// word in the next sentence does not.
    /// </summary>
    private const string ElidedWorkspaceStateFragment =
        // Current workplace state: "at <place> now", "been working late
        // nights at the shop lately".
        @"(?:at|with)\s+(?:\p{L}[\p{L}'’-]*\s+){1,3}now\b" +
        @"|(?:been\s+)?(?:working|workin)\s+(?:\p{L}[\p{L}'’-]*\s+){0,3}?\b(?:overnights?|nights?|days?|mornings?|evenings?|afternoons?|doubles?)" +
        @"\s+(?:at\s+(?:the\s+|a\s+|an\s+)?\p{L})?[^.!?;]{0,24}\b(?:lately|these\s+days|recently|now|nowadays|as\s+of\s+late|currently)\b";
    private const string CloseRelativeNounsFragment =
        "mom|mum|dad|mother|father|grandma|grandpa|grandmother|grandfather|aunt|uncle|sister|brother|parents?|grandparents?" +
        @"|cousin|nephew|niece|father-in-law|mother-in-law|brother-in-law|sister-in-law|son-in-law|daughter-in-law";
    /// <summary>
    /// The "look after" and "help" branches require "my" or "our" plus a dependant or relative
    /// noun. The "care for" branches accept any following letter, so "care for Sarah" gates in too.
    /// </summary>
    private const string ElidedResponsibilityFragment =
        // Responsibility/caregiving disclosures — "I care for my mom",
        // "take care of my dog Bowie", "I pick Sarah up after work".
        @"(?:care\s+for|tak(?:e|es|ing)\s+care\s+of|caring\s+for|coach(?:es|ing)?)\s+\p{L}" +
        @"|look(?:s|ing)?\s+after\s+" +
        @"(?:my|our)\s+(?:little\s+|older\s+|younger\s+|baby\s+)?" +
        @"(?:" + DependentNounsFragment + @"|" + CloseRelativeNounsFragment + @")\b" +
        @"|pick(?:s|ing)?\s+(?:\p{L}[\p{L}'’-]*\s+){0,3}?up\b" +
        @"|drop(?:s|ping)?\s+(?:\p{L}[\p{L}'’-]*\s+){0,3}?off\b" +
        @"|tak(?:e|es|ing)\s+(?:\p{L}[\p{L}'’-]*\s+){1,4}?to\b" +
        @"|(?:help(?:s|ing|ed)?|assist(?:s|ing|ed)?)\s+(?:my|our)\s+(?:" + DependentNounsFragment + @"|" + CloseRelativeNounsFragment + @")\b";
    /// <summary>
    /// Spliced inside a (?:...) group by every user, because a bare alternation would otherwise
    /// split the enclosing pattern at each "|". This is a regular string, so "\\d+" reaches the
    /// regex as \d+ and matches counts like "12".
    /// </summary>
    private const string CountWordsFragment =
        "one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|thirteen|fourteen|fifteen|sixteen|seventeen|eighteen|nineteen|twenty|thirty|forty|fifty|hundred|\\d+";
    private const string DependentNounsFragment =
        "kids?|children|child|sons?|daughters?|boys?|girls?|twins?|babies|baby|toddlers?|dogs?|cats?|pets?|pups?|pupp(?:y|ies)|kittens?|hamsters?|birds?|rabbits?|bunn(?:y|ies)|parrots?|turtles?|lizards?|gerbils?|ferrets?|hedgehogs?|guinea\\s+pigs?|fish";
    private const string SpanNounsFragment = "years?|months?|weeks?|decades?|seasons?";
    /// <summary>
    /// Alternation order matters here: "a\s+couple\s+of" and "a\s+few" are tried before the bare
    /// "a" that ends the list. Moving "a" earlier would stop "a couple of years" from matching as a
    /// whole.
    /// </summary>
    private const string SpanHedgeFragment =
        "about|like|almost|nearly|roughly|around|over|under|more\\s+than|less\\s+than|just\\s+(?:over|under)|a\\s+couple\\s+of|a\\s+few|a";
    /// <summary>
    /// Bare weekday and month names match on their own, so "may" also matches the modal verb unless
    /// the caller restricts case or context.
    /// </summary>
    private const string FutureAnchorFragment =
        @"(?:today|tonight|tomorrow|tmr|tmrw|tmw" +
        @"|this\s+(?:week|weekend|month|spring|summer|fall|autumn|winter)" +
        @"|next\s+(?:week|weekend|month|year|monday|tuesday|wednesday|thursday|friday|saturday|sunday|spring|summer|fall|autumn|winter)" +
        @"|in\s+(?:a|an|one|two|three|four|five|six|seven|eight|nine|ten|\d+)\s+(?:days?|weeks?|months?)" +
        @"|(?:one|two|three|four|five|six|seven|eight|nine|ten|\d+)\s+(?:days?|weeks?|months?)\s+from\s+(?:now|today)" +
        @"|a\s+(?:day|week|month|year)\s+from\s+(?:now|today)" +
        @"|monday|tuesday|wednesday|thursday|friday|saturday|sunday" +
        @"|january|february|march|april|may|june|july|august|september|october|november|december)";
}
