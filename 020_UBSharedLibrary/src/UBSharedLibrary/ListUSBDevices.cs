/*
 * Takes a snapshot of the hardware that is present now and keeps only devices with USB or 1394
 * names. It gives each non-removable device's type and friendly name to its nearest removable
 * ancestor, and can compare the snapshot with an earlier list to find new devices and carry their
 * earlier state forward. The nested SessionManager lists terminal-services sessions, reads each
 * session's user and domain, and matches them against LSA logon sessions to get a SID and logon
 * type. A blocking WMI loop raises LogonSessionEvent whenever an interactive or remote-interactive
 * logon session changes.
 */
namespace UBSharedLibrary
{
    using global::UBSharedLibrary.SessionManager;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using System.Runtime.InteropServices;

/// <summary>
/// A device snapshot that is filled once, in the constructor; nothing in this class enumerates
/// again afterwards.
/// </summary>
public class ListUSBDevices
{
    /// <summary>
    /// Holds the USB and 1394 devices that enumeration reported as found, in the order SetupAPI
    /// returned them.
    /// </summary>
    public List<USBDevice> lstDevices = new List<USBDevice>();
    /// <summary>
    /// Starts true and is cleared only by the comparing constructor, when some current device has
    /// no matching hardwareID in the earlier list; the parameterless constructor leaves it true.
    /// </summary>
    public bool NoNewDevices = true;
    /// <summary>
    /// Detection must come first, because AssignTypesToRemovableParents walks lstDevices.
    /// </summary>
    public ListUSBDevices()
    {
        System.Diagnostics.Trace.WriteLine("Executing USB checker");
        detectAllDevices();
        AssignTypesToRemovableParents();
    }
    /// <summary>
    /// The chained this() fills lstDevices before the comparison runs. New-device detection matches
    /// on hardwareID, while SelectChangesAndAddWhoConnected matches on devInst.
    /// </summary>
    public ListUSBDevices(List<USBDevice> lstDevicesPrev, string consoleUserName, string consoleUserSid) : this()
    {
        foreach (USBDevice curr in lstDevices)
        {
            bool flagEquals = false;
            foreach (USBDevice prev in lstDevicesPrev)
            {
                // The comparison ignores case, so ids that differ only in letter case count as the
                // same device.
                if (String.Compare(prev.hardwareID, curr.hardwareID, true) == 0)
                {
                    flagEquals = true; break;
                }
            }
            // A single unmatched device is enough to mark the snapshot as having new devices, so
            // the scan stops there.
            if (!flagEquals) { NoNewDevices = false; break; }
        }
        // Runs whatever the new-device check found, so state is carried over in both cases.
        SelectChangesAndAddWhoConnected(lstDevicesPrev, consoleUserName, consoleUserSid);
    }
    //Removes host controllers and usb hubs
    private void RemoveHostControllersHubs()
    {
        // Walks backwards so RemoveAt does not shift items that have not been visited yet;
        // removing index 3 of 5 leaves indexes 0 to 2 where they were.
        for (int i = lstDevices.Count - 1; i >= 0; i--)
        {
            // A device with no system names has no supported type, and such entries are dropped
            // here.
            if (lstDevices[i].supportedType.SystemNames.Count == 0)
            {
                lstDevices.RemoveAt(i);
            }
        }
    }
    /// <summary>
    /// Pairs each current device with an earlier one by devInst and copies the earlier type,
    /// blocking state, errors and friendly name. Unpaired devices are marked JustConnected and
    /// stamped with the current UTC time. A null earlier list counts as empty, so every device is
    /// then new.
    /// </summary>
    private void SelectChangesAndAddWhoConnected(List<USBDevice> lstPrev, string consoleUserName, string consoleUserSid)
    {
        if (lstPrev == null) lstPrev = new List<USBDevice>();
        foreach (USBDevice curr in lstDevices)
        {
            int devInstCurr = curr.devInst;
            bool flagFound = false;
            foreach (USBDevice prev in lstPrev)
            {
                if (devInstCurr == prev.devInst)
                {
                    flagFound = true;
                    curr.connectingTime = prev.connectingTime;
                    curr.pluggedInByName = consoleUserName;
                    curr.pluggedInBySid = consoleUserSid;
                    curr.supportedType.SystemNames = prev.supportedType.SystemNames;
                    curr.supportedType.DisplayName = prev.supportedType.DisplayName;
                    curr.pluggedInBySid = prev.pluggedInBySid;
                    curr.mustBeBlocked = prev.mustBeBlocked;
                    curr.actionReason = prev.actionReason;
                    curr.actionErrors = prev.actionErrors;
                    curr.IsReallyBlocked = prev.IsReallyBlocked;
                    curr.friendlyName = prev.friendlyName;
                    break;
                }
            }
            if (!flagFound)
            {
                curr.JustConnected = true;
                // UTC time of first detection; matched devices keep their earlier connectingTime
                // instead.
                curr.connectingTime = DateTime.Now.ToUniversalTime();
            }
            // Done after the copy, so every device, matched or not, ends up tagged with the
            // current console user and SID.
            curr.pluggedInByName = consoleUserName;
            curr.pluggedInBySid = consoleUserSid;
        }
    }

