namespace Beacon.Core;

/// <summary>
/// Cue and prompt categories are stored by name in comma-separated settings, so names must not change.
/// </summary>
public enum CreatorCueCategory { ViewerStatus, CommunityActivity, Goals, ConversationRescue, SystemConnection, HandsFree }
public enum CreatorCuePriority { Normal, High }
public enum ConversationIdeaCategory { Gaming, Streaming, Technology, Food, Entertainment, Stories, HotTakes, Nostalgia, WouldYouRather, GeneralChat, LearnedTopic }
public enum CreatorAccountKind { LegacyProfileOwner, Workspace, Community }
public enum CreatorStoryCategory { Other }
public enum CreatorStoryEnergy { }
public enum CreatorStoryLength { Short }
