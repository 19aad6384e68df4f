using System;

namespace Beacon.Core;

// Builds a memory's stored shape and decides whether it is dated.
//
// Facets are always extracted. Only a memory that earns an occurrence, per
// MemoryEventContextClassifier, gets a temporal reading.
public static class MemoryStructuring
{
    /// <summary>
    /// Returns the facets as JSON, an optional temporal reading, and the unresolved expression only
    /// when the resolver asked for clarification; the last two are null together whenever no
    /// reading was attempted.
    /// </summary>
    public static (string? Facets, TemporalReading? Reading, string? Unresolved) Structure(
        string      summary,
        string      details,
        MemoryCategory category,
        DateTimeOffset? sourceInstant,
        TimeZoneInfo zone)
    {
        // Runs before either early return, so facets come back even for an undated memory or one
        // with no source instant.
        var facets = MemoryFacetExtractor.Extract(summary, details, category)?.ToJson();

        // Summary and details are joined with a space so a phrase split across them still reads as
        // one expression to the classifier and resolver.
        var text = summary + " " + details;

        // No source instant: nothing honest to anchor "yesterday" against.
        if (sourceInstant is not { } now)
            return (facets, null, null);

        // A general activity keeps only what it anchors on.
        if (!MemoryEventContextClassifier.EarnsAnOccurrence(text))
            return (facets, null, null);

        var outcome = TemporalResolver.Read(text, now, zone);
        // The unresolved expression is passed on only when clarification is needed; otherwise it
        // is dropped even if set.
        return (facets, outcome.Reading, outcome.NeedsClarification ? outcome.UnresolvedExpression : null);
    }

    // Applies a reading onto an existing occurrence row, or starts one. Without a reading
    // there is nothing to apply.
    public static MemoryOccurrence? Apply(
        MemoryOccurrence? existing,
        TemporalReading? reading,
        Guid creatorId,
        Guid memoryId,
        DateTimeOffset resolvedFrom,
        TimeZoneInfo zone)
    {
        // A null reading returns null rather than the existing row, so the caller gets no
        // occurrence back to save.
        if (reading is null)
            return null;

        // A new row gets the creator and memory ids; an existing row keeps its own and only the
        // temporal fields are overwritten.
        var occurrence = existing ?? new MemoryOccurrence
        {
            CreatorAccountId = creatorId,
            ViewerMemoryId   = memoryId
        };

        occurrence.StartsOn           = reading.StartsOn;
        occurrence.EndsOn             = reading.EndsOn;
        occurrence.Precision          = reading.Precision;
        occurrence.Recurrence         = reading.Recurrence;
        occurrence.AtTime             = reading.AtTime;
        // Both strings are trimmed and capped, e.g. a 130-character expression is stored as its
        // first 100 characters.
        occurrence.SourceExpression   = Trim(reading.SourceExpression, 100);
        occurrence.ResolvedInTimeZone = Trim(zone.Id, 64);
        occurrence.ResolvedFrom       = resolvedFrom;
        occurrence.Confidence         = reading.Confidence;
        occurrence.UpdatedAt          = DateTimeOffset.UtcNow;

        return occurrence;
    }

    private static string Trim(string value, int max)
    {
        var trimmed = value.Trim();
        // Cuts after trimming, so surrounding whitespace never uses up the limit.
        return trimmed.Length <= max ? trimmed : trimmed[..max];
    }
}
