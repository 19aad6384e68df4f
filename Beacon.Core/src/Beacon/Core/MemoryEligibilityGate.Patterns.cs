using System.Text.RegularExpressions;

namespace Beacon.Core;

public static partial class MemoryEligibilityGate
{
    // The Elided* patterns are the fragments of MemoryEligibilityGate.cs anchored at the clause
    // start, as ElidedResponsibilityRegex anchors its fragment: the subject "I" was dropped.
    [GeneratedRegex("^(?:" + ElidedDependentCountFragment + ")", RegexOptions.IgnoreCase)]
    private static partial Regex ElidedDependentCountRegex();

    [GeneratedRegex("^(?:" + ElidedPersonalConditionFragment + ")", RegexOptions.IgnoreCase)]
    private static partial Regex ElidedPersonalConditionRegex();

    [GeneratedRegex("^(?:" + ElidedRoleTenureFragment + ")", RegexOptions.IgnoreCase)]
    private static partial Regex ElidedRoleTenureRegex();

    [GeneratedRegex("^(?:" + ElidedElapsedSpanFragment + ")", RegexOptions.IgnoreCase)]
    private static partial Regex ElidedElapsedSpanRegex();

    [GeneratedRegex(@"^(?!\p{L}+\s+the\s+(?:stream|chat|live)\b)(?:" + ElidedChangeOfStateFragment + ")", RegexOptions.IgnoreCase)]
    private static partial Regex ElidedChangeOfStateRegex();

    [GeneratedRegex("^(?:" + ElidedPossessionFragment + ")", RegexOptions.IgnoreCase)]
    private static partial Regex ElidedPossessionRegex();

    [GeneratedRegex("^(?:" + ElidedWorkspaceStateFragment + ")", RegexOptions.IgnoreCase)]
    private static partial Regex ElidedWorkspaceStateRegex();

    /// <summary>
    /// A future time word anywhere in the text ("tomorrow", "next monday", "in two weeks", "may").
    /// </summary>
    [GeneratedRegex(@"\b(?<!\b(?:last|past)\s+)" + FutureAnchorFragment + @"\b", RegexOptions.IgnoreCase)]
    private static partial Regex FutureTimeAnchorRegex();

    // Career, school, medical and life occasions worth asking about afterwards.
    [GeneratedRegex(@"\b(?:(?:job\s+)?interviews?|exams?|finals|midterms?|tests?|appointments?|appts?|surger(?:y|ies)|operations?|procedures?|check-?ups?|scans?|x-?rays?|biops(?:y|ies)|weddings?|birthdays?|bdays?|anniversary|graduation|trips?|vacations?|holidays?|flights?|concerts?|move|first\s+day|new\s+job|orientation|due\s+date|court\s+date|hearing)\b", RegexOptions.IgnoreCase)]
    private static partial Regex FollowUpOccasionNominalRegex();

    // Competitions, performances and social occasions, a second list beside the one above.
    [GeneratedRegex(@"\b(?:recitals?|tournaments?|competitions?|races?|(?:half\s+)?marathons?|triathlons?|auditions?|tryouts?|games?|match|meet|shows?|gigs?|performances?|premiere|part(?:y|ies)|reunion|funeral|(?:baby|bridal)\s+shower|prom|festival|conference|convention|presentation|defen[cs]e|(?:first\s+)?date|road\s+trip|cruise|(?:driving|road)\s+test|move-?in|housewarming)\b", RegexOptions.IgnoreCase)]
    private static partial Regex AdditionalFollowUpOccasionNominalRegex();

