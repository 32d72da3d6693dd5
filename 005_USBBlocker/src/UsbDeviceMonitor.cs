/*
 * Decides, on each call, which currently attached USB devices to allow and which to block, from
 * the agent's policy settings and the users logged on. ProcessUsbDevices re-enumerates devices
 * against the previous enumeration and picks a user and grant flags from the sessions. It switches
 * the driver between restricted and unrestricted mode and runs each device through IsDeviceBlocked
 * and GetListStatus. Blocked devices get an audit entry and a status record, and their removable
 * parent is ejected on its own thread. Storage drive prefixes are held or released. The surviving
 * list is handed on and kept for the next call.
 */
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System;
using System.Management;
using Microsoft.Win32;
using UBSharedLibrary;
using System.ServiceProcess;
using AuditEvents;

static class UsbDeviceMonitor
{
    /// <summary>
    /// Set once by Init: true only when the Windows Media Foundation registry key has a Platform
    /// value; it gates nearly all tracing below.
    /// </summary>
    static bool traceEnabled = false;
    static bool initialized = false;
    /// <summary>
    /// Last enumeration; its lstDevices becomes previousDevices on the next call, and it stays null
    /// until the first ProcessUsbDevices call.
    /// </summary>
    static ListUSBDevices deviceList = null;
    /// <summary>
    /// Status and report records for blocked devices; an entry is removed when a device with the
    /// same DevInst shows up in a later enumeration.
    /// </summary>
    public static List<PrivaLio.AgentState.Device> knownDevices = new List<PrivaLio.AgentState.Device>();    
    /// <summary>
    /// Maps a parent DeviceID() to the time it was added; entries older than 5 seconds are purged
    /// each time a device is blocked.
    /// </summary>
    static Dictionary<String, DateTime> recentlyConnected = new Dictionary<string, DateTime>();    
    /// <summary>
    /// Runs its body only once per process; initialized is set even when reading the registry
    /// throws, so a failed read leaves tracing off for good.
    /// </summary>
    static void Init()
    {
        if (!initialized)
        {
            try
            {
                RegistryKey mediaKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows Media Foundation\");

                if (mediaKey != null)
                    traceEnabled = (mediaKey.GetValue(@"Platform") != null);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(@"EP.init: exception when accessing Media registry key" + Environment.NewLine + ex.Message);
            }
            initialized = true;
        }
    }
    /// <summary>
    /// Returns string.Empty when skipIfNoNewDevices is true and the enumeration has no new devices,
    /// before any policy is applied. Otherwise it returns the first non-empty actionErrors of a
    /// blocked parent, or string.Empty.
    /// </summary>
    public static string ProcessUsbDevices(bool skipIfNoNewDevices)
    {
   
      // Collected during the main loop and removed from deviceList after it, so they never reach
      // the auditor or the sync step.
      List<USBDevice> blockedDevices = new List<USBDevice>();
      List<USBDevice> blockedParents = new List<USBDevice>();
        Init();

        string errors = String.Empty;
        
        if (traceEnabled)
            Trace.WriteLine("MediaPlatform detected " + Environment.NewLine);

        List<USBDevice> previousDevices = null;
        // On the first call there is no prior enumeration, so an empty list stands in and every
        // device counts as previously unseen.
        if (deviceList == null)
        {
            previousDevices = new List<USBDevice>();

            if (traceEnabled)
                Trace.WriteLine(StringResources.GetString(787209608));
        }
        else
        {

            previousDevices = deviceList.lstDevices;
        }
        if (traceEnabled)
            Trace.WriteLine("Call ListUSBDevices");

        string userName;
        string userSid;

        {
            // Starts from the shared console user; the session scan below can replace this choice.
            userName = TelraLia.StateInfoCommon.consoleUser.AccountName;
            userSid = TelraLia.StateInfoCommon.consoleUser.Sid;

            if (traceEnabled)
            {
                Trace.WriteLine("Using commoninfo user: ");
                Trace.WriteLine("Name: " + userName);
                Trace.WriteLine("SID: " + userSid);
            }
        }

        List<SessionUser> interactiveUsers = new List<SessionUser>();
        List<SessionUser> remoteUsers = new List<SessionUser>();

        foreach (UBSharedLibrary.SessionManager.Session session in UBSharedLibrary.SessionManager.SessionManager.GetSessions())
        {
            if (traceEnabled)
            {
              Trace.WriteLine(StringResources.GetString(787209323));
              Trace.WriteLine("LogonType = " + session.LSA_LogonType.ToString());
            }

            SessionUser user = new SessionUser();
              user.UserName = session.UserName;
              user.UserSid = session.UserSID;

            // Logon types split sessions into local (interactive, network, batch, cleartext,
            // cached) and remote desktop groups; any other logon type is ignored.
            switch (session.LSA_LogonType)
            {
                
                case UBSharedLibrary.SessionManager.SECURITY_LOGON_TYPE.Interactive:
                case UBSharedLibrary.SessionManager.SECURITY_LOGON_TYPE.Network:
                case UBSharedLibrary.SessionManager.SECURITY_LOGON_TYPE.Batch:
                case UBSharedLibrary.SessionManager.SECURITY_LOGON_TYPE.NetworkCleartext:
                case UBSharedLibrary.SessionManager.SECURITY_LOGON_TYPE.CachedInteractive:
                    interactiveUsers.Add(user);
                    
                    if (traceEnabled)
                   {
                        Trace.WriteLine("active user" + Environment.NewLine);
                        Trace.WriteLine("Name: " + session.UserName);
                        Trace.WriteLine("SID: " + session.UserSID);
                      if (session.WTS_SessionState == UBSharedLibrary.SessionManager.WTS_CONNECTSTATE_CLASS.WTSActive || session.WTS_SessionState == UBSharedLibrary.SessionManager.WTS_CONNECTSTATE_CLASS.WTSConnected)
                      {
                         Trace.WriteLine("Set console user" + Environment.NewLine);
                         userName = session.UserName;
                         userSid = session.UserSID;
                      }
                   }

                    break;
                case UBSharedLibrary.SessionManager.SECURITY_LOGON_TYPE.RemoteInteractive:
                case UBSharedLibrary.SessionManager.SECURITY_LOGON_TYPE.CachedRemoteInteractive:
                    remoteUsers.Add(user);
                    if (traceEnabled)
                   {
                      Trace.WriteLine("remote user" + Environment.NewLine);
                      Trace.WriteLine("Name: " + session.UserName);
                      Trace.WriteLine("SID: " + session.UserSID);
                   }
                    break;
            }

        }

        // If the console user had no name but local sessions exist, the first local session's user
        // is taken.
        if ((interactiveUsers.Count > 0) && (string.IsNullOrEmpty(userName)))
        {
            Trace.WriteLine("No console user , set interactive" + Environment.NewLine);
          userSid = interactiveUsers[0].UserSid;
         userName = interactiveUsers[0].UserName;
         
        }

        // The first remote session with both a name and a SID overrides any user chosen above, so
        // a remote user takes precedence.
        for (int index = 0; index < remoteUsers.Count; index++)
        {

            if (!string.IsNullOrEmpty(remoteUsers[index].UserName) && !string.IsNullOrEmpty(remoteUsers[index].UserSid))
            {
               Trace.WriteLine("Alright"); 
               userSid = remoteUsers[index].UserSid;
                userName = remoteUsers[index].UserName;
                break;
            }

        }

        if (traceEnabled)
      {
         Trace.WriteLine("Name: " + userName);
         Trace.WriteLine("SID: " + userSid);
      }



        // An empty name or SID is replaced by a fixed resource string, so the ListUSBDevices
        // constructor never gets an empty value.
        if (string.IsNullOrEmpty(userName))
            userName = StringResources.GetString(787210024);

        if (string.IsNullOrEmpty(userSid))
            userSid = StringResources.GetString(787210024);

        deviceList = new UBSharedLibrary.ListUSBDevices(previousDevices, userName, userSid);
        deviceList = new ListUSBDevices(previousDevices, userName, userSid);

        // No policy work is done on an early return here: the driver mode, knownDevices and drive
        // prefixes stay as the previous call left them.
        if (deviceList.NoNewDevices == true)
        {
            if (traceEnabled)
                Trace.WriteLine("No new devices");
            if (skipIfNoNewDevices)
            {
                if (traceEnabled)
                    Trace.WriteLine(StringResources.GetString(787209984));
                return string.Empty;
            }
            if (traceEnabled)
                Trace.WriteLine("Refresh timer");
        }


        // When the bBlock setting is false, the block is off: the device is granted and the driver
        // is set unrestricted below.
        bool blockEnabled = TelraLia.InterfaceUBAgent.ubTi.bBlock;
        bool userAllowed = false;
        bool disabledUserMatch = false;
        bool tempAccess = false;
        bool localUserAllowed = false;
        bool restrict = true;
        bool checkDisabledUsers = false;

        if (traceEnabled)
            Trace.WriteLine("Total device count: " + deviceList.lstDevices.Count.ToString());

        tempAccess = UBSharedLibrary.UBTemporaryAccess.IsTAccess(TelraLia.InterfaceUBAgent.ubTi.bUseTempAccess);

        // The disabled-users test runs only when both the SID list and the name list are
        // non-empty. Local sessions are checked if there are any; otherwise remote ones are.
        if (!((string.IsNullOrEmpty(TelraLia.InterfaceUBAgent.ubTi.strDisabledUsers) || string.IsNullOrEmpty(TelraLia.InterfaceUBAgent.ubTi.strDisabledUsersNames))))
        {
            checkDisabledUsers = true;

            if (traceEnabled)
                Trace.WriteLine("Testing DisbaleUsers...");

            if (interactiveUsers.Count > 0)
            {
                if (traceEnabled)
                    Trace.WriteLine("checking local user...");
                foreach (SessionUser user in interactiveUsers)
                {
                    // Results are ORed, so a single session user found in the disabled lists sets
                    // disabledUserMatch for everyone.
                    disabledUserMatch |= AccountHelper.IsUserInLists(traceEnabled, TelraLia.InterfaceUBAgent.ubTi.strDisabledUsers, TelraLia.InterfaceUBAgent.ubTi.strDisabledUsersNames, user.UserSid, user.UserName);

                }
            }
            else
            {
                if (traceEnabled)
                    Trace.WriteLine("checking remote user...");
                foreach (SessionUser user in remoteUsers)
                {
                    disabledUserMatch |= AccountHelper.IsUserInLists(traceEnabled, TelraLia.InterfaceUBAgent.ubTi.strDisabledUsers, TelraLia.InterfaceUBAgent.ubTi.strDisabledUsersNames, user.UserSid, user.UserName);
                }
            }
        }

        // Unlike the disabled check, this needs every checked user to be listed. The loop stops at
        // the first user not found, leaving userAllowed false. With no sessions at all it stays
        // false.
        if (TelraLia.InterfaceUBAgent.ubTi.bUseAccessOfUsers)
        {
            if (traceEnabled)
               Trace.WriteLine("Testing AccessOfUsers...");

            if (interactiveUsers.Count > 0)
            {
                if (traceEnabled)
                   Trace.WriteLine("checking local users ..");

                foreach (SessionUser user in interactiveUsers)
                {
                    userAllowed = AccountHelper.IsUserInLists(traceEnabled, TelraLia.InterfaceUBAgent.ubTi.strAccessOfUsers, TelraLia.InterfaceUBAgent.ubTi.strAccessOfUsersNames, user.UserSid, user.UserName);
                    if (!userAllowed)
                        break;

                }
                // localUserAllowed can only be set from the local branch; the remote branch leaves
                // its outcome in userAllowed alone.
                if (userAllowed)
                    localUserAllowed = true;
            }
            else
            {
                if (traceEnabled)
                   Trace.WriteLine("checking remote users ..");

                foreach (SessionUser user in remoteUsers)
                {
                    userAllowed = AccountHelper.IsUserInLists(traceEnabled, TelraLia.InterfaceUBAgent.ubTi.strAccessOfUsers, TelraLia.InterfaceUBAgent.ubTi.strAccessOfUsersNames, user.UserSid, user.UserName);
                    if (!userAllowed)
                        break;
                }
            }
        }
        if (traceEnabled)
         Trace.WriteLine("    UBTi.Bool_accessOfUser" + localUserAllowed.ToString());
        if (traceEnabled)
         Trace.WriteLine("    allowed user: " + userAllowed.ToString());
        if (traceEnabled)
         Trace.WriteLine("    use of disabled users list: " + disabledUserMatch.ToString());
        if (traceEnabled)
         Trace.WriteLine("    use of temp access" + tempAccess.ToString());
        if (traceEnabled)
         Trace.WriteLine("state of ubTi.bBlock" + blockEnabled.ToString());
        // Any single grant lifts the restriction. Example: bBlock true and no user in the access
        // lists, but the disabled lists are set and no session user is in them, so
        // checkDisabledUsers && !disabledUserMatch is true and the driver goes unrestricted.
        if (localUserAllowed || userAllowed || tempAccess || blockEnabled == false || (checkDisabledUsers && !disabledUserMatch))
        {
           if (traceEnabled)
            Trace.WriteLine("do not restrict");
           if (traceEnabled)
            Trace.WriteLine("    setting block off");
            TelraLia.InterfaceUBAgent.Driver.SetUnrestricted(true);

            restrict = false;
        }
        else
        {
            if (traceEnabled)
            Trace.WriteLine("restrict users");
            TelraLia.InterfaceUBAgent.Driver.SetUnrestricted(false);
        }


       if (traceEnabled)
          Trace.WriteLine("foreach");

        // reconnected keeps only the last match found, so at most one known record is removed per
        // call, even if several listed devices match.
        PrivaLio.AgentState.Device reconnected = null;

        foreach (USBDevice current in deviceList.lstDevices)
        {

            foreach (PrivaLio.AgentState.Device known in knownDevices)
            {
                if (known.DevInst == current.devInst)
                    reconnected = known;
            }
        }
        if (reconnected != null)
        {
            knownDevices.Remove(reconnected);
        }


        if (traceEnabled)
           Trace.WriteLine("Started main loop...");
        foreach (USBDevice device in deviceList.lstDevices)
        {
            // Null entries, entries with no device class and NetClient devices (case-insensitive)
            // are skipped with no block, audit or prefix handling.
            if (device == null)
            {
                if (traceEnabled)
                   Trace.WriteLine("empty device, skip it");
                continue;
            }

            if (string.IsNullOrEmpty(device.devClass))
            {
                if (traceEnabled)
                   Trace.WriteLine(StringResources.GetString(787208210) + device.DeviceDescription());
                continue;
            }

            if (string.Compare(device.devClass, "NetClient", true) == 0)
            {
                if (traceEnabled)
                   Trace.WriteLine(StringResources.GetString(787208260) + device.DeviceDescription());
                continue;
            }


           if (traceEnabled)
         {
            Trace.WriteLine(Environment.NewLine + "for device " + device.DeviceDescription());

            // Computed only for the trace output; the parent used for blocking is looked up again
            // further down.
            USBDevice furtherParent = ListUSBDevices.FindRemovableParent(device, deviceList.lstDevices);

            if (furtherParent != null)
                Trace.WriteLine("further parent: " + furtherParent.DeviceDescription());
         }


            if (traceEnabled)
            Trace.WriteLine("devInst: " + device.hardwareID);

            if (traceEnabled)
            Trace.WriteLine("IsJustConnected: " + device.JustConnected.ToString());

            USBDevice parent = null;

            device.SetSupportedDevType();
            if (traceEnabled)
            Trace.WriteLine("SetSupportedDevType:" + device.devClass);

            bool isStorage = TelraLia.InterfaceUBAgent.ubTi.IsStorage(device);
            bool storageChosen = TelraLia.InterfaceUBAgent.ubTi.IsStorageChosen();

            bool allowed = false;

            // Even when not restricted, IsDeviceBlocked still runs, because it sets the device's
            // reasons and the white/black list flags used by the prefix handling.
            if (!restrict)
            {
              if (traceEnabled)
               Trace.WriteLine(StringResources.GetString(787208391));
                allowed = true;
            }

            bool whiteListed;
            bool blackListed;
            // manualGrant is the inverse of bBlock. The three user grants are folded into one
            // flag, the same way as in the unrestricted test above.
            if (!IsDeviceBlocked(out whiteListed, out blackListed, device, !blockEnabled, tempAccess, localUserAllowed | userAllowed | (checkDisabledUsers && !disabledUserMatch), userName))
            {
                device.Allowed = true;

               if (traceEnabled)
                  Trace.WriteLine(StringResources.GetString(787208391));
                allowed = true;
            }

            // A device already held for eject is allowed, so it is not blocked and ejected a
            // second time.
            if (device.IsHeldForEject())
            {
               if (traceEnabled)
                  Trace.WriteLine("device held for eject, skip it");

                if (traceEnabled)
                  Trace.WriteLine(StringResources.GetString(787208391));
                allowed = true;
            }

            bool driverInactive = false;

            // Storage that is still refused is let through when storage is chosen and the
            // low-level driver is not active. driverInactive then keeps its drive prefixes held
            // and marks masks-blocked-only below.
            if (!allowed)
            {
                if (isStorage)
                {
                   if (traceEnabled)
                      Trace.WriteLine("device is storage ..");
                    if (storageChosen)
                    {
                       if (traceEnabled)
                           Trace.WriteLine("storage devices are not counted, so pass .. ");

                        if (!TelraLia.InterfaceUBAgent.Driver.IsLowLevelDriverActive())
                        {
                           if (traceEnabled)
                             Trace.WriteLine("let the driver work depends on global parameters");
                           if (traceEnabled)
                             Trace.WriteLine(StringResources.GetString(787208391));
                            driverInactive = true;
                            allowed = true;
                        }
                        else
                        {
                           if (traceEnabled)
                            Trace.WriteLine("there is driver on low level");
                        }
                    }
                }
            }

            // A removable device is its own parent. Otherwise the nearest removable ancestor is
            // searched for. Without one the device is allowed, because there would be nothing to
            // eject.
            if (device.isRemovable)
            {
               if (traceEnabled)
                  Trace.WriteLine("device is removable");
                parent = device;
            }
            else
            {
               if (traceEnabled)
                  Trace.WriteLine("up handling");
                parent = ListUSBDevices.FindRemovableParent(device, deviceList.lstDevices); //SEARCH FOR PARENT DEVICES            

                if (parent == null)
                {
                   if (traceEnabled)
                     Trace.WriteLine("up handling fail");
                   if (traceEnabled)
                      Trace.WriteLine(StringResources.GetString(787208391));
                    allowed = true;
                }
                else
                {
                    // A parent held for eject, or a parent on the white list, allows the child.
                    // GetListStatus returns "DEVICE_ALLOWED" only while bBlock is on.
                    if (parent.IsHeldForEject())
                    {
                       if (traceEnabled)
                         Trace.WriteLine("parent of device is held for eject");
                       if (traceEnabled)
                         Trace.WriteLine(StringResources.GetString(787208391));
                        allowed = true;
                    }
                    else
                        if (GetListStatus(parent) == "DEVICE_ALLOWED")
                        {
                            whiteListed = true;

                            if (traceEnabled)
                               Trace.WriteLine("parent is forced to be blacklisted");
                            if (traceEnabled)
                               Trace.WriteLine(StringResources.GetString(787208391));
                            allowed = true;
                        }
                }
            }

            if (isStorage)
            {
               if (traceEnabled)
                  Trace.WriteLine("Storage");

                // Drive prefixes of both the device and its parent are handled together, so a
                // volume under a non-removable child follows the parent's decision.
                List<string> prefixes = DeviceDrives.GetDrivePrefixes(device.devInst);
               if (parent != null && device != parent)
                    prefixes.AddRange(DeviceDrives.GetDrivePrefixes(parent.devInst));

                // Prefixes are released when the device is allowed by something other than the
                // inactive-driver path, or when it is white-listed, provided it is not
                // black-listed. Example: allowed only because the low-level driver is inactive and
                // not white-listed, so driverInactive sends it to the hold branch.
                if ((allowed && !driverInactive && !blackListed) || (whiteListed && !blackListed))
                {
                    if (traceEnabled)
                     Trace.WriteLine("clear up");

                    foreach (string prefix in prefixes)
                    {
                        // DeviceArrivalWatcher's prefix set mirrors what is held; a prefix is
                        // removed here on release and added below on hold, so it appears at most
                        // once.
                        if (DeviceArrivalWatcher.GetPrefixes().Contains(prefix))
                            DeviceArrivalWatcher.GetPrefixes().Remove(prefix);

                        TelraLia.InterfaceUBAgent.Driver.ReleaseBlackListedPrefix(prefix);
                        TelraLia.InterfaceUBAgent.Driver.ReleasePrefix(prefix);
                    }
                }
                else
                {
                    if (traceEnabled)
                     Trace.WriteLine("cascade holding");
                    foreach (string prefix in prefixes)
                    {
                        if (!DeviceArrivalWatcher.GetPrefixes().Contains(prefix))
                            DeviceArrivalWatcher.GetPrefixes().Add(prefix);

                        // A black-listed device's prefixes are held both in the black-listed set
                        // and in the normal set.
                        if (blackListed)
                        {
                            TelraLia.InterfaceUBAgent.Driver.HoldBlackListedPrefix(prefix);
                        }
                        TelraLia.InterfaceUBAgent.Driver.HoldPrefix(prefix);

                    }
                }
            }


            if (allowed)
            {
                if (traceEnabled)
                  Trace.WriteLine("Parent counted as well, so the up mask blocked only ");
                // Only the inactive-driver path marks device and parent as masks-blocked-only;
                // every other allowed device is left unmarked.
                if (driverInactive)
                {
                    device.MasksBlockedOnly = true;

                    if (parent != null)
                        parent.MasksBlockedOnly = true;
                }
            }
            else
            {
                // The audit event (id 1005) is written only when TryMarkAudited returns true for
                // this connecting time and devInst; the block itself happens either way.
                if (BlockedConnectionAudit.TryMarkAudited(device.connectingTime, device.devInst))
                {
                    // The display name falls back from friendlyName to devDesc, then to a resource
                    // text.
                    string deviceName = device.friendlyName;
                    if (string.IsNullOrEmpty(deviceName))
                    {
                        if (!string.IsNullOrEmpty(device.devDesc))
                            deviceName = device.devDesc;
                        else
                            deviceName = Resources2.GetText04();
                    }

                    // The serial falls back in order: the device number after CheckDeviceNumber,
                    // the parent's number after the same check, then the raw device number, then
                    // the raw parent number.
                    string serialNumber = UBBlackAndWhite.CheckDeviceNumber(device.vendorInfo.number);
                    if (string.IsNullOrEmpty(serialNumber))
                        serialNumber = UBBlackAndWhite.CheckDeviceNumber(parent.vendorInfo.number);
                    if (string.IsNullOrEmpty(serialNumber))
                        serialNumber = device.vendorInfo.number;
                    if (string.IsNullOrEmpty(serialNumber))
                        serialNumber = parent.vendorInfo.number;

                    string[] auditArgs = new string[] { deviceName, device.supportedType.DisplayName, device.actionReason, device.pluggedInByName, serialNumber };

                    EventLogEntryType entryType = EventLogEntryType.Information;

                    AuditInfo.ai.SetAudit(TelraLia.AgentProduct.suiteEventSource, entryType, 1005, (short)1, auditArgs);
                }
               if (traceEnabled)
                  Trace.WriteLine("Somebody to be blocked");


               if (traceEnabled)
                  Trace.WriteLine("store device for status and reports");

                // Status record for reports; Success stays true only when neither device nor
                // parent has actionErrors.
                PrivaLio.AgentState.Device record = new PrivaLio.AgentState.Device();

                record.Blocked = true;
                record.ConnectingTime = device.connectingTime.ToString(PrivaLio.AgentState.XSGlobals.sDateFormat);
                record.DevChild = null;
                record.DeviceID = device.vendorInfo.VendorId;
                record.DevInst = device.devInst;
                record.DevType = device.supportedType.DisplayName;
                record.FriendlyName = device.friendlyName;

                if (string.IsNullOrEmpty(device.friendlyName))
                    if (!string.IsNullOrEmpty(device.devDesc))
                        record.FriendlyName = device.devDesc;
                    else
                        record.FriendlyName = Resources2.GetText04();

                record.HardwareID = device.hardwareID;
                record.IsHeldForEject = device.IsHeldForEject() || parent.IsHeldForEject();
                record.IsRemovable = true;
                record.LocationInfo = device.locationInfo;
                record.ParentDevInst = parent.devInst;
                record.PluggedInBy.Name = device.pluggedInByName;
                record.PluggedInBy.SID = device.pluggedInBySid;
                record.Reason = device.actionReason;
                record.Success = true;

                if (device.actionErrors.Length > 0 || parent.actionErrors.Length > 0)
                    record.Success = false;

                // Records are matched on DeviceID, which holds the vendor id, so a later blocked
                // device with the same vendor id is not added again.
                bool alreadyKnown = false;

                foreach (PrivaLio.AgentState.Device known in knownDevices)
                {
                    if (known.DeviceID == record.DeviceID)
                        alreadyKnown = true;
                }
                if (!alreadyKnown)
                    knownDevices.Add(record);


               if (traceEnabled)
                  Trace.TraceInformation("clear from schedule triggering");
                // The first block of a parent within the window sets JustConnected and stamps the
                // time; a repeat inside the window clears it instead.
                try
                {
                    if (!recentlyConnected.ContainsKey(parent.DeviceID()))
                    {
                        parent.JustConnected = true;
                        recentlyConnected.Add(parent.DeviceID(), DateTime.Now);
                       if (traceEnabled)
                          Trace.TraceInformation("set just connected:" + parent.DeviceID());
                    }
                    else
                   {
                        parent.JustConnected = false;

                       if (traceEnabled)
                         Trace.TraceInformation("don't set just connected:" + parent.DeviceID());
                    }

                    // Expired keys are gathered first and removed afterwards, because removing
                    // while enumerating the dictionary would throw. Example: added at 10:00:00,
                    // checked at 10:00:06 gives 6 > 5, so it is removed; at exactly 10:00:05 it
                    // stays.
                    List<KeyValuePair<String, DateTime>> expired = new List<KeyValuePair<string, DateTime>>();
                    foreach (KeyValuePair<String, DateTime> entry in recentlyConnected)
                    {
                        if ((DateTime.Now - entry.Value).TotalSeconds > 5)
                        {
                            expired.Add(entry);
                        }

                    }
                    foreach (KeyValuePair<String, DateTime> entry in expired)
                    {
                       if (traceEnabled)
                         Trace.TraceInformation("deleted from schedule by timeout: " + parent.DeviceID());
                        recentlyConnected.Remove(entry.Key);
                    }

                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                }


                // Eject runs on a new thread, so this loop does not wait for it. errors then takes
                // the parent's actionErrors as they stand when read, and only if nothing was
                // recorded before.
                parent.mustBeBlocked = true;
                Thread ejectThread = new Thread(parent.Eject);
                ejectThread.Start();


                //running eject in parallel thread so that main process spends less time
                if ((errors.Length == 0) && (parent.actionErrors.Length > 0))
                    errors = parent.actionErrors;

                blockedDevices.Add(device);
                blockedParents.Add(parent);
            }

        }


        // deviceList.lstDevices becomes previousDevices on the next call, so blocked devices and
        // parents removed here count as absent there.
        foreach (USBDevice device in blockedDevices)
        {
            if (deviceList.lstDevices.Contains(device))
            {
               if (traceEnabled)
                  Trace.TraceInformation("remove non-used devices");
                deviceList.lstDevices.Remove(device);
            }

        }

        foreach (USBDevice parent in blockedParents)
        {
            if (deviceList.lstDevices.Contains(parent))
            {
               if (traceEnabled)
                 Trace.TraceInformation("remove non-used devices");
                deviceList.lstDevices.Remove(parent);
            }

        }

        // Change auditing and the device sync both see the current list without blocked entries.
        // The auditor also gets the previous enumeration to compare against.
        UsbDeviceAuditor.ProcessDeviceChanges(deviceList, previousDevices);


        UsbDeviceSync.RefreshUsbDevices(deviceList);

        Trace.WriteLine("Finished processing devices..." + Environment.NewLine);


        return errors;
    }

