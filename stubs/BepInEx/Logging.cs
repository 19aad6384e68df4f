// Stands in for BepInEx.Logging: a named log source writing "[Level: Source] text" lines to standard output.
namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32, All = 63 }

    public partial class ManualLogSource
    {
        private static readonly List<string> lines = new();

        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public string SourceName { get; }

        // Host side: every line written so far, in order; each also goes to standard output.
        public static IReadOnlyList<string> Lines => lines;

        public void Log(LogLevel level, object data)
        {
            string line = $"[{level,-7}:{SourceName,10}] {data}";
            lines.Add(line);
            System.Console.WriteLine(line);
        }

        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }
}
