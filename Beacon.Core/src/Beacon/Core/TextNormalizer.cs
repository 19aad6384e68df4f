using System.Text.RegularExpressions;

namespace Beacon.Core;

public static partial class TextNormalizer
{
    // ────────────────────────────────────────────────────────────────────────
    // Age-milestone opener: "my son just turned five", "my niece is turning 7".
    //     Must start the text with "my", followed by up to four words naming
    //     who it is about (a possessive first word such as "brother's" is
    //     rejected), an optional "is"/"was", an optional "just", a form of
    //     "turn", and an age written as one or two digits or as a word from
    //     one to twelve. Case-insensitive.
    // ────────────────────────────────────────────────────────────────────────
    [GeneratedRegex(@"^my\s+(?!\p{L}[\p{L}'’-]*(?:['’]s|s)\s)(?:\p{L}[\p{L}'’-]*\s+){0,3}?[\p{L}][\p{L}'’-]*\s+(?:(?:is|was)\s+)?(?:just\s+)?turn(?:s|ing|ed)\s+(?:\d{1,2}|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve)\b",
                   RegexOptions.IgnoreCase)]
    internal static partial Regex TurnAgeRegex();
}
