using System.Text.RegularExpressions;

namespace Beacon.Core.Scheduling;

/// <summary>
/// Patterns for relative date words (today, tomorrow, yesterday, this morning, ...),
/// weekday names and annual/recurring date hints.
/// Matching is case-insensitive.
/// </summary>
public static partial class DateResolutionPolicy
{
    /// <summary>
    /// Word boundaries keep "tmr" from matching inside longer words; alternatives are tried left to
    /// right, so "tomorrow" is listed before its abbreviations.
    /// </summary>
    [GeneratedRegex("""
        \b(?:today|tonight|tomorrow|tmrw|tmr|tmw|yesterday|this\s+morning|this\s+afternoon|this\s+evening)\b
        """,
        RegexOptions.IgnoreCase)]
    internal static partial Regex TemporalExpressionRegex();

    /// <summary>
    /// Only full weekday names match; abbreviations such as "mon" or "fri" are not recognised.
    /// </summary>
    [GeneratedRegex("""
        \b(?:monday|tuesday|wednesday|thursday|friday|saturday|sunday)\b
        """,
        RegexOptions.IgnoreCase)]
    internal static partial Regex WeekdayRegex();

    /// <summary>
    /// Annual/recurring date hints (e.g. "birthday", "turns 18").
    /// </summary>
    [GeneratedRegex("""
        \b(?:birthday|bday|anniversary|every\s+year|each\s+year|annually)\b|\bturns?\s+(?:\d{1,2}|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|thirteen|fourteen|fifteen|sixteen|seventeen|eighteen)\b
        """,
        RegexOptions.IgnoreCase)]
    internal static partial Regex BirthdayRegex3();
}