    //Passes supported type and friendly name of non-removable devices to their removable parents
    private void AssignTypesToRemovableParents()
    {
        // Only non-removable devices that have a supported type are handled. For each one, the
        // nearest removable ancestor in the list receives its type.
        foreach (USBDevice device in lstDevices)
        {
            if (device.supportedType.SystemNames.Count <= 0) continue;
            if (device.isRemovable) continue;

            USBDevice parent = FindRemovableParent(device, lstDevices);
            if (parent == null) continue;

            // The ancestor is given a fresh type built from the child's names when it has none or
            // when its names contain a particular resource string. Because the ancestor then
            // carries the child's names, a later child under the same ancestor replaces them only
            // if those names still pass this test.
            if (parent.supportedType.SystemNames.Count == 0 || parent.supportedType.SystemNames.Contains(ResourceStrings.u(18697884)))
            {
                PrivaLio.UB.DeviceType parentType = new PrivaLio.UB.DeviceType();
                parentType.DisplayName = device.supportedType.DisplayName;
                parentType.SystemNames = device.supportedType.SystemNames;
                parent.supportedType = parentType;
            }
            // The friendly name is filled only while it is empty, so the first qualifying child in
            // list order provides it.
            if (parent.friendlyName == string.Empty)
            {
                parent.friendlyName = device.friendlyName;
            }
        }
    }

    private void detectAllDevices()
    {
        // Cleared so that a repeated call does not add the same devices twice.
        lstDevices.Clear();
        unsafe{
        int hDevInfoSet;
        //////////////////Get device information set
        hDevInfoSet = SetupAPI.SetupDiGetClassDevs(null, null, null, SetupAPI.ClassDevsFlags.AllClasses | SetupAPI.ClassDevsFlags.Present);
        // Enumerate through all devices in Set.
        for (int i = 0; ; i++)
        {
            USBDevice curDevice = new USBDevice(hDevInfoSet, i);
            if (curDevice.resultEnumDeviceInfo == SetupAPI.EnumDeviceInfoResult.DeviceFound)//if device is found
            {
                // Devices whose names are neither USB nor 1394 are not kept, so they cannot later
                // be found as parents.
                if (curDevice.isUSBname || curDevice.is1394name)//if it is a usb or a 1394 device
                    lstDevices.Add(curDevice);
            }
            else if (curDevice.resultEnumDeviceInfo == SetupAPI.EnumDeviceInfoResult.EmptyInfoList) break;
        }

            // The information set is released once enumeration has finished.
            SetupAPI.SetupDiDestroyDeviceInfoList(hDevInfoSet);
        }
    }

    #region Function: FindRemovableParent. This function finds given devices|s removable parent
    /// <summary>
    /// Function: FindRemovableParent. This function finds given devices|s removable parent
    /// </summary>
    /// <param name="device">Device, thats parent you should find.</param>
    /// <param name="lstDevices">List of device, where you should find necessary parent.</param>
    /// <returns>USBDevice object if found and null if not.</returns>
    public static USBDevice FindRemovableParent(USBDevice device, List<USBDevice> lstDevices)
    {
        // Stays null when no device in the list has the requested parentDevInst.
        USBDevice retDevice = null;
        foreach (USBDevice dev in lstDevices)
        {
            // The first device whose devInst equals the parent's id is taken. If it is not
            // removable, the search climbs again from it. For a chain A to B to C where only C is
            // removable, a search from A finds B, recurses, and returns C. An ancestor that is
            // missing from the list ends the search with null.
            if (dev.devInst == device.parentDevInst)
            {
                if (dev.isRemovable)
                {
                    retDevice = dev;
                    break;
                }
                else
                {
                    retDevice = FindRemovableParent(dev, lstDevices);
                    break;
                }
            }
        }

        return retDevice;
    }
    #endregion

}

