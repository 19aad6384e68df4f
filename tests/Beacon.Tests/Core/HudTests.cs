using System.Text.Json;
using Beacon.Core;
using Xunit;

namespace Beacon.Tests.Core;

public sealed class HudTests
{
    /// <summary>
    /// xUnit builds a new class instance per test, so every test starts with an empty history and
    /// default settings.
    /// </summary>
    private readonly ViewerHudController hud = new(new ViewerCardRelevanceRanker());
    private readonly ViewerHudSettings settings = new() { IsEnabled = true };
    private readonly ViewerProfile ana = Viewer("Ana Maria Lopez", 3), ben = Viewer("Ben", 1), cy = Viewer("Cy", 6);

    public HudTests()
    {
        ana.Memories.Add(Memory(MemoryCategory.Pets, "Has a dog named Biscuit"));
        ana.Reminders.Add(new ViewerReminder { Text = "Ask how the exam went?" });
    }

    private static ViewerProfile Viewer(string name, int sessions) =>
        new() { DisplayName = name, Username = name.Split(' ')[0].ToLowerInvariant(), TotalSessionsSeen = sessions };

    private static ViewerMemory Memory(MemoryCategory category, string summary) => new()
    { Category = category, Summary = summary, ApprovedAt = DateTimeOffset.UtcNow.AddDays(-2), LastUpdatedAt = DateTimeOffset.UtcNow.AddDays(-2) };

    private static ViewerHudEventContext Said(ViewerProfile viewer, bool repeated = false, bool autoSurface = true,
        MemoryRecallAnswer? recall = null, bool referenced = false) =>
        new(viewer, ChatEventType.Comment, true, false, true, false, repeated, DateTimeOffset.UtcNow, recall, referenced, autoSurface);

    private void Speak(params ViewerProfile[] viewers)
    {
        foreach (var viewer in viewers) hud.Handle(Said(viewer), settings);
    }

    [Fact]
    public void Handle_shows_the_card_of_the_viewer_who_spoke()
    {
        var card = hud.Handle(Said(ana), settings)!;

        // The initials come from the first two words of the name, and the username is shown with a
        // leading "@".
        Assert.Equal((ana.Id, "Ana Maria Lopez", "@ana", "AM", "Returning viewer", false),
            (card.ViewerId, card.DisplayName, card.Username, card.Initials, card.ViewerState, card.ShouldAutoExpand));
        Assert.Equal([ViewerHudFactCategory.Identity, ViewerHudFactCategory.Reminders, ViewerHudFactCategory.Pets,
            ViewerHudFactCategory.LastSeen, ViewerHudFactCategory.SessionCount], card.Facts.Select(x => x.Category));
        // The reminder is not shown verbatim: "Ask how the exam went?" appears as "How did the
        // exam go".
        Assert.Equal(["@ana", "How did the exam go", "Has a dog named Biscuit"], card.Facts.Take(3).Select(x => x.Value));
        Assert.Equal("3 streams", card.Facts[^1].Value);
        Assert.Contains(card.Blocks!, x => x.Block == ViewerHudBlock.ViewerStatus && x.Value == "RETURNING VIEWER");
        // History positions count back from the newest card, so a single card is position 1 of 1.
        Assert.Equal((ana.Id, 1, 1, true), (hud.FocusedViewerId, hud.HistoryPosition, hud.HistoryCount, hud.IsFollowingChat));
    }

    [Theory]
    [InlineData(false, false, true)]
    [InlineData(true, true, true)]
    [InlineData(true, false, false)]
    public void Handle_shows_nothing_when_off_manual_only_or_not_to_surface(bool enabled, bool manualOnly, bool autoSurface)
    {
        settings.IsEnabled = enabled;
        settings.ManualOnly = manualOnly;
        Assert.Null(hud.Handle(Said(ana, autoSurface: autoSurface), settings));
        Assert.Equal((null, 0), (hud.FocusedViewerId, hud.HistoryCount));
    }

    [Fact]
    public void A_recall_or_a_reference_surfaces_and_expands_a_card_auto_surfacing_would_skip()
    {
        var answer = new MemoryRecallAnswer(ana.Id, ana.Memories[0].Id, "what's my dog called?", "pet", "Has a dog named Biscuit");
        var card = hud.Handle(Said(ana, autoSurface: false, recall: answer), settings)!;
        Assert.Equal((true, answer), (card.ShouldAutoExpand, card.Recall));

        // A recall that belongs to another viewer still surfaces and expands the speaker's card,
        // but the answer is withheld.
        var other = answer with { ViewerProfileId = ben.Id };
        var withheld = hud.Handle(Said(cy, autoSurface: false, recall: other), settings)!;
        Assert.Equal((cy.Id, true, null), (withheld.ViewerId, withheld.ShouldAutoExpand, withheld.Recall));
        Assert.True(hud.Handle(Said(ben, autoSurface: false, referenced: true), settings)!.ShouldAutoExpand);
    }

