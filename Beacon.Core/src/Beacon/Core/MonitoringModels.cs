/*
 * Plain records for one timestamped system reading and one per-process reading, with sizes in
 * gigabytes and megabytes.
 */
namespace Beacon.Core;

public sealed record SystemSnapshot(
    string CpuName,
    double CpuUsagePercent,
    double InstalledMemoryGb,
    double MemoryUsedGb,
    double StorageFreeGb,
    double StorageTotalGb,
    DateTimeOffset CapturedAt);

public sealed record ProcessSnapshot(
    int Id,
    string Name,
    double CpuPercent,
    double MemoryMb,
    bool IsKnownCreatorApp);
