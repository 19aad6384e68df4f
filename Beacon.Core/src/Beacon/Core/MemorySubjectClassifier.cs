using System.Linq;
using System.Text.RegularExpressions;

namespace Beacon.Core;

// Names what a memory is about when the model was allowed to be vague about it.
//
// Coarse subjects only are refinable: they say almost nothing, so replacing them loses
// nothing. A fine subject is only moved within its own family.
//
// The reclassification runs over the memory's own words, so nothing needs a model call -
// that keeps it deterministic and testable.
public static class MemorySubjectClassifier
{
    // Vocabulary, in priority order. The first subject whose words appear wins.
    static readonly (MemoryCategory Subject, Regex Matcher)[] Vocabulary =
    [
        // A date reads as Birthday even though it also names a month - "born January 28th" is
        // a birthday the moment it has a number after it.
        (MemoryCategory.Birthday,
            Words("birthday|bday|b-day|born|turning\\s+\\d{1,3}|turns\\s+\\d{1,3}|\\d{1,3}\\s+on\\s+(?:the\\s+)?\\d{1,2}(?:st|nd|rd|th)?|(?:jan(?:uary)?|feb(?:ruary)?|mar(?:ch)?|apr(?:il)?|may|jun(?:e)?|jul(?:y)?|aug(?:ust)?|sep(?:t(?:ember)?)?|oct(?:ober)?|nov(?:ember)?|dec(?:ember)?)\\s+\\d{1,2}(?:st|nd|rd|th)?\\s+baby")),
        (MemoryCategory.Pets,
            Words("dogs?|cats?|pets?|pup|puppy|puppies|kitten|kitty|hamster|rabbit|bunny")),
        (MemoryCategory.Health,
            Words("doctors?|dentist|hospital|surgery|surgeon|prescription|medication|meds|therapy|therapist|physio|diagnosed|recovery|recovering|injury|injured|migraines?|appointment")),
        (MemoryCategory.Education,
            Words("school|college|university|classes?|exams?|degree|major|semester|graduating|studying|student|coursework|dissertation")),
        (MemoryCategory.Work,
            Words("jobs?|works?|working|worked|interview|promotion|hired|career|boss|shifts?|overtime|paycheck|barista|nurse|teacher|waiter|waitress|cashier|manager|engineer")),
        (MemoryCategory.Travel,
            Words("flights?|holidays?|vacation|trips?|travel|travelling|traveling|abroad|airport|cruise|hotel|road\\s+trip|moving\\s+to|relocating")),
        (MemoryCategory.Relationship,
            Words("girlfriend|boyfriend|dating|engaged|engagement|wedding|anniversary|breakup|broke\\s+up|divorce|crush|proposed")),
        (MemoryCategory.Family,
            Words("mom|mum|dad|mother|father|sister|brother|wife|husband|son|daughter|kids?|family|fiancee?|grandma|grandad|grandparents?")),
        (MemoryCategory.Friends,
            Words("friends?|bestie|best\\s+friend|mates?|housemates?|roommates?|flatmates?")),
        (MemoryCategory.LifeUpdate, Words("big\\s+news|life\\s+update|update:")),
        (MemoryCategory.Dislikes,
            Words("hates?|hated|can'?t\\s+stand|cannot\\s+stand|allergic\\s+to|dislikes?")),
        (MemoryCategory.Food,
            Words("foods?|eat|eats|eating|ate|meals?|breakfast|lunch|dinner|snacks?|cook|cooks|cooking|cooked|recipes?|pizza|chicken|coffee|tea|takeaway|takeout|restaurant|cafe|dessert|chocolate|hungry|vegan|vegetarian")),
        (MemoryCategory.Music,
            Words("music|songs?|albums?|bands?|artist|singer|rapper|gig|playlist|spotify|guitar|piano|drums|violin|sings?|singing|concert")),
        (MemoryCategory.Games,
            Words("games?|gaming|gamer|grinding|speedrun|rpg|fps|mmo|moba|roguelike|platformer|shooter|sandbox|simulator|lobby|ranked|campaign|dlc|console|controller|playstation|xbox|nintendo|steam")),
        // Places and outings. "trip to the waterpark" is an outing; whether the account
        // LIVES somewhere falls through to BroadLocation below.
        (MemoryCategory.Activity,
            Words("waterpark|water\\s+park|theme\\s+park|amusement\\s+park|zoo|aquarium|museum|beach|hikes?|hiking|camping|festival|carnival|bowling|cinema|fair|parade|marathon|match|going\\s+to\\s+the|heading\\s+to\\s+the|going\\s+out")),
        (MemoryCategory.UpcomingEvents,
            Words("meeting|ceremony|graduation|moving|party|parties")),
        (MemoryCategory.BroadLocation,
            Words("lives?\\s+in|living\\s+in|grew\\s+up\\s+in")),
    ];

    // Word-bounded, case-insensitive alternation. Plurals and -ed forms are spelt out in the
    // vocabulary itself.
    static Regex Words(string alternatives) => new(
        "\\b(?:" + alternatives + ")\\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    // The subject a piece of memory text points at, or null when it gives none away.
    //
    // The vocabulary order decides: the first subject whose words appear anywhere in the text wins.
    public static MemoryCategory? Identify(string? text)
    {
        // Null, empty and whitespace-only text name no subject.
        if (string.IsNullOrWhiteSpace(text))
            return null;

        // Priority is only the array order: "my dog's birthday" is Birthday, not Pets, because
        // Birthday is tested first.
        foreach (var (subject, matcher) in Vocabulary)
            if (matcher.IsMatch(text)) return subject;

        return null;
    }

    // Refines the coarse tier freely; a fine subject only moves to another in the same family.
    public static MemoryCategory Refine(MemoryCategory current, string? text)
    {
        // Nothing detected, or the same subject detected, leaves the current one as it is.
        var detected = Identify(text);
        if (detected is null || detected == current)
            return current;

        // A coarse subject takes whatever was detected, even from an unrelated family, e.g.
        // Hobbies becomes Health on "dentist".
        if (IsCoarse(current))
            return detected.Value;

        // A fine subject from another family is the model's own answer and is kept.
        if (MemorySubjects.Bucket(detected.Value) != MemorySubjects.Bucket(current))
            return current;

        // Same bucket, different subject: e.g. Games with "hiking" becomes Activity, since both
        // sit under Hobbies.
        return detected.Value;
    }

    // The vague subjects, treated as refinable.
    static bool IsCoarse(MemoryCategory subject) => subject
        is MemoryCategory.Hobbies or MemoryCategory.Milestones
        or MemoryCategory.Preferences or MemoryCategory.Other;
}
