using System.Diagnostics;

namespace com.selmelin
{
    /// <summary>
    /// Writes to the event log under the service's name. Information entries are written only while
    /// the LogLevel setting is "Verbose"; errors are always written.
    /// </summary>
    static class EventWriter
    {
        private const string source = "GaltaNor";

        public static void Info(string message)
        {
            if (com.selmelin.Properties.Settings.Default.LogLevel == "Verbose")
                EventLog.WriteEntry(source, message, EventLogEntryType.Information);
        }

        public static void Error(string message)
        {
            EventLog.WriteEntry(source, message, EventLogEntryType.Error);
        }
    }
}
