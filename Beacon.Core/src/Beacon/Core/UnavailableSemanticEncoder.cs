namespace Beacon.Core;

/// <summary>
/// An encoder with no embedding model behind it: it never reports itself as
/// available and encodes nothing, so semantic retrieval stays switched off.
/// </summary>
public sealed class UnavailableSemanticEncoder : ISemanticEncoder
{
    /// <summary>
    /// Reports unavailable, so callers should check this before they encode anything.
    /// </summary>
    public bool IsAvailable => false;

    public float[]? Encode(string text) => null;
}
