/*
 * Answers a creator's free-text question about their viewers by matching it against each viewer's
 * shareable memories and returning ranked results. Search normalizes and stems the question, works
 * out whether it names specific viewers or asks about birthdays, a month or upcoming dates, and
 * turns the remaining words into search terms plus an optional set of required memory categories.
 * Each memory then passes creator, live, category, month and upcoming filters before Score and
 * PassesThreshold decide whether it is kept. Query and memory text both go through Normalize, Stem
 * and Canonical, so the two sides are compared in the same form. The static tables are built once
 * and only read afterwards.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace Beacon.Core;

public sealed partial class AskWelriTiaSearchService
{
    /// <summary>
    /// Words that never become search terms; a viewer name made only of these words cannot identify
    /// a viewer in MatchName.
    /// </summary>
    private static readonly HashSet<string> StopWords = new(StringComparer.Ordinal)
    {
        "a","about","again","all","an","and","any","anything","are","at","be","been","can","could","did","do","does",
        "for","from","had","has","have","having","i","in","is","it","me","mentioned","my","of","on","or","said","say",
        "saved","somebody","someone","tell","that","the","their","them","there","they","this","to","told","viewer",
        "viewers","was","were","what","whats","when","where","which","who","whom","whose","wish","with","you","your",
        "know","remember","coming","com","up","new","his","hi","her","hers","he","she","mention","ask"
    };

    // Query and name words come stemmed from Words(), so each stop word is matched as written and
    // as Stem leaves it ("does" becomes "doe").
    private static readonly HashSet<string> StopWordForms = new(StopWords.Concat(StopWords.Select(Stem)), StringComparer.Ordinal);

    /// <summary>
    /// Canonical terms that may be missing from a memory's words without dropping it; every other
    /// term must match the memory in Search.
    /// </summary>
    private static readonly HashSet<string> GenericConcepts = new(StringComparer.Ordinal)
    {
        "work","move","play","name","birthday","dog","cat","trip","school","pet"
    };

    /// <summary>
    /// Each group maps every stemmed member to the stem of its first word, so "relocating" and
    /// "relocated" both stem to "relocat" and resolve to "move", and "puppies" stems to "puppy" and
    /// resolves to "dog".
    /// </summary>
    private static readonly Dictionary<string, string> Equivalents = BuildEquivalents(
        ["work","job","career","employment","employed","position","workplace"],
        ["move","moving","moved","relocate","relocated","relocating","relocation"],
        ["play","plays","played","playing","gaming","game","games"],
        ["name","named","called"],
        ["birthday","bday","born"],
        ["dog","dogs","puppy","puppies","canine","retriever","retrievers"],
        ["cat","cats","kitten","kittens","kitty"],
        ["like","likes","liked","love","loves","favorite","favourite","fav"],
        ["surgery","operation"],
        ["trip","travel","vacation","holiday"],
        ["school","college","university","class","classes","studying","study"]);

    /// <summary>
    /// Looked up with stemmed query words; none of these keys are changed by Stem, so both short
    /// and long month forms resolve.
    /// </summary>
    private static readonly Dictionary<string, int> Months = new(StringComparer.Ordinal)
    {
        ["jan"]=1,["january"]=1,["feb"]=2,["february"]=2,["mar"]=3,["march"]=3,["apr"]=4,["april"]=4,
        ["may"]=5,["jun"]=6,["june"]=6,["jul"]=7,["july"]=7,["aug"]=8,["august"]=8,["sep"]=9,["sept"]=9,
        ["september"]=9,["oct"]=10,["october"]=10,["nov"]=11,["november"]=11,["dec"]=12,["december"]=12
    };

    /// <summary>
    /// Supplies both the local date used for "soon" windows and the UTC instant passed to
    /// MemoryVisibility, so an injected provider fixes both.
    /// </summary>
    private readonly TimeProvider _time;
    public AskWelriTiaSearchService(TimeProvider? time = null) => _time = time ?? TimeProvider.System;

    public IReadOnlyList<AskWelriTiaResult> Search(
        Guid creatorId,
        IEnumerable<ViewerProfile> viewers,
        string query,
        bool liveOnly = false,
        int limit = 25)
    {
        // No profiles, words, or memory text are logged. A malformed request simply returns no results.
        if (creatorId == Guid.Empty || string.IsNullOrWhiteSpace(query) || limit <= 0) return [];
        // Spelled-out forms such as "b-day" or "birth day" are rewritten first, because Words
        // would otherwise split "b-day" into "b", which is dropped as a one-letter word, and
        // "day".
        var question = BirthdayPhrase().Replace(query.Trim(), "birthday");
        if (question.Length < 2 || question.Length > 300) return [];

        // Profiles belonging to other creators are discarded here, and each memory's creator is
        // checked again in the loop.
        var profiles = viewers.Where(x => x.CreatorAccountId == creatorId).ToList();
        var queryWords = Words(question);
        if (queryWords.Count == 0) return [];
        // Name words are removed from terms and from month detection, so in "when is May's
        // birthday" for a viewer named May, "may" names the viewer and is not read as month 5.
        var namedViewers = ResolveNamedViewers(profiles, question, queryWords);
        var namedViewerIds = namedViewers.Select(x => x.Viewer.Id).ToHashSet();
        var nameWords = namedViewers.SelectMany(x => x.MatchedWords).ToHashSet(StringComparer.Ordinal);
        bool seemsBirthday = queryWords.Any(x => Canonical(x) == "birthday");
        bool wantsUpcomingBirthday = seemsBirthday && UpcomingQuestion().IsMatch(Normalize(question));
        // A month is taken only for birthday questions, using the first month word that is not
        // part of a matched name.
        int? month = seemsBirthday
            ? queryWords.Where(x => !nameWords.Contains(x)).Select(MonthNumber).FirstOrDefault(x => x is not null)
            : null;
        // Month words are dropped only when a month was chosen, and words such as "soon" or "next"
        // only when the question asks for an upcoming birthday, so they never have to match memory
        // text.
        var terms = queryWords.Where(x => !StopWordForms.Contains(x) && !nameWords.Contains(x)
            && (month is null || MonthNumber(x) is null)
            && (!wantsUpcomingBirthday || !IsUpcomingTerm(x))).Distinct().ToList();
        // When viewers are named and nothing else is asked, or the question reads like "tell me
        // about", every shareable memory of those viewers is returned with a fixed score of 10,
        // skipping the category filter and the threshold.
        bool everythingAboutViewers = namedViewers.Count > 0 && (terms.Count == 0 || EverythingQuestion().IsMatch(Normalize(question)));
        // The first matching concept in RequiredCategories wins, so "dog birthday" limits results
        // to Pets.
        var required = RequiredCategories(terms);
        // Local date, because birthday windows are judged by calendar day rather than by UTC
        // instant.
        var today = DateOnly.FromDateTime(_time.GetLocalNow().DateTime);
        var results = new List<(AskWelriTiaResult Result, int Matches, int TermCount, bool ExactPhrase)>();

        foreach (var viewer in profiles)
        {
            // Once any viewer is named, only the named viewers' memories are searched.
            if (namedViewers.Count > 0 && !namedViewerIds.Contains(viewer.Id)) continue;
            foreach (var memory in MemoryVisibility.Shareable(viewer, _time.GetUtcNow()))
            {
                // Memories outside the required categories are skipped unless the question asks
                // for everything about a named viewer; liveOnly keeps only memories with
                // SurfaceLive set.
                if (memory.CreatorAccountId != creatorId || (liveOnly && !memory.SurfaceLive)
                    || (!everythingAboutViewers && required is { Count: > 0 } && !required.Contains(memory.Category))) continue;
                if (month is int selectedMonth && !OccursInMonth(memory.Occurrence, selectedMonth)) continue;
                var line = Line(memory);
                // An upcoming-birthday question keeps a memory whose date is within 60 days, or
                // whose text itself says the birthday is coming up.
                if (wantsUpcomingBirthday && !OccursSoon(memory.Occurrence, today)
                    && !ExplicitlySaysUpcoming(line)) continue;
                var memoryWords = Words(line);
                int matched = 0;
                bool exactPhrase = false;
                double score = everythingAboutViewers
                    ? 10 : Score(terms, memoryWords, line, memory, today, out matched, out exactPhrase);
                // True when any non-generic term is missing from the memory's words, even by
                // exact, canonical or one-edit match; such a memory is dropped, while missing
                // generic terms are tolerated.
                bool hasOnlyGenericMiss = terms.Any(term =>
                    !GenericConcepts.Contains(Canonical(term)) && !Matches(term, memoryWords));
                if (!everythingAboutViewers && (hasOnlyGenericMiss || !PassesThreshold(terms.Count, matched, score))) continue;
                results.Add((new AskWelriTiaResult(viewer.Id, memory.Id, NameOf(viewer), HandleOf(viewer),
                    line, memory.Category, memory.ApprovedAt, memory.Occurrence, score), matched, terms.Count, exactPhrase));
            }
        }

        // Ties in relevance go to dates within the next 60 days, then the most recently saved
        // memory, then display name ignoring case; a limit above 100 is cut to 100.
        return results
            .OrderByDescending(x => x.Result.Relevance)
            .ThenByDescending(x => OccursSoon(x.Result.Occurrence, today))
            .ThenByDescending(x => x.Result.SavedAt)
            .ThenBy(x => x.Result.DisplayName, StringComparer.OrdinalIgnoreCase)
            .Take(Math.Clamp(limit, 1, 100)).Select(x => x.Result).ToList();
    }

    /// <summary>
    /// Adds 8 for the whole term phrase appearing in the normalized, unstemmed memory text, 5 per
    /// exact or canonical term match, 2.5 per one-edit match of words of five or more letters, 1.5
    /// for a category word, 2 for a birthday within 60 days, and up to 2 for the share of terms
    /// matched. For terms "dog park" and text "loves the dog park": 8 + 5 + 5 + 2 = 20.
    /// </summary>
    private static double Score(
        IReadOnlyList<string> terms,
        IReadOnlyList<string> memoryWords,
        string memoryText,
        ViewerMemory memory,
        DateOnly today,
        out int matched,
        out bool exactPhrase)
    {
        matched = 0;
        double score = 0;
        var canonicalMemory = memoryWords.Select(Canonical).ToHashSet(StringComparer.Ordinal);
        var normalizedMemory = Normalize(memoryText);
        var phrase = string.Join(' ', terms);
        exactPhrase = terms.Count > 1 && normalizedMemory.Contains(phrase, StringComparison.Ordinal);
        if (exactPhrase) score += 8;

        foreach (var term in terms)
        {
            var canonicalTerm = Canonical(term);
            if (memoryWords.Contains(term, StringComparer.Ordinal))
            {
                matched++;
                score += 5;
            }
            else if (canonicalMemory.Contains(canonicalTerm))
            {
                matched++;
                score += 5;
            }
            else if (term.Length >= 5 && memoryWords.Any(word =>
                word.Length >= 5 && EditDistanceAtMostOne(term, word)))
            {
                matched++;
                score += 2.5;
            }
        }
        // Pets maps to "pet", so only a term canonicalizing to "pet" earns this bonus; "dog" does
        // not.
        if (terms.Any(x => Canonical(x) == CategoryWord(memory.Category))) score += 1.5;
        if (terms.Any(x => Canonical(x) == "birthday") && OccursSoon(memory.Occurrence, today)) score += 2;
        // Coverage bonus: 2 of 3 terms matched adds 2/3 × 2, about 1.33.
        score += terms.Count == 0 ? 0 : matched / (double)terms.Count * 2;
        return score;
    }

    /// <summary>
    /// With one term a single match is needed and a score of 4.5, which a lone one-edit match
    /// reaches exactly (2.5 + 2). With three terms, ceil(1.8) = 2 matches and a score of 7 are
    /// needed. Zero terms never pass, so a question reduced to stop words returns nothing unless a
    /// named viewer makes it an everything question.
    /// </summary>
    private static bool PassesThreshold(int termCount, int matches, double score)
    {
        if (termCount == 0) return false;
        var required = termCount == 1 ? 1 : (int)Math.Ceiling(termCount * 0.60);
        return matches >= required && score >= (termCount == 1 ? 4.5 : 7.0);
    }

    /// <summary>
    /// Same three tiers as Score (exact, canonical, one edit for words of five or more letters),
    /// without scoring.
    /// </summary>
    private static bool Matches(string term, IReadOnlyList<string> memoryWords)
    {
        if (memoryWords.Contains(term, StringComparer.Ordinal)) return true;
        var canonical = Canonical(term);
        return memoryWords.Any(x => Canonical(x) == canonical)
            || (term.Length >= 5 && memoryWords.Any(word => word.Length >= 5 && EditDistanceAtMostOne(term, word)));
    }

    /// <summary>
    /// Every viewer with an exact name match is returned, which may be several; the fuzzy pass runs
    /// only when none match exactly and is used only if it finds exactly one viewer, so an
    /// ambiguous misspelling names nobody.
    /// </summary>
    private static List<NamedViewer> ResolveNamedViewers(
        IReadOnlyList<ViewerProfile> viewers,
        string query,
        IReadOnlyList<string> queryWords)
    {
        // Padding with spaces lets MatchName look for " phrase " and match whole words only, so
        // "al" does not match inside "also".
        var normalizedQuery = " " + string.Join(' ', queryWords) + " ";
        var exact = viewers.Select(viewer => MatchName(viewer, normalizedQuery, queryWords, fuzzy: false))
            .Where(x => x is not null).Select(x => x!).ToList();
        if (exact.Count > 0) return exact;
        var fuzzy = viewers.Select(viewer => MatchName(viewer, normalizedQuery, queryWords, fuzzy: true))
            .Where(x => x is not null).Select(x => x!).ToList();
        return fuzzy.Count == 1 ? fuzzy : [];
    }

    private static NamedViewer? MatchName(
        ViewerProfile viewer,
        string normalizedQuery,
        IReadOnlyList<string> queryWords,
        bool fuzzy)
    {
        // Candidates are the profile's username, display name and nickname plus each linked
        // identity's username and display name; the first one that matches wins.
        var candidates = new List<string?> { viewer.Username, viewer.DisplayName, viewer.Nickname };
        candidates.AddRange(viewer.Identities.SelectMany(x => new[] { x.Username, x.DisplayName }));
        foreach (var candidate in candidates.Where(x => !string.IsNullOrWhiteSpace(x)))
        {
            var words = Words(candidate!);
            if (words.Count == 0 || words.All(StopWordForms.Contains)) continue;
            var phrase = string.Join(' ', words);
            if (!fuzzy && normalizedQuery.Contains(" " + phrase + " ", StringComparison.Ordinal))
                return new NamedViewer(viewer, words);
            // Fuzzy matching only accepts a one-word name of at least four letters within one edit
            // of a query word of at least four letters, such as "kiten" for "kitten".
            if (fuzzy && words.Count == 1 && words[0].Length >= 4 &&
                queryWords.Any(word => word.Length >= 4 && EditDistanceAtMostOne(words[0], word)))
                return new NamedViewer(viewer, [words[0]]);
        }
        return null;
    }

    private sealed record NamedViewer(ViewerProfile Viewer, IReadOnlyList<string> MatchedWords);
    private static string NameOf(ViewerProfile viewer)
    {
        var name = ViewerDisplayText.WithoutSymbols(
            !string.IsNullOrWhiteSpace(viewer.Nickname) ? viewer.Nickname
            : !string.IsNullOrWhiteSpace(viewer.DisplayName) ? viewer.DisplayName : viewer.Username);
        return string.IsNullOrWhiteSpace(name) ? HandleOf(viewer) : name;
    }

    private static string HandleOf(ViewerProfile viewer)
    {
        // Leading @ signs are stripped so the handle always has exactly one; a blank username
        // gives an empty handle.
        var username = viewer.Username.Trim().TrimStart('@');
        return string.IsNullOrWhiteSpace(username) ? "" : $"@{username}";
    }

    /// <summary>
    /// Summary and details are joined with a dash; this single line is what gets scored, displayed
    /// and searched for upcoming wording.
    /// </summary>
    private static string Line(ViewerMemory memory) => string.IsNullOrWhiteSpace(memory.Details)
        ? memory.Summary.Trim() : $"{memory.Summary.Trim()} — {memory.Details.Trim()}";

    /// <summary>
    /// Yearly occurrences are moved to the annual date given by TemporalResolver.NextAnnual; the
    /// window is today through 60 days ahead, both ends included.
    /// </summary>
    private static bool OccursSoon(MemoryOccurrence? occurrence, DateOnly today)
    {
        if (occurrence is null) return false;
        var start = occurrence.Recurrence == OccurrenceRecurrence.Yearly
            ? TemporalResolver.NextAnnual(occurrence.StartsOn, today) : occurrence.StartsOn;
        return start >= today && start <= today.AddDays(60);
    }
    private static bool ExplicitlySaysUpcoming(string memoryText) => Regex.IsMatch(
        Normalize(memoryText), @"\b(?:birthday (?:is )?(?:coming up|upcoming|soon)|upcoming birthday)\b",
        RegexOptions.CultureInvariant);
    /// <summary>
    /// "upcom" is the stem Stem produces for "upcoming".
    /// </summary>
    private static bool IsUpcomingTerm(string word) => word is "upcom" or "upcoming" or "soon" or "next";

    private static int? MonthNumber(string word) => Months.TryGetValue(word, out var value) ? value : null;

    /// <summary>
    /// Checks each stored day from start to end for the month. An end before the start counts as a
    /// one-day span, and the walk stops 366 days after the start, which already covers every month.
    /// Recurrence is ignored, so the stored year does not matter.
    /// </summary>
    private static bool OccursInMonth(MemoryOccurrence? occurrence, int month)
    {
        if (occurrence is null) return false;
        var end = occurrence.EndsOn < occurrence.StartsOn ? occurrence.StartsOn : occurrence.EndsOn;
        var limit = end.DayNumber - occurrence.StartsOn.DayNumber > 366
            ? occurrence.StartsOn.AddDays(366) : end;
        for (var day = occurrence.StartsOn; day <= limit; day = day.AddDays(1))
            if (day.Month == month) return true;
        return false;
    }

    private static string CategoryWord(MemoryCategory category) => category switch
    {
        MemoryCategory.Work => "work", MemoryCategory.Pets => "pet", MemoryCategory.Hobbies or MemoryCategory.Games => "play",
        MemoryCategory.Birthday => "birthday", MemoryCategory.Travel => "trip", MemoryCategory.Education => "school",
        _ => Normalize(category.ToString())
    };

    /// <summary>
    /// Checked in a fixed order and only the first hit returns; null means no category filter.
    /// </summary>
    private static HashSet<MemoryCategory>? RequiredCategories(IReadOnlyList<string> terms)
    {
        var canonical = terms.Select(Canonical).ToHashSet(StringComparer.Ordinal);
        if (canonical.Overlaps(["dog","cat","pet"])) return [MemoryCategory.Pets];
        if (canonical.Contains("birthday")) return [MemoryCategory.Birthday, MemoryCategory.UpcomingEvents];
        if (canonical.Contains("work")) return [MemoryCategory.Work, MemoryCategory.LifeUpdate];
        if (canonical.Contains("play")) return [MemoryCategory.Games, MemoryCategory.Hobbies];
        if (canonical.Contains("school")) return [MemoryCategory.Education];
        if (canonical.Contains("surgery")) return [MemoryCategory.Health, MemoryCategory.LifeUpdate];
        if (canonical.Contains("trip")) return [MemoryCategory.Travel, MemoryCategory.UpcomingEvents];
        if (canonical.Contains("move")) return [MemoryCategory.Travel, MemoryCategory.LifeUpdate, MemoryCategory.BroadLocation, MemoryCategory.UpcomingEvents];
        return null;
    }

    /// <summary>
    /// Tokens are stemmed after normalization, and one-letter results are dropped, so "May's"
    /// yields only "may".
    /// </summary>
    private static IReadOnlyList<string> Words(string value) => WordRegex().Matches(Normalize(value))
        .Select(x => Stem(x.Value)).Where(x => x.Length > 1).ToList();

    private static string Normalize(string value)
    {
        // Decomposing and dropping non-spacing marks removes accents, so "Café!" becomes "cafe";
        // punctuation becomes spaces that are then collapsed.
        var decomposed = value.Normalize(NormalizationForm.FormD);
        var builder = new StringBuilder(decomposed.Length);
        foreach (var character in decomposed)
        {
            if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(character)
                == System.Globalization.UnicodeCategory.NonSpacingMark) continue;
            builder.Append(char.IsLetterOrDigit(character) ? char.ToLowerInvariant(character) : ' ');
        }
        return SpaceRegex().Replace(builder.ToString(), " ").Trim();
    }

    /// <summary>
    /// Rules apply in order, and only the first match is used: "puppies" becomes "puppy", "running"
    /// becomes "runn" then "run", "moved" becomes "mov", "dogs" becomes "dog", and "class" is kept
    /// because of its double s.
    /// </summary>
    private static string Stem(string word)
    {
        if (word.Length > 5 && word.EndsWith("ies", StringComparison.Ordinal)) return word[..^3] + "y";
        if (word.Length > 5 && word.EndsWith("ing", StringComparison.Ordinal))
        {
            var stem = word[..^3];
            return stem.Length > 2 && stem[^1] == stem[^2] ? stem[..^1] : stem;
        }
        if (word.Length > 4 && word.EndsWith("ed", StringComparison.Ordinal)) return word[..^2];
        if (word.Length > 3 && word.EndsWith('s') && !word.EndsWith("ss", StringComparison.Ordinal))
            return word[..^1];
        return word;
    }

    private static string Canonical(string word) => Equivalents.TryGetValue(word, out var value) ? value : word;

    private static Dictionary<string, string> BuildEquivalents(params string[][] groups)
    {
        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var group in groups)
        {
            // Group words are stemmed with the same Stem used on query and memory words, so
            // lookups from Words always hit the same keys.
            var canonical = Stem(group[0]);
            foreach (var word in group) result[Stem(word)] = canonical;
        }
        return result;
    }

    /// <summary>
    /// Walks both strings together and allows one substitution, insertion or deletion; a leftover
    /// trailing character counts as the one edit, so "kitten" and "kiten" pass but "kitten" and
    /// "kitn" do not.
    /// </summary>
    private static bool EditDistanceAtMostOne(string left, string right)
    {
        if (left == right) return true;
        if (Math.Abs(left.Length - right.Length) > 1) return false;
        int i = 0, j = 0, edits = 0;
        while (i < left.Length && j < right.Length)
        {
            if (left[i] == right[j]) { i++; j++; continue; }
            if (++edits > 1) return false;
            if (left.Length > right.Length) i++;
            else if (right.Length > left.Length) j++;
            else { i++; j++; }
        }
        return edits + (i < left.Length || j < right.Length ? 1 : 0) <= 1;
    }

    [GeneratedRegex(@"[\p{L}\p{Nd}]+", RegexOptions.CultureInvariant)]
    private static partial Regex WordRegex();

    [GeneratedRegex(@"\s+", RegexOptions.CultureInvariant)]
    private static partial Regex SpaceRegex();

    /// <summary>
    /// Applied to normalized text, so punctuation between these words is already spaces.
    /// </summary>
    [GeneratedRegex(@"\b(?:what\s+(?:do|did)\s+i\s+(?:know|save)|tell\s+me\s+about)\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex EverythingQuestion();

    [GeneratedRegex(@"\b(?:b\s*[- ]\s*day|birth\s+day)\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex BirthdayPhrase();

    [GeneratedRegex(@"\b(?:coming up|upcoming|soon|next)\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex UpcomingQuestion();
}
