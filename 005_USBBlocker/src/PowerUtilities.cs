using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;

/// <summary>Whether a wake timer is set before the power action or removed.</summary>
public enum WakeTimerAction { SetWakeUp, Remove }

/// <summary>
/// The time span in which the user has postponed the power action (Begin to End).
/// </summary>
public static class PostponeWindow
{
    public static DateTime Begin = DateTime.MinValue;
    public static DateTime End = DateTime.MinValue;
}

/// <summary>
/// Windows Update and wake-timer helpers of the power action.
/// </summary>
public static class PowerUtilities
{
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    static extern IntPtr CreateWaitableTimer(IntPtr attributes, bool manualReset, string name);

    [DllImport("kernel32.dll", SetLastError = true)]
    static extern bool SetWaitableTimer(IntPtr timer, ref long dueTime, int period, IntPtr completion, IntPtr argument, bool resume);

    [DllImport("kernel32.dll")]
    static extern bool CancelWaitableTimer(IntPtr timer);

    static IntPtr wakeTimer = IntPtr.Zero;

    /// <summary>
    /// SetWakeUp sets a timer that wakes the computer from sleep at the start of the next business
    /// hours, so that the updates found can be installed; Remove cancels it.
    /// </summary>
    public static void UpdateWakeTimer(WakeTimerAction action)
    {
        if (action == WakeTimerAction.Remove)
        {
            if (wakeTimer != IntPtr.Zero)
                CancelWaitableTimer(wakeTimer);
            return;
        }
        if (wakeTimer == IntPtr.Zero)
            wakeTimer = CreateWaitableTimer(IntPtr.Zero, true, null);
        DateTime from = TelraLia.InterfaceWELVEVIK.welvevikTi.businessHoursFrom;
        DateTime wake = DateTime.Today.AddDays(1).AddHours(from.Hour).AddMinutes(from.Minute);
        long dueTime = wake.ToFileTime();
        if (!SetWaitableTimer(wakeTimer, ref dueTime, 0, IntPtr.Zero, IntPtr.Zero, true))
            Trace.TraceWarning("SetWaitableTimer: error " + Marshal.GetLastWin32Error());
    }

    /// <summary>
    /// True when Windows Update has installed updates that wait for a restart.
    /// </summary>
    public static bool IsRebootRequired()
    {
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired"))
        {
            return key != null;
        }
    }

    /// <summary>
    /// True while the Windows Update client runs.
    /// </summary>
    public static bool IsWindowsUpdateRunning()
    {
        return Process.GetProcessesByName("wuauclt").Length > 0;
    }
}
