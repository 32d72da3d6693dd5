/*
 * Fills the shared USB and power-saving state objects held by InterfaceUB and InterfaceWELVEVIK
 * with machine, version, license and user data. StateEnvironUsers merges two sources of users:
 * SIDs that have a Volatile Environment key under HKEY_USERS, read by UserByVolatileEnvironment,
 * and the identities returned by AccountHelper.GetUsersOnServer. It marks each user as granted or
 * not against the configured access list, and in the same pass updates the static consoleUser and
 * restrictedUsers fields. StateLic copies license flags from an AgentProduct, and the two Init
 * methods stamp install status, machine name and version. A static constructor reads a registry
 * flag once to turn on extra tracing.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Xml.Serialization;
using System.Diagnostics;
using Microsoft.Win32;
using System.Security.Principal;
using UBSharedLibrary;

namespace TelraLia
{
    /// <summary>
    /// Holds no instance state: the static fields DetailedLog, consoleUser and restrictedUsers
    /// persist across calls for the life of the process.
    /// </summary>
    public static class StateInfoCommon
    {
        /// <summary>
        /// Set only by CheckLoggingOptions; it gates just the two extra traces in
        /// UserByVolatileEnvironment, while the other traces there are written regardless.
        /// </summary>
        static bool DetailedLog = false;
        /// <summary>
        /// Runs once, before the first use of any member, so DetailedLog is fixed for the process;
        /// later registry edits have no effect on a running process.
        /// </summary>
        static StateInfoCommon()
        {
            CheckLoggingOptions();
        }

        private static void CheckLoggingOptions()
        {
            try
            {
                RegistryKey keyAgentTunings = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Ellavan\EMSAgent\Parameters");
                // Only the presence of the value matters: any data, even 0, turns detailed logging
                // on. A missing key or value leaves it false.
                if (keyAgentTunings != null)
                    DetailedLog = keyAgentTunings.GetValue("DetailedLog") != null;
            }
            catch (Exception ex)
            {

                // Any exception is only traced, so the static constructor never throws and
                // detailed logging stays off.
                Trace.WriteLine("Agent: Failed to check agent logging options" + Environment.NewLine + ex.Message);
            }
        }
        /// <summary>
        /// Rebuilds the RegistredUsers list of either the USB or the power-saving state, chosen by
        /// TypeState, and refreshes restrictedUsers and possibly consoleUser. For any other type
        /// registredUsers stays null, so Clear throws and the catch only writes the trace. The list
        /// is cleared in place, so the state object keeps the same list instance.
        /// </summary>
        public static void StateEnvironUsers(Type TypeState)
        {
            PrivaLio.AgentState.USBBlockerState stateUSB = InterfaceUB.stateUB;
            PrivaLio.AgentState.PowerSavingState statePWM = InterfaceWELVEVIK.stateWELVEVIK;

            // Collects a step-by-step trace of the matching below; it is written only when an
            // exception reaches the catch, never on success.
            string levelDebug = "State";
            try
            {
                String accessUsers = string.Empty;
                List<PrivaLio.AgentState.RegistredUser> registredUsers = null;
                if (TypeState == typeof(PrivaLio.AgentState.USBBlockerState))
                {
                    // Monitoring and user-list times are stamped in UTC with XSGlobals.sDateFormat
                    // before the list is rebuilt, so they are updated even if the rebuild later
                    // fails.
                    stateUSB.Monitoring.Time = DateTime.Now.ToUniversalTime().ToString(PrivaLio.AgentState.XSGlobals.sDateFormat);
                    stateUSB.Environ.TimeRegistredUsers = DateTime.Now.ToUniversalTime().ToString(PrivaLio.AgentState.XSGlobals.sDateFormat);
                    registredUsers = stateUSB.Environ.RegistredUsers;
                    accessUsers = InterfaceUBAgent.ubTi.strAccessOfUsers;
                }
                else if (TypeState == typeof(PrivaLio.AgentState.PowerSavingState))
                {
                    statePWM.Monitoring.Time = DateTime.Now.ToUniversalTime().ToString(PrivaLio.AgentState.XSGlobals.sDateFormat);
                    statePWM.Environ.TimeRegistredUsers = DateTime.Now.ToUniversalTime().ToString(PrivaLio.AgentState.XSGlobals.sDateFormat);
                    registredUsers = statePWM.Environ.RegistredUsers;
                    accessUsers = InterfaceWELVEVIK.welvevikTi.specifiedUsers;
                }

                registredUsers.Clear();

                // The registry scan runs first so that each server identity below can look up its
                // session role by SID.
                List<UserInfo> lstLSAuser = UserByVolatileEnvironment();

                List<WindowsIdentity> lstAD_users = AccountHelper.GetUsersOnServer();
                foreach (WindowsIdentity um in lstAD_users)
                {
                    UserInfo ub = null;
                    bool isConsole = false;
                    int iter = 0;
                    // Linear search for the identity's SID among the registry entries; ub is left
                    // pointing at the last entry checked even when nothing matches, which is why
                    // isConsole, not ub, decides below.
                    while (iter < lstLSAuser.Count)
                    {
                        ub = lstLSAuser[iter];
                        if (ub.Sid == um.User.Value)
                        {
                            isConsole = true;
                            break;
                        }

                        iter++;
                    }
                    string nameDomain = string.Empty;
                    // nameDomain receives the session role, REMOTE, CONSOLE or empty; identities
                    // without a registry entry get an empty string.
                    if (isConsole) nameDomain = ub.AccountRole;

                    PrivaLio.AgentState.RegistredUser ru = new PrivaLio.AgentState.RegistredUser(um.Name, nameDomain, um.User.Value);
                    // Granted reflects whether AccountHelper.UserinList finds the identity in the
                    // access string of the chosen state: strAccessOfUsers for the USB state,
                    // specifiedUsers for the power-saving one.
                    if (AccountHelper.UserinList(um, accessUsers))
                    {
                        ru.Granted = true;
                    }
                    else
                    {
                        ru.Granted = false;
                    }
                    registredUsers.Add(ru);
                }

                levelDebug += "\r\n" + "Not RDP logon user(s): ";
                // Second pass over the registry entries: entries whose SID matches no server
                // identity are added as extra users.
                foreach (UserInfo ub2 in lstLSAuser)
                {
                    levelDebug += "\r\n\t\t\t";
                    if (ub2.AccountRole == "CONSOLE")
                    {
                        levelDebug += " | Console_or_RDP(REMOTE/CONSOLE): CONSOLE";
                        // When several entries have the CONSOLE role the last one wins; if none
                        // does, consoleUser keeps its value from an earlier call.
                        consoleUser = ub2;
                    }
                    levelDebug += " | Regedit: Yes";
                    bool isAdd = false;
                    foreach (WindowsIdentity um in lstAD_users)
                    {
                        levelDebug += " | Compared with: " + um.User.Value + " ";
                        if (ub2.Sid == um.User.Value)
                        {
                            levelDebug += " | The same as: " + um.User.Value + " ";
                            isAdd = true;
                            break;
                        }
                    }
                    levelDebug += "\r\n";

                    // Unmatched SIDs are added as not granted and flagged with Attention, using
                    // the account name and role read from the registry.
                    if (!isAdd)
                    {
                        levelDebug += "\r\n\t\tThis LOCALSERVICE or SYSDOM\r\n" + ub2.AccountName + ub2.AccountRole + ub2.Sid;
                        PrivaLio.AgentState.RegistredUser ru = new PrivaLio.AgentState.RegistredUser(ub2.AccountName, ub2.AccountRole, ub2.Sid);
                        ru.Granted = false;
                        ru.Attention = true;
                        levelDebug += "\r\n";
                        registredUsers.Add(ru);
                    }
                    else
                    {
                        levelDebug += "\t\tRegistered user\r\n";
                    }
                }
                levelDebug += "\r\n";

                // Reset on each call, then rebuilt from every user not granted, including the
                // Attention entries added above; each name is followed by a comma and two spaces.
                restrictedUsers = string.Empty;
                foreach (PrivaLio.AgentState.RegistredUser ru in registredUsers)
                {
                    if (!ru.Granted)
                        restrictedUsers += ru.Name + ",  ";
                }
                // The length check keeps Substring from receiving a negative length when no user
                // was restricted; otherwise the last two characters of the trailing separator are
                // removed.
                if (restrictedUsers.Length > 0)
                    restrictedUsers = restrictedUsers.Substring(0, restrictedUsers.Length - 2);

            }
            catch (Exception excp)
            {
                Trace.TraceError(
                AgentIdentity.GetLogPrefix() + levelDebug + Environment.NewLine + AgentIdentity.DescribeException(excp));
            }

        }
        /// <summary>
        /// Returns one UserInfo per HKEY_USERS subkey that has a Volatile Environment key with a
        /// USERDOMAIN or USERPROFILE value, using the subkey name as Sid. An exception stops the
        /// scan and is traced as a warning, and the entries gathered so far are still returned, so
        /// callers get a partial or empty list rather than an exception.
        /// </summary>
        static private List<UserInfo> UserByVolatileEnvironment()
        {

            List<UserInfo> lstLSAuser = new List<UserInfo>();

            try
            {

                //Мы запрашиваем ветку \HKEY_USERS\S-*\Volatile Environment\USERDOMAIN
                //И смотрим, есть ли там SESSIONNAME = Console / RDP-TCP#
                var Keyss = Registry.Users.GetSubKeyNames();

                // Only this count and the per-subkey names below depend on DetailedLog.
                if (DetailedLog) Trace.TraceInformation("UserByVolatileEnvironment() " + Keyss.Length);

                foreach (string tmpMne in Keyss)
                {
                    if (DetailedLog)
                        Trace.WriteLine("............. " + tmpMne);

                    // Subkeys without a Volatile Environment key are skipped with a trace and add
                    // no entry.
                    RegistryKey key = Registry.Users.OpenSubKey(tmpMne + "\\Volatile Environment");
                    if (key != null)
                    {
                        Trace.TraceInformation("HKEY_USERS OpenSubKey() " + key.ToString());

                        object valobj = key.GetValue("USERDOMAIN", null);
                        if (valobj == null)
                        {
                            Trace.TraceInformation("HKEY_USERS GetValue - NULL ");
                            // USERPROFILE is a fallback, so an entry is kept when either value
                            // exists; the value itself is only traced, never stored.
                            valobj = key.GetValue("USERPROFILE", null);
                        }

                        if (valobj != null)
                        {
                            Trace.TraceInformation("HKEY_USERS GetValue() " + valobj);
                            UserInfo tmp = new UserInfo();
                            tmp.Sid = tmpMne;
                            tmp.AccountName = AccountHelper.GetAccountName(tmpMne);

                            bool hasSession = false;
                            // The default of string.Empty makes a missing SESSIONNAME count as no
                            // session instead of producing null.
                            string sessionname = key.GetValue("SESSIONNAME", string.Empty).ToString();
                            if ((sessionname != null) && (sessionname != string.Empty))
                                hasSession = true;
                            if (!hasSession)
                            {
                                // When the key itself has no SESSIONNAME, each child key is
                                // checked and the first non-empty SESSIONNAME found is used.
                                string[] skeys = key.GetSubKeyNames();
                                foreach (string k in skeys)
                                {
                                    RegistryKey tmpKey = key.OpenSubKey(k);
                                    if (tmpKey == null)
                                    {
                                    }
                                    else
                                    {
                                        sessionname = tmpKey.GetValue("SESSIONNAME", string.Empty).ToString();
                                        if (sessionname != null)
                                        {
                                            if (sessionname != string.Empty)
                                            {
                                                hasSession = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            // Matching ignores case and checks rdp before console; for example
                            // RDP-Tcp#2 becomes REMOTE, Console becomes CONSOLE, and any other
                            // name or no session leaves the role empty.
                            if ((sessionname == null) || !hasSession)
                            {
                                tmp.AccountRole = string.Empty;
                            }
                            else if (sessionname.ToLower().Contains("rdp"))
                            {
                                tmp.AccountRole = "REMOTE";
                            }
                            else if (sessionname.ToLower().Contains("console"))
                            {
                                tmp.AccountRole = "CONSOLE";
                            }
                            else
                            {
                                tmp.AccountRole = string.Empty;
                            }
                            Trace.TraceInformation("GetUserSIDbyVolEnv... " + tmp.AccountName);
                            Trace.TraceInformation("GetUserSIDbyVolEnv... " + tmp.AccountRole);
                            Trace.TraceInformation("GetUserSIDbyVolEnv... " + tmp.Sid);
                            lstLSAuser.Add(tmp);
                        }
                        else
                        {
                            Trace.TraceInformation("GetUserSIDbyVolEnv... ?????????");
                        }
                        key.Close();

                    }
                    else
                    {
                        Trace.TraceInformation("GetUserSIDbyVolEnv... Bad key");
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceWarning(AgentIdentity.GetLogPrefix() + e.ToString());
            }

            return lstLSAuser;
        }

        /// <summary>
        /// Copies license data from ap into the power-saving and USB state objects. FullVersion and
        /// License.Time are set for the state matching ap's product type. Only for a full version
        /// are further fields filled: the matching state gets Commercial, Eval and, when
        /// evaluating, LeftDays, while the other state's AgentState is set to SERVERSIDE or
        /// CLIENTSIDE from LicenseValidator.IsMachineRegistered(false, ap). An ap of neither type
        /// sets both AgentState values and calls IsMachineRegistered twice.
        /// </summary>
        public static void StateLic(AgentProduct ap)
        {
            PrivaLio.AgentState.PowerSavingState statePWM = InterfaceWELVEVIK.stateWELVEVIK;
            PrivaLio.AgentState.USBBlockerState stateUSB = InterfaceUB.stateUB;

            if (ap is UBAProduct)
            {
                stateUSB.License.FullVersion = ap.m_bFullVersion;
                stateUSB.License.Time = DateTime.Now.ToUniversalTime().ToString(PrivaLio.AgentState.XSGlobals.sDateFormat);
            }
            if (ap is WPMAProduct)
            {
                statePWM.License.FullVersion = ap.m_bFullVersion;
                statePWM.License.Time = DateTime.Now.ToUniversalTime().ToString(PrivaLio.AgentState.XSGlobals.sDateFormat);
            }
            if (ap.m_bFullVersion)
            {
                if (ap is UBAProduct)
                {
                    stateUSB.License.Commercial = ap.m_lh.isCommercial;
                    stateUSB.License.Eval = ap.m_lh.IsEval();
                    if (ap.m_lh.IsEval())
                    {
                        // LeftDays is written only during an evaluation; otherwise it keeps
                        // whatever value the state already had.
                        int d = ap.m_lh.GetDaysLeft();
                        stateUSB.License.LeftDays = d;
                    }
                    stateUSB.License.Time = DateTime.Now.ToUniversalTime().ToString(PrivaLio.AgentState.XSGlobals.sDateFormat);
                }
                else
                {
                    if (LicenseValidator.IsMachineRegistered(false, ap))
                        stateUSB.AgentState = PrivaLio.AgentState.USBAgentStateEnum.SERVERSIDE;
                    else
                        stateUSB.AgentState = PrivaLio.AgentState.USBAgentStateEnum.CLIENTSIDE;
                }
                if (ap is WPMAProduct)
                {
                    statePWM.License.Commercial = ap.m_lh.isCommercial;
                    statePWM.License.Eval = ap.m_lh.IsEval();
                    if (ap.m_lh.IsEval())
                    {
                        int d = ap.m_lh.GetDaysLeft();
                        statePWM.License.LeftDays = d;
                    }
                }
                else
                {
                    if (LicenseValidator.IsMachineRegistered(false, ap))
                        statePWM.AgentState = PrivaLio.AgentState.USBAgentStateEnum.SERVERSIDE;
                    else
                        statePWM.AgentState = PrivaLio.AgentState.USBAgentStateEnum.CLIENTSIDE;
                }
            }

        }

        /// <summary>
        /// Stamps the power-saving state with install status, machine name and UTC times.
        /// PeriodMinutes is always reset to 0, and Version with its time is written only when the
        /// agent reports itself installed, so an uninstalled agent keeps any earlier version.
        /// </summary>
        public static void WELVEVIKStateInit(String version)
        {
            PrivaLio.AgentState.PowerSavingState statePWM = InterfaceWELVEVIK.stateWELVEVIK;
            bool installed = InterfaceWELVEVIK.WELVEVIKAgent.isInstalled;
            if (installed)
            {
                Trace.TraceInformation("WELVEVIKAgent isInstalled()...INSTALLED");
                statePWM.Installed = true;
            }
            else
            {
                Trace.TraceInformation("WELVEVIKAgent isInstalled()...NOT INSTALLED");
                statePWM.Installed = false;
            }
            statePWM.Monitoring.Time = DateTime.Now.ToUniversalTime().ToString(PrivaLio.AgentState.XSGlobals.sDateFormat);
            statePWM.Monitoring.PeriodMinutes = 0;
            statePWM.Machine.Name = Environment.MachineName;
            statePWM.Machine.Time = DateTime.Now.ToUniversalTime().ToString(PrivaLio.AgentState.XSGlobals.sDateFormat);
            if (installed)
            {
                statePWM.Version.Version = version;
                statePWM.Version.Time = DateTime.Now.ToUniversalTime().ToString(PrivaLio.AgentState.XSGlobals.sDateFormat);
            }

        }

        /// <summary>
        /// Same stamping for the USB state, except that the monitoring period comes from
        /// UBTaskInfoAgent.monitorPeriod and the version is written whether or not the agent is
        /// installed.
        /// </summary>
        public static void UBStateInit(string version)
        {
            PrivaLio.AgentState.USBBlockerState stateUSB = InterfaceUB.stateUB;
            if (InterfaceUB.UBAgent.isInstalled)
            {
                Trace.TraceInformation("Agent isInstalled()...INSTALLED");
                stateUSB.Installed = true;
            }
            else
            {
                Trace.TraceInformation("Agent isInstalled()...NOT INSTALLED");
                stateUSB.Installed = false;
            }
            stateUSB.Monitoring.Time = DateTime.Now.ToUniversalTime().ToString(PrivaLio.AgentState.XSGlobals.sDateFormat);
            stateUSB.Monitoring.PeriodMinutes = UBTaskInfoAgent.monitorPeriod;
            stateUSB.Machine.Name = Environment.MachineName;
            stateUSB.Machine.Time = DateTime.Now.ToUniversalTime().ToString(PrivaLio.AgentState.XSGlobals.sDateFormat);
            stateUSB.Version.Version = version;
            stateUSB.Version.Time = DateTime.Now.ToUniversalTime().ToString(PrivaLio.AgentState.XSGlobals.sDateFormat);

        }

        /// <summary>
        /// Starts as an empty UserInfo and is replaced by StateEnvironUsers whenever a CONSOLE
        /// session is found in the registry scan.
        /// </summary>
        public static UserInfo consoleUser = new UserInfo();
        /// <summary>
        /// List of non-granted user names, rebuilt by each StateEnvironUsers call that gets past
        /// its user lookups; an earlier exception leaves the previous text in place.
        /// </summary>
        public static String restrictedUsers = string.Empty;

        /// <summary>
        /// Plain holder filled by UserByVolatileEnvironment; its fields start as empty strings
        /// rather than null.
        /// </summary>
        public sealed class UserInfo
        {
            public string Sid = string.Empty;
            public string AccountName = string.Empty;
            public string AccountRole = string.Empty;
        }
    }
}
