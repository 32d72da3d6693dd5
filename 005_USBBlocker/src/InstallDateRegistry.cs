/*
 * Keeps a timestamp in the LastArchiveUninstall value under an HKLM subkey and uses it as a
 * 24-hour timer. With get false, the first call stores the current time, and later calls call
 * AppUninstaller.Uninstall once that time is more than 24 hours old. With get true, any stored
 * time is reset to the marker "nodevice". Registry failures are only traced, so an unreadable key
 * acts like an unset one.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Diagnostics;
using UBSharedLibrary;

using AuditEvents;

internal sealed class InstallDateRegistry
{
    internal static void EnsureInstallDate(bool get)
    {

        Trace.WriteLine("DefLastArchiveUninstall");
        string LastArchiveUninstall = string.Empty;
        try
        {
            Trace.WriteLine(@"Open CurrentVersion\JalneTo");
            // OpenSubKey returns null when the key is missing, which leaves the value empty.
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(StringResources.GetString(787207882));
            object keyValue;
            if (key != null)
            {
                keyValue = key.GetValue(@"LastArchiveUninstall");
                if (keyValue != null)
                {
                    LastArchiveUninstall = (string)keyValue;
                }
                else
                {
                    Trace.WriteLine("Cant open LastArchiveUninstall");
                }
            }
            else
            {
                Trace.WriteLine("Cant open JalneTo");
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine(ex.ToString());
        }
        Trace.WriteLine("LastArchiveUninstall -- " + LastArchiveUninstall);

        // A missing or empty value becomes "nodevice", the marker meaning no timer is running.
        if (string.IsNullOrEmpty(LastArchiveUninstall))
            LastArchiveUninstall = "nodevice";
        if (get)
        {
            // The registry is written only when a time is stored, so calls made while the marker
            // is present change nothing.
            if (!(LastArchiveUninstall == "nodevice"))
            {
                LastArchiveUninstall = "nodevice";
                Trace.WriteLine("LastArchiveUninstall -- " + LastArchiveUninstall);
                try
                {
                    // CreateSubKey opens the key or creates it, so this write works even when the
                    // earlier read found no key.
                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(StringResources.GetString(787207882));
                    if (key != null)
                    {
                        key.SetValue(@"LastArchiveUninstall", LastArchiveUninstall, Microsoft.Win32.RegistryValueKind.String);
                    }
                    else
                    {
                        Trace.WriteLine("Cant create key");
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                }
            }
        }
        else
        {
            // Starting the timer: the marker is replaced by the current local time and persisted.
            if (LastArchiveUninstall == "nodevice")
            {
                // The time is written here and parsed below using the current culture's format.
                LastArchiveUninstall = DateTime.Now.ToString();
                Trace.WriteLine("LastArchiveUninstall -- " + LastArchiveUninstall);
                try
                {
                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(StringResources.GetString(787207882));
                    if (key != null)
                    {
                        key.SetValue(@"LastArchiveUninstall", LastArchiveUninstall, Microsoft.Win32.RegistryValueKind.String);
                    }
                    else {
                        Trace.WriteLine("Cant create key");
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                }
            }
            else{
                DateTime _getLastUninstall;
                try
                {
                    // An unparsable value becomes DateTime.MinValue, which is earlier than any
                    // cutoff and so leads straight to the uninstall.
                    if (!DateTime.TryParse(LastArchiveUninstall, out _getLastUninstall))
                    {
                        _getLastUninstall = DateTime.MinValue;
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                    _getLastUninstall = DateTime.MinValue;
                }
                // The logged value is the cutoff, now minus 24 hours, not the current time.
                Trace.WriteLine("Current Date and time - " + DateTime.Now.Subtract(new TimeSpan(24, 0, 0)) );
                
                // Example: with a stored time of 10:00 Monday, a call at 09:00 Tuesday has a
                // cutoff of 09:00 Monday and does nothing, but a call at 11:00 Tuesday triggers
                // the uninstall. The stored value is not cleared here, so every later call repeats
                // it until a get-true call resets it.
                if ( _getLastUninstall.CompareTo(DateTime.Now.Subtract(new TimeSpan(24, 0, 0))) < 0)
                {
                    Trace.WriteLine("Uninstall archive, recheck system");

                    TelraLia.AppUninstaller.Uninstall(StringResources.GetString(787211537));
                }
            }
        }

    }
}
