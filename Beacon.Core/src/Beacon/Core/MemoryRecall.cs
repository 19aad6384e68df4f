/*
 * Decides whether a chat message asks to recall something saved about a viewer, and if so picks
 * the saved memory that best answers it. DetectIntent turns a message into a mode (query or
 * reference) and a topic taken from the Topics table. Answer then filters the viewer's shareable
 * live memories, scores the rest with Rank, and returns the top memory along with any memories
 * tied with it. When no memory scores, a semantic matcher is tried, but only in query mode. Stem
 * makes singular, plural and possessive forms compare equal, and every word comparison here goes
 * through it.
 */
using System.Text.RegularExpressions;

namespace Beacon.Core;

public static partial class MemoryRecall
{
    /// <summary>
    /// DetectIntent takes the first entry whose keyword or member appears, so order matters:
    /// "what's my dog's birthday?" stems "dog's" to "dog", yet it lands on birthday because that
    /// entry comes before pet. Keywords become the intent's GenericWords and are dropped from the
    /// subject words. Members stay in the subject and are used for rival filtering.
    /// </summary>
    private static readonly (string Topic, MemoryCategory? Category, string[] Keywords, string[] Members)[] Topics =
    [
        ("birthday", MemoryCategory.UpcomingEvents, ["birthday", "bday", "born"], []),
        ("pet", MemoryCategory.Pets, ["pet", "animal"], ["dog", "cat", "puppy", "kitten", "hamster", "bird", "fish", "rabbit", "bunny", "snake", "horse"]),
        ("work", MemoryCategory.Work, ["work", "job", "career", "employed", "company", "profession"], ["shift", "boss", "salary", "hours"]),
        ("school", MemoryCategory.Education, ["school", "college", "university", "study", "studying", "class", "degree", "major"], ["exam", "semester", "course"]),
        ("trip", MemoryCategory.UpcomingEvents, ["vacation", "trip", "holiday", "travel", "travelling", "going on"], []),
        ("game", MemoryCategory.Hobbies, ["game", "gaming", "play"], []),
        ("family", MemoryCategory.Family, ["family", "relative"], ["kid", "son", "daughter", "wife", "husband", "partner", "brother", "sister", "mom", "dad", "mum", "parent", "nephew", "niece", "cousin", "aunt", "uncle", "grandma", "grandpa", "grandmother", "grandfather", "grandson", "granddaughter", "stepson", "stepdaughter", "girlfriend", "boyfriend", "fiance", "fiancee"]),
        ("goal", MemoryCategory.Goals, ["goal", "trying to", "working towards", "working toward"], []),
        ("hobby", MemoryCategory.Hobbies, ["hobby"], []),
        ("location", MemoryCategory.BroadLocation, ["from", "live", "living", "located"], []),
        ("preference", MemoryCategory.Preferences, ["favourite", "favorite", "fav", "prefer", "like", "love", "hate"], ["color", "colour", "food", "drink", "snack", "movie", "song", "band", "book", "avenger", "character", "team"])
    ];

