/*
 * Holds case-insensitive regular expressions that classify short first-person text. They cover
 * future plans tied to a time word, goals, completed milestones, recurring habits, relationships
 * and family roles, life changes with their context, and stated likes or dislikes. Each pattern is
 * a private static partial method marked GeneratedRegex, so the regex source generator builds its
 * matcher at compile time and returns a cached instance. The patterns hold no state and need no
 * call order. Most rely on \b word boundaries, while a few anchor with ^ and $ so they only fit a
 * whole short message.
 */
using System.CodeDom.Compiler;
using System.Text.RegularExpressions;

namespace Beacon.Core
{
    public static partial class MemoryEligibilityGate
    {
        [GeneratedRegex(@"\bi\s+started\s+at\b|\bi\s+(?:have|got|adopted)\s+(?:(?:an?|one|two|three|four|five|six|seven|eight|nine|ten|\d+)\s+)(?:new\s+)?(?:dogs?|cats?|pets?|pups?|pupp(?:y|ies)|kittens?|hamsters?|birds?|rabbits?|bunn(?:y|ies))\b|\b(?:i'm|im|i\s+am)\s+recovering\s+from\s+(?:an?\s+)?(?:surgery|operation|procedure|injury)\b|\bmy\s+(?:mom|mum|dad|mother|father|sister|brother|wife|husband|partner|girlfriend|boyfriend|son|daughter|friend|roommate|fiance|fiancee|cousin)\s+just\s+got\s+married\b|\b(?:my|our)\s+(?:[\p{L}][\p{L}'-]*\s+){0,3}(?:just\s+)?(?:turned|turns?|turning|will\s+be)\s+(?:\d{1,2}|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|thirteen|fourteen|fifteen|sixteen|seventeen|eighteen)\b", RegexOptions.IgnoreCase)]
        private static partial Regex AdditionalStablePersonalFactRegex();