    /// <summary>
    /// Expanded and AutoExpand always expand. Combined expands only for a repeated comment with
    /// animation on. Compact never expands.
    /// </summary>
    [Theory]
    [InlineData(ViewerHudMode.Expanded, false, false, true)]
    [InlineData(ViewerHudMode.AutoExpand, false, false, true)]
    [InlineData(ViewerHudMode.Combined, false, false, false)]
    [InlineData(ViewerHudMode.Combined, true, false, false)]
    [InlineData(ViewerHudMode.Combined, true, true, true)]
    [InlineData(ViewerHudMode.Compact, true, true, false)]
    public void The_mode_decides_expansion_and_repeated_comments_animate_unless_compact(ViewerHudMode mode, bool repeated, bool animate, bool expands)
    {
        settings.Mode = mode;
        settings.AnimateRepeatedComments = animate;
        Assert.Equal(expands, hud.Handle(Said(ana, repeated), settings)!.ShouldAutoExpand);
    }

    [Theory]
    [InlineData(1, false, "New viewer")]
    [InlineData(2, false, "Returning viewer")]
    [InlineData(5, false, "Regular")]
    [InlineData(1, true, "Favorite / VIP")]
    public void The_viewer_state_follows_sessions_seen_and_favorite(int sessions, bool favorite, string state)
    {
        ben.TotalSessionsSeen = sessions;
        ben.IsFavorite = favorite;
        Assert.Equal(state, hud.ShowManual(ben, settings).ViewerState);
    }

    [Fact]
    public void ShowManual_skips_the_checks_and_expands_unless_compact()
    {
        // ShowManual ignores both switches. Ana's comment adds nothing while the HUD is off, so
        // the only history entry is Ben's.
        settings.IsEnabled = false;
        settings.ManualOnly = true;
        Speak(ana);
        var card = hud.ShowManual(ben, settings);
        Assert.Equal((ben.Id, true, ben.Id, 1), (card.ViewerId, card.ShouldAutoExpand, hud.FocusedViewerId, hud.HistoryCount));

        settings.Mode = ViewerHudMode.Compact;
        Assert.False(hud.ShowManual(ben, settings).ShouldAutoExpand);
    }

    [Fact]
    public void PinCurrent_holds_the_card_and_counts_who_spoke_meanwhile()
    {
        // With nothing shown yet, there is nothing to pin.
        Assert.Null(hud.PinCurrent(settings));
        Speak(ana);
        Assert.Equal((ana.Id, ana.Id), (hud.PinCurrent(settings)!.ViewerId, hud.PinnedViewerId));

        var held = hud.Handle(Said(ben), settings)!;
        // While pinned, the card stays on Ana and does not expand, yet each speaker still joins
        // the history and the waiting count.
        Assert.Equal((ana.Id, 1, false), (held.ViewerId, held.WaitingViewerCount, held.ShouldAutoExpand));
        held = hud.Handle(Said(cy, repeated: true), settings)!;
        Assert.Equal((ana.Id, 2), (held.ViewerId, held.WaitingViewerCount));
        Assert.Equal((ana.Id, ana.Id, 3, 3, false), (hud.FocusedViewerId, hud.PinnedViewerId, hud.HistoryPosition, hud.HistoryCount, hud.IsFollowingChat));

        var back = hud.Unpin(settings)!;
        // Unpinning jumps to the latest speaker and clears the waiting count.
        Assert.Equal((cy.Id, 0, true, null), (back.ViewerId, back.WaitingViewerCount, hud.IsFollowingChat, hud.PinnedViewerId));
    }

    [Fact]
    public void Previous_and_Next_walk_the_history_and_wrap_around()
    {
        Assert.Null(hud.Previous(settings));
        Assert.Null(hud.Next(settings));
        Speak(ana, ben, cy);

        // After Ana, Ben and Cy speak, Cy is position 1. Stepping back past Ana wraps to Cy and
        // resumes following chat, and Next from Cy wraps to Ana at position 3.
        Assert.Equal(ben.Id, hud.Previous(settings)!.ViewerId);
        Assert.Equal((2, false), (hud.HistoryPosition, hud.IsFollowingChat));
        Assert.Equal(ana.Id, hud.Previous(settings)!.ViewerId);
        Assert.Equal(cy.Id, hud.Previous(settings)!.ViewerId);
        Assert.Equal((1, true), (hud.HistoryPosition, hud.IsFollowingChat));
        Assert.Equal(ana.Id, hud.Next(settings)!.ViewerId);
        Assert.Equal((3, ana.Id), (hud.HistoryPosition, hud.FocusedViewerId));
    }

