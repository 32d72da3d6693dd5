using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Text;

/// <summary>
/// Name and image path of the process an event names, cached by process id (ProcessesCacheSize,
/// ProcessesCacheUpdateInterval). LookUp reads the process while it still runs.
/// </summary>
internal static class UserLookup
{
    static readonly Dictionary<int, string[]> cache = new Dictionary<int, string[]>();
    static DateTime filled = DateTime.UtcNow;

    internal static void LookUp(int processId)
    {
        lock (cache)
        {
            Utilities.Expire(cache, ref filled, ConfigValidator.Current.ProcessesCacheSize, ConfigValidator.Current.ProcessesCacheUpdateInterval);
            if (cache.ContainsKey(processId))
                return;
            string name = string.Empty, path = string.Empty;
            try
            {
                using (Process process = Process.GetProcessById(processId))
                {
                    name = process.ProcessName;     // kept when the image cannot be read
                    path = process.MainModule.FileName;
                    name = Path.GetFileName(path);
                }
            }
            catch (Exception)
            {
            }
            cache[processId] = new[] { name, path };
        }
    }

    /// <summary>The process's file name, e.g. "notepad.exe".</summary>
    internal static string GetFileName(int processId)
    {
        return Get(processId, 0);
    }

    /// <summary>The process's image path.</summary>
    internal static string GetImagePath(int processId)
    {
        return Get(processId, 1);
    }

    static string Get(int processId, int index)
    {
        string[] found;
        lock (cache)
            return cache.TryGetValue(processId, out found) ? found[index] : string.Empty;
    }
}

/// <summary>
/// The user of an event, from the SID string the driver sends: the SID, and the account name
/// ("DOMAIN\user") cached by SID (UsersCacheSize, UsersCacheUpdateInterval).
/// </summary>
internal static class PathResolver
{
    static readonly Dictionary<string, string> cache = new Dictionary<string, string>();
    static DateTime filled = DateTime.UtcNow;

    /// <summary>Resolves the account name ahead, when names are resolved.</summary>
    internal static void PrefetchAccountName(string sid)
    {
        if (FeatureFlags.ResolveUserNames())
            GetAccountName(sid);
    }

    /// <summary>The account name, or empty when the SID has none.</summary>
    internal static string GetAccountName(string sid)
    {
        SecurityIdentifier identifier = ParseSid(sid);
        if (identifier == null)
            return string.Empty;
        lock (cache)
        {
            Utilities.Expire(cache, ref filled, ConfigValidator.Current.UsersCacheSize, ConfigValidator.Current.UsersCacheUpdateInterval);
            string name;
            if (!cache.TryGetValue(identifier.Value, out name))
            {
                try
                {
                    name = identifier.Translate(typeof(NTAccount)).Value;
                }
                catch (Exception)
                {
                    name = string.Empty;
                }
                cache[identifier.Value] = name;
            }
            return name;
        }
    }

    internal static SecurityIdentifier ParseSid(string sid)
    {
        try
        {
            return string.IsNullOrEmpty(sid) ? null : new SecurityIdentifier(sid);
        }
        catch (ArgumentException)
        {
            return null;
        }
    }
}

internal static class ProcessInfo
{
    /// <summary>The computer the events happen on, for the records' "p:" field.</summary>
    internal static string GetMachineName()
    {
        return Environment.MachineName;
    }
}

/// <summary>
/// Turns a device prefix such as "\Device\HarddiskVolume2" into its drive letter, from a map of
/// the drives refreshed every VolumesCacheUpdateInterval seconds.
/// </summary>
internal static class PathSplitter
{
    static readonly Dictionary<string, string> drives = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    static DateTime filled = DateTime.UtcNow;

    /// <summary>Returns an empty string and the drive ("C:"), or why there is none.</summary>
    internal static string ConvertDevicePrefix(out string converted, string devicePrefix)
    {
        converted = null;
        try
        {
            lock (drives)
            {
                Utilities.Expire(drives, ref filled, 0, ConfigValidator.Current.VolumesCacheUpdateInterval);
                if (drives.Count == 0)
                {
                    foreach (string drive in Environment.GetLogicalDrives())
                    {
                        StringBuilder device = new StringBuilder(1024);
                        if (NativeFilterApi.QueryDosDevice(drive.TrimEnd('\\'), device, device.Capacity) != 0)
                            drives[device.ToString()] = drive.TrimEnd('\\');
                    }
                }
                if (!drives.TryGetValue(devicePrefix.TrimEnd('\\'), out converted))
                    return "no drive for the device " + devicePrefix;
            }
            return string.Empty;
        }
        catch (Exception e)
        {
            return e.Message;
        }
    }
}
