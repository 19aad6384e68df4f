namespace Beacon.Core;

/// <summary>One conversation topic with its normalized label and mention count.</summary>
public sealed record ExtractedTopic(string Label, string NormalizedLabel, int Mentions);
