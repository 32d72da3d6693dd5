using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
  public class MonitoringServiceTests
  {
    // The start (under mono-service, as the README runs it) opens the database and creates the
    // state checker, whose state-file path is a hidden string: the service stops there, and says so.
    [Fact]
    public void StartStopsAtTheCheckersHiddenStatePath()
    {
      string temp = Programs.NewFolder();
      ProcessStartInfo start = new ProcessStartInfo("mono-service",
        "--no-daemon -l:" + temp + "/015.lock " + Path.Combine(Programs.Output, "015_part.exe"));
      start.UseShellExecute = false;
      start.EnvironmentVariables["TMPDIR"] = temp;
      using (Process service = Process.Start(start))
      {
        Assert.True(service.WaitForExit(60000));
        Assert.Equal(1, service.ExitCode);
      }
      string log = File.ReadAllText(Path.Combine(temp, "015_part.log"));
      Assert.Contains("The service can't start", log);
      Assert.Contains("Hidden string -1224109676", log);
    }
  }
}
