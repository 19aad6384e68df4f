/*
 * Immutable record for one cue, compared by value; its id may be null.
 */
namespace Beacon.Core;

public sealed record CompanionCueSnapshot(
    System.Guid? Id,
    string Title,
    string Message,
    string Category);
