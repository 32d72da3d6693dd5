/*
 * Treats a machine as registered for a product unless the SID value under its Uninstall registry
 * entry lists this machine's hashed name.
 */
using System;
using System.Management;
using Microsoft.Win32;
using TelraLia;


public sealed class LicenseValidator
{
    /// <summary>
    /// Returns false when uninstalling, when the SID value is absent, when a matching entry is
    /// found, or on any exception; it returns true only otherwise.
    /// </summary>
    public static bool IsMachineRegistered(bool isMachineUninstall, AgentProduct product)
    {
        try
        {
            do
            {
                if (isMachineUninstall)
                    return false;
                string aname = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + product.sRootRegKey;
                Object RegValues = Registry.GetValue(aname, @"SID", null);
                if (RegValues == null)
                    return false;
                string mn = System.Environment.MachineName.ToLower().GetHashCode().ToString();
                // Entries are compared with the hashed lowercase machine name, not the raw name;
                // triple backslashes are removed before splitting on ';'.
                string[] ts = RegValues.ToString().Replace(@"\\\", string.Empty).Split(';');
                foreach (string s in ts)
                    if (s == mn)
                        return false;
            }
            while (false);

            return true;
        }
        catch (Exception e)
        {
            System.Diagnostics.Trace.WriteLine(e);
        }

        return false;
    }

}
