using System.Text.RegularExpressions;

namespace Beacon.Core;

public sealed class MemoryRecallService(TimeProvider? time = null, SemanticMemoryMatcher? semantic = null) : IMemoryRecallService
{
    private readonly SemanticMemoryMatcher? _semantic = semantic;
    private readonly TimeProvider _time = time ?? TimeProvider.System;

    public MemoryRecallAnswer? Recall(ViewerProfile viewer, ChatEvent chatEvent, bool subjectAlreadyResolved = false)
    {
        if (chatEvent.Type != ChatEventType.Comment)
        {
            return null;
        }

        // Only comments that look like a recall question get an answer; every other event yields
        // null.
        var intent = MemoryRecall.DetectIntent(chatEvent.Message, subjectAlreadyResolved);
        if (intent is null)
        {
            return null;
        }

        var answer = MemoryRecall.Answer(viewer, chatEvent.Message, intent, _time.GetUtcNow(), _semantic);
        // The asker's display name is set here, so Answer need not know about the chat event.
        return answer is null ? null : answer with { AskedBy = chatEvent.DisplayName };
    }
}

/// <summary>
/// Resolves an anaphoric subject -- a fragment that refers back to the person
/// under discussion -- into the person's own word, so the remainder of the
/// sentence can be saved and recalled under that person rather than under a
/// pronoun. Pure and deterministic.
/// </summary>
/// <remarks>
/// Two roads, and no subject invention. A <i>named</i> subject ("Crystal is cool")
/// resolves only when the previous message declared that name against a role, and
/// never when the current message itself defines who the name is ("Sarah is my
/// manager"). A pronoun ("He got a promotion") resolves only when the previous
/// message names exactly one person the pronoun can point at.
/// </remarks>
internal static partial class MemoryReferentResolver
{
    private static readonly HashSet<string> FemaleRoles = new(StringComparer.OrdinalIgnoreCase)
    {
        "mom", "mum", "mother", "stepmom", "step-mom", "stepmother", "step-mother",
        "sister", "step-sister", "stepsister", "wife", "girlfriend", "fiancee", "fiancée", "daughter",
        "step-daughter", "stepdaughter", "grandma", "grandmother", "aunt", "niece"
    };

    private static readonly HashSet<string> MaleRoles = new(StringComparer.OrdinalIgnoreCase)
    {
        "dad", "father", "stepdad", "step-dad", "stepfather",
        "step-father", "brother", "step-brother", "stepbrother", "husband", "boyfriend", "fiance", "fiancé",
        "son", "step-son", "stepson", "grandpa", "grandfather", "uncle", "nephew"
    };

    private const string Modifiers = "(?:(?:little|big|younger|older|twin|baby|new|best|close|oldest|youngest)\\s+)?";
    private const string Roles = "step-moms?|stepmoms?|step-mothers?|stepmothers?|step-dads?|stepdads?|step-fathers?|stepfathers?|step-sisters?|stepsisters?|step-brothers?|stepbrothers?|step-daughters?|stepdaughters?|step-sons?|stepsons?|grandmothers?|grandmas?|grandfathers?|grandpas?|grandparents|girlfriends?|boyfriends?|fianc[eé]e?s?|partners?|spouses?|husbands?|wives|wife|mothers?|moms?|mums?|fathers?|dads?|parents|sisters?|brothers?|daughters?|sons?|children|kids?|twins?|babies|baby|roommates?|friends?|neighbors?|neighbours?|cousins?|aunts?|uncles?|nephews?|nieces?|coworkers?|colleagues?|bosses?|managers?|teachers?|trainers?|doctors?|dentists?|vets?";

    private static readonly HashSet<string> PluralRoles = new(StringComparer.OrdinalIgnoreCase)
    {
        "parents", "moms", "mums", "dads", "mothers", "fathers", "sisters",
        "brothers", "sons", "daughters", "grandparents", "kids", "children", "twins", "babies",
        "girlfriends", "boyfriends", "partners", "husbands", "wives", "roommates", "friends",
        "neighbors", "neighbours", "cousins", "aunts", "uncles", "nephews", "nieces",
        "coworkers", "colleagues", "bosses"
    };

    private static readonly HashSet<string> NameStopWords = new(new[]
    {
        "is", "are", "was", "were", "been", "being", "has", "have", "had", "got", "gets",
        "get", "just", "and", "or", "but", "the", "a", "an", "my", "our", "his", "her", "their",
        "this", "that", "these", "those", "both", "all", "also", "still", "will", "can",
        "could", "would", "should", "may", "might", "must", "started", "starts", "moved",
        "moves", "moving", "works", "work", "working", "lives", "live", "living", "loves",
        "love", "hates", "hate", "likes", "like", "wants", "want", "needs", "need", "went",
        "came", "left", "called", "named", "turned", "turns", "about", "for", "with", "from",
        "to", "in", "on", "at", "by", "since", "during", "over", "under", "after", "before",
        "when", "yesterday", "today", "tomorrow", "tonight", "new", "next", "last", "soon",
        "now", "then", "here", "there", "really", "finally", "recently", "announced", "said",
        "told", "asked", "helped"
    }, StringComparer.OrdinalIgnoreCase);

