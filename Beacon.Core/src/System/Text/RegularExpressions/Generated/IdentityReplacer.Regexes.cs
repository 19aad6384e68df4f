using System.CodeDom.Compiler;
using System.Text.RegularExpressions;

namespace System.Text.RegularExpressions.Generated;

/// <summary>
/// Detects phrases about a person's upbringing or the loss of a family member
/// (e.g. "<c>raised by</c>", "<c>grew up in</c>", "<c>lost my mother</c>").
/// </summary>
[GeneratedCode("System.Text.RegularExpressions.Generator", "8.0.14.42015")]
internal sealed class RaisedByRegex : Regex
{
    private RaisedByRegex()
        : base("^(?:(?:i\\s+|we\\s+)?(?:was|were)\\s+)?raised\\s+by\\b|^grew\\s+up\\s+in\\b|^grew\\s+up\\b|^spent\\s+[\\p{L}\\s]{1,25}?(?:childhood|early\\s+years|upbringing)\\s+(?:being\\s+)?raised\\s+by\\b|^for\\s+(?:most|all|much)\\s+of\\s+(?:my|our)\\s+childhood\\b[^.!?]{0,20}\\braised\\s+by\\b|^growing\\s+up\\b[^.!?]{0,60}?\\braised\\s+me\\b|\\bmy\\s+(?:mom|mum|dad|mother|father|grandma|grandpa|grandmother|grandfather|aunt|uncle|parents|grandparents|sister|brother)(?:\\s+and\\s+(?:my\\s+)?(?:mom|mum|dad|mother|father|grandma|grandpa|grandmother|grandfather|aunt|uncle))?(?:\\s+\\p{L}+ly|\\s+pretty\\s+much)?\\s+raised\\s+me\\b|\\blost\\s+my\\s+(?:mom|mum|dad|mother|father|grandma|grandpa|grandmother|grandfather|sister|brother|wife|husband|partner)\\b|^\\s*(?:my|our)\\s+(?:mom|mum|dad|mother|father|grandma|grandpa|grandmother|grandfather|sister|brother|wife|husband|partner)\\b[^.!?;]{0,45}\\b(?:passed\\s+(?:away|on)|died|passed(?!\\s+(?:the|a|an|his|her|their|my|our)\\b))\\b|\\b(?:i|we)\\s+grew\\s+up\\s+in\\b",
               RegexOptions.IgnoreCase)
    {
    }

    /// <summary>Cached, thread-safe singleton instance.</summary>
    internal static readonly RaisedByRegex Instance = new RaisedByRegex();
}
