using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZalraRia.Beacon.Secrets;

namespace ZalraRia.Beacon.Runtime;

/// <summary>
/// Password-store work whose outcome comes back on the main thread: Run starts it and Tick hands
/// each finished result to its callback. A disposed handle cancels its work and never calls back.
/// </summary>
public static class BeaconSecretActions
{
    private static readonly List<Operation> running = new List<Operation>();

    private abstract class Operation : IDisposable
    {
        internal readonly CancellationTokenSource Cancel = new CancellationTokenSource();
        internal abstract bool Done { get; }
        internal abstract void Finish();

        // Only a handle still waiting is cancelled; one already handed to Tick has nothing left.
        public void Dispose() { if (running.Remove(this)) Cancel.Cancel(); }
    }

    private sealed class Operation<T> : Operation
    {
        private readonly Action<T> onResult;
        private readonly Action onFailure;
        internal Task<T> Work;
        internal Operation(Action<T> onResult, Action onFailure) { this.onResult = onResult; this.onFailure = onFailure; }
        internal override bool Done => Work.IsCompleted;

        internal override void Finish()
        {
            if (Work.Status == TaskStatus.RanToCompletion) { onResult(Work.Result); return; }
            // Observed here so a faulted store does not surface later as an unobserved exception.
            _ = Work.Exception;
            onFailure();
        }
    }

    public static IDisposable Run<T>(Func<CancellationToken, Task<T>> action, Action<T> onResult, Action onFailure)
    {
        Operation<T> operation = new Operation<T>(onResult, onFailure);
        // A throw while starting (a rejected reference, say) is a failure reported from Tick too,
        // so no callback ever runs inside Run.
        try { operation.Work = action(operation.Cancel.Token); }
        catch (Exception e) { operation.Work = Task.FromException<T>(e); }
        running.Add(operation);
        return operation;
    }

    // Synchronous stores are not thread safe and the frame reads them, so they run here on the
    // main thread; only an async store's own work leaves it.
    public static Task<bool> Store(string reference, string secret, CancellationToken cancel)
        => BeaconSecrets.Store is IAsyncSecretStore store ? store.StoreAsync(reference, secret, cancel)
            : Task.FromResult(BeaconSecrets.Store.Store(reference, secret));

    public static Task<bool> Forget(string reference, CancellationToken cancel)
        => BeaconSecrets.Store is IAsyncSecretStore store ? store.ForgetAsync(reference, cancel)
            : Task.FromResult(BeaconSecrets.Store.Forget(reference));

    public static Task<int> ForgetAll(CancellationToken cancel)
        => BeaconSecrets.Store is IAsyncSecretStore store ? store.ForgetAllAsync(cancel)
            : Task.FromResult(BeaconSecrets.Store.ForgetAll());

    // A synchronous store answers Contains from what it holds, so there is nothing to reload.
    public static Task<bool> Refresh(CancellationToken cancel)
        => BeaconSecrets.Store is IAsyncSecretStore store ? store.RefreshAsync(cancel) : Task.FromResult(true);

    public static void Tick()
    {
        // A copy, since callbacks start and dispose operations.
        foreach (Operation operation in running.ToArray())
        {
            // An operation disposed by an earlier callback of this pass is already out of the list.
            if (!operation.Done || !running.Remove(operation)) continue;
            try { operation.Finish(); }
            catch (Exception e) { Plugin.Log?.Warning("Beacon password action: " + e.GetType().Name); }
        }
    }

    public static void Reset()
    {
        foreach (Operation operation in running.ToArray()) operation.Dispose();
    }
}
