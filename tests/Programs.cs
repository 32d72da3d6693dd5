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

    // A folder holding the SC stand-in under the name Process.Start("SC") looks for; made once.
    static readonly Lazy<string> scFolder = new Lazy<string>(() =>
    {
      string folder = NewFolder();
      File.Copy(Path.Combine(Output, "SC.exe"), Path.Combine(folder, "SC"));
      Process.Start("chmod", "+x " + Path.Combine(folder, "SC")).WaitForExit();
      return folder;
    });

    /// <summary>Runs exe with arguments; the SC stand-in is on PATH and backslash paths map to folders.</summary>
    public static int Run(string exe, string arguments)
    {
      string path = scFolder.Value;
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
