/*
 * Declares a source-generated, case-insensitive regex that matches whole words naming household
 * rooms, fixtures, furniture and outdoor areas.
 */
using System.Text.RegularExpressions;

namespace Beacon.Core.Classification;

public sealed partial class KeywordPriorityClassifier
{
    /// <summary>
    /// The \b anchors stop matches inside longer words, so "floors" matches but "floorplan" does
    /// not; "s?" accepts singular or plural, and \s+ lets "living   room" match across any
    /// whitespace.
    /// </summary>
    [GeneratedRegex(@"\b(?:bathrooms?|kitchens?|bedrooms?|living\s+rooms?|dining\s+rooms?|hallways?|floors?|carpets?|rugs?|windows?|mirrors?|counters?|countertops?|sinks?|toilets?|showers?|tubs?|bathtubs?|fridge|refrigerator|freezer|ovens?|stoves?|microwave|surfaces?|shelves|shelf|drawers?|closets?|wardrobes?|cupboards?|cabinets?|couches?|sofas?|blinds|curtains?|basements?|attics?|stairs?|patios?|lawns?|yards?|gardens?|grass|hedges?|bushes?|gutters?|leaves|recycling|driveways?)\b",
                 RegexOptions.IgnoreCase)]
    private static partial Regex HouseholdItemRegex();
}
