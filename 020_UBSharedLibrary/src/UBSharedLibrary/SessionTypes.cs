using System;
using System.Runtime.InteropServices;

namespace UBSharedLibrary.SessionManager
{
    /// <summary>
    /// A user's terminal session with its logon data.
    /// </summary>
    public class Session
    {
        public int SessionID;
        public WTS_CONNECTSTATE_CLASS WTS_SessionState;
        public string UserName;
        public string UserSID;
        public SECURITY_LOGON_TYPE LSA_LogonType;
    }

    public class LsaInfo
    {
        public string SID;
        public SECURITY_LOGON_TYPE LogonType;
    }

    public enum WTS_INFO_CLASS
    {
        WTSUserName = 5,
        WTSDomainName = 7
    }

    public enum WTS_CONNECTSTATE_CLASS
    {
        WTSActive,
        WTSConnected,
        WTSConnectQuery,
        WTSShadow,
        WTSDisconnected,
        WTSIdle,
        WTSListen,
        WTSReset,
        WTSDown,
        WTSInit
    }

    public enum SECURITY_LOGON_TYPE
    {
        Interactive = 2,
        Network,
        Batch,
        Service,
        Proxy,
        Unlock,
        NetworkCleartext,
        NewCredentials,
        RemoteInteractive,
        CachedInteractive,
        CachedRemoteInteractive,
        CachedUnlock
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WTS_SESSION_INFO
    {
        public int SessionID;
        public IntPtr pWinStationName;
        public WTS_CONNECTSTATE_CLASS State;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct LUID
    {
        public uint LowPart;
        public int HighPart;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct LSA_UNICODE_STRING
    {
        public ushort Length;
        public ushort MaximumLength;
        public IntPtr buffer;
    }

    /// <summary>
    /// The leading fields of SECURITY_LOGON_SESSION_DATA, up to the user's SID.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SECURITY_LOGON_SESSION_DATA
    {
        public uint Size;
        public LUID LoginID;
        public LSA_UNICODE_STRING Username;
        public LSA_UNICODE_STRING LoginDomain;
        public LSA_UNICODE_STRING AuthenticationPackage;
        public uint LogonType;
        public uint Session;
        public IntPtr PSiD;
    }
}
