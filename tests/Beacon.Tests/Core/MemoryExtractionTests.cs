/*
 * Tests the rule-based memory pipeline that turns a chat line into memory candidates. An
 * eligibility gate decides whether a line is worth remembering, a privacy classifier grades its
 * sensitivity, and extraction produces a candidate with category, rewritten summary and optional
 * follow-up and expiry times. Transition reading spots corrections, retractions and endings and
 * ties them to a memory the viewer already has, so they update it instead of duplicating it. The
 * shared ExtractAsync and Memory helpers build the extraction calls and saved memories.
 */
using Beacon.Core;
using Xunit;
using static Beacon.Tests.Core.CoreTestData;

namespace Beacon.Tests.Core;

public sealed class MemoryExtractionTests
{
    [Fact]
    public async Task Chat_lines_become_memory_candidates()
    {
        // The summary is rewritten to "Dog named Max", dropping the age and "today".
        var dog = Assert.Single(await ExtractAsync("my dog Max turned 3 today"));
        Assert.Equal((MemoryCategory.Pets, "Dog named Max", SensitivityLevel.Normal), (dog.Category, dog.ProposedSummary, dog.SensitivityLevel));

        // The job is a lasting fact: it is followed up on its day and does not expire.
        var job = Assert.Single(await new LocalRuleMemoryExtractionService().ExtractAsync(
            new MemoryExtractionContext(new ViewerProfile(), "I start my new job at the bakery next Monday", [], [], [], Now, Guid.NewGuid(), Now),
            new MemoryIntelligenceSettings()));
        Assert.Equal(MemoryCategory.Work, job.Category);
        Assert.Equal(MemoryCategory.Work, Assert.Single(await ExtractAsync("I fix cars for a living")).Category);
        // "next Monday" is resolved to a calendar day at midnight UTC.
        Assert.Equal(new DateTimeOffset(2026, 12, 21, 0, 0, 0, TimeSpan.Zero), job.FollowUpAt);
        Assert.Null(job.ExpiresAt);

        // Small talk yields no candidates.
        Assert.Empty(await ExtractAsync("hey everyone!!"));
    }

    [Fact]
    public async Task An_upcoming_event_is_followed_up_on_its_day_and_expires_two_weeks_later()
    {
        var game = Assert.Single(await ExtractAsync("got a game next Saturday"));
        Assert.Equal(MemoryCategory.UpcomingEvents, game.Category);
        Assert.Equal(new DateTimeOffset(2026, 12, 26, 0, 0, 0, TimeSpan.Zero), game.FollowUpAt);
        // An upcoming event expires 14 days after its follow-up day.
        Assert.Equal(game.FollowUpAt!.Value.AddDays(14), game.ExpiresAt);
        // A recurring schedule gets no follow-up date even though it names "next Monday".
        Assert.Null(Assert.Single(await ExtractAsync("I have piano lessons a couple of times a week starting next Monday")).FollowUpAt);
    }

    [Fact]
    public void Eligibility_says_what_is_worth_remembering()
    {
        var dog = MemoryEligibilityGate.Evaluate("my dog Max turned 3 today");
        Assert.True(dog.IsUseful);
        // A line about the viewer's own pet is read as a relationship of the viewer.
        Assert.Equal(MemorySubjectRole.ViewerRelationship, dog.SubjectRole);
        Assert.False(MemoryEligibilityGate.Evaluate("hey everyone!!").IsUseful);
        // A summary that contradicts its source line ("hates" against "loves") is not entailed by
        // it.
        Assert.False(MemorySemanticIntegrity.IsEntailed("Dog named Max hates walks", "my dog Max loves walks"));
    }

    /// <summary>
    /// Addresses and passwords are Blocked, medical details need review, ordinary lines are Normal.
    /// </summary>
    [Theory]
    [InlineData("I live at 42 Maple Street", SensitivityLevel.Blocked)]
    [InlineData("my password is hunter2", SensitivityLevel.Blocked)]
    [InlineData("I was diagnosed with diabetes last year", SensitivityLevel.ReviewRequired)]
    [InlineData("I had surgery on my knee", SensitivityLevel.ReviewRequired)]
    [InlineData("my dog Max turned 3 today", SensitivityLevel.Normal)]
    public void Privacy_classifier_sorts_addresses_and_medical_details(string line, SensitivityLevel expected) =>
        Assert.Equal(expected, MemoryPrivacyClassifier.Classify(line));

