using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
  public class MoveWoW6432Tests
  {
    [Fact]
    public void A_key_missing_from_Wow6432Node_copies_nothing()
    {
      Assert.Equal(0, Programs.Run(Path.Combine(Programs.Output, "012_MoveWoW6432.exe"), "NoSuchProduct move"));
      Assert.Null(Registry.LocalMachine.OpenSubKey(@"Software\NoSuchProduct"));
    }
  }
}
