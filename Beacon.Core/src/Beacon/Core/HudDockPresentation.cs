/*
 * Immutable records that carry the HUD dock's display data: content rows, memory counts, identity
 * toggles, recall, a suggestion, notes and dock state flags. Instances are built with object
 * initializers or `with` expressions, and unset properties keep their defaults. Record equality
 * compares the list properties by reference, not by their contents.
 */
using System;
using System.Collections.Generic;

namespace Beacon.Core;

/// <summary>
/// Platform-neutral model for the native HUD Dock. It contains only safe,
/// rendered facts and actions; raw protocol messages are never exposed to a UI.
/// </summary>
public sealed record HudDockPresentation
{
    /// <summary>
    /// Defaults to an empty array, so a consumer can iterate without a null check.
    /// </summary>
    public IReadOnlyList<ViewerHudBlockContent> Rows { get; init; } =
        Array.Empty<ViewerHudBlockContent>();
    public int SavedMemoryCount { get; init; }
    public int HiddenMemoryCount { get; init; }
    /// <summary>
    /// Falls back to "SS" when no initials are supplied.
    /// </summary>
    public string Initials { get; init; } = "SS";
    public bool ShowAvatar { get; init; } = true;
    public bool ShowDisplayName { get; init; } = true;
    public bool ShowUsername { get; init; } = true;
    public bool ShowViewerStatus { get; init; } = true;
    public string VipBadge { get; init; } = "";
    public string LastSeen { get; init; } = "";
    /// <summary>
    /// Held as text, so any formatting happens before the value reaches this model.
    /// </summary>
    public string SessionCount { get; init; } = "";
    /// <summary>
    /// Null means there is no recall to show.
    /// </summary>
    public HudDockRecall? Recall { get; init; }
    public IReadOnlyList<string> Tags { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> FollowUpNotes { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> PrivateNotes { get; init; } = Array.Empty<string>();
    public string FollowingLabel { get; init; } = "Following chat";
    public bool IsBrowsingManually { get; init; }
    public bool IsPinned { get; init; }
    public bool IsExpanded { get; init; }
    public bool IsLocked { get; init; }
    public int PendingSuggestions { get; init; }
    public int WaitingViewerCount { get; init; }
    /// <summary>
    /// Null means no suggestion is shown. PendingSuggestions is set separately and is not derived
    /// from this.
    /// </summary>
    public HudDockSuggestion? Suggestion { get; init; }
    /// <summary>
    /// The initializer runs for each new instance that does not set Appearance, so each one gets
    /// its own default object.
    /// </summary>
    public HudDockAppearance Appearance { get; init; } = new();
    public IReadOnlyList<HudDockPreference> Preferences { get; init; } =
        Array.Empty<HudDockPreference>();
}

public sealed record HudDockRecall(string Question, string Answer, string Provenance);

public sealed record HudDockSuggestion(Guid Id, string Summary, string Meta);

public sealed record HudDockPreference(
    LiveInformationCategory Category,
    string Label,
    string Description,
    LivePreference Preference);