    #region Module: SessionManager [2.0.0.0]. All stuff related with enumerating console user sessions.
    namespace SessionManager
    {
        using System;
        using System.Collections.Generic;
        using System.DirectoryServices;
        using System.Management;
        using System.Runtime.InteropServices;
        using System.Security.Principal;
        using System.Threading;

        /// <summary>
        /// Session Manager.
        /// </summary>
        public static class SessionManager
        {
            #region WTSSessionChange. Delegate called when session chages
            /// <summary>
            /// Signature of the handlers raised when the WMI loop sees a logon session change.
            /// </summary>
            public delegate void LogonSessionEventHandler(object sender, EventArgs e);

            /// <summary>
            /// Backing delegate for LogonSessionEvent; it is null until the first handler
            /// subscribes.
            /// </summary>
            private static LogonSessionEventHandler LogonSesChanged;

            public static event LogonSessionEventHandler LogonSessionEvent
            {
                // Builds the combined delegate and stores it only if the field still holds the
                // value it was built from. Otherwise it retries with the newer value, so a
                // subscription made at the same moment on another thread is not lost.
                add
                {
                    LogonSessionEventHandler currentSessionChanged = LogonSesChanged;
                    LogonSessionEventHandler prevSessionChanged;
                    LogonSessionEventHandler newSessionChanged;

                    do
                    {
                        prevSessionChanged = currentSessionChanged;
                        newSessionChanged = (LogonSessionEventHandler)Delegate.Combine(prevSessionChanged, value);
                        currentSessionChanged = Interlocked.CompareExchange(ref LogonSesChanged, newSessionChanged, prevSessionChanged);
                    } while (currentSessionChanged != prevSessionChanged);
                }
                // The same compare-and-retry pattern as add, using Delegate.Remove.
                remove
                {
                    LogonSessionEventHandler currentSessionChanged = LogonSesChanged;
                    LogonSessionEventHandler prevSessionChanged;
                    LogonSessionEventHandler newSessionChanged;

                    do
                    {
                        prevSessionChanged = currentSessionChanged;
                        newSessionChanged = (LogonSessionEventHandler)Delegate.Remove(prevSessionChanged, value);
                        currentSessionChanged = Interlocked.CompareExchange(ref LogonSesChanged, newSessionChanged, prevSessionChanged);
                    } while (currentSessionChanged != prevSessionChanged);
                }
            }
            #endregion

            #region DLL Imports

            private const String dll_wtsapi32 = "wtsapi32.dll";

            [DllImport(dll_wtsapi32, SetLastError = true, CharSet = CharSet.Ansi)]
            private extern static IntPtr WTSOpenServer([MarshalAs(UnmanagedType.LPStr)] String pServerName);

            [DllImport(dll_wtsapi32)]
            private extern static void WTSCloseServer(IntPtr hServer);

            [DllImport(dll_wtsapi32, SetLastError = true)]
            private extern static Int32 WTSEnumerateSessions(IntPtr hServer,
                [MarshalAs(UnmanagedType.U4)] Int32 Reserved,
                [MarshalAs(UnmanagedType.U4)] Int32 Version,
                ref IntPtr ppSessionInfo,
                [MarshalAs(UnmanagedType.U4)] ref Int32 pCount);

            /// <summary>
            /// On success the buffer is allocated by the Terminal Services API and must be released
            /// with WTSFreeMemory.
            /// </summary>
            [DllImport("Wtsapi32.dll")]
            private static extern bool WTSQuerySessionInformation(IntPtr hServer, int sessionId, WTS_INFO_CLASS wtsInfoClass, out IntPtr ppBuffer, out uint pBytesReturned);


