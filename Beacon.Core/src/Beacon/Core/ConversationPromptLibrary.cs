/*
 * Supplies conversation prompts from a fixed in-memory bank grouped by idea category, and builds
 * more prompts from a creator's learned topics. All turns each bank entry into a
 * ConversationPrompt tagged with its category. ForTopics fills each question template with the
 * label of every topic that has UseForPrompts set, tags the results as LearnedTopic and links each
 * one to its topic's Id. Both return a newly built list on every call. Count totals the bank sizes
 * without building any prompts.
 */
namespace Beacon.Core;

public static class ConversationPromptLibrary
{
    /// <summary>
    /// Bank of fixed prompts keyed by category, with ten categories that each have their own array.
    /// All and Count both derive from this dictionary, so editing an entry here changes both at
    /// once. Categories with no key here, such as LearnedTopic, add nothing to All. All yields its
    /// prompts grouped by key, in the dictionary's enumeration order.
    /// </summary>
    private static readonly IReadOnlyDictionary<ConversationIdeaCategory, string[]> Library = new Dictionary<ConversationIdeaCategory, string[]>
    {
        [ConversationIdeaCategory.Gaming] = ["What game do you wish you could experience for the first time again?","Which game had the best opening hour?","What game deserved a sequel but never got one?","Which game mechanic should more developers copy?","What game did you play the most growing up?","Which boss fight took you the longest to beat?","What game has the best soundtrack?","Which game world would you actually want to live in?","What game are you glad you gave a second chance?","Which popular game have you never understood?","What is the best co-op game for a group of friends?","Which game taught you a skill you still use?","What gaming trend are you ready to see disappear?","What is your favorite harmless way to mess with teammates?","Which old game still holds up perfectly?"],
        [ConversationIdeaCategory.Streaming] = ["What made you watch your first livestream?","What is the funniest thing that has gone wrong on stream?","Which stream setup upgrade made the biggest difference?","What makes you stay in a new creator's LIVE?","What is your favorite kind of community event?","Which streaming habit took you longest to learn?","What is one thing viewers understand better than creators?","What would your dream collaboration look like?","Which part of streaming is more difficult than it looks?","What is the best chat tradition you have seen?","What is your ideal length for a LIVE?","Which game is more fun to watch than to play?","What is the strangest stream category you have enjoyed?","What should every new streamer know?","What moment made you feel part of an online community?"],
        [ConversationIdeaCategory.Technology] = ["What piece of technology do you use every day but barely understand?","Which old gadget do you miss?","What tech purchase improved your daily life the most?","Which app could you not replace?","What feature should every phone have by now?","What technology sounded pointless until you tried it?","Which piece of smart-home tech is actually useful?","What was your first computer?","Which tech trend feels overhyped?","What device have you kept far longer than expected?","What keyboard shortcut do you use constantly?","Which futuristic technology do you most want to see?","What is your strongest unpopular tech opinion?","Which subscription service gives you the most value?","What simple technology problem still annoys you?"],
        [ConversationIdeaCategory.Food] = ["What food is completely overrated?","What meal could you eat every week forever?","What is the best late-night snack?","Which food did you hate as a kid but like now?","What restaurant order do you never change?","What is your strangest good food combination?","Which regional food should be available everywhere?","What meal do you make better than most restaurants?","What is the best breakfast food?","Which condiment belongs on almost everything?","What food smells better than it tastes?","What is the most disappointing expensive meal you have had?","Which snack disappears fastest in your house?","What dish reminds you of home?","If you could master one cuisine, which would it be?"],
        [ConversationIdeaCategory.Entertainment] = ["What movie can you rewatch without getting tired of it?","Which show had the best first season?","What cancelled show deserved one more season?","Which fictional character would be exhausting to know?","What song instantly improves your mood?","Which movie villain had the strongest point?","What book would make a great game?","Which actor always makes a movie more interesting?","What show did everyone recommend that you could not get into?","Which soundtrack is better than the movie?","What is the best comfort show?","Which fictional world has the worst everyday life?","What ending would you rewrite?","Which celebrity would be surprisingly good at streaming?","What piece of entertainment defined a year of your life?"],
        [ConversationIdeaCategory.Stories] = ["What is the funniest misunderstanding you have been part of?","Tell the story of your worst first day.","What small decision changed your life more than expected?","What is the luckiest thing that has happened to you?","What is a harmless rule you broke as a kid?","When did you realize an adult had no idea what they were doing?","What trip went completely differently from the plan?","What is the strangest coincidence you have experienced?","What was your most memorable school presentation?","What purchase has the best story behind it?","When did a stranger unexpectedly help you?","What is a mistake that became a good story?","What was your first real job like?","What family story gets told at every gathering?","What is a moment you wish had been recorded?"],
        [ConversationIdeaCategory.HotTakes] = ["What everyday task is much harder than people admit?","Which popular habit makes no sense to you?","What is a luxury that is absolutely worth paying for?","Which common advice is usually wrong?","What should be socially acceptable but is not?","Which chore is secretly satisfying?","What product has gotten worse over time?","Which holiday tradition should be retired?","What is something people pretend to enjoy?","Which food is better cold than hot?","What job would you be terrible at despite looking easy?","Which movie is better than the book?","What minor inconvenience makes you irrationally annoyed?","Which trend will look ridiculous in ten years?","What ordinary skill deserves more respect?"],
        [ConversationIdeaCategory.Nostalgia] = ["What sound instantly takes you back to childhood?","What was the best after-school snack?","Which old website do you miss?","What toy did you want most as a kid?","What game did your family play together?","Which school lunch was unexpectedly good?","What was the first song you bought or downloaded?","Which childhood show still makes you laugh?","What store do you miss seeing at the mall?","What was your first username online?","Which old commercial can you still quote?","What technology made you feel like you were in the future?","What trend from your childhood should return?","What was the best part of summer vacation?","Which childhood fear seems funniest now?"],
        [ConversationIdeaCategory.WouldYouRather] = ["Would you rather master every instrument or every language?","Would you rather pause time or rewind ten minutes?","Would you rather have unlimited travel or unlimited food?","Would you rather replay one great day or erase one bad day?","Would you rather always have perfect Wi-Fi or perfect sleep?","Would you rather live in a game world or a movie world?","Would you rather know every spoiler or never watch trailers?","Would you rather give up music or games for a year?","Would you rather be great at every sport or every creative skill?","Would you rather explore space or the deep ocean?","Would you rather always arrive early or exactly on time?","Would you rather have a personal chef or a personal trainer?","Would you rather lose your phone or your wallet for a day?","Would you rather relive high school or skip ten years ahead?","Would you rather only play new games or only replay favorites?"],
        [ConversationIdeaCategory.GeneralChat] = ["What's something you're weirdly good at?","What's a purchase you thought would be useless but ended up loving?","What small thing made your day better recently?","What is a skill everyone should learn once?","What is your ideal completely free day?","Which place would you revisit tomorrow?","What are you looking forward to this month?","What habit are you trying to build?","What is the best compliment you have received?","What is your favorite way to waste twenty minutes?","What topic could you give a ten-minute talk about with no preparation?","What is something you changed your mind about?","What is the nicest thing someone did for you recently?","What would you name a boat?","What question do you wish people asked more often?"]
    };
    /// <summary>
    /// Each template has a single {0} slot that string.Format fills with a topic label. For
    /// example, "What got you interested in {0}?" with the label Fortnite gives "What got you
    /// interested in Fortnite?". Braces inside a label are not parsed, because only the template is
    /// treated as a format string. A literal brace added to a template here would have to be
    /// written as {{ or }}, or Format throws a FormatException.
    /// </summary>
    private static readonly string[] TopicTemplates = ["What got you interested in {0}?","What's your unpopular opinion about {0}?","What's changed the most about {0} since you got into it?","What would you tell someone getting into {0}?","What's something people misunderstand about {0}?","What is your favorite memory connected to {0}?"];
    /// <summary>
    /// Recomputed on every read by summing the array lengths across all categories, so it equals
    /// All.Count without allocating any prompts.
    /// </summary>
    public static int Count => Library.Sum(x => x.Value.Length);
    /// <summary>
    /// Flattens every category array into one prompt per string. The category is passed both as the
    /// enum value and as its enum name (e.g. "HotTakes"). A new list is allocated on each access,
    /// so keep the result instead of reading the property inside a loop.
    /// </summary>
    public static IReadOnlyList<ConversationPrompt> All => [.. Library.SelectMany(x => x.Value.Select(text => new ConversationPrompt(text, x.Key, x.Key.ToString())))];
    /// <summary>
    /// Produces one prompt per template for each topic whose UseForPrompts is true, and skips the
    /// other topics entirely. Example: three topics with one switched off give 2 × 6 = 12 prompts,
    /// grouped by topic in input order, with the templates in their declared order. An empty
    /// sequence yields an empty list.
    /// </summary>
    public static IReadOnlyList<ConversationPrompt> ForTopics(IEnumerable<CreatorLearnedTopic> topics)
    {
        // The spread into a collection expression enumerates the input once, immediately, so later
        // changes to the source don't affect the returned list. The category text joins a fixed
        // prefix with the label. topic.Id is passed as a fourth constructor argument, which All
        // does not supply.
        return [.. topics.Where(x => x.UseForPrompts).SelectMany((topic, topicIndex) =>
            TopicTemplates.Select((template, templateIndex) => new ConversationPrompt(
                string.Format(template, topic.Label),
                ConversationIdeaCategory.LearnedTopic,
                $"From your topics · {topic.Label}",
                topic.Id)))];
    }
}
