using System.Diagnostics;

namespace AuditEvents
{
    /// <summary>
    /// Writes events to the Windows Application event log under the source SourceID; the source
    /// is registered on its first event.
    /// </summary>
    public class CEventLog
    {
        private static readonly CEventLog instance = new CEventLog();

        public static string SourceID;

        public static void SetSourceId(string sourceId)
        {
            SourceID = sourceId;
        }

        public static CEventLog GetInstance()
        {
            return instance;
        }

        public void LogEvent(EventLogEntryType type, string message, int eventId, short category)
        {
            EventLog.WriteEntry(SourceID, message, type, eventId, category);
        }
    }
}
