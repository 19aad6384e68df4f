/*
 * Moves the legacy returning-viewer and new-viewer comment flags onto FirstCommentOfSession and
 * EveryNewCommenter, clearing each legacy flag and reporting whether anything changed.
 */
namespace Beacon.Core;

/// <summary>Migrates legacy suboptions into the orthogonal comment trigger.</summary>
public static class ViewerHudCommentTriggers
{
    /// <summary>
    /// New flags are only ever set to true, so calling this again after it returns true returns
    /// false.
    /// </summary>
    public static bool Normalize(ViewerHudSettings settings)
    {
        var changed = false;
        if (settings.ReturningViewerComment)
        {
            settings.FirstCommentOfSession = true;
            settings.ReturningViewerComment = false;
            changed = true;
        }
        if (settings.NewViewerComment)
        {
            settings.EveryNewCommenter = true;
            settings.NewViewerComment = false;
            changed = true;
        }
        return changed;
    }
}
