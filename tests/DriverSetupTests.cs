using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
  [Collection("Driver installs")]
  public class DriverSetupTests
  {
    // Beside the exe, as the installer expects its package.
    internal static string Package(string name)
    {
      string folder = Programs.NewFolder();
      File.Copy(Path.Combine(Programs.Output, "009_DriverSetup.exe"), Path.Combine(folder, "009_DriverSetup.exe"));
      foreach (string extension in new[] { ".inf", ".cat", ".sys" })
        File.WriteAllText(Path.Combine(folder, name + extension), name + extension);
      // Mono's system folder is empty, so the drivers folder of the code's path is /drivers.
      Directory.CreateDirectory("/drivers");
      return Path.Combine(folder, "009_DriverSetup.exe");
    }

    [Fact]
    public void Install_copies_the_driver_and_registers_the_service_and_its_instance()
    {
      string exe = Package("nwxfscr");
      Assert.Equal(0, Programs.Run(exe, "/i nwxfscr"));

      Assert.Equal("nwxfscr.sys", File.ReadAllText("/drivers/nwxfscr.sys"));
      using (RegistryKey service = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\nwxfscr"))
      {
        Assert.Equal(@"system32\DRIVERS\nwxfscr.sys", service.GetValue("ImagePath"));
        Assert.Equal(2, service.GetValue("Type"));
        Assert.Equal(new[] { "FltMgr" }, service.GetValue("DependOnService"));
        Assert.Equal("0.0.0.0", service.GetValue("DriverVersion"));
        using (RegistryKey instances = service.OpenSubKey("Instances"))
        {
          Assert.Equal("nwxfscr Instance", instances.GetValue("DefaultInstance"));
          Assert.Equal("265002", instances.OpenSubKey("nwxfscr Instance").GetValue("Altitude"));
        }
      }
      Assert.Contains("Install/Uninstall succesfully finished", File.ReadAllText(Path.Combine(Path.GetDirectoryName(exe), "DriverSetup.log")));
    }

    [Fact]
    public void Uninstall_deletes_the_service_and_the_driver()
    {
      string exe = Package("nwxub");
      Assert.Equal(0, Programs.Run(exe, "/i nwxub"));
      Assert.True(File.Exists("/drivers/nwxub.sys"));

      Assert.Equal(0, Programs.Run(exe, "/U nwxub"));

      Assert.False(File.Exists("/drivers/nwxub.sys"));
      Assert.Null(Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\nwxub"));
    }

    [Fact]
    public void Bad_arguments_and_a_missing_package_file_give_their_exit_codes()
    {
      string exe = Package("nwxubpr");
      Assert.Equal(1, Programs.Run(exe, "/i"));
      Assert.Equal(2, Programs.Run(exe, "/x nwxubpr"));
      File.Delete(Path.Combine(Path.GetDirectoryName(exe), "nwxubpr.cat"));
      Assert.Equal(4, Programs.Run(exe, "/i nwxubpr"));
      Assert.False(File.Exists("/drivers/nwxubpr.sys"));
    }
  }
}
