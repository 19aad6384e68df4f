using System.Text.RegularExpressions;

namespace Beacon.Core;

/// <summary>
/// Phrase patterns for questions about someone else's presence in the channel.
/// Group 1 captures the name being asked about.
/// </summary>
public sealed partial class IrcBotService
{
    /// <summary>"is &lt;name&gt; here / around / online / on / in / about / watching / up / ok / okay / alright".</summary>
    [GeneratedRegex(@"\bis\s+(\p{L}[\p{L}\p{N}_]*)\s+(?:here|around|online|on|in|about|watching|up|ok|okay|alright)\b", RegexOptions.IgnoreCase)]
    private static partial Regex IsPhraseRegex();

    /// <summary>"did &lt;name&gt; come / show / make / get / join / stop / leave / log / ever".</summary>
    [GeneratedRegex(@"\bdid\s+(\p{L}[\p{L}\p{N}_]*)\s+(?:come|show|make|get|join|stop|leave|log|ever)\b", RegexOptions.IgnoreCase)]
    private static partial Regex DidPhraseRegex();
}
