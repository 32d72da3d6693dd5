using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
  /// <summary>Runs a built program of the suite under Mono, as its README start command does.</summary>
  static class Programs
  {
    public static string Output = Path.GetDirectoryName(typeof(Programs).Assembly.Location);

    public static string NewFolder()
    {
      string folder = Path.Combine(Path.GetTempPath(), "suite-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(folder);
      return folder;
    }

    /// <summary>Runs exe with arguments; the SC stand-in is on PATH and backslash paths map to folders.</summary>
    public static int Run(string exe, string arguments)
    {
      string path = NewFolder();
      File.Copy(Path.Combine(Output, "SC.exe"), Path.Combine(path, "SC"));
      Process.Start("chmod", "+x " + Path.Combine(path, "SC")).WaitForExit();
      ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments);
      start.UseShellExecute = false;
      start.EnvironmentVariables["MONO_IOMAP"] = "all";
      start.EnvironmentVariables["PATH"] = path + ":" + Environment.GetEnvironmentVariable("PATH");
      using (Process process = Process.Start(start))
      {
        process.WaitForExit();
        return process.ExitCode;
      }
    }
  }
}
