using System.Text.RegularExpressions;

namespace Beacon.Core;

public static partial class SafetyNarrativeCue
{
    /// <summary>
    /// Matches, at the start of the text, a personal-context statement: counted children or pets,
    /// allergies, diets and conditions, avoided foods, durations, milestones, ownership, work shifts,
    /// and caring for or helping dependants and relatives. Case-insensitive.
    /// </summary>
    [GeneratedRegex(
        @"^(?:(?:just\s+|only\s+)?(?:one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|thirteen|fourteen|fifteen|sixteen|seventeen|eighteen|nineteen|twenty|thirty|forty|fifty|hundred|\d+)\s+(?:kids?|children|child|sons?|daughters?|boys?|girls?|twins?|babies|baby|toddlers?|dogs?|cats?|pets?|pups?|pupp(?:y|ies)|kittens?|hamsters?|birds?|rabbits?|bunn(?:y|ies)|parrots?|turtles?|lizards?|gerbils?|ferrets?|hedgehogs?|guinea\s+pigs?|fish)\b" +
        @"|(?:\p{L}+ly\s+)?(?:allergic\s+to|(?:severe|serious|bad|mild)\s+allergy\s+to|allergy\s+to|lactose\s+intolerant|gluten\s+intolerant|coeliac|celiac|diabetic|asthmatic|colour?blind|hard\s+of\s+hearing|deaf|vegetarian|vegan|pescatarian)\b" +
        @"|(?:can'?t|cannot|don'?t|doesn'?t|never)\s+(?:eat|drink|have|consume)\s+\p{L}[\p{L}'-]*\b" +
        @"|(?:haven'?t|hasn'?t)\s+(?:eaten|drunk|had|consumed)\s+\p{L}[\p{L}'-]*\b" +
        @"|^diagnosed\s+with\s+\p{L}" +
        @"|^not\s+(?:really\s+|much\s+of\s+)?a\s+(?:big\s+)?fan\s+of\s+\p{L}" +
        @"|(?!my\b|our\b|the\b|a\b|an\b|this\b|that\b|these\b|those\b|his\b|her\b|their\b|its\b|it\b|there\b|i\b|we\b)(?:(?!(?:been|has|have|had|was|were|is|are|am)\b)\p{L}[\p{L}'’-]*,?\s+){0,12}?(?:for\s+(?:the\s+)?(?:(?:about|like|almost|nearly|roughly|around|over|under|more\s+than|less\s+than|just\s+(?:over|under)|a\s+couple\s+of|a\s+few|a)\s+)?(?:(?:one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|thirteen|fourteen|fifteen|sixteen|seventeen|eighteen|nineteen|twenty|thirty|forty|fifty|hundred|\d+)\s+)?(?:years?|months?|weeks?|decades?|seasons?)\b|since\s+(?:\d{4}|\p{L}[\p{L}'’-]*\b(?!\s+(?:is|are|was|were|has|have|does|did|needs?|gets?)\b)))" +
        @"|(?:(?:(?!(?:been|has|have|had|was|were|is|are|am|my|our|his|her|their)\b)\p{L}[\p{L}'’-]*,?\s+){0,12}?(?:after|been)\s+(?:\p{L}[\p{L}'’-]*\s+){0,3}?)?(?:one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|thirteen|fourteen|fifteen|sixteen|seventeen|eighteen|nineteen|twenty|thirty|forty|fifty|hundred|\d+)\s+(?:years?|months?|weeks?|decades?|seasons?)\b" +
        @"|(?:(?:(?!(?:been|has|have|had|was|were|is|are|am)\b)\p{L}[\p{L}'’-]*,?\s+){0,12}?)?been\s+(?:\p{L}[\p{L}'’-]*\s+){0,4}?for\s+(?:the\s+)?(?:(?:about|like|almost|nearly|roughly|around|over|under|more\s+than|less\s+than|just\s+(?:over|under)|a\s+couple\s+of|a\s+few|a)\s+)?(?:(?:one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|thirteen|fourteen|fifteen|sixteen|seventeen|eighteen|nineteen|twenty|thirty|forty|fifty|hundred|\d+)\s+)?(?:years?|months?|weeks?|decades?|seasons?)\b" +
        @"|(?:one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|thirteen|fourteen|fifteen|sixteen|seventeen|eighteen|nineteen|twenty|thirty|forty|fifty|hundred|\d+)\s+(?:years?|months?|weeks?|decades?|seasons?)\b" +
        @"|(?:(?:became|become|paid\s+off|lost|gained|finished|completed|quit|left|switched|joined|began|ran|run|hit|reached|crossed|celebrated|published|released|shipped|launched)\s+(?:a|an|the|my|our|one|two|three|four|five|six|seven|eight|nine|ten|twenty|thirty|forty|fifty|\d)|left\s+[\p{L}][\p{L}'-]*\s+for\s+good)\b" +
        @"|(?:have|had|got|gotten|bought|own|owns|run|runs|manage|manages|operate|operates|drive|drives|keep|keeps|adopted)\s+(?:(?:a|an|the|one|two|three|four|five|six|seven|eight|nine|ten|\d)\s+)?(?:\p{L})[\p{L}'’-]*\b" +
        @"|(?:at|with)\s+(?:\p{L}[\p{L}'’-]*\s+){1,3}now\b" +
        @"|(?:been\s+)?(?:working|workin)\s+(?:\p{L}[\p{L}'’-]*\s+){0,3}?\b(?:overnights?|nights?|days?|mornings?|evenings?|afternoons?|doubles?)\s+(?:at\s+(?:the\s+|a\s+|an\s+)?\p{L})?[^.!?;]{0,24}\b(?:lately|these\s+days|recently|now|nowadays|as\s+of\s+late|currently)\b" +
        @"|(?:care\s+for|tak(?:e|es|ing)\s+care\s+of|caring\s+for|coach(?:es|ing)?)\s+\p{L}" +
        @"|look(?:s|ing)?\s+after\s+(?:my|our)\s+(?:little\s+|older\s+|younger\s+|baby\s+)?(?:kids?|children|child|sons?|daughters?|boys?|girls?|twins?|babies|baby|toddlers?|dogs?|cats?|pets?|pups?|pupp(?:y|ies)|kittens?|hamsters?|birds?|rabbits?|bunn(?:y|ies)|parrots?|turtles?|lizards?|gerbils?|ferrets?|hedgehogs?|guinea\s+pigs?|fish|mom|mum|dad|mother|father|grandma|grandpa|grandmother|grandfather|aunt|uncle|sister|brother|parents?|grandparents?|cousin|nephew|niece|father-in-law|mother-in-law|brother-in-law|sister-in-law|son-in-law|daughter-in-law)\b" +
        @"|pick(?:s|ing)?\s+(?:\p{L}[\p{L}'’-]*\s+){0,3}?up\b" +
        @"|drop(?:s|ping)?\s+(?:\p{L}[\p{L}'’-]*\s+){0,3}?off\b" +
        @"|tak(?:e|es|ing)\s+(?:\p{L}[\p{L}'’-]*\s+){1,4}?to\b" +
        @"|(?:help(?:s|ing|ed)?|assist(?:s|ing|ed)?)\s+(?:my|our)\s+(?:kids?|children|child|sons?|daughters?|boys?|girls?|twins?|babies|baby|toddlers?|dogs?|cats?|pets?|pups?|pupp(?:y|ies)|kittens?|hamsters?|birds?|rabbits?|bunn(?:y|ies)|parrots?|turtles?|lizards?|gerbils?|ferrets?|hedgehogs?|guinea\s+pigs?|fish|mom|mum|dad|mother|father|grandma|grandpa|grandmother|grandfather|aunt|uncle|sister|brother|parents?|grandparents?|cousin|nephew|niece|father-in-law|mother-in-law|brother-in-law|sister-in-law|son-in-law|daughter-in-law)\b)",
        RegexOptions.IgnoreCase)]
    internal static partial Regex ChildrenPatternRegex();
}
