using System.IO;
using System.Linq;
using System.Text;
using ConfiguratorUBStyle;
using Microsoft.Win32;
using PrivaLio.GPO;
using PrivaLio.NetWork;
using Xunit;

namespace Tests
{
  /// <summary>The group policy's settings file (Registry.pol) and what the settings step puts in it.</summary>
  public class PolicyFileTests
  {
    const string PolicyKey = @"Software\Policies\Tests";

    static PolValue Value(string name, KeyType type)
    {
      return new PolValue { m_Key = PolicyKey, m_Value = name, m_KeyType = type };
    }

    // One record as the format has it: [key;value;type;size;data], brackets and separators UTF-16LE.
    static byte[] Record(string name, uint type, byte[] data)
    {
      MemoryStream bytes = new MemoryStream();
      BinaryWriter writer = new BinaryWriter(bytes, Encoding.Unicode);
      writer.Write(("[" + PolicyKey + "\0;" + name + "\0;").ToCharArray());
      writer.Write(type);
      writer.Write(';');
      writer.Write((uint)data.Length);
      writer.Write(';');
      writer.Write(data);
      writer.Write(']');
      return bytes.ToArray();
    }

    [Fact]
    public void Values_are_written_in_the_registry_policy_format_and_read_back()
    {
      string file = Path.Combine(Programs.NewFolder(), @"Machine\Registry.pol");
      PolFileManager writer = new PolFileManager();
      writer.OpenPolFile(file, PolType.Machine);
      PolValue text = Value("Caption", KeyType.REG_SZ);
      text.SetDataAsString("on");
      PolValue number = Value("Level", KeyType.REG_DWORD);
      number.SetDataAsDWORD(3);
      writer.Set(text, PolType.Machine);
      writer.Set(number, PolType.Machine);
      writer.SavePolFile(PolType.Machine);

      byte[] expected = new byte[] { 0x50, 0x52, 0x65, 0x67, 1, 0, 0, 0 }
        .Concat(Record("Caption", 1, Encoding.Unicode.GetBytes("on\0")))
        .Concat(Record("Level", 4, new byte[] { 3, 0, 0, 0 })).ToArray();
      Assert.Equal(expected, File.ReadAllBytes(file));

      PolFileManager reader = new PolFileManager();
      reader.OpenPolFile(file, PolType.egMachine);
      Assert.Equal("on", reader.Get(PolicyKey.ToUpper() + @"\caption", PolType.Machine).GetDataAsString());
      Assert.Equal(3UL, reader.Get(PolicyKey + @"\Level", PolType.Machine).GetDataAsDWORD());
      Assert.Equal(2, reader.GetLike(@"Software\Policies", PolType.Machine).Count);
      Assert.Empty(reader.GetLike(@"Software\Polic", PolType.Machine));
      reader.Remove(PolicyKey + @"\Caption", PolType.Machine);
      Assert.Null(reader.Get(PolicyKey + @"\Caption", PolType.Machine));

      File.WriteAllText(file, "[General]");
      Assert.Throws<InvalidDataException>(() => reader.OpenPolFile(file, PolType.Machine));
    }

    [Fact]
    public void Product_settings_go_into_the_policy_and_the_express_version_keeps_only_the_forced_ones()
    {
      const string productKey = @"Software\Tests\PolicyProduct";
      using (RegistryKey key = Registry.LocalMachine.CreateSubKey(productKey))
      {
        key.SetValue("Caption", "Hello");
        key.SetValue("Timeout", 30);
      }
      ConfInit.sRootRegKey = productKey;
      ConfInit.sAgentRegKey = PolicyKey;
      ConfInit.m_bFullVersion = false;
      PolFileManager policy = new PolFileManager();
      policy.OpenPolFile(Path.Combine(Programs.NewFolder(), "Registry.pol"), PolType.Machine);
      PolValue stale = Value("Timeout", KeyType.REG_SZ);
      stale.SetDataAsString("10");
      policy.Set(stale, PolType.Machine);

      Assert.True(GPOConfigurator.SetCommonSetting(policy, PolType.Machine, "Caption", "Caption"));
      Assert.False(GPOConfigurator.SetCommonSetting(policy, PolType.Machine, "Caption", "Caption"));
      Assert.True(GPOConfigurator.SetCommonSetting(policy, PolType.Machine, "Timeout", "Timeout", false));
      Assert.Equal("Hello", policy.Get(PolicyKey + @"\Caption", PolType.Machine).GetDataAsString());
      Assert.Null(policy.Get(PolicyKey + @"\Timeout", PolType.Machine));

      ConfInit.m_bFullVersion = true;
      Assert.True(GPOConfigurator.SetCommonSetting(policy, PolType.Machine, "Timeout", "Timeout", false));
      Assert.Equal("30", policy.Get(PolicyKey + @"\Timeout", PolType.Machine).GetDataAsString());
      Assert.True(GPOConfigurator.RemoveSettingPolFile(policy, PolType.Machine, "Caption"));
      Assert.False(GPOConfigurator.RemoveSettingPolFile(policy, PolType.Machine, "Caption"));
    }

    [Fact]
    public void Excluded_computers_match_in_each_name_form()
    {
      string[] computers = { "pc1.corp.test", "PC2", "pc3.corp.test" };

      Assert.Equal(new[] { "pc3.corp.test" }, DomainComputers.FilterComputers(computers, new[] { @"CORP\PC1$", "pc2.corp.test" }));
      Assert.Equal(new[] { "pc1", "PC2", "pc3" }, DomainComputers.RemoveDomainSuffixes(computers));
    }
  }
}
