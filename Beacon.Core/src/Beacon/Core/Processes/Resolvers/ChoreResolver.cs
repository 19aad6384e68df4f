using System.Text.RegularExpressions;

namespace Beacon.Core.Processes.Resolvers
{
    public partial class ChoreResolver
    {
        // Detect chores => "bed," "teeth," "dishes," "litter box," "coffee mug," etc.
        [GeneratedRegex(@"\b(?:bed|beds|teeth|tooth|hair|laundry|dishes|chores?|litter\s+box|trash|bins?|desk\s+icons?|desktop\s+icons?|coffee\s+mug|mug|door|locks?)\b", RegexOptions.IgnoreCase)]
        internal static partial Regex ChoreTermRegex();
    }
}
