using System.Text.RegularExpressions;

namespace Beacon.Core;

internal static partial class ChannelDetector
{
    // Detects a message that is *only* a bare emote / reaction, with nothing
    // but punctuation, symbols or spaces around it.
    // "lol", "true", "fr" qualify; "Lol,who's that?" does not.
    [GeneratedRegex(
        @"^[\p{P}\p{S}\s]*(?:lol|lmao|lmfao|rofl|haha+|hehe+|gg|ez|true|fr|frfr|facts|same|mood|bruh|bro|yikes|oof|rip|w|l|ok|okay|k|yes|yeah|yep|no|nah|nope|maybe|idk|what|wut|huh|wow|omg|nice|cool|sad|crazy|wild|no way|thats wild|that's wild|i think so|i guess)[\p{P}\p{S}\s]*$",
        RegexOptions.IgnoreCase)]
    internal static partial Regex InformalReplyRegex();

    // Letter words, apostrophes joining letters ("don't", "that's").
    [GeneratedRegex(@"[\p{L}][\p{L}']{4,}")]
    internal static partial Regex LongWordRegex();

    // Leading run of non-letter, non-space, non-digit characters: emoji,
    // dingbats, symbols, format and unassigned code points.
    [GeneratedRegex(@"^(?:[\p{So}\p{Sk}\p{Cf}\p{Cn}]|[\uD800-\uDBFF][\uDC00-\uDFFF])+")]
    internal static partial Regex EmojiRunRegex();
}
