namespace System.Text.RegularExpressions.Generated
{
    internal sealed class PersonalStatementRegex3 : Regex
    {
        internal static readonly PersonalStatementRegex3 Instance = new PersonalStatementRegex3();

        /// <summary>
        /// The private constructor leaves Instance as the only object. With IgnoreCase, "I'M A
        /// TEACHER" matches the first alternative, which needs a word of at least three characters
        /// after the optional article.
        /// </summary>
        private PersonalStatementRegex3()
            : base("\\bi'?m\\s+(?:an?\\s+)?[\\p{L}][\\p{L}'-]{2,}|\\bmy\\s+(?:[\\p{L}\\d][\\p{L}\\d'-]*\\s+){0,2}[\\p{L}\\d][\\p{L}\\d'-]*\\s+(?:is|are|has|have|was|were)\\b|\\b[\\p{L}\\d][\\p{L}\\d'-]*\\s+(?:is|was|has\\s+always\\s+been)\\s+my\\s+(?:[\\p{L}\\d][\\p{L}\\d'-]*\\s*){1,3}\\b|\\b[\\p{L}\\d][\\p{L}\\d'-]*'?s\\s+my\\s+(?:[\\p{L}\\d][\\p{L}\\d'-]*\\s*){1,3}\\b|\\bi(?:'ve)?\\s+(?:been\\s+)?(?:work|live|study|own|drive|play|listen|read|collect|paint|draw|garden|bake|run|hike|volunteer|coach|teach|make|build|start|started|graduate|graduated|get|got|have|had|adopt)\\w*\\b", RegexOptions.IgnoreCase)
        {
        }
    }
}