        /// <summary>
        /// Matches an event word followed later by a time expression ("interview tomorrow"), a time
        /// expression followed later by a narrower event list ("tomorrow is my interview"), or a
        /// message opening with one word and "next week/month" ("Paris next week"). Without
        /// Singleline, .* stops at a newline, so both parts must sit on the same line.
        /// </summary>
        [GeneratedRegex(@"\b(?:interview|exam|appointment|appt|birthday|bday|turning\s+\d+|trip|vacation|flight|wedding|concert|graduate|graduates|graduation|graduating|moving|move|going|getting\s+(?:an?\s+)?(?:pet|dog|cat|puppy|kitten)|adopting\s+(?:an?\s+)?(?:pet|dog|cat|puppy|kitten)|travel|travels|traveling|travelling|fly|flies|flying|starts?|starting|visit|visiting|surgery|checkup|new\s+job)\b.*\b(?:(?:today|tonight|tomorrow|tmr|tmrw|tmw|this\s+(?:week|weekend|month|spring|summer|fall|autumn|winter)|next\s+(?:week|weekend|month|year|monday|tuesday|wednesday|thursday|friday|saturday|sunday|spring|summer|fall|autumn|winter)|in\s+(?:a|an|one|two|three|four|five|six|seven|eight|nine|ten|\d+)\s+(?:days?|weeks?|months?)|(?:one|two|three|four|five|six|seven|eight|nine|ten|\d+)\s+(?:days?|weeks?|months?)\s+from\s+(?:now|today)|a\s+(?:day|week|month|year)\s+from\s+(?:now|today)|monday|tuesday|wednesday|thursday|friday|saturday|sunday|january|february|march|april|may|june|july|august|september|october|november|december))\b|\b(?:(?:today|tonight|tomorrow|tmr|tmrw|tmw|this\s+(?:week|weekend|month|spring|summer|fall|autumn|winter)|next\s+(?:week|weekend|month|year|monday|tuesday|wednesday|thursday|friday|saturday|sunday|spring|summer|fall|autumn|winter)|in\s+(?:a|an|one|two|three|four|five|six|seven|eight|nine|ten|\d+)\s+(?:days?|weeks?|months?)|(?:one|two|three|four|five|six|seven|eight|nine|ten|\d+)\s+(?:days?|weeks?|months?)\s+from\s+(?:now|today)|a\s+(?:day|week|month|year)\s+from\s+(?:now|today)|monday|tuesday|wednesday|thursday|friday|saturday|sunday|january|february|march|april|may|june|july|august|september|october|november|december))\b.*\b(?:interview|exam|appointment|appt|birthday|trip|vacation|moving|wedding|concert|graduate|graduation|surgery|checkup)\b|^[\p{L}][\p{L}'-]+\s+next\s+(?:week|month)\b", RegexOptions.IgnoreCase)]
        private static partial Regex ValuablePlanRegex();
        /// <summary>
        /// Matches "my/our" plus a 2–81 character name, then starts/begins/happens or "is (on)" and
        /// a near time word, as in "my recital is on friday". Because the name class allows spaces,
        /// backtracking lets multi-word names fit.
        /// </summary>
        [GeneratedRegex(@"\b(?:my|our)\s+[\p{L}\d][\p{L}\d' -]{1,80}\s+(?:(?:starts?|begins?|happens?)\s+|is\s+(?:on\s+)?)(?:today|tonight|tomorrow|this\s+(?:week|weekend|month)|next\s+(?:week|weekend|month)|monday|tuesday|wednesday|thursday|friday|saturday|sunday)\b", RegexOptions.IgnoreCase)]
        private static partial Regex FuturePersonalEventRegex();
        /// <summary>
        /// Anchored at both ends, so the whole message must be a craft verb, "my/our" and an
        /// object, ending exactly on the time word. "finishing my quilt this weekend" matches, but
        /// "finishing my quilt this weekend!" fails on the trailing "!".
        /// </summary>
        [GeneratedRegex(@"^(?:i'?m\s+|i\s+am\s+)?(?:building|making|finishing|starting|repairing|restoring|creating|writing|painting|sewing|installing)\s+(?:my|our)\s+[\p{L}\d][\p{L}\d' -]{1,80}\s+(?:today|tonight|tomorrow|this\s+(?:week|weekend|month)|next\s+(?:week|weekend|month)|monday|tuesday|wednesday|thursday|friday|saturday|sunday)$", RegexOptions.IgnoreCase)]
        private static partial Regex PersonalProjectPlanRegex();

        /// <summary>
        /// Whole-message shorthand of one to three words, then this/next week/weekend/month, with
        /// an optional excited tail and trailing "!" or ".". The lookaheads reject any word ending
        /// in "ing", so "Tokyo next week!" matches while "running next week" does not. A leading
        /// "going" is consumed by the optional prefix.
        /// </summary>
        [GeneratedRegex(@"^(?:going\s+)?(?!\p{L}+ing\b)[\p{L}][\p{L}'-]*\s+(?:(?!\p{L}+ing\b)[\p{L}][\p{L}'-]*\s+){0,2}(?:this|next)\s+(?:week|weekend|month)\b(?:\s+(?:lets\s+go|can't\s+wait|cant\s+wait|finally))?[!.]*$", RegexOptions.IgnoreCase)]
        private static partial Regex DestinationPlanShorthandRegex();

