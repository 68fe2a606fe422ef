namespace Seagull.PrinterDriver.CustomLogger
{
    using Microsoft.Extensions.Configuration;
    using System;
    using System.IO;
    using System.Diagnostics;

    /// <summary>
    /// Writes one line per entry to a per-source text file under CommonApplicationData when file
    /// logging is on. Error and Fatal entries also go to the Windows event log under the given
    /// source name.
    /// </summary>
    public class Logger : ILogger
    {
        /// <summary>
        /// These two are static, so every Logger instance shares them. Each constructor overwrites
        /// them, and the last Logger built decides file logging and the minimum level for all
        /// sources.
        /// </summary>
        private static bool _enableFileLogging;
        private static ELogLevel _minLogLevel;
        private readonly string _logFilePath;
        private readonly string _source;
        private static string _defaultLogFilePath = @"C:\Logs";

        // Constructor to initialize the logger
        public Logger(IConfiguration configuration, string source)
        {
            try
            {
                _logFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                            "Seagull", "Drivers", "Notifications", "Logs", $"{source}.txt");
                _source = source;

                // Add file logging configuration
                if (!bool.TryParse(configuration["Logging:EnableFileLogging"], out _enableFileLogging))
                {
                    _enableFileLogging = false; // Default to false on failure
                    EventLog.WriteEntry(_source, "Invalid value for EnableFileLogging; defaulting to false.", EventLogEntryType.Warning);
                }
                // A missing key falls back to "Error", and an unparseable value also ends at Error
                // through GetLogLevel. Debug lines therefore appear only when LogLevel is set to
                // Debug or Trace.
                _minLogLevel = GetLogLevel(configuration["Logging:LogLevel"] ?? "Error");

                // Ensure the directory exists if file logging is enabled
                if (_enableFileLogging)
                {
                    // Only the folder is created here. The file itself appears on the first
                    // append.
                    EnsureDirectoryExists(_logFilePath);
                }

                // Ensure the event log source exists
                EnsureEventLogSourceExists(_source);
            }
            catch (Exception ex)
            {
                // Handle any initialization errors and ensure `_enableFileLogging` is false
                EventLog.WriteEntry(_source, "Logger initialization error: " + ex.Message, EventLogEntryType.Error);
                // Any failure, including one from the event source check, turns file logging off
                // for every instance, because the flag is static.
                _enableFileLogging = false;
            }
        }

        // Helper to create directory if it doesn't exist
        private void EnsureDirectoryExists(string filePath)
        {
            try
            {
                string directoryPath = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry(_source, "Failed to create directory: " + ex.Message, EventLogEntryType.Error);
            }
        }

        // Helper method to ensure the event log source exists
        private void EnsureEventLogSourceExists(string source)
        {
            try
            {
                if (!EventLog.SourceExists(source))
                {
                    EventLog.CreateEventSource(source, "Application");
                }
            }
            catch (Exception)
            {
                // If we don't have permission, it will still try to log to the Application event log.
            }
        }

        // Helper method to get the log level from string
        private ELogLevel GetLogLevel(string levelStr)
        {
            if (Enum.TryParse<ELogLevel>(levelStr, true, out var logLevel))
            {
                return logLevel;
            }
            return ELogLevel.Error; // Default to error level if parsing fails
        }

        private void Log(ELogLevel level, string message)
        {
            // This relies on the enum's declaration order. With a minimum of Warn, only Warn,
            // Error and Fatal pass.
            if (level < _minLogLevel) return;

            // Format the log entry
            var logEntry = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}";

            // File logging if enabled
            if (_enableFileLogging)
            {
                try
                {
                    // The file is opened, appended to and closed on every call, with CRLF line
                    // endings.
                    File.AppendAllText(_logFilePath, $"{logEntry}\r\n");
                }
                catch (Exception ex)
                {
                    // If file logging fails, log the error to Event Log
                    EventLog.WriteEntry(_source, "Failed to write log to file: " + ex.Message, EventLogEntryType.Error);
                }
            }

            // Event log for critical issues (Error and Fatal levels only)
            if (level == ELogLevel.Error || level == ELogLevel.Fatal)
            {
                try
                {
                    // This branch depends only on the level, not on file logging. Errors reach the
                    // event log even when the file is off, as long as they pass the minimum level.
                    EventLog.WriteEntry(_source, message, EventLogEntryType.Error);
                }
                catch (Exception)
                {
                    // Ignore errors in event log writing to avoid infinite loops
                }
            }
        }

        // Simplified public logging methods
        public void Debug(string message) => Log(ELogLevel.Debug, message);
        public void Error(string message) => Log(ELogLevel.Error, message);
    }

    /// <summary>
    /// Member order is the severity order compared in Log. Reordering or inserting members changes
    /// which messages pass the filter.
    /// </summary>
    public enum ELogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    public interface ILogger
    {
        void Debug(string message);
        void Error(string message);
    }
}
