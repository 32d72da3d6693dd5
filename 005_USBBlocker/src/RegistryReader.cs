/*
 * Reads string registry values through advapi32 calls rather than Microsoft.Win32.Registry, asking
 * for the 64-bit registry view.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

public static class RegistryReader
{
    #region Methods

    [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Auto)]
    public static extern int RegOpenKeyEx(UIntPtr hKey, string subKey, int ulOptions, int samDesired, out UIntPtr hkResult);

    [DllImport("advapi32.dll", EntryPoint = "RegQueryValueExW", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    private static extern int RegQueryValueEx(UIntPtr hKey, string lpValueName, IntPtr lpReserved, out uint lpType, StringBuilder lpData, ref uint lpcbData);

    [DllImport("advapi32.dll", EntryPoint = "RegCloseKey", SetLastError = true)]
    private static extern int RegCloseKey(UIntPtr hKey);

    #endregion
    //----

    #region Fields

    public static UIntPtr HKeyLocalMachine = new UIntPtr(0x80000002u);
    /// <summary>
    /// Predefined root handles passed as the root argument of ReadRegistryString.
    /// </summary>
    public static UIntPtr HKeyCurrentUser = new UIntPtr(0x80000001u);

    #endregion
    //----

    #region Methods

    public static string ReadRegistryString(UIntPtr root, string subKey, string keyName)
    {
        const int KEY_READ = 0x20019;
        // Combined with KEY_READ, this makes a 32-bit process read the 64-bit view instead of the
        // redirected one.
        const int KEY_WOW64_64KEY = 0x0100;

        var result = string.Empty;

        UIntPtr key;
        // Any nonzero return means failure, and the method then returns an empty string, so a
        // missing key, a missing value and an empty value all look alike.
        if (RegOpenKeyEx(root, subKey, 0, KEY_READ | KEY_WOW64_64KEY, out key) == 0)
        {
            var sizeOfKeyValue = (uint)1024;
            var valueBuffer = new StringBuilder(1024);

            if (RegQueryValueEx(key, keyName, IntPtr.Zero, out _, valueBuffer, ref sizeOfKeyValue) == 0)
            {
                result = valueBuffer.ToString();
            }

            // Closed only on the path where the open succeeded.
            RegCloseKey(key);
        }

        return result;
    }

    #endregion
}
