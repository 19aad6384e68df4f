/*
 * Holds the plain data shapes for live-effect settings, triggers and experiment records. It also
 * holds a policy that checks a chosen local media file by extension and byte length before
 * accepting it. Validate returns an accepted flag, the detected kind when the extension is
 * recognised, and a message for display.
 */
namespace Beacon.Core;

/// <summary>
/// The defaults describe an enabled effect at full intensity. The 3-second CooldownSeconds matches
/// the engine's DefaultCooldown.
/// </summary>
public sealed record LiveEffectCustomization(
    LiveEffectId EffectId,
    bool Enabled = true,
    double Intensity = 1,
    double Volume = 0.8,
    double CooldownSeconds = 3,
    bool ShowDisplayName = true,
    string? CustomText = null);

public sealed class LiveEffectsConfiguration
{
    public List<LiveEffectCustomization> MyEffects { get; set; } = [];
    public bool SoundsEnabled { get; set; } = true;
    public double MasterVolume { get; set; } = 0.8;
}

public sealed record LiveEffectTrigger(
    LiveEffectTriggerSource Source,
    string? Value = null,
    int? Threshold = null);

public sealed record LiveEffectsExperimentRecord(
    LiveEffectsExperimentEvent Event,
    LiveEffectId? EffectId = null,
    string? Category = null);

public sealed record LiveEffectMediaValidation(
    bool IsAccepted,
    LiveEffectMediaKind? Kind,
    string Message);

public static class LiveEffectMediaPolicy
{
    /// <summary>
    /// The limit is 20 MiB, computed in long arithmetic; GIFs get 24 MiB and sounds 12 MiB.
    /// </summary>
    public const long MaximumImageBytes = 20L * 1024L * 1024L;
    public const long MaximumGifBytes = 24L * 1024L * 1024L;
    public const long MaximumSoundBytes = 12L * 1024L * 1024L;

    public static LiveEffectMediaValidation Validate(string path, long length)
    {
        // These checks run before the extension check, so a blank path or a negative length gets
        // its own message.
        if (string.IsNullOrWhiteSpace(path)) return new LiveEffectMediaValidation(false, null, "Choose a local media file.");
        if (length < 0) return new LiveEffectMediaValidation(false, null, "The media size could not be read.");
        // The extension is lowercased so ".PNG" matches. Only GIF has its own over-limit arm: a 25
        // MiB .jpg or a 13 MiB .wav reaches the final arm and reports an unsupported type with no
        // kind. Video extensions are rejected at any size but still report ShortVideo.
        return Path.GetExtension(path).ToLowerInvariant() switch
        {
            ".png" or ".jpg" or ".jpeg" when length <= MaximumImageBytes => new LiveEffectMediaValidation(true, LiveEffectMediaKind.Image, "Image accepted."),
            ".gif" when length <= MaximumGifBytes => new LiveEffectMediaValidation(true, LiveEffectMediaKind.AnimatedGif, "Animated GIF accepted."),
            ".gif" => new LiveEffectMediaValidation(false, LiveEffectMediaKind.AnimatedGif, "This GIF is larger than the local safety limit."),
            ".wav" or ".mp3" when length <= MaximumSoundBytes => new LiveEffectMediaValidation(true, LiveEffectMediaKind.Sound, "Sound accepted."),
            ".mp4" or ".webm" => new LiveEffectMediaValidation(false, LiveEffectMediaKind.ShortVideo, "Short video is reserved for a later experimental pass."),
            _ => new LiveEffectMediaValidation(false, null, "This file type is not supported for Live Effects.")
        };
    }
}
