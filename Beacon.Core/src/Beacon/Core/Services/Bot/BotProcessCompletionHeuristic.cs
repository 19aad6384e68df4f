using System;
using System.Text.RegularExpressions;

namespace Beacon.Core.Services.Bot;

/// <summary>
/// Recognises process chatter ("got the frame; building it this weekend") so it is not mistaken for finished work.
/// </summary>
public static partial class BotProcessCompletionHeuristic
{
    [GeneratedRegex(
        @"\b(?:got|bought|have|own|made|started)\b[^.!?;\u2014]{1,90}[;\u2014]\s*(?:building|making|finishing|starting|repairing|restoring|creating|writing|painting|sewing|installing|using|taking)\s+(?:it|that|them|those)\b.*\b(?:today|tonight|tomorrow|this\s+(?:week|weekend|month)|next\s+(?:week|weekend|month)|monday|tuesday|wednesday|thursday|friday|saturday|sunday)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex WorkStatementRegex();

    public static bool LooksLikeLiteralDoneProcessClaim(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return false;
        return WorkStatementRegex().IsMatch(text.Trim());
    }
}
