/*
 * Finds likely conversation topics in a transcript locally. The text is lowercased and cleaned,
 * then whole-word hits on a fixed list of known topics are counted. Up to three other words that
 * repeat at least twice are added, and the six topics with the most mentions are returned.
 */
using System.Text.RegularExpressions;

namespace Beacon.Core;

public static partial class LocalTopicExtractor
{
    public static IReadOnlyList<ExtractedTopic> Extract(string transcript)
    {
        if (string.IsNullOrWhiteSpace(transcript)) return [];
        // Each run of characters outside letters, digits, space and + # . ' - becomes one space,
        // so punctuation and newlines split words. Existing double spaces are kept as they are.
        var normalized = Space().Replace(transcript.ToLowerInvariant(), " ").Trim();
        var found = new Dictionary<string, ExtractedTopic>(StringComparer.OrdinalIgnoreCase);
        foreach (var (label, terms) in Known)
        {
            // The lookarounds require that no letter or digit sits on either side of a term. So
            // "gpu" counts in "my gpu broke" but not in "gpus", and "tech" never matches inside
            // "technology". Hits from all of a topic's terms are summed.
            var count = terms.Sum(term => Regex.Matches(normalized, $"(?<![a-z0-9]){Regex.Escape(term)}(?![a-z0-9])").Count);
            if (count > 0) found[label] = new(label, Normalize(label), count);
        }
        var stop = Stop;
        // Trailing dots are stripped first. Words of five or more characters that are not in the
        // stop list and occur at least twice are ranked by count, then alphabetically. TryAdd
        // keeps an existing known-topic entry, so "fortnite" stays under Fortnite with its
        // whole-word count, but it still uses one of the three slots.
        foreach (var raw in Word().Matches(normalized).Select(x => x.Value.TrimEnd('.')).Where(x => x.Length >= 5 && !stop.Contains(x)).GroupBy(x => x, StringComparer.OrdinalIgnoreCase).Where(g => g.Count() >= 2).OrderByDescending(g => g.Count()).ThenBy(g => g.Key).Take(3))
        {
            var label = char.ToUpperInvariant(raw.Key[0]) + raw.Key[1..];
            found.TryAdd(label, new(label, Normalize(label), raw.Count()));
        }
        return found.Values.OrderByDescending(x => x.Mentions).ThenBy(x => x.Label).Take(6).ToArray();
    }
    /// <summary>
    /// Lowercases the value and joins its Word matches with single spaces, e.g. "Marvel Rivals!"
    /// gives "marvel rivals".
    /// </summary>
    public static string Normalize(string value) => string.Join(' ', Word().Matches(value.ToLowerInvariant()).Select(x => x.Value));
    [GeneratedRegex("[^a-z0-9+#.' -]+", RegexOptions.CultureInvariant)] private static partial Regex Space();
    [GeneratedRegex("[a-z0-9][a-z0-9+#.'-]*", RegexOptions.CultureInvariant)] private static partial Regex Word();
    private static readonly (string Label, string[] Terms)[] Known =
    [
        ("PC Building", ["pc build", "pc building", "building a pc", "graphics card", "gpu", "cpu"]),
        ("Fortnite", ["fortnite"]), ("Marvel Rivals", ["marvel rivals"]), ("Streaming", ["streaming", "stream setup", "going live"]),
        ("TikTok", ["tiktok"]), ("Twitch", ["twitch"]), ("Fitness", ["fitness", "workout", "working out", "gym"]),
        ("Restaurants", ["restaurant", "restaurants", "eating out"]), ("Gaming", ["gaming", "video games"]),
        ("Technology", ["technology", "tech"]), ("Movies", ["movie", "movies", "film"]), ("Music", ["music", "album", "song"]), ("Food", ["food", "cooking", "recipe"])
    ];
    private static readonly HashSet<string> Stop = new(StringComparer.OrdinalIgnoreCase)
    {"about","after","again","also","because","been","before","being","could","doing","from","going","have","into","just","like","more","really","said","some","something","that","their","them","then","there","these","thing","things","think","this","today","very","want","what","when","where","which","while","with","would","yeah","your","you're","they","we're","it's"};
}
