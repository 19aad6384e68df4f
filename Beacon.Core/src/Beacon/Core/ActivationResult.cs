/*
 * Wraps the outcome of an activation attempt with an optional token. From that outcome it works
 * out whether the attempt succeeded, whether it was a definite refusal of the license or device,
 * and which message to show the user.
 */
namespace Beacon.Core;

public sealed record ActivationResult(ActivationOutcome Outcome, string? Token = null)
{
    /// <summary>
    /// Success needs both the Activated outcome and a token. An Activated result whose token is
    /// null, empty or whitespace still counts as failed.
    /// </summary>
    public bool Succeeded => Outcome == ActivationOutcome.Activated && !string.IsNullOrWhiteSpace(Token);

    /// <summary>
    /// Only outcomes that are a decision about the license, product, device or entitlement period
    /// count as denials. Malformed, RateLimited, ServiceUnavailable, NetworkFailure and any
    /// unlisted value are left out, since they describe the input or the connection.
    /// </summary>
    public bool IsAuthoritativeDenial => Outcome is ActivationOutcome.InvalidLicense
        or ActivationOutcome.WrongProduct
        or ActivationOutcome.UnknownProduct
        or ActivationOutcome.Revoked
        or ActivationOutcome.DeviceMismatch
        or ActivationOutcome.DeviceLimit
        or ActivationOutcome.TrialExpired
        or ActivationOutcome.SubscriptionExpired;

    /// <summary>
    /// UnknownProduct reuses the InvalidLicense text, and DeviceMismatch shares the DeviceLimit
    /// text. Any outcome not listed falls through to the generic try-again message.
    /// </summary>
    public string Message => Outcome switch
    {
        ActivationOutcome.Activated => "WelriTia is activated.",
        ActivationOutcome.Malformed => "That doesn't look like a complete license key. Copy it exactly as it appears in your veldetia.gg email - five groups of five characters after the prefix.",
        ActivationOutcome.InvalidLicense => "That license key wasn't recognised.",
        ActivationOutcome.WrongProduct => "This license is for a different Veldetia product.",
        ActivationOutcome.UnknownProduct => "That license key wasn't recognised.",
        ActivationOutcome.Revoked => "This license is no longer active. Get in touch at veldetia.gg if that's unexpected.",
        ActivationOutcome.DeviceMismatch or ActivationOutcome.DeviceLimit => "WelriTia is already active on the maximum number of devices for this license. Contact support at veldetia.gg if you need to deactivate an old PC.",
        ActivationOutcome.TrialExpired => "Your WelriTia trial has ended. Everything WelriTia saved is still here.",
        ActivationOutcome.SubscriptionExpired => "Your WelriTia subscription is no longer active. Everything WelriTia saved is still here.",
        ActivationOutcome.RateLimited => "Too many attempts just now. Wait a minute and try again.",
        ActivationOutcome.ServiceUnavailable => "Couldn't reach veldetia.gg just now. Try again in a moment.",
        ActivationOutcome.NetworkFailure => "Couldn't reach veldetia.gg. Check your connection and try again.",
        _ => "Something went wrong activating WelriTia. Try again in a moment."
    };
}
