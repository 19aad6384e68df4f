/*
 * Builds the event timeline for one LIVE session. It orders all sessions by start and then end to
 * find the ones before this session, and counts how many of those each viewer appeared in.
 * Viewers, saved memories, completed goals and coverage gaps that fall inside the session window
 * become dated events. Start and end markers are added, and the list is sorted by time and then by
 * event type, so events at the same instant keep a fixed order.
 */
namespace Beacon.Core;

public static class LiveTimelineBuilder
{
    public static LiveTimelineSession Build(
        LiveRecap session,
        IReadOnlyList<LiveRecap> allSessions,
        IReadOnlyDictionary<Guid, string> liveTypes,
        IReadOnlyList<ViewerMemory> memories,
        IReadOnlyList<CreatorCommunityGoal> goals)
    {
        var sortedSessions = allSessions.OrderBy(x => x.StartedAt).ThenBy(x => x.EndedAt).DistinctBy(x => x.SessionId).ToArray();
        var sessionIndex = Array.FindIndex(sortedSessions, x => x.SessionId == session.SessionId);
        // If the session is missing, FindIndex returns -1, and index 0 has nothing before it; both
        // cases leave the earlier-session list empty.
        var previousSessions = sessionIndex <= 0 ? [] : sortedSessions[..sessionIndex];
        // Viewer ids are made distinct inside each session first, so a count is the number of
        // earlier sessions a viewer appeared in. For example, a viewer seen in two earlier
        // sessions maps to 2.
        var priorCounts = previousSessions.SelectMany(x => x.People.Select(p => p.ViewerId).Distinct())
            .GroupBy(x => x).ToDictionary(x => x.Key, x => x.Count());
        var regulars = CommunityBuilder.BuildRegulars(previousSessions).Select(x => x.ViewerId).ToHashSet();
        var events = new List<LiveTimelineEvent> { new(LiveTimelineEventType.LiveStarted, session.StartedAt, "LIVE started", "") };
        if (liveTypes.TryGetValue(session.SessionId, out var liveType) && !string.IsNullOrWhiteSpace(liveType))
            events.Add(new(LiveTimelineEventType.LiveTypeApplied, session.StartedAt.AddTicks(1), liveType, "Game or LIVE type"));
        foreach (var person in session.People.DistinctBy(x => x.ViewerId))
        {
            var prior = priorCounts.GetValueOrDefault(person.ViewerId);
            // Both window bounds are inclusive, and the viewer must have no earlier session and no
            // recorded previous activity.
            var isNewcomer = prior == 0 && person.PreviousActivityAt is null && person.FirstActivityAt >= session.StartedAt && person.FirstActivityAt <= session.EndedAt;
            // Branch order picks one label per viewer: a 30-day absence outranks second-LIVE and
            // regular. A viewer matching no branch gets no event.
            if (isNewcomer)
                events.Add(new(LiveTimelineEventType.NewcomerActivity, person.ObservedAt, $"{person.DisplayName} became active", "New", person.ViewerId));
            else if (person.DaysSincePreviousActivity >= 30)
                events.Add(new(LiveTimelineEventType.LongAbsenceReturned, person.ObservedAt, $"{person.DisplayName} returned", $"First appearance in {person.DaysSincePreviousActivity} days", person.ViewerId));
            else if (prior == 1)
                events.Add(new(LiveTimelineEventType.SecondLiveReturned, person.ObservedAt, $"{person.DisplayName} came back", "Second LIVE", person.ViewerId));
            else if (regulars.Contains(person.ViewerId))
                events.Add(new(LiveTimelineEventType.RegularActivity, person.ObservedAt, $"{person.DisplayName} became active", $"Regular, LIVE #{prior + 1}", person.ViewerId));
            else if (person.PreviousActivityAt is not null)
                events.Add(new(LiveTimelineEventType.SecondLiveReturned, person.ObservedAt, $"{person.DisplayName} came back", "Seen before this LIVE", person.ViewerId));
        }
        var observedPeople = session.People.Select(x => x.ViewerId).ToHashSet();
        // Only viewers observed in this session whose memory was approved within the window,
        // bounds inclusive.
        foreach (var memory in memories.Where(x => observedPeople.Contains(x.ViewerProfileId) && x.ApprovedAt >= session.StartedAt && x.ApprovedAt <= session.EndedAt))
            events.Add(new(LiveTimelineEventType.MemorySaved, memory.ApprovedAt, $"Memory saved for {session.People.FirstOrDefault(x => x.ViewerId == memory.ViewerProfileId)?.DisplayName ?? "a viewer"}", "Saved memory", memory.ViewerProfileId));
        // A goal with a null CompletedAt fails both lifted comparisons, so the forced Value on the
        // next line only sees set times.
        foreach (var goal in goals.Where(x => x.CompletedAt >= session.StartedAt && x.CompletedAt <= session.EndedAt))
            events.Add(new(LiveTimelineEventType.GoalCompleted, goal.CompletedAt!.Value, "Community Goal completed", $"{CommunityGoalCalculator.Name(goal.Type)}: {goal.Target} / {goal.Target}", GoalId: goal.Id));
        foreach (var gap in session.CoverageGaps)
        {
            events.Add(new(LiveTimelineEventType.ConnectionInterrupted, gap.StartedAt, $"{gap.Platform} connection interrupted", "Coverage gap recorded"));
            // An open gap gets only its interrupted event.
            if (gap.EndedAt is { } restored) events.Add(new(LiveTimelineEventType.ConnectionRestored, restored, $"{gap.Platform} connection restored", "Same LIVE continued"));
        }
        events.Add(new(LiveTimelineEventType.LiveEnded, session.EndedAt, "LIVE ended", ""));
        // A session with no type entry is titled "Unlabeled LIVE".
        return new(session.SessionId, session.StartedAt, session.EndedAt, liveTypes.GetValueOrDefault(session.SessionId) ?? "Unlabeled LIVE",
            events.OrderBy(x => x.At).ThenBy(x => x.Type).ToArray());
    }
}
