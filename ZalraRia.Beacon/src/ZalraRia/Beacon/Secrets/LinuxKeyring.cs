/*
 * Keeps passwords in the Linux keyring through LibSecretNative. After a native call fails with a
 * load or keyring error or runs past its deadline, it switches to a fallback store: the in-memory
 * session store or the disabled store, as chosen by SetFallback. Each async method goes through
 * Run, which runs one operation at a time behind a one-slot semaphore on a worker thread, gives
 * each native call five seconds, and turns cancellation, disposal or a fallback change into that
 * method's canceled result. Locking on the references set guards the reference cache, the fallback
 * choice, its revision and the fallback stores.
 */
namespace ZalraRia.Beacon.Secrets;

public sealed class LinuxKeyringStore : IAsyncSecretStore, IDisposable
{
    /// <summary>
    /// Fallback used under SessionOnly; Dispose wipes it.
    /// </summary>
    private readonly ISecretStore session = MemorySecretStore.SessionOnly();
    private readonly ISecretStore disabled = new DisabledSecretStore();
    /// <summary>
    /// Lets one Run operation at a time reach the keyring or the fallback.
    /// </summary>
    private readonly SemaphoreSlim gate = new(1);
    /// <summary>
    /// Cancelled by Dispose, so queued and running operations see cancellation through their linked
    /// tokens.
    /// </summary>
    private readonly CancellationTokenSource lifetime = new();

    /// <summary>
    /// Cache of references held in the keyring, replaced by RefreshAsync and updated by successful
    /// async stores and forgets; it is also the lock object for all shared state.
    /// </summary>
    private readonly HashSet<string> references = new(StringComparer.Ordinal);
    private LinuxFallback selectedFallback;
    /// <summary>
    /// Bumped on each real fallback change; Run compares it with the value it captured and drops
    /// fallback work begun under the old policy.
    /// </summary>
    private long fallbackRevision;
    /// <summary>
    /// Set after a native failure and never cleared in this class, so every later operation uses
    /// the fallback.
    /// </summary>
    private volatile bool unavailable;
    private volatile bool disposed;

    /// <summary>
    /// SetFallback runs here, so an invalid policy throws from the constructor.
    /// </summary>
    public LinuxKeyringStore(LinuxFallback selectedFallback) =>
        SetFallback(selectedFallback);

    /// <summary>
    /// Reports the keyring until degraded mode begins, then whatever the current fallback reports,
    /// such as SessionOnly under the session policy.
    /// </summary>
    public SecretBackend Backend
    {
        get
        {
            lock (references)
            {
                return unavailable ? FallbackStore.Backend : SecretBackend.LinuxKeyring;
            }
        }
    }

    public SecretAvailability Availability
    {
        get
        {
            lock (references)
            {
                return unavailable ? FallbackStore.Availability : SecretAvailability.Available;
            }
        }
    }

    /// <summary>
    /// Callers read this under the references lock; a fallback change applies from the next
    /// operation that reads it.
    /// </summary>
    private ISecretStore FallbackStore =>
        selectedFallback == LinuxFallback.Disabled ? disabled : session;

    public long FallbackRevision
    {
        get
        {
            lock (references)
            {
                return fallbackRevision;
            }
        }
    }

    /// <summary>
    /// Only SessionOnly and Disabled are accepted. Setting the current policy again, or any policy
    /// after Dispose, changes nothing and leaves the revision alone.
    /// </summary>
    public void SetFallback(LinuxFallback policy)
    {
        if (policy != LinuxFallback.SessionOnly && policy != LinuxFallback.Disabled)
        {
            throw new ArgumentOutOfRangeException(nameof(policy));
        }

        lock (references)
        {
            if (disposed || selectedFallback == policy)
            {
                return;
            }

            selectedFallback = policy;
            fallbackRevision++;
        }
    }

