using System.Text;
using System.Text.RegularExpressions;

namespace Beacon.Core;

/// <summary>
/// Resolves which community member a viewer's message is asking Beacon about, including
/// natural phrasing that never uses the <c>@name</c> form ("tell me about ...",
/// "what's up with ...", "how is ...", "is ... here?").
/// </summary>
public static partial class MentionedViewerResolver
{
    public static IReadOnlyList<string> ExtractCandidateNames(string message) =>
        OnlyPlausibleNames(ExtractCandidateNamesRaw(message));

    private static IReadOnlyList<string> ExtractCandidateNamesRaw(string message)
    {
        // Blank input returns an empty array before any pattern runs.
        if (string.IsNullOrWhiteSpace(message))
            return Array.Empty<string>();

        var names = new List<string>();
        foreach (Match match in MentionRegex().Matches(message))
            names.Add(match.Groups[1].Value);

        // Possessives only count when the viewer is asking or requesting, or when the
        // message is a contextual reference to someone (a wish, congratulations, ...).
        var contextual = AsksOrRequests(message) || IsContextualReference(message);
        if (contextual)
        {
            foreach (Match match in PossessiveRegex().Matches(message))
            {
                names.AddRange(TrailingNames(match.Groups[1].Value));
            }
        }

        // Frame order sets candidate order, which decides ties for the reported name.
        foreach (var frame in ReferenceFrames)
        {
            foreach (Match match in frame().Matches(message))
            {
                names.AddRange(LeadingNames(match.Groups[1].Value));
            }
        }

        // A coordinated name ("... & name") is only added once some other name was found.
        if (names.Count > 0)
        {
            foreach (Match match in CoordinatedNameRegex().Matches(message))
            {
                names.Add(match.Groups[1].Value);
            }
        }

        return names;
    }

    /// <summary>
    /// Names the viewer is addressing (a leading "name, what is ...", an @mention, a
    /// trailing ", name", or the name in a greeting or well-wish), as opposed to names
    /// merely present in the message.
    /// </summary>
    public static IReadOnlyList<string> ExtractDirectAddressNames(string message) =>
        OnlyPlausibleNames(ExtractDirectAddressNamesRaw(message));

    private static IReadOnlyList<string> ExtractDirectAddressNamesRaw(string message)
    {
        if (string.IsNullOrWhiteSpace(message))
            return Array.Empty<string>();

        var names = new List<string>();
        foreach (Match match in MentionRegex().Matches(message))
            names.Add(match.Groups[1].Value);

        foreach (Match match in LeadingAddressRegex().Matches(message))
        {
            names.AddRange(LeadingNames(match.Groups[1].Value));
        }

        // Auxiliary-led openings are also common in statements, so they count as an address only
        // in a message containing a question mark.
        if (QuestionMarkRegex().IsMatch(message))
        {
            foreach (Match match in LeadingAddressQuestionRegex().Matches(message))
            {
                names.AddRange(LeadingNames(match.Groups[1].Value));
            }
        }

        // An address closing the message only counts when the viewer is asking or
        // requesting, or the message is a contextual reference.
        if (AsksOrRequests(message) || IsContextualReference(message))
        {
            foreach (Match match in TrailingAddressRegex().Matches(message))
            {
                names.AddRange(TrailingNames(match.Groups[1].Value));
            }
        }

        // The name right after a wish verb ("hope ...", "wishing ...").
        foreach (Match match in WellWishSubjectRegex().Matches(message))
            names.Add(match.Groups[1].Value);

        // The name right after a well-wish phrase ("good luck to ...", "happy birthday ...").
        foreach (Match match in WellWishNameRegex().Matches(message))
            names.Add(match.Groups[1].Value);

        return names;
    }

    /// <summary>
    /// Yields suffixes from longest to shortest: "big tom" gives "big tom", then "tom". Empty or
    /// all-space input yields nothing.
    /// </summary>
    private static IEnumerable<string> TrailingNames(string phrase)
    {
        var words = phrase.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        for (var start = 0; start < words.Length; start++)
        {
            yield return string.Join(' ', words[start..]);
        }
    }

    /// <summary>
    /// Yields prefixes from longest to shortest: "tom is" gives "tom is", then "tom".
    /// </summary>
    private static IEnumerable<string> LeadingNames(string phrase)
    {
        var words = phrase.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        for (var end = words.Length; end > 0; end--)
        {
            yield return string.Join(' ', words[..end]);
        }
    }

