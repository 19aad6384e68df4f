namespace Beacon.Core;

/// <summary>
/// Mirrors <see cref="UnconfiguredTextIntelligenceProvider"/> for the memory
/// seam: it reports not configured and returns nothing.
/// </summary>
public sealed class LocalOnlyMemoryInterpretationProvider : IMemoryInterpretationProvider
{
    /// <summary>
    /// Always unconfigured; InterpretAsync returns null without using the request.
    /// </summary>
    public bool IsConfigured => false;

    public string ConfigurationStatus => "Local only. Nothing about your viewers leaves this machine.";

    public Task<MemoryInterpretation?> InterpretAsync(
        MemoryInterpretationRequest request,
        CancellationToken cancellationToken = default)
        => Task.FromResult<MemoryInterpretation?>(null);
}

/// <summary>
/// Wraps a memory provider so that it is only reached when the stored settings
/// enable AI interpretation and local-only mode is off.
/// </summary>
public sealed class SettingsGatedMemoryInterpretationProvider : IMemoryInterpretationProvider
{
    private IMemoryIntelligenceSettingsStore settings_;
    private IMemoryInterpretationProvider inner_;

    public SettingsGatedMemoryInterpretationProvider(IMemoryIntelligenceSettingsStore settings, IMemoryInterpretationProvider inner)
    {
        settings_ = settings;
        inner_ = inner;
    }

    /// <summary>
    /// Reports the inner provider's state, not the settings, so it can read as configured while
    /// every call returns null.
    /// </summary>
    public bool IsConfigured => inner_.IsConfigured;

    public string ConfigurationStatus => inner_.ConfigurationStatus;

    public async Task<MemoryInterpretation?> InterpretAsync(
        MemoryInterpretationRequest request,
        CancellationToken cancellationToken = default)
    {
        // Settings are loaded on each call, so a change takes effect on the next interpretation.
        MemoryIntelligenceSettings settings = await settings_.LoadAsync(cancellationToken);

        // Local-only mode wins over the AI switch: the inner provider is reached only when AI is
        // enabled and local-only is off.
        if (settings.LocalOnlyMode || !settings.AiInterpretationEnabled)
        {
            // Null matches what the local-only provider returns, so callers treat both the same
            // way.
            return null;
        }

        return await inner_.InterpretAsync(request, cancellationToken);
    }
}
