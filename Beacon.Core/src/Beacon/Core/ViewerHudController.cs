/*
 * Drives the viewer overlay as chat arrives: Handle uses settings and event flags to decide
 * whether a comment surfaces a viewer, records that viewer in a newest-first history, and builds a
 * presentation for them. When a different viewer is pinned, it instead counts the new commenter as
 * waiting and keeps showing the pinned viewer. ShowManual, PinCurrent, Unpin, Previous and Next
 * all read and change the same history, index, pin and waiting counter. Build asks the ranker for
 * a card and SelectBlocks for ordered blocks, and SelectBlocks places every ranked memory slot at
 * the first memory block in the preset and reports how many did not fit.
 */
using System.Text.RegularExpressions;
namespace Beacon.Core;

public sealed class ViewerHudController:IViewerHudController
{
 private IViewerCardRelevanceRanker _ranker;

 /// <summary>
 /// Newest viewer first, one entry per viewer id, capped at 100 by Remember, which drops the oldest
 /// entry.
 /// </summary>
 private readonly List<ViewerProfile> _history;

 /// <summary>
 /// Position in _history of the viewer being shown; -1 until the first viewer is remembered, and
 /// Move wraps it around both ends.
 /// </summary>
 private int _historyIndex;

 /// <summary>
 /// Counts viewers who surfaced while someone else was pinned; PinCurrent and Unpin reset it to
 /// zero, and every presentation carries the current value.
 /// </summary>
 private int _waiting;

 public ViewerHudController(IViewerCardRelevanceRanker ranker)
 {
  _ranker=ranker;
  _history=[];
  _historyIndex=-1;
 }

 public Guid? FocusedViewerId{get;private set;}

 public Guid? PinnedViewerId{get;private set;}

 /// <summary>
 /// True when nothing is pinned and the newest entry, or nothing at all, is showing; navigating
 /// back with Previous makes it false.
 /// </summary>
 public bool IsFollowingChat=>!PinnedViewerId.HasValue&&_historyIndex<=0;

 /// <summary>
 /// One-based position for display, so index 0 of 3 entries reads as 1, and an empty history reads
 /// as 0.
 /// </summary>
 public int HistoryPosition=>_history.Count==0?0:_historyIndex+1;

 public int HistoryCount=>_history.Count;

 /// <summary>
 /// Null whenever the index is outside the list, which covers the -1 start state.
 /// </summary>
 private ViewerProfile?Current=>_historyIndex<0||_historyIndex>=_history.Count?null:_history[_historyIndex];

 public ViewerHudPresentation? Handle(ViewerHudEventContext context,ViewerHudSettings settings)
 {
  // ManualOnly turns off every automatic path, so only ShowManual and the navigation calls can
  // produce a card.
  if(!settings.IsEnabled||settings.ManualOnly)return null;
  // A recall answer or a reference to the viewer surfaces them even when the context does not ask
  // for automatic surfacing.
  if(context.Recall==null&&!context.IsReferencedViewer&&!Eligible(context,settings))return null;
  if(context.IsRepeatedComment)
  {
   Remember(context.Viewer);
   if(PinnedViewerId.HasValue&&PinnedViewerId.Value!=context.Viewer.Id)
   {
    _waiting++;
    // Remember has already moved the index onto the pinned viewer, or onto 0 if that viewer has
    // left the history, so Current is what stays on screen, never animated.
    return Current is null?null:Build(Current,settings,false,_waiting);
   }
   FocusedViewerId=context.Viewer.Id;
   // Remember has just put this viewer at the front, so this sets the index to 0.
   _historyIndex=_history.FindIndex(x=>x.Id==context.Viewer.Id);
   // Repeated comments animate only when that setting is on and the mode is not Compact; a recall
   // or reference forces the expanded flag regardless.
   bool animate=settings.AnimateRepeatedComments&&settings.Mode!=ViewerHudMode.Compact;
   return Build(context.Viewer,settings,animate||context.Recall!=null||context.IsReferencedViewer,_waiting,context.Recall);
  }
  Remember(context.Viewer);
  if(PinnedViewerId.HasValue&&PinnedViewerId.Value!=context.Viewer.Id)
  {
   _waiting++;
   return Current is null?null:Build(Current,settings,false,_waiting);
  }
  FocusedViewerId=context.Viewer.Id;
  // Same front position as in the repeated-comment branch, which makes IsFollowingChat true again
  // once nothing is pinned.
  _historyIndex=_history.FindIndex(x=>x.Id==context.Viewer.Id);
  // New comments expand from the mode alone, in Expanded or AutoExpand, unlike repeated comments,
  // which depend on the animation setting.
  bool expand=settings.Mode==ViewerHudMode.Expanded||settings.Mode==ViewerHudMode.AutoExpand;
  return Build(context.Viewer,settings,expand||context.Recall!=null||context.IsReferencedViewer,_waiting,context.Recall);
 }

