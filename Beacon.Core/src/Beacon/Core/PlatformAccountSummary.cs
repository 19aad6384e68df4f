namespace Beacon.Core;

/// <summary>A compact summary of a single platform account for display to the streamer.</summary>
public sealed record PlatformAccountSummary(
    Platform Platform,
    string Username,
    string StablePlatformViewerId)
{
    /// <summary>Human-readable description for streamer-facing UI: platform, a middle dot, then the username.</summary>
    public string Describe() => $"{Platform} · {Username}";
}
