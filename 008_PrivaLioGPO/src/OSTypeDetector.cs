/*
 * Reports whether the running Windows is a workstation edition by having the kernel32 GetVersionEx
 * call fill an extended version structure and testing its product-type byte.
 */
using System.Runtime.InteropServices;

namespace PrivaLio.GPO
{
    public static class OSTypeDetector
    {
        #region API
        //API DECLARATIONS

        [StructLayout(LayoutKind.Sequential)]
        private struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            /// <summary>
            /// Marshals the service-pack text as an inline buffer of 128 characters, so the fields
            /// after it keep their native offsets.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }
                
        [DllImport("kernel32.dll")]
        private static extern bool GetVersionEx(
            ref OSVERSIONINFOEX osvi);
        #endregion

        public static bool IsWorkstation()
        {
            OSVERSIONINFOEX osvi = new OSVERSIONINFOEX();
            // GetVersionEx reads this size to tell the extended structure from the basic one, so
            // it must be set before the call.
            osvi.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));

            // The call's result is ignored; if it fails, the product type stays 0 and the method
            // returns false.
            GetVersionEx(ref osvi);

            return osvi.wProductType == 1;
        }
    }
}
