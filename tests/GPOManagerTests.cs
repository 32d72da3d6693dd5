using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GPMGMTLib;
using PrivaLio.GPO;
using Xunit;

namespace Tests
{
  /// <summary>
  /// The computer's own domain: slapd (Debian's OpenLDAP server) on a free port of this machine,
  /// holding the domain's head entry. With no domain named, Mono's System.DirectoryServices binds
  /// to the host and port of its settings System.DirectoryServices.DefaultLdapHost and
  /// DefaultLdapPort. The GPMC stand-in keeps the domain's policies under /&lt;domain&gt;/sysvol.
  /// </summary>
  public sealed class OwnDomain : IDisposable
  {
    public readonly string Name = "gpo" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".test";
    readonly string folder = Programs.NewFolder();
    readonly Process slapd;

    public OwnDomain()
    {
      Directory.CreateDirectory(Path.Combine(folder, "db"));
      File.WriteAllText(Path.Combine(folder, "slapd.conf"), "include /etc/ldap/schema/core.schema\ninclude /etc/ldap/schema/cosine.schema\n" +
        "database ldif\ndirectory " + folder + "/db\nsuffix \"" + DistinguishedName + "\"\n");
      File.WriteAllText(Path.Combine(folder, "domain.ldif"), "dn: " + DistinguishedName + "\nobjectClass: domain\nobjectClass: extensibleObject\n" +
        "dc: " + Name.Split('.')[0] + "\ndistinguishedName: " + DistinguishedName + "\n");
      Start("/usr/sbin/slapadd", "-f slapd.conf -l domain.ldif", folder).WaitForExit();
      TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      int port = ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
      slapd = Start("/usr/sbin/slapd", "-d 0 -f slapd.conf -h ldap://localhost:" + port + "/", folder);
      AppDomain.CurrentDomain.SetData("System.DirectoryServices.DefaultLdapHost", "localhost");
      AppDomain.CurrentDomain.SetData("System.DirectoryServices.DefaultLdapPort", port.ToString());
      for (int tries = 0; ; tries++)
        try { new TcpClient("localhost", port).Close(); break; }
        catch (SocketException) { if (tries == 100) throw; Thread.Sleep(100); }
    }

    public string DistinguishedName => "DC=" + Name.Replace(".", ",DC=");

    static Process Start(string program, string arguments, string folder)
    {
      return Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, WorkingDirectory = folder });
    }

    public void Dispose()
    {
      slapd.Kill();
      slapd.WaitForExit(10000);
      Directory.Delete(folder, true);
      if (Directory.Exists("/" + Name)) Directory.Delete("/" + Name, true);
    }
  }

  public class GPOManagerTests : IClassFixture<OwnDomain>
  {
    readonly OwnDomain domain;

    public GPOManagerTests(OwnDomain domain)
    {
      this.domain = domain;
    }

    static string NewName() => "Agent policy " + Guid.NewGuid().ToString("N");

    // Whether each link of the manager's policy on the container is enabled.
    static List<bool> Links(GPOManager manager, string container)
    {
      IGPM gpm = new GPMClass();
      return gpm.GetDomain(manager.domain, null, gpm.GetConstants().UseAnyDC).GetSOM(container).GetGPOLinks()
        .Cast<GPMGPOLink>().Where(link => link.GPOID == manager.gpo.ID).Select(link => link.Enabled && !link.Enforced).ToList();
    }

    [Fact]
    public void A_missing_policy_is_created_in_the_computers_own_domain_and_then_found()
    {
      string name = NewName();
      Assert.Null(new GPOManager(name, "", false).gpo);

      GPOManager created = new GPOManager(name, "");
      Assert.True(created.itisNewGPO);
      Assert.Equal(domain.Name, created.domain);
      Assert.Equal(name, created.gpo.DisplayName);

      GPOManager found = new GPOManager(name, "", false);
      Assert.False(found.itisNewGPO);
      Assert.Equal(created.gpo.ID, found.gpo.ID);
    }

    [Fact]
    public void Linking_twice_leaves_one_enabled_link_and_unlinking_removes_it()
    {
      GPOManager manager = new GPOManager(NewName(), "");
      string unit = "OU=Agents," + domain.DistinguishedName;

      manager.GpoLinkAndUnlinkOUs(new List<string> { unit, domain.DistinguishedName }, new List<string>());
      manager.GpoLinkAndUnlinkOUs(new List<string> { unit }, new List<string>());
      Assert.Equal(new[] { true }, Links(manager, unit));

      manager.GpoLinkAndUnlinkOUs(new List<string>(), new List<string> { unit });
      Assert.Empty(Links(manager, unit));
      Assert.Equal(new[] { true }, Links(manager, domain.DistinguishedName));
    }

    [Fact]
    public void A_container_outside_the_domain_is_reported_after_the_others_are_linked()
    {
      GPOManager manager = new GPOManager(NewName(), "");
      string outside = "OU=Agents,DC=elsewhere,DC=test";

      Exception error = Assert.Throws<Exception>(() =>
        manager.GpoLinkAndUnlinkOUs(new List<string> { outside, domain.DistinguishedName }, new List<string> { outside }));

      Assert.StartsWith("Unable to find the object with the path '" + outside + "'.", error.Message);
      Assert.Equal(new[] { true }, Links(manager, domain.DistinguishedName));
    }

    [Fact]
    public void A_deleted_policy_comes_back_from_the_backup_made_in_this_session()
    {
      string name = NewName();
      GPOManager manager = new GPOManager(name, "");
      Assert.Null(manager.RestoreGPO(true));
      manager.BackupGPO(true);
      new GPOManager(NewName(), "").BackupGPO(false);
      manager.gpo.Delete();
      Assert.Null(new GPOManager(name, "", false).gpo);

      manager.RestoreGPO(true);

      Assert.Equal(manager.gpo.ID, new GPOManager(name, "", false).gpo.ID);
    }

    [Fact]
    public void Computers_get_deny_entries_that_go_when_they_leave_the_list()
    {
      GPOManager manager = new GPOManager(NewName(), "");
      manager.ChangeComputerSecurityPermissions(new List<string> { "PC1$" });
      manager.ChangeComputerSecurityPermissions(new List<string> { "PC2$" });

      Exception error = Assert.Throws<Exception>(() => manager.ChangeComputerSecurityPermissions(new List<string> { "PC2$", "someone" }));

      Assert.Contains("\"someone\"", error.Message);
      var acl = (ActiveDs.IADsAccessControlList)((ActiveDs.IADsSecurityDescriptor)manager.gpo.GetSecurityDescriptor(4)).DiscretionaryAcl;
      // Each call adds the pair again for a computer that is still listed.
      Assert.Equal(new[] { "PC2$ 256 6", "PC2$ 131092 1" },
        acl.Cast<ActiveDs.IADsAccessControlEntry>().Select(ace => ace.Trustee + " " + ace.AccessMask + " " + ace.AceType).Distinct());
    }
  }
}
