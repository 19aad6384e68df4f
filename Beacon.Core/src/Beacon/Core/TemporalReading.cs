/*
 * A parsed date range with its precision, recurrence, source text, confidence and optional time.
 */
namespace Beacon.Core;

public sealed record TemporalReading(
    DateOnly StartsOn,
    DateOnly EndsOn,
    OccurrencePrecision Precision,
    OccurrenceRecurrence Recurrence,
    string SourceExpression,
    double Confidence,
    TimeOnly? AtTime = null);
