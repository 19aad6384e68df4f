/*
 * Holds one creator account: a fresh Guid id, a display name, an optional platform account id, a
 * platform that defaults to Local, a kind, a creation time and the list of viewers.
 */
namespace Beacon.Core;

public sealed class CreatorAccount
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string DisplayName { get; set; } = "Creator";
    public string? StablePlatformAccountId { get; set; }
    public Platform Platform { get; set; } = Platform.Local;
    public CreatorAccountKind Kind { get; set; }
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
    public List<ViewerProfile> Viewers { get; set; } = new();
}