        /// <summary>
        /// An acquisition or ownership verb, then 1–90 characters with no sentence punctuation,
        /// then a semicolon or em dash, then a verb acting on it/that/them/those, and later a time
        /// word. Example: "got a new sewing machine; using it tomorrow". The excluded characters
        /// make the first ; or — close the first clause.
        /// </summary>
        [GeneratedRegex(@"\b(?:got|bought|have|own|made|started)\b[^.!?;\u2014]{1,90}[;\u2014]\s*(?:building|making|finishing|starting|repairing|restoring|creating|writing|painting|sewing|installing|using|taking)\s+(?:it|that|them|those)\b.*\b(?:today|tonight|tomorrow|this\s+(?:week|weekend|month)|next\s+(?:week|weekend|month)|monday|tuesday|wednesday|thursday|friday|saturday|sunday)\b", RegexOptions.IgnoreCase)]
        private static partial Regex ContextCompletedFactRegex();
        [GeneratedRegex(@"\b(?:i|we)\s+(?:usually\s+|often\s+|regularly\s+)?[\p{L}][\p{L}'-]*\s+[\p{L}\d][\p{L}\d' -]{1,80}\s+(?:every\s+(?:day|week|weekend|month|year|morning|evening)|on\s+(?:weekdays|weekends)|most\s+(?:days|weeks|weekends)|for\s+\d+\s+(?:months?|years?))\b|\bi(?:'ve|\s+have)\s+been\s+(?:playing|studying|training|learning|working\s+on)\s+[\p{L}\d][\p{L}\d' -]{1,80}\s+(?:lately|recently|for\s+(?:a|\d+)\s+(?:weeks?|months?|years?))\b", RegexOptions.IgnoreCase)]
        private static partial Regex HabitualPersonalActivityRegex();
        [GeneratedRegex(@"\b(?:i|we)\s+[\p{L}][\p{L}'-]*\s+[\p{L}\d][\p{L}\d' -]{1,80}\s+on\s+repeat\b|\b(?:i(?:'ve|\s+have)\s+)?been\s+(?:playing|grinding|studying|training|learning)\s+[\p{L}\d][\p{L}\d' -]{1,80}\s+(?:lately|recently|all\s+(?:week|month|year))\b", RegexOptions.IgnoreCase)]
        private static partial Regex AdditionalHabitualActivityRegex();

        /// <summary>
        /// The message must open with a subject of up to 61 characters, then "is (the) only
        /// &lt;word&gt; I/we play/watch/…", as in "chess is the only game we play".
        /// </summary>
        [GeneratedRegex(@"^[\p{L}\d][\p{L}\d' -]{0,60}\s+is\s+(?:the\s+)?only\s+[\p{L}][\p{L}'-]*\s+(?:i|we)\s+(?:play|watch|read|listen\s+to|use|collect|make|do)\b", RegexOptions.IgnoreCase)]
        private static partial Regex ExclusivePersonalChoiceRegex();

        /// <summary>
        /// Unanchored, so any of these phrases anywhere counts. "learning" needs a following word,
        /// with or without "to" ("learning guitar", "learning to swim").
        /// </summary>
        [GeneratedRegex(@"\b(?:my\s+goal\s+is|trying\s+to|training\s+for|saving\s+(?:up\s+)?for|studying\s+for|preparing\s+for|working\s+towards?|aiming\s+for|hope\s+to|hoping\s+to|hopefully|want\s+to|learning(?:\s+to)?\s+[\p{L}][\p{L}'-]*|signed\s+up\s+for)\b", RegexOptions.IgnoreCase)]
        private static partial Regex GoalRegex();
        /// <summary>
        /// Whole message: a 2–61 character subject, this/next season/week/month/year, ending on
        /// "hopefully" or "is the goal" ("marathon PR this year hopefully"). Trailing punctuation
        /// makes it fail.
        /// </summary>
        [GeneratedRegex(@"^[\p{L}\d][\p{L}\d' -]{1,60}\s+(?:this|next)\s+(?:season|week|month|year)\s+(?:hopefully|is\s+the\s+goal)$", RegexOptions.IgnoreCase)]
        private static partial Regex CompactGoalRegex();

        [GeneratedRegex(@"\b(?:graduated|graduating|passed|promoted|promotion|got\s+hired|new\s+job|got\s+engaged|engaged|adopted|(?:getting|adopting)\s+(?:an?\s+)?(?:pet|dog|cat|puppy|kitten)|moved\s+(?:into\s+)?(?:an?\s+|my\s+|our\s+|the\s+)?(?:new\s+|first\s+)?(?:apartments?|homes?|houses?|farmhouses?|condos?|flats?|lofts?|duplex(?:es)?|townhous(?:es|e)|cabins?|places?)|(?:got|bought)\s+(?:a\s+|my\s+|our\s+|the\s+)?(?:new\s+|first\s+)?(?:car|house|home|apartment|condo)|paid\s+off|won\s+(?:the|a)|recovered)\b", RegexOptions.IgnoreCase)]
        private static partial Regex MilestoneRegex();

