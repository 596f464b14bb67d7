/*
 * Writes entries to the Windows Application event log under a fixed source name. The source is
 * registered in the static constructor the first time the class is used.
 */
using System.Diagnostics;

namespace WindowsService1
{
    static class EventLogger
    {

        private static EventLog eventLogger;

        static EventLogger()
        {
            string _sourceName = "IxlaTiaEvents";

            // Creating an event source requires administrative rights, so the first use of this
            // class can throw when not elevated.
            if (!EventLog.SourceExists(_sourceName))
            {
                EventLog.CreateEventSource(_sourceName, "Application");
            }

            eventLogger = new EventLog("Application");
            eventLogger.Source = _sourceName;
        }

        public static void Info(string msg)
        {
            eventLogger.WriteEntry(msg, EventLogEntryType.Information);
        }

        public static void Error(string msg)
        {
            eventLogger.WriteEntry(msg, EventLogEntryType.Error);
        }
    }
}