    /// <summary>
    /// A changed fallback starts a new generation. A read may use the
    /// keyring again only before degraded mode is entered.
    /// </summary>
    public bool IsReadCurrent(long revision)
    {
        // While the keyring works, every revision is current. In degraded mode, only a read taken
        // under the present revision with the session policy counts: a read at revision 3 goes
        // stale after a switch to Disabled and back, which bumps the revision to 5.
        lock (references)
        {
            return !disposed
                && (!unavailable
                    || (selectedFallback == LinuxFallback.SessionOnly
                        && fallbackRevision == revision));
        }
    }

    public SecretFailure LastFailure { get; private set; }

    /// <summary>
    /// Answers from the cached references, so it reflects the last refresh or async change rather
    /// than querying the keyring; in degraded mode it asks the fallback.
    /// </summary>
    public bool Contains(string reference)
    {
        if (!SecretReference.IsValid(reference) || disposed)
        {
            return false;
        }

        lock (references)
        {
            return unavailable ? FallbackStore.Contains(reference) : references.Contains(reference);
        }
    }

    public bool Store(string reference, string secret)
    {
        SecretReference.Require(reference, secret);
        return false;
    }

    public bool TryRead(string reference, out string secret)
    {
        SecretReference.Require(reference);
        secret = "";
        return false;
    }

    public bool Forget(string reference)
    {
        SecretReference.Require(reference);
        return false;
    }

    public int ForgetAll() => 0;

    /// <summary>
    /// Replaces the whole cache with the keyring's current list. A cancel or disposal after the
    /// native call leaves the old cache in place. In degraded mode it returns false without
    /// touching the fallback.
    /// </summary>
    public Task<bool> RefreshAsync(CancellationToken cancellation = default) =>
        Run(token =>
        {
            var current = LibSecretNative.References(token);
            lock (references)
            {
                if (disposed || token.IsCancellationRequested)
                {
                    return false;
                }

                references.Clear();
                references.UnionWith(current);
            }

            return true;
        }, onUnavailable: () => false, canceled: false, cancellation);

    public Task<bool> StoreAsync(
        string reference,
        string secret,
        CancellationToken cancellation = default)
    {
        SecretReference.Require(reference, secret);
        // Checked before any work is queued, so a secret containing NUL throws to the caller
        // instead of reaching the native call.
        if (secret.IndexOf('\0') >= 0)
        {
            throw new ArgumentException(
                "A password cannot contain a NUL character.",
                nameof(secret));
        }

        return Run(token =>
        {
            var ok = LibSecretNative.Store(reference, secret, token);
            if (ok)
            {
                lock (references)
                {
                    // A store that succeeds natively but finishes after cancellation or Dispose
                    // returns false and is not cached.
                    if (disposed || token.IsCancellationRequested)
                    {
                        return false;
                    }

                    references.Add(reference);
                }
            }

            return ok;
        }, () =>
        {
            lock (references)
            {
                // In degraded mode the secret goes to the fallback: held in memory under
                // SessionOnly, refused under Disabled.
                return FallbackStore.Store(reference, secret);
            }
        }, canceled: false, cancellation);
    }

    public Task<SecretReadResult> ReadAsync(
        string reference,
        CancellationToken cancellation = default)
    {
        SecretReference.Require(reference);
        // The canceled value is default, so a canceled or superseded read has Found false.
        return Run(
            token => LibSecretNative.Read(reference, token),
            () =>
            {
                lock (references)
                {
                    return FallbackStore.TryRead(reference, out var session)
                        ? new(true, session)
                        : default;
                }
            },
            canceled: default,
            cancellation);
    }

    public Task<bool> ForgetAsync(string reference, CancellationToken cancellation = default)
    {
        SecretReference.Require(reference);
        return Run(token =>
        {
            var ok = LibSecretNative.Forget(reference, token);
            if (ok)
            {
                lock (references)
                {
                    references.Remove(reference);
                }
            }

            return ok;
        }, () =>
        {
            lock (references)
            {
                return FallbackStore.Forget(reference);
            }
        }, canceled: false, cancellation);
    }

