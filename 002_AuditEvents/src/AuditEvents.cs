/*
 * Records audit events for the agent, keeps the catalogue of audit event IDs, and builds a SQL
 * script of event descriptions. AuditInfo is one shared instance: SetAudit drops any ID not in its
 * two selection sets and reads the active console user through CurrentConsoleUser. It then writes
 * the formatted message through CEventLog under a temporarily swapped source, and saves the same
 * event to the AdevtManager files. The selection sets are public and start empty, so callers must
 * fill them before any event gets through. EventTypes builds fixed ID groups once and converts
 * sets to and from semicolon-separated strings, and EventsSqlTable turns localized event_ resource
 * strings into INSERT rows.
 */
using AuditEvents;
using TelraLia;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;

namespace AuditEvents
{
    using PrivaLio;
    /// <summary>
    /// Filters and records audit events; because the constructor is private, the static Instance is
    /// the only object of this class.
    /// </summary>
    public class AuditInfo
    {
        /// <summary>
        /// Writes AdevtEvent records to the two files listed in adevtPathes; it is created once in
        /// the constructor.
        /// </summary>
        private AdevtManager am = null;
        private List<string> adevtPathes = new List<string>();

        /// <summary>
        /// IDs enabled for recording; IsSelected accepts an ID found in this set or in
        /// auditingEventsWELVEVIK. Both sets start empty, so every SetAudit call returns early
        /// until a caller adds IDs.
        /// </summary>
        public HashSet<int> auditingEvents = new HashSet<int>();
        public HashSet<int> auditingEventsWELVEVIK = new HashSet<int>();

        private AuditInfo()
        {
            // This is the parent of the system directory, so C:\Windows\System32 gives C:\Windows.
            // That folder and the numbers 1 and 2 fill the path template, giving two file paths.
            string rootdrive = Path.GetDirectoryName(Environment.SystemDirectory);
            adevtPathes.Add(string.Format(UBEventTemplates.adevtPathTemplate, rootdrive, 1));
            adevtPathes.Add(string.Format(UBEventTemplates.adevtPathTemplate, rootdrive, 2));
            ubevents = new UBEventTemplates();
            am = new AdevtManager(adevtPathes);
            // Events saved through am get the suite product name as their default source; SetAudit
            // also sets ae.eventSource on each record it builds.
            am.eventSource = AgentProduct.suiteProductName;
        }


        private bool IsSelected(int Id)
        {
            if (auditingEvents.Contains(Id) || auditingEventsWELVEVIK.Contains(Id))
                return true;

            return false;
        }

        /// <summary>
        /// Created during type initialization, so the constructor runs the first time AuditInfo is
        /// used; ai returns this same object.
        /// </summary>
        public static AuditInfo Instance = new AuditInfo();
        public static AuditInfo ai { get { return Instance; } }
        private UBEventTemplates ubevents;

        /// <summary>
        /// These overloads only pack 0 to 3 insertion strings into an array for the main SetAudit.
        /// A null single string becomes an array holding null, not a null array.
        /// </summary>
        public void SetAudit(string src, EventLogEntryType status, int eventID, short category)
        {
            this.SetAudit(src, status, eventID, category, new string[] { });
        }

        public void SetAudit(string src, EventLogEntryType status, int eventID, short category, string insertingString)
        {
            this.SetAudit(src, status, eventID, category, new string[] { insertingString });
        }

        public void SetAudit(string src, EventLogEntryType status, int eventID, short category, string insertingString, string insertingString2)
        {
            this.SetAudit(src, status, eventID, category, new string[] { insertingString, insertingString2 });
        }

        public void SetAudit(string src, EventLogEntryType status, int eventID, short category, string insertingString, string insertingString2, string insertingString3)
        {
            this.SetAudit(src, status, eventID, category, new string[] { insertingString, insertingString2, insertingString3 });
        }

