/*
 * Waits on the calling thread, with no exit, for WMI volume-arrival events. On each arrival it
 * ejects every logical disk whose DeviceID begins with one of the stored prefixes. The prefix list
 * is static state swapped through SetPrefixes and starts empty, so arrivals eject nothing until
 * prefixes are set.
 */
using System;
using System.ServiceProcess;
using System.Security.Permissions;
using System.Threading;
using System.Management;
using System.Collections.Generic;

using AuditEvents;

internal static class DeviceArrivalWatcher
{
    static ManagementEventWatcher watcher;
    /// <summary>
    /// Case-insensitive DeviceID prefixes that DoSomething matches; SetPrefixes stores the caller's
    /// list reference itself.
    /// </summary>
    static List<string> listOfUserDeviceNames;

    static DeviceArrivalWatcher()
    {
        watcher = new ManagementEventWatcher();
        SetPrefixes(new List<string>());
    }

    static public List<string> GetPrefixes()
    {
        return listOfUserDeviceNames;
    }

    static public void SetPrefixes(List<string> _device_names)
    {
        listOfUserDeviceNames = _device_names;
    }

    static public void WatchDeviceEvents()
    {
        WqlEventQuery query = new WqlEventQuery();
        query.EventClassName = "Win32_VolumeChangeEvent";
        // EventType 2 of Win32_VolumeChangeEvent is a device arrival, and WithinInterval sets a
        // one-second WQL polling interval.
        query.Condition = "EventType = 2";
        query.WithinInterval = new TimeSpan(0, 0, 1);
        watcher.Query = query;

        // WaitForNextEvent throws ManagementException after 30 seconds with no event, and the
        // catch below just waits again.
        watcher.Options.Timeout = new TimeSpan(0,0,30);
        ManagementBaseObject InsertedDrive = null;
        while (true)
        {
            try
            {
                InsertedDrive = watcher.WaitForNextEvent();
                DoSomething(InsertedDrive);
            }
            catch (ManagementException)
            {
                continue;
            }
            catch (Exception)
            {
                //в случае других ошибок не замираем,
                //продолжаем работу
                continue;
            }
        }
    }

    /// <summary>
    /// The event object goes unused: each call rescans all Win32_LogicalDisk instances once per
    /// prefix, so a disk matching two prefixes gets Eject invoked twice.
    /// </summary>
    static private void DoSomething(ManagementBaseObject drive)
    {
        ManagementClass mc =
            new ManagementClass("Win32_LogicalDisk");

        foreach (string currentDeviceName in GetPrefixes())
        {
            foreach (ManagementObject drv in mc.GetInstances())
            {
                // For example, a prefix "e" matches DeviceID "E:" because the comparison ignores
                // case.
                if (((string)drv.Properties["DeviceID"].Value).StartsWith(currentDeviceName, StringComparison.InvariantCultureIgnoreCase))
                {
                    drv.InvokeMethod("Eject", new object[] { });
                    Console.WriteLine("Инициализирован выброс носителя: " + string.Format("{0}", drv.Properties["DeviceID"]) + ".");
                }
           }
        }
    }
}
