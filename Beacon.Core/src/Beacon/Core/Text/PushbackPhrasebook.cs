/*
 * Finds appointment-style phrases such as "got it checked", "went back for" or "booked for" with
 * one case-insensitive regex. It offers a yes/no test, the first matched text, and a check for
 * phrases found in a source text but absent from a draft. All three methods share the static
 * pattern and treat null or whitespace input as no match.
 */
using System;
using System.Text.RegularExpressions;

namespace Beacon.Core.Text;

/// <summary>
/// Conservative RDP / preauthorisation phrase matching for draft prefills.
/// </summary>
public static partial class PushbackPhrasebook
{
    private static readonly Regex Pattern = AppointmentPhraseRegex();

    /// <summary>
    /// Between the verb and the outcome word, up to 25 characters other than . ! ? ; are allowed,
    /// matched lazily, so a phrase never spans sentences.
    /// </summary>
    [GeneratedRegex(
        @"\b(?:get|gets|getting|got|have|has|having|had|take|takes|taking|took)\s+[^.!?;]{0,25}?\b(?:done|checked|cleaned|examined|tested|scanned|x-?rayed|looked\s+at|seen\s+to)\b" +
        @"|\b(?:going|went)\s+(?:in|back)\s+for\b" +
        @"|\b(?:scheduled|booked|due)\s+(?:for|in|on|at)\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex AppointmentPhraseRegex();

    public static bool HasMatch(string? text) =>
        !string.IsNullOrWhiteSpace(text) && Pattern.IsMatch(text);

    public static string? FirstMatch(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return null;

        var m = Pattern.Match(text);
        return m.Success ? m.Value : null;
    }

    /// <summary>
    /// True when <paramref name="haystack"/> contains any pushback pattern that does not appear in <paramref name="draftBody"/>.
    /// </summary>
    public static bool HasPushbackNotInDraft(string? haystack, string? draftBody)
    {
        if (!HasMatch(haystack))
            return false;

        var draft = draftBody ?? "";
        foreach (Match m in Pattern.Matches(haystack!))
        {
            // A match counts only if the draft lacks it, ignoring case. For example, "booked for"
            // from "booked for Monday" against the draft "see you" returns true.
            if (m.Value.Length > 0 &&
                draft.IndexOf(m.Value, StringComparison.OrdinalIgnoreCase) < 0)
                return true;
        }

        return false;
    }
}