    /// <summary>
    /// A first-person frame for something coming up ("i start my new job", "we're flying to",
    /// "i have a scan on friday", "got a recital coming up", "my move is coming up"). The caller
    /// pairs it with a future time word.
    /// </summary>
    [GeneratedRegex(@"\b(?:i|we)(?:['’]?m|['’]re|['’]?ll|\s+(?:am|are|will(?:\s+be)?))?\s+(?:(?:finally|officially|also|actually|just|gonna|going\s+to)\s+)?(?:start(?:s|ing)?|begin(?:s|ning)?|graduat(?:e|es|ing)|mov(?:e|ing)\s+(?:to|into|in|out|house|back)|fly(?:ing)?\s+(?:to|out|home|back)|head(?:ing)?\s+(?:to|out|off|home|back)|leav(?:e|ing)\s+for|travel(?:l?ing)?\s+to|go(?:ing)?\s+(?:to|on)\s+(?:a|an|my|our)|getting\s+(?:married|engaged|surgery)|hav(?:e|ing)\s+(?:a|an|my|our)\s+(?:\p{L}[\p{L}'’-]*\s+){1,3}?(?:on|this|next|tomorrow|tonight|today|coming\s+up))\b|(?:^\s*|\b(?:i|we)(?:['’]?ve|\s+have)?\s+)got\s+(?:a|an|my|our)\s+(?:\p{L}[\p{L}'’-]*\s+){1,3}?coming\s+up\b|\b(?:my|our)\s+(?:\p{L}[\p{L}'’-]*\s+){1,3}?(?:is|are)\s+coming\s+up\b", RegexOptions.IgnoreCase)]
    private static partial Regex UpcomingOccasionFrameRegex();

    /// <summary>
    /// The whole message is an occasion and its time: "interview tomorrow", "big exam next week!",
    /// "surgery on friday wish me luck".
    /// </summary>
    [GeneratedRegex(@"^(?:(?:my|our|the|a|an|big|first|job|final|dentist|doctor|vet)\s+){0,2}(?:interview|exam|finals|test|appointment|appt|surgery|operation|procedure|check-?up|scan|wedding|birthday|bday|party|trip|vacation|flight|concert|recital|game|match|tournament|race|marathon|audition|tryouts?|graduation|move|date|show|gig|presentation)s?\s+(?:is\s+|on\s+)?" + FutureAnchorFragment + @"(?:\s+(?:morning|afternoon|evening|night))?(?:\s+(?:finally|lets\s+go|let's\s+go|can'?t\s+wait|wish\s+me\s+luck|yay|ugh))?[!.]*$", RegexOptions.IgnoreCase)]
    private static partial Regex FollowUpEventShorthandRegex();

    /// <summary>
    /// Chat shorthand about the speaker with the "I" dropped: "new job!", "got engaged", "finally
    /// graduated", "30 today", "two years sober". "got it" and "got to go" are not shorthand.
    /// </summary>
    [GeneratedRegex(@"^(?:(?:just|finally|officially|recently|also|now)\s+)*(?:got(?!\s+(?:it|that|this|to|ya|you|em|them|him|her|me)\b)|gotten|passed|graduated|graduating|started|starting|finished|moved|moving|adopted|adopting|bought|quit|retired|retiring|turned|turning|reached|celebrated|engaged|married|promoted|hired|signed\s+up|landed|completed|training\s+for|saving\s+(?:up\s+)?for|working\s+(?:at|as|on|towards?)|new\s+(?:job|role|puppy|dog|cat|kitten|pet|car|house|home|apartment|flat|baby|place|bike)|first\s+(?:day|week|job|car|house|home|apartment|marathon|tattoo)|(?:\d{1,3}|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve)\s+(?:years?|months?|weeks?|days?)\s+(?:sober|clean|smoke[- ]free|married|in)|\d{1,3}\s+(?:today|tomorrow|(?:this|next)\s+\p{L}+))\b", RegexOptions.IgnoreCase)]
    private static partial Regex PersonalShorthandRegex();

