namespace Beacon.Core;

/// <summary>
/// Who a viewer is asking about, and what every surface says about them
/// because of that. Computed once, first, and read by the rest of the
/// pipeline rather than decided independently by each surface.
///
/// Everything downstream (title, suggestions, draft, recall) reads this.
/// </summary>
public sealed record ReferencedViewerFocus(
    ViewerProfile? Viewer,
    MemoryRecallAnswer? Recall,
    ViewerMatch? Ambiguity = null)
{
    /// <summary>
    /// Means no redirect and no ambiguity. The sender stays the subject.
    /// </summary>
    public static readonly ReferencedViewerFocus None = new(null, null);

    /// <summary>
    /// True only when one viewer was resolved. An ambiguous match leaves this false.
    /// </summary>
    public bool Redirects => Viewer is not null;
}

/// <summary>
/// Centres the whole pipeline on the referenced viewer the moment a chatter
/// names someone else, instead of deciding "show the sender" independently in
/// several places.
///
/// Everything downstream reads this one object, so the title, the suggested
/// messages and memory recall agree by construction.
/// </summary>
public static class ReferencedViewerFlow
{
    /// <summary>
    /// Only comments are examined. Ambiguous and unmatched mentions both leave recall unset, so
    /// recall is only queried for a single resolved target.
    /// </summary>
    public static ReferencedViewerFocus Resolve(
        ChatEvent chatEvent,
        ViewerProfile sender,
        IEnumerable<ViewerProfile> community,
        IMemoryRecallService recall)
    {
        if (chatEvent.Type != ChatEventType.Comment)
        {
            return ReferencedViewerFocus.None;
        }

        // The sender is passed in with the community, and the resolver decides how a sender who
        // names themselves is handled.
        var match = MentionedViewerResolver.Match(chatEvent.Message, community, sender);

        if (match.IsAmbiguous)
        {
            // Don't pick one and redirect the whole pipeline onto a guess:
            // surface the ambiguity so both candidates can be seen.
            return new ReferencedViewerFocus(null, null, match);
        }

        if (match.Viewer is not { } target)
        {
            return ReferencedViewerFocus.None;
        }

        // Recall is flagged as coming from a mention, so it can tell this apart from a sender
        // lookup.
        return new ReferencedViewerFocus(target, recall.Recall(target, chatEvent, subjectAlreadyResolved: true));
    }
}
