// Stand-in for the Windows event log (System.Diagnostics.EventLog), compiled only where the build is not on Windows.
// Each entry is written to standard error with its source and type.
namespace System.Diagnostics;

/// <summary>
/// Stand-in for the event log.
/// </summary>
internal static class EventLog
{
    private static readonly HashSet<string> _sources = new();

    /// <summary>
    /// Writes an entry to standard error.
    /// </summary>
    public static void WriteEntry(string source, string message, EventLogEntryType type) => Console.Error.WriteLine($"{source} [{type}] {message}");

    /// <summary>
    /// Tells whether the source was created.
    /// </summary>
    public static bool SourceExists(string source)
    {
        lock (_sources) return _sources.Contains(source);
    }

    /// <summary>
    /// Creates the source.
    /// </summary>
    public static void CreateEventSource(string source, string logName)
    {
        lock (_sources) _sources.Add(source);
    }
}

/// <summary>
/// Stand-in for the types of event log entries.
/// </summary>
internal enum EventLogEntryType
{
    Error = 1,
    Warning = 2
}
