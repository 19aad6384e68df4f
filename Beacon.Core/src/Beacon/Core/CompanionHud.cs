/*
 * Two immutable records, each pairing a label with a flag or text.
 */
namespace Beacon.Core;

public sealed record CompanionHudPlatform(string Label, bool IsCurrentSource);

public sealed record CompanionBlock(string Label, string Text, bool Bold);