    // Play inside the current run, round or stream: "this run i'm going mage", "i'm on wave 12".
    [GeneratedRegex(@"\b(?:this|that|next|last)\s+(?:run|round|match|game|lobby|raid|wave|boss|level|stage|map|quest|mission|dungeon|fight)\b[^.!?;]{0,40}?\b(?:i|we|im|i['’]m|we['’]re)\b|\b(?:i|we)(?:['’]?m|['’]re|\s+am|\s+are)?\s+(?:currently\s+|still\s+|just\s+)?(?:on|at|in|stuck\s+on|stuck\s+at|up\s+to)\s+(?:wave|level|lvl|stage|floor|round|chapter|act|mission)\s+\d+|\b(?:in|on|during)\s+(?:this|today['’]?s|tonight['’]?s)\s+(?:stream|live|session|run|match|lobby)\b|\b(?:i|we)(?:['’]?m|['’]re)?\s+playing\s+as\s+\p{L}[\p{L}'’-]*\s+(?:this\s+(?:game|round|match|run)|today|tonight|rn|right\s+now)\b", RegexOptions.IgnoreCase)]
    private static partial Regex SessionFrameActivityRegex();

    // Ranked ladder standing: "gold 3", "ranked up", "hardstuck", "placement matches", "40 lp".
    [GeneratedRegex(@"\b(?:iron|bronze|silver|gold|plat(?:inum)?|emerald|diamond|masters?|grandmaster|challenger|champion|immortal|ascendant|radiant|legend)\s+[1-5]\b|\b(?:ranked|rank(?:ing)?)\s+(?:up|down)\b|\bde-?rank(?:ed|ing)?\b|\bhard-?stuck\b|\b(?:placement|promo(?:tion)?|promos)\s+(?:matches|games|series)\b|\b\d+\s*(?:lp|rr|mmr|sr|elo)\b|\b(?:climb(?:ed|ing)?|grind(?:ed|ing)?)\s+(?:the\s+)?(?:ranked\s+ladder|ranks)\b", RegexOptions.IgnoreCase)]
    private static partial Regex SessionLadderRegex();

    // A ranked or competitive grind: "grinding ranked", "queueing comp", "grind to diamond".
    [GeneratedRegex(@"\b(?:grind(?:s|ed|ing)?|play(?:s|ed|ing)?|queu(?:e|es|ed|ing|eing)|spamm?(?:ing)?|sweat(?:ing)?|tryhard(?:ing)?)\s+(?:some\s+|more\s+)?(?:ranked|comp(?:etitive)?|solo\s*q(?:ueue)?|duo\s*q(?:ueue)?|ladder)\b|\branked\s+(?:grind|games?|matches?)\b|\bgrind(?:ing)?\s+(?:for|to)\s+(?:rank|elo|mmr|lp|rr|iron|bronze|silver|gold|plat(?:inum)?|emerald|diamond|masters?|grandmaster|challenger|champion|immortal|ascendant|radiant)\b", RegexOptions.IgnoreCase)]
    private static partial Regex RankedGrindRegex();

    // What bounds that grind to this session: tonight, this match, on stream, till I log off.
    [GeneratedRegex(@"\b(?:tonight|today|rn|right\s+now|this\s+(?:stream|session|match|game|round|run|lobby|season)|(?:on|during)\s+(?:the\s+)?(?:stream|live)|all\s+(?:night|day)|(?:till|until)\s+(?:i|we)\s+(?:hit|get|log)|before\s+(?:i|we)\s+(?:log|hop|go)\s+off|after\s+(?:this|the)\s+(?:stream|game|match)|next\s+(?:game|match|round))\b", RegexOptions.IgnoreCase)]
    private static partial Regex SessionObjectRegex();

    // Things a household keeps up: oil, gutters, lawn, bills, filters, trash, laundry...
    [GeneratedRegex(@"\b(?:oil|tires?|tyres?|gutters?|lawn|grass|hedges?|yard|weeds|plants|bills?|taxes|filters?|furnace|boiler|smoke\s+(?:alarms?|detectors?)|batter(?:y|ies)|light\s*bulbs?|trash|garbage|rubbish|bins?|recycling|laundry|dishes|dishwasher|sheets|bedding|towels|car|windows|pool|fridge|freezer)\b", RegexOptions.IgnoreCase)]
    private static partial Regex HouseholdUpkeepObjectRegex();

