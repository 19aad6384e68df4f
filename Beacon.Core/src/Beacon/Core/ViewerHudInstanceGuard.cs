/*
 * Atomic one-holder flag: TryAcquire sets it only if it is clear, and Release clears it for any
 * caller.
 */
namespace Beacon.Core;

public sealed class ViewerHudInstanceGuard
{
    private int _active;
    public bool TryAcquire() => Interlocked.CompareExchange(ref _active, 1, 0) == 0;
    public void Release() => Interlocked.Exchange(ref _active, 0);
    public bool IsActive => Volatile.Read(ref _active) == 1;
}