    /// <summary>
    /// Question words that never count as a subject. SubjectWords checks each word both raw and
    /// stemmed against this set, ignoring case.
    /// </summary>
    private static readonly HashSet<string> GenericWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "what", "whats", "when", "whens", "wheres", "where", "which", "who", "whos", "how", "hows", "why",
        "my", "mine", "me", "i", "im", "ive", "is", "are", "am", "was", "were", "do", "does", "did", "you",
        "your", "remember", "know", "tell", "told", "say", "said", "mention", "mentioned", "the", "a", "an",
        "of", "for", "to", "in", "on", "at", "it", "its", "that", "this", "favorite", "favourite", "fav",
        "like", "likes", "love", "loves", "prefer", "best", "not", "dont", "doesnt", "didnt", "cant", "wont",
        "never", "hate", "hates", "dislike", "dislikes", "again", "please", "now", "anymore", "currently",
        "ever", "still", "really", "actually", "exactly", "s", "d", "ll", "name", "named", "call", "called",
        "age", "old", "tall", "height", "he", "him", "his", "she", "her", "hers", "they", "them", "their",
        "theirs", "good", "luck", "hope", "happy", "congrats", "wish", "well", "fun", "nice", "great", "with",
        "about", "end", "up", "yet", "went", "go", "get", "got", "have", "has", "had"
    };

    /// <summary>
    /// Holds apostrophe-free forms because SubjectWords strips apostrophes before
    /// WithoutNegatedVerbs looks at the previous word.
    /// </summary>
    private static readonly HashSet<string> NegatedModals = new(StringComparer.OrdinalIgnoreCase)
    {
        "cant", "cannot", "wont", "dont", "doesnt", "didnt", "never", "not"
    };

    private static readonly Dictionary<string, string[]> AttributeValues = new(StringComparer.Ordinal)
    {
        ["shift"] = ["night", "day", "evening", "morning", "overnight", "weekend", "graveyard", "swing"],
        ["hour"] = ["night", "day", "evening", "morning", "overnight", "weekend"],
        ["color"] = ["colour"],
        ["colour"] = ["color"],
        ["pet"] = ["dog", "cat", "puppy", "kitten", "hamster", "bird", "fish", "rabbit", "bunny"],
        ["animal"] = ["dog", "cat", "puppy", "kitten", "hamster", "bird", "fish", "rabbit", "bunny"]
    };

    // A question about age, height or a count is only answered by a memory that states one.
    private static readonly (string[] Words, Func<Regex> Values)[] AttributeQuestions =
    [
        (["old", "age", "older", "younger"], AgeRegex),
        (["tall", "height", "taller"], HeightRegex),
        (["many", "count"], QuantityRegex)
    ];

    /// <summary>
    /// Caps how many other memories tied at the top rank are returned as support.
    /// </summary>
    private const int MaxSupportingMemories = 2;
    /// <summary>
    /// Any subject-word match starts at 10. A keyword-only score peaks at 2+1+1+1 = 5, so any
    /// subject match, and even a topic-only 6, outranks it. Reference mode also uses 10 as its
    /// floor.
    /// </summary>
    private const int SubjectMatchRank = 10;

    // A memory that carries none of the subject words but agrees on the topic.
    private const int StructuralMatchRank = 6;

    /// <summary>
    /// Returns null when the message is not a recall request. Otherwise it returns a topic intent,
    /// or the catch-all "anything" intent.
    /// </summary>
    public static MemoryRecallIntent? DetectIntent(string message, bool subjectAlreadyResolved = false)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return null;
        }

        var text = message.Trim();
        // Trimmed messages longer than 300 characters are never treated as recall requests.
        if (text.Length > 300)
        {
            return null;
        }

        var mode = RecallMode.Query;

        // The resolver checks apply only when the subject is already resolved. An unresolved
        // message must be a question.
        if (IsQuestion(text) || (subjectAlreadyResolved && MentionedViewerResolver.AsksOrRequests(text)))
        {
            // Questions and requests keep the query mode.
        }
        else if (subjectAlreadyResolved && MentionedViewerResolver.IsContextualReference(text))
        {
            mode = RecallMode.Reference;
        }
        else
        {
            return null;
        }

        if (!subjectAlreadyResolved && !ReferencesSelf(text) && !IsBareAttributeQuestion(text))
        {
            return null;
        }

        foreach (var (topic, category, keywords, members) in Topics)
        {
            if ((keywords.Concat(members)).Any(keyword => ContainsWord(text, keyword)))
            {
                // Keywords and members together are what Rank matches against the memory text.
                // Only the keywords are treated as generic, so a member like "dog" remains a
                // subject word.
                return new MemoryRecallIntent(topic, category, (keywords.Concat(members)).ToArray())
                {
                    GenericWords = keywords,
                    Mode = mode
                };
            }
        }

        // With no category and no keywords, Rank scores only subject-word matches, so this intent
        // can answer only when the memory names a word from the question.
        return new MemoryRecallIntent("anything", null, [])
        {
            GenericWords = [],
            Mode = mode
        };
    }

    // A short question that only names a topic, without a question word or another person.
    private static bool IsBareAttributeQuestion(string text)
    {
        if (!text.TrimEnd().EndsWith('?'))
        {
            return false;
        }

        var wordCount = text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length;
        // "dog's name?" passes: it has two words, no question word, the possessive "dog" is a
        // topic member, and a topic word is present. "Sam's dog?" fails because "Sam" is not a
        // topic word.
        return wordCount <= 4
               && !InterrogativeWordRegex().IsMatch(text)
               && !SomebodyElseRegex().IsMatch(text)
               && PossessiveRegex().Matches(text).All(match => IsTopicWord(match.Groups[1].Value))
               && Topics.Any(topic => topic.Keywords.Concat(topic.Members).Any(keyword => ContainsWord(text, keyword)));
    }

    /// <summary>
    /// Both sides are stemmed, so "puppies" counts as the member "puppy".
    /// </summary>
    private static bool IsTopicWord(string word) =>
        Topics.Any(topic => topic.Keywords.Concat(topic.Members).Any(keyword => Stem(keyword) == Stem(word.ToLowerInvariant())));

    private static bool ContainsWord(string text, string keyword)
    {
        if (keyword.Contains(' '))
        {
            // Multi-word keywords such as "going on" are matched literally, ignoring case, and are
            // not stemmed.
            return Regex.IsMatch(
                text,
                $@"\b{Regex.Escape(keyword)}\b",
                RegexOptions.IgnoreCase,
                TimeSpan.FromMilliseconds(100));
        }

        // Singular and plural forms count as the same word.
        var target = Stem(keyword.ToLowerInvariant());
        // Both sides go through Stem, so "dogs" in the text matches the keyword "dog".
        return Words(text).Any(word => word == target);
    }

    /// <summary>
    /// Apostrophes stay inside a token, so "dog's" reaches Stem whole and loses its "'s" there.
    /// </summary>
    private static IEnumerable<string> Words(string text) =>
        WordRegex().Matches(text.ToLowerInvariant()).Select(match => Stem(match.Value));

    /// <summary>
    /// Length guards keep short words intact. "puppies" becomes "puppy", "classes" becomes "class",
    /// "dogs" becomes "dog", while "boss" and "status" stay as they are. "living" becomes "liv" but
    /// "live" stays "live", so those two remain different words.
    /// </summary>
    private static string Stem(string word)
    {
        // A possessive is stripped before the plural endings are.
        if (word.EndsWith("'s") || word.EndsWith("s'"))
        {
            // Handles both "dog's" and the plural possessive "parents'" (which becomes "parent").
            word = word[..^2];
        }

        if (word.Length > 5 && word.EndsWith("ies"))
        {
            // puppies -> puppy
            return word[..^3] + "y";
        }

        if (word.Length > 5 && word.EndsWith("ing"))
        {
            return word[..^3];
        }

        if (word.Length > 4 && (word.EndsWith("ches") || word.EndsWith("shes") || word.EndsWith("sses")
                                                      || word.EndsWith("xes") || word.EndsWith("zes")))
        {
            return word[..^2];
        }

        if (word.Length > 3 && word.EndsWith('s') && !word.EndsWith("ss") && !word.EndsWith("us"))
        {
            return word[..^1];
        }

        return word;
    }

    /// <summary>
    /// The same as the full overload with no semantic fallback.
    /// </summary>
    public static MemoryRecallAnswer? Answer(
        ViewerProfile viewer,
        string question,
        MemoryRecallIntent intent,
        DateTimeOffset now) => Answer(viewer, question, intent, now, null);

    public static MemoryRecallAnswer? Answer(
        ViewerProfile viewer,
        string question,
        MemoryRecallIntent intent,
        DateTimeOffset now,
        SemanticMemoryMatcher? semantic)
    {
        // The order below matters: each filter can empty the list, and an empty list ends with
        // null before any scoring.
        var candidates = MemoryVisibility.Shareable(viewer, now)
            .Where(x => x.SurfaceLive)
            .ToList();

        if (candidates.Count == 0)
        {
            return null;
        }

        candidates = DropSuperseded(candidates, question);

        // "doesn't like cake" must not be answered with "likes cake".
        var wantsDislike = NegativeRegex().IsMatch(LocalRuleMemoryExtractionService.Normalize(question));
        candidates = candidates
            .Where(x => NegativeRegex().IsMatch(LocalRuleMemoryExtractionService.Normalize(x.Summary + " " + x.Details)) == wantsDislike)
            .ToList();

        if (candidates.Count == 0)
        {
            return null;
        }

        // Removes memories that cannot state the age, height or count the question asks for.
        candidates = candidates.Where(x => Expresses(question, x)).ToList();

        if (candidates.Count == 0)
        {
            return null;
        }

        var content = SubjectWords(question, intent);
        var subject = WithoutOwnName(content, viewer);

        // Only the viewer's own name was left as a subject.
        var namedSubjectOnly = subject.Count == 0 && content.Count > 0;

        // No anchor at the end, so "wheres" matches as well.
        var wantsPlace = WhereRegex().IsMatch(question);

        // A contextual reference must name what the memory is about.
        var floor = intent.Mode == RecallMode.Reference ? SubjectMatchRank : 1;

        // Only the topic words the question actually uses count as agreement.
        var askedMarkers = intent.GenericWords
            .Where(marker => ContainsWord(question, marker))
            .ToList();

        // Ties in rank go to the most recently updated memory.
        var scored = candidates
            .Select(memory => new
            {
                memory,
                rank = Rank(memory, intent, subject, wantsPlace, namedSubjectOnly, askedMarkers)
            })
            .Where(x => x.rank >= floor)
            .OrderByDescending(x => x.rank)
            .ThenByDescending(x => x.memory.LastUpdatedAt)
            .ToList();

        var best = scored.FirstOrDefault()?.memory;
        if (best == null)
        {
            // Local keywords missed: fall back to a meaning-based match.
            if (intent.Mode != RecallMode.Query || semantic == null)
            {
                // Reference mode and calls without a matcher give up here.
                return null;
            }

            // Semantic candidates are those whose category answers the intent or that agree on the
            // topic (all of them when there is no category). Memories naming a rival member are
            // removed. The matcher receives unstemmed subject words without the viewer's names.
            best = semantic.Best(
                WithoutRivalSubjects(
                    intent.Category != null
                        ? candidates.Where(x => MemorySubjects.Answers(intent.Category.Value, x.Category) || AgreesOnTopic(x, intent, askedMarkers, subject)).ToList()
                        : candidates,
                    subject),
                WithoutOwnName(SubjectWords(question, intent, stemmed: false), viewer));

            if (best == null)
            {
                return null;
            }
        }

        // Support lists only memories with exactly the top rank, at most two. A semantic answer
        // has no scored list, so it gets no support.
        var supporting = scored.Count == 0
            ? []
            : scored.Where(x => x.memory != best && x.rank == scored[0].rank)
                .Take(MaxSupportingMemories)
                .Select(x => new MemoryRecallSupport(x.memory.Id, Line(x.memory)))
                .ToList();

        return new MemoryRecallAnswer(
            viewer.Id,
            best.Id,
            question.Trim(),
            intent.Topic,
            Line(best),
            "")
        {
            Supporting = supporting
        };
    }

    /// <summary>
    /// Summary alone when there are no details; otherwise summary, a dash, then details.
    /// </summary>
    private static string Line(ViewerMemory memory) =>
        string.IsNullOrWhiteSpace(memory.Details)
            ? memory.Summary.Trim()
            : $"{memory.Summary.Trim()} — {memory.Details.Trim()}";

    /// <summary>
    /// Apostrophes (straight and curly) are removed before splitting. "What's my dog's name?"
    /// becomes whats/my/dogs/name: "whats" and "name" are generic, "dogs" is not a pet keyword, and
    /// the result is ["dog"].
    /// </summary>
    private static IReadOnlyList<string> SubjectWords(string question, MemoryRecallIntent intent, bool stemmed = true) =>
        WithoutNegatedVerbs(Regex.Split(Regex.Replace(question.ToLowerInvariant(), @"['’]", string.Empty), "[^a-z0-9]+"))
            .Where(word => word.Length > 2 && !GenericWords.Contains(word) && !GenericWords.Contains(Stem(word)))
            .Where(word => !intent.GenericWords.Any(keyword => Stem(keyword) == Stem(word)))
            .Select(word => stemmed ? Stem(word) : word)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

    // The viewer's own names are not a subject of the question.
    private static IReadOnlyList<string> WithoutOwnName(IReadOnlyList<string> words, ViewerProfile viewer)
    {
        // Collects every display name, username and nickname, including those of linked
        // identities.
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var name in Regex.Split(
                     string.Join(' ', new[] { viewer.DisplayName, viewer.Username, viewer.Nickname }
                         .Concat(viewer.Identities.SelectMany(x => new[] { x.Username, x.DisplayName }))
                         .Where(x => !string.IsNullOrWhiteSpace(x))).ToLowerInvariant(),
                     @"[^a-z0-9]+"))
        {
            // Pieces of two characters or fewer are ignored, which also skips empty split results.
            if (name.Length <= 2)
            {
                continue;
            }

            names.Add(Stem(name));
            // Adds the +s form because "chris's" without its apostrophe is "chriss", which keeps
            // its double s and stems to itself. "chris" stems to "chri".
            names.Add(Stem(name + "s"));
        }

        if (names.Count == 0)
        {
            return words;
        }

        // Both sides are stemmed, so "alexs" and "alex" both drop for a viewer named Alex.
        return words.Where(x => !names.Contains(Stem(x))).ToList();
    }

    // When the question names its own member, a memory that also belongs to a rival
    // member is answering somebody else.
    private static List<ViewerMemory> WithoutRivalSubjects(List<ViewerMemory> candidates, IReadOnlyList<string> subject)
    {
        // If the question names "dog", every memory mentioning another pet member such as "cat" is
        // removed, including one that mentions both.
        foreach (var (_, _, _, members) in Topics)
        {
            var asked = members.Where(x => subject.Any(word => Stem(word) == Stem(x))).ToList();
            if (asked.Count == 0)
            {
                continue;
            }

            var rivals = members.Where(x => !asked.Contains(x)).ToList();
            candidates = candidates
                .Where(memory => !rivals.Any(rival => ContainsWord(memory.Summary + " " + memory.Details, rival)))
                .ToList();
        }

        return candidates;
    }

    /// <summary>
    /// Drops only the word right after a negation. In "i dont really like fish", "really" is
    /// dropped and "fish" is kept.
    /// </summary>
    private static IEnumerable<string> WithoutNegatedVerbs(IReadOnlyList<string> words)
    {
        for (var i = 0; i < words.Count; i++)
        {
            if (i > 0 && NegatedModals.Contains(words[i - 1]))
            {
                continue;
            }

            yield return words[i];
        }
    }

    /// <summary>
    /// For each attribute the question uses, the memory must contain a matching value. "how old is
    /// my dog?" rejects "has a dog named Rex" but keeps "dog turned 5".
    /// </summary>
    private static bool Expresses(string question, ViewerMemory memory)
    {
        var remembered = memory.Summary + " " + memory.Details;
        foreach (var (words, values) in AttributeQuestions)
        {
            if (words.Any(word => ContainsWord(question, word)))
            {
                if (!values().IsMatch(remembered))
                {
                    return false;
                }

                // When the parsed facets name an attribute, it must be one of the question's words
                // for that group.
                var fact = MemoryFacets.FromJson(memory.Facets)?.Attribute;
                if (fact != null && !words.Contains(fact, StringComparer.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
        }

        return true;
    }

    // A memory agrees on the topic when its own topic matches and it uses a topic word
    // that the question asked with.
    private static bool AgreesOnTopic(ViewerMemory memory, MemoryRecallIntent intent, IReadOnlyList<string> askedMarkers, IReadOnlyList<string> subject)
    {
        // The catch-all intent and questions that use none of the topic keywords never agree on
        // topic.
        if (intent.Topic == "anything" || askedMarkers.Count == 0)
        {
            return false;
        }

        // A question naming a member ("dog") has to match on that word instead.
        if (subject.Any(IsTopicMember))
        {
            return false;
        }

        // Memories without a facet topic never agree.
        var fact = MemoryFacets.FromJson(memory.Facets)?.Topic;
        if (fact == null || !string.Equals(TopicAlias(fact), TopicAlias(intent.Topic), StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        var remembered = memory.Summary + " " + memory.Details;
        return askedMarkers.Any(marker => ContainsWord(remembered, marker));
    }

    private static bool IsTopicMember(string word) =>
        Topics.Any(topic => topic.Members.Any(member => Stem(member) == Stem(word)));

    /// <summary>
    /// "game" and "hobby" count as the same topic.
    /// </summary>
    private static string TopicAlias(string topic) => topic.ToLowerInvariant() is "game" or "hobby" ? "hobby" : topic.ToLowerInvariant();

    /// <summary>
    /// A word is answered directly or through one of its AttributeValues entries.
    /// </summary>
    private static bool Answers(string text, string word) =>
        ContainsWord(text, word) || (AttributeValues.TryGetValue(word, out var values) && values.Any(value => ContainsWord(text, value)));

    // A question about now drops past memories that a current memory of the same category replaced.
    private static List<ViewerMemory> DropSuperseded(List<ViewerMemory> candidates, string question)
    {
        // A question that itself uses past wording ("used to") keeps every memory.
        if (PastTenseRegex().IsMatch(question))
        {
            return candidates;
        }

        var pastTense = candidates.Where(x => PastTenseRegex().IsMatch(x.Summary + " " + x.Details)).ToList();
        if (pastTense.Count == 0)
        {
            return candidates;
        }

        // "used to work at a bakery" is dropped when a Work memory without past wording, such as
        // "works at a library", exists.
        var replaced = pastTense
            .Where(old => candidates.Any(current => current != old
                && current.Category == old.Category
                && !PastTenseRegex().IsMatch(current.Summary + " " + current.Details)))
            .ToHashSet();

        return replaced.Count == 0
            ? candidates
            : candidates.Where(x => !replaced.Contains(x)).ToList();
    }

    /// <summary>
    /// With subject words the score is 10 + 2 per word answered + 1 for a category match + 1 for a
    /// place. A Pets memory "has a dog named Rex" asked about ["dog"] scores 13. Without subject
    /// words it is at most 2+1+1 plus place.
    /// </summary>
    private static int Rank(
        ViewerMemory memory,
        MemoryRecallIntent intent,
        IReadOnlyList<string> subject,
        bool wantsPlace,
        bool namedSubjectOnly,
        IReadOnlyList<string> askedMarkers)
    {
        var text = memory.Summary + " " + memory.Details;
        var topicMatch = AgreesOnTopic(memory, intent, askedMarkers, subject);

        // A where-question favours memories that name a place.
        var place = wantsPlace && PlaceRegex().IsMatch(text) ? 1 : 0;

        if (subject.Count > 0)
        {
            // Each subject word the memory answers raises the rank; one that answers
            // none can only agree on the topic.
            var matched = subject.Count(word => Answers(text, word));
            if (matched == 0)
            {
                // A memory that answers no subject word scores only 6 or 0.
                return topicMatch ? StructuralMatchRank : 0;
            }

            return SubjectMatchRank + matched * 2
                   + (intent.Category != null && MemorySubjects.Answers(intent.Category.Value, memory.Category) ? 1 : 0)
                   + place;
        }

        // The catch-all intent cannot score without subject words.
        if (intent.Category == null && intent.Keywords.Count == 0)
        {
            return 0;
        }

        var keywordMatch = intent.Keywords.Any(keyword => ContainsWord(text, keyword));

        // Only the viewer's own name was asked about: a keyword has to match.
        if (namedSubjectOnly && !keywordMatch)
        {
            return 0;
        }

        var score = 0;

        if (keywordMatch)
        {
            score += 2;
        }

        if (intent.Category != null && MemorySubjects.Answers(intent.Category.Value, memory.Category))
        {
            score++;
        }

        if (topicMatch)
        {
            score++;
        }

        // Place alone never lifts a zero score above the floor.
        return score > 0 ? score + place : 0;
    }

    /// <summary>
    /// A question mark anywhere counts, even in a statement.
    /// </summary>
    private static bool IsQuestion(string text) =>
        text.Contains('?') || InterrogativeRegex().IsMatch(text);

    private static bool ReferencesSelf(string text) =>
        SelfReferenceRegex().IsMatch(text);

    [GeneratedRegex(@"^\s*(what|whats|where|wheres|when|whens|which|who|whos|how|hows|why)\b|\b(do|did|does)\s+(you|u)\s+(remember|know)\b|\bdid\s+i\s+(tell|say|mention)\b|\b(you|u)\s+remember\b", RegexOptions.IgnoreCase)]
    private static partial Regex InterrogativeRegex();

    [GeneratedRegex(@"\b(my|mine|i|me|i'm|im|i've|ive)\b", RegexOptions.IgnoreCase)]
    private static partial Regex SelfReferenceRegex();

    /// <summary>
    /// Pronouns and demonstratives mark a question as being about someone other than the speaker.
    /// </summary>
    [GeneratedRegex(@"\b(you|your|yours|ur|u|he|him|his|she|her|hers|they|them|their|theirs|this|that|these|those|it|its)\b", RegexOptions.IgnoreCase)]
    private static partial Regex SomebodyElseRegex();

    [GeneratedRegex(@"\b(what|whats|where|wheres|when|whens|which|who|whos|whose|how|hows|why)\b", RegexOptions.IgnoreCase)]
    private static partial Regex InterrogativeWordRegex();

    /// <summary>
    /// Captures the letters before "'s". Only the straight apostrophe is matched.
    /// </summary>
    [GeneratedRegex(@"\b(\p{L}+)'s\b", RegexOptions.IgnoreCase)]
    private static partial Regex PossessiveRegex();

    [GeneratedRegex(@"\bwhere", RegexOptions.IgnoreCase)]
    private static partial Regex WhereRegex();

    /// <summary>
    /// A preposition followed by a word of at least two letters counts as a place.
    /// </summary>
    [GeneratedRegex(@"\b(?:at|in|from|near)\s+\p{L}{2,}", RegexOptions.IgnoreCase)]
    private static partial Regex PlaceRegex();

    [GeneratedRegex(@"\b(?:not|dont|don't|doesnt|doesn't|didnt|didn't|cant|can't|never|hate|hates|hated|dislike|dislikes|disliked|avoid|avoids)\b", RegexOptions.IgnoreCase)]
    private static partial Regex NegativeRegex();

    [GeneratedRegex(@"\b(used to|no longer|not anymore|formerly|former|ex-)\b", RegexOptions.IgnoreCase)]
    private static partial Regex PastTenseRegex();

    /// <summary>
    /// Any digit at all counts as an age.
    /// </summary>
    [GeneratedRegex(@"\d|\b(?:turning|turns|turned|birthday|bday|born|aged|years?\s+old)\b", RegexOptions.IgnoreCase)]
    private static partial Regex AgeRegex();

    [GeneratedRegex(@"\b(?:tall|height|feet|foot|ft|inch|inches|cm|centimet\w+|met(?:er|re)s?)\b", RegexOptions.IgnoreCase)]
    private static partial Regex HeightRegex();

    [GeneratedRegex(@"\b\d+\b|\b(?:one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|zero|none|couple|several|both)\b", RegexOptions.IgnoreCase)]
    private static partial Regex QuantityRegex();

    /// <summary>
    /// Lowercase only; Words lowercases the text before matching.
    /// </summary>
    [GeneratedRegex("[a-z0-9']+")]
    private static partial Regex WordRegex();
}
