/*
 * Decides whether a sentence is the viewer talking about their own job: losing it, starting it,
 * earning a credential, being promoted or simply working somewhere. IsViewerTransition first runs
 * a gate that rejects sentences with no career cue, with a third-party subject (unless an employer
 * acts on "me") or with reported speech. Past the gate, at least one first-person or
 * subject-elided pattern must match at the start of the text. IsViewerCredential applies the same
 * two vetoes to credential sentences. All patterns are static, so they are built once and shared
 * by every call.
 */
using System.Text.RegularExpressions;

namespace Beacon.Core;

/// <summary>
/// Recognizes speech-act frames in which career language is the viewer's autobiography.
/// </summary>
internal static class CareerSemanticFrame
{
    private const string CareerNoun =
        "(?:job|work|career|role|position|employment)";

    /// <summary>
    /// Unanchored union of career-change phrases, used only through CareerChange. The start and
    /// credential branches repeat CareerStartPredicate and CredentialPredicate word for word, and
    /// PeerCareerSubject spells the whole list out again, so an edit here must be copied there too.
    /// The [^.!?;]{0,50} gap lets words sit between verb and noun without crossing a clause break,
    /// as in "quit that awful retail job".
    /// </summary>
    private const string ChangePredicate =
        "(?:laid\\s+off|fired|let\\s+go|terminated|" +
        $"(?:lost|quit|left)\\s+(?:(?:that|this|the|my|our|a|an)\\s+)?[^.!?;]{{0,50}}\\b{CareerNoun}|" +
        $"walked\\s+away\\s+from\\s+(?:(?:that|this|the|my|our|a|an)\\s+)?[^.!?;]{{0,50}}\\b{CareerNoun}|" +
        "(?:currently\\s+|still\\s+)?unemployed|job[- ]hunting|(?:in\\s+)?between\\s+jobs|out\\s+of\\s+work|promot(?:ed|ing)|hir(?:ed|ing)|" +
        "(?:got|landed|found|started|accepted)\\s+(?:(?:a|an|my|our|new|the)\\s+)?(?:job|position|role)|" +
        $"(?:got|earned|received|obtained|passed)\\s+(?:(?:a|an|my|our|the)\\s+)?(?:(?:real\\s+estate|professional|state|industry)\\s+)?(?:licenses?|licences?|certifications?|certificates?|credentials?))";

    private const string CareerStartPredicate =
        "(?:got|landed|found|started|accepted)\\s+(?:(?:a|an|my|our|new|the)\\s+)?(?:job|position|role)";

    private const string CredentialPredicate =
        "(?:got|earned|received|obtained|passed)\\s+(?:(?:a|an|my|our|the)\\s+)?(?:(?:real\\s+estate|professional|state|industry)\\s+)?(?:licenses?|licences?|certifications?|certificates?|credentials?)";

    /// <summary>
    /// True when the text opens with an optional "I"/"we", an optional adverb and a credential
    /// verb, as in "just passed my state license", and neither the third-party nor the
    /// reported-speech pattern matches.
    /// </summary>
    internal static bool IsViewerCredential(string value) =>
        ViewerCredential.IsMatch(value) &&
        !PeerCareerSubject.IsMatch(value) &&
        !ReportedCareer.IsMatch(value);

    internal static bool HasThirdPartyCareerSubject(string value) =>
        PeerCareerSubject.IsMatch(value);

