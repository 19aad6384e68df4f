/*
 * Declares a source-generated, case-insensitive regex that detects first-person status phrases in
 * text.
 */
using System.Text.RegularExpressions;

namespace Beacon.Core.Services;

public sealed partial class PresenceService
{
    [GeneratedRegex(@"\bi'?m\s+(?:(?:a\s+(?:bit|little)|really|very|pretty|kinda|kind\s+of)\s+)*(?:back|here|tired|sleepy|hungry|bored|confused|lost|lagging|winning|losing|dead|dying|done|ready|watching|listening|playing|cooking|eating|crying|screaming|late|fine|okay|ok|good|bad|mad|sad|happy|cold|hot)(?:\b|\s+(?:rn|right\s+now|today|tonight)\b)|\bi'?m\s+at\s+(?:work|school|home|the\s+(?:store|shop|gym))\b|\bi\s+(?:just\s+)?(?:died|won|lost|fell|spawned|respawned|disconnected)\b|\bi\s+(?:ate|had)\b.*\b(?:breakfast|lunch|dinner|today|tonight)\b|\bmy\s+(?:rank|level|score)\s+is\b", RegexOptions.IgnoreCase)]
    internal static partial Regex StatusPhraseRegex();
}
