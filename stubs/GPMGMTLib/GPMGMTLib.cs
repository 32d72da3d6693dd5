// Stand-in for the COM interop of Windows' Group Policy Management Console (GPMGMTLib,
// gpmgmt.dll), with only what the suite calls. What the directory holds for a domain, its group
// policy objects (name, computer part on or off, access list) and their links to containers, is
// kept in one file, \\<controller>\sysvol\<domain>\Policies\gpmc.xml; each policy's own files lie
// beside it in Policies\{<id>}, as on a domain controller. A backup is a folder {<backup id>} in
// the backup folder with the policy's record (backup.xml) and a copy of its files (gpt).
// With no controller named, the domain's own name serves as one. Types named I... that nothing
// else implements are plain classes here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ActiveDs;

namespace GPMGMTLib
{
  public enum GPMSearchProperty { GPODisplayName, GPOID, BackupMostRecent }

  public enum GPMSearchOperation { OpEquals }

  public interface IGPM
  {
    IGPMConstants GetConstants();
    IGPMDomain GetDomain(string domain, string domainController, int flags);
    GPMSearchCriteria CreateSearchCriteria();
    GPMBackupDir GetBackupDir(string folder);
    IGPMTrustee CreateTrustee(string name);
  }

  public class GPMClass : IGPM
  {
    public IGPMConstants GetConstants() => new IGPMConstants();

    public IGPMDomain GetDomain(string domain, string domainController, int flags) =>
      new IGPMDomain(domain, string.IsNullOrEmpty(domainController) ? domain : domainController);

    public GPMSearchCriteria CreateSearchCriteria() => new GPMSearchCriteria();

    public GPMBackupDir GetBackupDir(string folder) => new GPMBackupDir(folder);

    // No directory is asked: an account name ending in '$' is a computer's (type 9), others a user's (1).
    public IGPMTrustee CreateTrustee(string name) =>
      new IGPMTrustee { TrusteeName = name, TrusteeType = name.EndsWith("$") ? 9 : 1 };
  }

  public class IGPMConstants
  {
    public int UseAnyDC => 1;
    public int DoNotValidateDC => 1;
    public GPMSearchProperty SearchPropertyGPODisplayName => GPMSearchProperty.GPODisplayName;
    public GPMSearchProperty SearchPropertyGPOID => GPMSearchProperty.GPOID;
    public GPMSearchProperty SearchPropertyBackupMostRecent => GPMSearchProperty.BackupMostRecent;
    public GPMSearchOperation SearchOpEquals => GPMSearchOperation.OpEquals;
  }

  public class IGPMTrustee
  {
    public string TrusteeName { get; internal set; }
    public int TrusteeType { get; internal set; }
  }

  // Only equality is searched for.
  public class GPMSearchCriteria
  {
    readonly Dictionary<GPMSearchProperty, object> terms = new Dictionary<GPMSearchProperty, object>();

    public void Add(GPMSearchProperty property, GPMSearchOperation operation, object value)
    {
      terms[property] = value;
    }

    internal object this[GPMSearchProperty property] => terms.TryGetValue(property, out object value) ? value : null;
  }

  public class IGPMDomain
  {
    readonly string policies;
    internal readonly DomainStore Store;

    internal IGPMDomain(string domain, string domainController)
    {
      Domain = domain;
      DomainController = domainController;
      policies = @"\\" + domainController + @"\sysvol\" + domain + @"\Policies\";
      Store = DomainStore.Open(policies, "gpmc.xml");
    }

    public string Domain { get; }
    public string DomainController { get; }
    internal string DistinguishedName => "DC=" + Domain.Replace(".", ",DC=");
    internal string PolicyFolder(string id) => policies + "{" + id + "}";

    public GPMGPOCollection SearchGPOs(GPMSearchCriteria criteria)
    {
      string name = (string)criteria[GPMSearchProperty.GPODisplayName];
      return new GPMGPOCollection(Store.Gpos
        .Where(gpo => name == null || string.Equals(gpo.DisplayName, name, StringComparison.OrdinalIgnoreCase))
        .Select(gpo => new GPMGPO(this, gpo.ID)));
    }

    public GPMGPO CreateGPO()
    {
      GpoRecord gpo = new GpoRecord { ID = Guid.NewGuid().ToString().ToUpper(), DisplayName = "New Group Policy Object" };
      Directory.CreateDirectory(PolicyFolder(gpo.ID));
      File.WriteAllText(PolicyFolder(gpo.ID) + @"\gpt.ini", "[General]\r\nVersion=0\r\n");
      Store.Gpos.Add(gpo);
      Store.Save();
      return new GPMGPO(this, gpo.ID);
    }

    // A container is the domain itself or an organizational unit in it, named by its distinguished name.
    public GPMSOM GetSOM(string path)
    {
      if (!string.Equals(path, DistinguishedName, StringComparison.OrdinalIgnoreCase) &&
          !path.EndsWith("," + DistinguishedName, StringComparison.OrdinalIgnoreCase))
        throw new ArgumentException("The container '" + path + "' is not in the domain " + Domain + ".");
      return new GPMSOM(this, path);
    }

