/*
 * Maps sensitivity to cue thresholds; High lowers them so cues fire sooner, and any value besides
 * Low or High gets (5, 4, 3).
 */
namespace Beacon.Core;

public sealed record LiveCoachThresholds(int NewCrowd, int FamiliarRoom, int StrongComeback)
{
    public static LiveCoachThresholds For(LiveCoachSensitivity sensitivity) => sensitivity switch
    {
        LiveCoachSensitivity.Low => new LiveCoachThresholds(8, 7, 5),
        LiveCoachSensitivity.High => new LiveCoachThresholds(3, 2, 2),
        _ => new LiveCoachThresholds(5, 4, 3)
    };
}