    [GeneratedRegex(@"\b(?<np>(?:my|our)\s+" + Modifiers + @"(?<role>" + Roles + @"))(?<poss>['’]s)?\s+(?<name>[\p{L}][\p{L}'-]{0,20})", RegexOptions.IgnoreCase)]
    private static partial Regex PossessiveRoleRegex();

    /// <summary>
    /// "Diana and Carlos are my new step-parents" -- the connector has no
    /// possessive, so it needs its own shape.
    /// </summary>
    [GeneratedRegex(
        @"\b(?<names>[\p{L}][\p{L}'-]{0,20}(?:\s+and\s+[\p{L}][\p{L}'-]{0,20})*)\s+(?:is|are|was|were|['’]s|['’]re)\s+(?<np>(?:my|our)\s+" + Modifiers + @"(?<role>" + Roles + @"))\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex NamedRoleRegex();

    [GeneratedRegex(@"^(?<p>he|she|they)(?<cl>['’](?:s|re|ve|ll|d|m))?\b", RegexOptions.IgnoreCase)]
    private static partial Regex AnaphoricSubjectRegex();

    [GeneratedRegex(@"^(?<n>[\p{L}][\p{L}'-]{0,20})\b", RegexOptions.IgnoreCase)]
    private static partial Regex NamedSubjectRegex();

    /// <summary>
    /// The candidate's source message with its subject resolved against the referent
    /// message, when the source message starts with that referent message on its own
    /// line; the source message unchanged otherwise.
    /// </summary>
    internal static string AnalysisEvidence(MemoryCandidate candidate)
    {
        var sentenceAlone = candidate.OriginalSourceMessage;
        var antecedent = candidate.ReferentSourceMessage;
        if (antecedent is null)
        {
            return sentenceAlone;
        }

        // The combined message must begin with the referent message and a platform newline; any
        // other join leaves the message unresolved.
        var suffixMarker = antecedent + Environment.NewLine;
        if (!sentenceAlone.StartsWith(suffixMarker, StringComparison.Ordinal))
        {
            return sentenceAlone;
        }

        var current = sentenceAlone[suffixMarker.Length..];
        // If resolution fails, the combined text is returned, not only the current line.
        return ResolveSubject(antecedent, current) ?? sentenceAlone;
    }

    public static string? ResolveSubject(string previous, string current)
    {
        if (string.IsNullOrWhiteSpace(previous) || string.IsNullOrWhiteSpace(current))
        {
            return null;
        }

        var currentTrimmed = current.Trim();

        // A correction begins from what the viewer says now, not from whoever the
        // previous sentence named ("Actually Jess is my new girlfriend" right after
        // "my son started football").
        if (MemorySemanticIntegrity.StartsCorrection(currentTrimmed))
        {
            return null;
        }

        // A fragment that declares a detail on its own is not an anaphor -- binding it
        // to what came before would discard that detail.
        var (detailSlot, _, detailIsIntransitive) = MemoryStateTransition.DetailOf(currentTrimmed);
        // A detail that needs no object stands on its own; a transitive one still gets a subject
        // resolved.
        if (detailSlot != MemoryDetailSlot.None && detailIsIntransitive)
        {
            return null;
        }

        var groups = ReferentGroups(previous);
        if (groups.Count == 0)
        {
            return null;
        }

        var bare = AnaphoricSubjectRegex().Match(currentTrimmed);
        if (bare.Success)
        {
            var word = bare.Groups["p"].Value.ToLowerInvariant();
            // Gender narrows the referents; with two compatible candidates, say "my mom" and "my
            // aunt", "she" is left unresolved rather than guessed.
            var candidates = groups.Where(g => Compatible(word, g.Kind)).ToList();
            if (candidates.Count != 1)
            {
                return null;
            }

            var cliticExpanded = ExpandClitic(bare.Groups["cl"].Value);
            // The pronoun and its clitic are swapped for the noun phrase and the expanded verb:
            // with "my sister" as the referent, "she's moving" becomes "my sister is moving".
            return candidates[0].NounPhrase + cliticExpanded + currentTrimmed[bare.Length..];
        }

        // "Mitzi is cool" resolves only when the previous message actually declared
        // that name against a role.
        var named = NamedSubjectRegex().Match(currentTrimmed);
        if (named.Success)
        {
            var word = named.Groups["n"].Value;

            // A message that defines a person is not an anaphor referring back to
            // somebody -- "Kim is my boss" tells us who Kim is. Resolution applies to
            // "Kim is cool" and not to "Kim is my boss".
            if (DefinesName(currentTrimmed, word))
            {
                return null;
            }

            // A name shared by two referents is ambiguous and stays unresolved, the same as a name
            // none of them declared.
            var matches = groups.Where(g => g.Names.Contains(word, StringComparer.OrdinalIgnoreCase)).ToList();

            // Zero matches is an ordinary conversational name ("Josh finally
            // started whatever") and must stay untouched.
            if (matches.Count != 1)
            {
                return null;
            }

            // Only the leading name is swapped for the noun phrase; the rest of the sentence stays
            // as written.
            return matches[0].NounPhrase + currentTrimmed[named.Length..];
        }

        return null;
    }

    /// <summary>
    /// True when the sentence also says *who* the name is -- "Kim is my boss".
    /// </summary>
    private static bool DefinesName(string text, string word)
    {
        foreach (Match group in NamedRoleRegex().Matches(text))
        {
            // The names list splits on a lower-case " and " only, so a capitalised "AND" keeps the
            // whole run as one name and it fails to match.
            if (group.Groups["names"].Value.Split(
                    " and ",
                    StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).Contains(
                    word, StringComparer.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// One entry per noun phrase that actually appears in the previous message, so a
    /// sentence that both addressed someone as "my mom" and named her collapses to one
    /// candidate rather than two near-identical ones.
    /// </summary>
    private static List<ReferentGroup> ReferentGroups(string previous)
    {
        var groups = new List<ReferentGroup>();

        foreach (Match match in PossessiveRoleRegex().Matches(previous))
        {
            // "my brother's Ben" is two referents; attributing Ben to the brother would
            // be a fabrication, so only take the shape where the name is right after
            // the role with nothing between.
            if (match.Groups["poss"].Success)
            {
                continue;
            }

            var names = new List<string>();
            // A word from the stop list is not a name: in "my mom just got a job" the captured
            // "just" is dropped, yet "my mom" still counts as a referent.
            if (match.Groups["name"].Success &&
                !NameStopWords.Contains(match.Groups["name"].Value.ToLowerInvariant()))
            {
                names.Add(match.Groups["name"].Value);
            }

            groups.Add(new ReferentGroup(match.Groups["np"].Value.Trim(), KindOf(match.Groups["role"].Value), names));
        }

        foreach (Match match in NamedRoleRegex().Matches(previous))
        {
            var names = match.Groups["names"].Value.Split(
                " and ",
                StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).ToList();

            groups.Add(new ReferentGroup(match.Groups["np"].Value.Trim(), KindOf(match.Groups["role"].Value), names));
        }

        // Groups merge on the noun phrase ignoring case and keep the first one's text and kind, so
        // "my mom Ann" and "Ann is my mom" become one referent whose names are the union.
        return groups
            .GroupBy(g => g.NounPhrase, StringComparer.OrdinalIgnoreCase)
            .Select(g => new ReferentGroup(
                g.First().NounPhrase,
                g.First().Kind,
                g.SelectMany(x => x.Names).Distinct(StringComparer.OrdinalIgnoreCase).ToList()))
            .ToList();
    }

    private static bool Compatible(string pronoun, ReferentPersonKind kind) => pronoun switch
    {
        "he" => kind is ReferentPersonKind.Male or ReferentPersonKind.Neutral,
        "she" => kind is ReferentPersonKind.Female or ReferentPersonKind.Neutral,
        "they" => kind is ReferentPersonKind.Plural,
        _ => false
    };

    private static ReferentPersonKind KindOf(string role)
    {
        var normalised = role.ToLowerInvariant();
        if (PluralRoles.Contains(normalised))
        {
            return ReferentPersonKind.Plural;
        }

        // Plural roles not in PluralRoles lose a trailing "s" before the gender lookup, so "aunts"
        // is checked as "aunt"; the length guard keeps three-letter words like "son" whole.
        var singular = normalised.EndsWith('s') && normalised.Length > 3
            ? normalised[..^1]
            : normalised;

        if (FemaleRoles.Contains(normalised) || FemaleRoles.Contains(singular))
        {
            return ReferentPersonKind.Female;
        }

        if (MaleRoles.Contains(normalised) || MaleRoles.Contains(singular))
        {
            return ReferentPersonKind.Male;
        }

        // Roles in neither gender list, such as "boss" or "cousin", are Neutral and accept both
        // "he" and "she".
        return ReferentPersonKind.Neutral;
    }

    private static string ExpandClitic(string? clitic) => clitic?.ToLowerInvariant() switch
    {
        "'s" or "’s" => " is",
        "'re" or "’re" => " are",
        "'ve" or "’ve" => " have",
        "'ll" or "’ll" => " will",
        "'d" or "’d" => " would",
        "'m" or "’m" => " am",
        _ => string.Empty
    };

    private sealed record ReferentGroup(string NounPhrase, ReferentPersonKind Kind, IReadOnlyList<string> Names);
}