 public ViewerHudPresentation ShowManual(ViewerProfile viewer,ViewerHudSettings settings)
 {
  // Runs even with ManualOnly or a disabled HUD set, and does not check the pin, so it can show
  // someone other than the pinned viewer.
  Remember(viewer); FocusedViewerId=viewer.Id; _historyIndex=_history.FindIndex(x=>x.Id==viewer.Id);
  return Build(viewer,settings,settings.Mode!=ViewerHudMode.Compact,_waiting);
 }

 /// <summary>
 /// Pins whatever the index points at, including an older entry reached with Previous, and starts
 /// the waiting count over.
 /// </summary>
 public ViewerHudPresentation? PinCurrent(ViewerHudSettings settings)
 { if(Current is null)return null;PinnedViewerId=Current.Id;_waiting=0;return Build(Current,settings,settings.Mode!=ViewerHudMode.Compact,0); }

 /// <summary>
 /// Unpinning jumps back to the newest entry rather than staying on the viewer that was pinned.
 /// </summary>
 public ViewerHudPresentation? Unpin(ViewerHudSettings settings)
 { PinnedViewerId=null;_waiting=0;if(_history.Count==0)return null;_historyIndex=0;FocusedViewerId=_history[0].Id;return Build(_history[0],settings,settings.Mode!=ViewerHudMode.Compact,0); }

 /// <summary>
 /// Index 0 is newest, so Previous moves toward older entries with +1 and Next moves toward newer
 /// ones with -1.
 /// </summary>
 public ViewerHudPresentation? Previous(ViewerHudSettings settings)=>Move(1,settings);

 public ViewerHudPresentation? Next(ViewerHudSettings settings)=>Move(-1,settings);

 private ViewerHudPresentation? Move(int delta,ViewerHudSettings settings)
 { if(_history.Count==0)return null;_historyIndex=(_historyIndex+delta+_history.Count)%_history.Count;FocusedViewerId=_history[_historyIndex].Id;
  return Build(_history[_historyIndex],settings,settings.Mode!=ViewerHudMode.Compact,_waiting);
 }

 private void Remember(ViewerProfile viewer)
 { _history.RemoveAll(x=>x.Id==viewer.Id);_history.Insert(0,viewer);if(_history.Count>100)_history.RemoveAt(_history.Count-1);
  // A pin keeps the index on the pinned viewer as others push it down; if that viewer was evicted,
  // FindIndex gives -1 and the index falls back to 0.
  _historyIndex=PinnedViewerId.HasValue?Math.Max(0,_history.FindIndex(x=>x.Id==PinnedViewerId)):0; }