    // Puts the policy back as it was backed up, under its own ID, with its files.
    public GPMResult RestoreGPO(GPMBackup backup, int flags, ref object progress, out object cancel)
    {
      cancel = null;
      Store.Gpos.RemoveAll(gpo => gpo.ID == backup.GPOID);
      Store.Gpos.Add(backup.Record.GPO);
      string folder = PolicyFolder(backup.GPOID);
      if (Directory.Exists(folder)) Directory.Delete(folder, true);
      Files.Copy(backup.Folder + @"\gpt", folder);
      Store.Save();
      return new GPMResult();
    }
  }

  public interface IGPMGPO
  {
    string ID { get; }
  }

  public class GPMGPO : IGPMGPO
  {
    readonly IGPMDomain domain;

    internal GPMGPO(IGPMDomain domain, string id)
    {
      this.domain = domain;
      ID = id;
    }

    // Throws once the policy is deleted.
    GpoRecord Record => domain.Store.Gpos.First(gpo => gpo.ID == ID);

    public string ID { get; }
    public string DomainName => domain.Domain;
    public string Path => "CN={" + ID + "},CN=Policies,CN=System," + domain.DistinguishedName;

    public string DisplayName
    {
      get { return Record.DisplayName; }
      set { Record.DisplayName = value; domain.Store.Save(); }
    }

    public void SetComputerEnabled(bool enabled)
    {
      Record.ComputerEnabled = enabled;
      domain.Store.Save();
    }

    // Only the access list is kept; the descriptor holds a copy of it.
    public object GetSecurityDescriptor(int securityInformation)
    {
      IADsAccessControlList acl = new IADsAccessControlList();
      foreach (AccessControlEntryClass ace in Record.Dacl)
        acl.AddAce(new AccessControlEntryClass { Trustee = ace.Trustee, AccessMask = ace.AccessMask, AceType = ace.AceType, Flags = ace.Flags });
      return new IADsSecurityDescriptor { DiscretionaryAcl = acl };
    }

    public void SetSecurityDescriptor(int securityInformation, object descriptor)
    {
      Record.Dacl = ((IADsAccessControlList)((IADsSecurityDescriptor)descriptor).DiscretionaryAcl).Cast<AccessControlEntryClass>().ToList();
      domain.Store.Save();
    }

    public GPMResult Backup(string folder, string comment, ref object progress, out object cancel)
    {
      cancel = null;
      BackupRecord backup = new BackupRecord { ID = Guid.NewGuid().ToString().ToUpper(), Time = DateTime.Now, Comment = comment, GPO = Record };
      string backupFolder = folder.TrimEnd('\\', '/') + @"\{" + backup.ID + "}";
      Files.Copy(domain.PolicyFolder(ID), backupFolder + @"\gpt");
      Files.Write(backupFolder + @"\backup.xml", backup);
      return new GPMResult();
    }

    // The policy goes with its files and its links.
    public void Delete()
    {
      domain.Store.Links.RemoveAll(link => link.GPOID == ID);
      domain.Store.Gpos.Remove(Record);
      if (Directory.Exists(domain.PolicyFolder(ID))) Directory.Delete(domain.PolicyFolder(ID), true);
      domain.Store.Save();
    }
  }

  public class GPMSOM
  {
    readonly IGPMDomain domain;

    internal GPMSOM(IGPMDomain domain, string path)
    {
      this.domain = domain;
      Path = path;
    }

    public string Path { get; }

    // The domain's own name for the domain, else the unit's name (the value of the first part).
    public string Name => Path.IndexOf(',') < 0 || Path.Equals(domain.DistinguishedName, StringComparison.OrdinalIgnoreCase)
      ? domain.Domain : Path.Substring(Path.IndexOf('=') + 1, Path.IndexOf(',') - Path.IndexOf('=') - 1);

    List<LinkRecord> Links => domain.Store.Links.Where(link => string.Equals(link.SOM, Path, StringComparison.OrdinalIgnoreCase)).ToList();

    public GPMGPOLinksCollection GetGPOLinks() => new GPMGPOLinksCollection(Links.Select(link => new GPMGPOLink(domain, link)));

    // Order 1 puts the link first on the container; an order past the last puts it last.
    public GPMGPOLink CreateGPOLink(int order, GPMGPO gpo)
    {
      LinkRecord link = new LinkRecord { SOM = Path, GPOID = gpo.ID, Enabled = true };
      List<LinkRecord> links = Links;
      domain.Store.Links.Insert(order >= 1 && order <= links.Count ? domain.Store.Links.IndexOf(links[order - 1]) : domain.Store.Links.Count, link);
      domain.Store.Save();
      return new GPMGPOLink(domain, link);
    }
  }

  public class GPMGPOLink
  {
    readonly IGPMDomain domain;
    readonly LinkRecord link;

    internal GPMGPOLink(IGPMDomain domain, LinkRecord link)
    {
      this.domain = domain;
      this.link = link;
    }

    public string GPOID => link.GPOID;
    public GPMSOM SOM => new GPMSOM(domain, link.SOM);

    public bool Enabled
    {
      get { return link.Enabled; }
      set { link.Enabled = value; domain.Store.Save(); }
    }

