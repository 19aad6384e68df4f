/*
 * Removes decorative characters from display text and reduces whitespace to single spaces.
 */
using System.Globalization;
using System.Text;

namespace Beacon.Core;

public static class ViewerDisplayText
{
    /// <summary>Removes emoji, symbols, combining marks and format characters, and collapses runs of whitespace.</summary>
    public static string WithoutSymbols(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return string.Empty;
        var output = new StringBuilder(value.Length);
        for (var i = 0; i < value.Length;)
        {
            // A valid surrogate pair is classified and kept or dropped as one code point. A lone
            // surrogate is handled as a single unit.
            var length = char.IsHighSurrogate(value[i]) && i + 1 < value.Length && char.IsLowSurrogate(value[i + 1]) ? 2 : 1;
            var category = CharUnicodeInfo.GetUnicodeCategory(value, i);
            if (category is not UnicodeCategory.NonSpacingMark and not UnicodeCategory.EnclosingMark
                and not UnicodeCategory.Format and not UnicodeCategory.ModifierSymbol and not UnicodeCategory.OtherSymbol)
                output.Append(value, i, length);
            i += length;
        }
        // Splitting with null separators splits on any whitespace, so "  a \t b " becomes "a b".
        return string.Join(' ', output.ToString().Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
    }
}
