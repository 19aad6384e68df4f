namespace Beacon.Core;

/// <summary>
/// One message envelope after the parser has matched its method.
/// <para>
/// <see cref="EventName"/> is the name the event is routed by.
/// <see cref="Event"/> is null when the method is not decoded into a chat event.
/// </para>
/// </summary>
public sealed record EulerParsedMessage(
    string EventName,
    ChatEvent? Event,
    string? MessageType = null,
    string? CommonMethod = null);