    // The upkeep done on them: change, replace, mow, water, pay, take out, do the...
    [GeneratedRegex(@"\b(?:chang(?:e|es|ed|ing)|replac(?:e|es|ed|ing)|rotat(?:e|es|ed|ing)|check(?:s|ed|ing)?|top(?:s|ped|ping)?\s+up|refill(?:s|ed|ing)?|clean(?:s|ed|ing)?|mow(?:s|ed|ing)?|trim(?:s|med|ming)?|weed(?:s|ed|ing)?|water(?:s|ed|ing)?|pay(?:s|ing)?|paid|fil(?:e|es|ed|ing)|fix(?:es|ed|ing)?|servic(?:e|es|ed|ing)|wash(?:es|ed|ing)?|fold(?:s|ed|ing)?|(?:take|takes|took|taking)\s+(?:out|in)|empt(?:y|ies|ied|ying)|(?:un)?load(?:s|ed|ing)?|do(?:es|ing)?\s+(?:the|my|our)|did\s+(?:the|my|our))\b", RegexOptions.IgnoreCase)]
    private static partial Regex UpkeepActionRegex();

    // Rooms and surfaces of a home.
    [GeneratedRegex(@"\b(?:house|home|apartment|flat|place|room|rooms|bedroom|bathroom|kitchen|living\s+room|garage|basement|attic|closets?|cupboards?|pantry|fridge|oven|stove|floors?|carpets?|rugs?|windows|counters?|porch|patio|deck|desk|car)\b", RegexOptions.IgnoreCase)]
    private static partial Regex DomesticSpaceObjectRegex();

    // Cleaning them: clean, vacuum, mop, dust, sweep, tidy, scrub, declutter.
    [GeneratedRegex(@"\b(?:(?:deep[- ])?clean(?:s|ed|ing)?|vacuum(?:s|ed|ing)?|hoover(?:s|ed|ing)?|mop(?:s|ped|ping)?|dust(?:s|ed|ing)?|sweep(?:s|ing)?|swept|tid(?:y|ies|ied|ying)|scrub(?:s|bed|bing)?|wip(?:e|es|ed|ing)\s+down|declutter(?:s|ed|ing)?|organi[sz](?:e|es|ed|ing))\b", RegexOptions.IgnoreCase)]
    private static partial Regex RoutineCleaningActionRegex();

    // A shared or community place the chore serves (church, shelter, food bank, club, school).
    [GeneratedRegex(@"\b(?:church|chapel|parish|mosque|temple|synagogue|community\s+(?:center|centre|garden|hall|pool)|food\s+bank|soup\s+kitchen|(?:animal|homeless|women['’]?s)?\s*shelter|charity|non-?profit|volunteer(?:s|ed|ing)?|neighbou?rs?|neighbou?rhood|hoa|pta|club|league|scouts?|youth\s+group|school|library|senior\s+(?:center|centre)|nursing\s+home|retirement\s+home)\b", RegexOptions.IgnoreCase)]
    private static partial Regex CommunitySettingRegex();

    /// <summary>
    /// "I" or "we" as the subject of a clause anywhere ("my sister and i moved", "we're"). "i and"
    /// is not a clause on its own.
    /// </summary>
    [GeneratedRegex(@"\b(?:i|we)(?:['’](?:m|ve|ll|d|re))?\s+(?!(?:and|&|or)\b)\p{L}|\b(?:im|ive|weve)\s+\p{L}", RegexOptions.IgnoreCase)]
    private static partial Regex FirstPersonClauseRegex();

