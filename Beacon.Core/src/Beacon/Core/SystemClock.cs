/*
 * Supplies the real current UTC time through IClock, shared as one static instance.
 */
namespace Beacon.Core;

public sealed class SystemClock : IClock
{
    public static SystemClock Instance { get; } = new();

    public DateTimeOffset UtcNow => DateTimeOffset.UtcNow;
}
