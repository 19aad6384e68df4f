/*
 * Reports that no text AI is configured and answers every extraction request, whatever it holds,
 * with an already completed empty candidate list.
 */
namespace Beacon.Core;

public sealed class UnconfiguredTextIntelligenceProvider : ITextIntelligenceProvider
{
    public bool IsConfigured => false;

    public string ConfigurationStatus => "AI not configured; local rules are active.";

    public Task<IReadOnlyList<MemoryCandidate>> ExtractAsync(TextIntelligenceRequest request, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<MemoryCandidate>>([]);
}
