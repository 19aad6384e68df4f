/*
 * Provides one case-insensitive regex, generated at compile time.
 */
using System.Text.RegularExpressions;

/// <summary>
/// Source-generated regex patterns for natural time parsing.
/// </summary>
internal static partial class NaturalTimeRegexSupport
{
    /// <summary>
    /// Matches text that begins with a listed whole word, so "tomorrow" matches but "tomorrowland"
    /// does not, or text that is only a clock time such as "9:30 pm".
    /// </summary>
    [GeneratedRegex(@"^\s*(?:at|to|in|on|for|with|from|by|about|until|till|around|near|after|before|during|over|named|called|nicknamed|and|but|or|plus|also|then|today|tonight|tomorrow|tmr|tmrw|tmw|monday|tuesday|wednesday|thursday|friday|saturday|sunday|next)\b|^\s*\d{1,2}(?::\d{2})?\s*(?:am|pm)?\s*$", RegexOptions.IgnoreCase)]
    public static partial Regex TimeExpressionRegex();

}