    // The viewer fronted with a relation as joint subject: "me and my wife", "my husband and i".
    [GeneratedRegex(@"^\s*(?:me|i)\s+(?:and|&|n)\s+(?:my|our)\s+(?:best\s+)?(?:mom|mum|dad|mother|father|parents|sister|brother|wife|husband|partner|girlfriend|boyfriend|gf|bf|fianc[eé]e?|son|daughter|kids|children|cousin|uncle|aunt|grandma|grandpa|grandmother|grandfather|grandparents|nephew|niece|friend|bestie|roommate|housemate|family)\b|^\s*(?:my|our)\s+(?:\p{L}+\s+)?(?:mom|mum|dad|mother|father|parents|sister|brother|wife|husband|partner|girlfriend|boyfriend|gf|bf|fianc[eé]e?|son|daughter|kids|children|cousin|uncle|aunt|grandma|grandpa|grandmother|grandfather|grandparents|nephew|niece|friend|bestie|roommate|housemate|family)\s+(?:and|&|n)\s+(?:i|me)\b|^\s*(?:together\s+with|along\s+with|with)\s+(?:my|our)\s+(?:mom|mum|dad|mother|father|parents|sister|brother|wife|husband|partner|girlfriend|boyfriend|fianc[eé]e?|son|daughter|kids|family|friend|bestie)\b[^.!?;]{0,40}?\b(?:i|we)\b", RegexOptions.IgnoreCase)]
    private static partial Regex RelationshipFrontingRegex();

    // The viewer married to someone: "i'm married to Sam", "we've been married to", "married to a nurse".
    [GeneratedRegex(@"\b(?:(?:i|we)(?:\s+(?:am|are|was|were|got|just\s+got|have\s+been|had\s+been)|['’]?ve\s+been|['’]m|['’]re)|im|ive\s+been)\s+(?:(?:happily|newly|recently|just|now|finally|still)\s+)?married\s+to\s+\p{L}|^\s*(?:(?:happily|newly|recently|just|now|finally|still)\s+)?married\s+to\s+\p{L}", RegexOptions.IgnoreCase)]
    private static partial Regex MarriedToRegex();

    /// <summary>
    /// A viewer clause with its subject left out, at the start or after a clause break: "work at
    /// the hospital", "moved back to Ohio", "got diagnosed with ADHD", "..., so moved in with my
    /// mom". Third-person verb forms after a break ("and works at") are not taken.
    /// </summary>
    [GeneratedRegex(@"(?:^|[,;:\u2014]\s*|\b(?:so|then|and\s+now|but\s+now)\s+)(?:(?:just|finally|recently|still|also|currently|now)\s+)?(?:work(?:ed|ing)?\s+(?:at|as|for|in|from)\s+\p{L}|liv(?:e|ed|ing)\s+(?:in|at|near|with)\s+\p{L}|moved\s+(?:to|back\s+to|back\s+home|in\s+with|out\s+of)\b|grew\s+up\s+(?:in|on|with)\s+\p{L}|(?:was\s+)?born\s+(?:in|on)\s+[\p{L}\d]|got\s+(?:diagnosed|married|engaged|divorced|promoted|hired|laid\s+off|accepted|adopted|certified|licensed)\b|was\s+(?:diagnosed|adopted|raised|promoted|hired|laid\s+off|accepted)\b|stud(?:y|ied|ying)\s+\p{L}|majoring\s+in\s+\p{L}|volunteer(?:ed|ing)?\s+(?:at|with|for)\s+\p{L}|retired\s+(?:from|last|in|after)\b)", RegexOptions.IgnoreCase)]
    private static partial Regex UnauthoredViewerClauseRegex();

