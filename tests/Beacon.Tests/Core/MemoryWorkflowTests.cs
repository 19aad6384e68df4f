/*
 * Tests the memory suggestion workflow over an in-memory repository holding a single viewer.
 * Candidates from extraction become pending suggestions that can be accepted into memories,
 * snoozed, denied or expired, and consent rules such as sensitivity, opt-out and suppressed
 * categories can refuse them.
 */
using Beacon.Core;
using Xunit;
using static Beacon.Tests.Core.CoreTestData;

namespace Beacon.Tests.Core;

public sealed class MemoryWorkflowTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with a fresh repository and
    /// viewer.
    /// </summary>
    private readonly Guid creator = Guid.NewGuid();
    private readonly InMemoryBeaconRepository repository = new();
    private readonly ViewerProfile sam;
    private readonly MemoryWorkflowService workflow;

    public MemoryWorkflowTests()
    {
        sam = new ViewerProfile { CreatorAccountId = creator, DisplayName = "Sam" };
        repository.Viewers.Add(sam);
        workflow = new MemoryWorkflowService(repository);
    }

    /// <summary>
    /// Expects extraction to yield exactly one candidate for the line.
    /// </summary>
    private async Task<MemorySuggestion?> SuggestAsync(string line) =>
        await workflow.CreateAutomatedCandidateSuggestionAsync(creator, sam.Id, Assert.Single(await ExtractAsync(line, sam)));

    [Fact]
    public async Task Suggest_accept_deny_snooze_and_suppress()
    {
        var job = await SuggestAsync("I start my new job at the bakery next Monday");
        Assert.Equal((SuggestionStatus.Pending, MemoryCategory.Work), (job!.Status, job.Category));
        var memory = await workflow.AcceptAsync(creator, job.Id);
        // Accepting copies the candidate's summary and follow-up time into the new memory.
        Assert.Equal(("Start my new job at the bakery next Monday", job.FollowUpAt), (memory!.Summary, memory.FollowUpAt));

        var dog = await SuggestAsync("my dog Max turned 3 today");
        await workflow.SnoozeAsync(creator, dog!.Id, Now.AddDays(1));
        Assert.Equal((SuggestionStatus.Snoozed, Now.AddDays(1)), (dog.Status, dog.SnoozedUntil));
        await workflow.DenyAsync(creator, dog.Id);
        Assert.Equal(SuggestionStatus.Denied, dog.Status);
        // Denial is final: a later snooze leaves the suggestion Denied.
        await workflow.SnoozeAsync(creator, dog.Id, Now.AddDays(2));
        Assert.Equal(SuggestionStatus.Denied, dog.Status);

        await workflow.SuppressCategoryAsync(creator, sam.Id, MemoryCategory.Pets);
        await workflow.SuppressCategoryAsync(creator, sam.Id, MemoryCategory.Birthday);
        // Suppressed categories are stored comma-joined in alphabetical order, not call order, and
        // a suppressed category stops extraction.
        Assert.Equal("Birthday,Pets", sam.SuppressedMemoryCategories);
        Assert.Empty(await ExtractAsync("my cat is named Luna", sam));
    }

    [Fact]
    public async Task Consent_rules_refuse_what_must_not_be_saved()
    {
        var blocked = new MemoryCandidate(MemoryCategory.BroadLocation, "Lives at 42 Maple Street", "", "I live at 42 Maple Street", .9m, .9m, SensitivityLevel.Blocked, null, null, false, "");
        // A blocked candidate never becomes a suggestion.
        Assert.Null(await workflow.CreateCandidateSuggestionAsync(creator, sam.Id, blocked));

        var health = await SuggestAsync("I was diagnosed with diabetes last year");
        // A review-required suggestion is accepted only with an edited summary.
        Assert.Null(await workflow.AcceptAsync(creator, health!.Id));
        Assert.Equal("Has diabetes", (await workflow.AcceptAsync(creator, health.Id, "Has diabetes"))!.Summary);

        sam.MemoryOptOut = true;
        Assert.Null(await workflow.CreateSuggestionAsync(creator, sam.Id, new MemorySuggestionDraft(MemoryCategory.Pets, "Dog named Max", "", "my dog Max", .9m)));
        // Suppressing for an unknown viewer throws.
        await Assert.ThrowsAsync<InvalidOperationException>(() => workflow.SuppressCategoryAsync(creator, Guid.NewGuid(), MemoryCategory.Pets));
    }

    [Fact]
    public async Task A_pending_suggestion_is_withdrawn_when_its_event_is_called_off()
    {
        var interview = await SuggestAsync("I have a job interview next Friday");
        var retraction = Assert.Single(await ExtractAsync("the interview got cancelled", sam));

        // A retraction creates no suggestion and expires the pending one it calls off.
        Assert.Null(await workflow.CreateAutomatedCandidateSuggestionAsync(creator, sam.Id, retraction));
        Assert.Equal(SuggestionStatus.Expired, interview!.Status);
    }
}
