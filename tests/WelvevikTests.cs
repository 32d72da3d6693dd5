using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
  /// <summary>022, the power saver's admin tool, started as its README start command does.</summary>
  public class WelvevikTests
  {
    static readonly string Tool = Path.Combine(Programs.Output, "022_WELVEVIK.exe");
    // The product's key under HKLM, as the tool names it.
    static readonly string ProductKey = (string)Assembly.LoadFrom(Tool).GetType("WELVEVIK.Program").GetField("sRootRegKey").GetValue(null);

    static object DisableProduct()
    {
      using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProductKey))
        return key == null ? null : key.GetValue("DisableProduct");
    }

    [Fact]
    public void The_switches_set_DisableProduct_in_the_products_key_and_make_no_key()
    {
      Registry.LocalMachine.DeleteSubKeyTree(ProductKey, false);
      Assert.Equal(0, Programs.Run(Tool, "/ENABLEPRODUCT"));
      Assert.Null(Registry.LocalMachine.OpenSubKey(ProductKey));

      Registry.LocalMachine.CreateSubKey(ProductKey).Close();
      Assert.Equal(0, Programs.Run(Tool, "/DISABLEPRODUCT"));
      Assert.Equal(1, DisableProduct());
      Assert.Equal(0, Programs.Run(Tool, "/ENABLEPRODUCT"));
      Assert.Equal(0, DisableProduct());
      using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProductKey))
        Assert.Equal(RegistryValueKind.DWord, key.GetValueKind("DisableProduct"));
    }
  }
}
