using System.Text.RegularExpressions;

namespace Beacon.Core.Classifier.Question;

/// <summary>
/// Compiled regex for the question intent. The <c>what happened with</c> phrasing is
/// matched separately and captures the argument named after <c>with</c>
/// (e.g. "what happened with project" yields "project").
/// </summary>
public static partial class QuestionPatterns
{
    [GeneratedRegex(
        @"\b(?:what|how)\b(?:\s+\p{L}+){0,3}?\s+(?:happened|happening|happen|going|goes|went|go|up)\b[^.?!]{0,15}?\bwith\s+(\p{L}[\p{L}\p{N}_]*)\b",
        RegexOptions.IgnoreCase)]
    public static partial Regex WhatHappenedWithRegex();

    [GeneratedRegex(@"\b(?:what|whats|when|whens|where|wheres|why|whys|how|hows|who|whos|whose|which)\b",
        RegexOptions.IgnoreCase)]
    public static partial Regex InterrogativeRegex();
}