            [DllImport(dll_wtsapi32)]
            private extern static void WTSFreeMemory(IntPtr pMemory);

            private const String dll_secur32 = "secur32.dll";

            [DllImport(dll_secur32)]
            private extern static UInt32 LsaFreeReturnBuffer(IntPtr pBuffer);

            /// <summary>
            /// Returns an array of LUIDs that must be released with LsaFreeReturnBuffer.
            /// </summary>
            [DllImport("Secur32.dll")]
            private static extern uint LsaEnumerateLogonSessions(out UInt64 LogonSessionCount, out IntPtr LogonSessionList);

            [DllImport("Secur32.dll")]
            private static extern uint LsaGetLogonSessionData(IntPtr LogonId, out IntPtr ppLogonSessionData);

            #endregion

            // WMI event looker
            private static ManagementEventWatcher mngWaitApplicationStart = new ManagementEventWatcher();
            //Shows if WMI thread is running \ finished
            private static volatile Boolean CloseThread = false;

            #region Method: SessionChangedWMI. Function waits for logon session events with WMI
            /// <summary>
            /// Blocks the calling thread. The flag is set true first, and the loop runs until
            /// StopEventListening sets it false.
            /// </summary>
            private static void SessionChangedWMI()
            {
                CloseThread = true;
                //// Creating WMI event, which looks for log-on and log-off session change events
                WqlEventQuery wmiQuery = new WqlEventQuery("__InstanceOperationEvent", new TimeSpan(0, 0, 1), "TargetInstance ISA 'Win32_LogonSession' and (TargetInstance.LogonType = 2 or TargetInstance.LogonType = 10)");
                // WMI checks every second for creation, deletion or modification of
                // Win32_LogonSession instances with logon type 2 (interactive) or 10 (remote
                // interactive).
                mngWaitApplicationStart.Query = wmiQuery;
                // After 30 seconds without an event, WaitForNextEvent throws a
                // ManagementException, and the loop goes back to check the flag.
                mngWaitApplicationStart.Options.Timeout = new TimeSpan(0, 0, 30);
                ManagementBaseObject nextIn = null;

                //Loop so WMI gets events all the time until listening is stopped
                while (CloseThread)
                {

                    try
                    {
                        nextIn = mngWaitApplicationStart.WaitForNextEvent();  //Waits until next event has arrived or the timeout expires
                    }

                    //Timeout expired, wait again
                    catch (ManagementException)
                    {
                        continue;
                    }
                    catch (Exception)
                    {
                    }

                    // Raises the event with the received WMI event object as the sender.
                    LogonSesChanged(nextIn, new EventArgs());
                }
            }
            #endregion

            #region Method: OpenServer. Summary: Wrapper around WTSOpenServer
            /// <summary>
            /// Returns the raw handle from WTSOpenServer; the catch only rethrows.
            /// </summary>
            private static IntPtr OpenServer(String serverName)
            {
                IntPtr serverHndle;
                try
                {
                    serverHndle = WTSOpenServer(serverName);
                }
                catch //if exception drops
                {
                    throw;
                }
                return serverHndle;
            }
            #endregion

            #region Method: CloseServer. Summary: Wrapper around WTSCloseServer
            private static void CloseServer(IntPtr serverHndle)
            {
                try
                {
                    WTSCloseServer(serverHndle);
                }
                catch //if exception drops
                {
                    throw;
                }
            }
            #endregion

            #region Method: WTSQuerySessionInformation. Wrapper around WTSQuerySessionInformation
            /// <summary>
            /// Returns the session's text value for the requested info class, or an empty string.
            /// </summary>
            private static string WTSQuerySessionInformation(int sessionId, WTS_INFO_CLASS wtsInfoClass)
            {
                IntPtr buffer = IntPtr.Zero;
                uint strLen;
                string retVal = string.Empty;
                try
                {
                    // A zero server handle means the local server. A failed call or an empty
                    // result leaves retVal empty.
                    if (WTSQuerySessionInformation(IntPtr.Zero, sessionId, wtsInfoClass, out buffer, out strLen) && strLen > 0)
                        retVal = PtrToStringUTF8(buffer, strLen);
                }
                finally
                {
                    // In finally, so the buffer is released even when the string conversion
                    // throws.
                    WTSFreeMemory(buffer);
                    buffer = IntPtr.Zero;
                }
                return retVal;
            }
            #endregion

