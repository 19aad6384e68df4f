using System;
using System.Collections.Generic;
using System.Linq;

namespace Beacon.Core;

// The canonical list of what a memory is ABOUT, and the read-across between a stored subject
// and an asked one.
//
// Going through Bucket() first makes an activity a kind of leisure instead of a different
// subject entirely.
public static class MemorySubjects
{
    // Display name per stored subject.
    public static string Name(MemoryCategory subject) => subject switch
    {
        MemoryCategory.Food             => "Food",
        MemoryCategory.Music            => "Music",
        MemoryCategory.Games            => "Games",
        MemoryCategory.Health           => "Health",
        MemoryCategory.Pets             => "Pets",
        MemoryCategory.Family           => "Family",
        MemoryCategory.Work             => "Work",
        MemoryCategory.Education        => "School",
        MemoryCategory.Hobbies          => "Hobbies",
        MemoryCategory.Goals            => "Goals",
        MemoryCategory.Preferences      => "Likes",
        MemoryCategory.BroadLocation    => "Places",
        MemoryCategory.Milestones       => "Milestones",
        MemoryCategory.UpcomingEvents   => "Event",
        MemoryCategory.Birthday         => "Birthday",
        MemoryCategory.Activity         => "Activity",
        MemoryCategory.Relationship     => "Relationships",
        MemoryCategory.Travel           => "Travel",
        MemoryCategory.Friends          => "Friends",
        MemoryCategory.Dislikes         => "Dislikes",
        MemoryCategory.LifeUpdate       => "Life update",
        _                               => "General"
    };

    /// <summary>
    /// Upper-cased with the invariant culture so labels don't change with the device locale.
    /// </summary>
    public static string Label(MemoryCategory subject) => Name(subject).ToUpperInvariant();

    // The subject's colour: the synced choice when there is one, otherwise the built-in
    // default, which may be null.
    public static string? Color(MemoryCategory subject) =>
        Overrides.TryGetValue(subject, out var chosen) ? chosen : Default(subject);

    // Adopts the colours the device synced. Unusable values are dropped and the rest normalized.
    public static void ApplyOverrides(IReadOnlyDictionary<MemoryCategory, string>? chosen) =>
        Overrides = chosen is null
            ? new Dictionary<MemoryCategory, string>()
            : chosen
                .Where(x => MemoryColors.IsUsable(x.Value))
                .ToDictionary(x => x.Key, x => MemoryColors.Normalize(x.Value));

    /// <summary>
    /// Replaced wholesale by ApplyOverrides, never mutated in place; a null argument clears every
    /// synced colour.
    /// </summary>
    static IReadOnlyDictionary<MemoryCategory, string> Overrides { get; set; } = new Dictionary<MemoryCategory, string>();

    // The built-in palette, the fallback for anything that has not synced. Returning null here
    // is deliberate: a missing colour should show up, not be quietly substituted.
    public static string? Default(MemoryCategory subject) => subject switch
    {
        MemoryCategory.Food             => "#C99A6C",
        MemoryCategory.Music            => "#9C8FC7",
        MemoryCategory.Games            => "#7F9FC9",
        MemoryCategory.Health           => "#B98FA8",
        MemoryCategory.Pets             => "#8FBC9B",
        MemoryCategory.Family           => "#CE9490",
        MemoryCategory.Work             => "#6FA9A2",
        MemoryCategory.UpcomingEvents   => "#C3C47C",
        MemoryCategory.Birthday         => "#C98BC4",
        _                               => null
    };

    // The fallback tint for a subject with no colour.
    public const string NeutralAccent = "#93A0AA";

    // The tint an unlabelled memory gets.
    public static string LabelColor(MemoryCategory subject) => Color(subject) ?? NeutralAccent;

    // True when a memory stored as `stored` should answer a question asked under `asked`.
    //
    // Equality first, then the shared bucket.
    public static bool Answers(MemoryCategory asked, MemoryCategory stored) =>
        asked == stored || Bucket(asked) == Bucket(stored);

    // The coarse bucket a subject belongs to. Subjects outside a family stay as they are.
    internal static MemoryCategory Bucket(MemoryCategory subject) => subject switch
    {
        MemoryCategory.Games or MemoryCategory.Activity => MemoryCategory.Hobbies,
        MemoryCategory.Food or MemoryCategory.Music or MemoryCategory.Dislikes => MemoryCategory.Preferences,
        MemoryCategory.Birthday or MemoryCategory.Travel => MemoryCategory.UpcomingEvents,
        MemoryCategory.Relationship                     => MemoryCategory.Family,
        _                                               => subject
    };

    // The full catalogue, ordered by display name.
    public static IReadOnlyList<MemorySubjectChoice> Choices { get; } = Enum
        .GetValues<MemoryCategory>()
        .Select(x => new MemorySubjectChoice(x, Name(x)))
        .OrderBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase)
        .ToList();

    // Every stored subject.
    public static IReadOnlyList<MemoryCategory> All { get; } = Enum.GetValues<MemoryCategory>();
}

// A subject paired with its display name.
public sealed record MemorySubjectChoice(MemoryCategory Subject, string Name);
