/*
 * Filters a viewer's memories down to shareable ones: active, unarchived, unexpired, outside
 * suppressed categories, and classified Normal in both summary and details.
 */
namespace Beacon.Core;

using System.Collections.Generic;
using System.Linq;

public static class MemoryVisibility
{
    /// <summary>
    /// Parses the comma-separated setting case-insensitively, dropping empty entries and
    /// unrecognized names instead of throwing.
    /// </summary>
    public static HashSet<MemoryCategory> SuppressedCategories(ViewerProfile viewer)
        => viewer.SuppressedMemoryCategories.Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(x => Enum.TryParse<MemoryCategory>(x, true, out var c) ? c : (MemoryCategory?)null)
            .Where(x => x.HasValue).Select(x => x!.Value).ToHashSet();
    public static IEnumerable<ViewerMemory> Shareable(ViewerProfile viewer, DateTimeOffset now) => Shareable(viewer.Memories, SuppressedCategories(viewer), now);
    /// <summary>
    /// Expiry is exclusive, so a memory expiring exactly at now is hidden; null Details is
    /// classified as empty text.
    /// </summary>
    public static IEnumerable<ViewerMemory> Shareable(IEnumerable<ViewerMemory> memories, IReadOnlySet<MemoryCategory> suppressed, DateTimeOffset now) => memories.Where(x =>
        x.LifecycleState == MemoryLifecycleState.Active && !x.IsArchived &&
        (x.ExpiresAt is null || x.ExpiresAt.Value > now) && !suppressed.Contains(x.Category) &&
        MemoryPrivacyClassifier.Classify(x.Summary) == SensitivityLevel.Normal &&
        MemoryPrivacyClassifier.Classify(x.Details ?? string.Empty) == SensitivityLevel.Normal);
}