 private ViewerHudPresentation Build(ViewerProfile viewer,ViewerHudSettings settings,bool expand,int waiting,MemoryRecallAnswer?recall=null)
 {
  // The ranker gets the current UTC time for each build, so the same viewer can rank differently
  // from one call to the next.
  ViewerHudPresetService.Normalize(settings);var preset=ViewerHudPresetService.Active(settings);var ranked=_ranker.Build(viewer,DateTimeOffset.UtcNow);
  // Favorite wins over session count; otherwise 5 or more sessions is Regular, 2 to 4 is Returning
  // viewer, and 0 or 1 is New viewer.
  string state=viewer.IsFavorite?"Favorite / VIP":viewer.TotalSessionsSeen>=5?"Regular":viewer.TotalSessionsSeen>=2?"Returning viewer":"New viewer";
  // Takes the upper-cased first letter of the first two words, so "ada lovelace king" gives "AL";
  // the username is used only when the display name is empty.
  string initials=string.Concat((ranked.DisplayName.Length==0?viewer.Username:ranked.DisplayName).Split(' ',StringSplitOptions.RemoveEmptyEntries).Take(2).Select(x=>char.ToUpperInvariant(x[0])));
  var blocks=SelectBlocks(viewer,ranked,state,preset,settings.LiveInformation,out int memoriesNotShown);
  // Facts are the subset of blocks that have a fact category; blocks such as Avatar or FirstSeen
  // stay in the block list but produce no fact.
  var facts=blocks.Where(x=>x.Block!=ViewerHudBlock.SuggestedResponse&&ToFactCategory(x.Block)!=null).Select(x=>new ViewerHudFact(ToFactCategory(x.Block)!.Value,x.Eyebrow,x.Value,x.Order)).ToArray();
  string? suggestedResponse=blocks.FirstOrDefault(x=>x.Block==ViewerHudBlock.SuggestedResponse)?.Value;
  // The answer matches this viewer exactly or is withheld.
  var matchingRecall=recall!=null&&recall.ViewerProfileId==viewer.Id?recall:null;
  // An empty or whitespace name yields no letters, so the presentation shows "?" as the initials.
  return new(viewer.Id,ranked.DisplayName,ranked.Username,string.IsNullOrWhiteSpace(initials)?"?":initials,state,ranked.LastSeen,ranked.SessionSummary,
   facts,suggestedResponse,expand,waiting,blocks,matchingRecall,memoriesNotShown);
 }

 /// <summary>Chooses context-aware overlay data without falling back to unrelated facts.</summary>
 public static IReadOnlyList<ViewerHudBlockContent> SelectBlocks(ViewerProfile viewer,ViewerCardPresentation ranked,string state,ViewerHudPreset preset)
 =>SelectBlocks(viewer,ranked,state,preset,new());

 /// <summary>Chooses content and applies the person's live-information preferences.</summary>
 public static IReadOnlyList<ViewerHudBlockContent> SelectBlocks(ViewerProfile viewer,ViewerCardPresentation ranked,string state,ViewerHudPreset preset,
  LiveInformationPreferences preferences)
 =>SelectBlocks(viewer,ranked,state,preset,preferences,out _);

