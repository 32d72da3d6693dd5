/*
 * Installs or removes a file-system driver service that depends on FltMgr. The program takes two
 * command-line arguments: /i or /u, and the driver's base name. Main checks the arguments and that
 * name.inf, name.cat and name.sys sit beside the executable. On install it copies the .sys into
 * the system drivers folder, registers the service through the SC tool and writes instance,
 * altitude and version values under the Services registry key. On uninstall it stops a running
 * service, deletes it through SC and removes the copied .sys. Progress is appended to
 * DriverSetup.log, and NativeMethods declares DIFxAPI and SetupAPI imports with a callback that
 * routes DIFxAPI messages into the same log.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Reflection;
using System.ServiceProcess;

namespace DriverSetup
{
  //------------------------------------------------
  class Program
  {
    /// <summary>
    /// Folder of the running executable, computed once by the static initializer before Main runs;
    /// both the source driver files and DriverSetup.log are resolved against it.
    /// </summary>
    internal static string CurrentFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

    //------------------------------------------------
    static int Main(string[] Arguments)
    {
      // Allocate pointers to send them as null to DIFxAPI
      IntPtr InstallerInfo = Marshal.AllocHGlobal(sizeof(int));
      IntPtr NeedReboot = Marshal.AllocHGlobal(sizeof(int));
      // Base value that is adjusted per driver name further down and stored as the instance's
      // Altitude.
      int Port = 265000;

      // Writes a timestamped line followed by blank lines, so that each run stands apart in the
      // appended log.
      WriteLog("\r\n\r\n\r\n");

      try
      {
        System.Version Ver = Assembly.GetExecutingAssembly().GetName().Version;
        string ServiceVersion = Ver.ToString();
        // Trace output goes to configured trace listeners, not to DriverSetup.log.
        Trace.WriteLine("Current version: " + ServiceVersion);

        WriteLog("Installation started.");
        WriteLog("Arguments:");
        foreach (string str in Arguments)
        {
          WriteLog("   " + str);
        }
        if (Arguments.Length != 2)
        {
          WriteLog("Error: Wrong parameters.");
          WriteLog("Installation Finished.");
          Marshal.FreeHGlobal(InstallerInfo);
          Marshal.FreeHGlobal(NeedReboot);
          return 1;
        }

        bool Install;

        // The comparison is case-insensitive after trimming, so " /I " also selects install.
        if (string.Compare(Arguments[0].Trim(), "/i", true) == 0)
        {
          Install = true;
        }
        else
        {
          if (string.Compare(Arguments[0].Trim(), "/u", true) == 0)
          {
            Install = false;
          }
          else
          {
            WriteLog("Error: Unknown command.");
            WriteLog("Installation Finished.");
            Marshal.FreeHGlobal(InstallerInfo);
            Marshal.FreeHGlobal(NeedReboot);
            return 2;
          }
        }

        // The INF file to install.
        string SourceINFfilename = CurrentFilePath + "\\" + Arguments[1] + ".inf";
        string SourceCATfilename = CurrentFilePath + "\\" + Arguments[1] + ".cat";
        string SourceSYSfilename = CurrentFilePath + "\\" + Arguments[1] + ".sys";

        WriteLog("Required files:");
        WriteLog("   " + SourceINFfilename);
        WriteLog("   " + SourceCATfilename);
        WriteLog("   " + SourceSYSfilename);

        // All three files must exist for both install and uninstall, even though only the .sys is
        // ever copied and the other two are only checked.
        if (!File.Exists(SourceINFfilename))
        {
          WriteLog("Error: File '" + SourceINFfilename + "'does not exist");
          WriteLog("Installation Finished.");
          Marshal.FreeHGlobal(InstallerInfo);
          Marshal.FreeHGlobal(NeedReboot);
          return 3;
        }
        if (!File.Exists(SourceCATfilename))
        {
          WriteLog("Error: File '" + SourceCATfilename + "'does not exist");
          WriteLog("Installation Finished.");
          Marshal.FreeHGlobal(InstallerInfo);
          Marshal.FreeHGlobal(NeedReboot);
          return 4;
        }
        if (!File.Exists(SourceSYSfilename))
        {
          WriteLog("Error: File '" + SourceSYSfilename + "'does not exist");
          WriteLog("Installation Finished.");
          Marshal.FreeHGlobal(InstallerInfo);
          Marshal.FreeHGlobal(NeedReboot);
          return 5;
        }

        // Stopping is best effort: any failure is logged and uninstall still goes on to delete the
        // service and file.
        if (!Install)
        {
          // Stop service
          try
          {
            ServiceController sc = new ServiceController(Arguments[1]);

            switch (sc.Status)
            {
              case ServiceControllerStatus.Stopped:
                WriteLog("Service is stopped");
              break;

              case ServiceControllerStatus.Running:
                WriteLog("Service is running");
                try
                {
                  WriteLog("Stopping service");
                  // Stop only sends the request and does not wait for the Stopped state before the
                  // service is deleted below.
                  sc.Stop();
                  WriteLog("Service stopped");
                }
                catch (Exception ex)
                {
                  WriteLog("Cannot stop service: " + ex.ToString());
                }
              break;

              // Pending or paused states are only logged, and no stop is attempted for them.
              default:
                WriteLog("Bad service status");
              break;
            }

            sc.Dispose();
          }
          catch (Exception e)
          {
            WriteLog("Error: Unhandled exception: " + e.ToString());
          }
        }

        WriteLog("Installation started.");
        // Combine both FolderPath's to get the DestinationFilePath
        string DestinationFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\drivers";
        string DestinationFilePath = DestinationFolderPath + "\\" + Arguments[1] + ".sys";

        WriteLog("Target files:");
        WriteLog("   " + DestinationFilePath);

        if (Install)
        {
          WriteLog("Copying files...");
          // Overwrite is allowed, so reinstalling replaces an existing .sys of the same name.
          File.Copy(SourceSYSfilename, DestinationFilePath, true);

          WriteLog("Registering services...");
          Process SCProcess = new Process();

          // For "drv" this runs: create "drv" binPath= "system32\DRIVERS\drv.sys" type= filesys
          // start= demand depend= FltMgr; the space after each "=" is part of SC's syntax.
          string SCParameters =
            "create \"" + Arguments[1] +
            "\" binPath= \"system32\\DRIVERS\\" + Arguments[1] + ".sys\" " +
            "type= filesys start= demand depend= FltMgr";

          // SC is started directly without a shell. Its output is redirected and never read, so
          // nothing it prints reaches the log.
          SCProcess.StartInfo = new ProcessStartInfo("SC", SCParameters);
          SCProcess.StartInfo.UseShellExecute = false;
          SCProcess.StartInfo.CreateNoWindow = true;
          SCProcess.StartInfo.RedirectStandardOutput = true;
          SCProcess.StartInfo.RedirectStandardInput = true;
          SCProcess.StartInfo.RedirectStandardError = true;

          WriteLog("Starting SC " + SCParameters);

          SCProcess.Start();

          Trace.WriteLine("Waiting process. 5 minutes max.");
          // Waits up to 300000 ms, which is five minutes. Success here only means SC exited in
          // time; its exit code is not examined.
          SCProcess.WaitForExit(300000);
          if (!SCProcess.HasExited)
          {
            Trace.WriteLine("SC is not responding. Kiling process");
            SCProcess.Kill();

            Trace.WriteLine("Finished with error.");
            // The .sys has already been copied at this point, but no registry values have been
            // written yet.
            return 7;
          }

          Trace.WriteLine("Process finished.");
          Trace.WriteLine("Writing registry keys...");

          // Create key
          Microsoft.Win32.RegistryKey rk;

          // CreateSubKey opens the key when it already exists, so rerunning install overwrites
          // these values instead of failing.
          rk = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(
            "SYSTEM\\CurrentControlSet\\Services\\" +
            Arguments[1] + "\\Instances");

          string InstanceName = Arguments[1] + " Instance";

          rk.SetValue("DefaultInstance", InstanceName);

          Microsoft.Win32.RegistryKey rk2 = rk.CreateSubKey(InstanceName);

          // The match is exact and case-sensitive. "nwxub" gives 265001, "nwxfscr" gives 265002
          // and "nwxubpr" gives 265003, while any other name, including a different casing, takes
          // the random branch.
          switch (Arguments[1])
          {
            case "nwxub":
              Port++;
            break;

            case "nwxfscr":
              Port += 2;
            break;

            case "nwxubpr":
              Port += 3;
            break;

            default:
              // Next(4, 100) returns 4 through 99, so Altitude falls in 265004..265099 and can
              // differ between installs of the same name.
              Random r1 = new Random(DateTime.Now.Millisecond);
              Port +=r1.Next(4, 100);
            break;
          }

          // Altitude is stored as a string value, while Flags is written from an int and becomes a
          // DWORD.
          rk2.SetValue("Altitude", Port.ToString());
          rk2.SetValue("Flags", 0);

          rk.Close();
          rk2.Close();

          Trace.WriteLine("Writing version.");
          rk = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(
            "SYSTEM\\CurrentControlSet\\Services\\" +
            Arguments[1]);
          rk.SetValue("DriverVersion", ServiceVersion);
          rk.Close();

          Trace.WriteLine("Keys updated. Service registered.");
        }
        else
        {
          WriteLog("Unregistering services...");

          Process SCProcess = new Process();

			  // For "drv" this runs: delete "drv".
			  string SCParameters = "delete \"" + Arguments[1] + "\"";

          SCProcess.StartInfo = new ProcessStartInfo("SC", SCParameters);
          SCProcess.StartInfo.UseShellExecute = false;
          SCProcess.StartInfo.CreateNoWindow = true;
          SCProcess.StartInfo.RedirectStandardOutput = true;
          SCProcess.StartInfo.RedirectStandardInput = true;
          SCProcess.StartInfo.RedirectStandardError = true;

          WriteLog("Starting SC " + SCParameters);
          
			  SCProcess.Start();

          Trace.WriteLine("Waiting process. 5 minutes max.");
          SCProcess.WaitForExit(300000);
          if (!SCProcess.HasExited)
          {
            Trace.WriteLine("SC is not responding. Kiling process");
            SCProcess.Kill();

            Trace.WriteLine("Finished with error.");
            return 8;
          }

          Trace.WriteLine("Process finished. Service registered.");

          WriteLog("Removing files...");
          // Deleting a .sys that is still locked throws, which is caught by the outer handler and
          // ends the run with code 6.
          File.Delete(DestinationFilePath);
        }

        WriteLog("Install/Uninstall succesfully finished");
        WriteLog("Done.");
        WriteLog("Installation Finished.");
      }
      catch (Exception e)
      {
        // Exceptions from file copy, SC startup or registry access all end here with exit code 6.
        WriteLog("Error: Unhandled exception: " + e.ToString());
        WriteLog("Installation Finished.");
        Marshal.FreeHGlobal(InstallerInfo);
        Marshal.FreeHGlobal(NeedReboot);
        return 6;
      }

      // Free out pointers from memory.
      Marshal.FreeHGlobal(InstallerInfo);
      Marshal.FreeHGlobal(NeedReboot);

      return 0;
    }
    //------------------------------------------------

    public static void DIFLogCallbackFunc(NativeMethods.DIFxAPI.DIFXAPI_LOG EventType, int ErrorCode,
      string EventDescription, IntPtr CallbackContext)
    {
      // EventType values outside the four known severities fall through without writing anything.
      switch (EventType)
      {
        case NativeMethods.DIFxAPI.DIFXAPI_LOG.DIFXAPI_SUCCESS:
          WriteLog("DIFxAPI Message (SUCCESS, Code = " + ErrorCode.ToString() + "): " + EventDescription);
        break;

        case NativeMethods.DIFxAPI.DIFXAPI_LOG.DIFXAPI_INFO:
          WriteLog("DIFxAPI Message (INFO, Code = " + ErrorCode.ToString() + "): " + EventDescription);
        break;

        case NativeMethods.DIFxAPI.DIFXAPI_LOG.DIFXAPI_WARNING:
          WriteLog("DIFxAPI Message (WARNING, Code = " + ErrorCode.ToString() + "): " + EventDescription);
        break;

        case NativeMethods.DIFxAPI.DIFXAPI_LOG.DIFXAPI_ERROR:
          WriteLog("DIFxAPI Message (ERROR, Code = " + ErrorCode.ToString() + "): " + EventDescription);
        break;
      }
    }
    //------------------------------------------------
    internal static void WriteLog(string Text)
    {
      // The log lives beside the executable, and AppendAllText creates it on first use.
      string LogFileName = CurrentFilePath + "\\DriverSetup.log";
      // Text is passed as a format argument rather than joined into the format string, so braces
      // in messages print literally.
      string LogMessage = DateTime.Now.ToString() + ": {0}\r\n";

      File.AppendAllText(LogFileName, String.Format(LogMessage, Text));
    }
  }
  //------------------------------------------------

  internal static class NativeMethods
  {
    // ===========================================================================
    internal static class DIFxAPI
    {
      // returned log type
      public enum DIFXAPI_LOG
      {
        /// <summary>
        /// The values run 0 to 3 in declaration order, and the callback switch matches them by
        /// name.
        /// </summary>
        DIFXAPI_SUCCESS = 0,
        DIFXAPI_INFO,
        DIFXAPI_WARNING,
        DIFXAPI_ERROR
      };

      // log callback prototype
      public delegate void DIFLOGCALLBACK(
          DIFXAPI_LOG EventType,
          int ErrorCode,
          [MarshalAs(UnmanagedType.LPWStr)]string EventDescription,
          IntPtr CallbackContext);
    }
    // ===========================================================================
    internal static class DIFxAPI32
    {
      /// <summary>
      /// This class and DIFxAPI64 declare the same three entry points with identical signatures,
      /// bound to the library names DIFx32 and DIFx64.
      /// </summary>
      [DllImport("DIFx32", CharSet = CharSet.Unicode)]
      internal static extern int DriverPackageInstall(
        [MarshalAs(UnmanagedType.LPWStr)]string DriverPackageInfPath,
        int Flags,
        IntPtr pInstallerInfo,
        IntPtr pNeedReboot
      );

      [DllImport("DIFx32", CharSet = CharSet.Unicode)]
      internal static extern int DriverPackageUninstall(
        [MarshalAs(UnmanagedType.LPWStr)]string DriverPackageInfPath,
        int Flags,
        IntPtr pInstallerInfo,
        IntPtr pNeedReboot
      );

      /// <summary>
      /// The delegate passed here is marshalled as a native function pointer; the unmanaged side
      /// holds only that pointer and not the managed delegate.
      /// </summary>
      [DllImport("DIFx32", CharSet = CharSet.Unicode)]
      internal static extern void SetDifxLogCallback([MarshalAs(UnmanagedType.FunctionPtr)]
          DIFxAPI.DIFLOGCALLBACK LogCallback,
          IntPtr CallbackContext
      );
    }
    // ===========================================================================
    internal static class DIFxAPI64
    {
      [DllImport("DIFx64", CharSet = CharSet.Unicode)]
      internal static extern int DriverPackageInstall(
        [MarshalAs(UnmanagedType.LPWStr)]string DriverPackageInfPath,
        int Flags,
        IntPtr pInstallerInfo,
        IntPtr pNeedReboot
      );

      [DllImport("DIFx64", CharSet = CharSet.Unicode)]
      internal static extern int DriverPackageUninstall(
        [MarshalAs(UnmanagedType.LPWStr)]string DriverPackageInfPath,
        int Flags,
        IntPtr pInstallerInfo,
        IntPtr pNeedReboot
      );

      [DllImport("DIFx64", CharSet = CharSet.Unicode)]
      internal static extern void SetDifxLogCallback([MarshalAs(UnmanagedType.FunctionPtr)]
          DIFxAPI.DIFLOGCALLBACK LogCallback,
          IntPtr CallbackContext
      );
    }
    // ===========================================================================

    [DllImport("Setupapi.dll", CharSet = CharSet.Unicode)]
    internal static extern void InstallHinfSectionW(
      IntPtr hwnd,
      IntPtr ModuleHandle,
      [MarshalAs(UnmanagedType.LPWStr)]string CmdLineBuffer,
      int nCmdShow
    );
  }
  // ================================
}