        /// <summary>
        /// Matches "got an interview", "got the interview" or "got interview".
        /// </summary>
        [GeneratedRegex(@"\bgot\s+(?:(?:an?|the)\s+)?interview\b", RegexOptions.IgnoreCase)]
        private static partial Regex AdditionalMilestoneRegex();

        [GeneratedRegex(@"\b(?:i|we)\s+(?:finally\s+)?(?:graduated|passed\s+(?:my|our|the)\s+(?:exam|test|boards|certification)|got\s+(?:my|our)\s+(?:degree|diploma|license|licence|certification|permit|passport))\b|\b(?:i|we)\s+finally\s+got\s+(?:my|our)\s+\p{L}[\p{L}'-]*\s+(?:license|licence|permit|certification|diploma)\b", RegexOptions.IgnoreCase)]
        private static partial Regex AcademicMilestoneRegex();

        [GeneratedRegex(@"\b(?:i|we)\s+(?:lost|gained|dropped|put\s+on)\s+(?:about\s+|almost\s+|nearly\s+|over\s+)?(?:\d+|ten|twenty|thirty|forty|fifty|sixty|seventy|eighty|ninety|one\s+hundred|a\s+lot\s+of)\s*(?:pounds|lbs|kilos|kilograms)\b", RegexOptions.IgnoreCase)]
        private static partial Regex FitnessProgressMilestoneRegex();

        [GeneratedRegex(@"^(?:(?:i|we)\s+)?(?:finally\s+|just\s+)?(?:lost|dropped|paid\s+off|ran|completed|finished)\s+(?:(?:my|our|the)\s+)?first\b|\b(?:i|we)\s+(?:lost|gained|dropped|put\s+on)\s+\d+\s*(?:pounds|lbs|kilos|kilograms)\b|\b(?:i|we)\s+finally\s+(?:paid\s+off|ran|finished|completed)\b|^(?:just\s+|finally\s+)?(?:hit|reached|crossed|celebrated)\s+(?:\d+|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|thirteen|fourteen|fifteen|sixteen|seventeen|eighteen|nineteen|twenty|twenty[- ]five|thirty|forty|fifty)\s+(?:days?|weeks?|months?|years?)\s+[\p{L}]|^\d[\d,.]*[km]\b[^.!?;]{0,25}\bon\s+[\p{L}]", RegexOptions.IgnoreCase)]
        private static partial Regex MetricMilestoneRegex();

        /// <summary>
        /// "my" plus a word ending in 's, s' or a bare s, then a person or pet noun: "my sister's
        /// dog", "my brothers kids". The bare-s form also accepts text without an apostrophe.
        /// </summary>
        [GeneratedRegex(@"\bmy\s+\p{L}[\p{L}'-]*(?:['’]s|s['’]|s)\s+(?:dog|cat|pet|puppy|kitten|hamster|bird|rabbit|bunny|kids?|children|sons?|daughters?|wife|husband|partner|girlfriend|boyfriend|mom|dad|mother|father|sister|brother|uncle|aunt|cousin|grandma|grandpa|friend|roommate|neighbor|neighbour|colleague|coworker|landlord)\b", RegexOptions.IgnoreCase)]
        private static partial Regex ThirdPartyPossessiveSubjectRegex();