    public Task<int> ForgetAllAsync(CancellationToken cancellation = default) =>
        Run(token =>
        {
            // Lists the keyring itself rather than the cache, and counts only references the
            // native forget removed.
            var current = LibSecretNative.References(token);
            var removed = 0;
            foreach (var reference in current)
            {
                if (LibSecretNative.Forget(reference, token))
                {
                    removed++;
                    lock (references)
                    {
                        references.Remove(reference);
                    }
                }
            }

            return removed;
        }, () =>
        {
            lock (references)
            {
                return FallbackStore.ForgetAll();
            }
        }, canceled: 0, cancellation);

    /// <summary>
    /// Shared pipeline for the async methods: operation runs against the keyring, onUnavailable
    /// against the fallback, and canceled is returned when the caller cancels, the store is
    /// disposed, or the fallback changed mid-flight.
    /// </summary>
    private Task<T> Run<T>(
        Func<CancellationToken, T> operation,
        Func<T> onUnavailable,
        T canceled,
        CancellationToken cancellation)
    {
        // The revision is captured before queueing so that a fallback change while waiting is
        // caught later; an already canceled call or a disposed store returns without starting a
        // task.
        long revision;
        lock (references)
        {
            if (disposed || cancellation.IsCancellationRequested)
            {
                return Task.FromResult(canceled);
            }

            revision = fallbackRevision;
        }

        return Task.Run(async () =>
        {
            // Linking with lifetime lets Dispose end a wait on the gate, as the caller's token
            // can.
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(
                cancellation,
                lifetime.Token);

            var acquired = false;
            try
            {
                await gate.WaitAsync(linked.Token).ConfigureAwait(false);
                acquired = true;

                // Checked again after the wait, since Dispose or cancellation may have come while
                // queued.
                if (disposed || linked.IsCancellationRequested)
                {
                    return canceled;
                }

                // Degraded mode skips the native call; the fallback runs only if the policy is
                // unchanged since the call began.
                if (unavailable)
                {
                    lock (references)
                    {
                        return disposed
                            || linked.IsCancellationRequested
                            || revision != fallbackRevision
                                ? canceled
                                : onUnavailable();
                    }
                }

                // A separate five-second deadline lets a timeout be told apart from the caller's
                // cancellation in the catch below.
                using var deadline = CancellationTokenSource.CreateLinkedTokenSource(linked.Token);
                deadline.CancelAfter(TimeSpan.FromSeconds(5));
                try
                {
                    var result = operation(deadline.Token);
                    if (disposed || linked.IsCancellationRequested)
                    {
                        return canceled;
                    }

                    // A successful native call clears any recorded failure.
                    LastFailure = SecretFailure.None;
                    return result;
                }
                catch (Exception exception) when (
                    exception is DllNotFoundException
                        or EntryPointNotFoundException
                        or BadImageFormatException
                        or KeyringUnavailableException
                        or OperationCanceledException)
                {
                    // Only the caller or Dispose cancels linked, and then the exception counts as
                    // cancellation. Otherwise a load error, keyring error or expired deadline
                    // leads into degraded mode.
                    if (linked.IsCancellationRequested)
                    {
                        return canceled;
                    }

                    // From here on, every operation uses the fallback, and the current one is
                    // carried out there so the caller still gets a result.
                    unavailable = true;
                    LastFailure = SecretFailure.Unavailable;
                    lock (references)
                    {
                        return disposed || linked.IsCancellationRequested
                                || revision != fallbackRevision
                            ? canceled
                            : onUnavailable();
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Covers cancellation while waiting on the gate, before acquired is set.
                return canceled;
            }
            finally
            {
                // The gate is released only when it was taken, so a canceled wait does not free
                // another caller's slot.
                if (acquired)
                {
                    gate.Release();
                }
            }
        });
    }

    public void Dispose()
    {
        if (disposed)
        {
            return;
        }

        // The flag is set before cancelling, so operations woken by the cancel see it and return
        // their canceled result; the cache and session secrets are then wiped under the lock.
        disposed = true;
        lifetime.Cancel();
        lock (references)
        {
            references.Clear();
            session.ForgetAll();
        }
    }
}

/// <summary>
/// One of the exception types Run treats as the keyring being unavailable.
/// </summary>
internal sealed class KeyringUnavailableException : Exception
{
    public KeyringUnavailableException()
    {
    }
}
