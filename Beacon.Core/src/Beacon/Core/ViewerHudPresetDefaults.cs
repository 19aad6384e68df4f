/*
 * Builds the four built-in HUD presets, which differ in the blocks they show and in how many
 * approved memories they allow. CreateAll lists each preset's blocks in display order and hands
 * them to New, which fills the fields all built-ins share. Each call returns a new list of new
 * preset objects, always carrying the same fixed ids.
 */
using System;
using System.Collections.Generic;

namespace Beacon.Core;

/// <summary>Built-in presets that ship with the app.</summary>
public static class ViewerHudPresetDefaults
{
    /// <summary>
    /// Ids are parsed from constants rather than generated, so every CreateAll call yields presets
    /// whose Ids equal these fields and can be matched against them.
    /// </summary>
    public static readonly Guid MinimalId = Guid.Parse("A1A1A1A1-0000-4000-8000-000000000001");
    public static readonly Guid ConversationId = Guid.Parse("A1A1A1A1-0000-4000-8000-000000000002");
    public static readonly Guid DetailedId = Guid.Parse("A1A1A1A1-0000-4000-8000-000000000003");
    public static readonly Guid OneMonitorCompactId = Guid.Parse("A1A1A1A1-0000-4000-8000-000000000004");

    /// <summary>
    /// Minimal and One-Monitor Compact list the same three blocks with one memory, so only id and
    /// name tell them apart. Conversation lists 13 blocks and Detailed 24, both allowing four
    /// memories; Detailed has SuggestedResponse where Conversation has SuggestedFollowUp.
    /// </summary>
    public static List<ViewerHudPreset> CreateAll() =>
    [
        New(MinimalId, "Minimal",
            [
                ViewerHudBlock.DisplayName,
                ViewerHudBlock.ImportantReminder,
                ViewerHudBlock.OtherApprovedMemories
            ],
            memories: 1),

        New(ConversationId, "Conversation",
            [
                ViewerHudBlock.Avatar,
                ViewerHudBlock.ViewerStatus,
                ViewerHudBlock.DisplayName,
                ViewerHudBlock.Username,
                ViewerHudBlock.ImportantReminder,
                ViewerHudBlock.Pets,
                ViewerHudBlock.Work,
                ViewerHudBlock.School,
                ViewerHudBlock.Hobbies,
                ViewerHudBlock.Goals,
                ViewerHudBlock.SuggestedFollowUp,
                ViewerHudBlock.LastSeen,
                ViewerHudBlock.SessionsSeen
            ],
            memories: 4),

        New(DetailedId, "Detailed",
            [
                ViewerHudBlock.Avatar,
                ViewerHudBlock.ViewerStatus,
                ViewerHudBlock.DisplayName,
                ViewerHudBlock.Username,
                ViewerHudBlock.FavoriteVipBadge,
                ViewerHudBlock.ImportantReminder,
                ViewerHudBlock.UpcomingEvent,
                ViewerHudBlock.OngoingStory,
                ViewerHudBlock.Birthdays,
                ViewerHudBlock.Pets,
                ViewerHudBlock.Work,
                ViewerHudBlock.School,
                ViewerHudBlock.Hobbies,
                ViewerHudBlock.Goals,
                ViewerHudBlock.Family,
                ViewerHudBlock.BroadLocation,
                ViewerHudBlock.ManualNotes,
                ViewerHudBlock.OtherApprovedMemories,
                ViewerHudBlock.SuggestedResponse,
                ViewerHudBlock.LastSeen,
                ViewerHudBlock.FirstSeen,
                ViewerHudBlock.SessionsSeen,
                ViewerHudBlock.CommentCount,
                ViewerHudBlock.SupporterStatus
            ],
            memories: 4),

        New(OneMonitorCompactId, "One-Monitor Compact",
            [
                ViewerHudBlock.DisplayName,
                ViewerHudBlock.ImportantReminder,
                ViewerHudBlock.OtherApprovedMemories
            ],
            memories: 1)
    ];

    /// <summary>
    /// Sets IsDefault to true and MaximumReminders to 1 for every built-in preset, so only the id,
    /// name, block list and memory limit vary between them.
    /// </summary>
    private static ViewerHudPreset New(Guid id, string name, List<ViewerHudBlock> blocks, int memories) => new()
    {
        Id = id,
        Name = name,
        IsDefault = true,
        Blocks = blocks,
        MaximumApprovedMemories = memories,
        MaximumReminders = 1
    };
}