        /// <summary>
        /// "meet" needs an I/we subject, but "met my/our &lt;partner or close friend&gt;" matches
        /// with no subject. Since \b sits after the noun, "met my girlfriend's parents" also
        /// matches.
        /// </summary>
        [GeneratedRegex(@"\b(?:i|we)\s+(?:met|meet)\s+(?:my|our)\s+(?:wife|husband|partner|girlfriend|boyfriend|gf|bf|fianc[eé]e?|best\s+friend|closest\s+friend|oldest\s+friend|bestie)\b|\bmet\s+(?:my|our)\s+(?:wife|husband|partner|girlfriend|boyfriend|gf|bf|fianc[eé]e?|best\s+friend|closest\s+friend|oldest\s+friend|bestie)\b", RegexOptions.IgnoreCase)]
        private static partial Regex MetDurableRelationshipPersonRegex();

        /// <summary>
        /// Only the predicate is matched, such as "is basically my best friend" or "became close
        /// friends". There is no subject in the pattern, and both "a" and "my" are optional.
        /// </summary>
        [GeneratedRegex(@"\b(?:is|are|has\s+become|became|is\s+like)\s+(?:basically\s+|pretty\s+much\s+|like\s+|kind\s+of\s+)?(?:a\s+)?(?:my\s+)?(?:best|closest|oldest|longest|childhood|really\s+close|close)\s+(?:friend|friends|buddy|buddies|mate|bestie)s?\b", RegexOptions.IgnoreCase)]
        private static partial Regex RelationshipComplementAfterThirdPartySubjectRegex();

        [GeneratedRegex(@"\bi'?m\s+(?:finally\s+|really\s+|actually\s+|so\s+)?(?:gonna|going\s+to)\s+be\s+an?\s+(?:uncle|aunt|grandma|grandpa|grandmother|grandfather|dad|father|mom|mother|godparent|godmother|godfather)\b", RegexOptions.IgnoreCase)]
        private static partial Regex FamilyRoleTransitionRegex();

        /// <summary>
        /// got/gotten/bought/adopted, optional my/our and a/an, then "first" and any word: "bought
        /// our first house", "got my first tattoo".
        /// </summary>
        [GeneratedRegex(@"\b(?:got|gotten|bought|adopted)\s+(?:(?:my|our)\s+)?(?:an?\s+)?first\s+[\p{L}][\p{L}'-]*\b", RegexOptions.IgnoreCase)]
        private static partial Regex FirstAcquisitionMilestoneRegex();

        [GeneratedRegex(@"\b(?:i|we|i['’]?m|im|we['’]?re|i['’]?ve|ive|we['’]?ve|weve)\s+(?:(?:am|are|have|had)\s+)?(?:been\s+)?(?:(?:finally|recently|now)\s+)?(?:to\s+)?(?:chang(?:e|ed|ing)|switch(?:ed|ing)?|mov(?:e|ed|ing)|rearrang(?:e|ed|ing)|adjust(?:ed|ing)?|reduc(?:e|ed|ing)|cut(?:ting)?\s+back(?:\s+on)?|stop(?:ped|ping)?|quit(?:ting)?|gave\s+up|giv(?:e|ing)\s+up|paus(?:e|ed|ing)|leave|leaving|left|start(?:ed|ing)?|begin|began|beginning|open(?:ed|ing)?|launch(?:ed|ing)?|found(?:ed|ing)?|creat(?:e|ed|ing)|tak(?:e|ing)|took|taken)\b", RegexOptions.IgnoreCase)]
        private static partial Regex LifeChangeActionRegex();

        /// <summary>
        /// A bare connector check, so "when" in a question counts the same as a causal "because".
        /// </summary>
        [GeneratedRegex(@"\b(?:because|since|after|when|now\s+that|so\s+(?:i|we)\s+can|so\s+that|in\s+order\s+to|due\s+to)\b", RegexOptions.IgnoreCase)]
        private static partial Regex NarrativeContextLinkRegex();

