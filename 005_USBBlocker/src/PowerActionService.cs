/*
 * Decides whether the machine may enter a power-saving state, and then enters it.
 * CanApplyPowerAction reads the task settings in InterfaceWELVEVIK.welvevikTi. It returns true
 * only when power saving is on, the last attempt did not fail, and none of the unlisted-user,
 * business-hours or postpone checks hold. ExecutePowerAction chooses the action and records it in
 * the agent state. It calls TriggerPowerState to suspend, hibernate or shut down, then saves the
 * outcome and a Reason text. The static bUpdatesDownloaded flag joins the two: a failed run makes
 * CanApplyPowerAction return false until a later trigger succeeds.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

using AuditEvents;
using TelraLia;
using PrivaLio;
using PrivaLio.AgentState;
using WELVEVIK;
using UBSharedLibrary;
using System.Text;

/// <summary>
/// The class performs the power action configured for the Agent.
/// </summary>
public sealed class PowerActionService
{
    /// <summary>
    /// Holds the result of the last TriggerPowerState call, and is set false when
    /// ExecutePowerAction throws. It starts true so the first CanApplyPowerAction call is not
    /// blocked.
    /// </summary>
    private static bool bUpdatesDownloaded = true;
    /// <summary>
    /// Set when a run fails. It is read only to trace the end of a 60-minute window in
    /// CanApplyPowerAction.
    /// </summary>
    private static DateTime lastFailNotification = DateTime.MinValue;

    /// <summary>
    /// Class constructor.
    /// </summary>
    public PowerActionService()
    {
    }

    /// <summary>
    /// The method performs the power action according settings of Agent.
    /// </summary>
    public static string ExecutePowerAction()
    {
        // Both values come from the shared task info. savestate is replaced below by the agent
        // state's copy once StateEnvironUsers has run.
        WELVEVIKTaskInfo welveVikState = InterfaceWELVEVIK.welvevikTi;
        PowerSavingState savestate = InterfaceWELVEVIK.stateWELVEVIK;

        Trace.TraceInformation(AgentIdentity.GetTraceTag() + StringResources.GetString(787206563));
        string res = string.Empty;
        // Starts as the configured standby action and may be overridden to Sleep when a reboot is
        // pending.
        PowerEnum powerAction = welveVikState.standbyAction;

        try
        {
            // With keepRunningIfUpdates on, a wake timer is set before the machine goes down;
            // otherwise any existing timer is removed.
            WakeTimerAction wakeAction;
            if (welveVikState.keepRunningIfUpdates)
                wakeAction = WakeTimerAction.SetWakeUp;
            else
                wakeAction = WakeTimerAction.Remove;
            PowerUtilities.UpdateWakeTimer(wakeAction);

            // The reboot check runs only when keepRunningIfUpdates is on, so bUpdatesFound stays
            // false otherwise.
            bool bUpdatesFound = false;
            if (welveVikState.keepRunningIfUpdates)
                bUpdatesFound = PowerUtilities.IsRebootRequired();

            if (bUpdatesFound)
            {
                // A pending reboot forces Sleep instead of hibernate or shutdown, whatever
                // standbyAction says.
                powerAction = PowerEnum.Sleep;
                Trace.TraceInformation(StringResources.GetString(787206582) + powerAction);
            }
            else
                Trace.TraceInformation(StringResources.GetString(787206544) + powerAction);

            // Audit event 1029 records the action about to be taken, after any Sleep override.
            AuditInfo.ai.SetAudit(AgentProduct.suiteEventSource,
                EventLogEntryType.Information,
                1029,
                0,
                EnumHelper.GetText(powerAction));
            StateInfoCommon.StateEnvironUsers(typeof(PowerSavingState));

            savestate = StateOfAgent.sm.state.WELVEVIKState;
            savestate.Environ.Power.IsCountdown = false;
            savestate.Environ.Power.PostponeBegin = PostponeWindow.Begin.ToString(XSGlobals.sDateFormat);
            savestate.Environ.Power.PostponeEnd = PostponeWindow.End.ToString(XSGlobals.sDateFormat);
            savestate.Environ.Power.Id = (int)powerAction;
            savestate.Environ.Power.Desc = EnumHelper.GetText(powerAction);
            
            // The state is saved before the trigger, so the chosen action is already on disk when
            // the machine suspends or shuts down.
            StateOfAgent.sm.Save(StateOfAgent.pathState);

            // The trigger result goes straight into the static flag that CanApplyPowerAction
            // checks on later calls.
            bUpdatesDownloaded = TriggerPowerState(powerAction);
        }
        catch (Exception ex)
        {
            // An exception anywhere in the try block counts as a failed action. res keeps its
            // message for the Reason text and the error audit.
            bUpdatesDownloaded = false;

            res = ex.Message;
            Trace.TraceError(AgentIdentity.DescribeCallerException(ex, res));
        }

        // Failure path, taken both when the trigger returns false and when an exception was
        // thrown.
        if (!bUpdatesDownloaded)
        {
            lastFailNotification = DateTime.Now;

            StateInfoCommon.StateEnvironUsers(typeof(PowerSavingState));
            savestate = StateOfAgent.sm.state.WELVEVIKState;

            savestate.Environ.Power.IsCountdown = false;
            savestate.Environ.Power.PostponeBegin = PostponeWindow.Begin.ToString(XSGlobals.sDateFormat);
            savestate.Environ.Power.PostponeEnd = PostponeWindow.End.ToString(XSGlobals.sDateFormat);
            // On failure the recorded Id and Desc are reset to StandBy. The attempted action
            // appears only in the Reason text.
            savestate.Environ.Power.Id = (int)PowerEnum.StandBy;
            savestate.Environ.Power.Desc = EnumHelper.GetText(PowerEnum.StandBy);

            savestate.Environ.Power.Success = false;
            // The Reason joins the formatted failure text, a separator and res. res is empty when
            // the trigger simply returned false.
            savestate.Environ.Power.Reason = 
                string.Format(Resources2.GetText17(), EnumHelper.GetText(powerAction)) + StringResources.GetString(787206606) + res;

            // A non-empty res means an exception occurred, which gives error event 1028 with the
            // message. Otherwise a plain false result gives warning 1027.
            if (!string.IsNullOrEmpty(res))
                AuditEvents.AuditInfo.ai.SetAudit(AgentProduct.suiteEventSource,
                    EventLogEntryType.Error,
                    1028,
                    0,
                    EnumHelper.GetText(powerAction), res);
            else
                AuditEvents.AuditInfo.ai.SetAudit(AgentProduct.suiteEventSource,
                    EventLogEntryType.Warning,
                    1027,
                    0,
                    EnumHelper.GetText(powerAction));

            // On failure the caller receives the full Reason text rather than just the exception
            // message. On success it receives an empty string.
            res = savestate.Environ.Power.Reason;
        }
        else
        {
            AuditEvents.AuditInfo.ai.SetAudit(AgentProduct.suiteEventSource,
                EventLogEntryType.Information,
                1025,
                0,
                EnumHelper.GetText(powerAction));

            // Reaching this branch means the try block finished, so savestate here is the agent
            // state object fetched at the top of the try.
            savestate.Environ.Power.Reason = string.Format(Resources2.GetText16(), EnumHelper.GetText(powerAction));
            res = string.Empty;
        }


        // Second save, which persists the success or failure fields written after the trigger.
        StateOfAgent.sm.Save(StateOfAgent.pathState);
        Trace.TraceInformation(StringResources.GetString(787206598) + AgentIdentity.GetTraceTag() + StringResources.GetString(787206187) + Environment.NewLine);

        return res;
    }

    /// <summary>
    /// State power manager.
    /// </summary>
    /// <param name="powerAction"></param>
    /// <returns></returns>
    public static bool TriggerPowerState(PowerEnum powerAction)
    {

        #region SetSuspendState external command
        //--- MAIN ACTION

        Trace.TraceInformation(AgentIdentity.GetTraceTag() + StringResources.GetString(787206563));
        Trace.TraceInformation(StringResources.GetString(787206156) + powerAction);
        // Stays false for actions the switch does not handle, so those count as failures to the
        // caller.
        bool bState = false;
        switch (powerAction)
        {
            case PowerEnum.Sleep:
            case PowerEnum.StandBy:
                {
                    Trace.TraceInformation(StringResources.GetString(787206167) + powerAction);
                    // Sleep and StandBy both map to suspend. The two false arguments ask Windows
                    // not to force the change and not to disable wake events, so the wake timer
                    // set earlier still applies.
                    bState = Application.SetSuspendState(PowerState.Suspend, false, false);
                    Trace.TraceInformation(StringResources.GetString(787206251) + powerAction);
                    break;
                }
            case PowerEnum.Hibernate:
            case PowerEnum.HibernateOrStand:
                {
                    Trace.TraceInformation(StringResources.GetString(787206167) + powerAction);
                    // Hibernate and HibernateOrStand both request hibernation, with the same
                    // non-forced, wake-events-enabled arguments.
                    bState = Application.SetSuspendState(PowerState.Hibernate, false, false);
                    Trace.TraceInformation(StringResources.GetString(787206251) + powerAction);
                    break;
                }
            case PowerEnum.Shutdown:
                {
                    Trace.TraceInformation(StringResources.GetString(787206167) + powerAction);
                    // Shutdown goes through the ExitWindowsEx wrapper with a non-forced shutdown
                    // flag.
                    bState = ExitWindows.ExitWindowsEx(ExitWindows.ExitFlags.EWX_SHUTDOWN, ExitWindows.ShutdownReason.SHTDN_REASON_MAJOR_OTHER);
                    Trace.TraceInformation(StringResources.GetString(787206251) + powerAction);
                    break;
                }
            default:
                {
                    Trace.TraceInformation(StringResources.GetString(787206266) + powerAction);
                    break;
                }
        }
        Trace.TraceInformation(StringResources.GetString(787206238) + bState);

        Trace.TraceInformation(AgentIdentity.GetTraceTag() + StringResources.GetString(787206227));

        return bState;
        #endregion
    }


    /// <summary>
    /// The method checks whether machine's state must be changed.
    /// </summary>
    /// <returns>True if the state must be changed.</returns>
    public static bool CanApplyPowerAction()
    {
        bool bPowerActionRequired = false;

        // When power saving is off, the Reason is set and the method exits before any other check
        // runs.
        bool bWELVEVIK = InterfaceWELVEVIK.welvevikTi.bSavePower;

        if (!bWELVEVIK)
        {
            InterfaceWELVEVIK.stateWELVEVIK.Environ.Power.Reason = Resources2.GetText20();
            return false;
        }
        else
            bWELVEVIK = bUpdatesDownloaded;

        // After a failed run the method returns false without setting a Reason. The 60-minute
        // comparison only decides whether the retry time is traced.
        if (!bWELVEVIK)
        {
            if (DateTime.Now <= lastFailNotification.AddMinutes(60))
                Trace.TraceInformation(StringResources.GetString(787206312) + lastFailNotification.AddMinutes(60).ToString());
            return false;
        }

        // All three blocking conditions are evaluated up front, so the trace below shows every
        // value even though only one sets the Reason.
        bool bWELVEVIK3 = AccountHelper.IsUnlistedUserLoggedOn(
            InterfaceWELVEVIK.welvevikTi.bUseSpecifiedUsers,
            InterfaceWELVEVIK.welvevikTi.specifiedUsers);
        bool bWELVEVIK4 = CheckBusinessHoursCondition();
        bool bWELVEVIK5 = CheckDateTimePostponeCondition();
        
        // Reason priority runs: unlisted user first, then business hours, then the postpone
        // window. The last branch is reached only when all three are false.
        if (bWELVEVIK3)
        {
            InterfaceWELVEVIK.stateWELVEVIK.Environ.Power.Reason = string.Format(
                Resources2.GetText18(),
                StateInfoCommon.consoleUser.AccountName);
        }
        else if (bWELVEVIK4)
        {
            InterfaceWELVEVIK.stateWELVEVIK.Environ.Power.Reason = Resources2.GetText14();
        }
        else if (bWELVEVIK5)
        {
            InterfaceWELVEVIK.stateWELVEVIK.Environ.Power.Reason =
                string.Format(Resources2.GetText19(), PostponeWindow.End.ToString(XSGlobals.sDateFormat));
        }
        else if (!bWELVEVIK4)
        {
            InterfaceWELVEVIK.stateWELVEVIK.Environ.Power.Reason = Resources2.GetText15();
        }

        Trace.TraceInformation(StringResources.GetString(787206370) + bWELVEVIK3 + StringResources.GetString(787206606) + bWELVEVIK4 + StringResources.GetString(787206606) + bWELVEVIK5);

        // Any one blocking condition suppresses the action. For example, a listed-user session
        // inside business hours gives false and true, so the result is false.
        bPowerActionRequired = !bWELVEVIK3 && !bWELVEVIK4 && !bWELVEVIK5;

        return bPowerActionRequired;

    }

    /// <summary>
    /// The method checks whether current time falls in the postpone period.
    /// </summary>
    /// <returns>True if postponing is allowed and current time is within the postpone period.</returns>
    private static bool CheckDateTimePostponeCondition()
    {
        bool bCondition = false;

        WELVEVIKTaskInfo welvevikTaskInfo = InterfaceWELVEVIK.welvevikTi;

        // With postponing disabled, the window is ignored entirely.
        if (!welvevikTaskInfo.allowPostpone)
            return false;

        DateTime currentDatetime = DateTime.Now;
        // Both window ends are inclusive, so a time equal to PostponeWindow.End still postpones.
        if (currentDatetime >= PostponeWindow.Begin && currentDatetime <= PostponeWindow.End)
            bCondition = true;
        else
            bCondition = false;

        return bCondition;
    }

    /// <summary>
    /// The methods tests whether current date and day of the week falls in the sleep period.
    /// </summary>
    /// <returns>True if sleep mode condition is right.</returns>
    private static bool CheckBusinessHoursCondition()
    {
        bool bCondition = true;
        WELVEVIKTaskInfo welvevikTaskInfo = InterfaceWELVEVIK.welvevikTi;
        // The array is indexed by DayOfWeek as an integer, with Sunday at index 0.
        bool[] daysSwitchedOn = welvevikTaskInfo.GetSleepDays();
        int currentWeekDay = (int)DateTime.Now.DayOfWeek;

        bCondition = false;
        DateTime currentTime = DateTime.Now;

        // Today's window only counts if today is enabled. A true result blocks the action in
        // CanApplyPowerAction.
        if (daysSwitchedOn[currentWeekDay])
        {
            int year = currentTime.Year;
            int month = currentTime.Month;
            int day = currentTime.Day;

            // Seconds are dropped from the configured times, so the window runs from hh:mm:00 to
            // hh:mm:00.
            DateTime date1 = new DateTime(year, month, day, welvevikTaskInfo.businessHoursFrom.Hour, welvevikTaskInfo.businessHoursFrom.Minute, 0);

            DateTime date2 = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, welvevikTaskInfo.businessHoursTo.Hour, welvevikTaskInfo.businessHoursTo.Minute, 0);

            // day shift
            if (welvevikTaskInfo.businessHoursTo < welvevikTaskInfo.businessHoursFrom)
                date2 = date2.AddDays(1);

            // Example: window 22:00 to 06:00, with today enabled and the time 23:00. date1 is
            // 22:00 today and date2 is 06:00 tomorrow, so the result is true.
            if (currentTime >= date1 && currentTime <= date2)
                bCondition = true;
            else
                bCondition = false;
        }

        // checking previous day shift
        if (!bCondition)
        {
            // The fallback starts from today's end time. It moves back one day when the window
            // does not wrap past midnight.
            DateTime date = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, welvevikTaskInfo.businessHoursTo.Hour, welvevikTaskInfo.businessHoursTo.Minute, 0);

            // day shift
            if (welvevikTaskInfo.businessHoursTo > welvevikTaskInfo.businessHoursFrom)
                date = date.AddDays(-1);

            bool hasDaysBack = false;
            // Each consecutive enabled day before today moves the date back one more day, checking
            // up to five days. If all five are enabled, no disabled day is found and the result
            // stays false.
            for (int shift = 1; shift < 6; shift++)
            {
                if (daysSwitchedOn[(int)currentTime.AddDays(-shift).DayOfWeek])
                    date = date.AddDays(-1);
                else
                {
                    hasDaysBack = true;
                    break;
                }
            }
            if (hasDaysBack)
            {
                // Once a disabled earlier day is found, the result is true when the current time
                // is not later than the shifted end date.
                if (currentTime <= date)
                    bCondition = true;
                else
                    bCondition = false;
            }

        }

        return bCondition;
    }
}
