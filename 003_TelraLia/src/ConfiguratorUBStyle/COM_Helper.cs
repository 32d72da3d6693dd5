using System;
using System.Runtime.InteropServices;

namespace ConfiguratorUBStyle
{
    /// <summary>
    /// Parts of a security descriptor that a conversion covers.
    /// </summary>
    [Flags]
    public enum SECURITY_INFORMATION : uint
    {
        OWNER_SECURITY_INFORMATION = 0x1,
        GROUP_SECURITY_INFORMATION = 0x2,
        DACL_SECURITY_INFORMATION = 0x4,
        SACL_SECURITY_INFORMATION = 0x8
    }

    public static class COM_Helper
    {
        /// <summary>
        /// The netapi32 share calls and structures that AgentLocation uses.
        /// </summary>
        public static class NetWrap
        {
            public enum NetErr
            {
                NERR_Success = 0,
                NERR_DuplicateShare = 2118
            }

            public enum ShareType : uint
            {
                STYPE_DISKTREE = 0
            }

            /// <summary>
            /// SHARE_INFO_502.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct Share_info_502
            {
                [MarshalAs(UnmanagedType.LPWStr)] public string shi502_netname;
                public uint shi502_type;
                [MarshalAs(UnmanagedType.LPWStr)] public string shi502_remark;
                public int shi502_permissions;
                public int shi502_max_uses;
                public int shi502_current_uses;
                [MarshalAs(UnmanagedType.LPWStr)] public string shi502_path;
                [MarshalAs(UnmanagedType.LPWStr)] public string shi502_passwd;
                public IntPtr shi502_reserved;
                public IntPtr shi502_security_descriptor;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct SECURITY_DESCRIPTOR
            {
                public byte revision;
                public byte size;
                public short control;
                public IntPtr owner;
                public IntPtr group;
                public IntPtr sacl;
                public IntPtr dacl;
            }

            [DllImport("Netapi32.dll", CharSet = CharSet.Unicode)]
            public static extern int NetShareCheck(string servername, string device, out long type);

            [DllImport("Netapi32.dll", CharSet = CharSet.Unicode)]
            public static extern int NetShareAdd(string servername, int level, IntPtr buf, IntPtr parm_err);

            [DllImport("Netapi32.dll")]
            public static extern int NetApiBufferFree(IntPtr buffer);

            [DllImport("Advapi32.dll")]
            public static extern int GetSecurityDescriptorLength(IntPtr pSecurityDescriptor);
        }
    }
}
