/*
 * Builds vehicle noun-phrase patterns from string constants and tests text for four things:
 * ongoing vehicle ownership, a recent acquisition, a counted number of vehicles, or a trailing
 * comma-separated vehicle name. The constants concatenate at compile time into LeadingVehicleNP.
 * It is an optional article or count, then modifiers and a year, before a vehicle class, a make
 * with up to two model tokens, a letter-number model, or a listed model name. Each method wraps
 * exactly one regex and none shares state.
 */
using System.Text.RegularExpressions;

namespace Beacon.Core;

internal static class VehicleSemanticFrame {
    private const string VehicleClass = "(?:cars?|automobiles?|vehicles?|sedans?|hatchbacks?|suvs?|crossovers?|pickups?|trucks?|vans?|minivans?|motorcycles?|motorbikes?|scooters?|mopeds?|buses?)";
    private const string Manufacturer = "(?:ford|chevrolet|chevy|gmc|ram|dodge|jeep|toyota|honda|subaru|nissan|mazda|hyundai|kia|volkswagen|vw|mitsubishi|tesla|volvo|bmw|mercedes(?:[- ]benz)?|audi|suzuki|yamaha|kawasaki|harley(?:[- ]davidson)?|vespa)";
    private const string ModelToken = "[\\p{L}\\d][\\p{L}\\d'-]*";
    private const string ManufacturerModel = Manufacturer + "(?:\\s+" + ModelToken + "){0,2}";
    /// <summary>
    /// One to three letters, an optional hyphen or space, and two to four digits, as in "F-150
    /// truck".
    /// </summary>
    private const string NumericModel = "[\\p{L}]{1,3}[- ]?\\d{2,4}(?:\\s+(?:truck|pickup))?";
    private const string VehicleModel = "(?:civic|corolla|accord|camry|altima|outback|forester|rav4|mustang|wrangler|crosstrek)";
    private const string VehicleObject = "(?:" + VehicleClass + "|" + ManufacturerModel + "|" + NumericModel + "|" + VehicleModel + ")";
    private const string Modifiers = "(?:(?:new|used|old|first|brand\\s+new|pre[- ]owned)\\s+)*";
    private const string Year = "(?:(?:19|20)\\d{2}\\s+)?";
    private const string Article = "(?:(?:a|an|my|our|the|one|two|three|four|five|six|seven|eight|nine|ten|\\d+)\\s+)?";
    /// <summary>
    /// Trace for "my used 2019 toyota corolla": Article takes "my ", Modifiers "used ", Year "2019
    /// ", and ManufacturerModel "toyota corolla".
    /// </summary>
    private const string LeadingVehicleNP = Article + Modifiers + Year + "(?:" + VehicleClass + "|" + ManufacturerModel + "|" + NumericModel + "|" + VehicleModel + ")(?:\\s+" + VehicleClass + ")?";

    private static readonly Regex StandingOwnership = new(
        "^\\s*(?:" +
        "(?:(?:i|we)\\s+)?(?:(?:drive|drives|driving|ride|rides|riding|commute|commutes|commuting)\\s+(?:(?:on|in|with)\\s+)?" + LeadingVehicleNP + "\\b" +
        "|(?:i|we)\\s+(?:have|has|own|owns)\\s+" + LeadingVehicleNP + "\\b)" +
        "|(?:i|we)['’]?ve\\s+" + LeadingVehicleNP + "\\b" +
        ")",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Example: "just bought a pre-owned subaru outback" matches with no subject.
    /// </summary>
    private static readonly Regex Acquisition = new(
        "^\\s*(?:(?:i|we)\\s+)?(?:(?:finally|just|recently)\\s+)?(?:got|bought|purchased|picked\\s+up|received|acquired)\\s+" + LeadingVehicleNP + "\\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Needs an explicit number. "bikes" is accepted here although VehicleClass lacks it, so "we've
    /// got two bikes" matches.
    /// </summary>
    private static readonly Regex CountedVehicleOwnership = new(
        "^\\s*(?:(?:i|we)\\s+(?:have|own)|(?:i|we)['’]?ve(?:\\s+got)?)\\s+(?:one|two|three|four|five|six|seven|eight|nine|ten|\\d+)\\s+(?:cars?|vehicles?|automobiles?|trucks?|motorcycles?|bikes?)\\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Anchored to the end, and only "the" may start the phrase, so ", the old civic." matches but
    /// ", a civic." does not.
    /// </summary>
    private static readonly Regex TrailingApposition = new(
        ",\\s*(?:the\\s+)?" + Modifiers + Year + "(?:" + VehicleClass + "|" + ManufacturerModel + "|" + NumericModel + "|" + VehicleModel + ")\\s*[.!?]?\\s*$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    internal static bool IsStandingOwnership(string value) {
        return StandingOwnership.IsMatch(value);
    }

    internal static bool HasNamedApposition(string value) {
        return TrailingApposition.IsMatch(value);
    }

    internal static bool IsAcquisition(string value) {
        return Acquisition.IsMatch(value);
    }

    internal static bool IsCountedOwnership(string value) {
        return CountedVehicleOwnership.IsMatch(value);
    }
}
