namespace Beacon.Core;

public static class MemoryScheduling
{
    public readonly record struct Need(bool NeedsADate, string SourceExpression)
    {
        public static readonly Need No = new(false, string.Empty);
    }

    public static Need Of(ViewerMemory memory)
    {
        // A memory that is placed, has a temporal source, or is archived never asks for a date.
        if (memory.Occurrence is not null || memory.TemporalSource != MemoryTemporalSource.None || memory.IsArchived)
            return Need.No;
        if (!string.IsNullOrEmpty(memory.UnresolvedTemporalExpression))
            return new Need(true, memory.UnresolvedTemporalExpression);
        // Upcoming events with no expression still need a date, with an empty source expression.
        return memory.Category == MemoryCategory.UpcomingEvents
            ? new Need(true, string.Empty)
            : Need.No;
    }
}
