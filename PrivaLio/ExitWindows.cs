using System;
using System.Runtime.InteropServices;

namespace PrivaLio
{
    /// <summary>
    /// Shutting Windows down (user32 ExitWindowsEx) with the shutdown privilege enabled (advapi32).
    /// </summary>
    public static class ExitWindows
    {
        /// <summary>How to end the session.</summary>
        public enum ExitFlags : uint { EWX_SHUTDOWN = 0x1 }

        /// <summary>The reason recorded for the shutdown.</summary>
        public enum ShutdownReason : uint { SHTDN_REASON_MAJOR_OTHER = 0x0 }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        struct TokenPrivileges
        {
            public int Count;
            public long Luid;
            public int Attributes;
        }

        const int SE_PRIVILEGE_ENABLED = 0x2;
        const int TOKEN_QUERY = 0x8;
        const int TOKEN_ADJUST_PRIVILEGES = 0x20;

        [DllImport("user32.dll", EntryPoint = "ExitWindowsEx", SetLastError = true)]
        static extern bool NativeExitWindowsEx(ExitFlags flags, ShutdownReason reason);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool OpenProcessToken(IntPtr process, int access, out IntPtr token);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool LookupPrivilegeValue(string system, string name, out long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAll, ref TokenPrivileges state, int length, IntPtr previous, IntPtr returned);

        [DllImport("kernel32.dll")]
        static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll")]
        static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Enables the shutdown privilege of this process; 0 on success, else the Windows error.
        /// </summary>
        public static int AdjustShutdownTokenPriveleges()
        {
            IntPtr token;
            if (!OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out token))
                return Marshal.GetLastWin32Error();
            try
            {
                TokenPrivileges privileges = new TokenPrivileges { Count = 1, Attributes = SE_PRIVILEGE_ENABLED };
                if (!LookupPrivilegeValue(null, "SeShutdownPrivilege", out privileges.Luid)
                    || !AdjustTokenPrivileges(token, false, ref privileges, 0, IntPtr.Zero, IntPtr.Zero))
                    return Marshal.GetLastWin32Error();
                return Marshal.GetLastWin32Error();
            }
            finally
            {
                CloseHandle(token);
            }
        }

        /// <summary>
        /// Shuts the computer down; true when Windows accepted the request.
        /// </summary>
        public static bool ExitWindowsEx(ExitFlags flags, ShutdownReason reason)
        {
            AdjustShutdownTokenPriveleges();
            return NativeExitWindowsEx(flags, reason);
        }
    }
}
