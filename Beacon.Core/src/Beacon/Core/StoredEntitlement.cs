namespace Beacon.Core;

public sealed class StoredEntitlement
{
    public string LicenseKey { get; set; } = string.Empty;
    public string LicenseId { get; set; } = string.Empty;

    /// <summary>
    /// RFC 7515-style: <c>{prefix}.{payload}.{signature}</c>, where payload and
    /// signature are each base64url without padding.
    /// </summary>
    public string Token { get; set; } = string.Empty;

    public DateTimeOffset ActivatedAt { get; set; }
    public DateTimeOffset LastValidatedAt { get; set; }

    /// <summary>
    /// Null when the last check did not end in a denial.
    /// </summary>
    public DateTimeOffset? DeniedAt { get; set; }
}
