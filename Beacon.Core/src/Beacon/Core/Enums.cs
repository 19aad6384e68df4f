/*
 * Defines the named value sets shared across the core: platforms and connection states, Twitch
 * sign-in and EventSub message kinds, memory categories, lifecycle and temporal handling, HUD
 * layout and content blocks, live effects and their triggers, update and license checks, and
 * viewer-card priorities. Except for ViewerCardPriority, each enum takes implicit values counting
 * from 0 in declaration order. So the first member is also what default(T) yields, and inserting
 * or reordering members shifts the numbers of every member after it.
 */
using System.Text.Json.Serialization;
namespace Beacon.Core;
/// <summary>
/// The default Platform is TikTok (value 0), so an unset Platform field reads as TikTok, not
/// Simulated or Local.
/// </summary>
public enum Platform { TikTok, Simulated, Local, Twitch }
public enum RiskLevel { Low, Medium, High }

/// <summary>
/// These four outcomes are what ITikFinityProfileSwitcher.SwitchAsync returns.
/// </summary>
public enum TikFinityProfileSwitchResult { Switched, Cancelled, Duplicate, NotFound }
/// <summary>
/// NotConnected is value 0, so a default TwitchAuthState reads as not connected.
/// </summary>
public enum TwitchAuthState { NotConnected, AwaitingAuthorization, Connected, SignInRequired, Unavailable }
/// <summary>
/// These name the possible answers when a device authorization is polled: Granted, still pending,
/// asked to poll more slowly, Declined or Failed.
/// </summary>
public enum TwitchTokenOutcome { Granted, AuthorizationPending, SlowDown, Declined, Failed }
/// <summary>
/// Unknown is last, at value 5, so it is not the default; a default value reads as Welcome.
/// </summary>
public enum TwitchEventSubMessageType { Welcome, Keepalive, Notification, Reconnect, Revocation, Unknown }
public enum SessionEndState { Active, Completed, Interrupted }
public enum SuggestionStatus { Pending, Accepted, Denied, Expired, Snoozed }
public enum OverlayCardMode { Minimal, Standard, Full }
/// <summary>
/// ViewerHudMode, ViewerHudDensity and ViewerHudContentSize each have a Compact member, at values
/// 0, 0 and 4. Casting between these enums by number does not map Compact to Compact.
/// </summary>
public enum ViewerHudMode { Compact, Expanded, AutoExpand, Combined }
public enum ViewerHudDensity { Compact, Comfortable, Spacious }
/// <summary>
/// Compact has value 4, after ExtraLarge, so comparing values does not rank Compact below Small.
/// </summary>
public enum ViewerHudContentSize { Small, Medium, Large, ExtraLarge, Compact }
public enum ViewerActivityState { Active, Inactive }
/// <summary>
/// The eight named positions come first, with TopLeft as the default, and Custom is last.
/// </summary>
public enum OverlayAnchor { TopLeft, TopCenter, TopRight, CenterLeft, CenterRight, BottomLeft, BottomCenter, BottomRight, Custom }
public enum MemorySubjectRole { Viewer, ViewerRelationship, ImplicitViewer, Unknown }
public enum MemoryApprovalMode { ImmediateOverlay, QuietQueue, BetweenAction, PostStreamReview }
public enum MemoryDetailSlot { None, Age, Name, Count, Description, Whole }
public enum MemoryEventContext { RealEvent, MetaDiscussion, Retrospective }
public enum MemoryUpdateKind { Correction, Reschedule, Cancellation, Supersession }
/// <summary>
/// Correction and Reschedule appear here at values 1 and 2 but in MemoryUpdateKind at 0 and 1. So
/// the two enums cannot be converted by casting.
/// </summary>
public enum MemoryTransitionKind { None, Correction, Reschedule, Replacement, Retraction, Cessation, Completion, Refinement, Uncertain }
public enum MemoryInterpretationTask { InterpretMemoryMessage, ClassifyEventContext, InterpretMemoryUpdate }
/// <summary>
/// Values follow declaration order, so appending a new effect at the end keeps the numbers of
/// existing effects unchanged.
/// </summary>
public enum LiveEffectId { ConfettiBurst, HeartRain, MoneyRain, LightningStrike, Glitch, GoldenCelebration, DanceParty, GiftFirework, EmojiRain, VictoryLap, LoveBomb, BirthdayParty, RedAlert, RageMode, AlienMode, IceMode, MainCharacter, Disco, SparkleBurst, WelcomeBack, NewRegularCelebration, MilestoneCelebration }
public enum LiveEffectMediaKind { Image, AnimatedGif, ShortVideo, Sound }
public enum LiveEffectStatus { Active, Queued, Completed, Cancelled }
public enum LiveEffectTriggerSource { Manual, Gift, SpecificGift, GiftValue, Follow, Share, Subscription, FirstAppearance, BecameRegular, ReturnedAfterDays, LiveMilestone }
public enum LiveEffectsOrientation { Landscape, Portrait }
public enum LiveEffectsExperimentEvent { PageOpened, OverlaySetupCompleted, EffectTested, EffectAdded, EffectEnabled, EffectFired, EffectDisabled, EffectRemoved, StopAllUsed }
/// <summary>
/// MemoryCategory keys the colors in IMemorySubjectColorStore. Other sits at value 10 with more
/// categories after it, so it is neither first nor last.
/// </summary>
public enum MemoryCategory { Work, Education, Family, Pets, Hobbies, Goals, Milestones, UpcomingEvents, Preferences, BroadLocation, Other, Food, Music, Games, Health, Birthday, Activity, Relationship, Travel, Friends, Dislikes, LifeUpdate }

