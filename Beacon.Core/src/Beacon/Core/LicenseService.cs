namespace Beacon.Core;

/// <summary>
/// Reports that it is never live.
/// </summary>
public sealed class NeverLiveGate : ILiveSessionGate
{
    /// <summary>
    /// Always false, so a service built with this gate never defers a denial or extends use for a
    /// live session.
    /// </summary>
    public bool IsLive => false;

    public static NeverLiveGate Instance { get; } = new();
}

/// <summary>
/// Owns the offline entitlement: load it, verify it, activate it, and revalidate
/// it when due.
/// </summary>
public sealed class LicenseService
{
    private ILicenseApi api;

    private IEntitlementStore store;

    private IInstallIdentity installIdentity;

    private ActivationTokenVerifier verifier;

    private IClock clock;

    private ILiveSessionGate liveGate;

    private StoredEntitlement? _entitlement;

    private LicenseStatus _status;

    private bool _loaded;

    /// <summary>
    /// The message shown when a loaded entitlement is found to have been denied.
    /// </summary>
    public const string DeferredDenialMessage =
        "This license is no longer active. Get in touch at licensing.example if that's unexpected.";

    public LicenseService(
        ILicenseApi api,
        IEntitlementStore store,
        IInstallIdentity installIdentity,
        ActivationTokenVerifier verifier,
        IClock clock,
        ILiveSessionGate liveGate)
    {
        this.api = api;
        this.store = store;
        this.installIdentity = installIdentity;
        this.verifier = verifier;
        this.clock = clock;
        this.liveGate = liveGate;
        _status = new LicenseStatus(LicenseState.NotActivated, null, null, false, null, null, null);
    }

    /// <summary>The current status. A snapshot, never a push event.</summary>
    public LicenseStatus Status => _status;

    /// <summary>Load whatever entitlement this user already has and evaluate it.</summary>
    /// <remarks>
    /// Offline first: no network call is made here, so a buyer with a perfectly
    /// good licence never waits on the server to use the app.
    /// </remarks>
    public async Task<LicenseStatus> InitializeAsync(CancellationToken cancellationToken = default)
    {
        // Set before the load, so a load that throws or is cancelled is not retried by
        // RevalidateIfDueAsync.
        _loaded = true;
        _entitlement = await SafeLoadAsync(cancellationToken);

        if (_entitlement is null)
        {
            return _status = new LicenseStatus(LicenseState.NotActivated, null, null, false, null, null, null);
        }

        // Decided on the local flag before any trust check below, so a recorded
        // denial is enforced even while the token still verifies.
        if (_entitlement.DeniedAt is not null)
        {
            // The denial is enforced here, on the next load after it was recorded while live.
            await store.ClearAsync(cancellationToken);
            _entitlement = null;
            return _status = new LicenseStatus(LicenseState.Denied, DeferredDenialMessage, null, false, null, null, null);
        }

        var fingerprint = await installIdentity.GetFingerprintAsync(cancellationToken);
        // The token is checked against the hash of this install's fingerprint, so an entitlement
        // copied from another install fails here.
        var verification = verifier.Verify(_entitlement.Token, ActivationTokenVerifier.HashFingerprint(fingerprint));

        if (!verification.IsValid)
        {
            // A token that has stopped verifying is cleared, not retried and never
            // treated as valid anyway.
            await store.ClearAsync(cancellationToken);
            _entitlement = null;
            return _status = new LicenseStatus(LicenseState.NotActivated, null, null, false, null, null, null);
        }

        return _status = LicensePolicy.Evaluate(_entitlement, verification, clock.UtcNow);
    }

    /// <summary>
    /// Redeem a licence key on this install. Requires a connection; the cached
    /// entitlement is left untouched on any failure.
    /// </summary>
    public async Task<ActivationResult> ActivateAsync(string licenseKey, CancellationToken cancellationToken = default)
    {
        // Checked before any network work, so a mistyped key never looks like an
        // outage: nothing remote is attempted for a key that cannot be right.
        if (!WelriTiaLicensing.LooksLikeLicenseKey(licenseKey))
        {
            return new ActivationResult(ActivationOutcome.Malformed, null);
        }

        var fingerprint = await installIdentity.GetFingerprintAsync(cancellationToken);
        // Normalised, so a key typed in lower case or with spaces around it reaches the server in
        // one form.
        var result = await api.ActivateAsync(WelriTiaLicensing.Normalise(licenseKey), fingerprint, cancellationToken);

        if (!result.Succeeded)
        {
            // An unsuccessful result goes back unchanged and the previous entitlement stays in
            // memory and in the store.
            return result;
        }

        // Verified before anything is persisted: a response without a valid token
        // must not be stored and counted as a success.
        var verification = verifier.Verify(result.Token, ActivationTokenVerifier.HashFingerprint(fingerprint));
        if (!verification.IsValid)
        {
            return new ActivationResult(ActivationOutcome.BadResponse, null);
        }

        var now = clock.UtcNow;
        _entitlement = new StoredEntitlement
        {
            Token = result.Token,
            LicenseKey = WelriTiaLicensing.Normalise(licenseKey),
            LicenseId = verification.Payload!.LicenseId,
            ActivatedAt = verification.Payload.ActivatedAt,
            LastValidatedAt = now,
        };

        // Saved before the status changes, so a failed save throws with the old status still in
        // place.
        await store.SaveAsync(_entitlement, cancellationToken);
        _status = LicensePolicy.Evaluate(_entitlement, verification, now);
        return result;
    }

