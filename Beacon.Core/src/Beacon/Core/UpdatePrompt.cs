namespace Beacon.Core;

/// <summary>
/// The version last offered by an automatic prompt, and the day it was offered.
/// </summary>
public sealed record UpdatePromptRecord(string Version, DateOnly PromptedOn);

public static class UpdatePromptPolicy
{
    /// <summary>
    /// Whether the update prompt should appear after an automatic check:
    /// at most once per version per day.
    /// </summary>
    public static bool ShouldPrompt(
        UpdatePromptRecord? last,
        AppVersion available,
        DateOnly today)
    {
        // With no prior prompt, or a prompt on an earlier day, the prompt is always shown.
        if (last is null)
        {
            return true;
        }

        if (last.PromptedOn != today)
        {
            return true;
        }

        // On the same day, only a different version prompts again; versions compare by their
        // "1.2.3" text form.
        return !string.Equals(last.Version, available.ToString(), StringComparison.Ordinal);
    }

    /// <summary>
    /// Callers store this after showing the prompt so the next check that day is suppressed.
    /// </summary>
    public static UpdatePromptRecord Offered(AppVersion available, DateOnly today) =>
        new(available.ToString(), today);
}
