/*
 * Checks a signed activation token in stages and returns either the decoded payload or the first
 * reason it was rejected. Verify splits the token into a fixed prefix and two base64url segments.
 * It checks an RSA-PSS signature over the raw payload bytes before reading any JSON. It then
 * builds an ActivationTokenPayload and applies version, entitlement, product and device rules in a
 * fixed order. TokenVerification carries the outcome, and HashFingerprint turns a fingerprint
 * string into lowercase SHA-256 hex.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Beacon.Core;

public sealed partial record ActivationTokenPayload(
    string ProductId,
    string LicenseId,
    string DeviceIdHash,
    string Plan,
    DateTimeOffset ActivatedAt,
    int SignatureVersion,
    DateTimeOffset? ExpiresAt = null,
    string? EntitlementType = null,
    string? EntitlementStatus = null,
    DateTimeOffset? CurrentPeriodEnd = null)
{
    /// <summary>
    /// Either field can mark a trial, compared ignoring case, so a payload with no entitlementType
    /// but plan "trial" still counts as one.
    /// </summary>
    public bool IsTrial => string.Equals(EntitlementType, "trial", StringComparison.OrdinalIgnoreCase)
        || string.Equals(Plan, "trial", StringComparison.OrdinalIgnoreCase);
    public bool IsSubscription => string.Equals(EntitlementType, "subscription", StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// Only expiresAt decides this; currentPeriodEnd plays no part.
    /// </summary>
    public bool IsTimeLimited => ExpiresAt is not null;
}

public sealed record TokenVerification(ActivationTokenPayload? Payload, TokenRejection Rejection)
{
    /// <summary>
    /// Rejected always builds a null payload, so None paired with a payload is the only valid
    /// combination.
    /// </summary>
    public bool IsValid => Rejection == TokenRejection.None && Payload is not null;

    public static TokenVerification Rejected(TokenRejection reason) => new(null, reason);
}

public sealed class ActivationTokenVerifier
{
    private readonly string _publicKeyPem;

    public ActivationTokenVerifier(string publicKeyPem)
    {
        _publicKeyPem = publicKeyPem;
    }

    /// <summary>
    /// A null, empty or whitespace key makes every Verify call return NoVerificationKey before the
    /// token is examined.
    /// </summary>
    public bool HasVerificationKey => !string.IsNullOrWhiteSpace(_publicKeyPem);

    public TokenVerification Verify(string token, string expectedDeviceIdHash)
    {
        if (!HasVerificationKey)
        {
            return TokenVerification.Rejected(TokenRejection.NoVerificationKey);
        }

        if (string.IsNullOrWhiteSpace(token))
        {
            return TokenVerification.Rejected(TokenRejection.Malformed);
        }

        // Example: a token with four dot-separated parts, or with no dots at all, fails this count
        // and is reported as Malformed.
        var parts = token.Split('.');
        if (parts.Length != 3)
        {
            return TokenVerification.Rejected(TokenRejection.Malformed);
        }

        // The prefix is compared ordinally, so a difference in letter case gives WrongPrefix
        // rather than Malformed.
        if (!string.Equals(parts[0], "TOWSACT1", StringComparison.Ordinal))
        {
            return TokenVerification.Rejected(TokenRejection.WrongPrefix);
        }

        byte[] payloadBytes;
        byte[] signatureBytes;
        // A bad segment in either decode throws FormatException, which maps to Malformed.
        try
        {
            payloadBytes = Base64UrlDecode(parts[1]);
            signatureBytes = Base64UrlDecode(parts[2]);
        }
        catch (FormatException)
        {
            return TokenVerification.Rejected(TokenRejection.Malformed);
        }

        // The signature covers the exact decoded bytes, and it is checked before parsing, so
        // unsigned content never reaches the JSON reader.
        if (!SignatureValid(payloadBytes, signatureBytes))
        {
            return TokenVerification.Rejected(TokenRejection.BadSignature);
        }

        ActivationTokenPayload payload;
        try
        {
            // A missing productId, licenseId, deviceIdHash or activatedAt, or a value of the wrong
            // JSON kind, throws here and is caught below as Malformed.
            using var document = JsonDocument.Parse(payloadBytes);
            var root = document.RootElement;
            DateTimeOffset? expiresAt = null;
            // expiresAt may be absent or JSON null. A present value that is not a parseable date
            // rejects the whole token instead of being ignored.
            if (root.TryGetProperty("expiresAt", out var expiresElement) && expiresElement.ValueKind != JsonValueKind.Null)
            {
                if (!DateTimeOffset.TryParse(expiresElement.GetString(), out var parsedExpires))
                {
                    return TokenVerification.Rejected(TokenRejection.Malformed);
                }

                expiresAt = parsedExpires;
            }

            DateTimeOffset? currentPeriodEnd = null;
            // Same rule as expiresAt: absent or null is allowed, unparseable is Malformed.
            if (root.TryGetProperty("currentPeriodEnd", out var periodElement) && periodElement.ValueKind != JsonValueKind.Null)
            {
                if (!DateTimeOffset.TryParse(periodElement.GetString(), out var parsedPeriodEnd))
                {
                    return TokenVerification.Rejected(TokenRejection.Malformed);
                }

                currentPeriodEnd = parsedPeriodEnd;
            }

            // A missing plan becomes empty, and a missing signatureVersion becomes 0, which the
            // version check then rejects. An unparseable activatedAt does not reject the token; it
            // falls back to DateTimeOffset.MinValue.
            payload = new ActivationTokenPayload(
                root.GetProperty("productId").GetString() ?? string.Empty,
                root.GetProperty("licenseId").GetString() ?? string.Empty,
                root.GetProperty("deviceIdHash").GetString() ?? string.Empty,
                root.TryGetProperty("plan", out var planElement) ? planElement.GetString() ?? string.Empty : string.Empty,
                DateTimeOffset.TryParse(root.GetProperty("activatedAt").GetString(), out var activatedAt) ? activatedAt : DateTimeOffset.MinValue,
                root.TryGetProperty("signatureVersion", out var versionElement) ? versionElement.GetInt32() : 0,
                expiresAt,
                root.TryGetProperty("entitlementType", out var typeElement) ? typeElement.GetString() : null,
                root.TryGetProperty("entitlementStatus", out var statusElement) ? statusElement.GetString() : null,
                currentPeriodEnd);
        }
        catch (Exception)
        {
            return TokenVerification.Rejected(TokenRejection.Malformed);
        }

        // Only signature versions 1 and 2 are accepted.
        if (payload.SignatureVersion != 1 && payload.SignatureVersion != 2)
        {
            return TokenVerification.Rejected(TokenRejection.UnsupportedVersion);
        }

        // A version-1 payload can never legitimately carry time-limited or
        // trial fields.
        if (payload.SignatureVersion == 1 && (payload.IsTimeLimited || payload.IsTrial))
        {
            return TokenVerification.Rejected(TokenRejection.UnsupportedVersion);
        }

        // A trial must carry expiresAt, so a version-2 trial without it is Malformed.
        if (payload.IsTrial && !payload.IsTimeLimited)
        {
            return TokenVerification.Rejected(TokenRejection.Malformed);
        }

        // A present-but-unrecognised entitlementType/entitlementStatus means this
        // client doesn't understand what it was handed - reject rather than guess.
        // An absent value is allowed.
        if (!string.IsNullOrEmpty(payload.EntitlementType)
            && payload.EntitlementType is not ("lifetime" or "trial" or "subscription" or "affiliate"))
        {
            return TokenVerification.Rejected(TokenRejection.Malformed);
        }

        if (!string.IsNullOrEmpty(payload.EntitlementStatus)
            && payload.EntitlementStatus is not ("active" or "past_due" or "cancelled_at_period_end"))
        {
            return TokenVerification.Rejected(TokenRejection.Malformed);
        }

        // Subscription and affiliate tokens must be time-limited.
        if ((payload.IsSubscription || string.Equals(payload.EntitlementType, "affiliate", StringComparison.OrdinalIgnoreCase))
            && !payload.IsTimeLimited)
        {
            return TokenVerification.Rejected(TokenRejection.Malformed);
        }

        // Product and device are checked last. A token for another product on another device
        // therefore reports WrongProduct, not WrongDevice.
        if (!string.Equals(payload.ProductId, "welritia", StringComparison.Ordinal))
        {
            return TokenVerification.Rejected(TokenRejection.WrongProduct);
        }

        // Binding is the whole point: without this a token could be lifted off
        // one machine and replayed on any other.
        if (!string.Equals(payload.DeviceIdHash, expectedDeviceIdHash, StringComparison.OrdinalIgnoreCase))
        {
            return TokenVerification.Rejected(TokenRejection.WrongDevice);
        }

        return new TokenVerification(payload, TokenRejection.None);
    }

    /// <summary>
    /// A bad PEM or any failure during verification returns false, so Verify reports BadSignature
    /// instead of throwing.
    /// </summary>
    private bool SignatureValid(byte[] payloadBytes, byte[] signature)
    {
        try
        {
            using var rsa = RSA.Create();
            // RSASSA-PSS with SHA-256.
            rsa.ImportFromPem(_publicKeyPem);
            return rsa.VerifyData(payloadBytes, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pss);
        }
        catch (CryptographicException)
        {
            return false;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    private static byte[] Base64UrlDecode(string value)
    {
        // Maps the URL-safe alphabet back to standard base64 before decoding.
        var padded = value.Replace('-', '+').Replace('_', '/');
        // Padding is restored from the length mod 4. Example: a 22-character segment leaves
        // remainder 2 and gets "==". A remainder of 1 cannot come from valid base64, so it throws
        // FormatException, which Verify treats as Malformed.
        var padding = (padded.Length % 4) switch
        {
            2 => "==",
            3 => "=",
            0 => string.Empty,
            _ => throw new FormatException("bad base64url")
        };
        return Convert.FromBase64String(padded + padding);
    }

    public static string HashFingerprint(string fingerprint)
    {
        // The fingerprint's UTF-8 bytes are hashed and written as 64 lowercase hex characters.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(fingerprint))).ToLowerInvariant();
    }
}
