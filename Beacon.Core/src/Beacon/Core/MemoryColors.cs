using System;
using System.Text.RegularExpressions;

namespace Beacon.Core;

// Resolves a memory's colour to an actual tint.
public static class MemoryColors
{
    /// <summary>
    /// Accepts only "#" followed by exactly six hex digits; three-digit and alpha forms fail.
    /// </summary>
    static readonly Regex HexPattern = new("^#[0-9a-fA-F]{6}$", RegexOptions.Compiled);

    public static string? Resolve(MemoryCategory subject) => MemorySubjects.Color(subject);

    public static string? Resolve(ViewerMemory memory) => Resolve(memory.Category);

    // The tint an unlabelled memory gets - the subject's colour when it has one, otherwise
    // the neutral accent.
    public static string LabelColor(MemoryCategory subject) => Resolve(subject) ?? MemorySubjects.NeutralAccent;

    /// <summary>
    /// Trims before matching, so a value padded with spaces still passes and is trimmed again by
    /// Normalize.
    /// </summary>
    public static bool IsUsable(string? value) => value is not null && HexPattern.IsMatch(value.Trim());

    /// <summary>
    /// Upper-cases the digits, e.g. " #c99a6c " becomes "#C99A6C".
    /// </summary>
    public static string Normalize(string value) => "#" + value.Trim().TrimStart('#').ToUpperInvariant();
}
