using System.Text.RegularExpressions;

namespace Beacon.Core;

/// <summary>
/// Speech-act classification for the personal routines attached to a kept animal.
/// </summary>
internal static class AnimalCareSemanticFrame
{
    /// <summary>
    /// Up to four determiners or sizes, then three adjectives: "we keep a 20 gallon planted
    /// aquarium".
    /// </summary>
    private static readonly Regex KeptHabitat =
        new(@"^\s*(?:i|we)\s+(?:keep|maintain|run|own)\s+(?:(?:a|an|my|our|the|\d+[ -]?(?:gallon|liter|litre))\s+){0,4}(?:(?:planted|freshwater|saltwater|reef|backyard|small|large|rescue)\s+){0,3}(?:aquariums?|fish\s+tanks?|terrariums?|apiaries|beehives?|hives?|honeybees?|bees)\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static readonly Regex FosteredAnimals =
        new($@"^\s*(?:i|we)\s+foster(?:s|ed|ing)?\s+(?:(?:orphaned|rescue|shelter|stray|young)\s+){{0,2}}(?:dogs?|cats?|pets?|pups?|pupp(?:y|ies)|kittens?|hamsters?|birds?|rabbits?|bunn(?:y|ies)|parrots?|parakeets?|ferrets?)\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    internal static bool IsViewerPractice(string value) =>
        KeptHabitat.IsMatch(value) || FosteredAnimals.IsMatch(value);

    // A hive is habitat infrastructure for the hobby; it must not recursively define the same
    // bee-keeping practice as pet care merely because hobby/habitat/animal elements overlap.
    internal static bool IsHobbyPractice(string value) =>
        KeptHabitat.IsMatch(value) &&
        Regex.IsMatch(value, @"\b(?:apiar(?:y|ies)|beehives?|hives?|honeybees?|bees)\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Beekeeping setups are kept habitats but go to the hobby path, never to pet care.
    /// </summary>
    internal static bool IsPetCarePractice(string value) =>
        IsViewerPractice(value) && !IsHobbyPractice(value);
}