        /// <summary>
        /// Needs "my" or "our" directly before the family noun. "the kids" does not match, but "our
        /// kids" does.
        /// </summary>
        [GeneratedRegex(@"\b(?:my|our)\s+(?:mom|mum|dad|mother|father|parent|parents|sister|brother|wife|husband|partner|girlfriend|boyfriend|son|daughter|kid|kids|child|children|baby|family|grandma|grandpa|grandmother|grandfather)\b", RegexOptions.IgnoreCase)]
        private static partial Regex FamilyContextRegex();
        /// <summary>
        /// Needs no possessive. "practice" also appears in VentureContextRegex, so one message
        /// containing it matches both.
        /// </summary>
        [GeneratedRegex(@"\b(?:schedule|shifts?|hours?|workweek|work\s+days?|routine|mornings?|evenings?|weekends?|school\s+runs?|school\s+pickup|daycare|kindergarten|practice|training|team|league|club|classes?|lessons?|commute|household|childcare)\b", RegexOptions.IgnoreCase)]
        private static partial Regex LifeStructureRegex();

        /// <summary>
        /// The pick/drop branches allow up to three words lazily before "up"/"off" ("pick my son
        /// up", "drop the kids off"). watch/look after needs "my/our" and a dependent noun ("look
        /// after our guinea pigs"). "appointments" counts alone.
        /// </summary>
        [GeneratedRegex(@"\b(?:care\s+for|take\s+care\s+of|caring\s+for|support|supporting|help|helping|assist|assisting|raise|raising|coach(?:es|ing|ed)?|pick(?:s|ing)?\s+(?:\p{L}[\p{L}'-]*\s+){0,3}?up\b|drop(?:s|ping)?\s+(?:\p{L}[\p{L}'-]*\s+){0,3}?off\b|school\s+runs?|school\s+pickup|childcare|caregiving|caregivers?|carers?|appointments?|be\s+there\s+for|(?:watch(?:es|ing)?|look(?:s|ing)?\s+after)\s+(?:my|our)\s+(?:little\s+|older\s+|younger\s+|baby\s+)?(?:kids?|children|child|sons?|daughters?|boys?|girls?|twins?|babies|baby|toddlers?|dogs?|cats?|pets?|pups?|pupp(?:y|ies)|kittens?|hamsters?|birds?|rabbits?|bunn(?:y|ies)|parrots?|turtles?|lizards?|gerbils?|ferrets?|hedgehogs?|guinea\s+pigs?|fish|mom|mum|dad|mother|father|grandma|grandpa|grandmother|grandfather|aunt|uncle|sister|brother|parents?|grandparents?|cousin|nephew|niece|father-in-law|mother-in-law|brother-in-law|sister-in-law|son-in-law|daughter-in-law))\b", RegexOptions.IgnoreCase)]
        private static partial Regex ResponsibilityContextRegex();
        /// <summary>
        /// A single business noun anywhere is enough; no ownership word is required.
        /// </summary>
        [GeneratedRegex(@"\b(?:business|company|shop|store|studio|practice|service|brand|non-?profit|restaurant|cafe|bakery|agency|farm|workshop)\b", RegexOptions.IgnoreCase)]
        private static partial Regex VentureContextRegex();

        /// <summary>
        /// "three years", "a few months" and "years of" match, but "a year" does not, because lone
        /// "a" is not in the count list.
        /// </summary>
        [GeneratedRegex(@"\b(?:\d+|one|two|three|four|five|six|seven|eight|nine|ten|several|many|a\s+few)\s+(?:months?|years?)\b|\b(?:months?|years?)\s+of\b", RegexOptions.IgnoreCase)]
        private static partial Regex LongDurationRegex();

        /// <summary>
        /// Only the listed forms count: "build" and "building" match, but "built" does not, and
        /// "plans" fails because \b cannot follow "plan" before the s.
        /// </summary>
        [GeneratedRegex(@"\b(?:plan(?:ned|ning)?|sav(?:ed|ing)|build(?:ing)?|prepar(?:ed|ing)|work(?:ed|ing)\s+towards?|dream(?:ed|ing)?)\b", RegexOptions.IgnoreCase)]
        private static partial Regex LongEffortRegex();

