/*
 * Manages the HUD preset list and the active selection. Normalize adds missing built-ins, clamps
 * each preset's limits and points an unknown active id at the conversation preset, and Active,
 * Duplicate and Import all run it. Copies are made by Clone, given new ids and made active.
 * Presets marked IsDefault can't be renamed or deleted.
 */
using System.Text.Json;

namespace Beacon.Core;

public static class ViewerHudPresetService
{
    /// <summary>Adds missing built-ins and repairs invalid persisted references.</summary>
    public static void Normalize(ViewerHudSettings settings)
    {
        settings.Presets ??= [];
        foreach (var builtIn in ViewerHudPresetDefaults.CreateAll())
            if (settings.Presets.All(x => x.Id != builtIn.Id)) settings.Presets.Add(builtIn);

        foreach (var preset in settings.Presets)
        {
            preset.Blocks ??= [];
            // Clamped on every preset; for example, 12 approved memories becomes 8 and -1
            // reminders becomes 0.
            preset.MaximumApprovedMemories = Math.Clamp(preset.MaximumApprovedMemories, 0, 8);
            preset.MaximumReminders = Math.Clamp(preset.MaximumReminders, 0, 4);
        }
        if (settings.Presets.All(x => x.Id != settings.ActivePresetId)) settings.ActivePresetId = ViewerHudPresetDefaults.ConversationId;
    }

    public static ViewerHudPreset Active(ViewerHudSettings settings)
    {
        Normalize(settings);
        // First throws if no preset has the active id, so Normalize runs beforehand to reset an
        // unknown id to the conversation preset.
        return settings.Presets.First(x => x.Id == settings.ActivePresetId);
    }

    public static ViewerHudPreset SaveAs(ViewerHudSettings settings, string name)
    {
        var preset = Clone(Active(settings));
        preset.Id = Guid.NewGuid();
        preset.Name = string.IsNullOrWhiteSpace(name) ? "Custom HUD" : name.Trim();
        preset.IsDefault = false;
        settings.Presets.Add(preset);
        settings.ActivePresetId = preset.Id;
        return preset;
    }

    public static ViewerHudPreset Duplicate(ViewerHudSettings settings, Guid id)
    {
        Normalize(settings);
        // Unlike Rename and Delete, an unknown id throws here instead of returning false.
        var source = settings.Presets.First(x => x.Id == id);
        var copy = Clone(source);
        copy.Id = Guid.NewGuid();
        copy.Name = source.Name + " Copy";
        copy.IsDefault = false;
        settings.Presets.Add(copy);
        settings.ActivePresetId = copy.Id;
        return copy;
    }

    public static bool Rename(ViewerHudSettings settings, Guid id, string name)
    {
        var preset = settings.Presets.FirstOrDefault(x => x.Id == id);
        // Blank names and presets marked IsDefault are rejected without any change.
        if (preset is null || preset.IsDefault || string.IsNullOrWhiteSpace(name)) return false;
        preset.Name = name.Trim();
        return true;
    }

    public static bool Delete(ViewerHudSettings settings, Guid id)
    {
        var preset = settings.Presets.FirstOrDefault(x => x.Id == id);
        if (preset is null || preset.IsDefault) return false;
        settings.Presets.Remove(preset);
        // Deleting the active preset switches the selection to the conversation preset.
        if (settings.ActivePresetId == id) settings.ActivePresetId = ViewerHudPresetDefaults.ConversationId;
        return true;
    }

    public static string Export(ViewerHudPreset preset)
        => JsonSerializer.Serialize(preset, new JsonSerializerOptions { WriteIndented = true });

    public static ViewerHudPreset Import(ViewerHudSettings settings, string json)
    {
        var preset = JsonSerializer.Deserialize<ViewerHudPreset>(json) ?? throw new InvalidDataException("The HUD preset is invalid.");
        // A fresh id means re-importing the same export adds a second copy instead of clashing.
        preset.Id = Guid.NewGuid();
        preset.IsDefault = false;
        preset.Name = string.IsNullOrWhiteSpace(preset.Name) ? "Imported HUD" : preset.Name.Trim();
        preset.Blocks ??= [];
        settings.Presets.Add(preset);
        settings.ActivePresetId = preset.Id;
        // Runs after the add so the imported preset's limits are clamped too.
        Normalize(settings);
        return preset;
    }

    /// <summary>Copies all editable layout data.</summary>
    private static ViewerHudPreset Clone(ViewerHudPreset value) => new()
    {
        Name = value.Name,
        Blocks = [.. value.Blocks],
        MaximumApprovedMemories = value.MaximumApprovedMemories,
        MaximumReminders = value.MaximumReminders
    };
}
