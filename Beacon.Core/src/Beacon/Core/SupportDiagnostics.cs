/*
 * Builds a plain-text support summary with one "label: value" line per fact, joined by the
 * platform newline. Compose pairs each entry in Labels with the value at the same index. The two
 * must keep the same order and length, because an extra label would index past the values array
 * and throw.
 */
namespace Beacon.Core;

public sealed record SupportDiagnosticsFacts(
    string Version,
    string ProviderId,
    string ConnectionState,
    bool HasReceivedEvents,
    string OperatingSystem,
    string Architecture);

public static class SupportDiagnostics
{
    public static readonly IReadOnlyList<string> Labels =
    [
        "WelriTia",
        "Live source",
        "Connection",
        "Events received",
        "Windows",
        "Architecture"
    ];

    public static string Compose(SupportDiagnosticsFacts facts)
    {
        var values = new[]
        {
            facts.Version,
            facts.ProviderId,
            facts.ConnectionState,
            facts.HasReceivedEvents ? "yes" : "no",
            facts.OperatingSystem,
            facts.Architecture
        };

        return string.Join(Environment.NewLine, Labels.Select((label, index) => label + ": " + values[index]));
    }
}
