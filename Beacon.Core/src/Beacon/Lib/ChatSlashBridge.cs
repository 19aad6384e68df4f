/*
 * Provides a compiled, case-insensitive regex that recognises chat messages opening with a
 * command-like verb or phrase.
 */
using System.Text.RegularExpressions;

namespace Beacon.Lib;

public static partial class ChatSlashBridge
{
    /// <summary>
    /// Anchored at the start, it allows an optional "!", "/" or "please" before the verb; "res"
    /// must continue into a longer word, such as "respawn".
    /// </summary>
    [GeneratedRegex(
        @"^\s*(?:!|/|please\s+)?" +
        @"(?:click|type|use|open|close|show|hide|tell|say|play|stop|pause|" +
        @"ban|mute|follow|subscribe|check|grab|switch|bring|get|put|look\s+at|see\s+chat\b|chat\s*,\s*|" +
        @"turn\s+(?:around|(?:a|the|my|your|this|that)\s+\w+\s+(?:on|off))|" +
        @"revive|rez|heal|res(?!\b)\w*|come\s+here)\b",
        RegexOptions.IgnoreCase)]
    internal static partial Regex ChatCommandRegex();
}
