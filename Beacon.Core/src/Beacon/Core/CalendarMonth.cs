using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Beacon.Core;

/// <summary>
/// One day on the shared past calendar, plus whatever this day happens to hold.
/// </summary>
///
/// <param name="Date">The day itself. Named for what it is rather than for the number printed.</param>
/// <param name="IsInMonth">
/// False for the days that only round the grid out.
/// </param>
/// <param name="IsToday">Whether this day is today.</param>
public sealed record CalendarDay(
    System.DateOnly Date,
    bool IsInMonth,
    bool IsToday,
    IReadOnlyList<CalendarEntry> Entries)
{
    /// <summary>1 to 31. What the cell is numbered.</summary>
    public int DayNumber => Date.Day;

    /// <summary>
    /// Whether anyone's earlier conversation was filed against this day.
    /// </summary>
    public bool HasEntries => Entries.Count > 0;

    /// <summary>
    /// Entries whose first day is this one. Together with Continuing it splits Entries with no
    /// overlap, so an entry is never drawn twice in a cell. Both lists are rebuilt on every read.
    /// </summary>
    public IReadOnlyList<CalendarEntry> Starting =>
        new ReadOnlyCollection<CalendarEntry>(Entries.Where(x => x.StartsOn == Date).ToList());

    /// <summary>
    /// Every entry that does not start on this day, including one whose start falls after it if the
    /// caller put it here. Only entries that Cover the day keep the meaning of continuing.
    /// </summary>
    public IReadOnlyList<CalendarEntry> Continuing =>
        new ReadOnlyCollection<CalendarEntry>(Entries.Where(x => x.StartsOn != Date).ToList());

    /// <summary>
    /// Whether any entry begins on this day.
    /// </summary>
    public bool HasStarting => Starting.Count > 0;

    /// <summary>
    /// Builds Continuing again to count it; a cell that reads both lists and both flags filters
    /// Entries four times.
    /// </summary>
    public bool HasContinuing => Continuing.Count > 0;
}

/// <summary>
/// A month of the shared past calendar.
/// </summary>
///
/// <param name="FirstDay">
/// The first of the month rather than any day within it.
/// </param>
/// <param name="GridStart">The first day the grid shows. May be in the previous month.</param>
/// <param name="Unplaced">
/// Entries that could not be placed on the grid. They are counted at the foot
/// of the grid rather than dropped silently. Optional; a missing list reads as
/// empty.
/// </param>
public sealed record CalendarMonth(
    int Year,
    int Month,
    System.DateOnly FirstDay,
    System.DateOnly GridStart,
    System.DateOnly GridEnd,
    IReadOnlyList<CalendarDay> Days,
    IReadOnlyList<CalendarEntry> Entries,
    IReadOnlyList<CalendarEntry>? Unplaced = null)
{
    /// <summary>
    /// A null list reads as empty, so HasUnplaced and UnplacedNote never need a null check.
    /// </summary>
    public IReadOnlyList<CalendarEntry> UnplacedEntries => Unplaced ?? Array.Empty<CalendarEntry>();
    /// <summary>
    /// UnplacedNote still gives "0 memories..." when nothing is unplaced, so the view checks this
    /// flag before showing it.
    /// </summary>
    public bool HasUnplaced => UnplacedEntries.Count > 0;

    /// <summary>
    /// The foot-of-grid line for what could not be placed.
    ///
    /// Singular for one entry, so it does not read "1 memories".
    /// </summary>
    public string UnplacedNote => UnplacedEntries.Count switch
    {
        1 => "1 memory happens this month, on a day nobody said",
        _ => $"{UnplacedEntries.Count} memories happen this month, " +
             "on days nobody said"
    };

    /// <summary>
    /// The heading the view draws above the grid.
    /// </summary>
    ///
    /// <returns>
    /// "June 2024", because that is <see cref="FirstDay"/> dressed up — which
    /// is why <see cref="FirstDay"/> stays a date rather than a display string.
    /// </returns>
    public string Title => FirstDay.ToString("MMMM yyyy");

    /// <summary>
    /// True when no one has said anything on a day that falls in this month.
    /// </summary>
    public bool IsEmpty => Entries.Count == 0;
}
