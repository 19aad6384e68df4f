using System.Text.RegularExpressions;

namespace Beacon.Core;

public static partial class MemoryEligibilityGate
{
    [GeneratedRegex(@"\bused\s+to\b", RegexOptions.IgnoreCase)]
    private static partial Regex UsedToRegex();

    [GeneratedRegex(@"\bno\s+longer\b", RegexOptions.IgnoreCase)]
    private static partial Regex NoLongerRegex();

    [GeneratedRegex(@"\banymore\b", RegexOptions.IgnoreCase)]
    private static partial Regex AnymoreRegex();

    /// <summary>
    /// The last branch is anchored to the start, so only a clause-initial "may" followed by a
    /// letter counts as hedging. The month name "May" in the middle of a sentence is left alone; it
    /// matches only through the "i may " or "we may " branches above.
    /// </summary>
    [GeneratedRegex(
        @"\b(?:hope\s+to|hoping\s+to|plan(?:ning)?\s+to|one\s+day|someday|i\s+might|we\s+might|i\s+may\s+|we\s+may\s+|if\s+i|if\s+we|hopefully|thinking\s+about|considering)\b"
        + @"|\b(?:might|maybe|possibly|perhaps|probably|pretty\s+sure|not\s+sure)\b"
        + @"|\b(?:i|we)\s+guess\b"
        + @"|\bwish(?:es|ing)?\s+(?:i|we|my|if\s+only)\b"
        + @"|^(?:i\s+|we\s+)?may\s+[\p{L}]",
        RegexOptions.IgnoreCase)]
    private static partial Regex ProspectiveMarkerRegex();

    [GeneratedRegex(
        @"\b(?:my|our)\s+[\p{L}]",
        RegexOptions.IgnoreCase)]
    private static partial Regex ViewerOwnedOccasionRegex();

