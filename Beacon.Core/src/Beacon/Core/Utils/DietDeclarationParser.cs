/*
 * Exposes a source-generated, case-insensitive regex that tests whether text opens with a dietary
 * or health declaration.
 */
using System.Text.RegularExpressions;

namespace Beacon.Core.Utils;

public static partial class DietDeclarationParser
{
    /// <summary>
    /// Matches only at the input's start: an optional "-ly" word plus a condition or diet term, a
    /// negated eat/drink verb plus a word, "diagnosed with", or "not a fan of".
    /// </summary>
    [GeneratedRegex(
        @"^(?:(?:\p{L}+ly\s+)?(?:allergic\s+to|(?:severe|serious|bad|mild)\s+allergy\s+to|allergy\s+to|lactose\s+intolerant|gluten\s+intolerant|coeliac|celiac|diabetic|asthmatic|colour?blind|hard\s+of\s+hearing|deaf|vegetarian|vegan|pescatarian)\b|(?:can'?t|cannot|don'?t|doesn'?t|never)\s+(?:eat|drink|have|consume)\s+\p{L}[\p{L}'-]*\b|(?:haven'?t|hasn'?t)\s+(?:eaten|drunk|had|consumed)\s+\p{L}[\p{L}'-]*\b|^diagnosed\s+with\s+\p{L}|^not\s+(?:really\s+|much\s+of\s+)?a\s+(?:big\s+)?fan\s+of\s+\p{L})",
        RegexOptions.IgnoreCase
    )]
    public static partial Regex DietaryRestrictionRegex2();
}