    internal static bool IsViewerTransition(string value)
    {
        bool overnightSchedule = ViewerOvernightSchedule.IsMatch(value);
        // OccupationalRegister is unanchored, so a sentence opening with a possessive is rejected
        // here; otherwise "my husband cooks for a living" would count as the viewer's job.
        bool elidedState =
            (ElidedEmploymentState.IsMatch(value) ||
             ElidedCareerStart.IsMatch(value) ||
             FreelanceStatus.IsMatch(value) ||
             OccupationalRegister.IsMatch(value)) &&
            !Regex.IsMatch(value, @"^\s*(?:my|our|his|her|their)\s+",
                RegexOptions.IgnoreCase);
        // && binds tighter than ||, so this rejects in three cases: no cue at all; a "my <relative
        // or coworker>" subject unless EmployerActsOnViewer also matches, which keeps "my boss
        // fired me" even though it hits PeerCareerSubject; or reported speech anywhere.
        if (!(overnightSchedule || elidedState) &&
            !CareerChange.IsMatch(value) && !Promotion.IsMatch(value) &&
            !PromotionCompleted.IsMatch(value) &&
            !EmployerActsOnViewer.IsMatch(value) ||
            PeerCareerSubject.IsMatch(value) && !EmployerActsOnViewer.IsMatch(value) ||
            ReportedCareer.IsMatch(value))
        {
            return false;
        }

        // CareerChange and Promotion only open the gate and are not enough alone: "they laid off
        // half the staff" passes on "laid off", but no start-anchored viewer pattern matches, so
        // the result is false.
        return overnightSchedule || elidedState ||
               EmployerActsOnViewer.IsMatch(value) ||
               PromotionCompleted.IsMatch(value) ||
               ViewerCareerStart.IsMatch(value) ||
               ViewerCredential.IsMatch(value) || CurrentUnemployment.IsMatch(value) ||
               ElidedUnemployment.IsMatch(value) ||
               ExplicitOrElidedEmploymentFrame.IsMatch(value) ||
               ElidedViewerChange.IsMatch(value) ||
               ViewerCollectiveLayoff.IsMatch(value);
    }

