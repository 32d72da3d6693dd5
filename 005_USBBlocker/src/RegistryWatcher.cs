using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

/// <summary>
/// Raises its handlers whenever a registry key or its values change (advapi32
/// RegNotifyChangeKeyValue, waited for on a background thread).
/// </summary>
internal sealed class RegistryWatcher
{
    const int KEY_NOTIFY = 0x10;
    const int REG_NOTIFY_CHANGE_NAME = 0x1;
    const int REG_NOTIFY_CHANGE_LAST_SET = 0x4;

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
    static extern int RegOpenKeyEx(IntPtr hKey, string subKey, int options, int samDesired, out IntPtr result);

    [DllImport("advapi32.dll")]
    static extern int RegNotifyChangeKeyValue(IntPtr hKey, bool watchSubtree, int notifyFilter, IntPtr hEvent, bool asynchronous);

    readonly IntPtr hive;
    readonly string subKey;
    event EventHandler changed;

    public RegistryWatcher(RegistryHive hive, string subKey)
    {
        this.hive = new IntPtr((int)hive);
        this.subKey = subKey;
    }

    public void AddChangedHandler(EventHandler handler)
    {
        changed += handler;
    }

    /// <summary>
    /// Opens the key and starts watching it; throws when the key can't be opened.
    /// </summary>
    public void Start()
    {
        IntPtr key;
        int error = RegOpenKeyEx(hive, subKey, 0, KEY_NOTIFY, out key);
        if (error != 0)
            throw new System.ComponentModel.Win32Exception(error);
        Thread thread = new Thread(() => Watch(key));
        thread.IsBackground = true;
        thread.Start();
    }

    void Watch(IntPtr key)
    {
        using (AutoResetEvent signal = new AutoResetEvent(false))
        {
            while (true)
            {
                int error = RegNotifyChangeKeyValue(key, true, REG_NOTIFY_CHANGE_NAME | REG_NOTIFY_CHANGE_LAST_SET, signal.SafeWaitHandle.DangerousGetHandle(), true);
                if (error != 0)
                {
                    Trace.TraceError("RegistryWatcher " + subKey + ": error " + error);
                    return;
                }
                signal.WaitOne();
                EventHandler handler = changed;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }
    }
}
