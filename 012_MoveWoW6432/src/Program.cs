/*
 * Copies one registry key's values and access rules from the HKLM Wow6432Node branch to the
 * matching key directly under HKLM\Software. It runs only when a second argument is given. All
 * value names, data and kinds are read into parallel arrays and the source is closed. The current
 * user is then made owner in the copied descriptor. The target key is created with that
 * descriptor, the values are written, and the descriptor is applied again.
 */
using System.IO;
using Microsoft.Win32;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;

namespace MoveWoW6432
{
    class Program
    {
        /// <summary>
        /// Path.Combine joins this root and the key name with a backslash, e.g. "MyApp" gives
        /// "Software\Wow6432Node\MyApp".
        /// </summary>
        static string WOW6432Node = @"Software\Wow6432Node";
        static string Node64 = @"Software";

        static string ASPNET_SETREG = @"ASPNET_SETREG";

        static void Main(string[] args)
        {
            // At least one argument is required, because args[0] is read unconditionally as the
            // key name under both roots.
            string regKeyName = args[0];
            string pathEncoded = string.Empty;
            if (args.Length > 1)
            {
                pathEncoded = args[1];
            }

            // The copy proceeds only when the second argument is present and non-empty; its
            // content is not otherwise used.
            if (!string.IsNullOrEmpty(pathEncoded))
            {
                string regKeyPath = Path.Combine(WOW6432Node, regKeyName);
                RegistrySecurity rs;
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(regKeyPath);
                if (rk != null)
                {
                    rs = rk.GetAccessControl();
                    var valueNames = rk.GetValueNames();
                    object[] rvalues = new object[valueNames.Length];
                    RegistryValueKind[] rkinds = new RegistryValueKind[valueNames.Length];
                    for (int i = 0; i < valueNames.Length; i++)
                    {
                        // DoNotExpandEnvironmentNames keeps expandable strings literal, so writing
                        // them back with the kind from GetValueKind preserves them.
                        rvalues[i] = rk.GetValue(valueNames[i], null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                        rkinds[i] = rk.GetValueKind(valueNames[i]);
                    }
                    rk.Close();
                    IdentityReference ir = new NTAccount(WindowsIdentity.GetCurrent().Name);
                    rs.SetOwner(ir);

                    // CreateSubKey also opens an existing key, in which case values with the same
                    // names are overwritten.
                    RegistryKey rkw6432 = Registry.LocalMachine.CreateSubKey(Path.Combine(Node64, regKeyName), RegistryKeyPermissionCheck.ReadWriteSubTree, rs);
                    if (rkw6432 != null)
                    {
                        for (int i = 0; i < valueNames.Length; i++)
                        {
                            rkw6432.SetValue(valueNames[i], rvalues[i], rkinds[i]);
                        }
                        // The copied descriptor, with the new owner, is applied explicitly after
                        // all values are written.
                        rkw6432.SetAccessControl(rs);
                        rkw6432.Close();
                    }
                    else
                    {
                        MessageBox.Show("Failed To Copy Registry Keys.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            else
            {
                MessageBox.Show("Failed To Find Registry Key.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
