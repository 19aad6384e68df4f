/*
 * Supplies the text helpers and the phrase patterns that a deterministic memory gate uses to sort
 * short chat-style messages into kinds such as questions, commands, reactions, passing states and
 * lasting personal facts. Each pattern declared here is built by the GeneratedRegex source
 * generator and matches case-insensitively. Some are anchored at the message start, so they judge
 * the shape of the whole message. Others find a phrase anywhere in it. No state is held between
 * calls: the helpers depend only on their arguments.
 */
using System.Text.RegularExpressions;

namespace Beacon.Core;

/// <summary>
/// Deterministic pre-memory utility gate.
/// </summary>
public static partial class MemoryEligibilityGate
{
    /// <summary>
    /// Returns the text after the furthest end of any AnymoreRegex or NoLongerRegex match. For
    /// example, if one match ends at index 10 and another ends at 25, it returns signal[25..]. If a
    /// match ends at the last character, the result is empty.
    /// </summary>
    private static string ReplacementClause(string signal)
    {
        // -1 means no match was found, and it keeps the whole signal as the result.
        var start = -1;
        // Matches are compared by their end offset rather than their order, so the two loops can
        // run in either order and the furthest end still wins.
        foreach (Match match in AnymoreRegex().Matches(signal))
        {
            start = Math.Max(start, match.Index + match.Length);
        }

        foreach (Match match in NoLongerRegex().Matches(signal))
        {
            start = Math.Max(start, match.Index + match.Length);
        }

        // The range slice copies from start to the end of the string, and start is never past
        // signal.Length.
        return start < 0 ? signal : signal[start..];
    }

    /// <summary>
    /// Builds a decision whose leading flag is false and whose subject role is Unknown. Utility and
    /// interpretation default to 0m, so most callers only need to pass the reason.
    /// </summary>
    private static MemoryEligibilityDecision Reject(
        string reason,
        decimal utility = 0m,
        decimal interpretation = 0m) => new(
        false,
        MemorySubjectRole.Unknown,
        utility,
        interpretation,
        reason);