 /// <summary>
 /// Temporal meaning comes from the viewer's timezone rather than transport clocks. Upcoming wins over passed
 /// meaning because the overlay should be useful now; finished dated memories collapse into one follow-up slot.
 /// </summary>
 public static IReadOnlyList<ViewerHudBlockContent> SelectBlocks(ViewerProfile viewer,ViewerCardPresentation ranked,
  string state,ViewerHudPreset preset,LiveInformationPreferences preferences,out int memoriesNotShown,
  DateTimeOffset? now=null,TimeZoneInfo? zone=null)
 {
  // Callers can pass a fixed time and zone, which makes the temporal routing repeatable; otherwise
  // the current UTC time is used.
  var at=now??DateTimeOffset.UtcNow;
  var memories=LiveSurfacing.EligibleAndRanked(viewer,preferences,at,zone);
  // Keeps unresolved reminders that have no due date or were due no more than one day ago, soonest
  // first, with undated ones ahead of dated ones; at most 4 are taken even if the preset asks for
  // more.
  var reminders=preferences.AllowsAutomaticSurfacing(LiveInformationCategory.Reminders)
   ?viewer.Reminders.Where(x=>!x.IsResolved&&(x.DueAt==null||x.DueAt>=at.AddDays(-1)))
    .OrderBy(x=>x.DueAt).Take(Math.Clamp(preset.MaximumReminders,0,4)).Select(x=>NormalizePrompt(x.Text)).ToArray()
   : Array.Empty<string>();
  // Memories keep their ranked order; any memory SlotFor routes nowhere is dropped here and is not
  // counted in memoriesNotShown.
  var slots=MemorySlots(memories,at,zone);
  int maximumMemories=Math.Max(0,preset.MaximumApprovedMemories);
  // A zero or negative preset maximum shows no memories, and then every slot counts as not shown,
  // so 7 slots with a maximum of 5 leave 2.
  var memoryBlocks=slots.Take(maximumMemories).ToList();
  // Honest about what fell off the card. The surface says there is more rather than pretending there
  // was never anything else — a number the HUD could show instead of silently shrinking.
  memoriesNotShown=Math.Max(0,slots.Count-memoryBlocks.Count);
  var output=new List<ViewerHudBlockContent>();int order=0,memoryIndex=0;bool emittedMemories=false;
  // Distinct stops a block listed twice from producing duplicate content.
  foreach(var block in preset.Blocks.Distinct())
  {
   // The first memory block in the preset marks where the whole memory span goes, whatever its own
   // kind; later memory blocks add nothing.
   if(IsMemoryBlock(block))
   {
    if(emittedMemories)continue;
    emittedMemories=true;
    foreach(var memory in memoryBlocks)
    {
     // Only the first memory in the span gets the first flag set; the temporal label comes from
     // the same memory that decides the slot.
     output.Add(new(memory.Block,MemoryEyebrow(memory.Block,memory.Memory.Category),memory.Memory.Summary.Trim(),order++,memoryIndex==0,false,
      MemoryTemporal.StateOf(memory.Memory,at,zone)?.Label,memory.Memory.Category,memory.Memory.Id){
       Accent = MemoryColors.Resolve(memory.Memory)});
     memoryIndex++;
    }
    continue;
   }
   // Blocks whose guard fails, such as FavoriteVipBadge for a non-favorite, reach the default arm
   // and produce nothing; follow-ups come only from memory slots.
   IEnumerable<string> candidates=block switch{
    ViewerHudBlock.Avatar=>[viewer.AvatarUrl??ranked.DisplayName],
    ViewerHudBlock.DisplayName=>[ranked.DisplayName],
    ViewerHudBlock.Username when !string.IsNullOrWhiteSpace(ranked.Username)=>[ranked.Username],
    ViewerHudBlock.ViewerStatus=>[state.ToUpperInvariant()],
    ViewerHudBlock.FavoriteVipBadge when viewer.IsFavorite=>["FAVORITE / VIP"],
    ViewerHudBlock.ImportantReminder=>reminders,
    ViewerHudBlock.SuggestedFollowUp=>Array.Empty<string>(),
    ViewerHudBlock.SuggestedResponse=>Array.Empty<string>(),
    ViewerHudBlock.OngoingStory=>memories.Where(x=>x.Category==MemoryCategory.Other&&(x.Details?.Contains("story",StringComparison.OrdinalIgnoreCase)==true||x.Summary.Contains("story",StringComparison.OrdinalIgnoreCase))).Select(x=>x.Summary),
    ViewerHudBlock.ManualNotes=>viewer.Notes.OrderByDescending(x=>x.UpdatedAt).Select(x=>x.Text).Concat(
     string.IsNullOrWhiteSpace(viewer.ManualNotes)?Array.Empty<string>():[viewer.ManualNotes]),
    ViewerHudBlock.LastSeen=>[ranked.LastSeen],
    ViewerHudBlock.FirstSeen=>[viewer.FirstSeenAt.ToLocalTime().ToString("MMM d, yyyy")],
    ViewerHudBlock.SessionsSeen=>[$"{viewer.TotalSessionsSeen} streams"],
    ViewerHudBlock.CommentCount=>[$"{viewer.TotalCommentsObserved:N0} comments"],
    ViewerHudBlock.SupporterStatus=>viewer.Activities.Any(x=>x.EventType is ChatEventType.Subscription or ChatEventType.Cheer)?["Supporter"]:Array.Empty<string>(),
    _=>Array.Empty<string>(),
   };
   // Blank candidates are skipped before counting, so a block can still show its one value if an
   // earlier candidate was empty; reminders may show several, up to the preset maximum and the
   // earlier cap of 4.
   foreach(string value in candidates.Where(x=>!string.IsNullOrWhiteSpace(x)).Take(Math.Max(0,(block==ViewerHudBlock.ImportantReminder?preset.MaximumReminders:1))))
   {
    // The second flag relies on LastSeen through SupporterStatus being declared next to each other
    // in the enum, so changing that order changes which blocks are flagged.
    output.Add(new(block,Eyebrow(block),value.Trim(),order++,block is ViewerHudBlock.ImportantReminder or ViewerHudBlock.SuggestedFollowUp or ViewerHudBlock.SuggestedResponse,block is >=ViewerHudBlock.LastSeen and <=ViewerHudBlock.SupporterStatus));
   }
  }
  // A preset without any memory block still shows the memories after everything else, with no slot
  // flagged as first.
  if(!emittedMemories&&memoryBlocks.Count>0)foreach(var memory in memoryBlocks)
    output.Add(new(memory.Block,MemoryEyebrow(memory.Block,memory.Memory.Category),memory.Memory.Summary.Trim(),order++,false,false,
     MemoryTemporal.StateOf(memory.Memory,at,zone)?.Label,memory.Memory.Category,memory.Memory.Id){
      Accent = MemoryColors.Resolve(memory.Memory)});
  return output;
 }