    private static readonly Regex ViewerCareerStart =
        new($@"^\s*(?:(?:i|we)\s+)?(?:(?:finally|just|recently)\s+)?{CareerStartPredicate}\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static readonly Regex ViewerCredential =
        new($@"^\s*(?:(?:i|we)\s+)?(?:(?:finally|just|recently)\s+)?{CredentialPredicate}\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static readonly Regex CurrentUnemployment =
        new(@"^\s*(?:i|we)(?:['’]?(?:m|re))?\s+(?:(?:(?:am|are|was|were)\s+)?currently\s+|(?:am|are|was|were)\s+)?(?:(?:in\s+)?between\s+jobs|out\s+of\s+work|unemployed|job[- ]hunting)\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static readonly Regex ElidedUnemployment =
        new(@"^\s*(?:(?:currently|still|now)\s+)?(?:(?:in\s+)?between\s+jobs|out\s+of\s+work|unemployed|job[- ]hunting)\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static readonly Regex CareerChange =
        new($@"\b{ChangePredicate}\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static readonly Regex Promotion =
        new(@"\b(?:got|earned|received|landed|secured|was\s+given)\s+(?:(?:a|an|my|our|the|that|this|these|those)\s+)?promotions?\b|\b(?:got|received|earned)\s+promoted\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Four start-anchored branches: a layoff verb after any chain of first-person, auxiliary or
    /// filler words ("bro i was just fired" reads as bro, i was, just, fired); an unemployment
    /// state; lost/quit/left with up to 55 characters before the career noun; and a subject-less
    /// promotion.
    /// </summary>
    private static readonly Regex ExplicitOrElidedEmploymentFrame =
        new(@"^\s*(?:(?:i|we)(?:['’]?(?:m|re|ve))?\s+(?:am|are|was|were|have|had|been|currently|recently|just|finally|got|lost|quit|left)\s+|(?:bro+|omg|finally|just|recently|currently|now|still)\s+)*(?:(?:got|was|were|have\s+been)\s+)?(?:laid\s+off|fired|let\s+go|terminated)\b|" +
             @"^\s*(?:(?:i|we)(?:['’]?(?:m|re))?\s+(?:(?:am|are|was|were|have\s+been|currently)\s+)?|(?:currently|still|now)\s+)?(?:(?:in\s+)?between\s+jobs|out\s+of\s+work|unemployed|job[- ]hunting|been\s+job[- ]hunting)\b|" +
             $@"^\s*(?:i|we)\s+(?:lost|quit|left|walked\s+away\s+from)\s+(?:(?:that|this|the|my|our|a|an)\s+)?[^.!?;]{{0,55}}\b{CareerNoun}\b|" +
             @"^\s*(?:(?:finally|just|recently|now)\s+)*(?:got|earned|received|landed|secured|was\s+given)\s+(?:(?:a|an|my|our|the|that|this|these|those)\s+)?promotions?\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Most branches take no subject. The last one needs a following preposition, so "hired as a
    /// nurse" or "promoted to lead" match while a bare "hired" does not.
    /// </summary>
    private static readonly Regex ElidedViewerChange =
        new(@"^\s*(?:(?:finally|just|recently|currently|now|still|bro+|omg)\s+)*(?:(?:got|was|were|am|are|have\s+been)\s+)?(?:laid\s+off|fired|let\s+go|terminated)\b|" + // elision: first-person onset may be absent
             @"^\s*(?:(?:finally|just|recently|now)\s+)*(?:lost|quit|left|walked\s+away\s+from)\s+(?:(?:that|this|the|my|our|a|an)\s+)?[^.!?;]{0,50}\b(?:job|work|career|role|position|employment)\b|" +
             @"^\s*(?:(?:currently|still|now)\s+)?(?:unemployed|(?:in\s+)?between\s+jobs|out\s+of\s+work)\b|" +
             @"^\s*(?:(?:been\s+)?job[- ]hunting)\b|" +
             @"^\s*(?:(?:finally|just)\s+)?(?:got|earned|received|landed|secured|was\s+given)\s+(?:(?:a|an|my|our|the|that|this|these|those)\s+)?promotions?\b|" +
             @"^\s*(?:(?:finally|just|recently|now|about)\s+)*(?:got\s+|was\s+|just\s+)?(?:hired\s+(?:as|at|by|on|to|into)|promoted\s+to|transferred\s+to|recruited\s+(?:as|by|to))\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// A layoff told through the viewer's group, e.g. "our whole team got laid off"; only "our"
    /// opens it.
    /// </summary>
    private static readonly Regex ViewerCollectiveLayoff =
        new(@"^\s*our\s+(?:(?:whole|entire)\s+)?(?:department|team|staff|crew|workforce)\s+(?:(?:all|just)\s+)?(?:got\s+|was\s+|were\s+|has\s+been\s+|have\s+been\s+)?laid\s+off\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// "my" plus a relative, friend or workplace figure, followed within 65 characters by any
    /// career predicate. Boss and manager are in the list, which is why the gate lets
    /// EmployerActsOnViewer override this.
    /// </summary>
    private static readonly Regex PeerCareerSubject =
        new(@"^\s*my\s+(?:mom|mum|dad|mother|father|sister|brother|wife|husband|partner|girlfriend|boyfriend|spouse|fianc[eé]e?|friend|bestie|roommate|housemate|neighbor|neighbour|coworker|co[- ]?worker|colleague|boss|manager|landlord|cousin|uncle|aunt|grandma|grandpa)\b[^.!?;]{0,65}\b(?:laid\s+off|fired|let\s+go|terminated|(?:lost|quit|left)\s+(?:(?:that|this|the|my|our|a|an)\s+)?[^.!?;]{0,50}\b(?:job|work|career|role|position|employment)|walked\s+away\s+from\s+(?:(?:that|this|the|my|our|a|an)\s+)?[^.!?;]{0,50}\b(?:job|work|career|role|position|employment)|(?:currently\s+|still\s+)?unemployed|job[- ]hunting|(?:in\s+)?between\s+jobs|out\s+of\s+work|promot(?:ed|ing)|hir(?:ed|ing)|(?:got|landed|found|started|accepted)\s+(?:(?:a|an|my|our|new|the)\s+)?(?:job|position|role)|(?:got|earned|received|obtained|passed)\s+(?:(?:a|an|my|our|the)\s+)?(?:(?:real\s+estate|professional|state|industry)\s+)?(?:licenses?|licences?|certifications?|certificates?|credentials?))\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static readonly Regex ReportedCareer =
        new(@"\b(?:heard|quoted|quote|said|says|told|thinks|believes|reckons)\b[^.!?;]{0,60}\b(?:laid\s+off|fired|let\s+go|terminated|unemployed|job[- ]hunting|lost\s+(?:my|his|her|their)\s+job)\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// The promotion branch needs a time word after "made/promoted/named/appointed/hired me", and
    /// the lookahead drops idioms like "made me cry". "my boss made me supervisor starting monday"
    /// matches: supervisor passes the lookahead and starting supplies the time word.
    /// </summary>
    private static readonly Regex EmployerActsOnViewer =
        new(@"^\s*my\s+(?:company|employer|boss|manager|workplace|supervisor)\b[^.!?;]{0,35}\b(?:laid\s+me\s+off|fired\s+me|let\s+me\s+go|terminated\s+me)\b|" +
             @"^\s*my\s+(?:company|employer|boss|manager|workplace|supervisor)\b[^.!?;]{0,35}\b(?:made|promoted|named|appointed|hired)\s+me\b(?!\s+(?:cry|laugh|mad|sad|upset|angry|crazy|sick|tired|hungry|nervous|weird|it|myself)\b)[^.!?;]{0,45}\b(?:in|on|last|this|next|as\s+of|starting|from)\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Names the workplace with one to three letter-initial words after at/for, e.g. "working
    /// nights at the hospital"; subject and auxiliary are optional.
    /// </summary>
    private static readonly Regex ViewerOvernightSchedule =
        new(@"^\s*(?:(?:i|i'm|im|we|we're)\s+)?(?:(?:(?:have|has)\s+been|am|are|been)\s+)?work(?:ing|in)?\s+(?:overnights?|nights?)\s+(?:at|for)\s+(?:the\s+|a\s+|an\s+)?[\p{L}][\p{L}'’-]*(?:\s+[\p{L}][\p{L}'’-]*){0,2}\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static readonly Regex OccupationalRegister =
        new(@"\bfor\s+a\s+living\b|\bpays?\s+the\s+bills\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Completion phrasing such as "my raise finally came through" or "promotion dropped"; it
    /// counts both at the gate and as a final positive.
    /// </summary>
    private static readonly Regex PromotionCompleted =
        new(@"\b(?:promotion|raise|transfer)\s+(?:just\s+|finally\s+)?(?:came|comes|went|has\s+come|have\s+come)\s+(?:thru|through|in)\b|" +
             @"\b(?:promotion|raise)\s+(?:landed|dropped)\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Anchored with ^ and no \s*, so leading spaces stop the match; accepts "workin' at the mall"
    /// or "weekends at the bakery".
    /// </summary>
    private static readonly Regex ElidedEmploymentState =
        new(@"^work(?:ing|in|kin)['’]?\s+(?:at|in|for)\s+[\p{L}]|" +
             @"^(?:nights?|days?|mornings?|afternoons?|evenings?|weekends?|overnights?)\s+(?:at|for|in)\s+(?:the\s+)?[\p{L}]",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static readonly Regex ElidedCareerStart =
        new(@"^start(?:s|ing)?\s+(?:my|our)\s+(?:an?\s+)?(?:internship|internships|job|jobs|position|role|placement|residency|practicum|contract|gig|apprenticeship)s?\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static readonly Regex FreelanceStatus =
        new(@"^(?:i['’]?m|i\s+am|we['’]?re|we\s+are)\s+(?:a\s+|an\s+)?(?:freelance|freelancer|independent|self[- ]employed|contractor|subcontractor|consultant|entrepreneur|small\s+business\s+owner)\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
}
