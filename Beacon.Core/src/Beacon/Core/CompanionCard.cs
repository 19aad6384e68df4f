/*
 * Immutable records for a companion card, a person reference and an ask result. The card's
 * positional members are set at construction, while its init-only extras stay null unless an
 * object initializer sets them.
 */
using System.Collections.Generic;

namespace Beacon.Core;

public sealed record CompanionCard(
    System.Guid? ViewerId,
    string Name,
    string Username,
    string Status,
    IReadOnlyList<CompanionBlock> Blocks)
{
    public IReadOnlyList<CompanionBlock>? SupportTotals { get; init; }

    public IReadOnlyList<CompanionBlock>? Memories { get; init; }

    public string? ViewerState { get; init; }

    public IReadOnlyList<CompanionHudPlatform>? Platforms { get; init; }

    public HudDockPresentation? Hud { get; init; }
}

/// <summary>
/// Unlike the card's viewer id, this one cannot be null, so every person reference carries a Guid.
/// </summary>
public sealed record CompanionPerson(
    System.Guid ViewerId,
    string Name,
    string Username);

public sealed record CompanionAskResult(
    string Summary,
    string Evidence,
    IReadOnlyList<CommunityAnswerPerson> People,
    IReadOnlyDictionary<string, string> Metrics);