/// <summary>
/// ViewerHudBlock has 25 members and ViewerHudFactCategory has 17. Several names overlap but their
/// values differ: Work is 12 in ViewerHudBlock and 7 in ViewerHudFactCategory.
/// </summary>
public enum ViewerHudBlock { Avatar, DisplayName, Username, ViewerStatus, FavoriteVipBadge, ImportantReminder, SuggestedFollowUp, SuggestedResponse, UpcomingEvent, OngoingStory, Birthdays, Pets, Work, School, Hobbies, Goals, Family, BroadLocation, ManualNotes, OtherApprovedMemories, LastSeen, FirstSeen, SessionsSeen, CommentCount, SupporterStatus }
public enum ViewerHudFactCategory { Identity, LastSeen, SessionCount, Reminders, Birthdays, UpcomingEvents, OngoingStories, Work, School, Pets, Hobbies, Goals, Family, Location, ManualNotes, SuggestedFollowUp, SuggestedResponse }

public enum SensitiveSuggestionHandling { Block, FlagForReview }
/// <summary>
/// None is value 0 in both ManifestRejection and TokenRejection, so a default value means no
/// rejection.
/// </summary>
public enum ManifestRejection { None, MalformedJson, UnsupportedSchema, WrongProduct, MalformedVersion, InsecureInstallerUrl, UntrustedHost, InvalidSize, MalformedHash }
public enum TokenRejection { None, Malformed, WrongPrefix, BadSignature, WrongProduct, WrongDevice, UnsupportedVersion, NoVerificationKey }
public enum UpdateDecision { UpToDate, UpdateAvailable, Unreachable, Invalid }
/// <summary>
/// A value set automatically, one set manually and one manually cleared are kept apart. None, at
/// value 0, is the default.
/// </summary>
public enum MemoryTemporalSource { None, Automatic, Manual, ManuallyCleared }
public enum OccurrencePrecision { Day, Week, Month }
public enum OccurrenceRecurrence { None, Yearly }

public enum RecallMode { Query, Reference }
/// <summary>
/// NotActivated is the default LicenseState. Expired, TrialExpired and SubscriptionExpired are
/// separate members rather than one.
/// </summary>
public enum LicenseState { NotActivated, Active, OfflineWarning, Expired, TrialExpired, SubscriptionExpired, Denied }
public enum LinkPeopleOutcome { Linked, SamePerson, TargetNotFound, SourceNotFound, DifferentCreator, IdentityConflict, Failed }
public enum UnlinkIdentityOutcome { Unlinked, IdentityNotFound, OnlyAccount, Failed }
public enum LiveActionActionType { StreamerBot }
public enum LiveActionCommentMatch { Any, Contains, Exact }
public enum LiveActionTriggerType { Comment, Joined, Gift }
public enum LiveCoachSensitivity { Low, Normal, High }
public enum LiveInformationCategory { Reminders, ImportantDates, Pets, WorkAndSchool, Hobbies, Family, Goals, Location, Other }
public enum LivePreference { Off, Normal, Priority }
public enum LiveProviderAvailability { Available, ComingSoon }
public enum LiveTimelineEventType { LiveStarted, NewcomerActivity, SecondLiveReturned, RegularActivity, LongAbsenceReturned, MemorySaved, GoalCompleted, ConnectionInterrupted, ConnectionRestored, LiveTypeApplied, LiveEnded }
/// <summary>
/// Active is value 0, so a default MemoryLifecycleState is Active.
/// </summary>
public enum MemoryLifecycleState { Active, Resolved, Archived, Expired, Superseded }
/// <summary>
/// Declared internal, so only code in the same assembly can use it.
/// </summary>
internal enum ReferentPersonKind { Female, Male, Plural, Neutral }
public enum RescueRequestKind { Anything, QuickTopic, Funny, Story, QuestionForChat, Debate, Calm, HighEnergy, Personal, GamingRelated, CommunityRelated }
public enum SensitivityLevel { Normal, ReviewRequired, Blocked }
public enum TemporalRelevance { Future, ThisWeek, Tomorrow, Today, FollowUp, Historical }
/// <summary>
/// Explicit values set the numbers, from Preview at 20 to Manual at 110, and comparing two
/// priorities compares these numbers. For example, Manual &gt; UnresolvedReminder because 110 &gt;
/// 100. default(ViewerCardPriority) is 0, which matches no member.
/// </summary>
public enum ViewerCardPriority { Preview = 20, LowValueGift = 40, ContextualJoin = 60, NewViewerFirstComment = 70, ReturningViewerFirstComment = 80, UnresolvedReminder = 100, Manual = 110 }
/// <summary>
/// NoMatch is value 0 and therefore the default outcome.
/// </summary>
public enum ViewerMatchOutcome { NoMatch, Resolved, Ambiguous }
