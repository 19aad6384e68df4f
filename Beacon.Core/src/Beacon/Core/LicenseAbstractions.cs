/*
 * Contracts for license activation: the outcomes of an attempt, the enforcement mode, and the
 * services activation relies on. These are a clock, a live-session check, a store for the
 * entitlement, an install fingerprint and the remote license API. ActivateAsync takes a license
 * key and a fingerprint string, the same type GetFingerprintAsync returns.
 */
namespace Beacon.Core;

public enum ActivationOutcome { Activated, Malformed, InvalidLicense, WrongProduct, UnknownProduct, Revoked, DeviceMismatch, DeviceLimit, TrialExpired, SubscriptionExpired, RateLimited, ServiceUnavailable, NetworkFailure, BadResponse }
public enum EnforcementMode { Enforced, DevelopmentBypass, Misconfigured }
/// <summary>
/// Supplies the current time through an interface, so tests can fix it.
/// </summary>
public interface IClock { DateTimeOffset UtcNow { get; } }
public interface ILiveSessionGate { bool IsLive { get; } }
/// <summary>
/// A null load means no entitlement is stored on this install.
/// </summary>
public interface IEntitlementStore { Task<StoredEntitlement?> LoadAsync(CancellationToken cancellationToken = default); Task SaveAsync(StoredEntitlement entitlement, CancellationToken cancellationToken = default); Task ClearAsync(CancellationToken cancellationToken = default); }
public interface IInstallIdentity { Task<string> GetFingerprintAsync(CancellationToken cancellationToken = default); }
public interface ILicenseApi { Task<ActivationResult> ActivateAsync(string licenseKey, string fingerprint, CancellationToken cancellationToken = default); }