    // Where the viewer lives or is from: "i live in Leeds", "we moved to Ohio", "i'm based in".
    [GeneratedRegex(@"\b(?:i|we)(?:\s+(?:now|still|currently|just|recently|finally|also))?\s+(?:live|lived|moved|relocated|settled|reside)\s+(?:back\s+|out\s+|down\s+|up\s+|over\s+)?(?:in|to|into|near|outside|by|on)\s+\p{L}|\b(?:i['’]?m|im|i\s+am|we['’]re|we\s+are)\s+(?:now\s+|still\s+|currently\s+|originally\s+)?(?:living|based|located|settled|from)\b|\b(?:i|we)['’]?ve\s+(?:just\s+|recently\s+)?(?:moved|relocated)\s+(?:to|back|into)\b|^(?:(?:now|still|currently)\s+)?(?:live|living|based|moved|relocated)\s+(?:back\s+)?(?:in|to|near|out\s+of)\s+\p{L}", RegexOptions.IgnoreCase)]
    private static partial Regex ViewerLocationStateRegex();

    // The viewer has or owns something: "i have a boat", "we've got two cats". "i have to" is not.
    [GeneratedRegex(@"\b(?:(?:i|we)(?:\s+(?:still|now|also|both))?\s+(?:have|own|keep)|(?:i|we)['’]?ve\s+got|(?:i|we)\s+got)\s+(?!(?:to|been|got|had|it|that|this|them|no|nothing|any|time|fun|work|school|class)\b)(?:(?:a|an|the|some|two|three|four|five|six|seven|eight|nine|ten|\d+|my\s+own|our\s+own)\s+)?\p{L}[\p{L}'’-]*", RegexOptions.IgnoreCase)]
    private static partial Regex ViewerPossessionStateRegex();

    // A possession held now: "have a car now", "own a house these days".
    [GeneratedRegex(@"\b(?:have|has|had|got|gotten|own|owns|drive|drives|keep|keeps|run|runs|manage|manages|adopted|bought)\s+(?:(?:a|an|the|my|our|one|two|three|four|five|six|seven|eight|nine|ten|\d+)\s+)?(?:\p{L}[\p{L}'’-]*\s+){1,3}?(?:now|these\s+days|nowadays)\b", RegexOptions.IgnoreCase)]
    private static partial Regex StandingPossessionNowRegex();

    /// <summary>
    /// Who a related person is: "my sister is a nurse", "my dad is from Ohio", "my son Leo is
    /// autistic", "Sam is my brother", "married to Sam".
    /// </summary>
    [GeneratedRegex(@"\b(?:my|our)\s+(?:(?:older|younger|little|big|baby|twin|step|half|best|oldest|youngest|eldest|middle)\s+)?(?:mom|mum|dad|mother|father|parents|sisters?|brothers?|wife|husband|partner|girlfriend|boyfriend|fianc[eé]e?|sons?|daughters?|kids?|child|cousins?|uncles?|aunts?|grandma|grandpa|grandmother|grandfather|grandparents|nephews?|nieces?|friends?|bestie|roommates?|housemates?|stepdad|stepmom|in-laws)\s+(?:\p{L}[\p{L}'’-]*\s+)?(?:is|are|['’]s|was|were|works\s+as|became|has\s+been)\s+(?:(?:an?)\s+(?!(?:bit|little|lot)\b)\p{L}|(?:from|in\s+the\s+(?:army|navy|military|air\s+force|marines))\b|(?:autistic|deaf|blind|disabled|nonverbal|adopted|retired|pregnant)\b)|\b(?:married|engaged)\s+to\s+(?!(?:it|this|that|the|my\s+(?:job|work|career))\b)\p{L}|\b\p{L}[\p{L}'’-]+\s+(?:is|['’]s)\s+(?:my|our)\s+(?:(?:older|younger|little|big|baby|twin|step|half|best)\s+)?(?:mom|mum|dad|mother|father|sister|brother|wife|husband|partner|girlfriend|boyfriend|fianc[eé]e?|son|daughter|kid|child|cousin|uncle|aunt|grandma|grandpa|nephew|niece|friend|bestie|roommate|housemate)\b", RegexOptions.IgnoreCase)]
    private static partial Regex RelationshipIdentityRegex();

