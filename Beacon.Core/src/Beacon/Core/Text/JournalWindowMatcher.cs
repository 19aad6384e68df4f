using System.Text.RegularExpressions;

namespace Beacon.Core.Text;

/// <summary>
/// Shared grammar matchers for queries answered from captured conversations.
/// </summary>
public static partial class JournalWindowMatcher
{
    // "I left the plant and opened my own lab": a quit-job + open beat in
    // one sentence. The whole text must be that single clause pair.
    [GeneratedRegex(@"^\s*i\s+(?:left|quit|walked\s+away\s+from)\s+[^.!?;]{1,80}\b(?:and|then)\s+(?:opened|started|launched|founded|built)\s+[^.!?;]{2,80}$", RegexOptions.IgnoreCase)]
    private static partial Regex VentureNarrativeRegex();

    // "My certification program runs through June": a program / course /
    // training / certificate whose duration is stated up front.
    [GeneratedRegex(@"^\s*(?:my|our)\s+(?:[\p{L}][\p{L}'-]*\s+){0,3}(?:program|course|training|certificate|certification)\b[^.!?;]{0,60}\b(?:runs?|continues?|lasts?|goes?)\s+(?:through|until|into)\b", RegexOptions.IgnoreCase)]
    private static partial Regex ProgramDurationRegex();
}
