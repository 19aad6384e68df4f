using System.Collections.Generic;
using System.Linq;

namespace Beacon.Core;

/// <summary>
/// One thing from the shared past pinned to a date on the calendar.
///
/// <see cref="Source"/> records why a date is there, and
/// <see cref="SourceNote"/> puts that distinction in front of you.
/// Everything else is derived, so nothing here has to be stored or edited twice.
/// </summary>
/// <param name="MemoryId">
/// The memory this came from. The link is what lets the calendar show the
/// whole thing rather than the scrap it schedules with.
/// </param>
/// <param name="ViewerProfileId">The presence it belongs to.</param>
/// <param name="ViewerName">Who it belongs to, as a standing line.</param>
/// <param name="Summary">
/// The detail behind the heading — what the row shows after the date and who it is about.
/// </param>
/// <param name="Category">
/// What the memory is, taken from that memory rather than from reading its text a second
/// time.
/// </param>
/// <param name="StartsOn">
/// The day the memory is about.
/// </param>
/// <param name="EndsOn">
/// The last day of it. On a calendar most things are a day wide, so
/// <see cref="StartsOn"/> equals this, and the row reads as one date rather
/// than two. When the two differ, <see cref="DateLabel"/> shows a range instead.
/// </param>
/// <param name="Recurrence">Whether the entry happens once or comes back every year.</param>
/// <param name="OriginalStartsOn">
/// The day as it was first said, before the calendar year was chosen for it.
///
/// Hand-set entries keep it equal to <see cref="StartsOn"/>. Everything the
/// reader found carries what it was first read as.
/// </param>
/// <param name="Title">
/// What the entry is for, put in words. <see cref="Summary"/> still shows the
/// memory's own sentence underneath.
/// </param>
/// <param name="Precision">
/// How exactly <see cref="StartsOn"/> is known.
///
/// <see cref="OccurrencePrecision.Day"/> is the default: a date was stated and
/// the day holds it. <c>Week</c> and <c>Month</c> mark entries whose day is
/// only known to lie somewhere in that period.
/// </param>
/// <param name="Source">
/// Who decided the calendar date. Auto-filed entries are extracted, unless
/// they are manual.
/// </param>
public sealed record CalendarEntry(
    System.Guid MemoryId,
    System.Guid ViewerProfileId,
    string ViewerName,
    string Summary,
    MemoryCategory Category,
    System.DateOnly StartsOn,
    System.DateOnly EndsOn,
    OccurrenceRecurrence Recurrence,
    System.DateOnly OriginalStartsOn,
    string Title = "",
    OccurrencePrecision Precision = OccurrencePrecision.Day,
    MemoryTemporalSource Source = MemoryTemporalSource.Automatic)
{
    /// <summary>
    /// Anything other than Manual, including values added to the enum later, reads as found by the
    /// reader rather than set by hand.
    /// </summary>
    public string SourceNote => Source == MemoryTemporalSource.Manual
        ? "Set by you"
        : "Read from what they said";

    /// <summary>
    /// The calendar row's heading, resolved against the memory's viewer.
    ///
    /// Named by who, then the title. Falls back to the viewer's name alone
    /// when there is no title.
    /// </summary>
    public string Label
    {
        // Rebuilt on every read, so a later title change needs no stored copy updated.
        get
        {
            // A title of only spaces counts as no title, so the label never ends in a bare dash.
            if (!string.IsNullOrWhiteSpace(Title)) return $"{ViewerName} — {Title}";
            return ViewerName;
        }
    }

    /// <summary>
    /// What the detail closes with when the day is only known roughly.
    /// </summary>
    public string? PrecisionNote => Precision switch
    {
        OccurrencePrecision.Week => "sometime this week",
        OccurrencePrecision.Month => "sometime this month",
        _ => null
    };

    /// <summary>
    /// Whether <see cref="EndsOn"/> falls after <see cref="StartsOn"/>.
    /// </summary>
    public bool IsRange => EndsOn > StartsOn;

    /// <summary>
    /// Whether this recurs every year rather than happening once.
    /// </summary>
    public bool IsRecurring => Recurrence == OccurrenceRecurrence.Yearly;

    /// <summary>
    /// The display name of <see cref="Category"/>.
    /// </summary>
    public string CategoryName => MemorySubjects.Name(Category);

    /// <summary>
    /// This entry's accent colour as a css hex literal (e.g. <c>#3388FF</c>).
    /// </summary>
    ///
    /// <returns>
    /// Drawn from <see cref="MemorySubjects"/> so the calendar shares one
    /// colour mapping with the label colours.
    /// </returns>
    public string Accent => MemorySubjects.LabelColor(Category);

    /// <summary>
    /// Whether this entry reads as a birthday — the category it was filed
    /// under, or else what <see cref="MemorySubjectClassifier"/> reads out of
    /// <see cref="Summary"/>, because the first can be missing.
    /// </summary>
    public bool IsBirthday =>
        Category == MemoryCategory.Birthday
        || MemorySubjectClassifier.Identify(Summary).GetValueOrDefault() == MemoryCategory.Birthday;

    /// <summary>
    /// The calendar-specific name for <see cref="IsBirthday"/> and its
    /// non-birthday case.
    /// </summary>
    public string CalendarKindName =>
        IsBirthday ? "Birthday" : "Community moment";

    /// <summary>
    /// The kind colour the shared past calendar draws this entry in.
    /// </summary>
    public string CalendarAccent =>
        IsBirthday
            ? "#A855F7"
            : "#3388FF";

    /// <summary>
    /// Whether <paramref name="day"/> is one this entry occupies.
    /// </summary>
    ///
    /// <param name="day">The day to test.</param>
    ///
    /// <returns>
    /// Inclusive of both ends.
    /// </returns>
    public bool Covers(System.DateOnly day) => day >= StartsOn && day <= EndsOn;

    /// <summary>
    /// The date, as a label.
    /// </summary>
    ///
    /// <returns>
    /// <c>Jun 15</c> alone, or a range when <see cref="IsRange"/> holds.
    /// </returns>
    public string DateLabel
    {
        // Month names come from the current culture because no format provider is passed.
        get
        {
            // Single-day entries and entries whose end falls before the start both print as the
            // start date alone, because IsRange is false for both.
            if (!IsRange) return StartsOn.ToString("MMM d");

            // A range across a month boundary names both months and uses spaced dashes, as in "Jun
            // 28 – Jul 3". Ranges across a year boundary also land here and show no year.
            if (StartsOn.Month != EndsOn.Month)
                return $"{StartsOn:MMM d} – {EndsOn:MMM d}";

            // A range within one month names it once and prints the end day with two digits, so
            // June 15 to 18 reads "Jun 15–18" and June 3 to 7 reads "Jun 3–07".
            return $"{StartsOn:MMM d}–{EndsOn:dd}";
        }
    }
}
