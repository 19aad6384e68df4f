namespace Beacon.Core;

/// <summary>
/// The result of <see cref="TemporalParser.TryParse"/>: a successfully parsed
/// reading, an unresolved relative expression (so the caller can route it to
/// the clarification path with <see cref="TemporalExpression.VagueTerm"/> set),
/// or <see cref="Nothing"/> when the utterance names no date/time at all.
/// Exactly one of <see cref="Reading"/> / <see cref="UnresolvedExpression"/> is
/// non-null; <see cref="Nothing"/> has both null.
/// </summary>
public sealed record TemporalOutcome(TemporalReading? Reading, string? UnresolvedExpression = null)
{
    /// <summary>
    /// Constructed with both properties null, so NeedsClarification is false; callers can test
    /// against this shared instance instead of allocating an empty outcome each time.
    /// </summary>
    public static readonly TemporalOutcome Nothing = new(Reading: null);

    /// <summary>True when a relative cue was found but could not be resolved
    /// without knowing what the user meant (the "three days" case) — the
    /// conversational layer should ask and write the coordinate unconfirmed.</summary>
    public bool NeedsClarification => Reading is null && !string.IsNullOrWhiteSpace(UnresolvedExpression);
}
