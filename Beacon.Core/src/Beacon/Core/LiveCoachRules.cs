/*
 * Turns three community counts into creator cues, adding one keyed cue for each count that reaches
 * its LiveCoachThresholds value. The checks are independent, so zero to three cues come back in a
 * fixed order. The checks include equality, so 5 newcomers against a threshold of 5 yields the
 * new-crowd cue.
 */
namespace Beacon.Core;

public static class LiveCoachRules
{
    public static IReadOnlyList<(string Key, string Title, string Body, CreatorCueCategory Category)> Evaluate(
        LiveCoachThresholds thresholds,
        int recentNewcomers,
        int activeRegulars,
        int newcomerReturns)
    {
        var cues = new List<(string, string, string, CreatorCueCategory)>();
        if (recentNewcomers >= thresholds.NewCrowd)
            cues.Add(("new-crowd", "New crowd arriving", $"{recentNewcomers} newcomers became active in the last 5 minutes.", CreatorCueCategory.CommunityActivity));
        if (activeRegulars >= thresholds.FamiliarRoom)
            cues.Add(("familiar-room", "Familiar room tonight", $"{activeRegulars} regulars have been active.", CreatorCueCategory.CommunityActivity));
        if (newcomerReturns >= thresholds.StrongComeback)
            cues.Add(("strong-comeback", "Strong comeback night", $"{newcomerReturns} previous newcomers returned tonight.", CreatorCueCategory.CommunityActivity));
        return cues;
    }
}
