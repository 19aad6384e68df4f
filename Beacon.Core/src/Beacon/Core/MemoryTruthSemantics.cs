/*
 * Sorts short English utterances using case-insensitive, culture-invariant regular expressions.
 * PetSemanticFrame builds its patterns from shared fragments for pet kinds, prefixes, counts,
 * names and ages. Its public checks separate lasting facts about the speaker's own pet (name, age,
 * traits, how many) from passing activity, and they set aside sentences that mention someone
 * else's pet. FigurativeLanguageGuard flags hyperbole, role analogies and joking claims; some of
 * these count only when laughter or a word like "literally" is also present.
 * MemoryTransitionReading is a positional record with value equality that bundles one reading's
 * kind, detail slot, value and three flags.
 */
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Beacon.Core;

internal static class PetSemanticFrame
{
    /// <summary>
    /// Non-capturing list of animal words with optional plurals; it has no word boundaries of its
    /// own, so each pattern adds them. "guinea pig" allows any whitespace between the two words.
    /// </summary>
    private const string PetKind = "(?:dogs?|cats?|pets?|pups?|pupp(?:y|ies)|kittens?|kitt(?:y|ies)|hamsters?|birds?|rabbits?|bunn(?:y|ies)|parrots?|parakeets?|fish|turtles?|tortoises?|geckos?|lizards?|snakes?|ferrets?|guinea\\s+pigs?|horses?|ponies|retrievers?|shepherds?|dragons?)";
    /// <summary>
    /// Up to three descriptive words, each followed by whitespace, so "my senior rescue dog" fits
    /// and so does a bare "my dog".
    /// </summary>
    private const string PetPrefix = "(?:(?:senior|older|younger|rescue|shelter|stray|three[- ]legged|golden|german|tabby|tuxedo|bearded|freshwater|planted)\\s+){0,3}";
    /// <summary>
    /// Optional count word or digits plus trailing whitespace, as in "two " or "12 ".
    /// </summary>
    private const string PetCount = "(?:(?:one|two|three|four|five|six|seven|eight|nine|ten|\\d+)\\s+)?";
    /// <summary>
    /// Any word that starts with a letter and continues with letters, apostrophes or hyphens.
    /// Because case is ignored, ordinary lowercase words fit here as well as capitalised names.
    /// </summary>
    private const string Name = @"[\p{L}][\p{L}'’-]*";
    /// <summary>
    /// One or two digits, or a number word up to twelve.
    /// </summary>
    private const string Age = "(?:\\d{1,2}|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve)";