    /// <summary>
    /// Revalidate the cached entitlement if it has gone stale. A no-op when nothing
    /// is due, which is the common case after InitializeAsync.
    /// </summary>
    /// <param name="licenseKey">
    /// The key to revalidate with. <b>A null key still triggers the remote check</b>
    /// and falls back to the key stored with the entitlement; it is not a way to say
    /// "no network call".
    /// </param>
    public async Task<LicenseStatus> RevalidateIfDueAsync(string? licenseKey = null, CancellationToken cancellationToken = default)
    {
        // Lets callers skip InitializeAsync; the load runs at most once per instance.
        if (!_loaded)
        {
            await InitializeAsync(cancellationToken);
        }

        if (_entitlement is null)
        {
            return _status;
        }

        // A status that does not allow use is always rechecked remotely, even inside the 24-hour
        // cadence.
        if (_status.AllowsUse && !LicensePolicy.ShouldRevalidate(_entitlement, clock.UtcNow))
        {
            return _status;
        }

        // A blank argument counts as absent, same as null.
        var key = string.IsNullOrWhiteSpace(licenseKey) ? _entitlement.LicenseKey : licenseKey;
        var fingerprint = await installIdentity.GetFingerprintAsync(cancellationToken);

        if (string.IsNullOrWhiteSpace(key))
        {
            // With no key anywhere, only the local token and grace decide.
            return Reevaluate(fingerprint);
        }

        var result = await api.ActivateAsync(WelriTiaLicensing.Normalise(key), fingerprint, cancellationToken);

        // While a session is live the denial is only recorded on the entitlement,
        // so the live session is not cut off and the next load enforces it;
        // otherwise the entitlement is cleared at once.
        if (result.IsAuthoritativeDenial)
        {
            if (liveGate.IsLive)
            {
                // The status is returned unchanged, so use goes on until the next InitializeAsync
                // clears it.
                _entitlement.DeniedAt = clock.UtcNow;
                await store.SaveAsync(_entitlement, cancellationToken);
                return _status;
            }

            await store.ClearAsync(cancellationToken);
            _entitlement = null;
            return _status = new LicenseStatus(LicenseState.Denied, result.Message, null, false, null, null, null);
        }

        // A fresh token is adopted only once it also verifies against the bundled key
        // and carries this exact fingerprint.
        if (result.Succeeded && verifier.Verify(result.Token, ActivationTokenVerifier.HashFingerprint(fingerprint)).IsValid)
        {
            // A successful response with an invalid token changes nothing and falls through to
            // grace.
            _entitlement.Token = result.Token;
            _entitlement.LastValidatedAt = clock.UtcNow;
            // A fresh valid token lifts any denial recorded while live.
            _entitlement.DeniedAt = null;
            await store.SaveAsync(_entitlement, cancellationToken);
        }

        // Unreachable, or the server declined to say: grace governs.
        return Reevaluate(fingerprint);
    }

    /// <summary>
    /// Evaluate the cached entitlement against the verifier without a network call.
    /// </summary>
    private LicenseStatus Reevaluate(string fingerprintHex)
    {
        // A null entitlement passes a null token, so the verifier and policy must accept null.
        var verification = verifier.Verify(_entitlement?.Token, ActivationTokenVerifier.HashFingerprint(fingerprintHex));
        return _status = LicensePolicy.Evaluate(_entitlement, verification, clock.UtcNow);
    }

    /// <summary>True while this install currently has the right to be conversational.</summary>
    /// <remarks>
    /// Also true while a session is live, so a live session is never cut off.
    /// </remarks>
    public bool AllowsUseNow() => _status.AllowsUse || liveGate.IsLive;

    private async Task<StoredEntitlement?> SafeLoadAsync(CancellationToken cancellationToken)
    {
        // A read failure is read as no entitlement, so it never prevents the app
        // opening.
        try
        {
            return await store.LoadAsync(cancellationToken);
        }
        catch (Exception)
        {
            // Any exception, including cancellation, is swallowed here.
            return null;
        }
    }
}
