using System.Text.Json;
using System.Text.RegularExpressions;

namespace Beacon.Core;

/// <summary>
/// Structured facets extracted from a memory. Unlike free-form keywords, every facet
/// is one of a small controlled vocabulary, so two memories that mention the same
/// relationship or topic land on the same facet value.
/// </summary>
public sealed record MemoryFacets(
    [property: System.Text.Json.Serialization.JsonPropertyName("relationship")] string? Relationship = null,
    [property: System.Text.Json.Serialization.JsonPropertyName("topic")] string? Topic = null,
    [property: System.Text.Json.Serialization.JsonPropertyName("attribute")] string? Attribute = null,
    [property: System.Text.Json.Serialization.JsonPropertyName("value")] string? Value = null,
    [property: System.Text.Json.Serialization.JsonPropertyName("entity")] string? Entity = null)
{
    /// <summary>
    /// Null properties are left out when written, so an absent facet round-trips as null.
    /// </summary>
    private static readonly JsonSerializerOptions Format =
        new() { DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull };

    /// <summary>True when no facet was recognised.</summary>
    public bool IsEmpty =>
        Relationship == null && Topic == null && Attribute == null && Value == null && Entity == null;

    /// <summary>
    /// Every non-null facet value, in a fixed order.
    /// </summary>
    public IEnumerable<string> Values
    {
        get
        {
            // The fixed order is relationship, topic, attribute, value, entity. Null facets are
            // skipped rather than yielded.
            if (Relationship != null) yield return Relationship;
            if (Topic != null) yield return Topic;
            if (Attribute != null) yield return Attribute;
            if (Value != null) yield return Value;
            if (Entity != null) yield return Entity;
        }
    }

    /// <summary>The JSON form stored on the fact; null for an empty set.</summary>
    public string? ToJson() => IsEmpty ? null : JsonSerializer.Serialize(this, Format);

    /// <summary>
    /// Parses the stored form. Null or malformed input yields null rather than
    /// throwing, so a corrupt row degrades to "no facets" instead of failing the
    /// recall that reads it.
    /// </summary>
    public static MemoryFacets? FromJson(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        try
        {
            var parsed = JsonSerializer.Deserialize<MemoryFacets>(json, Format);
            // A JSON object with every property missing or null parses to an all-null record, and
            // this is reported as null, the same as "no facets".
            return parsed is null || parsed.IsEmpty ? null : parsed;
        }
        catch (JsonException)
        {
            return null;
        }
    }
}

/// <summary>
/// Deterministic, English-only facet extraction. No internet, no model: a cheap
/// synchronous pass that keeps working across an outage.
///
/// This is deliberately a vocabulary, not an understanding. It only needs to route
/// reliably between the domains a family assistant is actually asked about —
/// people, pets, work, school, trips, birthdays, hobbies.
/// </summary>
public static partial class MemoryFacetExtractor
{
    // Relationship vocabulary → canonical relationship. Plural and singular forms
    // collapse onto one token so "my nephews" / "my nephew" share "nephew".
    private static readonly string[] Relationships =
    [
        "nephew", "niece", "cousin", "aunt", "uncle", "grandma", "grandpa",
        "grandmother", "grandfather", "grandson", "granddaughter", "stepson",
        "stepdaughter", "son", "daughter", "brother", "sister", "wife", "husband",
        "partner", "girlfriend", "boyfriend", "fiance", "fiancee", "mom", "mum",
        "dad", "parent", "kid"
    ];

    private static readonly string[] Pets =
        ["dog", "cat", "puppy", "kitten", "hamster", "bird", "fish", "rabbit", "bunny", "snake", "horse"];

    // (topic, recognises) — ordered; first match wins, so the specific domains that
    // overlap a general one ("preference" fallback) are tried first.
    private static readonly (string Topic, Func<Regex> Pattern)[] Topics =
    [
        ("family", FamilyRegex),
        ("pet", PetRegex),
        ("work", WorkRegex),
        ("school", SchoolRegex),
        ("trip", TripRegex),
        ("birthday", BirthdayRegex),
        ("hobby", HobbyRegex),
        ("preference", PreferenceRegex)
    ];

    private static readonly (string Attribute, Func<Regex> Pattern)[] Attributes =
    [
        ("age", AgeValueRegex),
        ("name", NameValueRegex)
    ];

    /// <summary>
    /// Extracts facets from a memory's summary and details. <paramref name="category"/>
    /// — when one was already chosen — fills the topic the vocabulary missed.
    /// </summary>
    public static MemoryFacets? Extract(string? summary, string? details = null, MemoryCategory? category = null)
    {
        // A blank summary returns null even when details are present, so details alone never
        // produce facets.
        if (string.IsNullOrWhiteSpace(summary))
        {
            return null;
        }

        // Summary and details are joined with a space before normalising, so cues found in either
        // one count. A null details becomes empty, and Trim drops the trailing space.
        var text = LocalRuleMemoryExtractionService.Normalize(($"{summary} {details}").Trim());

        // The first entry in array order wins, so "son" is checked before "daughter". ContainsWord
        // also accepts a trailing "s", so "nephews" maps to "nephew". "grandsons" matches
        // "grandson" and never "son", because the word boundary rejects a partial word.
        var relationship = Relationships.FirstOrDefault(x => ContainsWord(text, x));
        var pet = Pets.FirstOrDefault(x => ContainsWord(text, x));

        // Topics is an array of value tuples, so when nothing matches, FirstOrDefault returns a
        // default tuple whose Topic is null; the ?? then falls back to the category. An empty
        // Topics list behaves the same way.
        var topic = Topics.FirstOrDefault(x => x.Pattern().IsMatch(text)).Topic ?? TopicOf(category);

        string? attribute = null;
        string? value = null;
        // Age is tried before name, and only the first attribute that matches is kept. For "my son
        // Sam is 7, named after his grandpa" the result is age=7 with no name.
        foreach (var (name, pattern) in Attributes)
        {
            var match = pattern().Match(text);
            if (match.Success)
            {
                attribute = name;
                var captured = match.Groups["value"].Value.Trim();
                // An empty capture is stored as null, which keeps IsEmpty and the JSON output free
                // of blank strings.
                value = captured.Length > 0 ? captured : null;
                break;
            }
        }

        // Birthday is set only when no age or name was found, so "turns 9 on his birthday" keeps
        // attribute=age and value=9.
        if (attribute is null && BirthdayRegex().IsMatch(text))
        {
            attribute = "birthday";
        }

        // A pet noun takes the entity slot ahead of an event noun, so "dog's surgery" gives the
        // entity "dog" and "surgery" is dropped.
        var facets = new MemoryFacets(relationship, topic, attribute, value, pet ?? EventEntity(text));
        return facets.IsEmpty ? null : facets;
    }