    /// <summary>
    /// The first branch fires on single verbs such as "starts", "turns" or "began" anywhere in the
    /// text, so nearly any clause containing them counts as a state change.
    /// </summary>
    [GeneratedRegex(
        @"\b(?:is\s+(?:in|from|recovering|turning)|just\s+(?:got|had)|starts?|started|begins?|began|graduated|graduating|retired|recovering|turns?|turning)\b"
        + @"|\b(?:getting|got|gotten|is|are|was|were|has|have|had)\s+(?:an?\s+)?(?:engaged|married|promoted|hired|separated|divorced?)\b"
        + @"|\bgot\s+accepted\b"
        + @"|\bwas\s+accepted\b"
        + @"|\bgot\s+(?:his|her|their)\s+(?:driver['’]?s|driving)\s+licen[cs]e\b"
        + @"|\bpassed\s+(?:his|her|their)\s+(?:driving|written)\s+test\b"
        + @"|\bgot\s+(?:his|her|their)\s+first\s+job\b"
        + @"|\b(?:is|are|was|were)\s+(?:coming|visiting|arriving|staying|flying\s+(?:in|out|over|back|home)|heading\s+(?:over|down|up|out|back|home)|travelling|traveling|stopping\s+by|dropping\s+by)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex RelationshipStatePredicateRegex();

    [GeneratedRegex(
        @"(?:^|\b)(?:my|our)\s+\p{L}+\s+(?:and|&)\s+(?:i|we)\b"
        + @"|\b(?:i|we)\s+(?:and|&)\s+my\s+\p{L}+\b"
        + @"|\bme\s+and\s+my\s+\p{L}+\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex FirstPersonSharedActivityRegex();

    [GeneratedRegex(
        @"\b(?:i'?m|i'?ve|we'?re|we'?ve|i|we|im|ive|weve)(?:\s+(?:am|are|is|have|had))?\s+(?:\p{L}+ly\s+)?\p{L}[\p{L}'-]*\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex FirstPersonActivityClauseRegex();

    /// <summary>
    /// The negative lookahead keeps a frequency adverb followed by a determiner or pronoun from
    /// counting as the speaker's own habit. "usually cook dinner" matches, while "usually my
    /// brother cooks" does not, because "my" is on the excluded list.
    /// </summary>
    [GeneratedRegex(
        @"^(?:been\s+(?:an?\s+)?\p{L}[\p{L}'-]*\b|(?:usually|normally|often|typically|generally|always|mostly)\s+(?!(?:my|our|his|her|their|its|the|a|an|this|that|these|those|you|they|he|she|it|we|i|people|everyone|someone|anyone|nobody)\b)\p{L}[\p{L}'-]*\b)",
        RegexOptions.IgnoreCase)]
    private static partial Regex ElidedViewerActivityClauseRegex();

    /// <summary>
    /// Matched only at the start of the clause (every branch is anchored by the outer ^), so the
    /// clause is read as having its first-person subject dropped. For example, "two kids" or
    /// "allergic to peanuts" matches, but "my sister has two kids" does not.
    /// </summary>
    [GeneratedRegex(
        @"^(?:(?:just\s+|only\s+)?(?:one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|thirteen|fourteen|fifteen|sixteen|seventeen|eighteen|nineteen|twenty|thirty|forty|fifty|hundred|\d+)\s+(?:kids?|children|child|sons?|daughters?|boys?|girls?|twins?|babies|baby|toddlers?|dogs?|cats?|pets?|pups?|pupp(?:y|ies)|kittens?|hamsters?|birds?|rabbits?|bunn(?:y|ies)|parrots?|turtles?|lizards?|gerbils?|ferrets?|hedgehogs?|guinea\s+pigs?|fish)\b"
        + @"|(?:\p{L}+ly\s+)?(?:allergic\s+to|(?:severe|serious|bad|mild)\s+allergy\s+to|allergy\s+to|lactose\s+intolerant|gluten\s+intolerant|coeliac|celiac|diabetic|asthmatic|colour?blind|hard\s+of\s+hearing|deaf|vegetarian|vegan|pescatarian)\b"
        + @"|(?:can'?t|cannot|don'?t|doesn'?t|never)\s+(?:eat|drink|have|consume)\s+\p{L}[\p{L}'-]*\b"
        + @"|(?:haven'?t|hasn'?t)\s+(?:eaten|drunk|had|consumed)\s+\p{L}[\p{L}'-]*\b"
        + @"|^diagnosed\s+with\s+\p{L}"
        + @"|^not\s+(?:really\s+|much\s+of\s+)?a\s+(?:big\s+)?fan\s+of\s+\p{L}"
        + @"|(?!my\b|our\b|the\b|a\b|an\b|this\b|that\b|these\b|those\b|his\b|her\b|their\b|its\b|it\b|there\b|i\b|we\b)(?:(?!(?:been|has|have|had|was|were|is|are|am)\b)\p{L}[\p{L}'’-]*,?\s+){0,12}?(?:for\s+(?:the\s+)?(?:(?:about|like|almost|nearly|roughly|around|over|under|more\s+than|less\s+than|just\s+(?:over|under)|a\s+couple\s+of|a\s+few|a)\s+)?(?:(?:one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|thirteen|fourteen|fifteen|sixteen|seventeen|eighteen|nineteen|twenty|thirty|forty|fifty|hundred|\d+)\s+)?(?:years?|months?|weeks?|decades?|seasons?)\b|since\s+(?:\d{4}|\p{L}[\p{L}'’-]*\b(?!\s+(?:is|are|was|were|has|have|does|did|needs?|gets?)\b)))"
        + @"|(?:(?:(?!(?:been|has|have|had|was|were|is|are|am|my|our|his|her|their)\b)\p{L}[\p{L}'’-]*,?\s+){0,12}?(?:after|been)\s+(?:\p{L}[\p{L}'’-]*\s+){0,3}?)?(?:one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|thirteen|fourteen|fifteen|sixteen|seventeen|eighteen|nineteen|twenty|thirty|forty|fifty|hundred|\d+)\s+(?:years?|months?|weeks?|decades?|seasons?)\b"
        + @"|(?:(?:(?!(?:been|has|have|had|was|were|is|are|am)\b)\p{L}[\p{L}'’-]*,?\s+){0,12}?)?been\s+(?:\p{L}[\p{L}'’-]*\s+){0,4}?for\s+(?:the\s+)?(?:(?:about|like|almost|nearly|roughly|around|over|under|more\s+than|less\s+than|just\s+(?:over|under)|a\s+couple\s+of|a\s+few|a)\s+)?(?:(?:one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|thirteen|fourteen|fifteen|sixteen|seventeen|eighteen|nineteen|twenty|thirty|forty|fifty|hundred|\d+)\s+)?(?:years?|months?|weeks?|decades?|seasons?)\b"
        + @"|(?:one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|thirteen|fourteen|fifteen|sixteen|seventeen|eighteen|nineteen|twenty|thirty|forty|fifty|hundred|\d+)\s+(?:years?|months?|weeks?|decades?|seasons?)\b"
        + @"|(?:(?:became|become|paid\s+off|lost|gained|finished|completed|quit|left|switched|joined|began|ran|run|hit|reached|crossed|celebrated|published|released|shipped|launched)\s+(?:a|an|the|my|our|one|two|three|four|five|six|seven|eight|nine|ten|twenty|thirty|forty|fifty|\d)|left\s+[\p{L}][\p{L}'-]*\s+for\s+good)\b"
        + @"|(?:have|had|got|gotten|bought|own|owns|run|runs|manage|manages|operate|operates|drive|drives|keep|keeps|adopted)\s+(?:(?:a|an|the|one|two|three|four|five|six|seven|eight|nine|ten|\d)\s+)?(?:\p{L})[\p{L}'’-]*\b"
        + @"|(?:at|with)\s+(?:\p{L}[\p{L}'’-]*\s+){1,3}now\b"
        + @"|(?:been\s+)?(?:working|workin)\s+(?:\p{L}[\p{L}'’-]*\s+){0,3}?\b(?:overnights?|nights?|days?|mornings?|evenings?|afternoons?|doubles?)\s+(?:at\s+(?:the\s+|a\s+|an\s+)?\p{L})?[^.!?;]{0,24}\b(?:lately|these\s+days|recently|now|nowadays|as\s+of\s+late|currently)\b"
        + @"|(?:care\s+for|tak(?:e|es|ing)\s+care\s+of|caring\s+for|coach(?:es|ing)?)\s+\p{L}"
        + @"|look(?:s|ing)?\s+after\s+(?:my|our)\s+(?:little\s+|older\s+|younger\s+|baby\s+)?(?:kids?|children|child|sons?|daughters?|boys?|girls?|twins?|babies|baby|toddlers?|dogs?|cats?|pets?|pups?|pupp(?:y|ies)|kittens?|hamsters?|birds?|rabbits?|bunn(?:y|ies)|parrots?|turtles?|lizards?|gerbils?|ferrets?|hedgehogs?|guinea\s+pigs?|fish|mom|mum|dad|mother|father|grandma|grandpa|grandmother|grandfather|aunt|uncle|sister|brother|parents?|grandparents?|cousin|nephew|niece|father-in-law|mother-in-law|brother-in-law|sister-in-law|son-in-law|daughter-in-law)\b"
        + @"|pick(?:s|ing)?\s+(?:\p{L}[\p{L}'’-]*\s+){0,3}?up\b"
        + @"|drop(?:s|ping)?\s+(?:\p{L}[\p{L}'’-]*\s+){0,3}?off\b"
        + @"|tak(?:e|es|ing)\s+(?:\p{L}[\p{L}'’-]*\s+){1,4}?to\b"
        + @"|(?:help(?:s|ing|ed)?|assist(?:s|ing|ed)?)\s+(?:my|our)\s+(?:kids?|children|child|sons?|daughters?|boys?|girls?|twins?|babies|baby|toddlers?|dogs?|cats?|pets?|pups?|pupp(?:y|ies)|kittens?|hamsters?|birds?|rabbits?|bunn(?:y|ies)|parrots?|turtles?|lizards?|gerbils?|ferrets?|hedgehogs?|guinea\s+pigs?|fish|mom|mum|dad|mother|father|grandma|grandpa|grandmother|grandfather|aunt|uncle|sister|brother|parents?|grandparents?|cousin|nephew|niece|father-in-law|mother-in-law|brother-in-law|sister-in-law|son-in-law|daughter-in-law)\b)",
        RegexOptions.IgnoreCase)]
    private static partial Regex SpeakerElidedClauseRegex();

    /// <summary>
    /// This repeats the caregiving branches that close SpeakerElidedClauseRegex, but here they are
    /// anchored at the clause start. A change to the relation or pet lists in one pattern should be
    /// mirrored in the other, or the two will disagree on the same clause.
    /// </summary>
    [GeneratedRegex(
        @"^(?:(?:care\s+for|tak(?:e|es|ing)\s+care\s+of|caring\s+for|coach(?:es|ing)?)\s+\p{L}"
        + @"|look(?:s|ing)?\s+after\s+(?:my|our)\s+(?:little\s+|older\s+|younger\s+|baby\s+)?(?:kids?|children|child|sons?|daughters?|boys?|girls?|twins?|babies|baby|toddlers?|dogs?|cats?|pets?|pups?|pupp(?:y|ies)|kittens?|hamsters?|birds?|rabbits?|bunn(?:y|ies)|parrots?|turtles?|lizards?|gerbils?|ferrets?|hedgehogs?|guinea\s+pigs?|fish|mom|mum|dad|mother|father|grandma|grandpa|grandmother|grandfather|aunt|uncle|sister|brother|parents?|grandparents?|cousin|nephew|niece|father-in-law|mother-in-law|brother-in-law|sister-in-law|son-in-law|daughter-in-law)\b"
        + @"|pick(?:s|ing)?\s+(?:\p{L}[\p{L}'’-]*\s+){0,3}?up\b"
        + @"|drop(?:s|ping)?\s+(?:\p{L}[\p{L}'’-]*\s+){0,3}?off\b"
        + @"|tak(?:e|es|ing)\s+(?:\p{L}[\p{L}'’-]*\s+){1,4}?to\b"
        + @"|(?:help(?:s|ing|ed)?|assist(?:s|ing|ed)?)\s+(?:my|our)\s+(?:kids?|children|child|sons?|daughters?|boys?|girls?|twins?|babies|baby|toddlers?|dogs?|cats?|pets?|pups?|pupp(?:y|ies)|kittens?|hamsters?|birds?|rabbits?|bunn(?:y|ies)|parrots?|turtles?|lizards?|gerbils?|ferrets?|hedgehogs?|guinea\s+pigs?|fish|mom|mum|dad|mother|father|grandma|grandpa|grandmother|grandfather|aunt|uncle|sister|brother|parents?|grandparents?|cousin|nephew|niece|father-in-law|mother-in-law|brother-in-law|sister-in-law|son-in-law|daughter-in-law)\b)",
        RegexOptions.IgnoreCase)]
    private static partial Regex ElidedResponsibilityRegex();

    [GeneratedRegex(
        @"\b(?:i|we)\b[^.;!?\u2014]{0,30}\b(?:manage|manages|managed|manageing|run|runs|operate|operates|operated|own|owns|owned)\s+(?:a|an|the|my|our)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex WorkspaceStateRegex();

    /// <summary>
    /// This matches only when a resumed activity opens the clause and uses an "-ing" noun, as in
    /// "back into running".
    /// </summary>
    [GeneratedRegex(
        @"^(?:back|returned|returning|getting\s+back)\s+(?:into|to)\s+\p{L}+ing\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex ResumedActivityStateRegex();

    [GeneratedRegex(
        @"\b(?:i|we)\s+(?:drive|drives|driving|ride|rides|riding|fly|flies|flying)\s+(?:a|an|my|our|the)\s+\p{L}",
        RegexOptions.IgnoreCase)]
    private static partial Regex SimpleVehicleOwnershipRegex();

    /// <summary>
    /// The year slot takes exactly four digits ("got a 2019 civic"). The model list is closed: a
    /// car not listed, and not covered by a generic word such as "car" or "truck", will not match.
    /// </summary>
    [GeneratedRegex(
        @"^\s*(?:i\s+)?(?:got|bought|picked\s+up|received)\s+(?:a|an|my|our|the)?\s*(?:new\s+|used\s+)?(?:\d{4}\s+)?(?:civic|corolla|accord|camry|altima|subaru|outback|forester|rav4|f-?150|mustang|wrangler|crosstrek|pickup|truck|suv|sedan|motorcycle|motorbike|van|car)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex VehicleAcquisitionRegex();

    [GeneratedRegex(@"\b(?:i|we)\s+(?:was|were|am|is)\s+born\b", RegexOptions.IgnoreCase)]
    private static partial Regex BornOnDateRegex();

    /// <summary>
    /// Three forms count as a date: month then day ("March 3rd", "Sept. 12"), day then full month
    /// ("12th of June"), or a bare year from 1900 to 2099. Abbreviated month names are accepted
    /// only in the month-first form.
    /// </summary>
    [GeneratedRegex(
        @"\b(?:january|february|march|april|may|june|july|august|september|october|november|december|jan|feb|mar|apr|jun|jul|aug|sept?|oct|nov|dec)\.?\s+\d{1,2}(?:st|nd|rd|th)?\b"
        + @"|\b\d{1,2}(?:st|nd|rd|th)?\s+(?:of\s+)?(?:january|february|march|april|may|june|july|august|september|october|november|december)\b"
        + @"|\b(?:19|20)\d{2}\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex NounDateAnchorRegex();

    /// <summary>
    /// The first branch needs "name is/was/'s" after the relation or pet noun. The second accepts
    /// "is named/called", but only for the shorter noun list, which has no parents or siblings.
    /// </summary>
    [GeneratedRegex(
        @"\bmy\s+(?:wife|husband|partner|girlfriend|boyfriend|gf|bf|fianc[eé]e?|mom|mum|dad|mother|father|sister|brother|son|daughter|kid|kids|child|children|nephew|niece|cousin|uncle|aunt|grandma|grandpa|grandmother|grandfather|dog|cat|pet|puppy|kitten|hamster|bird|rabbit|bunny)(?:'?s)?\s+name\s+(?:is|'s|was)\b"
        + @"|\bmy\s+(?:wife|husband|partner|girlfriend|boyfriend|gf|bf|fianc[eé]e?|son|daughter|kid|child|dog|cat|pet|puppy|kitten|hamster|bird|rabbit|bunny)\s+is\s+(?:named|called)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex ViewerNamedRelationshipNounRegex();

    [GeneratedRegex(
        @"\b(?:i|we)\s+(?:switched?|switching|changed?|changing)\s+(?:my|our)\s+(?:major|minor|degree|program|field)\b"
        + @"|\b(?:i|we)\s+(?:switched?|changed?|moved?)\s+(?:from\s+\p{L}+\s+)?to\s+\p{L}+\s+(?:major|program|school|university|college)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex AcademicProgramChangeRegex();

    /// <summary>
    /// The capitalized-name branch relies on \p{Lu} to require an uppercase first letter. Since the
    /// regex ignores case, that check may not hold, so a lowercase name might still match there.
    /// </summary>
    [GeneratedRegex(
        @"\b(?:me\s+and\s+(?:my|our)\s+\p{L}+|(?:my|our)\s+\p{L}+\s+and\s+(?:i|me))\s+(?:have\s+|has\s+)?(?:broke\s+up|broken\s+up|split\s+up|separated|are\s+getting\s+(?:a\s+)?divorc(?:e|ed)|got\s+(?:a\s+)?divorc(?:e|ed))\b"
        + @"|\b\p{Lu}[\p{L}']+\s+and\s+(?:i|we)\s+(?:have\s+)?(?:broke\s+up|broken\s+up|split\s+up|separated)\b"
        + @"|\bme\s+and\s+\p{L}[\p{L}']+\s+(?:have\s+)?(?:broke\s+up|broken\s+up|split\s+up|separated)\b"
        + @"|\b(?:i|we)\s+(?:just\s+)?(?:broke\s+up|split\s+up|got\s+divorced|am\s+getting\s+(?:a\s+)?divorc(?:e|ed)|am\s+divorced\s+now)\b"
        + @"|\bi['’]?m\s+(?:getting\s+(?:a\s+)?divorc(?:e|ed)|divorced\s+now)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex RelationshipEndRegex();

    [GeneratedRegex(
        @"\b(?:i|we)\s+(?:do(?:\s+not)?|don'?t|dont|cannot|cant|can'?t|couldnt|will\s+not|won'?t)\s+(?:eat|eats|eating|drink|drinks|drinking|have|haves|having|consume|consumes|consuming|touch|tolerate|handle|process|drive|drives|driving|watch|play|go)\b"
        + @"|\b(?:(?:i|we)\s+(?:am|are|is|was|were)|i['’]?m|im|we['’]?re)\s+(?:not\s+)?(?:\p{L}+[-\s]+)?(?:intolerant|allergic|averse)\b"
        + @"|\b(?:i|we)\s+(?:avoid|refuse|stay\s+away\s+from|steer\s+clear\s+of)\b"
        + @"|\b(?:(?:i|we)\s+(?:am|are)|i['’]?m|im|we['’]?re)\s+(?:\p{L}+ly\s+)?(?:allergic\s+to|lactose\s+intolerant|gluten\s+intolerant|coeliac|celiac|diabetic|asthmatic|vegetarian|vegan|pescatarian)\b"
        + @"|\b(?:i|we)\s+(?:haven['’]?t|hasn['’]?t|have\s+not|has\s+not)\s+(?:had|drunk|drank|eaten|ate|touched|used|gotten|got|played|gone|went)\b[^.!?;]{0,30}\b(?:in\s+(?:(?:one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|\d+)\s+)(?:years?|months?)|since\s+(?:\d{4}|(?:the\s+)?(?:last|past|spring|summer|fall|autumn|winter|january|february|march|april|may|june|july|august|september|october|november|december)|(?:one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|\d+)\s+(?:days?|weeks?|months?|years?)))\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex StatedPersonalConditionRegex();

    [GeneratedRegex(
        @"\b(?:i|we)\s+(?:play|plays|collect|collects|build|builds|make|makes|bake|bakes|brew|brews|garden|gardens|paint|paints|draw|draws|sketch|sketches|write|writes|compose|composes|stream|streams|perform|performs|sing|sings|dance|dances|knit|knits|crochet|crochets|sew|sews|carve|carves|sculpt|sculpts|restore|restores|repair|repairs|refurbish|refurbishes|customize|customizes|upcycle|upcycles|tinker\s+with|lead|leads|mentor|mentors|coach|coaches|host|hosts|organize|organizes|captain|captains|teach|teaches|tutor|tutors|cook|cooks|design|designs|photograph|photographs|edit|edits|code|codes|program|programs|consult|consults|freelance|freelances|farm|farms|deliver|delivers|nurse|nurses)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex SimpleActivityIdentityRegex();

    [GeneratedRegex(
        @"\b(?:i|we)\s+(?:know|knew|knows)\s+how\s+to\s+\p{L}+\b"
        + @"|\b(?:i|we)\s+(?:taught|teach|learning|learned|learnt|am\s+learning|are\s+learning)\s+(?:myself|ourselves|me|us\s+)?\p{L}+\b"
        + @"|\b(?:i|we)\s+(?:speak|speaks|sign|signs|am\s+fluent\s+in|are\s+fluent\s+in)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex EnduringLearnedSkillRegex();

    [GeneratedRegex(
        @"\b(?:i\s*am|i'?m|im|we'?re|weve|we\s+are|we)\s+(?:\d{1,3}|(?:eighteen|nineteen|twenty|thirty|forty|fifty|sixty|seventy)(?:[-\s](?:one|two|three|four|five|six|seven|eight|nine))?|(?:one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|thirteen|fourteen|fifteen|sixteen|seventeen)\b)\s*(?:years?\s*old|yrs?\s*old|yo\b)?"
        + @"|\b(?:i|we)\s+(?:just\s+)?turned\s+\d{1,3}\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex AgeFactRegex();

    /// <summary>
    /// "left" also appears here as a cessation verb, while SpeakerElidedClauseRegex treats "left
    /// ... for good" as a lasting change. How these two are combined decides how such clauses are
    /// classified.
    /// </summary>
    [GeneratedRegex(
        @"\b(?:i|we)\s+(?:stopped?|quit|quitting|gave\s+up|given\s+up|left|paus(?:e|ed|ing))\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex CessationVerbRegex();

    /// <summary>
    /// Counted spans here only go up to twelve in words. SpelledElapsedSpanAgoRegex also covers "a
    /// few", "several" and "many", plus a bare unit such as "years ago".
    /// </summary>
    [GeneratedRegex(
        @"\b(?:(?:one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|\d+)\s+)(?:days?|weeks?|months?|years?)\s+ago\b"
        + @"|\blast\s+(?:week|month|year|spring|summer|fall|autumn|winter|monday|tuesday|wednesday|thursday|friday|saturday|sunday|january|february|march|april|may|june|july|august|september|october|november|december)\b"
        + @"|\b(?:in|back\s+in)\s+(?:19|20)\d{2}\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex ElapsedSpanAgoRegex();

    /// <summary>
    /// The quantifier is optional and \s* allows no space, so "months ago" with no number still
    /// matches.
    /// </summary>
    [GeneratedRegex(
        @"\b(?:a\s+few|several|many|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|\d+)?\s*(?:days?|weeks?|months?|years?)\s+ago\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex SpelledElapsedSpanAgoRegex();
}