    [Fact]
    public void The_active_preset_limits_memories_and_counts_the_rest()
    {
        // Of Ana's three memories the Minimal preset shows one and counts the other two as not
        // shown.
        settings.ActivePresetId = ViewerHudPresetDefaults.MinimalId;
        ana.Memories.Add(Memory(MemoryCategory.Work, "Works night shifts at the bakery"));
        ana.Memories.Add(Memory(MemoryCategory.Hobbies, "Paints miniatures"));

        var card = hud.Handle(Said(ana), settings)!;
        Assert.Equal([ViewerHudBlock.DisplayName, ViewerHudBlock.ImportantReminder], card.Blocks!.Take(2).Select(x => x.Block));
        Assert.Single(card.Blocks!, x => x.IsMemory);
        Assert.Equal(2, card.MemoriesNotShown);
        Assert.Equal(2, card.Facts.Count);
    }

    [Fact]
    public void SaveAs_copies_the_active_preset_under_a_new_id_and_activates_it()
    {
        var conversation = ViewerHudPresetService.Active(settings);
        var copy = ViewerHudPresetService.SaveAs(settings, "  Night show ");
        // Five presets means the four built-ins plus the new copy. The name is trimmed.
        Assert.Equal(("Night show", false, copy.Id, 5), (copy.Name, copy.IsDefault, settings.ActivePresetId, settings.Presets.Count));
        Assert.NotEqual(ViewerHudPresetDefaults.ConversationId, copy.Id);
        Assert.Equal(conversation.Blocks, copy.Blocks);

        // The copy has its own block list, so editing it leaves the built-in preset untouched.
        copy.Blocks.Remove(ViewerHudBlock.Avatar);
        Assert.Contains(ViewerHudBlock.Avatar, conversation.Blocks);
        // A blank name falls back to "Custom HUD".
        Assert.Equal("Custom HUD", ViewerHudPresetService.SaveAs(settings, " ").Name);
    }

    [Fact]
    public void Export_then_Import_brings_a_preset_into_other_settings_as_a_new_custom_one()
    {
        var mine = ViewerHudPresetService.SaveAs(settings, "Night show");
        mine.Blocks = [ViewerHudBlock.DisplayName, ViewerHudBlock.Pets, ViewerHudBlock.LastSeen];
        mine.MaximumApprovedMemories = 12;
        var json = ViewerHudPresetService.Export(mine);

        var other = new ViewerHudSettings();
        var imported = ViewerHudPresetService.Import(other, json);
        Assert.NotEqual(mine.Id, imported.Id);
        // The import gets a new id, and the 12 memories set on export come back as 8.
        Assert.Equal(("Night show", 8, 1, imported.Id, 5), (imported.Name, imported.MaximumApprovedMemories,
            imported.MaximumReminders, other.ActivePresetId, other.Presets.Count));
        Assert.Equal(mine.Blocks, imported.Blocks);
    }

    [Fact]
    public void An_imported_preset_cannot_pose_as_a_built_in_and_blank_parts_are_repaired()
    {
        // The JSON claims a built-in id, a default flag, a blank name, null blocks and a negative
        // reminder count. Each is replaced, and the built-in it imitates keeps its name.
        var json = JsonSerializer.Serialize(new
        { Id = ViewerHudPresetDefaults.ConversationId, Name = " ", IsDefault = true, Blocks = (int[]?)null, MaximumReminders = -3 });
        var imported = ViewerHudPresetService.Import(settings, json);

        Assert.Equal(("Imported HUD", false, 0, 0), (imported.Name, imported.IsDefault, imported.Blocks.Count, imported.MaximumReminders));
        Assert.NotEqual(ViewerHudPresetDefaults.ConversationId, imported.Id);
        Assert.Equal("Conversation", settings.Presets.Single(x => x.Id == ViewerHudPresetDefaults.ConversationId).Name);
    }

    [Theory]
    [InlineData("null", typeof(InvalidDataException))]
    [InlineData("{not json", typeof(JsonException))]
    [InlineData("{\"Blocks\":[\"Pets\"]}", typeof(JsonException))]
    public void An_invalid_import_is_refused_and_adds_nothing(string json, Type error)
    {
        var active = ViewerHudPresetService.Active(settings).Id;
        Assert.Throws(error, () => ViewerHudPresetService.Import(settings, json));
        // A refused import leaves the four built-ins and the active preset as they were.
        Assert.Equal((4, active), (settings.Presets.Count, settings.ActivePresetId));
    }
}
