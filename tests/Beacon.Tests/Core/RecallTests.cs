/*
 * Exercises memory recall for one creator's viewers: detecting a question's intent and answering
 * it from the asker's own memories, redirecting a question that @-mentions another viewer to that
 * viewer's memories, and keyword search across all viewers. Both profiles share one creator id and
 * only Sam holds memories, so every positive result has to point at the dog memory.
 */
using Beacon.Core;
using Xunit;
using static Beacon.Tests.Core.CoreTestData;

namespace Beacon.Tests.Core;

public sealed class RecallTests
{
    private static readonly Guid Creator = Guid.NewGuid();
    private readonly ViewerProfile sam = new() { CreatorAccountId = Creator, DisplayName = "Sam", Username = "sam" };
    private readonly ViewerProfile jo = new() { CreatorAccountId = Creator, DisplayName = "Jo", Username = "jo_plays" };
    private readonly ViewerMemory max = Memory(MemoryCategory.Pets, "Dog named Max");

    public RecallTests()
    {
        sam.Memories.Add(max);
        sam.Memories.Add(Memory(MemoryCategory.Work, "Works at the bakery"));
        // Every memory is given the shared creator id; the search test depends on it, because a
        // search under a fresh creator id must come back empty.
        sam.Memories.ForEach(m => m.CreatorAccountId = Creator);
    }

    private static ChatEvent Comment(ViewerProfile from, string text) => new(from.Username, from.Username, from.DisplayName, ChatEventType.Comment, text, Now);

    [Fact]
    public void Recall_answers_whats_my_dog_called()
    {
        var intent = MemoryRecall.DetectIntent("what's my dog called?");
        Assert.Equal(("pet", MemoryCategory.Pets), (intent!.Topic, intent.Category));
        Assert.Equal(max.Id, MemoryRecall.Answer(sam, "what's my dog called?", intent, Now)!.MemoryId);

        var answer = new MemoryRecallService().Recall(sam, Comment(sam, "what's my dog called?"));
        Assert.Equal(("Dog named Max", "Sam"), (answer!.Answer, answer.AskedBy));
        // A statement that mentions the dog is not a question, so no intent is detected.
        Assert.Null(MemoryRecall.DetectIntent("my dog Max turned 3 today"));
        // Sam has no cat memory, so recall yields nothing rather than falling back to the dog.
        Assert.Null(new MemoryRecallService().Recall(sam, Comment(sam, "what's my cat called?")));
    }

    [Fact]
    public void A_message_about_another_viewer_is_redirected_to_them()
    {
        // Jo is the speaker here; the @sam mention picks Sam from the candidates, while the same
        // question with no mention resolves to no one.
        Assert.Same(sam, MentionedViewerResolver.Resolve("@sam what's your dog called?", [sam, jo], jo));
        Assert.Null(MentionedViewerResolver.Resolve("what's your dog called?", [sam, jo], jo));
        Assert.Equal("Sam", MentionedViewerResolver.NormalizeIdentity("𝐒𝐚𝐦"));

        var focus = ReferencedViewerFlow.Resolve(Comment(jo, "@sam what's your dog called?"), jo, [sam, jo], new MemoryRecallService());
        Assert.True(focus.Redirects);
        // The answer comes from Sam's memory, but AskedBy keeps Jo, the viewer who actually asked.
        Assert.Equal((max.Id, "Jo"), (focus.Recall!.MemoryId, focus.Recall.AskedBy));
        Assert.False(ReferencedViewerFlow.Resolve(Comment(jo, "hi all"), jo, [sam, jo], new MemoryRecallService()).Redirects);
    }

    [Fact]
    public void Search_finds_memories_across_viewers()
    {
        var search = new AskWelriTiaSearchService();
        var dog = Assert.Single(search.Search(Creator, [sam, jo], "who has a dog?"));
        Assert.Equal((sam.Id, max.Id, "Dog named Max"), (dog.ViewerId, dog.MemoryId, dog.MemoryText));
        // Naming Sam in the question still leads to the one dog memory.
        Assert.Equal(max.Id, Assert.Single(search.Search(Creator, [sam, jo], "what does Sam say about his dog?")).MemoryId);
        Assert.Empty(search.Search(Guid.NewGuid(), [sam, jo], "who has a dog?"));
        Assert.Empty(search.Search(Creator, [sam, jo], "   "));
    }
}
