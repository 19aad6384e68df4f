using System.Text.RegularExpressions;

namespace Beacon.Core.Diet;

/// <summary>
/// Lexical spotter for schedule-related language. Locale-agnostic, no statistical model.
/// </summary>
public static partial class CueLexicon
{
    // Schedule-data cues, matched as whole words regardless of case.
    [GeneratedRegex(
        @"\b(?:schedule|shifts?|hours?|workweek|work\s+days?|routine|mornings?|"
        + @"evenings?|weekends?|school\s+runs?|school\s+pickup|daycare|kindergarten|"
        + @"practice|training|team|league|club|classes?|lessons?|commute|household|childcare)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex ScheduleVectors();
}