            #region Method: WTSEnumerateSessions. Wrapper around WTSEnumerateSessions
            /// <summary>
            /// Opens the named server, reads the returned array of session records, and closes the
            /// server again.
            /// </summary>
            private static IEnumerable<WTS_SESSION_INFO> WTSEnumerateSessions(String serverName)
            {
                List<WTS_SESSION_INFO> result = new List<WTS_SESSION_INFO>();

                IntPtr serverHandle = IntPtr.Zero;
                serverHandle = OpenServer(serverName);
                try
                {
                    IntPtr buffer = IntPtr.Zero;
                    int rc = 0,
                       dataSize = Marshal.SizeOf(typeof(WTS_SESSION_INFO)),
                       sessionsCount = 0;

                    // Reserved must be 0 and Version 1. A zero return means failure and leaves the
                    // result empty.
                    rc = WTSEnumerateSessions(serverHandle, 0, 1, ref buffer, ref sessionsCount);
                    // The records lie back to back, so with three sessions they start at buffer,
                    // buffer plus dataSize, and buffer plus twice dataSize.
                    long currentSession = buffer.ToInt64();

                    if (rc != 0)
                    {
                        for (int i = 0; i < sessionsCount; i++)
                        {
                            WTS_SESSION_INFO n = (WTS_SESSION_INFO)Marshal.PtrToStructure(new IntPtr(currentSession), typeof(WTS_SESSION_INFO));
                            currentSession += dataSize;

                            result.Add(n);
                        }
                        WTSFreeMemory(buffer);
                    }
                }
                finally
                {
                    // The server handle is closed even if marshaling a record throws.
                    CloseServer(serverHandle);
                }

                return result;
            }
            #endregion

            #region Method: GetSessionUserSID. This functiuon finds if there is a user in local machine with the Name and Domain given in the function and returns his SID
            private static string GetSessionUserSID(string Domain, string Name)
            {
                // Builds a directory path from a resource format string and the domain and name
                // given.
                string path = string.Format(ResourceStrings.u(18698221), Domain, Name);
                DirectoryEntry entry = new DirectoryEntry(path, null, null, AuthenticationTypes.Secure);
                string personSID = string.Empty;
                try
                {
                    // Parses the binary objectSid from offset 0 into its string form. Any failure,
                    // such as a missing property, leaves the result empty.
                    personSID = new SecurityIdentifier((byte[])entry.Properties["objectSid"][0], 0).Value;
                }
                catch (Exception)
                {
                }
                return personSID;

            }
            #endregion

            #region Wrpper around LsaEnumerateLogonSessions & LsaGetLogonSessionData

            //Retrieves SID and LgonType
            private static ICollection<Session> LsaEnumerateLogonSessions(String serverName)
            {

                List<Session> ret = new List<Session>();

                // The cast holds because WTSEnumerateSessions builds and returns a List.
                List<WTS_SESSION_INFO> lsSess = (List<WTS_SESSION_INFO>)WTSEnumerateSessions(serverName);
                String username = String.Empty;
                String domainname = String.Empty;

                foreach (WTS_SESSION_INFO ss in lsSess)
                {
                    username = WTSQuerySessionInformation(ss.SessionID, WTS_INFO_CLASS.WTSUserName).Trim();
                    domainname = WTSQuerySessionInformation(ss.SessionID, WTS_INFO_CLASS.WTSDomainName).Trim();


                    // Sessions with no user name are skipped, so only sessions with a user appear
                    // in the result.
                    if (String.IsNullOrEmpty(username))
                        continue;

                    // If no LSA logon session matches, info is a default LsaInfo and its SID and
                    // logon type keep their default values.
                    LsaInfo info = LsaEnumerateLogonSessions(domainname, username);
                    ret.Add(new Session()
                    {
                        SessionID = ss.SessionID,
                        WTS_SessionState = ss.State,
                        UserName = domainname + "\\" + username,
                        UserSID = info.SID,
                        LSA_LogonType = info.LogonType
                    });
                }

                return ret;
            }

