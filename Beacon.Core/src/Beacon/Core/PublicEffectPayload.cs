using System.Text.Json;
using System.Text.Json.Serialization;

namespace Beacon.Core;

/// <summary>
/// Public-visibility-safe payload intended for downstream presentation layering.
/// The class is intentionally restrictive and retains only coarse-grained fields.
/// </summary>
public sealed record PublicEffectPayload(
    string? DisplayName = null,
    string? PublicEventType = null,
    string? GiftName = null,
    int? GiftAmount = null,
    string? PublicAppearanceMilestone = null)
{
    /// <summary>
    /// Holds all-null fields, so ToJson renders it as an empty JSON object.
    /// </summary>
    public static PublicEffectPayload Empty { get; } = new();

    /// <summary>
    /// Web defaults give camelCase property names. Null fields are left out, so only the details
    /// that were actually set appear in the output.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>
    /// Uses the shared options, so output is always camelCase with nulls omitted.
    /// </summary>
    public string ToJson() => JsonSerializer.Serialize(this, SerializerOptions);
}