    // A null summary: nothing is remembered (negated, hypothetical, past, chat, passing states, chores, game play).
    [Theory]
    [InlineData("I don't have a dog", null)]
    [InlineData("if I had a dog I'd name him Max", null)]
    [InlineData("I might get a puppy next month", null)]
    [InlineData("I'm not getting a dog", null)]
    [InlineData("learning a lot from you", null)]
    [InlineData("joined the stream!", null)]
    [InlineData("my recital was last Saturday", null)]
    [InlineData("i'm in bed now lol", null)]
    [InlineData("I'm broke after getting a dog", null)]
    [InlineData("my setup is trash", null)]
    [InlineData("i brush my teeth every morning", null)]
    [InlineData("i mow the lawn every saturday", null)]
    [InlineData("i'm hardstuck in silver 2 for 3 months", null)]
    [InlineData("i get up at 4 every day for my shift at the bakery", "Get up at 4 every day for my shift at the bakery")]
    [InlineData("interview tomorrow", "Interview is tomorrow")]
    [InlineData("my flight lands on Friday", "Flight lands on Friday")]
    [InlineData("new job!", "New job")]
    [InlineData("I moved to Leeds", "Moved to Leeds")]
    [InlineData("I lost about twenty pounds", "Lost about twenty pounds")]
    [InlineData("have a car now", "Have a car now")]
    [InlineData("allergic to peanuts", "Allergic to peanuts")]
    [InlineData("I quit smoking a year ago", "Quit smoking a year ago")]
    [InlineData("my sister is a nurse", "Sister is a nurse")]
    [InlineData("moved back to Ohio", "Moved back to Ohio")]
    [InlineData("it's been 3 years since my move", "3 years since my move")]
    [InlineData("my hair is blue", "Hair is blue")]
    [InlineData("my favourite game is Halo, actually it's Minecraft", "Favorite game is Minecraft")]
    public async Task Only_what_is_worth_keeping_is_remembered(string line, string? summary)
    {
        // The gate and extraction agree: a line is useful exactly when a summary is produced;
        // summaries drop leading "I"/"my", start with a capital, spell "Favorite" in US form, and
        // after "actually" keep the corrected value.
        Assert.Equal(summary is not null, MemoryEligibilityGate.Evaluate(line).IsUseful);
        Assert.Equal(summary, (await ExtractAsync(line)).SingleOrDefault()?.ProposedSummary);
    }

    [Fact]
    public async Task A_blocked_privacy_class_is_never_extracted_and_review_required_is_flagged()
    {
        // A blocked fragment discards the whole line, including the harmless part about the dog.
        Assert.Empty(await ExtractAsync("I live at 42 Maple Street, my dog Max loves it"));
        var health = Assert.Single(await ExtractAsync("I was diagnosed with diabetes last year"));
        Assert.Equal(SensitivityLevel.ReviewRequired, health.SensitivityLevel);
    }

    [Fact]
    public void Corrections_are_read_and_matched_to_the_memory_they_update()
    {
        var reading = MemoryStateTransition.Read("actually his name is Rex");
        // The correction is read as a new Name value, "Rex", marked as a repair.
        Assert.Equal((MemoryTransitionKind.Correction, MemoryDetailSlot.Name, "Rex", true), (reading.Kind, reading.DetailSlot, reading.DetailValue, reading.IsRepair));
        Assert.Equal(MemoryTransitionKind.Retraction, MemoryStateTransition.Read("the interview got cancelled").Kind);
        // Merging an Age detail replaces the part after the comma: "Dog named Rex, 3" becomes "Dog
        // named Rex, sixteen".
        Assert.Equal("Dog named Rex, sixteen", MemoryStateTransition.MergeDetail("Dog named Rex, 3", MemoryDetailSlot.Age, "sixteen"));

        var denver = Memory(MemoryCategory.BroadLocation, "Lives in Denver");
        var moved = new MemoryCandidate(MemoryCategory.BroadLocation, "Moved to Austin", "", "I moved to Austin", .9m, .9m, SensitivityLevel.Normal, null, null, false, "");
        // A move in the same category is found to supersede the saved "Lives in Denver".
        var match = MemoryUpdateDetector.Detect(moved, [denver]);
        Assert.Equal((denver.Id, MemoryUpdateKind.Supersession), (match!.MemoryId, match.Kind));
    }

    [Fact]
    public async Task A_correction_supersedes_the_saved_memory()
    {
        var viewer = new ViewerProfile();
        var max = Memory(MemoryCategory.Pets, "Dog named Max");
        viewer.Memories.Add(max);

        // A correction naming no pet is still linked to the saved pet memory, and the new summary
        // is built from it.
        var rex = Assert.Single(await ExtractAsync("actually his name is Rex", viewer));
        Assert.Equal(("Dog named Rex", max.Id, MemoryTransitionKind.Correction), (rex.ProposedSummary, rex.RelatedMemoryId, rex.TransitionPlan!.Kind));
    }

    [Fact]
    public async Task A_retraction_or_an_end_of_a_saved_memory_is_proposed_for_review()
    {
        var viewer = new ViewerProfile();
        var interview = Memory(MemoryCategory.Work, "Has a job interview next Friday", Now.AddDays(11));
        viewer.Memories.Add(interview);

        var cancelled = Assert.Single(await ExtractAsync("the interview got cancelled", viewer));
        Assert.Equal((interview.Id, MemoryTransitionKind.Retraction), (cancelled.RelatedMemoryId, cancelled.TransitionPlan!.Kind));
        // The commit policy lets the retraction of the saved memory proceed.
        Assert.True(MemoryCandidateCommitPolicy.Allows(cancelled, viewer.Memories, MemoryEligibilityService.Deterministic));

        // Ending the saved job is an update of it, not its duplicate.
        var worker = new ViewerProfile();
        var bakery = Memory(MemoryCategory.Work, "Works at the bakery");
        worker.Memories.Add(bakery);
        // Quitting the saved job is read as a cessation linked to that memory.
        var quit = Assert.Single(await ExtractAsync("I quit my job at the bakery", worker));
        Assert.Equal((bakery.Id, MemoryTransitionKind.Cessation), (quit.RelatedMemoryId, quit.TransitionPlan!.Kind));
    }
}
