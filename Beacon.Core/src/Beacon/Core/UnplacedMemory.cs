using System;

namespace Beacon.Core;

public sealed record UnplacedMemory(
    Guid MemoryId,
    Guid ViewerProfileId,
    string ViewerName,
    string Title,
    string Summary,
    string When,
    string SourceExpression = "",
    bool IsDated = false)
{
    /// <summary>
    /// The title is appended only when it has text; otherwise the label is the viewer name alone.
    /// </summary>
    public string Label => !string.IsNullOrWhiteSpace(Title) ? ViewerName + " — " + Title : ViewerName;

    public bool HasSourceExpression => !string.IsNullOrWhiteSpace(SourceExpression);
}
