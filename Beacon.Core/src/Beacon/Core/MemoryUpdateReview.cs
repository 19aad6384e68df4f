namespace Beacon.Core;

/// <summary>
/// What the review card shows for a proposed update of a saved memory: the kind of change, the
/// existing and proposed summary and date, a one-line date change and the label of the action.
/// </summary>
/// <param name="Kind">The change the sentence is read to be.</param>
public sealed record MemoryUpdateReview(
    MemoryUpdateKind Kind,
    string KindLabel,
    string ExistingSummary,
    string ExistingDate,
    string ProposedSummary,
    string ProposedDate,
    string ChangeLine,
    string ActionLabel);

/// <summary>
/// Builds <see cref="MemoryUpdateReview"/> from the structured change, the proposed (possibly edited)
/// text and the target - pure and deterministic, so every caller orients the user through exactly
/// one code path.
/// </summary>
public static class MemoryUpdateReviewBuilder
{
    public static MemoryUpdateReview? Build(
        MemorySuggestion suggestion,
        ViewerMemory? target,
        TimeZoneInfo zone,
        string? editedSummary = null)
    {
        // The target must be the very memory the suggestion names; a stale or mismatched target
        // gives no card rather than one describing the wrong memory.
        if (suggestion.RelatedMemoryId is null || target is null || target.Id != suggestion.RelatedMemoryId)
        {
            return null;
        }

        // The kind is read again from the stored sentence rather than carried over, so the card
        // and detection share one reading.
        if (MemoryUpdateDetector.ChangeKindOf(suggestion.OriginalSourceMessage) is not { } kind)
        {
            return null;
        }

        // Mirrors MemoryUpdateDetector's own Cancellation-to-Supersession downgrade, so the
        // label says what the update does.
        if (kind == MemoryUpdateKind.Cancellation && target.Occurrence is null && !target.FollowUpAt.HasValue)
        {
            kind = MemoryUpdateKind.Supersession;
        }

        // A blank edit falls back to the proposed summary; a real edit is trimmed before being
        // structured and shown.
        var proposed = string.IsNullOrWhiteSpace(editedSummary) ? suggestion.ProposedSummary : editedSummary.Trim();

        // The target's category, not the suggestion's, guides structuring, and DetectedAt anchors
        // relative dates, so "Saturday" resolves from when it was said, not when it is reviewed.
        var reading = MemoryStructuring.Structure(
            proposed,
            suggestion.Details ?? suggestion.OriginalSourceMessage,
            target.Category,
            suggestion.DetectedAt,
            zone).Item2;

        var occurrence = target.Occurrence;
        var existingDate = occurrence is not null ? Describe(occurrence.StartsOn, occurrence.EndsOn, occurrence.Precision) : string.Empty;
        var proposedDate = reading is null ? string.Empty : Describe(reading.StartsOn, reading.EndsOn, reading.Precision);

        return new MemoryUpdateReview(
            kind,
            kind switch
            {
                MemoryUpdateKind.Reschedule => "DATE CHANGED",
                MemoryUpdateKind.Cancellation => "NO LONGER HAPPENING",
                MemoryUpdateKind.Supersession => "NEW CURRENT FACT",
                _ => "CORRECTION",
            },
            target.Summary,
            existingDate,
            proposed,
            proposedDate,
            ChangeLineFor(kind, existingDate, proposedDate),
            kind == MemoryUpdateKind.Supersession ? "Save as current" : "Update memory");
    }

    private static string ChangeLineFor(MemoryUpdateKind kind, string existingDate, string proposedDate)
    {
        // Both sides empty gives no line at all instead of "no date → no date".
        if (existingDate.Length == 0 && proposedDate.Length == 0)
        {
            return string.Empty;
        }

        if (existingDate.Length == 0)
        {
            return "no date  →  " + proposedDate;
        }

        if (proposedDate.Length == 0)
        {
            // Only a cancellation reads a missing new date as the event ending; other kinds just
            // lost the date.
            return kind == MemoryUpdateKind.Cancellation
                ? existingDate + "  →  not happening"
                : existingDate + "  →  no date";
        }

        // Equality is on the displayed strings, so two dates in the same month at month precision
        // show as unchanged, e.g. "March 2025 (unchanged)".
        return existingDate != proposedDate
            ? existingDate + "  →  " + proposedDate
            : existingDate + " (unchanged)";
    }

    /// <summary>
    /// Only start date is shown; EndsOn is accepted but unused. Any precision other than Day or
    /// Week falls to month and year, e.g. "Sat 8 Mar", "week of Mon 3 Mar", "March 2025".
    /// </summary>
    private static string Describe(DateOnly startsOn, DateOnly endsOn, OccurrencePrecision precision)
        => precision switch
        {
            OccurrencePrecision.Day => startsOn.ToString("ddd d MMM"),
            OccurrencePrecision.Week => $"week of {startsOn:ddd d MMM}",
            _ => $"{startsOn:MMMM yyyy}",
        };
}
