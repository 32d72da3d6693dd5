using System;
using System.Diagnostics;
using System.IO;
using System.Resources;
using PrivaLio.GPO;
using Xunit;

namespace Tests
{
  /// <summary>
  /// 019, the GPO setup wizard. Its texts, switches, registry names and the policy file's path are
  /// hidden strings whose resource is absent, so its jobs stop at the first of them; the tests show
  /// where, and check the rules the jobs rest on that run without them.
  /// </summary>
  public class GpoWizardTests : IClassFixture<OwnDomain>
  {
    static readonly string Wizard = Path.Combine(Programs.Output, "019_part.exe");

    [Fact]
    public void The_wizard_stops_at_its_hidden_strings_when_it_starts()
    {
      ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Wizard + "\" loadsubs");
      start.UseShellExecute = false;
      start.RedirectStandardError = true;
      start.EnvironmentVariables["MONO_IOMAP"] = "all";
      using (Process wizard = Process.Start(start))
      {
        string errors = wizard.StandardError.ReadToEnd();
        wizard.WaitForExit();
        Assert.Equal(1, wizard.ExitCode);
        Assert.Contains("System.Resources.MissingManifestResourceException: Hidden string", errors);
      }
    }

    [Fact]
    public void The_policy_settings_step_reaches_the_policy_and_stops_at_the_hidden_file_path()
    {
      GPOManager manager = new GPOManager("Agent policy " + Guid.NewGuid().ToString("N"), "");
      GpoSoftwareDeployer deployer = new GpoSoftwareDeployer(manager);

      MissingManifestResourceException stop = Assert.Throws<MissingManifestResourceException>(() => deployer.RunPolicyUpdate());

      Assert.Equal("Hidden string -1869981364: resource absent.", stop.Message);
    }

    [Fact]
    public void The_list_editor_stops_at_its_hidden_control_names()
    {
      MissingManifestResourceException stop = Assert.Throws<MissingManifestResourceException>(() => new ItemListForm(null));

      Assert.Equal("Hidden string -1869981821: resource absent.", stop.Message);
    }

    [Fact]
    public void The_package_is_copied_only_when_it_differs_and_a_failure_names_its_step()
    {
      string source = Programs.NewFolder(), share = Programs.NewFolder();
      File.WriteAllBytes(Path.Combine(source, "agent.msi"), new byte[] { 1, 2, 3 });
      AgentDistributive package = new AgentDistributive("example.test", "dc", source, share, "agent.msi");

      Assert.True(AgentDistributive.MsiFilesAreDifferent(package.pathSrc, package.pathDest));
      package.RefreshDistributiveStorage();
      Assert.False(AgentDistributive.MsiFilesAreDifferent(package.pathSrc, package.pathDest));
      File.WriteAllBytes(package.pathDest, new byte[] { 1, 2, 4 });
      Assert.True(AgentDistributive.MsiFilesAreDifferent(package.pathSrc, package.pathDest));

      File.Delete(package.pathDest);
      Directory.CreateDirectory(package.pathDest);
      AgentDistributiveException copy = Assert.Throws<AgentDistributiveException>(() => package.RefreshDistributiveStorage());
      Assert.Equal(AgentDistributiveException.Sources.CopyMsiFile.ToString(), copy.Source);
      File.Delete(package.pathSrc);
      AgentDistributiveException missing = Assert.Throws<AgentDistributiveException>(() => AgentDistributive.MsiFilesAreDifferent(package.pathSrc, package.pathDest));
      Assert.Equal(AgentDistributiveException.Sources.SourceFileNotFound.ToString(), missing.Source);
    }

    [Fact]
    public void Share_rights_that_keep_computers_from_reading_are_reported_and_failed_writes_name_SetPermission()
    {
      ShareHelper.ApplyShareSecurity("D:(A;;0x1200a9;;;WD)");
      Assert.Throws<ShareException>(() => ShareHelper.ApplyShareSecurity("D:(A;;0x1200a9;;;BA)"));
      Assert.Throws<ShareException>(() => ShareHelper.ApplyShareSecurity("D:(D;;0x1200a9;;;BU)(A;;0x1200a9;;;WD)"));

      ShareException write = Assert.Throws<ShareException>(() => ShareHelper.WriteShareSecurity(Environment.MachineName, "agents", ""));
      Assert.Equal(ShareException.ShareOperation.SetPermission.ToString(), write.Source);
    }

    [Fact]
    public void Device_types_and_values_come_from_their_section_of_the_ini_file()
    {
      string ini = Path.Combine(Programs.NewFolder(), "wizard.ini");
      File.WriteAllLines(ini, new[] { "[Other]", "USBSTOR=Elsewhere", "[Devices]", "; comment", " USBSTOR = USB storage ", "{6BDD1FC6-810F-11D0-BEC7-08002BE2A76D}=Imaging", "[Last]" });

      var rules = AliasRule.ReadFromIni(ini, "devices");
      Assert.Equal(new[] { "USBSTOR USB storage", "{6BDD1FC6-810F-11D0-BEC7-08002BE2A76D} Imaging" }, rules.ConvertAll(rule => rule.Key + " " + rule.Title));
      Assert.Equal("Imaging", IniFileWriter.ReadValue(ini, "Devices", "{6bdd1fc6-810f-11d0-bec7-08002be2a76d}", "none"));
      Assert.Equal("none", IniFileWriter.ReadValue(ini, "Last", "USBSTOR", "none"));
      Assert.Equal("none", IniFileWriter.ReadValue(ini + ".missing", "Devices", "USBSTOR", "none"));
      Assert.Empty(AliasRule.ReadFromIni(ini + ".missing", "Devices"));
    }
  }
}
