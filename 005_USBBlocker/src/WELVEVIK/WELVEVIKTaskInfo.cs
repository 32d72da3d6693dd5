using System;
using System.Diagnostics;
using Microsoft.Win32;
using PrivaLio.AgentState;
using TelraLia;

namespace WELVEVIK
{
    /// <summary>
    /// The power saver agent's settings, read from its registry policy key (values named after the
    /// fields; times as HH:mm; business days as day-of-week numbers, 0 = Sunday, separated by ',';
    /// the audited event ids as the blocker's AuditingEvents value). An agent that is not installed
    /// (no policy key) saves no power.
    /// </summary>
    public class WELVEVIKTaskInfo
    {
        /// <summary>The result of the last licence check.</summary>
        public static bool licChecked = true;

        public PowerEnum standbyAction = PowerEnum.HibernateOrStand;
        public bool keepRunningIfUpdates = true;
        public bool bSavePower = false;
        public bool bUseSpecifiedUsers = false;
        public string specifiedUsers = string.Empty;
        public bool allowPostpone = true;
        public int waitForUserAnswer = 180;
        public DateTime businessHoursFrom = new DateTime(2001, 1, 1, 7, 0, 0);
        public DateTime businessHoursTo = new DateTime(2001, 1, 1, 18, 0, 0);
        public string businessDays = string.Empty;

        public WELVEVIKTaskInfo()
        {
            AgentProduct agent = InterfaceWELVEVIK.WELVEVIKAgent;
            agent.Update();
            if (!agent.isInstalled)
            {
                Trace.TraceInformation("Power saver agent not installed: no power saving");
                return;
            }
            licChecked = LicAgentHelper.CheckLicenseOfAgent(agent, false, true);
            StateInfoCommon.StateLic(agent);
            if (!licChecked)
                return;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(agent.sRootRegKey))
            {
                if (key == null)
                    return;
                standbyAction = (PowerEnum)int.Parse(key.GetValue("standbyAction", (int)standbyAction).ToString());
                keepRunningIfUpdates = Convert.ToBoolean(key.GetValue("keepRunningIfUpdates", keepRunningIfUpdates).ToString());
                bSavePower = Convert.ToBoolean(key.GetValue("bSavePower", bSavePower).ToString());
                bUseSpecifiedUsers = Convert.ToBoolean(key.GetValue("bUseSpecifiedUsers", bUseSpecifiedUsers).ToString());
                specifiedUsers = key.GetValue("specifiedUsers", specifiedUsers).ToString();
                allowPostpone = Convert.ToBoolean(key.GetValue("allowPostpone", allowPostpone).ToString());
                waitForUserAnswer = int.Parse(key.GetValue("waitForUserAnswer", waitForUserAnswer).ToString());
                businessHoursFrom = DateTime.ParseExact(key.GetValue("businessHoursFrom", businessHoursFrom.ToString("HH:mm")).ToString(), "HH:mm", null);
                businessHoursTo = DateTime.ParseExact(key.GetValue("businessHoursTo", businessHoursTo.ToString("HH:mm")).ToString(), "HH:mm", null);
                businessDays = key.GetValue("businessDays", businessDays).ToString();
                AuditEvents.AuditInfo.ai.auditingEventsWELVEVIK = AuditEvents.EventTypes.Parse(key.GetValue(Globals.REG_VALUE_AUDITING_EVENTS, string.Empty).ToString());
            }
        }

        /// <summary>
        /// The business days, indexed by DayOfWeek.
        /// </summary>
        public bool[] GetSleepDays()
        {
            bool[] days = new bool[7];
            foreach (string day in businessDays.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                days[int.Parse(day) % 7] = true;
            return days;
        }
    }
}
