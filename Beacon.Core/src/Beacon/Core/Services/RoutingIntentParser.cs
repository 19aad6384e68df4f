using System.Text.Json;

using Beacon.Core.Models;

namespace Beacon.Core.Services;

/// <summary>
/// Public adapter so higher layers (e.g. TurnOrchestrator) can normalize the raw
/// text form of an intent that arrived on a TurnPacket.
///
/// The parser is intentionally a thin wrapper around IntentClassifier. The 2.0
/// rule-based engine is the single source of truth for mapping a natural-language
/// utterance to a runtime intent; this class only handles the "raw string in,
/// runtime intent out" contract and lets us cleanly extend it later (e.g. guard
/// against the <see cref="JsonDocument"/> form on a TurnPacket).
/// </summary>
public sealed class RoutingIntentParser
{
    private readonly IntentClassifier _classifier;

    /// <summary>
    /// Creates a parser bound to a tool registry. The registry is the same one
    /// the classifier uses to validate explicit tool calls and resolve natural
    /// task fallbacks (e.g. search_web "latest news").
    /// </summary>
    public RoutingIntentParser(BeaconToolRegistry toolRegistry)
    {
        // Each parser owns its own classifier, bound to the registry passed in.
        _classifier = new IntentClassifier(toolRegistry);
    }

    /// <summary>
    /// Classifies a raw intent string (snake_case form from TurnPacket.normalizedIntent).
    /// Never throws: any classification failure resolves to CoreInformation so the
    /// downstream kernel still produces a slim coder brief on garbage inputs.
    /// </summary>
    /// <param name="intent">Bareword intent name or explicit tool syntax.</param>
    /// <param name="state">Conversation state for parameter extraction context.</param>
    /// <returns>One of the five runtime intents.</returns>
    public RuntimeIntent Parse(string? intent, ConversationState? state)
    {
        // Null, empty and whitespace-only input returns here, so nothing below ever receives null.
        if (string.IsNullOrWhiteSpace(intent))
            return RuntimeIntent.CoreInformation;

        try
        {
            // The check above guarantees intent is non-null here.
            var classification = ClassifyIntent(intent!, state);
            return MapBucketToRuntimeIntent(classification.Intent);
        }
        catch
        {
            return RuntimeIntent.CoreInformation;
        }
    }

    private CoreBucketClassification ClassifyIntent(string intent, ConversationState? state)
    {
        // Trimming first stops leading whitespace from hiding a prefix, so "  {...}" is still
        // treated as the JSON form.
        var trimmed = intent.Trim();

        // Explicit tool syntax and JSON-shaped text go to the classifier untouched, because
        // lowercasing or replacing underscores would alter tool names and arguments. Prefixes
        // match case-insensitively, but "{" needs an exact match.
        if (trimmed.StartsWith("tool_call:", StringComparison.OrdinalIgnoreCase)
            || trimmed.StartsWith("EXPLICIT_TOOL:", StringComparison.OrdinalIgnoreCase)
            || trimmed.StartsWith("{", StringComparison.Ordinal))
        {
            return _classifier.Classify(trimmed, state!);
        }

        var snake = NormalizeForFallback(trimmed);
        // Unmapped tokens fall through with underscores turned into spaces, so "weather_report"
        // reaches the classifier as "weather report".
        var natural = MapSnakeToNaturalUtterance(snake);
        return _classifier.Classify(natural, state!);
    }

    /// <summary>
    /// Maps the classifier's five Core buckets onto the runtime intent enum that
    /// DecisionKernel and downstream layers consume. TaskFallback never reaches
    /// here - the classifier retries those against the tool registry and either
    /// resolves them to a real tool invocation or downgrades them.
    /// </summary>
    private static RuntimeIntent MapBucketToRuntimeIntent(string bucket) => bucket switch
    {
        IntentClassifier.Buckets.CorePreference  => RuntimeIntent.CorePreference,
        IntentClassifier.Buckets.CoreIdentity    => RuntimeIntent.CoreIdentity,
        IntentClassifier.Buckets.CoreAction      => RuntimeIntent.CoreAction,
        IntentClassifier.Buckets.GeneralChat     => RuntimeIntent.CoreInformation,
        // TaskFallback is only reached when no tool registry is supplied or no
        // fallback tool was found. Treat it as information so the chat path
        // stays alive rather than silently dropping the turn.
        _                                        => RuntimeIntent.CoreInformation,
    };

    /// <summary>
    /// The invariant culture keeps lowercasing the same on every machine, so tokens like
    /// "identity_management" always reach their switch arms. The second Trim does nothing after
    /// ClassifyIntent has already trimmed.
    /// </summary>
    private static string NormalizeForFallback(string intent) => intent.Trim().ToLowerInvariant();

    /// <summary>
    /// Snake-cased narrative tokens that come in via TurnPacket.normalizedIntent
    /// drive the same classifier the natural-language path uses. The mapping stays
    /// deliberately small — the orchestrator's 2.2 routing path proved that keeping
    /// the intent vocabulary tight keeps routing collisions rare.
    /// </summary>
    private static string MapSnakeToNaturalUtterance(string snake) => snake switch
    {
        "identity_management" => "my name is Alex",
        "preference_query" => "I like ",
        "preference_statement" or "preference_update" => "I like ",
        "preference_forget" => "forget my ",
        "task_automation" => "trigger ", // best-effort; specific tools may not classify
        _ => snake.Replace('_', ' '),
    };
}
