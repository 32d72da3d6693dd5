// Stand-in for the part of the COM interop of Windows' Active Directory Service Interfaces
// (ActiveDs, activeds.tlb) that the suite calls: a security descriptor whose access list holds
// access entries, kept in memory. GPMGMTLib's stand-in hands it out for a policy and stores the
// list it is given back.
using System.Collections;
using System.Collections.Generic;

namespace ActiveDs
{
  public enum ADS_ACETYPE_ENUM
  {
    ADS_ACETYPE_ACCESS_DENIED = 1,
    ADS_ACETYPE_ACCESS_DENIED_OBJECT = 6
  }

  public enum ADS_FLAGTYPE_ENUM
  {
    ADS_FLAG_OBJECT_TYPE_PRESENT = 1
  }

  public interface IADsAccessControlEntry
  {
    string Trustee { get; set; }
    int AccessMask { get; set; }
    int AceType { get; set; }
    int Flags { get; set; }
  }

  public class AccessControlEntryClass : IADsAccessControlEntry
  {
    public string Trustee { get; set; }
    public int AccessMask { get; set; }
    public int AceType { get; set; }
    public int Flags { get; set; }
  }

  public class IADsAccessControlList : IEnumerable
  {
    readonly List<object> entries = new List<object>();

    public void AddAce(object ace)
    {
      entries.Add(ace);
    }

    public void RemoveAce(object ace)
    {
      entries.Remove(ace);
    }

    // Enumerates a copy, so an entry can be removed while the list is walked, as with the COM list.
    public IEnumerator GetEnumerator()
    {
      return entries.ToArray().GetEnumerator();
    }
  }

  public class IADsSecurityDescriptor
  {
    public object DiscretionaryAcl { get; set; }
  }
}
