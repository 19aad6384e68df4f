/*
 * Defines the secret store contracts. ISecretStore covers the synchronous memory and disabled
 * stores. IAsyncSecretStore adds cancellable operations that run off the caller's thread, as
 * LinuxKeyringStore implements them.
 */
namespace ZalraRia.Beacon.Secrets;

public interface ISecretStore
{
    SecretBackend Backend { get; }
    SecretAvailability Availability { get; }
    SecretFailure LastFailure { get; }

    /// <summary>
    /// Returns whether the secret was kept; each store in this document's Store validates the
    /// reference and secret first and throws when either is invalid.
    /// </summary>
    bool Store(string reference, string secret);

    bool TryRead(string reference, out string secret);

    bool Forget(string reference);

    int ForgetAll();

    bool Contains(string reference);
}

public interface IAsyncSecretStore : ISecretStore, IDisposable
{
    Task<bool> RefreshAsync(CancellationToken cancellation = default);

    Task<bool> StoreAsync(
        string reference,
        string secret,
        CancellationToken cancellation = default);

    Task<SecretReadResult> ReadAsync(
        string reference,
        CancellationToken cancellation = default);

    Task<bool> ForgetAsync(string reference, CancellationToken cancellation = default);

    Task<int> ForgetAllAsync(CancellationToken cancellation = default);
}

/// <summary>
/// Found tells a real value from a miss; the default value has Found false.
/// </summary>
public readonly record struct SecretReadResult(bool Found, string Value);
