/*
 * Runs one chat line from the command line through the memory pipeline and prints each stage: the
 * eligibility verdict and its reason, the privacy class, any time phrase read against the said-at
 * time, and the memory candidates the composite extractor proposes. With no arguments it prints
 * usage and exits with 1; otherwise it exits with 0.
 */
using System.Globalization;
using Beacon.Core;

// Usage: dotnet run --project Beacon.Core/example -- "<chat line>" [time, e.g. 2026-12-14T18:00:00Z]
if (args.Length == 0)
{
    Console.Error.WriteLine("usage: Beacon.Example \"<chat line>\" [time]");
    return 1;
}
var line = args[0];
// The optional second argument fixes when the line was said; without it the current UTC time is
// used. Parsing with the invariant culture reads "2026-12-14T18:00:00Z" the same on any machine,
// with offset +00:00. A value that cannot be parsed throws.
var at = args.Length > 1 ? DateTimeOffset.Parse(args[1], CultureInfo.InvariantCulture) : DateTimeOffset.UtcNow;

var eligibility = MemoryEligibilityGate.Evaluate(line);
Console.WriteLine($"Line:        {line}");
Console.WriteLine($"Said at:     {at:yyyy-MM-dd HH:mm zzz} ({at:dddd})");
Console.WriteLine($"Eligibility: {(eligibility.IsUseful ? "worth remembering" : "not remembered")} ({eligibility.Reason})");
Console.WriteLine($"Privacy:     {MemoryPrivacyClassifier.Classify(line)}");

// The day is read in the time's own offset, as the extractor below reads it.
var time = TemporalResolver.Read(line, at, TimeZoneInfo.CreateCustomTimeZone("said", at.Offset, "said", "said"));
// The end day is printed only when it differs from the start day. A phrase that was found but
// could not be placed is reported apart from no phrase at all.
Console.WriteLine(time.Reading is { } reading
    ? $"Time phrase: \"{reading.SourceExpression}\" -> {reading.StartsOn:yyyy-MM-dd}{(reading.EndsOn != reading.StartsOn ? $" to {reading.EndsOn:yyyy-MM-dd}" : "")} ({reading.Precision}, confidence {reading.Confidence:0.##})"
    : time.NeedsClarification ? $"Time phrase: \"{time.UnresolvedExpression}\" cannot be placed on a day" : "Time phrase: none");

// Local rules only: the AI extractor is handed a provider that is not configured.
var extractor = new CompositeMemoryExtractionService(new LocalRuleMemoryExtractionService(),
    new AiMemoryExtractionService(new UnconfiguredTextIntelligenceProvider()), new NormalizedMemoryDuplicateDetector());
var viewer = new ViewerProfile { DisplayName = "viewer" };
// The viewer and context exist only for this run: a fresh Guid, three empty collections, and the
// said-at time passed in both time positions.
var context = new MemoryExtractionContext(viewer, line, [], [], [], at, Guid.NewGuid(), at);
var candidates = await extractor.ExtractAsync(context, new MemoryIntelligenceSettings());
Console.WriteLine(candidates.Count == 0 ? "Memories:    none" : "Memories:");
foreach (var memory in candidates)
    Console.WriteLine($"  [{memory.Category}] {memory.ProposedSummary} (confidence {memory.Confidence:0.##}, {memory.SensitivityLevel})" +
        (memory.FollowUpAt is { } followUp ? $", follow up {followUp:yyyy-MM-dd}" : "") +
        (memory.ExpiresAt is { } expires ? $", expires {expires:yyyy-MM-dd}" : ""));
return 0;
