namespace System.Text.RegularExpressions.Generated;

using System.CodeDom.Compiler;

/// <summary>Matches statements in which the writer tells something about themselves.</summary>
[GeneratedCode("System.Text.RegularExpressions.Generator", "8.0.14.42015")]
internal sealed class PersonalStatementRegex : Regex
{
    /// <summary>Cached, thread-safe singleton instance.</summary>
    internal static readonly PersonalStatementRegex Instance = new();

    /// <summary>Initializes the instance.</summary>
    private PersonalStatementRegex() : base(
                        pattern: "\\bi'?m\\s+(?:an?\\s+)?(?!(?:back|here|tired|dead|dying|done|late|sorry|confused|lost|good|fine|okay|ok|sad|happy|bored|sleepy|crying|screaming|so|just|not|gonna|about|still|always|never|literally|actually|honestly|watching|listening|new|ready|out|in|on|up|off|only|the|too|also|super|kinda|lowkey|weak|down)\\b)\\p{L}{2,}|\\bi'?m\\s+(?:from|in)\\s+\\p{L}{2,}|\\bmy\\s+\\p{L}+\\s+(?:is|are|was|were|has|have|named|called|likes|loves|hates|starts|keeps|wont|won't|just)\\b|\\b[\\p{L}\\d][\\p{L}\\d'-]*\\s+(?:is|was|has\\s+always\\s+been|will\\s+always\\s+be)\\s+my\\s+\\p{L}{2,}|\\b[\\p{L}\\d][\\p{L}\\d-]*'?s\\s+my\\s+(?!bad\\b|fault\\b|point\\b|guy\\b|man\\b|dude\\b|bro\\b|opinion\\b|take\\b|turn\\b|go\\b)\\p{L}{2,}|\\bi\\s+(?:work|works|worked|live|lived|play|played|like|liked|love|loved|hate|hated|prefer|study|studied|own|drive|got|have|had|started|need|want|go|went|used)\\b|\\b(?:training|studying|saving|preparing|practicing|practising|learning|working|aiming|going|signed up)\\s+(?:for|up for)\\b", 
                        options: RegexOptions.IgnoreCase)
    {
    }
}
