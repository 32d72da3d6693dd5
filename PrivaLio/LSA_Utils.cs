using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace PrivaLio
{
    /// <summary>
    /// A secret kept as LSA private data under a key name (advapi32's LsaStorePrivateData and
    /// LsaRetrievePrivateData on the local policy). A key name starting with "L$" keeps the secret
    /// on this computer. Errors come back as Win32Exception; reading a key that was never stored
    /// fails with "file not found".
    /// </summary>
    public class LSA_Utils
    {
        private readonly string keyName;

        public LSA_Utils(string keyName)
        {
            this.keyName = keyName;
        }

        public void SavePrivateData(string value)
        {
            IntPtr policy = OpenPolicy(POLICY_CREATE_SECRET);
            try
            {
                LSA_UNICODE_STRING key = ToLsaString(keyName);
                LSA_UNICODE_STRING data = ToLsaString(value ?? string.Empty);
                try
                {
                    Check(LsaStorePrivateData(policy, ref key, ref data));
                }
                finally
                {
                    Marshal.FreeHGlobal(key.Buffer);
                    Marshal.FreeHGlobal(data.Buffer);
                }
            }
            finally
            {
                LsaClose(policy);
            }
        }

        public string ReadPrivateData()
        {
            IntPtr policy = OpenPolicy(POLICY_GET_PRIVATE_INFORMATION);
            try
            {
                LSA_UNICODE_STRING key = ToLsaString(keyName);
                IntPtr data = IntPtr.Zero;
                try
                {
                    Check(LsaRetrievePrivateData(policy, ref key, out data));
                    LSA_UNICODE_STRING value = (LSA_UNICODE_STRING)Marshal.PtrToStructure(data, typeof(LSA_UNICODE_STRING));
                    return Marshal.PtrToStringUni(value.Buffer, value.Length / 2);
                }
                finally
                {
                    Marshal.FreeHGlobal(key.Buffer);
                    if (data != IntPtr.Zero)
                        LsaFreeMemory(data);
                }
            }
            finally
            {
                LsaClose(policy);
            }
        }

        private static IntPtr OpenPolicy(int access)
        {
            LSA_OBJECT_ATTRIBUTES attributes = new LSA_OBJECT_ATTRIBUTES();
            attributes.Length = Marshal.SizeOf(typeof(LSA_OBJECT_ATTRIBUTES));
            IntPtr policy;
            Check(LsaOpenPolicy(IntPtr.Zero, ref attributes, access, out policy));
            return policy;
        }

        private static void Check(uint status)
        {
            if (status != 0)
                throw new Win32Exception(LsaNtStatusToWinError(status));
        }

        private static LSA_UNICODE_STRING ToLsaString(string value)
        {
            LSA_UNICODE_STRING result = new LSA_UNICODE_STRING();
            result.Buffer = Marshal.StringToHGlobalUni(value);
            result.Length = (ushort)(value.Length * 2);
            result.MaximumLength = (ushort)(value.Length * 2 + 2);
            return result;
        }

        private const int POLICY_CREATE_SECRET = 0x20;
        private const int POLICY_GET_PRIVATE_INFORMATION = 0x4;

        [StructLayout(LayoutKind.Sequential)]
        private struct LSA_UNICODE_STRING
        {
            public ushort Length;
            public ushort MaximumLength;
            public IntPtr Buffer;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct LSA_OBJECT_ATTRIBUTES
        {
            public int Length;
            public IntPtr RootDirectory;
            public IntPtr ObjectName;
            public int Attributes;
            public IntPtr SecurityDescriptor;
            public IntPtr SecurityQualityOfService;
        }

        [DllImport("advapi32.dll")]
        private static extern uint LsaOpenPolicy(IntPtr systemName, ref LSA_OBJECT_ATTRIBUTES attributes, int access, out IntPtr policy);

        [DllImport("advapi32.dll")]
        private static extern uint LsaStorePrivateData(IntPtr policy, ref LSA_UNICODE_STRING key, ref LSA_UNICODE_STRING data);

        [DllImport("advapi32.dll")]
        private static extern uint LsaRetrievePrivateData(IntPtr policy, ref LSA_UNICODE_STRING key, out IntPtr data);

        [DllImport("advapi32.dll")]
        private static extern uint LsaFreeMemory(IntPtr buffer);

        [DllImport("advapi32.dll")]
        private static extern uint LsaClose(IntPtr policy);

        [DllImport("advapi32.dll")]
        private static extern int LsaNtStatusToWinError(uint status);
    }
}
