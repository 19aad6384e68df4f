using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Beacon.Core
{
    public static class MemoryCanonicalizer
    {
        public static string Canonicalize(MemoryCategory category,string assertion)
        {
            // Collapses runs of whitespace and strips edge punctuation so every later pattern can
            // anchor on ^ and $ against single spaces.
            var value=Regex.Replace(assertion.Trim(),"\\s+"," ").Trim(' ','.','!','?',';');
            value=Regex.Replace(value,"^(?:well|so|honestly|finally|lowkey|omg)[,!: ]+",string.Empty,RegexOptions.IgnoreCase);
            // Returns null when no partner is recognized, so the value passes through unchanged
            // rather than being blanked.
            value=RevoiceMeCoordination(value)??value;
            // Pronoun resolution runs before TrimDeictic and the category parsers, so a pet or
            // object noun named earlier in the line is already in place when "her"/"it" would
            // otherwise end the predicate.
            value=ResolveObjectPronouns(value);
            value=TrimDeictic(value);
            var summary=AgeFact(value)??(category switch
            {
                MemoryCategory.Pets=>Pet(value),MemoryCategory.Work=>CareerSemanticFrame.IsViewerCredential(value)
                ?Credential(value)??Generic(value):Work(value)??Event(value),
                MemoryCategory.Education=>Education(value)??Event(value),
                MemoryCategory.BroadLocation=>Location(value),
                MemoryCategory.UpcomingEvents or MemoryCategory.Birthday or MemoryCategory.Travel=>Event(value),
                MemoryCategory.Family or MemoryCategory.Relationship or MemoryCategory.Friends=>Relationship(value),
                MemoryCategory.Goals=>Goal(value),
                MemoryCategory.Preferences or MemoryCategory.Food or MemoryCategory.Music or MemoryCategory.Games or MemoryCategory.Dislikes=>Preference(value),
                _=>null
            })??Identity(value)??Generic(value);
            // Caps the row at 180 characters before the final trim, so a cut can leave a dangling
            // word but never trailing punctuation or spaces.
            if(summary.Length>180)summary=summary[..180].TrimEnd();
            return UpperFirst(summary.Trim(' ','.','!','?'));
        }
        // Resolve an fact-only object pronoun to the domain noun already named by the
        // same utterance when its postfix is an ownership/care event. The memory row
        // must not store a floating incomplete predicate.
        private static readonly Regex ObjectPronounFrame=new(
            "\\b(?<verb>had|have|has|kept|got|bought|feed|feeds|fed|walk|walks|walked|adopted|rescued|took|take|brought|bring|love|loves|loved|miss|missed|restore|restores|restoring|restored|repair|repairs|repairing|repaired|fix|fixes|fixing|fixed|use|uses|using|used|play|plays|playing|played|wash|washes|washing|drive|drives|driving)\\s+(?<ref>her|him|them|it)\\b",
            RegexOptions.IgnoreCase);
        private static readonly Regex DeterminedNounPhrase=new(
            "\\b(?:my|our|a|an|the)\\s+(?<noun>(?:\\d{2,4}\\s+)?[\\p{L}][\\p{L}'-]+)\\b|\\bhow\\s+to\\s+\\p{L}+\\s+(?<noun>[\\p{L}][\\p{L}'-]+)\\b",
            RegexOptions.IgnoreCase);
        private static string ResolveObjectPronouns(string value)
        {
            return ObjectPronounFrame.Replace(value,match=>
            {
                // Looks for the antecedent only in the text before the pronoun. The last
                // determined noun phrase there wins, so "my car and the bike, fixed it" resolves
                // to "bike".
                var prior=value[..match.Index];
                var antecedent=DeterminedNounPhrase.Matches(prior).LastOrDefault();
                if(antecedent==null)return match.Value;
                var noun=antecedent.Groups["noun"].Value.ToLowerInvariant();
                // A determiner followed by another pronoun or demonstrative ("the this") is not a
                // real antecedent, so the pronoun is kept as written.
                if(noun is "her" or "him" or "them" or "that" or "this" or "it" or "those" or "these") return match.Value;
                // The original casing of the verb is kept. The noun is lower-cased and always gets
                // "the", so "my Mustang ... restored it" becomes "restored the mustang".
                return match.Groups["verb"].Value+" the "+noun;
            });
        }
        // A proposition may enter the ordinary personal-memory path only when it can
        // stand alone in the assistant prompt. Reject a fragment opening on a pronoun,
        // demonstrative, elided subject, or repair; `MemoryPropositionInterpreter`
        // separately rejects an unresolved referent carried by the remainder.
        private static readonly Regex PronounStanceClause=new(
            "\\s*[—–\\-]\\s*(?:it|that|this|those|these|he|she|they)\\s+(?:is|are|was|were)?\\s*(?:(?:really|just|so|totally|very|actually)\\s+)?(?:worth|amazing|awesome|great|good|fine|perfect|nice|rough|hard|weird|crazy|fun|exciting|the\\s+best|everything)\\b[^.!?]*",
            RegexOptions.IgnoreCase);
        private static readonly Regex PronounDetailClause=new(
            "\\s*[—–,;]\\s*(?:it|that|this|he|she|they)\\s+(?:(?:just|really|only|always|still|also)\\s+)?(?=(?:is|are|was|were|starts?|ends?|begins?|opens?|closes?|runs?|falls?|happens?|kicks|lasts|takes|got|gets|went|moved|started|promoted|proposed|had|has|loves?|hates?|likes?|works?|lives?)\\b)",
            RegexOptions.IgnoreCase);
        private static readonly Regex LocativeThere=new(
            "\\b(?<noun>place|apartment|house|home|room|spot|area|neighborhood|neighbourhood|city|town|state|country|school|campus|office|studio|dorm|lot|building)\\s+there\\b",
            RegexOptions.IgnoreCase);
        private static readonly Regex ExpletiveDurationOpening=new(
            "^(?:it|that)(?:\\s+(?:(?:has|have)\\s+been|was|is)|['’]s\\s+been)\\s+(?=(?:(?:about|almost|nearly|over|just|around)\\s+)?(?:\\d+|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|a\\s+couple|a\\s+few|several|many)\\s+(?:days?|weeks?|months?|years?|decades?)\\b)",
            RegexOptions.IgnoreCase);
        private static readonly Regex DemonstrativeComment=new(
            "(,\\s*)(?:that|those)\\s+(?:was|were)\\s+",RegexOptions.IgnoreCase);
        private static readonly Regex AnaphoricNamingPronoun=new(
            "\\b(?:his|her|their|its)\\s+name\\s+(?:is|was)\\s+([\\p{L}][\\p{L}'-]{1,30})|\\bnamed\\s+(?:him|her|them)\\s+([\\p{L}][\\p{L}'-]{1,30})",
            RegexOptions.IgnoreCase);
        public static bool IsStandalone(string? summary)
        {
            if(string.IsNullOrWhiteSpace(summary))return false;
            var value=summary.Trim();
            // Rejects any summary that still opens on a first-person, pronoun or demonstrative
            // subject. The category parsers rewrite these into "Has"/"Likes"/"Works as" forms, so
            // a line that survives with such an opening could not stand alone.
            if(Regex.IsMatch(value,"^(?:i|i'm|im|i've|ive|my|me|we|our|it|this|that|there|they|them|he|she)\\b",RegexOptions.IgnoreCase))return false;
            if(MemoryPropositionInterpreter.HasUnresolvedReference(value))return false;
            if(Regex.IsMatch(value,"^(?:actually|but|however|instead|i\\s+meant|correction)\\b",RegexOptions.IgnoreCase))return false;
            // Needs at least two word tokens. Digits and apostrophes count as word characters, so
            // "Is 34" passes and "Likes" alone does not.
            return Regex.Matches(value,"[\\p{L}\\d']+").Count>=2;
        }
        // Fold a deictic pronoun proposition to its declarative tail.
        private static string TrimDeictic(string value)
        {
            // The order matters. The expletive duration opening is stripped first, so "it's been
            // three years since..." keeps its tail. The stance clause is removed before the detail
            // clause, so a dash stance comment is dropped outright and not rewritten to "; ".
            value=ExpletiveDurationOpening.Replace(value,string.Empty);
            value=DemonstrativeComment.Replace(value,"$1");
            value=AnaphoricNamingPronoun.Replace(value,match=>"named "+(match.Groups[1].Success?match.Groups[1].Value:match.Groups[2].Value));
            value=PronounStanceClause.Replace(value,string.Empty);
            // Replaces only the separator and pronoun subject, and the lookahead leaves the verb
            // in place: "moved, she started in May" becomes "moved; started in May".
            value=PronounDetailClause.Replace(value,"; ");
            // Folds "place there" to "place", so no dangling locative points back to an earlier
            // turn.
            value=LocativeThere.Replace(value,"${noun}");
            return value;
        }
        private static string? Pet(string value)
        {
            // A single capitalized name here may be armor for an absent claim: "Mochi
            // has been knocked sideways by a weak cold" must not store a dog named Has.
            if(Regex.IsMatch(value,"^(?:i|we)\\s+(?:have|own|got)\\s+(?:a|an|one|two|three|\\d+)\\s+(?:dogs?|cats?|rabbits?|birds?)\\s+and\\s+(?:a|an|one|two|three|\\d+)\\s+(?:dogs?|cats?|rabbits?|birds?)\\s*$",RegexOptions.IgnoreCase))
                return Regex.Replace(value,"^(?:i|we)\\s+(?:have|own|got)\\s+","Has ",RegexOptions.IgnoreCase);
            var namedMany=Regex.Match(value,"\\b(?:now\\s+)?(?:i\\s+)?(?:just\\s+)?(?:(?:have|got|adopted)\\s+)?(?<count>one|two|three|four|five|\\d+)\\s+(?<kind>dogs?|cats?|pets?|pups?|pupp(?:y|ies)|kittens?|hamsters?|birds?|rabbits?|bunnies)\\s+(?:named|called)\\s+(?<name>[\\p{L}][\\p{L}'-]+)",RegexOptions.IgnoreCase);
            // SingularForOne keeps "one dogs" or "1 cats" from reading as plural. Larger counts
            // keep the kind exactly as the user wrote it.
            if(namedMany.Success)return $"Has {namedMany.Groups["count"].Value} {SingularForOne(namedMany.Groups["kind"].Value,namedMany.Groups["count"].Value)} named {namedMany.Groups["name"].Value}";
            var named=Regex.Match(value,
                "\\b(?:(?:(?:i\\s+)?(?:have|got|adopted)\\s+(?:an?\\s+)?|my\\s+|an?\\s+)?(?<kind>dog|cat|pet|puppy|pup|kitten|hamster|bird|rabbit|bunny)s?(?:'s)?\\b[,\\s]+(?:name\\s+is|is\\s+named|is\\s+called|named|called|is)\\s+(?<name>[\\p{L}][\\p{L}'-]+)|(?:(?:i\\s+)?(?:have|got|adopted)\\s+(?:an?\\s+)?|my\\s+|an?\\s+)?(?<kind>dog|cat|pet|puppy|pup|kitten|hamster|bird|rabbit|bunny)s?(?:'s)?\\b[^,.;!?]{0,30}[,\\s]+(?:name\\s+is|is\\s+named|is\\s+called|named|called)\\s+(?<name>[\\p{L}][\\p{L}'-]+)|(?<name2>[\\p{L}][\\p{L}'-]+)\\s+is\\s+my\\s+(?<kind2>dog|cat|pet|puppy|pup|kitten|hamster|bird|rabbit|bunny))\\b(?:(?<trait>[;,]|\\s+and\\s+|\\s+)(?<detail>.+))?",
                RegexOptions.IgnoreCase);
            if(named.Success)
            {
                // The pattern has three branches with different group names. The third ("Mochi is
                // my cat") fills kind2/name2 instead of kind/name.
                var kind=named.Groups["kind"].Success?named.Groups["kind"].Value:named.Groups["kind2"].Value;
                var petName=named.Groups["name"].Success?named.Groups["name"].Value:named.Groups["name2"].Value;
                // "My cat Loves milk" is not a real cat named Loves.
                if(!PetPhrasingWord(petName))
                {
                    var base_=$"{UpperFirst(kind)} named {petName}";
                    var trailing=named.Groups["detail"].Value.Trim();
                    var durable=PetDurableDetail(trailing);
                    // A tenure or age taken from the trailing detail wins over a preference trait.
                    // A trait is appended only when it opens on a durable like/fear/allergy verb,
                    // so transient clauses are dropped.
                    if(durable.Length>0)return base_+"; "+durable;
                    return IsDurablePetTrait(trailing)?base_+"; "+trailing:base_;
                }
            }
            var renamed=Regex.Match(value,
                "^(?:i(?:'ve|ve)?\\s+(?:had|got|have)|i\\s+have)\\s+(?:an?\\s+|the\\s+|my\\s+)?(?<kind>dog|cat|pet|pup|puppy|kitten|hamster|bird|rabbit|bunny)\\s+(?<name>[\\p{L}][\\p{L}'-]+)\\s+(?<trait>.+)$",
                RegexOptions.IgnoreCase);
            if(renamed.Success&&!PetPhrasingWord(renamed.Groups["name"].Value))
            {
                var baseClaim=$"{UpperFirst(renamed.Groups["kind"].Value)} named {renamed.Groups["name"].Value}";
                var trait=renamed.Groups["trait"].Value.Trim();
                var durable=PetDurableDetail(trait);
                if(durable.Length>0)return baseClaim+"; "+durable;
                return IsDurablePetTrait(trait)?baseClaim+"; "+trait:baseClaim;
            }
            var adoption=Regex.Match(
                value,
                "^(?:we|i)\\s+(?:adopted|rescued|took\\s+in|got)\\s+(?:an?\\s+|the\\s+|my\\s+|our\\s+)?(?<kind>dogs?|cats?|pets?|pups?|pupp(?:y|ies)|kittens?|hamsters?|birds?|rabbits?|bunnies)\\b(?<tail>.*)$",
                RegexOptions.IgnoreCase);
            // A bare adoption is summarized only when it carries a durable detail or a time
            // marker. Otherwise the value falls through to the narrower pet patterns below.
            if(adoption.Success&&
                (PetDurableDetail(adoption.Groups["tail"].Value).Length>0||
                Regex.IsMatch(
                    adoption.Groups["tail"].Value,
                    "\\b(?:last|this)\\s+(?:month|week|weekend|year)\\b|\\bago\\b|\\b(?:yesterday|recently|tonight)\\b|\\b(?:in|on|during)\\s+\\p{L}+",
                    RegexOptions.IgnoreCase)))
            {
                var generic=Generic(value);
                // Generic never returns an empty string, so this guard is reached only as a
                // defensive check.
                if(generic.Length>0)return UpperFirst(generic);
            }
            var possessivePet=Regex.Match(
                value,
                "^my\\s+(?<kind>dog|cat|pet|pup|puppy|kitten|hamster|bird|rabbit|bunny)\\s+(?<name>[\\p{L}][\\p{L}'-]+)\\s+(?<trait>[\\p{L}][\\p{L}'-]*\\b.*)$",
                RegexOptions.IgnoreCase);
            if(possessivePet.Success&&!PetPhrasingWord(possessivePet.Groups["name"].Value))
            {
                var baseClaim=$"{UpperFirst(possessivePet.Groups["kind"].Value)} named {possessivePet.Groups["name"].Value}";
                var trait=possessivePet.Groups["trait"].Value.Trim();
                var durable=PetDurableDetail(trait);
                if(durable.Length>0)return baseClaim+"; "+durable;
                return IsDurablePetTrait(trait)?baseClaim+"; "+trait:baseClaim;
            }
            var brought=Regex.Match(
                value,
                "^(?:(?:we|i)\\s+)?(?<verb>adopted|rescued|brought\\s+home|took\\s+in)\\s+(?<rest>(?:an?\\s+|my\\s+|our\\s+)?(?:dogs?|cats?|pets?|pups?|pupp(?:y|ies)|kittens?|hamsters?|birds?|rabbits?|bunn(?:y|ies)|fish)\\b.+)$",
                RegexOptions.IgnoreCase);
            // The got/bought form requires an explicit "I"/"we" subject, unlike the adoption
            // verbs, because a bare leading "got"/"bought" is far more ambiguous.
            if(!brought.Success)
            {
                brought=Regex.Match(
                    value,
                    "^(?:we|i)\\s+(?<verb>got|bought)\\s+(?<rest>(?:an?\\s+|my\\s+|our\\s+)?(?:dogs?|cats?|pets?|pups?|pupp(?:y|ies)|kittens?|hamsters?|birds?|rabbits?|bunn(?:y|ies)|fish)\\b.+)$",
                    RegexOptions.IgnoreCase);
            }
            // Keeps the event wording only when the rest carries a time phrase, such as "last
            // week", "3 months ago" or "in May 2023". Without one the clause moves on to the count
            // and possession patterns.
            if(brought.Success&&Regex.IsMatch(
                brought.Groups["rest"].Value,
                "\\b(?:last\\s+[\\p{L}]+|yesterday|this\\s+[\\p{L}]+|in\\s+[\\p{L}]+(?:\\s+\\d{4})?|\\d+\\s+[\\p{L}]+\\s+ago|on\\s+[\\p{L}]+)\\b",
                RegexOptions.IgnoreCase))
            {
                return UpperFirst(Regex.Replace(brought.Groups["verb"].Value,"\\s+"," ").ToLowerInvariant())+
                    " "+brought.Groups["rest"].Value.Trim();
            }
            var many=Regex.Matches(
                value,
                "\\b(?<count>one|two|three|four|five|six|seven|eight|nine|ten|\\d+)\\s+(?<kind>dogs?|cats?|pets?|pups?|pupp(?:y|ies)|kittens?|hamsters?|birds?|rabbits?|bunnies)\\b",
                RegexOptions.IgnoreCase);
            // Runs only when two or more count+kind pairs appear. One pair alone is left to the
            // generic possession match below.
            if(many.Count>=2)
            {
                var parts=many.Cast<Match>().Select(m=>m.Groups["count"].Value+" "+SingularForOne(m.Groups["kind"].Value,m.Groups["count"].Value)).ToList();
                return "Has "+string.Join(" and ",parts);
            }
            var tenured=Regex.Match(
                value,
                "^(?:i(?:'ve|ve)?\\s+|we\\s+)?(?:had|have)\\s+(?:an?\\s+|the\\s+|my\\s+|our\\s+)?(?<kind>dog|cat|pet|pup|puppy|kitten|hamster|bird|rabbit|bunny)s?\\s+(?<tenure>(?:for|since)\\b.+)$",
                RegexOptions.IgnoreCase);
            if(tenured.Success)
            {
                var durable=PetDurableDetail(tenured.Groups["tenure"].Value);
                // An attached tenure is reduced to its durable part: "had a dog for three years
                // now" gives "Has dog; for three years".
                return durable.Length>0
                    ?"Has "+tenured.Groups["kind"].Value+"; "+durable
                    :"Has "+tenured.Groups["kind"].Value+" "+tenured.Groups["tenure"].Value.Trim();
            }
            var said=Regex.Match(
                value,
                "\\b(?<kind>dog|cat|pet|puppy|pup|kitten|hamster|bird|rabbit|bunny)s?\\b[^,.;!?]{0,40},?\\s+(?:his|her|their|its)\\s+(?:name\\s+(?:is|was)|is\\s+named|is\\s+called)\\s+(?<name>[\\p{L}][\\p{L}'-]{1,30})",
                RegexOptions.IgnoreCase);
            if(said.Success&&!PetPhrasingWord(said.Groups["name"].Value))
                return UpperFirst(said.Groups["kind"].Value)+" named "+said.Groups["name"].Value;
            var generic2=Regex.Match(
                value,
                "\\b(?:(?:i\\s+)?(?:have|got|adopted)\\s+|my\\s+)(?<article>an?\\s+)?(?<count>one|two|three|four|five|six|seven|eight|nine|ten|\\d+)?\\s*(?<new>new\\s+)?(?<kind>dogs?|cats?|pets?|pups?|pupp(?:y|ies)|kittens?|hamsters?|birds?|rabbits?|bunnies)\\b",
                RegexOptions.IgnoreCase);
            // Returns null when no possession pattern matches, so the caller falls back to
            // Identity and then Generic.
            if(!generic2.Success)return null;
            var count=generic2.Groups["count"].Value;
            var newness=generic2.Groups["new"].Success?"new ":string.Empty;
            return count.Length==0
                ?"Has "+generic2.Groups["article"].Value+newness+generic2.Groups["kind"].Value
                :$"Has {count} {newness}{SingularForOne(generic2.Groups["kind"].Value,count)}";
        }
        private static string? Preference(string value)
        {
            // Handles a negated dislike before the general preference match. Otherwise "don't
            // hate" would be filed as "Dislikes".
            var negMatch=Regex.Match(value,"^i\\s+(?:(?:do|did)\\s+not|don['’]?t|didn['’]?t)\\s+(?<verb>hate|dislike)\\s+(?<item>.+)$",RegexOptions.IgnoreCase);
            if(negMatch.Success)return "Does not "+negMatch.Groups["verb"].Value.ToLowerInvariant()+" "+negMatch.Groups["item"].Value.Trim();
            var favor=Regex.Match(value,"^(?<item>.+?)\\s+is\\s+(?:actually\\s+)?my\\s+(?<kind>favorite|favourite|fav)(?:\\s+(?<attribute>[\\p{L}][\\p{L}' -]*))?$",RegexOptions.IgnoreCase);
            if(favor.Success)
            {
                var attribute=favor.Groups["attribute"].Value.Trim();
                return attribute.Length==0
                    ?"Favorite is "+favor.Groups["item"].Value.Trim()
                    :"Favorite "+attribute+" is "+favor.Groups["item"].Value.Trim();
            }
            var attribute2=Regex.Match(
                value,
                "^(?:my\\s+)?(?<attribute>favorite|favourite|fav)\\s+(?<kind>[\\p{L}][\\p{L}' -]{1,30}?)\\s+(?:is\\s+)?(?<item>.+)$",
                RegexOptions.IgnoreCase);
            if(attribute2.Success)
                return "Favorite "+attribute2.Groups["kind"].Value.Trim()+" is "+attribute2.Groups["item"].Value.Trim();
            var preference=Regex.Match(
                value,
                "^i\\s+(?:(?:really|always|absolutely)\\s+)?(?<verb>(?:do\\s+not|don['’]?t|dont)\\s+(?:like|love|enjoy|prefer)|love|like|enjoy|prefer|hate|dislike|can(?:not|'t)\\s+stand|have\\s+always\\s+liked|have\\s+never\\s+liked|never\\s+liked)\\s+(?<item>.+?)(?:\\s+(?:now|anymore))?$",
                RegexOptions.IgnoreCase);
            if(preference.Success)
            {
                var rawVerb=preference.Groups["verb"].Value.ToLowerInvariant();
                var item=Regex.Replace(preference.Groups["item"].Value.Trim(),
                    "\\s+at\\s+all$",string.Empty,RegexOptions.IgnoreCase);
                // Any negating or aversive token in the verb flips the result to "Dislikes".
                // Because of this, "don't like X anymore" is caught here, and the later notLike
                // branch is reached only when this broader pattern fails.
                var negative=rawVerb.StartsWith("do",StringComparison.Ordinal)||
                    rawVerb.StartsWith("don",StringComparison.Ordinal)||
                    rawVerb.Contains("not",StringComparison.Ordinal)||
                    rawVerb.Contains("hate",StringComparison.Ordinal)||
                    rawVerb.Contains("dislike",StringComparison.Ordinal)||
                    rawVerb.Contains("stand",StringComparison.Ordinal)||
                    rawVerb.Contains("never",StringComparison.Ordinal);
                // Only "prefer" yields "Prefers". "love", "enjoy" and "have always liked" all
                // collapse to "Likes".
                if(!negative)return (rawVerb.Contains("prefer",StringComparison.Ordinal)?"Prefers ":"Likes ")+item;
                return "Dislikes "+item;
            }
            var notLike=Regex.Match(value,
                "^i\\s+(?:do\\s+not|don't|dont)\\s+(?:like|love|enjoy|prefer)\\s+(?<item>.+?)\\s+(?:anymore|now)$",
                RegexOptions.IgnoreCase);
            return notLike.Success?"No longer likes "+notLike.Groups["item"].Value.Trim():null;
        }
        private static string? Work(string value)
        {
            foreach(var pattern in new[] {
                ("^i(?:'ve|\\s+have)\\s+worked\\s+as\\s+(?<value>.+)$","Works as "),
                ("^i\\s+work\\s+as\\s+(?<value>.+)$","Works as "),
                ("^my\\s+job\\s+is\\s+(?<value>.+)$","Works as "),
                ("^(?:i'm|im|i\\s+am)\\s+an?\\s+(?<value>.+)$","Works as "),
                ("^i\\s+(?:now\\s+)?work\\s+at\\s+(?<value>.+)$","Works at "),
                ("^i\\s+started\\s+at\\s+(?<value>.+)$","Started working at ")})
            {
                var match=Regex.Match(value,pattern.Item1,RegexOptions.IgnoreCase);
                if(match.Success)return pattern.Item2+match.Groups["value"].Value.Trim();
            }
            return null;
        }
        // A qualification acquisition is a durable career fact even though the viewer is
        // not the occupation's holder. Filing it under work would make the contrastive
        // work frame look established before the acting user ever held that job.
        private static string? Credential(string value)
        {
            var withoutViewer=Regex.Replace(value,"^(?:i|we)\\s+",string.Empty,RegexOptions.IgnoreCase);
            var acquisition=Regex.Match(withoutViewer,
                "^(?:(?:finally|just|recently)\\s+)?(?<verb>got|earned|received|obtained|passed)\\s+" +
                "(?:(?<determiner>a|an|my|our|the)\\s+)?" +
                "(?<name>(?:(?:real\\s+estate|professional|state|industry)\\s+)?" +
                "(?:licenses?|licences?|certifications?|certificates?|credentials?))\\b(?<tail>.*)$",
                RegexOptions.IgnoreCase);
            if(!acquisition.Success)return null;
            // Any verb without its own case ("received") maps to "Received".
            var verb=acquisition.Groups["verb"].Value.ToLowerInvariant() switch {
                "got"=>"Got",
                "earned"=>"Earned",
                "obtained"=>"Obtained",
                "passed"=>"Passed",
                _=>"Received"};
            var determiner=acquisition.Groups["determiner"].Value;
            var @object=verb+(determiner.Length>0?" "+determiner:string.Empty)+" "+acquisition.Groups["name"].Value;
            var tail=acquisition.Groups["tail"].Value.Trim();
            return tail.Length==0?@object:@object+" "+tail;
        }
        private static string? Education(string value)
        {
            var study=Regex.Match(value,"^(?:i\\s+study|i'?m\\s+studying)\\s+(?<value>.+)$",RegexOptions.IgnoreCase);
            if(study.Success)return "Studies "+study.Groups["value"].Value.Trim();
            var major=Regex.Match(value,"^my\\s+(?:college\\s+)?major\\s+is\\s+(?<value>.+)$",RegexOptions.IgnoreCase);
            if(major.Success)return "College major is "+major.Groups["value"].Value.Trim();
            // Only a year-off break counts here. Other "taking" phrases return null so the caller
            // tries Event.
            var time=Regex.Match(value,"^(?:i(?:'m|\\s+am)?\\s+)?(?:taking|take)\\s+(?<value>an?\\s+year\\s+off.+)$",RegexOptions.IgnoreCase);
            return time.Success?"Taking "+time.Groups["value"].Value.Trim():null;
        }
        private static string? Location(string value)
        {
            var lives=Regex.Match(value,"^(?:now\\s+)?i\\s+live\\s+in\\s+(?<place>.+)$",RegexOptions.IgnoreCase);
            if(lives.Success)return "Lives in "+lives.Groups["place"].Value.Trim();
            var staying=Regex.Match(value,"^i(?:'m|\\s+am)\\s+(?:living|staying)\\s+in\\s+(?<place>.+)$",RegexOptions.IgnoreCase);
            if(staying.Success)return "Staying in "+staying.Groups["place"].Value.Trim();
            var from=Regex.Match(value,"^(?:i'm|im|i\\s+am)\\s+from\\s+(?<place>.+)$",RegexOptions.IgnoreCase);
            if(from.Success)return "From "+from.Groups["place"].Value.Trim();
            var home=Regex.Match(value,"^my\\s+hometown\\s+is\\s+(?<place>.+)$",RegexOptions.IgnoreCase);
            return home.Success?"Hometown is "+home.Groups["place"].Value.Trim():null;
        }
        private static string? Event(string value)
        {
            // The negative lookahead stops a particle ("pushed back to...", "moved into...") from
            // being taken as the rescheduled thing.
            var reschedule=Regex.Match(
                value,
                "^(?:i|we)\\s+(?:had\\s+to\\s+)?(?:push|pushed|move|moved|reschedule|rescheduled|postpone|postponed)\\s+" +
                "(?:my|our|the)?\\s*(?<thing>(?!from\\b|to\\b|into\\b|out\\b|back\\b|in\\b)[\\p{L}][\\p{L}' -]{1,60}?)" +
                "\\s+(?:to|until)\\s+(?<when>.+)$",
                RegexOptions.IgnoreCase);
            if(reschedule.Success)
                return UpperFirst(reschedule.Groups["thing"].Value.Trim())+" rescheduled to "+reschedule.Groups["when"].Value.Trim();
            var ownerScheduled=Regex.Match(
                value,
                "^(?:my|our)\\s+(?<thing>.+?)\\s+(?<verb>is|are|was|will\\s+be|happens?|starts?|begins?|kicks?\\s+off|opens?|moves?|lands?)\\s+(?<when>.+)$",
                RegexOptions.IgnoreCase);
            if(ownerScheduled.Success)
            {
                // Tense is flattened to a present stance. "was"/"will be" become "is", so a
                // past-tense event is stored as if current.
                var predicate=EventPredicate(ownerScheduled.Groups["verb"].Value);
                return $"{UpperFirst(ownerScheduled.Groups["thing"].Value.Trim())} {predicate} {ownerScheduled.Groups["when"].Value.Trim()}";
            }
            var bare=Regex.Match(value,"^(?<thing>(?:job\\s+)?interview|concert|exam|appointment|graduation|birthday|bday)\\s+(?:is\\s+)?(?<when>.+)$",RegexOptions.IgnoreCase);
            return bare.Success?UpperFirst(bare.Groups["thing"].Value.Trim())+" is "+bare.Groups["when"].Value.Trim():null;
        }
        private static string EventPredicate(string verb)
        {
            // Keep the durable fact's present-tense stance without corrupting the object.
            var normalized=Regex.Replace(verb.Trim().ToLowerInvariant(),"\\s+"," ");
            return normalized switch {
                "is" or "are" or "was" or "will be" or "happens" or "happen"=>"is",
                "starts" or "start"=>"starts",
                "begins" or "begin"=>"begins",
                "kick off" or "kicks off"=>"kicks off",
                "opens" or "open"=>"opens",
                "moves" or "move"=>"moves",
                "lands" or "land"=>"lands",
                _=>"is"
            };
        }
        private static string? Relationship(string value)
        {
            var kids=Regex.Match(value,"^my\\s+(?<count>one|two|three|four|five|six|seven|eight|nine|ten|\\d+)\\s+(?<relation>kids?|children)\\b",RegexOptions.IgnoreCase);
            // Only the "my N kids" form is counted. Any other "my <relation> ..." line becomes
            // "<Relation> <fact>".
            if(kids.Success)return "Has "+kids.Groups["count"].Value+" "+kids.Groups["relation"].Value;
            var relation=Regex.Match(value,@"^my\s+(?<relation>[\p{L}][\p{L}'-]+)\s+(?<fact>.+)$",RegexOptions.IgnoreCase);
            return relation.Success?UpperFirst(relation.Groups["relation"].Value)+" "+relation.Groups["fact"].Value.Trim():null;
        }
        private static string? Goal(string value)
        {
            // The captured verb phrase is kept verbatim, apart from upper-casing its first letter.
            var activity=Regex.Match(value,"^(?:(?:i'm|im|i\\s+am)\\s+)?(?<verb>training\\s+for|working\\s+towards?|saving\\s+for|studying\\s+for|preparing\\s+for|learning(?:\\s+to)?)\\s+(?<value>.+)$",RegexOptions.IgnoreCase);
            if(activity.Success)return UpperFirst(activity.Groups["verb"].Value)+" "+activity.Groups["value"].Value.Trim();
            var explicitGoal=Regex.Match(value,"^my\\s+goal\\s+is\\s+(?<value>.+)$",RegexOptions.IgnoreCase);
            return explicitGoal.Success?"Goal is "+explicitGoal.Groups["value"].Value.Trim():null;
        }
        // Conversational coordination may place a singular partner after "me and"
        // ("me and Sam have lunch"). The durable subject of that shared event is
        // both the speaker and the partner, so keep that relation in the same
        // canonical row. Pronoun-headed or general noun-phrase objects
        // are left for the ordinary third-person memory.
        private static readonly HashSet<string> CoordinationNonPartners=new(StringComparer.OrdinalIgnoreCase){"the","a","an","his","her","their","its","some","these","those","this","that","everyone","everybody"};
        private static string? RevoiceMeCoordination(string value)
        {
            // An optional "my" is allowed before the partner and then stripped, so "me and my
            // sister" becomes "Sister and i ...".
            var match=Regex.Match(value,"^me\\s+and\\s+(?<other>(?:my\\s+)?[\\p{L}][\\p{L}'-]*)(?<tail>\\s+.+)?$",RegexOptions.IgnoreCase);
            if(!match.Success)return null;
            var other=Regex.Replace(match.Groups["other"].Value,"^my\\s+",string.Empty,RegexOptions.IgnoreCase);
            // Determiners, demonstratives and "everyone" are not a singular partner, so those
            // lines are left to the ordinary paths.
            if(CoordinationNonPartners.Contains(other.ToLowerInvariant()))return null;
            var tail=match.Groups["tail"].Value;
            // A lower-case "i" is used because later parsers match case-insensitively and only the
            // first letter is raised at the end.
            return UpperFirst(other)+" and i"+tail;
        }
        private static string? Identity(string value)
        {
            // Word numbers are accepted up to "seventy", but compound ages such as "twenty five"
            // are not matched.
            var age=Regex.Match(value,"^(?:i'?m|im|i\\s+am)\\s+(?<age>\\d{1,3}|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|thirteen|fourteen|fifteen|sixteen|seventeen|eighteen|nineteen|twenty|thirty|forty|fifty|sixty|seventy)(?<suffix>\\s+years?\\s+old)?$",RegexOptions.IgnoreCase);
            if(age.Success)return "Is "+age.Groups["age"].Value+age.Groups["suffix"].Value;
            var identity=Regex.Match(value,"^(?:i'm|im|i\\s+am)\\s+(?<value>an?\\s+.+)$",RegexOptions.IgnoreCase);
            return identity.Success?"Is "+identity.Groups["value"].Value.Trim():null;
        }
        // A declarative age is a WHOIS-class identity fact. Keep it outside the generic
        // identity fallback that output-side commentary also uses ("I'm proud of you").
        private static string? AgeFact(string value)
        {
            // Accepts digits only. Word ages are left to Identity, which runs only after the
            // category parsers.
            var age=Regex.Match(value,"^(?:i'?m|im|i\\s+am)\\s+(?<age>\\d{1,3})(?<expr>\\s+years?\\s+old)?\\s*$",RegexOptions.IgnoreCase);
            return age.Success?"Is "+age.Groups["age"].Value+age.Groups["expr"].Value:null;
        }
        private static string Generic(string value)
        {
            var mutual=Regex.Match(
                value,
                @"^(?:me|us)\s+and\s+(?:(?:my|our)\s+)?(?<name>[\p{L}'-]+)\s+(?<fact>\p{L}.*)$",
                RegexOptions.IgnoreCase);
            // Generic relation nouns ("me and my friend") are not used as the named partner, so
            // they fall through to the plain subject strip.
            if(mutual.Success&&!Regex.IsMatch(mutual.Groups["name"].Value,
                "^(?:friend|bestie|buddy|pal|mate|roommate|housemate|coworker|colleague|neighbor|neighbour|ex)\\b",
                RegexOptions.IgnoreCase))
            {
                var fact=mutual.Groups["fact"].Value.Trim();
                if(fact.Length>0)
                    return UpperFirst(mutual.Groups["name"].Value)+" and i "+fact;
            }
            // Strips a leading greeting and first-person subject. If nothing is left, the original
            // value is returned, so the result is never empty.
            var generic=Regex.Replace(value,"^(?:hey[,!]?\\s*)?(?:i\\s+|i'm\\s+|im\\s+|i've\\s+|ive\\s+|my\\s+|we(?:['’]re|['’]?ve|\\s+are|\\s+have)?\\s+|our\\s+)",string.Empty,RegexOptions.IgnoreCase).Trim();
            return generic.Length==0?value:generic;
        }
        private static string SingularForOne(string kind,string count)
        {
            if(!string.Equals(count,"one",StringComparison.OrdinalIgnoreCase)&&count!="1")return kind;
            // Handles "puppies"/"bunnies", so "one puppies" becomes "puppy".
            if(kind.EndsWith("ies",StringComparison.OrdinalIgnoreCase))return kind[..^3]+"y";
            return kind.EndsWith('s')?kind[..^1]:kind;
        }
        // A verb/adjective/connective token in the name slot means the capture bridged
        // the kind noun to an unrelated clause ("My cat Loves milk", "My cat Needs
        // food") — that is a preference or a care fact about a cat, not a cat proper
        // named some pronoun of a verb.
        private static bool PetPhrasingWord(string value)
        {
            // The token is lower-cased before matching, so "Loves" and "loves" are treated alike.
            switch(value.ToLowerInvariant()) {
            case "named" or "still" or "never" or "loves" or "keeps" or "needs" or "likes" or "hates" or "since" or "called" or
            "really" or "always" or "name" or "very" or "were" or "just" or "keep" or "went" or "wont" or "cant" or "woke" or
            "says" or "said" or "a" or "an" or "my" or "so" or "is" or "the" or "not" or "are" or "was" or "has" or "had" or
            "got" or "for" or "knocked":
                return true;
            default:
                return false;
            }
        }
        private static bool IsDurablePetTrait(string value)
        {
            return Regex.IsMatch(value, "^(?:likes?|loves?|hates?|prefers?|enjoys?|is\\s+(?:allergic\\s+to|afraid\\s+of|fond\\s+of))\\b", RegexOptions.IgnoreCase);
        }

        // Admit a timestamp or tenure only when it is physically attached to the
        // qualifying pet fact. A remote temporal phrase elsewhere in the assertion must
        // never make an otherwise turn-local condition ("Mochi is sick tonight") durable.
        private static string PetDurableDetail(string tail)
        {
            if (tail.Length == 0) return string.Empty;
            // The checks run in priority order: tenure first, then a stated age, then an upcoming
            // birthday. Only the matched span is returned, never the whole tail.
            var tenure = Regex.Match(tail, "\\b(?:for|since)\\s+(?:(?:the\\s+)?(?:last|past)\\s+)?(?:(?:about|almost|nearly|roughly|around|over|under|just\\s+over|more\\s+than|less\\s+than)\\s+)?(?:\\d+|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|a\\s+(?:few|couple\\s+of|good))\\s+(?:months?|years?|weeks?)\\b", RegexOptions.IgnoreCase);
            if (tenure.Success) return tenure.Value.Trim();
            var age = Regex.Match(tail, "(?:\\b(?:is|hes|shes|he's|she's|turned|just\\s+turned|turns?|turning)\\s+)?(?:(?:about|almost|nearly|just|only)\\s+)?(?:\\d+|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve|thirteen|fourteen|fifteen|sixteen|seventeen|eighteen|nineteen|twenty)\\s+years?\\s+old\\b", RegexOptions.IgnoreCase);
            if (age.Success)
                return Regex.Replace(age.Value.Trim(), "^(?:is|hes|shes|he's|she's|turned|just\\s+turned|turns?|turning)\\s+", string.Empty, RegexOptions.IgnoreCase).Trim();
            var birthday = Regex.Match(tail, "\\bturns?\\s+(?:\\d+|one|two|three|four|five|six|seven|eight|nine|ten|eleven|twelve)\\s+(?:in|on)\\s+[\\p{L}]+(?:\\s+\\d{1,2}(?:st|nd|rd|th)?)?\\b", RegexOptions.IgnoreCase);
            return birthday.Success ? birthday.Value.Trim() : string.Empty;
        }
        /// <summary>
        /// Upper-cases only the first character with invariant culture and leaves the rest as
        /// written. An empty string is returned unchanged.
        /// </summary>
        private static string UpperFirst(string value)=>value.Length==0?value:char.ToUpper(value[0],CultureInfo.InvariantCulture)+value[1..];
    }
}