    /// <summary>
    /// Name and SID copied from one logon session, used for the access and disabled-user list
    /// checks.
    /// </summary>
    private struct SessionUser
    {
        internal string UserName;
        internal string UserSid;
    }

    /// <summary>
    /// Collects reasons to grant (manual, user access, temporary access, white list, a non-blocked
    /// device type, the registration check) and reasons to block (black list, blocked device type).
    /// It then combines them, stores both reason texts on the device and reports the list flags
    /// through the out parameters. Only the black list outweighs the grants; only temporary access
    /// outweighs the black list.
    /// </summary>
    private static bool IsDeviceBlocked(out bool whiteListed, out bool blackListed, USBDevice device, bool manualGrant, bool tempAccess, bool userAccess, string userName)
    {
        bool blocked = false;
        bool granted = false;

       if (traceEnabled)
         Trace.WriteLine("testing for " + device.hardwareID);

        String listStatus = GetListStatus(device);

        bool blockDevType = device.IsBlockDevType();

        String userReason = string.Empty;

        bool inWhiteList = false;
        bool inBlackList = false;
        bool tempAccessGranted = false;

        String _strStatus = string.Empty;
        String _strReason = string.Empty;

        // A user reason is appended to block reasons only when no user-based grant applies.
        if (!userAccess)
        {
            string reasonUser = userName;
            if (string.IsNullOrEmpty(reasonUser))
                reasonUser = StringResources.GetString(787210024);
            userReason = string.Format(Resources2.GetText11(), reasonUser);
        }

        // Each grant overwrites _strStatus, so the later checks decide which allow reason remains.
        // The device-type and registration checks below can replace these.
        if (manualGrant)
        {
            Trace.WriteLine("Grant devices manual");
            _strStatus = Resources2.GetText08();
            granted = true;
        }

        if (userAccess)
        {
            Trace.WriteLine("Grant devices (Access of Users)");
            _strStatus = string.Format(Resources2.GetText09(), userName);
            granted = true;
        }

        if (tempAccess)
        {
            Trace.WriteLine("Grant devices (access of Users for disbled users");
            _strStatus = string.Format(Resources2.GetText12(), userName);
            granted = true;
            tempAccessGranted = true;
        }

        // This resource value is the same one GetListStatus returns for a black-listed device.
        if (listStatus == StringResources.GetString(787203840))
        {
            Trace.WriteLine("No rule found");
            _strReason = Resources2.GetText06();
            if (userReason.Length > 0)
                _strReason = _strReason + "  " + userReason;
            blocked = true;
            inBlackList = true;
        }
        else
            if (listStatus == "DEVICE_ALLOWED")
            {
                Trace.WriteLine("found rule that resolves");
                _strStatus = Resources2.GetText13();
                granted = true;
                inWhiteList = true;
            }


        // A device whose type is not blocked is always granted here and gets that type status.
        // Blocking then only holds through the black list.
        if (blockDevType)
        {
            Trace.WriteLine("found block device type");
            _strReason = Resources2.GetText07();
            if (userReason.Length > 0)
                _strReason = _strReason + StringResources.GetString(787203989) + userReason;
            blocked = true;
        }
        else
        {
            Trace.WriteLine("is not a blocked devtype");
            _strStatus = Resources2.GetText05();
                        
            granted = true;
        }

        // When IsMachineRegistered returns true, the device is granted and this status text wins
        // over every earlier one.
        if (LicenseValidator.IsMachineRegistered(UBSharedLibrary.InterfaceUB.UBAgent.m_bFullVersion, UBSharedLibrary.InterfaceUB.UBAgent))
        {
            Trace.WriteLine("Unlicensed Version");        
            _strStatus = Resources2.GetText10();
            granted = true;
        }
             

        // Examples: granted and blocked with no black list gives false. Black-listed and granted
        // without temporary access gives true. Any case with temporary access gives false.
        bool isBlocked = ((!granted && blocked) || inBlackList) && !tempAccessGranted;


        Trace.WriteLine("finally blocked = " + isBlocked.ToString());


        // Both reasons are kept; actionReason carries whichever one matches the outcome.
        device.BlockReason = _strReason;
        device.AllowReason = _strStatus;

        if (isBlocked)
        {
            device.actionReason = _strReason;
            device.IsReallyBlocked = true;
        }
        else
            device.actionReason = _strStatus;


        whiteListed = inWhiteList;
        blackListed = inBlackList;

        return isBlocked;
    }