    private static IReadOnlyList<string> OnlyPlausibleNames(
        IEnumerable<string> names,
        IReadOnlySet<string>? creatorAssignedShortNames = null)
    {
        // Names shorter than three characters are only kept when they are a known short
        // nickname; common words, and phrases starting with one, are dropped.
        return names
            .Where(name => name.Length >= 3 || creatorAssignedShortNames?.Contains(NormalizeIdentity(name)) == true)
            .Where(name => !CommonWords.Contains(name))
            .Where(name => !CommonWords.Contains(FirstWord(name)))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    private static string FirstWord(string value)
    {
        var separator = value.IndexOf(' ');
        return separator < 0 ? value : value[..separator];
    }

    /// <summary>
    /// Possessive names typed without the apostrophe ("names" for "name's"). Only extracted
    /// when the message asks or requests something; each candidate ending in "s" is also
    /// offered without it.
    /// </summary>
    public static IReadOnlyList<string> ExtractBarePossessiveNames(string message) =>
        OnlyPlausibleNames(ExtractBarePossessiveNamesRaw(message));

    private static IReadOnlyList<string> ExtractBarePossessiveNamesRaw(string message)
    {
        // Without asking or requesting wording, any word ending in "s" would be a candidate, so
        // nothing is extracted.
        if (string.IsNullOrWhiteSpace(message) || !AsksOrRequests(message))
            return Array.Empty<string>();

        var names = new List<string>();
        foreach (Match match in BarePossessiveRegex().Matches(message))
        {
            foreach (var name in TrailingNames(match.Groups[1].Value))
            {
                names.Add(name);
                // The regex takes the whole word, so the name without the trailing "s"
                // is offered as well.
                if (name.EndsWith('s'))
                    names.Add(name[..^1]);
            }
        }
        return names;
    }

    /// <summary>
    /// For an ambiguous result, Viewer is null.
    /// </summary>
    public static ViewerProfile Resolve(string message, IEnumerable<ViewerProfile> community, ViewerProfile sender) =>
        Match(message, community, sender).Viewer;

    public static ViewerMatch Match(string message, IEnumerable<ViewerProfile> community, ViewerProfile sender)
    {
        // The community is materialised once because every tier enumerates it repeatedly.
        var members = community as IReadOnlyCollection<ViewerProfile> ?? community.ToList();
        // Nicknames of one or two characters that members carry; only these short names
        // clear the length floor of the plausible-name filter.
        var candidateText = members
            .Select(viewer => viewer.Nickname)
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .Select(NormalizeIdentity)
            .Where(name => name.Length is 1 or 2)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Only this path passes the members' short nicknames into the filter. The public Extract
        // methods always drop names shorter than three characters.
        var candidates = OnlyPlausibleNames(
            [.. ExtractCandidateNamesRaw(message), .. ExtractBarePossessiveNamesRaw(message)],
            candidateText);
        var directAddress = OnlyPlausibleNames(ExtractDirectAddressNamesRaw(message), candidateText);
        // Bare-possessive names count as ordinary candidates, while direct-address names bypass
        // the sender-context filter.
        return Outcome(StrongestEvidence(candidates, directAddress, members, sender));
    }

    /// <summary>
    /// Whether the message is asking or requesting something: it contains a question word,
    /// opens with an auxiliary verb, carries a question mark, or opens with a request verb.
    /// </summary>
    public static bool AsksOrRequests(string message)
    {
        if (string.IsNullOrWhiteSpace(message))
            return false;

        return InterrogativeWordRegex().IsMatch(message)
            || FrontedAuxiliaryRegex().IsMatch(message)
            || QuestionMarkRegex().IsMatch(message)
            || RequestVerbRegex().IsMatch(message);
    }

    /// <summary>
    /// Whether the message refers to someone through a wish, congratulations or similar
    /// phrase ("good luck", "proud of", "thinking of", ...).
    /// </summary>
    public static bool IsContextualReference(string message)
    {
        if (string.IsNullOrWhiteSpace(message))
            return false;

        return ContextualReferenceRegex().IsMatch(message);
    }

    public static ViewerProfile Resolve(
        IReadOnlyList<string> candidates,
        IEnumerable<ViewerProfile> community,
        ViewerProfile sender)
    {
        var members = community as IReadOnlyCollection<ViewerProfile> ?? community.ToList();
        // These candidates skip the plausible-name filter, so short names and common words here
        // reach matching as given.
        return Outcome(StrongestEvidence(candidates, Array.Empty<string>(), members, sender)).Viewer;
    }

    private static ViewerMatch Outcome((List<ViewerProfile> matches, string matchedName) found)
    {
        // One member can be matched through several names or identities. Deduplicating by Id keeps
        // that case from counting as ambiguous.
        var distinct = found.matches.DistinctBy(viewer => viewer.Id).ToList();
        return distinct.Count switch
        {
            0 => ViewerMatch.None,
            1 => new ViewerMatch(ViewerMatchOutcome.Resolved, distinct[0], found.matchedName, distinct),
            _ => new ViewerMatch(ViewerMatchOutcome.Ambiguous, null, found.matchedName, distinct),
        };
    }

    /// <summary>
    /// Tries evidence strength in order (<see cref="IdentityEvidence"/>, strongest first)
    /// and stops at the first kind that identifies any member other than the sender.
    /// </summary>
    private static (List<ViewerProfile> Matches, string MatchedName) StrongestEvidence(
        IReadOnlyList<string> candidates,
        IReadOnlyList<string> directAddress,
        IReadOnlyCollection<ViewerProfile> community,
        ViewerProfile sender)
    {
        // With no names at all, the result is an empty match with an empty name, which Outcome
        // turns into no match.
        if (candidates.Count == 0 && directAddress.Count == 0)
            return (new List<ViewerProfile>(), string.Empty);

        var otherText = WithoutSenderOwnSubjects(candidates, sender);
        // The sender is never a match, so a message naming only the sender resolves to nothing.
        var others = community.Where(viewer => viewer.Id != sender.Id).ToList();

        // The loop stops at the first tier that matches anyone, even if that tier matches several
        // members. A weaker tier is never consulted to break an ambiguity.
        for (var tier = 0; tier < IdentityEvidence.Length; tier++)
        {
            var identifies = IdentityEvidence[tier];
            // Tier 0 (handles) searches every candidate, including names found in the sender's own
            // memories and reminders. Later tiers use only the filtered list, so an exact handle
            // still counts even when the sender has written about that name. Direct-address names
            // are never filtered.
            var usable = (tier == 0
                ? Distinct(candidates.Concat(directAddress))
                : Distinct(otherText.Concat(directAddress)));
            if (usable.Count == 0)
                continue;

            var matched = others
                .Where(viewer => usable.Any(name => identifies(name, viewer)))
                .ToList();
            if (matched.Count == 0)
                continue;

            // The reported name is the one identifying the most members; on a tie the
            // longer spelling wins.
            var matchedName = usable
                .OrderByDescending(candidate => others.Count(viewer => identifies(candidate, viewer)))
                .ThenByDescending(candidate => candidate.Length)
                .First();
            return (matched, matchedName);
        }

        return (new List<ViewerProfile>(), string.Empty);
    }

    private static List<string> Distinct(IEnumerable<string> names) =>
        names.Distinct(StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>
    /// Removes candidates that the sender's own stored memories and reminders mention as a
    /// whole word, so a name from the sender's own context is not taken for someone being
    /// asked about.
    /// </summary>
    public static IReadOnlyList<string> WithoutSenderOwnSubjects(
        IReadOnlyList<string> candidates,
        ViewerProfile sender)
    {
        // An empty candidate list is returned as the same instance.
        if (candidates.Count == 0)
            return candidates;

        // Joining with newlines keeps word boundaries between entries, so a name can't be formed
        // across two memories.
        var ownContext = string.Join('\n', sender.Memories
            .Select(item => $"{item.Summary} {item.Details}")
            .Concat(sender.Reminders.Select(item => item.Text)));
        // A sender with no stored context keeps every candidate.
        if (string.IsNullOrWhiteSpace(ownContext))
            return candidates;

        return candidates
            .Where(name => !MentionsWholeWord(ownContext, name))
            .ToList();
    }

    /// <summary>
    /// The name is escaped so dots or other symbols in it are literal. Exceeding the 100 ms timeout
    /// throws RegexMatchTimeoutException rather than returning false.
    /// </summary>
    private static bool MentionsWholeWord(string text, string word) =>
        Regex.IsMatch(
            text,
            $@"\b{Regex.Escape(word)}\b",
            RegexOptions.IgnoreCase,
            TimeSpan.FromMilliseconds(100));

    /// <summary>The platform handle (username, with any leading <c>@</c> removed) of the
    /// viewer or of any of their platform identities.</summary>
    private static bool IdentifiesByHandle(string spoken, ViewerProfile viewer)
    {
        var normalized = NormalizeIdentity(spoken);
        if (normalized.Length == 0)
            return false;

        // The leading "@" is trimmed before normalisation. Since normalisation would turn it into
        // a space and drop it anyway, spoken "@tom" and "tom" compare equal.
        if (Matches(normalized, viewer.Username.TrimStart('@')))
            return true;

        foreach (var identity in viewer.Identities)
        {
            if (Matches(normalized, identity.Username.TrimStart('@')))
                return true;
        }

        return false;
    }

    /// <summary>The nickname stored for the viewer, compared as a whole.</summary>
    private static bool IdentifiesByNickname(string spoken, ViewerProfile viewer)
    {
        var normalized = NormalizeIdentity(spoken);
        // A missing or blank nickname never matches, because Matches rejects whitespace-only
        // stored values.
        return normalized.Length > 0 && Matches(normalized, viewer.Nickname);
    }

    /// <summary>The whole display name of the viewer or of any of their platform
    /// identities; a shared first word alone is not enough.</summary>
    private static bool IdentifiesByFullDisplayName(string spoken, ViewerProfile viewer)
    {
        var normalized = NormalizeIdentity(spoken);
        if (normalized.Length == 0)
            return false;

        if (Matches(normalized, viewer.DisplayName))
            return true;

        foreach (var identity in viewer.Identities)
        {
            if (Matches(normalized, identity.DisplayName))
                return true;
        }

        return false;
    }

    /// <summary>The weakest identity: a single word of a display name.
    /// Requires at least three letters.</summary>
    private static bool IdentifiesByDisplayWord(string spoken, ViewerProfile viewer)
    {
        var normalized = NormalizeIdentity(spoken);
        if (normalized.Length == 0)
            return false;

        if (MatchesWord(normalized, viewer.DisplayName))
            return true;

        foreach (var identity in viewer.Identities)
        {
            if (MatchesWord(normalized, identity.DisplayName))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Both sides are normalised, so punctuation, spacing and styled letters do not affect
    /// equality.
    /// </summary>
    private static bool Matches(string normalizedSpoken, string stored)
    {
        if (string.IsNullOrWhiteSpace(stored))
            return false;

        return string.Equals(normalizedSpoken, NormalizeIdentity(stored), StringComparison.OrdinalIgnoreCase);
    }

    private static bool MatchesWord(string normalizedSpoken, string stored)
    {
        if (string.IsNullOrWhiteSpace(stored))
            return false;

        foreach (var word in NormalizeIdentity(stored).Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            // Stored words shorter than three characters are skipped, so short display-name
            // fragments can never identify anyone at this tier.
            if (word.Length >= 3 && string.Equals(normalizedSpoken, word, StringComparison.OrdinalIgnoreCase))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Canonicalises a name or handle for equality comparison. Styled characters (such as
    /// mathematical or fullwidth forms) are folded with NFKD, non-spacing marks and format
    /// characters are dropped, other punctuation becomes a space, and runs of spaces are
    /// collapsed to one.
    /// </summary>
    public static string NormalizeIdentity(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return string.Empty;

        var builder = new System.Text.StringBuilder(value.Length);
        // Null marks the first character, so no space is inserted before it. After that, a space
        // goes wherever styled and plain characters meet. For example, styled letters followed
        // directly by a plain "x" normalise to two words.
        bool? previousStyled = null;
        for (var index = 0; index < value.Length; index++)
        {
            var character = value[index];
            // A surrogate pair is taken as one character so that styled supplementary letters fold.
            var text = char.IsSurrogatePair(value, index) ? value.Substring(index++, 2) : character.ToString();
            var styled = IsStyled(text);
            if (previousStyled is { } previous && previous != styled)
                builder.Append(' ');
            previousStyled = styled;

            // The FormKD decomposition can yield several characters for one styled character. Only
            // its letters and digits survive; combining marks are dropped.
            foreach (var folded in styled ? text.Normalize(NormalizationForm.FormKD) : Single(character))
            {
                var category = char.GetUnicodeCategory(folded);
                // Letters and digits are kept as they are; case is left to the OrdinalIgnoreCase
                // comparisons.
                if (char.IsLetterOrDigit(folded))
                    builder.Append(folded);
                else if (char.IsWhiteSpace(folded))
                    builder.Append(' ');
                else if (category != System.Globalization.UnicodeCategory.NonSpacingMark
                    && category != System.Globalization.UnicodeCategory.Format)
                    builder.Append(' ');
            }
        }

        // Splitting and rejoining trims the ends and collapses runs of spaces. "  big__tom!" does
        // not change, because underscores are letters' neighbours only if IsLetterOrDigit;
        // "big.tom" becomes "big tom".
        return string.Join(' ', builder.ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries));
    }

    private static IEnumerable<char> Single(char character) { yield return character; }

    private static bool IsStyled(string text) =>
        // Only non-ASCII characters (a surrogate pair, not a lone surrogate) whose compatibility
        // decomposition differs from their canonical decomposition count as styled.
        text[0] >= 0x80
        && (text.Length == 2 || !char.IsSurrogate(text[0]))
        && !string.Equals(
            text.Normalize(NormalizationForm.FormKD),
            text.Normalize(NormalizationForm.FormD),
            StringComparison.Ordinal);

    /// <summary>
    /// Captures up to four words before an apostrophe with an optional "s". "big tom's" captures
    /// "big tom", and TrailingNames then also offers "tom".
    /// </summary>
    [GeneratedRegex(
        @"\b((?:\p{L}[\p{L}\p{N}_]*[ ]){0,3}\p{L}[\p{L}\p{N}_]*(?:\.[\p{L}\p{N}_]+)*)['’]s?(?!\w)",
        RegexOptions.IgnoreCase)]
    private static partial Regex PossessiveRegex();

    /// <summary>
    /// Requires the captured text to end in "s" and not be followed by an apostrophe, leaving
    /// apostrophe forms to PossessiveRegex.
    /// </summary>
    [GeneratedRegex(
        @"\b((?:\p{L}[\p{L}\p{N}_]*[ ]){0,3}\p{L}[\p{L}\p{N}_]*(?:\.[\p{L}\p{N}_]+)*s)\b(?!['’])",
        RegexOptions.IgnoreCase)]
    private static partial Regex BarePossessiveRegex();

    /// <summary>The name after a coordinating marker (<c>and</c>, <c>&amp;</c>,
    /// <c>+</c>).</summary>
    [GeneratedRegex(
        @"\b(?:and|&|\+)\s+(\p{L}[\p{L}\p{N}_]*)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex CoordinatedNameRegex();

    [GeneratedRegex(@"@(\p{L}[\p{L}\p{N}_]*(?:\.[\p{L}\p{N}_]+)*)\b", RegexOptions.IgnoreCase)]
    private static partial Regex MentionRegex();

    [GeneratedRegex(
        @"\bhow(?:['’]?s|\s+is|\s+are)\s+(\p{L}[\p{L}\p{N}_]*)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex HowIsRegex();

    [GeneratedRegex(
        @"\bwhere(?:['’]?s|\s+is|\s+are)\s+(\p{L}[\p{L}\p{N}_]*)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex WhereIsRegex();

    [GeneratedRegex(
        @"\b(?:has\s+|have\s+)?(?:any\s?one|any\s?body|some\s?one|some\s?body)\s+seen\s+(\p{L}[\p{L}\p{N}_]*)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex AnyoneSeenRegex();

    [GeneratedRegex(
        @"\bis\s+(\p{L}[\p{L}\p{N}_]*)\s+(?:here|around|online|on|in|about|watching|up|ok|okay|alright)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex IsPresentRegex();

    [GeneratedRegex(
        @"\bdid\s+(\p{L}[\p{L}\p{N}_]*)\s+(?:come|show|make|get|join|stop|leave|log|ever)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex DidArriveRegex();

    /// <summary>
    /// Allows up to 40 characters between the question word and the auxiliary without crossing a
    /// sentence end, then captures one or two words after it.
    /// </summary>
    [GeneratedRegex(
        @"\b(?:what|when|where|why|how|who|which)\b[^.?!]{0,40}?\b(?:does|did|do|is|was|are|were|has|have|had|can|could|will|would)\s+((?:\p{L}[\p{L}\p{N}_]*\s+){0,1}\p{L}[\p{L}\p{N}_]*)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex WhAuxSubjectRegex();

    [GeneratedRegex(
        @"\b(?:what|when|where|why|how|who|which)\s+((?:\p{L}[\p{L}\p{N}_]*\s+){0,1}\p{L}[\p{L}\p{N}_]*)\s+(?:does|did|do|is|was|are|were|has|have|had|can|could|will|would)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex WhSubjectAuxRegex();

    /// <summary>
    /// Anchored to the message start or a sentence end, after at most two filler words. An
    /// auxiliary in mid-sentence does not start a subject capture here.
    /// </summary>
    [GeneratedRegex(
        @"(?:^|[.?!]\s*)(?:(?:so|and|but|wait|ok|okay|hey|yo|also|hmm|oh|omg)\s+){0,2}(?:does|did|do|is|was|are|were|has|have|had|can|could|will|would)\s+((?:\p{L}[\p{L}\p{N}_]*\s+){0,1}\p{L}[\p{L}\p{N}_]*)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex AuxSubjectRegex();

    [GeneratedRegex(
        @"\b(?:what|when|why|who|whose|which)['’]?s\s+(\p{L}[\p{L}\p{N}_]*)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex WhContractedSubjectRegex();

    /// <summary>
    /// "with" must come within 15 characters after the verb, in the same sentence.
    /// </summary>
    [GeneratedRegex(
        @"\b(?:what|how)\b(?:\s+\p{L}+){0,3}?\s+(?:happened|happening|happen|going|goes|went|go|up)\b[^.?!]{0,15}?\bwith\s+(\p{L}[\p{L}\p{N}_]*)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex HappenedWithRegex();

    [GeneratedRegex(
        @"\b(?:what|whats|when|whens|where|wheres|why|whys|how|hows|who|whos|whose|which)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex InterrogativeWordRegex();

    /// <summary>
    /// "anyone" and "anybody" also count as a fronted question, so "anyone seen tom" asks even
    /// without a question mark.
    /// </summary>
    [GeneratedRegex(
        @"(?:^|[.?!]\s*)(?:(?:so|and|but|wait|ok|okay|hey|yo|also|hmm|oh|omg)\s+){0,2}(?:does|did|do|is|was|are|were|has|have|had|can|could|will|would|any\s?one|any\s?body)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex FrontedAuxiliaryRegex();

    [GeneratedRegex(@"\?", RegexOptions.None)]
    private static partial Regex QuestionMarkRegex();

    /// <summary>
    /// A name (optionally with <c>@</c> and trailing punctuation) leading the message and
    /// followed by a question word.
    /// </summary>
    [GeneratedRegex(
        @"^\s*@?((?:\p{L}[\p{L}\p{N}_]*(?:\.[\p{L}\p{N}_]+)*\s+){0,1}\p{L}[\p{L}\p{N}_]*(?:\.[\p{L}\p{N}_]+)*)\s*[,:;!—–-]?\s+(?=(?:what|whats|when|whens|where|wheres|why|whys|how|hows|who|whos|whose|which)\b)",
        RegexOptions.IgnoreCase)]
    private static partial Regex LeadingAddressRegex();

    /// <summary>
    /// The same leading address followed by an auxiliary verb, as at the start of a yes/no
    /// question. Only used when the message carries a question mark.
    /// </summary>
    [GeneratedRegex(
        @"^\s*@?((?:\p{L}[\p{L}\p{N}_]*(?:\.[\p{L}\p{N}_]+)*\s+){0,1}\p{L}[\p{L}\p{N}_]*(?:\.[\p{L}\p{N}_]+)*)\s*[,:;!—–-]?\s+(?=(?:is|are|was|were|do|does|did|can|could|will|would|have|has|had|isnt|arent|didnt|dont)\b)",
        RegexOptions.IgnoreCase)]
    private static partial Regex LeadingAddressQuestionRegex();

    /// <summary>
    /// An address closing the message: a comma, then a name of one or two words, then only
    /// end punctuation up to the end of the line.
    /// </summary>
    [GeneratedRegex(
        @",\s*@?((?:\p{L}[\p{L}\p{N}_]*(?:\.[\p{L}\p{N}_]+)*\s+){0,1}\p{L}[\p{L}\p{N}_]*(?:\.[\p{L}\p{N}_]+)*)\s*[?!.]*\s*$",
        RegexOptions.IgnoreCase)]
    private static partial Regex TrailingAddressRegex();

    /// <summary>The name right after a wish verb ("hope", "wishing", ...), optionally
    /// after "that".</summary>
    [GeneratedRegex(
        @"\b(?:hope|hoping|wish|wishing)\s+(?:that\s+)?@?(\p{L}[\p{L}\p{N}_]*)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex WellWishSubjectRegex();

    /// <summary>The name right after a well-wish phrase ("good luck to ...", "congrats ...",
    /// "happy birthday ...").</summary>
    [GeneratedRegex(
        @"\b(?:good\s+luck|best\s+of\s+luck|happy\s+birthday|congrats|congratulations|welcome\s+back|feel\s+better|safe\s+travels)\s*[,!]?\s+(?:to\s+)?@?(\p{L}[\p{L}\p{N}_]*)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex WellWishNameRegex();

    /// <summary>Wording that means the message is about somebody: wishes, congratulations,
    /// "proud of", "excited for", "thinking of".</summary>
    [GeneratedRegex(
        @"\b(?:good\s+luck|best\s+of\s+luck|happy\s+birthday|congrats|congratulations|hope|hoping|wish|wishing|fingers\s+crossed|welcome\s+back|feel\s+better|safe\s+travels|proud\s+of|excited\s+for|thinking\s+of)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex ContextualReferenceRegex();

    /// <summary>
    /// A request opening the message or a sentence: "tell me about ...", "show ...",
    /// "find ...".
    /// </summary>
    [GeneratedRegex(
        @"(?:^|[.?!]\s*)(?:(?:so|and|but|wait|ok|okay|hey|yo|also|please|plz)\s+){0,2}(?:tell|show|pull|remind|say|read|find|look)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex RequestVerbRegex();

    private static readonly Func<System.Text.RegularExpressions.Regex>[] ReferenceFrames =
    {
        HowIsRegex,
        WhereIsRegex,
        AnyoneSeenRegex,
        IsPresentRegex,
        DidArriveRegex,
        WhAuxSubjectRegex,
        WhSubjectAuxRegex,
        AuxSubjectRegex,
        HappenedWithRegex,
        WhContractedSubjectRegex,
    };

    /// <summary>
    /// Words that are not names: pronouns, determiners, greetings and auxiliaries.
    /// </summary>
    private static readonly HashSet<string> CommonWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "what", "that", "this", "there", "here", "who", "she", "he", "let", "one",
        "everyone", "somebody", "anybody", "nobody", "everybody", "someone", "anyone",
        "how", "where", "when", "why", "you", "your", "yours", "they", "them", "their",
        "him", "her", "hers", "his", "its", "our", "ours", "us", "we", "me", "my", "mine",
        "yall", "youre", "u", "ur", "it", "im", "the", "an", "and", "all", "any", "some",
        "these", "those", "both", "each", "every", "other", "another", "everything",
        "anything", "something", "nothing", "chat", "stream", "everybody",
        // Address, greeting and well-wishing words.
        "hey", "yo", "hi", "hello", "sup", "wait", "also", "hmm", "oh", "omg", "lol",
        "please", "plz", "thanks", "ty", "with", "and", "but", "for", "good", "great",
        "nice", "happy", "congrats", "hope", "wish", "luck", "guys", "folks", "team",
        "bro", "dude", "man", "girl", "sis",
        // Auxiliary verbs.
        "is", "are", "was", "were", "do", "does", "did", "has", "have", "had", "can", "could", "will", "would",
    };

    /// <summary>Strongest first: a handle beats every plain mention, so a message that
    /// also mentions a homonym is not contested by it.</summary>
    private static readonly Func<string, ViewerProfile, bool>[] IdentityEvidence =
    {
        IdentifiesByHandle,
        IdentifiesByNickname,
        IdentifiesByFullDisplayName,
        IdentifiesByDisplayWord,
    };
}