 /// <summary>Only the memory span is dynamic; every fixed Beacon block remains a single produced slot.</summary>
 private static bool IsMemoryBlock(ViewerHudBlock block)=>block is ViewerHudBlock.UpcomingEvent or ViewerHudBlock.Birthdays
  or ViewerHudBlock.Pets or ViewerHudBlock.Work or ViewerHudBlock.School or ViewerHudBlock.Hobbies or ViewerHudBlock.Goals
  or ViewerHudBlock.Family or ViewerHudBlock.BroadLocation or ViewerHudBlock.OtherApprovedMemories;

 /// <summary>
 /// Carries the matched ViewerMemory with each slot. Matching by text goes wrong the moment Beacon
 /// consolidates a paraphrase: the card would show the paraphrase while colouring it as whatever category
 /// happened to share that sentence. Pairing at selection time keeps the colour on the memory it describes.
 /// </summary>
 private static List<(ViewerHudBlock Block,ViewerMemory Memory)> MemorySlots(
  IReadOnlyList<ViewerMemory>memories,DateTimeOffset now,TimeZoneInfo?zone)
 => memories.SelectMany(memory=>SlotFor(memory,now,zone) is {}block
  ?new[]{(block,memory)}:Array.Empty<(ViewerHudBlock,ViewerMemory)>()).ToList();