    public bool Enforced
    {
      get { return link.Enforced; }
      set { link.Enforced = value; domain.Store.Save(); }
    }

    public void Delete()
    {
      domain.Store.Links.Remove(link);
      domain.Store.Save();
    }
  }

  public class GPMBackupDir
  {
    readonly string folder;

    internal GPMBackupDir(string folder)
    {
      this.folder = folder;
    }

    // Newest first; "most recent" keeps the newest backup of each policy.
    public GPMBackupCollection SearchBackups(GPMSearchCriteria criteria)
    {
      IEnumerable<GPMBackup> backups = (Directory.Exists(folder) ? Directory.GetDirectories(folder) : new string[0])
        .Where(backup => File.Exists(backup + @"\backup.xml"))
        .Select(backup => new GPMBackup(backup, Files.Read<BackupRecord>(backup + @"\backup.xml")))
        .OrderByDescending(backup => backup.Record.Time);
      string gpoId = (string)criteria[GPMSearchProperty.GPOID];
      if (gpoId != null)
        backups = backups.Where(backup => string.Equals(backup.GPOID, gpoId, StringComparison.OrdinalIgnoreCase));
      if (true.Equals(criteria[GPMSearchProperty.BackupMostRecent]))
        backups = backups.GroupBy(backup => backup.GPOID).Select(group => group.First());
      return new GPMBackupCollection(backups);
    }
  }

  public class GPMBackup
  {
    internal readonly string Folder;
    internal readonly BackupRecord Record;

    internal GPMBackup(string folder, BackupRecord record)
    {
      Folder = folder;
      Record = record;
    }

    public string ID => Record.ID;
    public string GPOID => Record.GPO.ID;
    public string GPODisplayName => Record.GPO.DisplayName;
  }

  // Failures are thrown by the call itself, so a result holds no messages.
  public class GPMResult
  {
    public List<IGPMStatusMsg> Status { get; } = new List<IGPMStatusMsg>();

    public void OverallStatus()
    {
    }
  }

  public class IGPMStatusMsg
  {
  }

  // GPMC's collections count from 1.
  public class GPMCollection<T> : IEnumerable
  {
    readonly List<T> items;

    internal GPMCollection(IEnumerable<T> items)
    {
      this.items = items.ToList();
    }

    public int Count => items.Count;
    public object this[int index] => items[index - 1];
    public IEnumerator GetEnumerator() => items.GetEnumerator();
  }

  public class GPMGPOCollection : GPMCollection<GPMGPO>
  {
    internal GPMGPOCollection(IEnumerable<GPMGPO> items) : base(items) { }
  }

  public class GPMGPOLinksCollection : GPMCollection<GPMGPOLink>
  {
    internal GPMGPOLinksCollection(IEnumerable<GPMGPOLink> items) : base(items) { }
  }

  public class GPMBackupCollection : GPMCollection<GPMBackup>
  {
    internal GPMBackupCollection(IEnumerable<GPMBackup> items) : base(items) { }
  }

  // The records kept in the files (public for XmlSerializer).
  public class GpoRecord
  {
    public string ID, DisplayName;
    public bool ComputerEnabled;
    public List<AccessControlEntryClass> Dacl = new List<AccessControlEntryClass>();
  }

  public class LinkRecord
  {
    public string SOM, GPOID;
    public bool Enabled, Enforced;
  }

  public class BackupRecord
  {
    public string ID, Comment;
    public DateTime Time;
    public GpoRecord GPO;
  }

  // What the directory holds for one domain: one instance a file in a process.
  public class DomainStore
  {
    public List<GpoRecord> Gpos = new List<GpoRecord>();
    public List<LinkRecord> Links = new List<LinkRecord>();
    static readonly Dictionary<string, DomainStore> open = new Dictionary<string, DomainStore>(StringComparer.OrdinalIgnoreCase);
    string folder, file;

    internal static DomainStore Open(string folder, string name)
    {
      lock (open)
      {
        if (!open.TryGetValue(folder + name, out DomainStore store))
        {
          store = File.Exists(folder + name) ? Files.Read<DomainStore>(folder + name) : new DomainStore();
          store.folder = folder;
          store.file = folder + name;
          open[folder + name] = store;
        }
        return store;
      }
    }

    internal void Save()
    {
      Directory.CreateDirectory(folder);
      Files.Write(file, this);
    }
  }

  static class Files
  {
    internal static T Read<T>(string file)
    {
      using (FileStream stream = File.OpenRead(file))
        return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
    }

    internal static void Write(string file, object record)
    {
      using (FileStream stream = File.Create(file))
        new XmlSerializer(record.GetType()).Serialize(stream, record);
    }

    // Paths here use '\', as the suite's do; Mono maps them (MONO_IOMAP=all).
    internal static void Copy(string from, string to)
    {
      Directory.CreateDirectory(to);
      foreach (string file in Directory.GetFiles(from))
        File.Copy(file, to + @"\" + Path.GetFileName(file), true);
      foreach (string folder in Directory.GetDirectories(from))
        Copy(folder, to + @"\" + Path.GetFileName(folder));
    }
  }
}