    /// <summary>
    /// Looks for a question word at the message start, after any leading whitespace. The trailing
    /// \b stops partial words, so "how do I" matches but "however" does not.
    /// </summary>
    [GeneratedRegex(
        @"^\s*(?:what|whats|what's|where|wheres|where's|when|who|why|how|is|are|am|do|does|did|can|could|should|would|will|anyone|anybody)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex QuestionRegex();

    /// <summary>
    /// Looks for an imperative at the start, optionally after "!", "/" or "please ". In
    /// "res(?!\b)\w*" the lookahead rejects a bare "res", while longer words such as "resurrect"
    /// still qualify. "turn the lights off" matches through the turn-on/off branch.
    /// </summary>
    [GeneratedRegex(
        @"^\s*(?:!|/|please\s+)?(?:click|type|use|open|close|show|hide|tell|say|play|stop|pause|ban|mute|follow|subscribe|check|grab|switch|bring|get|put|look\s+at|see\s+chat\b|chat\s*,|turn\s+(?:around|(?:a|the|my|your|this|that)\s+\w+\s+(?:on|off))|revive|rez|heal|res(?!\b)\w*|come\s+here)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex CommandRegex();

    /// <summary>
    /// Matches only when the whole message is a single reaction token with nothing around it but
    /// punctuation, symbols or whitespace. "lol!!!" and " gg " match, but "lol ok" fails at $.
    /// </summary>
    [GeneratedRegex(
        @"^[\p{P}\p{S}\s]*(?:lol|lmao|lmfao|rofl|haha+|hehe+|gg|ez|true|fr|frfr|facts|same|mood|bruh|bro|yikes|oof|rip|w|l|ok|okay|yes|yeah|no|nah|wow|omg|nice|cool|wild|crazy)[\p{P}\p{S}\s]*$",
        RegexOptions.IgnoreCase)]
    private static partial Regex PureReactionRegex();

    /// <summary>
    /// Finds first-person momentary states anywhere in the message. "im really tired rn" matches,
    /// because any number of intensifiers may come before the state word and a time word may follow
    /// it. Other branches cover "i'm at work", "i just died", meals, and "my rank is".
    /// </summary>
    [GeneratedRegex(
        @"\bi'?m\s+(?:(?:a\s+(?:bit|little)|really|very|pretty|kinda|kind\s+of)\s+)*(?:back|here|tired|sleepy|hungry|bored|confused|lost|lagging|winning|losing|dead|dying|done|ready|watching|listening|playing|cooking|eating|crying|screaming|late|fine|okay|ok|good|bad|mad|sad|happy|cold|hot)(?:\b|\s+(?:rn|right\s+now|today|tonight)\b)|\bi'?m\s+at\s+(?:work|school|home|the\s+(?:store|shop|gym))\b|\bi\s+(?:just\s+)?(?:died|won|lost|fell|spawned|respawned|disconnected)\b|\bi\s+(?:ate|had)\b.*\b(?:breakfast|lunch|dinner|today|tonight)\b|\bmy\s+(?:rank|level|score)\s+is\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex TransientStateRegex();

    /// <summary>
    /// Finds technical terms, or gameplay judgements. A bare "mic" counts, but the lookbehind
    /// excludes "open mic". "the boss was hard" matches because "the boss" is followed later by an
    /// evaluation word.
    /// </summary>
    [GeneratedRegex(
        @"\b(?:obs|bitrate|websocket|socket|codec|fps|frames?|server|api|plugin|settings?|button|screen|audio|microphone)\b|(?<!open\s)\bmic\b|\b(?:this|the|my)\s+(?:stream|live|game|match|round|lobby|boss|level)\b.*\b(?:lag|lagging|bug|broken|crash|crashed|easy|hard|fun|boring|sucks?|good|bad|win|lose|lost|died)\b|\b(?:won|lost|passed)\s+(?:the|this)\s+(?:match|round|game|level)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex TechnicalOrGameplayRegex();

    /// <summary>
    /// Needs a demonstrative or "my" plus a screen or scene noun, then a later look, feel or motion
    /// word. For example, "the timer looks slow".
    /// </summary>
    [GeneratedRegex(
        @"\b(?:this|that|the|my)\s+(?:menu|camera|overlay|button|panel|animation|round|map|scoreboard|sound\s+effect|icon|counter|score|label|arrow|timer|screen|card|box)\b.*\b(?:look|looks|feel|feels|sound|sounds|move|moves|flash|flashes|work|works|broken|great|nice|small|tiny|slow|fast|at\s+\w+)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex CurrentArtifactRegex();

    /// <summary>
    /// Finds ongoing aims or standing personal topics anywhere in the message, such as "saving for
    /// a car" or "my goal".
    /// </summary>
    [GeneratedRegex(
        @"\b(?:trying\s+to|training\s+for|saving\s+for|studying\s+for|working\s+towards?|hope\s+to|planning\s+to|my\s+(?:goal|favorite|favourite|job|school|dog|cat|birthday))\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex DurableIntentRegex();

    /// <summary>
    /// Finds a third-person pronoun, or "this guy"/"that girl", followed later by a state or speech
    /// verb, as in "she said it was fine". The second branch catches "her birthday is".
    /// </summary>
    [GeneratedRegex(
        @"\b(?:he|she|they|him|her|them|this\s+guy|that\s+girl)\b.*\b(?:is|are|was|were|has|have|hates?|loves?|likes?|said|says?)\b|\b(?:his|her|their)\s+\p{L}+\s+(?:is|are|was|were|starts?|happens?|falls?)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex AmbiguousThirdPartyRegex();

    /// <summary>
    /// Matches "my" plus an optional qualifier plus a family or friend noun. For example, "my
    /// little sister" and "my best friend".
    /// </summary>
    [GeneratedRegex(
        @"\bmy\s+(?:(?:best|closest|oldest|longest|childhood|main|only|youngest|new|little|big|cousin|partner|ex)\s+)?(?:moms?|mums?|dads?|mothers?|fathers?|parents?|sisters?|brothers?|wife|wives|husbands?|partner|girlfriends?|boyfriends?|gf|bf|sons?|daughters?|child|children|kids?|bab(?:y|ies)|toddlers?|family|friends?|bestie|buddies?|roommates?|housemates?|fiance|fiancee|nephews?|nieces?|cousins?|uncles?|aunts?|grandmas?|grandpas?|caregiver|carer)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex NamedViewerRelationshipRegex();

    /// <summary>
    /// Anchored relation word with no "my". The occupation word needs at least three letters, so
    /// "sister is a nurse" matches while "sister is ok" does not. Life events such as "got engaged"
    /// or "moved" also qualify.
    /// </summary>
    [GeneratedRegex(
        @"^(?:mom|mum|dad|mother|father|sister|brother|wife|husband|partner|girlfriend|boyfriend|son|daughter|child|kid|friend|bestie|roommate|housemate|fiance|fiancee|nephew|niece|cousin|grandma|grandpa)\s+(?:(?:is|works?\s+as)\s+(?:an?\s+)?[\p{L}][\p{L}'-]{2,}|(?:got|getting)\s+(?:married|engaged|promoted|hired)|(?:graduated|graduating|moved|moving|retired|recovering))\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex RelationshipShorthandRegex();

    /// <summary>
    /// Has three branches. The first is "my" plus an animal, with an optional name. The second is
    /// an animal followed by "named"/"is called" plus a name. In that branch the lookbehind skips
    /// an animal noun right after a word ending in 's, such as "X's dog". The third is an animal
    /// followed, within 50 characters and no sentence end, by "her name is Luna".
    /// </summary>
    [GeneratedRegex(
        @"\bmy\s+(?:dogs?|cats?|pets?|pupp(?:y|ies)|kittens?|kitt(?:y|ies)|hamsters?|birds?|rabbits?|bunn(?:y|ies)|parakeets?|finches?|parrots?|cockatiels?|budgies?|fish|turtles?|tortoises?|geckos?|lizards?|snakes?|ferrets?|guinea\s+pigs?|chickens?|ducks?|goats?|horses?|pon(?:y|ies))(?:\s+[\p{L}][\p{L}'-]{1,})?\b|(?<![\p{L}]['’]s\s)\b(?:dogs?|cats?|pets?|pupp(?:y|ies)|kittens?|kitt(?:y|ies)|hamsters?|birds?|rabbits?|bunn(?:y|ies)|parakeets?|finches?|parrots?|cockatiels?|budgies?|fish|turtles?|tortoises?|geckos?|lizards?|snakes?|ferrets?|guinea\s+pigs?|chickens?|ducks?|goats?|horses?|pon(?:y|ies))(?:['’]s)?\s+(?:name\s+is|is\s+named|is\s+called|named|called)\s+[\p{L}][\p{L}'-]+\b|\b(?:my|our|a|an|the)\s+(?:dogs?|cats?|pets?|pupp(?:y|ies)|kittens?|kitt(?:y|ies)|hamsters?|birds?|rabbits?|bunn(?:y|ies)|parakeets?|finches?|parrots?|cockatiels?|budgies?|fish|turtles?|tortoises?|geckos?|lizards?|snakes?|ferrets?|guinea\s+pigs?|chickens?|ducks?|goats?|horses?|pon(?:y|ies))\b[^.!?;]{0,50}?(?:his|her|its)\s+(?:name\s+is|is\s+named|is\s+called)\s+[\p{L}][\p{L}'-]+\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex NamedViewerDependentRegex();

    /// <summary>
    /// Anchored at "my". The lookahead rejects a first word that ends in s or 's, so "my cats
    /// turned 3" fails. Up to four words may come before turn/turned and a number from 1 to 12 or
    /// two digits. For example, "my cat Milo just turned 3" matches, and no animal noun is
    /// required.
    /// </summary>
    [GeneratedRegex(
        @"^my\s+(?!\p{L}[\p{L}'’-]*(?:['’]s|s)\s)(?:\p{L}[\p{L}'’-]*\s+){0,3}?[\p{L}][\p{L}'’-]*\s+(?:(?:is|was)\s+)?(?:just\s+)?turn(?:s|ing|ed)\s+(?:\d{1,2}|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex PetMilestoneRegex();

    /// <summary>
    /// Matches "my" plus a relation followed by a specific lasting event. For example, "my sister
    /// is getting married" or "my son starts school".
    /// </summary>
    [GeneratedRegex(
        @"\bmy\s+(?:mom|mum|dad|mother|father|sister|brother|wife|husband|partner|girlfriend|boyfriend|son|daughter|child|children|kid|kids|baby|babies|toddler|friend|bestie|roommate|housemate|fiance|fiancee|nephew|niece|cousin|uncle|aunt|grandma|grandpa)\s+(?:is\s+(?:getting\s+married|recovering)|just\s+got\s+engaged|starts?\s+school)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex RelationshipDurableContextRegex();

    /// <summary>
    /// Captures the name group in either branch. In "my dog Rex barks", Rex is captured and one
    /// more word must follow it. In "a kitten called Mo", Mo is captured. A name needs at least two
    /// letters.
    /// </summary>
    [GeneratedRegex(
        @"\bmy\s+(?:dog|cat|pet|puppy|kitten|hamster|bird|rabbit|bunny)\s+(?<name>[\p{L}][\p{L}'-]{1,})\s+[\p{L}][\p{L}'-]*\b|\b(?:dog|cat|pet|puppy|kitten|hamster|bird|rabbit|bunny)\s+(?:named|called)\s+(?<name>[\p{L}][\p{L}'-]{1,})\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex ImplicitPetIdentityRegex();

    /// <summary>
    /// The subject is "i", "my" plus a relation, or "my" plus a pet with an optional name. It is
    /// followed by a care event, as in "my dog Rex is recovering from surgery".
    /// </summary>
    [GeneratedRegex(
        @"\b(?:i|my\s+(?:(?:mom|mum|dad|mother|father|sister|brother|wife|husband|partner|girlfriend|boyfriend|son|daughter|kid|friend|roommate|fiance|fiancee|cousin)|(?:dog|cat|pet|puppy|kitten)(?:\s+[\p{L}][\p{L}'-]{1,})?))\s+(?:just\s+)?(?:had|has|needs?|is\s+(?:having|recovering\s+from)|was\s+(?:having|recovering\s+from))\s+(?:an?\s+)?(?:surgery|operation|procedure|treatment|vet\s+(?:visit|appointment)|medical\s+(?:visit|appointment))\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex RelationshipCareEventRegex();

    /// <summary>
    /// Finds opinions aimed at something only the context identifies, such as "i love this" or
    /// "that is my favourite". Here "fav" optionally takes "orite" or "ourite".
    /// </summary>
    [GeneratedRegex(
        @"\bi\s+(?:like|love|hate|prefer|enjoy|dislike|can'?t\s+stand)\s+(?:this|that|it|them|those|here)\b|\b(?:this|that|it)\s+is\s+(?:cool|nice|good|bad|fun|boring|great|awful|my\s+fav(?:orite|ourite)?)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex DeicticOpinionRegex();

    /// <summary>
    /// Finds "i/we like how…" or a demonstrative plus one word plus a linking or sensing verb. For
    /// example, "those shoes are".
    /// </summary>
    [GeneratedRegex(
        @"\b(?:i|we)\s+(?:like|love|hate|prefer|enjoy|dislike)\s+(?:how|when|what|it\s+when|this\s+way|that\s+way)\b|\b(?:these|those|this|that)\s+\p{L}+\s+(?:look|looks|feel|feels|sound|sounds|are|is)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex ContextBoundEvaluationRegex();

    /// <summary>
    /// Finds counts of in-game or channel resources. "i've got 1,200 coins" matches because digits
    /// may contain commas and dots. The second branch takes any token after "my score is".
    /// </summary>
    [GeneratedRegex(
        @"\b(?:i\s+have|i'?ve\s+got|my)\s+\d[\d,.]*\s+(?:points?|coins?|credits?|tokens?|tickets?|gold|gems?|lives?|kills?|wins?|losses?|xp|health|mana|followers?|viewers?|messages?)\b|\bmy\s+(?:balance|score|rank|level|streak)\s+(?:is|was|hit)\s+\S+",
        RegexOptions.IgnoreCase)]
    private static partial Regex TransientQuantityRegex();

    /// <summary>
    /// Allows exactly one word between "my" and the reporting verb, so "my doctor said" matches and
    /// "my best friend said" does not. "according to" matches anywhere.
    /// </summary>
    [GeneratedRegex(
        @"\bmy\s+[\p{L}][\p{L}'’-]*\s+(?:said|says|told|thinks|believes|reckons|asked|suggested|suggests|recommended|recommends|wants\s+me\s+to)\b|\baccording\s+to\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex ReportedSpeechRegex();

    /// <summary>
    /// Finds joke or sarcasm markers. It overlaps TransientStateRegex on "i'm dead" and "i'm
    /// dying", so such text matches both patterns.
    /// </summary>
    [GeneratedRegex(
        @"\b(?:jk|j/k|just\s+kidding|not\s+really|sarcasm)\b|\bi'?m\s+(?:literally\s+)?(?:dead|dying|a\s+bot|a\s+god|the\s+worst|the\s+best)\b|\bright\s+because\b|\byeah\s+right\b|\bas\s+if\b|\boh\s+sure\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex JokeOnlyRegex();

    /// <summary>
    /// Matches only when the obligation's object is a pronoun. "need to deal with that" matches,
    /// and "need to finish the essay" does not.
    /// </summary>
    [GeneratedRegex(
        @"\b(?:have|has|had|got|need|needs)\s+to\s+(?:do|handle|deal\s+with|sort\s+out|figure\s+out|get\s+to|finish|rework)\s+(?:it|that|this|them|those|these)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex VagueObligationRegex();

    /// <summary>
    /// Anchored, with an optional "i'm/we're" subject before a form of "take" and a break noun.
    /// "we're taking some time off" and "taking a short break" match. Straight and curly
    /// apostrophes are both accepted.
    /// </summary>
    [GeneratedRegex(
        @"^\s*(?:i['’]?m\s+|i\s+am\s+|we(?:['’]?re|\s+are)\s+)?tak(?:e|es|ing)\s+(?:(?:my|the|a|this|some)\s+)?(?:(?:little|long|short|quick|extended|proper|mental\s+health)\s+)?(?:break|time\s+off|vacation|holiday|leave|day\s+off|hiatus|pause)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex TransientRespiteRegex();

    /// <summary>
    /// Anchored "it has been / it was / it's been" plus a count, a unit and "since". What follows
    /// must be my/our, i/we, or a 19xx/20xx year. For example, "it has been about five years since
    /// we moved".
    /// </summary>
    [GeneratedRegex(
        @"^\s*it(?:\s+(?:(?:has|have)\s+been|was|is)|['’]s\s+been)\s+(?:(?:about|almost|nearly|over|just|around)\s+)?(?:\d+|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|a\s+couple(?:\s+of)?|a\s+few|several|many)\s+(?:days?|weeks?|months?|years?|decades?)\s+since\s+(?:(?:my|our)\s+[\p{L}]|(?:i|we)\s+[\p{L}]|(?:19|20)\d{2}\b)",
        RegexOptions.IgnoreCase)]
    private static partial Regex ImpersonalElapsedSpanRegex();

    /// <summary>
    /// Detects a place in a course of study. "final semester", "two years into" and "im in college"
    /// each match, and the last branch needs the whole message to start with a class year plus
    /// at/in.
    /// </summary>
    [GeneratedRegex(
        @"\b(?:first|second|third|fourth|fifth|sixth|final|last|next|senior|junior|freshman|sophomore)\s+(?:semester|year|term|quarter|grade|program(?:me)?|course)s?\b|\b(?:i'?m\s+|im\s+|i\s+am\s+)(?:in|on|into|about|through)\s+(?:my\s+|the\s+|a\s+|an\s+)?(?:first|second|third|fourth|fifth|final|last|next|senior|junior|freshman|sophomore)\s+(?:semester|year|term|quarter|grade|program(?:me)?|course)s?\b|\b(?:\d+|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve)\s+(?:years?|months?)\s+into\b|\bhalfway\s+through\b|\b(?:i'?m|im|i\s+am)\s+(?:in|at)\s+(?:college|university|grad\s+school|law\s+school|med(?:ical)?\s+school|nursing\s+school|trade\s+school|high\s+school)\b|^(?:freshman|sophomore|junior|senior|postgrad|undergrad(?:uate)?)\s+(?:at|in)\s+[\p{L}]",
        RegexOptions.IgnoreCase)]
    private static partial Regex EnrollmentStateRegex();

    /// <summary>
    /// Broad first-person check: any listed pronoun anywhere matches on its own, and "my" is
    /// handled by the later branches. The lookaheads keep openings with a relative or pet noun out
    /// of the generic "my … is" branch. So "my car is red" matches but "my brother is tall" matches
    /// no branch.
    /// </summary>
    [GeneratedRegex(
        @"\b(?:i|i'm|im|i've|ive|me|mine|we|we're|our|ours)\b|\bmy\s+(?:(?:[\p{L}][\p{L}'-]*\s+){0,2})?(?:name|job|work|school|college|major|degree|birthday|bday|anniversary|favorite|favourite|goal|project|interview|exam|appointment|trip|vacation|flight|wedding|graduation|hometown|home|car|dog|cat|pet|pup|puppy|kitten|hamster|bird|rabbit|bunny)\b|\bmy\s+(?:[\p{L}][\p{L}'-]*\s+){1,4}(?:begins?|starts?|happens?)\b|\bmy\s+(?:(?:best|closest|oldest|longest|childhood|main|only|youngest|new)\s+)?(?:friend|bestie|buddy|mate|roommate|housemate|caregiver|carer|partner|sibling|relative)\b|\b(?:married|engaged)\s+to\b|\bmy\s+(?!(?:mom|mum|dad|mother|father|sister|brother|wife|husband|partner|girlfriend|boyfriend|son|daughter|kid|kids|child|children|baby|family|friend|bestie|buddy|mate|roommate|housemate|fiance|fiancee|nephew|niece|cousin|grandma|grandpa|grandmother|grandfather|caregiver|carer|neighbor|neighbour|landlord|tenant|boss|coworker|coworkers|colleague|colleagues|dog|cat|pet|pup|puppy|kitten|hamster|bird|rabbit|bunny)\b)(?:[\p{L}][\p{L}'-]*\s+){1,3}(?:is|are|was|were|has|have|had|got)\b|\b(?:my|our)\s+(?!(?:mom|mum|dad|mother|father|sister|brother|wife|husband|partner|girlfriend|boyfriend|son|daughter|kid|kids|child|children|baby|family|friend|bestie|buddy|mate|roommate|housemate|fiance|fiancee|nephew|niece|cousin|grandma|grandpa|grandmother|grandfather|caregiver|carer|dog|cat|pet|pup|puppy|kitten|hamster|bird|rabbit|bunny|team|project|stream|game|computer|pc|phone|laptop|console|server|build)\b)(?:[\p{L}][\p{L}'-]*\s+){0,3}(?:just\s+)?(?:turned|turns?|turning|graduated|graduating|began|begins?|start(?:s|ing)?\s+(?:school|college|university|classes|lessons|daycare|kindergarten))\s+\p{L}",
        RegexOptions.IgnoreCase)]
    private static partial Regex ViewerAttributionRegex();

    /// <summary>
    /// Anchored "my" plus a count from one to ten, or digits, plus a dependent noun, as in "my two
    /// dogs". It allows leading whitespace, which the matching branch in ViewerBoundFactRegex does
    /// not.
    /// </summary>
    [GeneratedRegex(
        @"^\s*my\s+(?:one|two|three|four|five|six|seven|eight|nine|ten|\d+)\s+(?:kids?|children|dogs?|cats?|pets?|pups?|pupp(?:y|ies)|kittens?|hamsters?|birds?|rabbits?|bunn(?:y|ies))\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex IndependentDependentCountRegex();

    /// <summary>
    /// The $ binds only the first group, so "blue is my favorite color" must fill the whole
    /// message. The other branches are only start-anchored, for example "my lucky number is 7".
    /// </summary>
    [GeneratedRegex(
        @"^(?:[\p{L}\d][\p{L}\d' -]{0,50}\s+(?:is|was|has\s+always\s+been|will\s+always\s+be)\s+my\s+[\p{L}\d][\p{L}\d' -]{1,40}|[\p{L}\d][\p{L}\d'-]*'?s\s+my\s+[\p{L}\d][\p{L}\d' -]{1,40})$|^my\s+(?:one|two|three|four|five|six|seven|eight|nine|ten|\d+)\s+(?:kids?|children|dogs?|cats?|pets?|pups?|puppies|kittens?|hamsters?|birds?|rabbits?|bunnies)\b|^my\s+(?:favorite|favourite|fav|lucky)\s+[\p{L}\d][\p{L}\d' -]{0,40}\s+(?:is|was|will\s+be)\s+[\p{L}\d]|^my\s+(?:[\p{L}][\p{L}'-]*\s+){0,3}lessons?\s+(?:is|are|was|were|start|starts|started|begin|begins|began)\b|^my\s+[\p{L}][\p{L}'-]{1,}\s+(?:is|has)\s+(?:finally|always|still|now)\s+[\p{L}][\p{L}'-]*",
        RegexOptions.IgnoreCase)]
    private static partial Regex ViewerBoundFactRegex();

    /// <summary>
    /// Collects durable first-person facts: work, residence, study, ownership, "i'm a teacher" (the
    /// noun needs three or more letters) and pet naming. The lookahead stops "named it" or "called
    /// him" from counting as a name.
    /// </summary>
    [GeneratedRegex(
        @"\b(?:i\s+(?:(?:used\s+to\s+)?work(?:ed)?\s+(?:(?:as|at|in|on|from)\b|(?:weekdays?|weekends?|days?|nights?|mornings?|evenings?|overnight)(?:\s+shifts?)?\b|[\p{L}][\p{L}'-]{2,}\b)|live\s+in|study\b|own\s+(?:an?\s+)?(?:[\p{L}'-]+\s+){0,3}(?:business|shop|store|bookstore)|own\s+(?:an?\s+)?(?:home|house|car)|(?:have|has|got|gotten|adopted)\s+(?:(?:a|an|the)\s+)?(?:new\s+)?(?:dog|cat|pet|pup|puppy|kitten|hamster|bird|rabbit|bunny)s?)|(?:i'm|im|i\s+am)\s+(?:from\s+[\p{L}][\p{L}' -]{1,}|living\s+in\s+[\p{L}][\p{L}' -]{1,}|studying\s+[\p{L}][\p{L}' -]{1,}|an?\s+[\p{L}][\p{L}'-]{2,})|i'?ve\s+worked\s+as|my\s+(?:college\s+)?major\s+is\b|(?:my|our)\s+(?:name|job|work|school|college|major|degree|birthday|anniversary|favorite|favourite|home|hometown|car)\s+(?:is|are|starts?|happens?|falls?|works?|lives?)\b|my\s+(?:dog|cat|pet|pup|puppy|kitten|hamster|bird|rabbit|bunny)s?(?:'s)?\s+(?:name\s+is|is\s+named|is\s+called|named|called|is\s+[\p{L}][\p{L}'-]{1,}\b)|my\s+(?:dog|cat|pet|pup|puppy|kitten|hamster|bird|rabbit|bunny)\s+[\p{L}][\p{L}'-]{1,}\s+(?:is|has|keeps|likes|loves|hates|turns?|won'?t|wont)\b|[\p{L}][\p{L}'-]{1,}\s+is\s+my\s+(?:dog|cat|pet|pup|puppy|kitten|hamster|bird|rabbit|bunny)\b|\b(?:named|called)\s+(?!(?:the|a|an|my|our|his|her|their|its|it|him|them|this|that|me|himself|herself)\b)[\p{L}][\p{L}'-]{1,})\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex StablePersonalFactRegex();

    /// <summary>
    /// Anchored arrival of a new pet, vehicle, home or baby. "the new puppy is coming home"
    /// matches, while "the dog is coming to visit" and "coming over" are rejected by the negative
    /// lookahead.
    /// </summary>
    [GeneratedRegex(
        @"^(?:(?:the|my|our|this)\s+(?:new\s+)?(?:dog|cat|pup|puppy|kitten|pet|car|truck|bike|scooter|house|apartment|home|baby)s?\s+(?:is|are|['’]s|was|were)\s+(?:coming(?:\s+(?:home|to\s+(?:stay|live|me|us)))?(?!\s+(?:to\s+(?:visit|see)|over\b|by\b))|arriving|here|moving\s+in|on\s+(?:his|her|their|the)\s+way))",
        RegexOptions.IgnoreCase)]
    private static partial Regex ViewerAcquisitionArrivalRegex();
}