    // A standing attribute of the viewer's own things or body: "my hair is blue", "my knee hurts".
    [GeneratedRegex(@"\b(?:my|our)\s+(?:\p{L}[\p{L}'’-]*\s+)?(?:hair|eyes|eye\s+colou?r|skin|height|blood\s+type|shoe\s+size|voice|accent|handwriting|nickname|middle\s+name|last\s+name|surname|tattoos?|piercings?|glasses|braces|car|truck|van|bike|house|home|apartment|flat|room|bedroom|garden|yard|commute|shifts?|hours|office|uniform)\s+(?:is|are|has|have|was)\s+(?:(?:always|still|naturally|now|really|very|super|pretty|kinda|so)\s+)*\p{L}|\b(?:my|our)\s+(?:bad\s+|left\s+|right\s+|lower\s+)?(?:knees?|back|neck|shoulders?|hips?|wrists?|ankles?|stomach|gut|joints|ears|feet|hands?)\s+(?:always\s+|still\s+|really\s+)?(?:" + HealthConsequenceVerbFragment + @")\b", RegexOptions.IgnoreCase)]
    private static partial Regex PossessiveAttributeStateRegex();

    // Substance an established timing can attach to: work, school, family, care, therapy, a team.
    [GeneratedRegex(@"\b(?:job|work(?:s|ed|ing)?|career|shifts?|business|company|school|college|university|class(?:es)?|degree|stud(?:y|ies|ying)|kids?|children|son|daughter|family|wife|husband|partner|parents?|mom|mum|dad|grandma|grandpa|church|volunteer(?:s|ed|ing)?|team|league|club|band|choir|coach(?:es|ing)?|train(?:s|ed|ing)?|therapy|physio(?:therapy)?|rehab|treatment|dialysis|chemo|recovery|sober|marathons?|practice|lessons?|piano|guitar|violin|drums|language|dogs?|cats?|pets?|garden|farm|shop|bakery|restaurant)\b", RegexOptions.IgnoreCase)]
    private static partial Regex MeaningfulEstablishedContextRegex();

    /// <summary>
    /// A daily self-care routine with nothing to ask about: "i brush my teeth every morning", "i
    /// shower before bed", "every night i go to bed at 11"; not one tied to work, school or practice.
    /// </summary>
    [GeneratedRegex(@"^(?!.*\b(?:work(?:s|ing)?|shifts?|jobs?|school|class(?:es)?|practice|training)\b).*?(?:\b(?:brush(?:es|ing)?\s+(?:my|our)\s+(?:teeth|hair)|floss(?:es|ing)?|shower(?:s|ing)?|bath(?:e|es|ing)|(?:take|takes|taking|have|having)\s+(?:a\s+)?(?:shower|bath|nap)|nap(?:s|ping)?|wash(?:es|ing)?\s+(?:my|our)\s+(?:face|hair|hands)|(?:go|goes|going|get|gets|getting)\s+to\s+(?:bed|sleep)|(?:wake|wakes|waking|get|gets|getting)\s+up|(?:eat|eats|eating|have|has|having)\s+(?:my\s+)?(?:breakfast|lunch|dinner)|drink(?:s|ing)?\s+(?:some\s+)?water|make\s+(?:my|the)\s+bed|get(?:s|ting)?\s+dressed|shav(?:e|es|ing)|moisturi[sz](?:e|es|ing)|do(?:es|ing)?\s+my\s+(?:skincare|hair|makeup))\b[^.!?;]{0,40}?\b(?:every|each|daily|nightly|twice\s+a\s+day|once\s+a\s+day|in\s+the\s+morning|at\s+night|before\s+bed)\b|\b(?:always|usually|daily|every\s+(?:morning|night|day|evening))\b[^.!?;]{0,25}?\b(?:brush|floss|shower|bathe|nap|shave|wake\s+up|get\s+up|go\s+to\s+bed|make\s+my\s+bed)\b)", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    private static partial Regex TrivialSelfMaintenanceRoutineRegex();
}
