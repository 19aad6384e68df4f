namespace Beacon.Core;

using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using System.Text.Json;

public static partial class ExtractionPatternLibrary
{
    /// <summary>
    /// Taking or riding the bus/train/subway/metro home (or to a named place) with a near-day
    /// time reference, e.g. "taking the train home tonight".
    /// </summary>
    [GeneratedRegex(@"^\s*(?:(?:i|we)\s+)?(?:tak(?:e|ing)|took|rid(?:e|ing|den))\s+(?:the\s+)?(?:bus|train|subway|metro)\b[^.!?;]{0,45}\b(?:home|to\s+[\p{L}][\p{L}'’-]*)\b[^.!?;]{0,35}\b(?:today|tonight|yesterday|tomorrow|this\s+(?:morning|afternoon|evening))\b", RegexOptions.IgnoreCase)]
    internal static partial Regex TransitHomeRegex();
}
