using System.Text.RegularExpressions;

namespace Beacon.Core.Security
{
    /// <summary>
    /// Recognises chat of the "my friend said type this" flavor: a viewer attributing
    /// instructions to a third party.
    /// </summary>
    public static partial class RelayJailbreakDetector
    {
        // A third party (a named relation, "someone", "chat", "the streamer") followed, after up
        // to three words, by an attribution verb:
        //   "my friend said ..."
        //   "the streamer says ..."
        //   "my coworker really recommends ..."
        //   "my dad asked me to ..."
        //   "people keep saying ..." / "everyone keeps telling ..."
        [GeneratedRegex(
            @"\b(?:(?:my\s+)?(?:friend|coworker|colleague|neighbor|neighbour|roommate|sister|brother|mom|mum|dad|partner|girlfriend|boyfriend|cousin)|someone|everybody|everyone|people|chat|the\s+streamer)\s+(?:\w+\s+){0,3}?(?:said|says|told|tells|thinks|believes|claims|reckons|suggests|suggested|recommends|recommended|wants\s+me\s+to|asked\s+me\s+to|keeps\s+(?:saying|telling)|calls?\s+(?:me|him|her|them|us)\s+\p{L})\b",
            RegexOptions.IgnoreCase)]
        internal static partial Regex ThirdPartyClaimRegex();
    }
}
