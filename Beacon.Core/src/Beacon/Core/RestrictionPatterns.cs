/*
 * Detects first-person statements of dietary or activity restrictions in free text, using one
 * case-insensitive regex generated at build time and exposed as a method.
 */
using System.Text.RegularExpressions;

namespace Beacon.Core
{
    internal static partial class RestrictionPatterns
    {
        [GeneratedRegex("\\b(?:i|we)\\s+(?:do(?:\\s+not)?|don'?t|dont|cannot|cant|can'?t|couldnt|will\\s+not|won'?t)\\s+(?:eat|eats|eating|drink|drinks|drinking|have|haves|having|consume|consumes|consuming|touch|tolerate|handle|process|drive|drives|driving|watch|play|go)\\b|\\b(?:(?:i|we)\\s+(?:am|are|is|was|were)|i['’]?m|im|we['’]?re)\\s+(?:not\\s+)?(?:\\p{L}+[-\\s]+)?(?:intolerant|allergic|averse)\\b|\\b(?:i|we)\\s+(?:avoid|refuse|stay\\s+away\\s+from|steer\\s+clear\\s+of)\\b|\\b(?:(?:i|we)\\s+(?:am|are)|i['’]?m|im|we['’]?re)\\s+(?:\\p{L}+ly\\s+)?(?:allergic\\s+to|lactose\\s+intolerant|gluten\\s+intolerant|coeliac|celiac|diabetic|asthmatic|vegetarian|vegan|pescatarian)\\b|\\b(?:i|we)\\s+(?:haven['’]?t|hasn['’]?t|have\\s+not|has\\s+not)\\s+(?:had|drunk|drank|eaten|ate|touched|used|gotten|got|played|gone|went)\\b[^.!?;]{0,30}\\b(?:in\\s+(?:(?:one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|\\d+)\\s+)(?:years?|months?)|since\\s+(?:\\d{4}|(?:the\\s+)?(?:last|past|spring|summer|fall|autumn|winter|january|february|march|april|may|june|july|august|september|october|november|december)|(?:one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|\\d+)\\s+(?:days?|weeks?|months?|years?)))\\b", RegexOptions.IgnoreCase)]
        internal static partial Regex DietaryRestrictionRegex();
    }
}
