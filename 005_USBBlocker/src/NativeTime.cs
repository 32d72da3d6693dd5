using System;
using System.Runtime.InteropServices;

/// <summary>
/// The system time from ntdll, as the filter driver names its audit files.
/// </summary>
internal static class NativeTime
{
    [DllImport("ntdll.dll")]
    public static extern int NtQuerySystemTime(IntPtr systemTime);

    [DllImport("ntdll.dll")]
    public static extern bool RtlTimeToSecondsSince1970(IntPtr time, IntPtr elapsedSeconds);
}
