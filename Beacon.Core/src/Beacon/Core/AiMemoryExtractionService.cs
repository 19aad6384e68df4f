/*
 * Hands the current message to a text-intelligence provider for memory extraction. It does so only
 * when AI detection is on, local-only mode is off, the provider is configured, the local rules
 * find the message potentially useful, and privacy classification does not block it. In every
 * other case it returns an empty list.
 */
namespace Beacon.Core;
public sealed class AiMemoryExtractionService(ITextIntelligenceProvider provider) : IMemoryExtractionService {
    public async Task<IReadOnlyList<MemoryCandidate>> ExtractAsync(MemoryExtractionContext context, MemoryIntelligenceSettings settings, CancellationToken cancellationToken = default) {
        if (!settings.AiMemoryDetectionEnabled || settings.LocalOnlyMode || !provider.IsConfigured || !LocalRuleMemoryExtractionService.IsPotentiallyUseful(context.CurrentMessage)) return [];
        if (MemoryPrivacyClassifier.Classify(context.CurrentMessage) == SensitivityLevel.Blocked) return [];
        // The context is bounded to the last five recent viewer messages that are not
        // privacy-blocked and the first twenty summaries of active, unarchived approved memories.
        TextIntelligenceRequest request = new(context.CurrentMessage, [.. context.RecentViewerMessages.Where(x => MemoryPrivacyClassifier.Classify(x) != SensitivityLevel.Blocked).TakeLast(5)], [.. context.ApprovedMemories.Where(x => x.LifecycleState == MemoryLifecycleState.Active && !x.IsArchived).Select(x => x.Summary).Take(20)], context.CurrentTimestamp, context.StreamSessionId);
        return await provider.ExtractAsync(request, cancellationToken);
    }
}
