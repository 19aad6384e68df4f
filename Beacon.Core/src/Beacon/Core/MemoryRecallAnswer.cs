/*
 * Records returned by MemoryRecall.Answer: the chosen memory's id and text, the trimmed question
 * and topic, plus tied supporting memories.
 */
namespace Beacon.Core;
using System;
using System.Collections.Generic;

public sealed record MemoryRecallAnswer(
   Guid ViewerProfileId,
   Guid MemoryId,
   string Question,
   string Topic,
   string Answer,
   string AskedBy = "")
{
   public IReadOnlyList<MemoryRecallSupport> Supporting { get; init; } =
   Array.Empty<MemoryRecallSupport>();

   public string Provenance => "Saved memory";
}

public sealed record MemoryRecallSupport(
   Guid MemoryId,
   string Answer);
