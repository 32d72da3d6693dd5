using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace PrivaLio
{
    /// <summary>
    /// Starts a program in the session of the user at the console, from a service (wtsapi32,
    /// advapi32 CreateProcessAsUser, userenv).
    /// </summary>
    public class ProcessStarter
    {
        /// <summary>Full path of the program.</summary>
        public string ProcessPath = string.Empty;
        /// <summary>Its process name (the file name without extension).</summary>
        public string ProcessName = string.Empty;
        public string Arguments = string.Empty;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct StartupInfo
        {
            public int cb;
            public string lpReserved, lpDesktop, lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct ProcessInformation
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        const int CREATE_UNICODE_ENVIRONMENT = 0x400;

        [DllImport("kernel32.dll")]
        static extern int WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        static extern bool WTSQueryUserToken(int sessionId, out IntPtr token);

        [DllImport("userenv.dll", SetLastError = true)]
        static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

        [DllImport("userenv.dll")]
        static extern bool DestroyEnvironmentBlock(IntPtr environment);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool CreateProcessAsUser(IntPtr token, string application, string commandLine, IntPtr processAttributes, IntPtr threadAttributes,
            bool inheritHandles, int creationFlags, IntPtr environment, string currentDirectory, ref StartupInfo startupInfo, out ProcessInformation processInformation);

        [DllImport("kernel32.dll")]
        static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// The token of the user at the console, or zero when no user is logged on there (or the
        /// caller may not ask for it).
        /// </summary>
        public static IntPtr GetCurrentUserToken()
        {
            IntPtr token;
            if (!WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out token))
                return IntPtr.Zero;
            return token;
        }

        /// <summary>
        /// Starts the program on the user's desktop; the first start is traced with its command line.
        /// </summary>
        public void RunAsCurrentUser(bool firstStart)
        {
            string commandLine = "\"" + ProcessPath + "\" " + Arguments;
            if (firstStart)
                Trace.TraceInformation("Starting " + ProcessName + " as the console user: " + commandLine);
            IntPtr token = GetCurrentUserToken();
            if (token == IntPtr.Zero)
            {
                Trace.TraceWarning("No user at the console; " + ProcessName + " not started");
                return;
            }
            IntPtr environment = IntPtr.Zero;
            try
            {
                CreateEnvironmentBlock(out environment, token, false);
                StartupInfo startup = new StartupInfo { lpDesktop = @"winsta0\default" };
                startup.cb = Marshal.SizeOf(startup);
                ProcessInformation process;
                if (!CreateProcessAsUser(token, ProcessPath, commandLine, IntPtr.Zero, IntPtr.Zero, false, CREATE_UNICODE_ENVIRONMENT,
                    environment, System.IO.Path.GetDirectoryName(ProcessPath), ref startup, out process))
                {
                    Trace.TraceError("CreateProcessAsUser " + ProcessName + ": error " + Marshal.GetLastWin32Error());
                    return;
                }
                CloseHandle(process.hThread);
                CloseHandle(process.hProcess);
            }
            finally
            {
                if (environment != IntPtr.Zero)
                    DestroyEnvironmentBlock(environment);
                CloseHandle(token);
            }
        }
    }
}