 /// <summary>
 /// Temporal routing uses the viewer's clock rather than UTC arithmetic. An exact or recently passed
 /// dated memory is a follow-up queue candidate; it never becomes permanently historical on the HUD.
 /// </summary>
 private static ViewerHudBlock? SlotFor(ViewerMemory memory,DateTimeOffset now,TimeZoneInfo?zone)
 {
  // A one-off dated memory whose date has passed is either a follow-up candidate or left out
  // entirely; the HUD never keeps counting down to a date that is no longer present tense.
  if(memory.Occurrence is{Recurrence:OccurrenceRecurrence.None}
   &&LiveSurfacing.DateHasPassed(memory,now,zone))
   return MemoryTemporal.StateOf(memory,now,zone) is{}transient
    &&transient.Relevance==TemporalRelevance.FollowUp?ViewerHudBlock.SuggestedFollowUp:null;
  if(memory.Occurrence==null&&LiveSurfacing.DateHasPassed(memory,now,zone))
   return ViewerHudBlock.OtherApprovedMemories;
  return memory.Category switch{
   MemoryCategory.Birthday=>ViewerHudBlock.Birthdays,
   MemoryCategory.Milestones or MemoryCategory.UpcomingEvents or MemoryCategory.Travel
    =>memory.Summary.Contains("birthday",StringComparison.OrdinalIgnoreCase)?ViewerHudBlock.Birthdays:ViewerHudBlock.UpcomingEvent,
   MemoryCategory.Pets=>ViewerHudBlock.Pets,
   MemoryCategory.Work=>ViewerHudBlock.Work,
   MemoryCategory.Education=>ViewerHudBlock.School,
   MemoryCategory.Hobbies or MemoryCategory.Activity=>ViewerHudBlock.Hobbies,
   MemoryCategory.Goals=>ViewerHudBlock.Goals,
   MemoryCategory.Family or MemoryCategory.Relationship or MemoryCategory.Friends=>ViewerHudBlock.Family,
   MemoryCategory.BroadLocation=>ViewerHudBlock.BroadLocation,_=>ViewerHudBlock.OtherApprovedMemories};
 }

 /// <summary>
 /// Follow-up slots keep the label of their role; every other memory slot is labelled by its subject.
 /// </summary>
 private static string MemoryEyebrow(ViewerHudBlock block,MemoryCategory subject)
  =>block==ViewerHudBlock.SuggestedFollowUp?Eyebrow(block):MemorySubjects.Label(subject);


 /// <summary>Follow-up prompts are answers to the viewer, never instructions to the operator.</summary>
 public static string NormalizePrompt(string value)
 { string text=value.Trim();bool changed=true;
  // After each removed prefix the scan starts over, so stacked prefixes such as "Follow-up: Ask
  // about: …" are all removed; straight and curly quotes, colons and dashes are trimmed from both
  // ends.
  while(changed){changed=false;foreach(var prefix in new[]{"Follow up naturally:","Follow-up:","Follow up:","Ask about:","Ask about"})
   if(text.StartsWith(prefix,StringComparison.OrdinalIgnoreCase)){text=text[prefix.Length..].Trim(' ',':','-','“','”','"');changed=true;break;}}
  // Drops only "Ask " and keeps "how ", so the next rewrite can match.
  if(text.StartsWith("Ask how ",StringComparison.OrdinalIgnoreCase))text=text[4..];
  // For example, "Follow up: Ask how the exam went?" becomes "how the exam went?" and then "How
  // did the exam go", without the question mark.
  text=Regex.Replace(text,@"^how (.+) went[?.]?$","How did $1 go",RegexOptions.IgnoreCase);
  // An input that was only a prefix becomes empty; otherwise the first letter is upper-cased.
  return text.Length==0?string.Empty:char.ToUpperInvariant(text[0])+text[1..]; }

 /// <summary>
 /// With birthday left null, all summaries in the category pass; true keeps only summaries
 /// mentioning "birthday", false keeps only those that do not.
 /// </summary>
 private static IEnumerable<string>Category(IEnumerable<ViewerMemory>memories,MemoryCategory category,bool?birthday=null)
 =>memories.Where(x=>x.Category==category&&(!birthday.HasValue||x.Summary.Contains("birthday",StringComparison.OrdinalIgnoreCase)==birthday.Value)).Select(x=>x.Summary);

