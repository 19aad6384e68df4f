/*
 * Declares a compile-time generated, case-insensitive regex that recognizes first-person "I" or
 * "we" statements about changing a major, degree, program or school.
 */
#nullable enable
using System.Text.RegularExpressions;

namespace Beacon.Core.Services;

public static partial class InboundIntentService
{
    [GeneratedRegex(@"\b(?:i|we)\s+(?:switched?|switching|changed?|changing)\s+(?:my|our)\s+(?:major|minor|degree|program|field)\b|\b(?:i|we)\s+(?:switched?|changed?|moved?)\s+(?:from\s+\p{L}+\s+)?to\s+\p{L}+\s+(?:major|program|school|university|college)\b", RegexOptions.IgnoreCase)]
    private static partial Regex ChangeMajorRegex();
}