        /// <summary>
        /// Recurrence or long span: "every other week", "on weekends", plural weekdays, "twice a
        /// month", "3 days a week", "for the past two years", "for years", "since 2019", "since we
        /// moved", "forever", "for good". The "since &lt;word&gt;" branch is rejected when the next
        /// word is a verb such as is/was/has, so "since it is late" does not match there, while
        /// "since college" does.
        /// </summary>
        [GeneratedRegex(@"\b(?:(?:every|each)\s+(?:(?:single|other|couple(?:\s+of)?|few|several|many|\d+)\s+)?(?:weekday|weekend|day|week|month|year|morning|afternoon|evening|night|monday|tuesday|wednesday|thursday|friday|saturday|sunday|spring|summer|fall|autumn|winter)s?|on\s+(?:mondays|tuesdays|wednesdays|thursdays|fridays|saturdays|sundays|weekdays|weekends)|(?:mondays|tuesdays|wednesdays|thursdays|fridays|saturdays|sundays)\b|(?:monday|tuesday|wednesday|thursday|friday|saturday|sunday)s?\s+(?:mornings|afternoons|evenings|nights)|most\s+(?:days|weeks|weekends|months|mornings|evenings|nights|afternoons|mondays|tuesdays|wednesdays|thursdays|fridays|saturdays|sundays)|(?:once|twice|\d+\s+times?|(?:one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve)\s+times?|couple\s+of\s+times?)\s+(?:a|per)\s+(?:day|week|month|year)|(?:one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|\d+)\s+(?:days?|times?)\s+(?:a|per)\s+(?:week|month|year)|for\s+(?:(?:the\s+)?(?:last|past)\s+|(?:about|almost|nearly|roughly|around|over|under|more\s+than|less\s+than|just\s+(?:over|under)|a\s+(?:few|couple(?:\s+of)?|good))\s+)?(?:(?:one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|thirteen|fourteen|fifteen|sixteen|seventeen|eighteen|nineteen|twenty|thirty|forty|fifty|hundred|\d+)\s+)?(?:months?|years?)|since\s+(?:\d{4}|(?:i|we)\s+\p{L}+|\p{L}[\p{L}'’-]*\b(?!\s+(?:is|are|was|were|has|have|does|did|needs?|gets?)\b))|forever\b|for\s+good\b)\b", RegexOptions.IgnoreCase)]
        private static partial Regex EstablishedTemporalEvidenceRegex();

        /// <summary>
        /// "like/liked/likes" count unless followed by a number or quantity word, so "like sushi"
        /// matches while "like 5 minutes" does not. The last alternative reads "X &gt; Y"
        /// shorthand, with 2–45 characters on each side and no sentence punctuation.
        /// </summary>
        [GeneratedRegex("\\b(?:favorite|favourite|fav|prefer|enjoy|enjoys|like(?!\\s+(?:\\d|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|couple|few|several)\\b)|liked(?!\\s+(?:\\d|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|couple|few|several)\\b)|likes(?!\\s+(?:\\d|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|couple|few|several)\\b)|love|loves|hate|hates|never\\s+liked|(?:do\\s+not|don'?t)\\s+(?:like|love|enjoy|prefer)|can'?t\\s+stand|cannot\\s+stand|dislike|dislikes|obsessed\\s+with|vegan|vegetarian|my\\s+comfort|is\\s+life|is\\s+goated|clears|slaps|hits\\s+different|(?:is|are)\\s+my\\s+thing|(?:is|are)\\s+(?:great|amazing|awesome|delicious|excellent|the\\s+best)|\\b(?:i|we)\\s+(?:always|usually|constantly|every\\s+time)\\s+(?:order|get|pick|choose|drink|eat|make|grab)\\b|\\bnot\\s+(?:really\\s+|much\\s+of\\s+)?a\\s+(?:big\\s+)?fan\\s+of\\b|^[^.;!?]{2,45}>[^.;!?]{2,45})\\b", RegexOptions.IgnoreCase)]
        private static partial Regex StrongPreferenceRegex();
    }
}