 /// <summary>
 /// UpcomingEvent and Birthdays both map to UpcomingEvents; memory-only blocks such as
 /// OtherApprovedMemories and every fixed block return null.
 /// </summary>
 private static MemoryCategory?ToMemoryCategory(ViewerHudBlock block)=>block switch{
  ViewerHudBlock.Pets=>MemoryCategory.Pets,
  ViewerHudBlock.Work=>MemoryCategory.Work,
  ViewerHudBlock.School=>MemoryCategory.Education,
  ViewerHudBlock.Hobbies=>MemoryCategory.Hobbies,
  ViewerHudBlock.Goals=>MemoryCategory.Goals,
  ViewerHudBlock.Family=>MemoryCategory.Family,
  ViewerHudBlock.BroadLocation=>MemoryCategory.BroadLocation,
  ViewerHudBlock.UpcomingEvent or ViewerHudBlock.Birthdays=>MemoryCategory.UpcomingEvents,
  _=>null,
 };


 /// <summary>Human label shown above a block's content. Never confuses Birthdays with family.</summary>
 private static string Eyebrow(ViewerHudBlock block)=>block switch{
  ViewerHudBlock.ImportantReminder=>"DON'T FORGET",
  ViewerHudBlock.SuggestedFollowUp=>"ASK ABOUT",
  ViewerHudBlock.Pets or ViewerHudBlock.Work or ViewerHudBlock.School or ViewerHudBlock.Hobbies or ViewerHudBlock.Goals
   or ViewerHudBlock.Family or ViewerHudBlock.BroadLocation or ViewerHudBlock.OtherApprovedMemories=>"REMEMBER",
  ViewerHudBlock.UpcomingEvent=>"COMING UP",
  ViewerHudBlock.OngoingStory=>"ONGOING STORY",
  ViewerHudBlock.Birthdays=>"BIRTHDAY",
  ViewerHudBlock.LastSeen=>"LAST SEEN",
  ViewerHudBlock.FirstSeen=>"FIRST SEEN",
  ViewerHudBlock.SessionsSeen=>"SESSIONS",
  ViewerHudBlock.CommentCount=>"COMMENTS",
  ViewerHudBlock.SupporterStatus=>"SUPPORTER",
  _=>string.Empty};

 /// <summary>
 /// Returns null for Avatar, DisplayName, ViewerStatus, FavoriteVipBadge, FirstSeen, CommentCount,
 /// SupporterStatus and OtherApprovedMemories, which keeps them out of the fact list.
 /// </summary>
 private static ViewerHudFactCategory?ToFactCategory(ViewerHudBlock block)=>block switch{
  ViewerHudBlock.Username=>ViewerHudFactCategory.Identity,ViewerHudBlock.ImportantReminder=>ViewerHudFactCategory.Reminders,
  ViewerHudBlock.SuggestedFollowUp=>ViewerHudFactCategory.SuggestedFollowUp,
  ViewerHudBlock.SuggestedResponse=>ViewerHudFactCategory.SuggestedResponse,
  ViewerHudBlock.UpcomingEvent=>ViewerHudFactCategory.UpcomingEvents,
  ViewerHudBlock.OngoingStory=>ViewerHudFactCategory.OngoingStories,ViewerHudBlock.Birthdays=>ViewerHudFactCategory.Birthdays,
  ViewerHudBlock.Pets=>ViewerHudFactCategory.Pets,ViewerHudBlock.Work=>ViewerHudFactCategory.Work,
  ViewerHudBlock.School=>ViewerHudFactCategory.School,ViewerHudBlock.Hobbies=>ViewerHudFactCategory.Hobbies,
  ViewerHudBlock.Goals=>ViewerHudFactCategory.Goals,ViewerHudBlock.Family=>ViewerHudFactCategory.Family,
  ViewerHudBlock.BroadLocation=>ViewerHudFactCategory.Location,ViewerHudBlock.ManualNotes=>ViewerHudFactCategory.ManualNotes,
  ViewerHudBlock.LastSeen=>ViewerHudFactCategory.LastSeen,ViewerHudBlock.SessionsSeen=>ViewerHudFactCategory.SessionCount,_=>null,
 };

 private static bool Eligible(ViewerHudEventContext context,ViewerHudSettings settings)
 {
  // Automatic surfacing depends only on the context flag; Handle checks recall and references
  // separately before calling this.
  return context.ShouldAutoSurface;
 }
}
