/*
 * Holds files and a service in place while enabled. FileLocker opens one file per entry of
 * AvailableLanguages, each path formed by appending the entry to a base path beside the executing
 * assembly. It opens them for reading with FileShare.Read, so other processes can still read them
 * but not open them for writing until the lock is released. ServiceWatchdog, when switched on,
 * starts a named service if it is not running and subscribes to the Exited event of the first
 * process with a fixed name, so each exit repeats the check and subscribes to the new process.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;

internal static class FileLocker
{
    #region Fields

    private static readonly string FileFullName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + StringResources.GetString(787191495);
    private static readonly string FileKernelFullName = Environment.GetFolderPath(Environment.SpecialFolder.System) + StringResources.GetString(787191519);
    /// <summary>
    /// Sixteen strings, each appended to FileFullName to form one file path.
    /// </summary>
    private static readonly string[] AvailableLanguages =
    {
        StringResources.GetString(787190063), StringResources.GetString(787190073), StringResources.GetString(787190022),
        StringResources.GetString(787190116), StringResources.GetString(787190095), StringResources.GetString(787190100),
        StringResources.GetString(787190179), StringResources.GetString(787190196), StringResources.GetString(787190164),
        StringResources.GetString(787190266), StringResources.GetString(787190210), StringResources.GetString(787189801),
        StringResources.GetString(787189808), StringResources.GetString(787189783), StringResources.GetString(787189884),
        StringResources.GetString(787189825)
    };

    private static readonly List<FileStream> FsOpenedDriverLocList;
    private static readonly Mutex Lock;
    /// <summary>
    /// Makes repeated lock or unlock calls no-ops; it becomes true even when some files failed to
    /// open, and unlocking closes only the files that did open.
    /// </summary>
    private static bool _bLocked;

    #endregion
    //----

    #region Construction

    static FileLocker()
    {
        FsOpenedDriverLocList = new List<FileStream>();
        Lock = new Mutex();
    }

    #endregion
    //----

    #region Methods

    internal static void SetFileLock(bool bLock)
    {
        // A static mutex keeps concurrent calls from interleaving list changes; it is released at
        // the end on the same thread that acquired it, as Mutex requires.
        var locked = Lock.WaitOne();

        if (bLock && !_bLocked)
        {
            foreach (var language in AvailableLanguages)
            {
                try
                {
                    // A file that fails to open is traced and skipped, and the rest are still
                    // opened.
                    FsOpenedDriverLocList.Add(File.Open(FileFullName + language, FileMode.Open, FileAccess.Read, FileShare.Read));
                }
                catch (Exception exception)
                {
                    Trace.WriteLine(exception.ToString());
                }
            }

            _bLocked = true;
        }

        if (!bLock && _bLocked)
        {
            foreach (var fileStream in FsOpenedDriverLocList)
            {
                try
                {
                    fileStream.Close();
                }
                catch (Exception exception)
                {
                    Trace.WriteLine(exception.ToString());
                }
            }

            // Cleared so a later lock opens fresh streams instead of keeping closed ones.
            FsOpenedDriverLocList.Clear();
            _bLocked = false;
        }

        Lock.ReleaseMutex();
    }

    #endregion
}

internal static class ServiceWatchdog
{
    #region Fields

    /// <summary>
    /// True turns watching on; it is set only by SetDisabled.
    /// </summary>
    private static bool _bWatch;
    /// <summary>
    /// The process whose Exited event is currently subscribed; it keeps its old value when no new
    /// process is found.
    /// </summary>
    private static Process _ifsProcess;

    #endregion
    //----

    #region Methods

    internal static void SetDisabled(bool bWatch)
    {
        Trace.WriteLine(StringResources.GetString(787215255) + bWatch.ToString());

        _bWatch = bWatch;
        // Called directly with null arguments to run the check at once rather than waiting for an
        // exit.
        OnProcessExited(null, null);
    }

    private static void OnProcessExited(object sender, EventArgs e)
    {
        try
        {
            Trace.WriteLine(StringResources.GetString(787215351));

            // Returning here keeps any existing subscription, so later exits still call in and
            // stop at this check.
            if (!_bWatch)
            {
                return;
            }

            Trace.WriteLine(StringResources.GetString(787215316));

            try
            {
                using (var sController = new ServiceController(StringResources.GetString(787215938)))
                {
                    if (sController.Status != ServiceControllerStatus.Running)
                    {
                        Trace.WriteLine(StringResources.GetString(787214901));
                        try
                        {
                            sController.Start();
                        }
                        catch (Exception exception)
                        {
                            Trace.WriteLine(exception.ToString());
                            Thread.Sleep(2000);
                            // One retry after two seconds; if it also throws, the outer catch
                            // traces it and the method goes on to the process subscription.
                            sController.Start();
                        }

                        Trace.WriteLine(StringResources.GetString(787214952));
                    }
                    else
                    {
                        Trace.WriteLine(StringResources.GetString(787214914) + sController.Status.ToString());
                    }
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine(exception.ToString());
            }

            if (_ifsProcess != null)
            {
                Trace.WriteLine(StringResources.GetString(787215034));

                try
                {
                    // Detached from the old Process object before a new one is chosen, so the old
                    // object stops calling this handler.
                    _ifsProcess.Exited -= OnProcessExited;
                }
                catch
                {
                }
            }

            Trace.WriteLine(StringResources.GetString(787215097));

            var processes = Process.GetProcessesByName(StringResources.GetString(787216147));
            if (processes != null && processes.Length != 0)
            {
                // Only the first match is watched; EnableRaisingEvents must be true for Exited to
                // fire.
                _ifsProcess = processes[0];
                _ifsProcess.EnableRaisingEvents = true;
                _ifsProcess.Exited += OnProcessExited;

                Trace.WriteLine(StringResources.GetString(787215058));
            }
            else
            {
                Trace.WriteLine(StringResources.GetString(787217678));
            }
        }
        catch (Exception exception)
        {
            Trace.WriteLine(exception.ToString());
        }
    }

    #endregion
}
