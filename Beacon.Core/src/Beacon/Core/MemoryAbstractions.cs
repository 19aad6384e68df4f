/*
 * Contracts for the memory pipeline: an eligibility check on text, duplicate detection against
 * approved memories and pending suggestions, asynchronous candidate extraction, and an edit-signal
 * regex. The regex namespace is imported for that last interface.
 */
using System.Text.RegularExpressions;

namespace Beacon.Core;

public enum DuplicateDisposition { None, Duplicate }
/// <summary>
/// usesRecentContext defaults to false, so callers that omit it judge the text on its own.
/// </summary>
public interface IMemoryEligibility { MemoryEligibilityDecision Evaluate(string text, bool usesRecentContext = false); }
public interface IMemoryDuplicateDetector { DuplicateDetectionResult Detect(MemoryCandidate candidate, IReadOnlyList<ViewerMemory> approvedMemories, IReadOnlyList<MemorySuggestion> existingSuggestions); }
public interface IMemoryExtractionService { Task<IReadOnlyList<MemoryCandidate>> ExtractAsync(MemoryExtractionContext context, MemoryIntelligenceSettings settings, CancellationToken cancellationToken = default); }
public interface IEditRegexProvider { Regex GetEditSignalRegex(); }