        /// <summary>
        /// Filters by ID, resolves the console user and SID, logs through CEventLog and then saves
        /// to the AdevtManager files. Failures of type Exception are caught here and only reach
        /// Trace output.
        /// </summary>
        public void SetAudit(string src, EventLogEntryType status, int eventID, short category, string[] insertingStrings)
        {
            string user = string.Empty;
            string userSID = string.Empty;
            Trace.WriteLine("AuditInfo.SetAudit for event " + eventID.ToString());

            if (!this.IsSelected(eventID))
            {
                Trace.WriteLine("AuditInfo.SetAudit event disabled in control file");
                return;
            }


            try
            {
                // On failure this returns error text and an empty user, so the SID lookup is
                // skipped and userSID stays empty. If NTAccount.Translate throws, the catch below
                // turns that into a trace line.
                string errorText = CurrentConsoleUser.GetUserName(out user);
                if (!string.IsNullOrEmpty(errorText))
                    Trace.WriteLine(errorText);
                else
                    userSID = new NTAccount(user).Translate(typeof(SecurityIdentifier)).Value;
            }
            catch (Exception e)
            {
                Trace.WriteLine("AuditInfo.SetAudit got exception {" + e + "} while getting user info from {" + user + "}");
            }

            //we need to log event with appropriate event source:
            //1. CEventLog deals with static base and may be improved to reduce overhead and to increase work stability, but now we could not change it, so
            //2. we changed static field SourceID to make our event with correct source and then repair the changes for supporting work with others event logging
            #region log event

            string logSrc = string.Empty;
            // CEventLog.SourceID is static and shared with other callers, so it is saved here and
            // restored after the outer catch. That way the restore runs whether or not logging
            // failed.
            string oldCELogSource = CEventLog.SourceID;//storing source before we change it
            CEventLog.SourceID = src; //our custom source
            try
            {

                // A null array is normalized first, so both string.Format and the Length read in
                // the catch work. If the template from ubevents for this ID has more placeholders
                // than insertingStrings supplies, string.Format throws and the outer catch skips
                // both the CEventLog write and the file save.
                if (insertingStrings == null)
                    insertingStrings = new string[] { };

                //get text data for 
                string message = string.Format(this.ubevents[eventID], insertingStrings);
                Trace.TraceInformation(eventID.ToString() + " : " + message);

                // A CEventLog failure is not fatal. It is traced and recorded in the files as a
                // Warning with ID 9000 carrying the exception message, and the original event is
                // still saved below.
                AdevtEvent ae = null;
                try
                {
                    CEventLog.GetInstance().LogEvent(status, message, eventID, category);

                    logSrc = "LogEvent";
                }

                catch (Exception e2)
                {
                    logSrc = "LogEvent exception";
                    Trace.TraceInformation($"{message}{Environment.NewLine}{logSrc}{Environment.NewLine}failed logging event: {eventID}{Environment.NewLine}{e2.ToString()}");
                    // ID 9000 is listed in EventTypes.ErrorEvents. This record has category 0, the
                    // exception message as its only insertion string, and no domain set.
                    ae = new AdevtEvent(EventLogEntryType.Warning, 9000, 0, e2.Message);
                    ae.user = user;
                    ae.sid = userSID;
                    this.am.SaveEvent(ae, this.GetFileSizeMax());

                    logSrc = "Save 9000";
                }

                // The same ID, category and insertion strings are saved to the files whether the
                // CEventLog write succeeded or not.
                ae = new AdevtEvent(status, eventID, category, insertingStrings);
                int slashInd = user.LastIndexOf('\\') + 1;
                if (slashInd < user.Length && slashInd > 1)
                {
                    ae.user = user.Substring(slashInd);
                    ae.domain = user.Substring(0, slashInd - 1);
                }
                else
                {
                    ae.user = user;
                    ae.domain = String.Empty;
                }
                ae.sid = userSID;
                ae.eventSource = src;
                logSrc = "SaveEvent 1";
                this.am.SaveEvent(ae, this.GetFileSizeMax());

                logSrc = "SaveEvent 2";
            }
            catch (Exception e1)
            {


                // Any failure in the block above ends recording for this call, including a format
                // error or a SaveEvent failure; only trace output shows it.
                logSrc = "Exception" + src;
                Trace.TraceInformation("Failed to record event: " + eventID.ToString() + ", size of InsertingString: " + insertingStrings.Length.ToString());
                Trace.TraceInformation($"Source {logSrc}{e1.Message}{e1.StackTrace}");
            }
            #endregion
            CEventLog.SourceID = oldCELogSource; //return to our space
        }

        /// <summary>
        /// A fixed limit of 102400, passed to every SaveEvent call in this class.
        /// </summary>
        private int GetFileSizeMax()
        {
            return 102400;
        }
    }

    #region CurrentConsoleUser

