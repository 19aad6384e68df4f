/*
 * Declares the contracts the core works against. These are stores that load and save settings,
 * tokens, secrets and profiles, the Twitch sign-in client and the TikFinity probes and validators,
 * and the services that decide, rank and present viewer cards and memories. Only signatures are
 * given, so a caller relies on nothing beyond the parameter and return types. Every method
 * returning a Task takes a CancellationToken that defaults to none. The validators, the detector,
 * the ranker, the encoder, the HUD controller and the recall service answer synchronously.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
namespace Beacon.Core;
public interface ITikFinityConnectionProbe { Task<TikFinityConnectionTestResult> TestAsync(System.Uri endpoint, CancellationToken cancellationToken = default); }
/// <summary>
/// Secrets are addressed by a string key for save, get and delete alike.
/// </summary>
public interface ISecretStore { Task SaveAsync(string key, string secret, CancellationToken cancellationToken = default); Task<string> GetAsync(string key, CancellationToken cancellationToken = default); Task DeleteAsync(string key, CancellationToken cancellationToken = default); }
/// <summary>
/// LoadAsync returns a nullable TwitchTokens, so callers must allow for getting no tokens back.
/// ClearAsync takes no argument.
/// </summary>
public interface ITwitchTokenStore { Task<TwitchTokens?> LoadAsync(CancellationToken cancellationToken = default); Task SaveAsync(TwitchTokens tokens, CancellationToken cancellationToken = default); Task ClearAsync(CancellationToken cancellationToken = default); }
public interface IPlatformAuthenticationService { bool IsConfigured { get; } Task OpenAuthorizationAsync(CancellationToken cancellationToken = default); Task DisconnectAsync(CancellationToken cancellationToken = default); }
public interface ITwitchAuthClient
{
    /// <summary>
    /// Start and exchange both take a scopes list. Refresh works from a refresh token alone, and
    /// validate works from an access token alone.
    /// </summary>
    Task<TwitchDeviceAuthorization> StartDeviceAuthorizationAsync(IReadOnlyList<string> scopes, CancellationToken cancellationToken = default);
    Task<TwitchTokenResult> ExchangeDeviceCodeAsync(string deviceCode, IReadOnlyList<string> scopes, CancellationToken cancellationToken = default);
    Task<TwitchTokenResult> RefreshAsync(string refreshToken, CancellationToken cancellationToken = default);
    Task<TwitchValidation> ValidateAsync(string accessToken, CancellationToken cancellationToken = default);
}
/// <summary>
/// The endpoint may be null, and advancedEnabled travels with it, so the same text can be judged
/// under either setting.
/// </summary>
public interface ITikFinityEndpointValidator { TikFinityEndpointValidation Validate(string? endpoint, bool advancedEnabled); }
public interface ITikFinitySourceValidator { TikFinitySourceValidation Validate(string? source); }
public interface ITikFinitySettingsStore { Task<TikFinitySettings> LoadAsync(CancellationToken cancellationToken = default); Task SaveAsync(TikFinitySettings settings, CancellationToken cancellationToken = default); }
/// <summary>
/// GetActiveAsync returns a nullable profile, so callers must allow for none. RemoveSourceAsync
/// addresses a profile by its Guid rather than through the collection.
/// </summary>
public interface ITikFinityProfileStore { Task<TikFinityProfileCollection> LoadAsync(CancellationToken cancellationToken = default); Task SaveAsync(TikFinityProfileCollection profiles, CancellationToken cancellationToken = default); Task<TikFinityConnectionProfile?> GetActiveAsync(CancellationToken cancellationToken = default); Task RemoveSourceAsync(System.Guid profileId, CancellationToken cancellationToken = default); }
/// <summary>
/// The caller supplies confirm as an async yes/no callback alongside sessionActive. The outcome
/// comes back as one of the four TikFinityProfileSwitchResult values.
/// </summary>
public interface ITikFinityProfileSwitcher { Task<TikFinityProfileSwitchResult> SwitchAsync(System.Guid creatorId, System.Guid profileId, bool sessionActive, System.Func<Task<bool>> confirm, CancellationToken cancellationToken = default); }
public interface IViewerCardPolicy {
    /// <summary>
    /// ShouldDisplayAsync lets cooldown default to null and answers with a bool. EvaluateAsync
    /// requires a cooldown and the new-viewer and join-card flags explicitly, and returns a
    /// ViewerCardDecision.
    /// </summary>
    Task<bool> ShouldDisplayAsync(System.Guid creatorId, System.Guid sessionId, ViewerProfile viewer, ChatEventType eventType, System.TimeSpan? cooldown = null, CancellationToken cancellationToken = default);
    Task<ViewerCardDecision> EvaluateAsync(System.Guid creatorId, System.Guid sessionId, ViewerProfile viewer, ChatEventType eventType, bool isNewViewer, bool showJoinCardsWithMemories, bool showAllReturningJoins, System.TimeSpan cooldown, CancellationToken cancellationToken = default);
}
public interface ISystemInspectionService { Task<SystemSnapshot> CaptureAsync(System.Threading.CancellationToken cancellationToken = default); Task<IReadOnlyList<ProcessSnapshot>> GetProcessesAsync(System.Threading.CancellationToken cancellationToken = default); }
/// <summary>
/// Each action takes the current ViewerHudSettings and returns a new ViewerHudPresentation. The
/// properties report follow mode, history position and count, and the focused and pinned viewer
/// ids, which may be null.
/// </summary>
public interface IViewerHudController
{
    bool IsFollowingChat { get; }
    int HistoryPosition { get; }
    int HistoryCount { get; }
    System.Guid? FocusedViewerId { get; }
    System.Guid? PinnedViewerId { get; }
    ViewerHudPresentation Handle(ViewerHudEventContext context, ViewerHudSettings settings);
    ViewerHudPresentation ShowManual(ViewerProfile? viewer, ViewerHudSettings settings);
    ViewerHudPresentation PinCurrent(ViewerHudSettings settings);
    ViewerHudPresentation Unpin(ViewerHudSettings settings);
    ViewerHudPresentation Previous(ViewerHudSettings settings);
    ViewerHudPresentation Next(ViewerHudSettings settings);
}
public interface IViewerHudSettingsStore { Task<ViewerHudSettings> LoadAsync(CancellationToken cancellationToken = default); Task SaveAsync(ViewerHudSettings settings, CancellationToken cancellationToken = default); }
public interface IOverlaySettingsStore { Task<OverlaySettings> LoadAsync(CancellationToken cancellationToken=default); Task SaveAsync(OverlaySettings settings, CancellationToken cancellationToken=default); }
public interface IOnboardingStateStore { Task<OnboardingState> LoadAsync(CancellationToken cancellationToken=default); Task SaveAsync(OnboardingState state, CancellationToken cancellationToken=default); }
/// <summary>
/// Recall answers synchronously. The viewer may be null, and subjectAlreadyResolved defaults to
/// false.
/// </summary>
public interface IMemoryRecallService { MemoryRecallAnswer Recall(ViewerProfile? viewer, ChatEvent chatEvent, bool subjectAlreadyResolved = false); }
public interface IMemoryIntelligenceSettingsStore
{
    Task<MemoryIntelligenceSettings> LoadAsync(CancellationToken cancellationToken = default);
    Task SaveAsync(MemoryIntelligenceSettings settings, CancellationToken cancellationToken = default);
}
/// <summary>
/// Like ITextIntelligenceProvider, it exposes IsConfigured and a ConfigurationStatus string beside
/// its async work.
/// </summary>
public interface IMemoryInterpretationProvider
{
    bool IsConfigured { get; }
    string ConfigurationStatus { get; }
    Task<MemoryInterpretation> InterpretAsync(MemoryInterpretationRequest request, CancellationToken cancellationToken = default);
}
public interface IViewerCardRelevanceRanker
{
    /// <summary>
    /// The current time is passed in as now rather than read inside, so the caller fixes the
    /// instant the presentation is built against.
    /// </summary>
    ViewerCardPresentation Build(ViewerProfile viewer, System.DateTimeOffset now);
}
public interface IMemorySuggestionDetector
{
    /// <summary>
    /// The nullable return lets Detect report that a chat event produced no draft.
    /// </summary>
    MemorySuggestionDraft? Detect(ChatEvent chatEvent);
}
public interface ITextIntelligenceProvider
{
    bool IsConfigured { get; }
    string ConfigurationStatus { get; }
    Task<IReadOnlyList<MemoryCandidate>> ExtractAsync(TextIntelligenceRequest request, CancellationToken cancellationToken = default);
}
public interface ISemanticEncoder
{
    bool IsAvailable { get; }
    /// <summary>
    /// Encode returns a nullable float array, and IsAvailable sits beside it so callers can check
    /// the encoder first.
    /// </summary>
    float[]? Encode(string text);
}
public interface IMemorySubjectColorStore
{
    /// <summary>
    /// LoadAsync hands back a mutable Dictionary keyed by category, while SaveAsync accepts any
    /// read-only dictionary. ApplyAsync takes no colors.
    /// </summary>
    Task<Dictionary<MemoryCategory, string>> LoadAsync(CancellationToken cancellationToken = default);
    Task SaveAsync(IReadOnlyDictionary<MemoryCategory, string> colors, CancellationToken cancellationToken = default);
    Task ApplyAsync(CancellationToken cancellationToken = default);
}
