/*
 * Holds the outcome of linking a source person into a target, with moved counts defaulting to
 * zero; only Linked counts as success.
 */
namespace Beacon.Core;

public sealed record LinkPeopleResult(
    LinkPeopleOutcome Outcome,
    Guid TargetPersonId,
    Guid SourcePersonId,
    int IdentitiesMoved = 0,
    int MemoriesMoved = 0,
    int SuggestionsMoved = 0,
    int RemindersMoved = 0,
    int NotesMoved = 0,
    int TagsMoved = 0,
    int TagsAlreadyHeld = 0,
    int ActivitiesMoved = 0,
    string? Message = null)
{
    public bool IsSuccess => Outcome == LinkPeopleOutcome.Linked;
}