    /// <summary>
    /// Reads the domain and user name of the session attached to the physical console through the
    /// WTS API.
    /// </summary>
    public static class CurrentConsoleUser
    {
        public static string GetUserName(out string UserName)
        {
            string output = String.Empty;
            // pUserName receives the pointer to the buffer the API allocates, and pDomain receives
            // the returned byte count. Both are HGlobal blocks, freed on every return path.
            var pDomain = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
            var pUserName = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)));

            IntPtr server = IntPtr.Zero;
            uint sessionID = unchecked(Win32Api.WTSGetActiveConsoleSessionId());

            var sesQueryResult = Win32Api.WTSQuerySessionInformationW(server, sessionID,
            WTS_INFO_CLASS.WTSDomainName,
            pUserName, pDomain);

            if (sesQueryResult)
            {
                // The API buffer is read as a UTF-16 string and released with WTSFreeMemory, which
                // is separate from the HGlobal blocks.
                var intPtr = Marshal.ReadIntPtr(pUserName);
                output = Marshal.PtrToStringUni(intPtr);
                Win32Api.WTSFreeMemory(intPtr);
            }
            else
            {
                Marshal.FreeHGlobal(pDomain);
                Marshal.FreeHGlobal(pUserName);
                UserName = String.Empty;
                return "WTSQuerySessionInformationW returned 0. Error: " + Marshal.GetLastWin32Error();
            }

            sesQueryResult = Win32Api.WTSQuerySessionInformationW(
               IntPtr.Zero,
               Win32Api.WTSGetActiveConsoleSessionId(),
               WTS_INFO_CLASS.WTSUserName,
               pUserName,
               pDomain);

            if (sesQueryResult)
            {
                var intPtr = Marshal.ReadIntPtr(pUserName);
                output = output + "\\" + Marshal.PtrToStringUni(intPtr);
                Win32Api.WTSFreeMemory(intPtr);
            }
            else
            {
                Marshal.FreeHGlobal(pDomain);
                Marshal.FreeHGlobal(pUserName);
                UserName = String.Empty;
                return "WTSQuerySessionInformationW returned 0. Error: " + Marshal.GetLastWin32Error();
            }

            Marshal.FreeHGlobal(pDomain);
            Marshal.FreeHGlobal(pUserName);

            UserName = output;
            return string.Empty;
        }
    }
    #endregion
    /// <summary>
    /// Fixed groups of audit event IDs, built once when the class is first used, plus conversion of
    /// ID sets to and from strings.
    /// </summary>
    public static class EventTypes //enumerate hashset of Ids for all audit events
    {
        #region fields
        /// <summary>
        /// Holds every ID of allEvents except the device insertion, passcode and tampering IDs. It
        /// is exposed as TecnicalEvents and is a separate set from technicalEvents below.
        /// </summary>
        private static HashSet<int> tecnicalEvents = new HashSet<int>();
        private static HashSet<int> fileAccessSuccess = new HashSet<int>();
        private static HashSet<int> fileAccessFailure = new HashSet<int>();
        private static HashSet<int> deviceInsertionSuccess = new HashSet<int>();
        private static HashSet<int> deviceInsertionFailure = new HashSet<int>();
        private static HashSet<int> accessByPasscodeSuccess = new HashSet<int>();
        private static HashSet<int> accessByPasscodeFailure = new HashSet<int>();
        private static HashSet<int> tamperingFailure = new HashSet<int>();
        private static HashSet<int> errorEvents = new HashSet<int>();
        private static HashSet<int> blockEvents = new HashSet<int>();
        private static HashSet<int> allowEvents = new HashSet<int>();
        private static HashSet<int> protectEvents = new HashSet<int>();
        private static HashSet<int> accessByPasscodeEvents = new HashSet<int>();
        private static HashSet<int> technicalEvents = new HashSet<int>();
        private static HashSet<int> licenseEvents = new HashSet<int>();
        /// <summary>
        /// Union of the error, block, allow, protect, technical and license groups. File access IDs
        /// such as 1216 belong to none of those groups, so they are not part of it.
        /// </summary>
        private static HashSet<int> allEvents = new HashSet<int>();
        #endregion

        #region fill hashsets
        static EventTypes()
        {
            #region fill hashsets
            // One ID may sit in several groups: 1046 is in accessByPasscodeFailure, errorEvents
            // and blockEvents.
            deviceInsertionSuccess.Add(1007);
            deviceInsertionFailure.Add(1005);
            accessByPasscodeSuccess.Add(1045);
            accessByPasscodeFailure.Add(1046);
            accessByPasscodeFailure.Add(1047);
            fileAccessSuccess.Add(1216);
            fileAccessSuccess.Add(1224);
            fileAccessSuccess.Add(1218);
            fileAccessFailure.Add(1217);
            fileAccessFailure.Add(1225);
            fileAccessFailure.Add(1219);
            tamperingFailure.Add(1017);
            tamperingFailure.Add(1036);
            errorEvents.Add(1012);
            errorEvents.Add(1013);
            errorEvents.Add(1014);
            errorEvents.Add(1015);
            errorEvents.Add(1016);
            errorEvents.Add(1006);
            errorEvents.Add(1008);
            errorEvents.Add(1010);
            errorEvents.Add(1011);
            errorEvents.Add(1041);
            errorEvents.Add(1040);
            errorEvents.Add(1037);
            errorEvents.Add(1035);
            errorEvents.Add(1034);
            errorEvents.Add(1051);
            errorEvents.Add(1052);
            errorEvents.Add(1050);
            errorEvents.Add(1049);
            errorEvents.Add(1046);
            errorEvents.Add(9000);
            blockEvents.Add(1005);
            blockEvents.Add(1046);
            allowEvents.Add(1007);
            allowEvents.Add(1009);
            allowEvents.Add(1045);
            protectEvents.Add(1017);
            protectEvents.Add(1019);
            protectEvents.Add(1018);
            protectEvents.Add(1020);
            protectEvents.Add(1036);
            protectEvents.Add(1039);
            protectEvents.Add(1053);
            protectEvents.Add(1038); //key pad opening 
            protectEvents.Add(1047);
            technicalEvents.Add(1000);
            technicalEvents.Add(1002);
            technicalEvents.Add(1003);
            technicalEvents.Add(1004);
            technicalEvents.Add(1030);
            technicalEvents.Add(1032);
            technicalEvents.Add(1033);
            technicalEvents.Add(1042);
            technicalEvents.Add(1044);
            licenseEvents.Add(1001);
            licenseEvents.Add(1031);
            licenseEvents.Add(1043);
            licenseEvents.Add(1048);
            // allEvents must be complete before the clone below, since tecnicalEvents is derived
            // from it.
            allEvents.UnionWith(errorEvents);
            allEvents.UnionWith(blockEvents);
            allEvents.UnionWith(allowEvents);
            allEvents.UnionWith(protectEvents);
            allEvents.UnionWith(technicalEvents);
            allEvents.UnionWith(licenseEvents);
            // Example: 1007 reaches allEvents through allowEvents and is removed again as a device
            // insertion success, while 1009 stays. 1017 and 1036 are removed as tampering
            // failures.
            tecnicalEvents = (HashSet<int>)allEvents.Clone();
            tecnicalEvents.ExceptWith(deviceInsertionSuccess);
            tecnicalEvents.ExceptWith(deviceInsertionFailure);
            tecnicalEvents.ExceptWith(accessByPasscodeSuccess);
            tecnicalEvents.ExceptWith(accessByPasscodeFailure);
            tecnicalEvents.ExceptWith(tamperingFailure);
            #endregion
        }
        #endregion
        #region public properties

        /// <summary>
        /// Tecnical events Audit Events vs ubEvents.xml/Detection_Technical
        /// </summary>
        public static HashSet<int> TecnicalEvents
        {
            // These getters return the live sets, so a caller that adds or removes IDs changes
            // them for every later user.
            get { return tecnicalEvents; }
        }

        /// <summary>
        /// Detect_Denied/AllowedFileAccessSuccess
        /// </summary>
        public static HashSet<int> FileAccessSuccess
        {
            get { return fileAccessSuccess; }
        }

        /// <summary>
        /// Detect_Denied/AllowedFileAccessFailure
        /// </summary>
        public static HashSet<int> FileAccessFailure
        {
            get { return fileAccessFailure; }
        }

        public static HashSet<int> DeviceInsertionSuccess
        {
            get { return deviceInsertionSuccess; }
        }

        public static HashSet<int> DeviceInsertionFailure
        {
            get { return deviceInsertionFailure; }
        }

        public static HashSet<int> AccessByPasscodeSuccess
        {
            get { return accessByPasscodeSuccess; }
        }

        public static HashSet<int> AccessByPasscodeFailure
        {
            get { return accessByPasscodeFailure; }
        }

        public static HashSet<int> TamperingFailure
        {
            get { return tamperingFailure; }
        }

        /// <summary>
        /// All group of error events
        /// </summary>
        public static HashSet<int> ErrorEvents
        {
            get { return errorEvents; }
        }

        /// <summary>
        /// All block events both device blocking and access by password access denied
        /// </summary>
        public static HashSet<int> BlockEvents
        {
            get { return blockEvents; }
        }

        /// <summary>
        /// allowed events both device allowing  and access by password access granted
        /// </summary>
        public static HashSet<int> AllowEvents
        {
            get { return allowEvents; }
        }

        /// <summary>
        /// Protection log events exclude "protection chagned" events
        /// </summary>
        public static HashSet<int> ProtectEvents
        {
            get { return protectEvents; }
        }

        public static HashSet<int> AccessByPasscodeEvents
        {
            get { return accessByPasscodeEvents; }
        }

        public static HashSet<int> TechnicalEvents
        {
            get { return technicalEvents; }
        }

        /// <summary>
        /// Licensing events
        /// </summary>
        public static HashSet<int> LicenseEvents
        {
            get { return licenseEvents; }
        }

        /// <summary>
        /// All events combined
        /// </summary>
        public static HashSet<int> AllEvents
        {
            get { return allEvents; }
        }
        #endregion

        #region convert hashsets

        /// <summary>
        /// Converts hashet into string,
        /// </summary>
        /// <param name="events">e.g. Audit agent configuration parameter source hash</param>
        /// <returns>like 1000;1001;1002</returns>
        public static string Parse(HashSet<int> events)
        {
            // Each ID is followed by a semicolon, so {1000, 1001} gives 1000;1001; with a trailing
            // separator. An empty set gives an empty string, and the order follows HashSet
            // enumeration.
            string result = string.Empty;
            foreach (int s in events)
            {
                result += s.ToString() + ";";
            }
            return result;
        }

        /// <summary>
        /// Converts string into HashSet
        /// </summary>
        /// <param name="events">like 1000;1001;1002</param>
        public static HashSet<int> Parse(string events)
        {
            HashSet<int> res = new HashSet<int>();
            if (!string.IsNullOrEmpty(events))
            {
                // RemoveEmptyEntries drops the trailing or doubled separators, so the other
                // Parse's output reads back to the same set.
                string[] parts = events.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);                             
                foreach (string s in parts)
                {
                    // Pieces that are not integers, such as abc or 1.5, are skipped without error,
                    // and duplicates collapse. Null or empty input returns an empty set.
                    if (int.TryParse(s, out int i))
                    {
                        res.Add(i);
                    }
                }
            }
            return res;
        }
        #endregion
    }
    /// <summary>
    /// Builds a T-SQL script that recreates tblEventsData and fills it with one row per localized
    /// event description.
    /// </summary>
    public static class EventsSqlTable
    {
        /// <summary>
        /// Statement to drop an old table, create a new table and populate the new table
        /// </summary>
        public static string GetScript
        {
            get
            {
                // GO is a batch separator read by SQL client tools rather than the server, so the
                // script is meant to run in such a tool. The table is dropped and recreated on
                // every run.
                var sbEventsScript = new StringBuilder(@"
USE [Ellavan_Auditor_Base]
GO
IF OBJECT_ID ('tblEventsData', 'U') IS NOT NULL
    DROP TABLE tblEventsData
CREATE TABLE dbo.tblEventsData(
    [EventID] INT NOT NULL,
    [Description] NVARCHAR(4000) NOT NULL,
 CONSTRAINT [PK_dbo.tblEventsData] PRIMARY KEY CLUSTERED 
(
    [EventID] ASC
))
GO
INSERT INTO dbo.tblEventsData
	([EventID],[Description])
	VALUES");
                List<string> keys = new List<string>();
                // Reads the resource set for CultureInfo.CurrentCulture, creating it if needed and
                // falling back to parent cultures. The keys are collected first, then each is
                // looked up again with GetString below.
                var enm = LocalizedStrings.GetResourceManager().GetResourceSet(CultureInfo.CurrentCulture, true, true).GetEnumerator();

                while (enm.MoveNext())
                    keys.Add(enm.Key.ToString());

                foreach (string key in keys)
                {
                    // Because the leftmost match wins, event_0012 yields 0012, which SQL reads as
                    // the integer 12. event_12a and keys without the event_ prefix give no match
                    // and are skipped.
                    Regex rgx = new Regex(@"(?<=^event_0*)\d+$");
                    Match m = rgx.Match(key);
                    // Single quotes in the description are doubled so it stays one SQL string
                    // literal, so don't becomes don''t.
                    if (m.Success)
                        sbEventsScript.Append(string.Format(@"
	({0}, '{1}'),", m.Value, LocalizedStrings.GetResourceManager().GetString(key).Replace("\'", "\'\'")));
                }
                // Trim removes the leading newline and trailing whitespace, so TrimEnd can drop
                // the comma after the last row before the closing semicolon is added.
                return sbEventsScript.ToString().Trim().TrimEnd(',') + ";";
            }
        }
    }
}