    /// <summary>
    /// An event noun ("interview", "wedding") — a crude entity signal, kept separate
    /// from topic.
    /// </summary>
    private static string? EventEntity(string text)
    {
        var match = EventEntityRegex().Match(text);
        // The matched event noun is lowercased so that "Wedding" and "wedding" store the same
        // entity.
        return match.Success ? match.Value.Trim().ToLowerInvariant() : null;
    }

    /// <summary>
    /// Categories not listed here yield no topic. BroadLocation maps to "location", a value the
    /// vocabulary patterns never produce themselves.
    /// </summary>
    private static string? TopicOf(MemoryCategory? category)
        => category switch
        {
            MemoryCategory.Family => "family",
            MemoryCategory.Pets => "pet",
            MemoryCategory.Work => "work",
            MemoryCategory.Education => "school",
            MemoryCategory.Hobbies or MemoryCategory.Preferences or MemoryCategory.Food
                or MemoryCategory.Music or MemoryCategory.Games => "hobby",
            MemoryCategory.BroadLocation => "location",
            _ => null
        };

    /// <summary>
    /// The timeout bounds each match at 100 ms. Hitting it throws RegexMatchTimeoutException out of
    /// Extract, because nothing here catches it.
    /// </summary>
    private static bool ContainsWord(string text, string word)
        => Regex.IsMatch(text, $@"\b{Regex.Escape(word)}s?\b", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(100));

    [GeneratedRegex(@"\b(?:nephew|niece|cousin|aunt|uncle|grandma|grandpa|grandmother|grandfather|grandson|granddaughter|stepson|stepdaughter|son|daughter|brother|sister|wife|husband|partner|girlfriend|boyfriend|fiancee?|mom|mum|dad|parents?|kids?|family|relative)s?\b", RegexOptions.IgnoreCase)]
    private static partial Regex FamilyRegex();

    [GeneratedRegex(@"\b(?:dog|cat|puppy|kitten|hamster|bird|fish|rabbit|bunny|snake|horse|pet)s?\b", RegexOptions.IgnoreCase)]
    private static partial Regex PetRegex();

    [GeneratedRegex(@"\b(?:job|jobs|work|works|working|worked|career|interview|shift|shifts|boss|promotion|hired|employer|company|paycheck|overtime)\b", RegexOptions.IgnoreCase)]
    private static partial Regex WorkRegex();

    [GeneratedRegex(@"\b(?:school|college|university|class|classes|exam|exams|semester|degree|major|studying|student|graduation|graduating)\b", RegexOptions.IgnoreCase)]
    private static partial Regex SchoolRegex();

    [GeneratedRegex(@"\b(?:vacation|holiday|trip|travel|travelling|traveling|flight|flying|cruise)\b", RegexOptions.IgnoreCase)]
    private static partial Regex TripRegex();

    [GeneratedRegex(@"\b(?:birthday|bday)\b", RegexOptions.IgnoreCase)]
    private static partial Regex BirthdayRegex();

    [GeneratedRegex(@"\b(?:game|games|gaming|hobby|hobbies|guitar|piano|painting|crochet|garden|gardening|baking|running|hiking|anime|movie|movies|band|album)\b", RegexOptions.IgnoreCase)]
    private static partial Regex HobbyRegex();

    [GeneratedRegex(@"\b(?:favou?rite|fav|prefers?|loves?|likes?|hates?)\b", RegexOptions.IgnoreCase)]
    private static partial Regex PreferenceRegex();

    /// <summary>
    /// A bare "is" counts as an age cue, so "my son is 12" gives age=12. The value is 1 to 3 digits
    /// with a word boundary after it, so "is 2024" does not match.
    /// </summary>
    [GeneratedRegex(@"\b(?:turning|turns|turned|aged?|is)\s+(?<value>\d{1,3})\b", RegexOptions.IgnoreCase)]
    private static partial Regex AgeValueRegex();

    /// <summary>
    /// The name needs at least two characters, made of a letter followed by letters, apostrophes or
    /// hyphens. "named Jo" matches and "named J" does not.
    /// </summary>
    [GeneratedRegex(@"\b(?:named|called|nicknamed|name\s+is|goes\s+by)\s+(?<value>\p{L}[\p{L}'-]{1,})\b", RegexOptions.IgnoreCase)]
    private static partial Regex NameValueRegex();

    [GeneratedRegex(@"\b(?:interview|appointment|surgery|wedding|graduation|concert|vacation|audition|exam)\b", RegexOptions.IgnoreCase)]
    private static partial Regex EventEntityRegex();
}
