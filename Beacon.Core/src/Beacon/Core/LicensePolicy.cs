namespace Beacon.Core;

public sealed record LicenseStatus(
    LicenseState State,
    string? Message = null,
    DateTimeOffset? MustValidateBy = null,
    bool IsTrial = false,
    DateTimeOffset? ExpiresAt = null,
    string? EntitlementType = null,
    string? Plan = null)
{
    /// <summary>The software may be used. A grace state still allows use.</summary>
    public bool AllowsUse => State is LicenseState.Active or LicenseState.OfflineWarning;

    /// <summary>A non-blocking nag should be shown (e.g. can't phone home lately).</summary>
    public bool ShouldWarn => State == LicenseState.OfflineWarning;
}

public static class LicensePolicy
{
    public const string TrialEndedMessage =
        "Your WelriTia trial has ended. Your memories, your people and everything else WelriTia saved are still here on this PC. Enter a WelriTia license key to carry on where you left off.";

    // Generic copy for a finite (lifetime or bundled) entitlement that has run
    // out. Subscriptions get their own wording elsewhere.
    public const string EntitlementEndedMessage =
        "This WelriTia license has reached its end date. Everything WelriTia saved is still here on this PC. Enter a WelriTia license key to carry on.";

    public const string SubscriptionEndedMessage =
        "Your WelriTia subscription is no longer active. Your memories, people, community history and settings are still here on this PC. Renew at welritia.example to carry on where you left off.";

    /// <summary>
    /// Determine license state from the stored entitlement plus a fresh token verification.
    /// `now` is injected so behaviour is fully testable.
    /// </summary>
    public static LicenseStatus Evaluate(StoredEntitlement? entitlement, TokenVerification verification, DateTimeOffset now)
    {
        // A missing entitlement and a token that fails verification are treated the same, and no
        // message is set for either.
        if (entitlement is null || !verification.IsValid)
            return new LicenseStatus(LicenseState.NotActivated);

        var payload = verification.Payload;
        var isTrial = payload.IsTrial;
        var expiresAt = payload.ExpiresAt;

        // The end date itself counts as ended because the test is >=, and a payload with no end
        // date never reaches this block.
        if (expiresAt is { } expiry && now >= expiry)
        {
            // A trial payload is reported as TrialExpired even if it is also flagged as a
            // subscription, because this test runs first.
            if (isTrial)
                return new LicenseStatus(
                    LicenseState.TrialExpired,
                    TrialEndedMessage,
                    IsTrial: true,
                    ExpiresAt: expiry,
                    EntitlementType: payload.EntitlementType,
                    Plan: payload.Plan);
            if (payload.IsSubscription)
                return new LicenseStatus(
                    LicenseState.SubscriptionExpired,
                    SubscriptionEndedMessage,
                    ExpiresAt: expiry,
                    EntitlementType: payload.EntitlementType,
                    Plan: payload.Plan);
            // A non-subscription entitlement (lifetime / bundled) that has run
            // out gets "your license ended" copy. Subscriptions keep their own
            // wording above.
            return new LicenseStatus(
                LicenseState.Expired,
                EntitlementEndedMessage,
                ExpiresAt: expiry,
                EntitlementType: payload.EntitlementType,
                Plan: payload.Plan);
        }

        var sinceValidation = now - entitlement.LastValidatedAt;
        // This deadline is reported in every state below, so the UI can show it before the warning
        // begins.
        var mustValidateBy = entitlement.LastValidatedAt + WelriTiaLicensing.OfflineGrace;

        // Expiry is checked before offline time, so a trial or subscription whose end date has
        // passed reports its own ended state even when the device has also been offline too long.
        if (sinceValidation >= WelriTiaLicensing.OfflineGrace)
            // Hard block stays: >30 days without a check means we cannot confirm
            // the entitlement is still real, so the app stops working until the
            // device reconnects.
            return new LicenseStatus(
                LicenseState.Expired,
                "WelriTia hasn't been able to check your license for over 30 days. Connect to the internet to keep using it.",
                MustValidateBy: mustValidateBy,
                IsTrial: isTrial,
                ExpiresAt: expiresAt,
                EntitlementType: payload.EntitlementType,
                Plan: payload.Plan);

        // This check must stay after the hard block; if the two were swapped, every device past
        // the grace period would get only a warning.
        if (sinceValidation >= WelriTiaLicensing.OfflineWarningAfter)
            return new LicenseStatus(
                LicenseState.OfflineWarning,
                $"WelriTia hasn't been able to verify your license recently. Connect to the internet before {mustValidateBy.ToLocalTime():MMMM d} to keep using it.",
                MustValidateBy: mustValidateBy,
                IsTrial: isTrial,
                ExpiresAt: expiresAt,
                EntitlementType: payload.EntitlementType,
                Plan: payload.Plan);

        return new LicenseStatus(
            LicenseState.Active,
            MustValidateBy: mustValidateBy,
            IsTrial: isTrial,
            ExpiresAt: expiresAt,
            EntitlementType: payload.EntitlementType,
            Plan: payload.Plan);
    }

    /// <summary>Whole days remaining until expiry, rounded up. 0 when expired.</summary>
    public static int DaysRemaining(DateTimeOffset expiresAt, DateTimeOffset now)
    {
        var remaining = expiresAt - now;
        // The result is rounded up, so 1.2 days left gives 2, and 0.01 days gives 1. It returns 0
        // only once the end time has been reached.
        return remaining <= TimeSpan.Zero ? 0 : (int)Math.Ceiling(remaining.TotalDays);
    }

    /// <summary>Should the app attempt a background revalidation right now?</summary>
    public static bool ShouldRevalidate(StoredEntitlement entitlement, DateTimeOffset now)
        => now - entitlement.LastValidatedAt >= WelriTiaLicensing.RevalidateEvery;
}