    /// <summary>
    /// Gives an empty result whenever bBlock is off. Otherwise the black list takes precedence over
    /// the white list, so a device on both is reported as black-listed.
    /// </summary>
    private static string GetListStatus(USBDevice device)
    {
        string status = string.Empty;

        if (!TelraLia.InterfaceUBAgent.ubTi.bBlock)
            return status;

        if (traceEnabled)
        {
            Trace.WriteLine("devInst: " + device.vendorInfo.VendorId + "  "
                + device.vendorInfo.pid + "  " + device.vendorInfo.number);

           Trace.WriteLine("Black List:");
        
            foreach (BWParameters item in UBSharedLibrary.InterfaceUB.ubTi.lstBlack)
            {
               Trace.WriteLine(item.vid + "  "
                    + item.pid + "  " + item.number);
            }

           Trace.WriteLine("White List:");

            foreach (BWParameters item in UBSharedLibrary.InterfaceUB.ubTi.lstWhite)
            {
               Trace.WriteLine(item.vid + "  "
                    + item.pid + "  " + item.number);
            }
        }

        bool inWhiteList = UBSharedLibrary.UBBlackAndWhite.IsPresentInBWList(device, UBSharedLibrary.BWList.White);
        bool inBlackList = UBSharedLibrary.UBBlackAndWhite.IsPresentInBWList(device, UBSharedLibrary.BWList.Black);

        if (traceEnabled)
            Trace.WriteLine(StringResources.GetString(787203662) + inBlackList.ToString() + StringResources.GetString(787203673) + inWhiteList.ToString());

        if (inBlackList)
        {
            status = StringResources.GetString(787203840);
        }
        else
            if (inWhiteList)
            {
                status = "DEVICE_ALLOWED";
            }

        return status;
    }

}