    /// <summary>
    /// Anchored at the start and needs an explicit count, so "our two cats" matches but "my cat"
    /// does not.
    /// </summary>
    private static readonly Regex CountedOwnership = new(
        "^\\s*(?:my|our)\\s+(?:one|two|three|four|five|six|seven|eight|nine|ten|\\d+)\\s+"
        + PetKind
        + "\\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Not anchored. The lookbehind rejects a match preceded by a possessive such as "Sam's ". It
    /// then accepts either a direct naming verb ("the cat is called Mo") or, within 50 characters
    /// without sentence punctuation, "his/her/its name is X".
    /// </summary>
    private static readonly Regex ExplicitName = new(
        @"(?<![\p{L}]['’]s\s)\b(?:(?:my|our|a|an|the)\s+)?"
        + PetCount + PetPrefix + PetKind + @"(?:'s)?\s+"
        + @"(?:(?:name\s+is|is\s+named|is\s+called|named|called)\s+" + Name
        + @"|[^.!?;]{0,50}?(?:his|her|its)\s+(?:name\s+is|is\s+named|is\s+called)\s+" + Name + ")\\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Five anchored alternatives, each starting "my/our [prefixes] kind". The first four need a
    /// following name and then: a turning age; is/was plus an age, "named" or a certification; "has
    /// been with me"; or a habitual verb such as "barks" or "won't stop". The fifth classifies the
    /// pet, as in "my dog is a golden retriever".
    /// </summary>
    private static readonly Regex NamedIdentityPredicate = new(
        "^\\s*(?:my|our)\\s+" + PetPrefix + PetKind + @"\s+" + Name
        + @"\s+(?:(?:is|was)\s+)?(?:turns?|turning|turned)\s+" + Age + @"\b"
        + "|^\\s*(?:my|our)\\s+" + PetPrefix + PetKind + @"\s+" + Name
        + @"\s+(?:is|was)\s+(?:" + Age + @"\b|named\b|called\b|certified\s+as\s+a\s+therapy\s+dog\b|certified\b|registered\b|trained\b)"
        + "|^\\s*(?:my|our)\\s+" + PetPrefix + PetKind + @"\s+" + Name
        + @"\s+has\s+been\s+with\s+me\b"
        + "|^\\s*(?:my|our)\\s+" + PetPrefix + PetKind + @"\s+" + Name
        + @"\s+(?:woke|wakes?|woken|says?|said|sings?|sang|barks?|barked|chases?|chased|won['’]?t\s+(?:stop|quit)|wont\s+(?:stop|quit))\b"
        + "|^\\s*(?:my|our)\\s+" + PetPrefix + PetKind + @"(?:['’]s|\s+(?:is|was))?\s+(?:a|an|the)\s+(?:" + PetPrefix + PetKind + @")\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Named pet plus a preference verb, as in "my cat Mo loves tuna".
    /// </summary>
    private static readonly Regex NamedDurableTrait = new(
        "^\\s*(?:my|our)\\s+" + PetPrefix + PetKind + @"\s+" + Name + @"\s+(?:likes?|loves?|hates?|prefers?|enjoys?|keeps?)\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// "my" followed by a word ending in 's, s' or s, then up to three words and a pet kind, as in
    /// "my neighbor's old dog". The lookahead fails when that word is followed by an article or a
    /// verb like "is" or "loves".
    /// </summary>
    private static readonly Regex ThirdPartyOwnedPet = new(
        @"^\s*my\s+[\p{L}][\p{L}'’-]*(?:['’]s|s['’]|s)\s+" +
        @"(?!(?:a|an|the|is|are|was|were|name|named|called|has|have|keeps?|loves?|likes?|hates?)\b)" +
        @"(?:(?:[\p{L}][\p{L}'’-]*\s+){0,3})?" +
        PetKind +
        @"\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Not anchored. Pet kind, an optional name, a form of be, and a word ending in -ing, as in "my
    /// dog Rex is still sleeping".
    /// </summary>
    private static readonly Regex CurrentProgressivePetActivity = new(
        @"\b(?:my|our)\s+" +
        @"(?:(?:[\p{L}][\p{L}'’-]*\s+){0,3})?" +
        PetKind +
        @"(?:\s+[\p{L}][\p{L}'’-]*)?\s+(?:is|are|was|were|['’]s)\s+(?:(?:currently|just|still)\s+)?" +
        @"[\p{L}]+ing\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Must begin with an errand verb. The pet must follow within 45 characters and a time marker
    /// within 60 more, all inside one sentence: "walking my dog real quick".
    /// </summary>
    private static readonly Regex BoundedPetErrand = new(
        "^\\s*(?:walk(?:ed|ing)?|walkin|take|taking|took|feed|feeding|fed|give|giving|gave|bring|bringing|brought|pick(?:ing)?\\s+up|drop(?:ping)?\\s+off)\\b" +
        @"[^.!?;]{0,45}\b(?:my|our)\s+(?:(?:[\p{L}][\p{L}'’-]*\s+){0,3})?" + PetKind + @"\b" +
        @"[^.!?;]{0,60}\b(?:real\s+quick|right\s+now|rn|today|tonight|yesterday|earlier|this\s+(?:morning|afternoon|evening|weekend)|later)\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Past-tense verb after the pet, then a recent-time word within 55 characters, as in "my cat
    /// knocked over a glass this morning".
    /// </summary>
    private static readonly Regex BoundedPetPastEvent = new(
        "\\b(?:my|our)\\s+(?:(?:[\\p{L}][\\p{L}'’-]*\\s+){0,3})?" + PetKind + @"(?:\s+[\p{L}][\p{L}'’-]*)?\s+" +
        @"(?:[\p{L}]+ed|ran|slept|ate|fell|barked|chased|jumped|knocked|woke)\b" +
        @"[^.!?;]{0,55}\b(?:earlier|today|yesterday|this\s+(?:morning|afternoon|evening|weekend)|just\s+now)\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// A hedge word followed within 30 characters by be/turn and an age: "my cat Mo may turn ten".
    /// </summary>
    private static readonly Regex SpeculativeAge = new(
        "^\\s*(?:my|our)\\s+" + PetPrefix + PetKind + @"\s+" + Name + @"\s+(?:might|may|maybe|could|probably)\b" +
        @"[^.!?;]{0,30}\b(?:be|turn|turns|turning)\s+" + Age + @"\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    internal static bool IsThirdPartyOwnedPet(string value) => ThirdPartyOwnedPet.IsMatch(value);

    /// <summary>
    /// A hedged age about someone else's pet is not reported as speculative.
    /// </summary>
    internal static bool IsSpeculativeAge(string value) => !IsThirdPartyOwnedPet(value) && SpeculativeAge.IsMatch(value);

    internal static bool HasCountedOwnership(string value) => CountedOwnership.IsMatch(value);

    /// <summary>
    /// True only when the pet is not someone else's and at least one of the three identity patterns
    /// matches.
    /// </summary>
    internal static bool HasIdentitySyntax(string value) =>
        !IsThirdPartyOwnedPet(value) &&
        (ExplicitName.IsMatch(value) || NamedIdentityPredicate.IsMatch(value) || NamedDurableTrait.IsMatch(value));

    /// <summary>
    /// Identity and counted ownership win over activity. "my two dogs are sleeping" matches the
    /// progressive pattern but returns false because HasCountedOwnership is true.
    /// </summary>
    internal static bool IsTransientActivity(string value) =>
        !HasIdentitySyntax(value) && !HasCountedOwnership(value) &&
        (CurrentProgressivePetActivity.IsMatch(value) || BoundedPetErrand.IsMatch(value) || BoundedPetPastEvent.IsMatch(value));
}

internal static class FigurativeLanguageGuard
{
    /// <summary>
    /// Whole-word laughter markers; "haha+" also accepts longer endings like "hahaaa".
    /// </summary>
    private static readonly Regex Laughter = new(@"\b(?:lol|lmao|lmfao|haha+|hehe+|rofl)\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    /// <summary>
    /// Four alternatives: a task "killing me", "drowning in", "died from embarrassment" and
    /// "survived ... by a miracle". IsFigurative counts them only together with laughter,
    /// "literally" or "miracle".
    /// </summary>
    private static readonly Regex DeathHyperbole = new(
        @"\b(?:job|work|homework|assignment|boss(?:\s+fight)?|game|stream|test|exam|this\s+thing)\b[^.!?;]{0,45}\b(?:literally\s+)?(?:killing|murdering|killed|murdered|gave\s+me\s+cancer|aged\s+me)\b[^.!?;]{0,25}\bme\b" +
        @"|\b(?:i|we)(?:\s+am|'m|\s+are|'re)\s+(?:literally\s+)?(?:drowning\s+in|dead\s+from|dying\s+from)\b" +
        @"|\b(?:i|we)\s+died\s+from\s+(?:embarrassment|laughter|laughing|exhaustion)\b" +
        @"|\b(?:i|we)\s+survived\s+[^.!?;]{1,35}\bby\s+a\s+miracle\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    /// <summary>
    /// Counted with no extra context: "my cat is basically my therapist", "our dog is the ceo of
    /// this household".
    /// </summary>
    private static readonly Regex PetRoleAnalogy = new(
        @"\b(?:my|our)\s+(?:dog|cat|pet|puppy|kitten|bird|rabbit)\b[^.!?;]{0,35}\b(?:is|are|was|were)\s+(?:(?:basically|essentially|pretty\s+much|literally)\s+)?(?:my\s+)?(?:therapist|doctor|lawyer|ceo|chief\s+executive|manager|president|employee|server|babysitter|personal\s+assistant)\b" +
        @"|\b(?:my|our)\s+(?:dog|cat|pet|puppy|kitten|bird|rabbit)\b[^.!?;]{0,35}\b(?:is|are|was|were)\s+(?:the\s+)?(?:ceo|boss|king|queen|ruler|president)\s+of\s+(?:this|our|the)\s+(?:household|house|home|family)\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    /// <summary>
    /// Counted only with laughter: "my cat is plotting to kill me lol".
    /// </summary>
    private static readonly Regex AnimalAnthropomorphism = new(
        @"\b(?:my|our)\s+(?:dog|cat|pet|puppy|kitten|bird|rabbit)\b[^.!?;]{0,45}\b(?:is|are|was|were)\s+(?:(?:currently|just)\s+)?(?:plotting|planning|trying)\s+to\s+(?:kill|murder|poison|assassinate)\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    /// <summary>
    /// Carries its own laughter requirement within 25 characters: "napping is my full-time job now
    /// lol".
    /// </summary>
    private static readonly Regex MockCareer = new(
        @"\b[\p{L}\d][\p{L}\d'-]*\s+(?:is|are|was|were)\s+(?:my|our)\s+(?:(?:full[- ]time|part[- ]time)\s+)?(?:career|job|occupation)\b[^.!?;]{0,25}\b(?:now\s+)?(?:lol|lmao|haha+|hehe+)\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    /// <summary>
    /// Counted only with laughter: "my wallet is crying haha".
    /// </summary>
    private static readonly Regex Personification = new(
        @"\b(?:my|our)\s+(?:wallet|bank\s+account|bank\s+balance|brain|computer|phone|car)\b[^.!?;]{0,35}\b(?:(?:is|are|was|were)\s+)?(?:literally\s+)?(?:crying|in\s+critical\s+condition|on\s+life\s+support|completely\s+fried)\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    /// <summary>
    /// Accepts contractions with or without an apostrophe, such as "im married to this game".
    /// </summary>
    private static readonly Regex NonliteralRelationship = new(
        @"\b(?:i(?:\s+am|'m|m)|we(?:\s+are|'re|re))\s+married\s+to\s+(?:this|that|my|the)\s+(?:game|computer|computer\s+screen|screen|spreadsheet|spreadsheets)\b" +
        @"|\b(?:i(?:\s+am|'m|m)|we(?:\s+are|'re|re))\s+drowning\s+in\s+(?:paperwork|dirty\s+dishes|emails?|work|chores?)\b" +
        @"|\b(?:my|our)\s+(?:dog|cat|pet)\s+(?:is\s+)?(?:basically\s+)?(?:my\s+)?therapist\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    /// <summary>
    /// A claim of being broke or homeless tied to a purchase with "after buying".
    /// </summary>
    private static readonly Regex FinancialExaggeration = new(
        @"\b(?:i|we)(?:\s+am|'m|\s+are|'re)\s+(?:homeless|bankrupt|broke)\b[^.!?;]{0,45}\bafter\s+(?:buying|getting|spending\s+on)\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    internal static bool IsFigurative(string value)
    {
        // Runs of whitespace, including line breaks, become single spaces before any pattern runs.
        value = Regex.Replace(value, @"\s+", " ");
        var laughter = Laughter.IsMatch(value);
        // The fourth DeathHyperbole alternative contains "by a miracle" itself, so this context
        // check always passes for it.
        var literalContextForDeath = laughter
            || Regex.IsMatch(value, @"\b(?:literally|miracle|by\s+a\s+miracle)\b", RegexOptions.IgnoreCase);
        // Short-circuits on the first hit. Unconditional patterns come first, and the three
        // conditional ones need their extra signal.
        return PetRoleAnalogy.IsMatch(value)
            || NonliteralRelationship.IsMatch(value)
            || FinancialExaggeration.IsMatch(value)
            || (AnimalAnthropomorphism.IsMatch(value) && laughter)
            || (DeathHyperbole.IsMatch(value) && literalContextForDeath)
            || MockCareer.IsMatch(value)
            || (Personification.IsMatch(value) && laughter);
    }
}

public sealed record MemoryTransitionReading(
    MemoryTransitionKind Kind,
    string WithdrawnComplement,
    MemoryDetailSlot DetailSlot,
    string DetailValue,
    bool IsAnaphoric,
    bool IsRepair,
    bool Negated);
