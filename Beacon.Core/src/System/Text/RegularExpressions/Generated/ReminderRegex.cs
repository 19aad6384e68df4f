/*
 * Provides one shared case-insensitive regex that detects obligation phrases tied to near-term
 * times.
 */
namespace System.Text.RegularExpressions.Generated;

internal sealed class ReminderRegex : Regex
{
    /// <summary>
    /// The gaps exclude . ! ? and ; so each pair of words must fall in one clause, at most 70 or 50
    /// characters apart.
    /// </summary>
    private const string ReminderPattern =
        "\\b(?:gotta|have\\s+to|need\\s+to|work(?:ing)?|covering|taking|picking\\s+up)\\b[^.!?;]{0,70}\\b(?:early\\s+tomorrow|this\\s+(?:saturday|sunday|weekend|week)|tonight|tomorrow|later|soon|right\\s+now|rn)\\b|\\bpicking\\s+up\\b[^.!?;]{0,50}\\b(?:for\\s+someone|someone)\\b";

    internal static readonly ReminderRegex Instance = new ReminderRegex();

    private ReminderRegex()
        : base(ReminderPattern, RegexOptions.IgnoreCase)
    {
    }
}
