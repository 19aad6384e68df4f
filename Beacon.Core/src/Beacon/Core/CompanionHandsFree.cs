/*
 * Hands-free request and answer state, paired with an optional cue in the live features record;
 * every member may be null.
 */
namespace Beacon.Core;

public sealed record CompanionHandsFreeSnapshot(
    string? Request,
    string? Answer,
    string? Evidence,
    System.DateTimeOffset? UpdatedAt);

public sealed record CompanionLiveFeatures(
    CompanionCueSnapshot? Cue,
    CompanionHandsFreeSnapshot? HandsFree);
