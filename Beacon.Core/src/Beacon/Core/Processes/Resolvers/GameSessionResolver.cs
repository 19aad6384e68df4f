using System.Text.RegularExpressions;

namespace Beacon.Core.Processes.Resolvers
{
    public partial class GameSessionResolver
    {
        // Detect gameplay terms => "matches," "games," "rounds," "bosses," etc.
        [GeneratedRegex(@"\b(?:matches?|games?|rounds?|boss(?:es)?|levels?|dungeons?|arenas?|quests?)\b", RegexOptions.IgnoreCase)]
        internal static partial Regex GameTermRegex();
    }
}
