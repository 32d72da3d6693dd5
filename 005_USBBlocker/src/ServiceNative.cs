using System;
using System.Runtime.InteropServices;

/// <summary>
/// advapi32's ChangeServiceConfig, for the tamper guard: the service type, start type and error
/// control in that order, with "no change" (0xFFFFFFFF) where a value stays.
/// </summary>
public static class ServiceNative
{
    public enum ServiceStartType : uint { NoChange = 0xFFFFFFFF }

    public enum ServiceInfoLevel : uint { AutoStart = 0x2 }

    public enum ServiceErrorControl : uint { NoChange = 0xFFFFFFFF }

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool ChangeServiceConfig(IntPtr hService, ServiceStartType nServiceType, ServiceInfoLevel nStartType, ServiceErrorControl nErrorControl,
        string lpBinaryPathName, string lpLoadOrderGroup, IntPtr lpdwTagId, string lpDependencies, string lpServiceStartName, string lpPassword, string lpDisplayName);
}
