/*
 * Holds a duplicate-check disposition, an optional related memory id and a reason.
 */
namespace Beacon.Core;

public sealed record DuplicateDetectionResult(DuplicateDisposition Disposition, Guid? RelatedMemoryId = null, string Reason = "");