            /// <summary>
            /// Walks the LSA logon-session LUIDs and returns the SID and logon type of the first
            /// session that has a SID and whose user and domain match, ignoring case.
            /// </summary>
            private static LsaInfo LsaEnumerateLogonSessions(String Domain, String Name)
            {
                IntPtr luidPtr = IntPtr.Zero;
                try
                {
                    ulong count;
                    // The return code is not checked here; count alone drives the loop.
                    uint rc = LsaEnumerateLogonSessions(out count, out luidPtr);

                    // Iterate through the LUIDs and enumerate the sessions 
                    IntPtr iter = luidPtr;
                    for (ulong i = 0; i < count; i++)
                    {
                        IntPtr buffer = IntPtr.Zero;

                        try
                        {
                            rc = LsaGetLogonSessionData(iter, out buffer);
                            if (rc != 0 || buffer == IntPtr.Zero)
                            {
                                // The pointer is advanced here because continue skips the advance
                                // at the end of the loop.
                                iter = new IntPtr(iter.ToInt64() + Marshal.SizeOf(typeof(LUID)));
                                continue;
                            }
                            SECURITY_LOGON_SESSION_DATA data = (SECURITY_LOGON_SESSION_DATA)Marshal.PtrToStructure(buffer, typeof(SECURITY_LOGON_SESSION_DATA));

                            if (data.PSiD != IntPtr.Zero)
                            {
                                String username = Marshal.PtrToStringUni(data.Username.buffer).Trim();
                                String domainname = Marshal.PtrToStringUni(data.LoginDomain.buffer).Trim();

                                // Ordinal comparison that ignores case, so "DOMAIN" and "domain"
                                // are treated as the same.
                                if ((domainname.Equals(Domain, StringComparison.OrdinalIgnoreCase)) &&
                                    (username.Equals(Name, StringComparison.OrdinalIgnoreCase)))
                                {
                                    SecurityIdentifier mySID = new SecurityIdentifier(data.PSiD);
                                    SECURITY_LOGON_TYPE type = (SECURITY_LOGON_TYPE)data.LogonType;

                                    // Returning inside the try still runs both finally blocks,
                                    // releasing this session's data and the LUID array.
                                    return new LsaInfo() { SID = mySID.Value, LogonType = type };
                                }
                            }
                        }
                        finally
                        {
                            // Also runs on the continue path, where buffer may still be zero.
                            LsaFreeReturnBuffer(buffer);
                        }

                        iter = new IntPtr(iter.ToInt64() + Marshal.SizeOf(typeof(LUID)));
                    }
                }
                finally
                {
                    LsaFreeReturnBuffer(luidPtr);
                }

                // Reached when no logon session matched; the caller receives default values.
                return new LsaInfo();
            }


            #endregion

            #region Converter. Wrapper around Marshal.Copy

            /// <summary>
            /// Callers pass a size above zero, because a size of 0 would underflow the unsigned
            /// array length.
            /// </summary>
            private static String PtrToStringUTF8(IntPtr ptr, uint size)
            {
                // Drops the last byte, the string terminator that is counted in the returned size.
                // For example, size 5 for a four-character name decodes 4 bytes.
                Byte[] byteArray = new Byte[size - 1];
                for (Int32 i = 0; i < byteArray.Length; ++i)
                {
                    byteArray[i] = Marshal.ReadByte(ptr, i);
                }
                return Encoding.UTF8.GetString(byteArray);
            }
            #endregion

            /// <summary>
            /// Gets info about session classes in following format: DOMAIN\USER/SID/ConnectionType
            /// </summary>
            /// <returns>Returns list of sessions</returns>
            public static ICollection<Session> GetSessions()
            {
                // Always queries the local machine by name.
                return LsaEnumerateLogonSessions(Environment.MachineName);
            }

            /// <summary>
            /// Stops session reconizing with WMI
            /// </summary>
            public static void StopEventListening()
            {
                // The flag is cleared before the watcher stops, so the loop exits at its next
                // check instead of waiting again.
                CloseThread = false;
                mngWaitApplicationStart.Stop();
            }

            /// <summary>
            /// Starts session reconizing with WMI
            /// </summary>
            public static void StartEventListening()
            {
                // Runs on the caller's thread and does not return until StopEventListening is
                // called from another thread.
                SessionChangedWMI();
            }
        }
    }
    #endregion
}
