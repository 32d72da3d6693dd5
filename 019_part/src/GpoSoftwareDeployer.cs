/*
 * Publishes a software package through a group policy and copies values from the local machine
 * registry into the policy's machine registry file. DeployPackage builds a software installation
 * object for the package and, only when that object reports an update is needed, removes existing
 * packages, assigns the new one and raises the policy version. RunPolicyUpdate opens the machine
 * .pol file under the policy path and runs two sync passes that each report whether they changed
 * anything. It saves the file and increments the registry extension version only when a change was
 * made. The helpers share one pattern: read the existing policy entry, write or remove it, and
 * return true when the file changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Win32;

using PrivaLio.GPO;

public sealed class GpoSoftwareDeployer
{
  /// <summary>
  /// Supplies the domain, domain controller, policy object and base policy path for every
  /// operation; it is set once by the constructor.
  /// </summary>
  private GPOManager gpoManager = null;
  //---
  public GpoSoftwareDeployer(GPOManager gpoManager)
  {
    this.gpoManager = gpoManager;

    return;
  }
  //-----------------
  public void DeployPackage(string packageName, string msiPathSrc, PrivaLio.GPO.GPOConfiguration gpoAppliedTo)
  {
    // The product name is passed as the sub-category of every installation object built here.
    string subCategory = DeploymentConstants.productName;
    try
    {
      //
      PrivaLio.GPO.GPOSoftwareInstallation lic = new GPOSoftwareInstallation(gpoManager, packageName, subCategory, gpoAppliedTo);
      //
      lic.msiPathSrc = msiPathSrc;

      // Only when SingleNeedsUpdate returns true is anything changed; otherwise the method returns
      // without touching the policy or its version.
      if (lic.SingleNeedsUpdate() == true)
      {
        // Existing packages are uninstalled from the policy before the new one is added.
        lic.UninstallPackages();
        AddSoftwarePackageToPolicy(lic);
      }

      return;
    }
    catch (Exception ex)
    {
      // Any failure is logged with the parameters and stack trace, then rethrown as a
      // DeploymentException with an empty message, the original exception kept as the inner
      // exception.
      Trace.TraceWarning(PrivaLio.GPO.GPOManager.MethodName() + Environment.NewLine
        + "Parameters : "
        + "packageName = " + packageName + Environment.NewLine
        + "msiPathSrc = " + msiPathSrc + Environment.NewLine
        + "subCategory = " + subCategory + Environment.NewLine
        + ex.Message + Environment.NewLine + ex.StackTrace);

      throw new DeploymentException(string.Empty, ex);
    }
  }
  //---
  public void EnsureDistributive(AgentDistributive licDistrib)
  {
    // The storage is refreshed before pathDest is read, so the existence check applies to the
    // refreshed destination path.
    licDistrib.RefreshDistributiveStorage();
    var pathDest = licDistrib.pathDest;
    if (System.IO.File.Exists(pathDest) == false)
    {
      Trace.TraceWarning(".CheckSoftwareInstallationPackageInPolicy - AgentLic.msi does not exist : " + pathDest);
      // A missing file is logged and reported as a plain Exception carrying the formatted message
      // with the path; when the file exists the method returns with no change.
      throw new Exception(string.Format(Messages.PackageMsiDoesNotExist(), pathDest));
    }

    return;
  }
  //---
  private static void AddSoftwarePackageToPolicy(GPOSoftwareInstallation netwrixLicSoftInst)
  {
    // Install package to the every user automatically, that package is installed on the machine before user logon
    var flag_InstallToLocalUser = PrivaLio.GPO.PackageFlags.egAssignToOneTimePerMachine;

    // The package is added as an assigned application, and the returned identifier selects that
    // package for the flag calls that follow.
    string pkgInstIdApplicationOnLogon = netwrixLicSoftInst.InstallPackage(PrivaLio.GPO.InstallDeploymentMethod.egDEPLOY_ASSIGNED_APPLICATION);

    netwrixLicSoftInst.SetFlags_UninstallWhenOutScope(pkgInstIdApplicationOnLogon);
    netwrixLicSoftInst.SetFlags_InstallApplicationOnLogon(pkgInstIdApplicationOnLogon);
    // After the uninstall-when-out-of-scope and install-on-logon flags are set, ResetFlags is
    // called with the one-time-per-machine flag for the same package.
    netwrixLicSoftInst.ResetFlags(pkgInstIdApplicationOnLogon, flag_InstallToLocalUser);

    // The policy version is incremented only after the package and its flags are in place.
    netwrixLicSoftInst.IncrementGPVer();

    return;
  }
  //-----------------
  public void RunPolicyUpdate()
  {
    // The loop body runs once and then breaks, so this amounts to a single call to the machine
    // settings sync.
    bool done = false;
    //
    while (done == false)
    {
      this.localMachineEnforceComputerSettings();
      break;
    }

    return;
  }
  //---
  private void localMachineEnforceComputerSettings()
  {
    var polFileManager = new PolFileManager();

    // The machine policy file path is the policy's base path plus a fixed suffix.
    var basePathPolicy = gpoManager.BaseGpoPath() + EmbeddedStrings.GetString(-1869981364);
    var strMessage = ". - setting machine policy - ";
    {
      Trace.TraceInformation(strMessage + basePathPolicy);

      // The file must be opened before the sync passes, since they read and change its in-memory
      // entries, and SavePolFile later writes them back.
      polFileManager.OpenPolFile(basePathPolicy, PolType.egMachine);

      //--- changes happened
      var must1Saved = False_of_Machine_Adm_Cr(polFileManager);
      // The sync call sits before || so it always runs; with must1Saved first, a true result from
      // the first pass would short-circuit and skip this second pass.
      must1Saved = True_of_Machine_Adm_Cr_DisableUAC(polFileManager, PolType.egMachine) || must1Saved;
      //--- do save - policy was changed
      if (must1Saved == true)
      {
        polFileManager.SavePolFile(PolType.egMachine);

        Trace.TraceInformation(". - GPVer incre - Computer Settings of Machine");

        // The version bump targets the machine configuration's abstract version and registry
        // extension of the policy identified through gpoManager, and it happens only after the
        // save.
        PrivaLio.GPO.GPOClass.IncrementGPVer(gpoManager.domain, gpoManager.domainController, ((GPMGMTLib.IGPMGPO)gpoManager.gpo).ID, Configuration.egMACHINE, ExtensionNames.egABSTRACT_VERSION | ExtensionNames.egREGISTRY);
      }
    }

    return;
  }
  //-----------------
  private static bool True_of_Machine_Adm_Cr_DisableUAC(PolFileManager policyManager, PolType keyType)
  {
    // Runs a fixed series of value syncs and removals against the product's registry values and
    // returns true if any step changed the policy file.
    var retVal = false;

    // Each call comes before || retVal, so every step runs even after an earlier one returned
    // true; one name serves as both the registry value name and the policy value name, and
    // forceCopy true writes the value whatever IsFullVersion is.
    retVal = SyncValue(policyManager, keyType, EmbeddedStrings.GetString(-1869981193), EmbeddedStrings.GetString(-1869981193), true) || retVal;
    retVal = SyncValue(policyManager, keyType, EmbeddedStrings.GetString(-1869981237), EmbeddedStrings.GetString(-1869981237), true) || retVal;
    retVal = SyncValue(policyManager, keyType, EmbeddedStrings.GetString(-1869981225), EmbeddedStrings.GetString(-1869981225), true) || retVal;
    // With forceCopy false the value is copied only in the full version and is otherwise removed
    // from the policy.
    retVal = SyncValue(policyManager, keyType, EmbeddedStrings.GetString(-1869981633), EmbeddedStrings.GetString(-1869981633), false) || retVal;

    // When the option is off the policy entry is deleted instead of synced, so an entry written by
    // an earlier run does not remain.
    if (Program.SecondaryContext.CopyPrimaryOptions == true)
    {
      retVal = SyncValue(policyManager, keyType, EmbeddedStrings.GetString(-1869981688), EmbeddedStrings.GetString(-1869981688), false) || retVal;
    }
    else
    {
      retVal = RemovePolicyValue(policyManager, keyType, EmbeddedStrings.GetString(-1869981688)) || retVal;
    }

    retVal = SyncValue(policyManager, keyType, EmbeddedStrings.GetString(-1869981666), EmbeddedStrings.GetString(-1869981666), false) || retVal;
    retVal = SyncValue(policyManager, keyType, EmbeddedStrings.GetString(-1869981585), EmbeddedStrings.GetString(-1869981585), true) || retVal;
    retVal = SyncValue(policyManager, keyType, EmbeddedStrings.GetString(-1869981582), EmbeddedStrings.GetString(-1869981582), false) || retVal;
    retVal = SyncValue(policyManager, keyType, EmbeddedStrings.GetString(-1869981629), EmbeddedStrings.GetString(-1869981629), false) || retVal;
    retVal = SyncValue(policyManager, keyType, EmbeddedStrings.GetString(-1869981615), EmbeddedStrings.GetString(-1869981615), false) || retVal;
    retVal = SyncValue(policyManager, keyType, EmbeddedStrings.GetString(-1869981536), EmbeddedStrings.GetString(-1869981536), true) || retVal;

    // As above, the two values are either both synced or both removed, as the option flag decides.
    if (Program.SecondaryContext.CopySecondaryOptions == true)
    {
      retVal = SyncValue(policyManager, keyType, EmbeddedStrings.GetString(-1869981553), EmbeddedStrings.GetString(-1869981553), true) || retVal;
      retVal = SyncValue(policyManager, keyType, EmbeddedStrings.GetString(-1869981541), EmbeddedStrings.GetString(-1869981541), true) || retVal;
    }
    else
    {
      retVal = RemovePolicyValue(policyManager, keyType, EmbeddedStrings.GetString(-1869981553)) || retVal;
      retVal = RemovePolicyValue(policyManager, keyType, EmbeddedStrings.GetString(-1869981541)) || retVal;
    }

    retVal = SyncValue(policyManager, keyType, EmbeddedStrings.GetString(-1869981444), EmbeddedStrings.GetString(-1869981444), true) || retVal;

    if (Program.SecondaryContext.CopyTertiaryOptions == true)
    {
      retVal = SyncValue(policyManager, keyType, EmbeddedStrings.GetString(-1869981493), EmbeddedStrings.GetString(-1869981493), true) || retVal;
      retVal = SyncValue(policyManager, keyType, EmbeddedStrings.GetString(-1869979857), EmbeddedStrings.GetString(-1869979857), true) || retVal;
    }
    else
    {
      retVal = RemovePolicyValue(policyManager, keyType, EmbeddedStrings.GetString(-1869981493)) || retVal;
      retVal = RemovePolicyValue(policyManager, keyType, EmbeddedStrings.GetString(-1869979857)) || retVal;
    }

    // The allowed and blocked lists are handled after the single values; each pass clears its
    // existing policy entries before any are recreated.
    retVal = SyncListedValues(policyManager, keyType, ListKind.Allowed) || retVal;
    retVal = SyncListedValues(policyManager, keyType, ListKind.Blocked) || retVal;
    retVal = SyncValue(policyManager, keyType, EmbeddedStrings.GetString(-1869979896), EmbeddedStrings.GetString(-1869979896), false) || retVal;

    return retVal;
  }
  //---
  private static bool SyncListedValues(PolFileManager policyManager, PolType keyType, ListKind listKind)
  {
    // Clears every policy entry matching the list path, then, if list subkeys are enabled,
    // recreates entries from each registry subkey of that list under the product path.
    var retVal = false;
    var listPath = string.Empty;

    if (listKind == ListKind.Allowed)
    {
      listPath = EmbeddedStrings.GetString(-1869981166);
    }
    else
    {
      listPath = EmbeddedStrings.GetString(-1869981086);
    }

    // Each match is removed by its key joined to its value name with the separator string, and any
    // removal marks the file as changed.
    System.Collections.ArrayList listedValues = policyManager.GetLike(listPath, keyType);
    foreach (PolValue listedValue in listedValues)
    {
      policyManager.Remove(listedValue.m_Key + EmbeddedStrings.GetString(-1869979886) + listedValue.m_Value, keyType);
      retVal = true;
    }

    // With subkey copying off, the list stays empty in the policy and only the removals are
    // reported.
    if (Program.SecondaryContext.CopyListSubkeys == false)
    {
      return retVal;
    }

    // The separator is prefixed so the path can be appended both to the product path and, inside
    // the sync call, to the policy key root.
    listPath = EmbeddedStrings.GetString(-1869979886) + listPath;
    var registryPath = Program.ProductPath + listPath;
    RegistryKey listKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryPath);
    // A missing registry key leaves the list empty; each subkey found adds up to eight string
    // values, each synced with forceCopy false, so only the full version writes them.
    if (listKey != null)
    {
      foreach (string subKeyName in listKey.GetSubKeyNames())
      {
        var subPath = listPath + EmbeddedStrings.GetString(-1869979886) + subKeyName;
        //
        retVal = SyncValueFromRegistry(policyManager, keyType, subPath, EmbeddedStrings.GetString(-1869981070), EmbeddedStrings.GetString(-1869981070), false) || retVal;
        retVal = SyncValueFromRegistry(policyManager, keyType, subPath, EmbeddedStrings.GetString(-1869981113), EmbeddedStrings.GetString(-1869981113), false) || retVal;
        retVal = SyncValueFromRegistry(policyManager, keyType, subPath, EmbeddedStrings.GetString(-1869979798), EmbeddedStrings.GetString(-1869979798), false) || retVal;
        retVal = SyncValueFromRegistry(policyManager, keyType, subPath, EmbeddedStrings.GetString(-1869981004), EmbeddedStrings.GetString(-1869981004), false) || retVal;
        retVal = SyncValueFromRegistry(policyManager, keyType, subPath, EmbeddedStrings.GetString(-1869979787), EmbeddedStrings.GetString(-1869979787), false) || retVal;
        retVal = SyncValueFromRegistry(policyManager, keyType, subPath, EmbeddedStrings.GetString(-1869981020), EmbeddedStrings.GetString(-1869981020), false) || retVal;
        retVal = SyncValueFromRegistry(policyManager, keyType, subPath, EmbeddedStrings.GetString(-1869979829), EmbeddedStrings.GetString(-1869979829), false) || retVal;
        retVal = SyncValueFromRegistry(policyManager, keyType, subPath, EmbeddedStrings.GetString(-1869981099), EmbeddedStrings.GetString(-1869981099), false) || retVal;
      }
    }

    return retVal;
  }
  //---
  private static bool SyncValue(PolFileManager policyManager, PolType keyType, string registryValueName, string policyValueName, bool forceCopy)
  {
    // An empty sub-path makes the registry key the product path itself and the policy key the
    // build version root.
    var subPath = string.Empty;

    return SyncValueFromRegistry(policyManager, keyType, subPath, registryValueName, policyValueName, forceCopy);
  }
  //---
  private static bool SyncValueFromRegistry(PolFileManager policyManager, PolType keyType, string subPath, string registryValueName, string policyValueName, bool forceCopy)
  {
    // Compares one registry string under ProductPath plus subPath with the policy entry under
    // BuildVersion plus subPath, then writes, removes or leaves it, returning true on change.
    Trace.TraceInformation(string.Concat(Program.GetCallerPrefix(), EmbeddedStrings.GetString(-1869979816), registryValueName
      , EmbeddedStrings.GetString(-1869979733), keyType.ToString(), EmbeddedStrings.GetString(-1869979724), subPath));

    var retVal = false;
    var valueData = string.Empty;

    var registryPath = string.Concat(Program.ProductPath, subPath);
    RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryPath);
    if (registryKey != null)
    {
      // A missing key or value yields an empty string, which is still written as the data when
      // copying applies.
      valueData = registryKey.GetValue(registryValueName, string.Empty).ToString();
      Trace.TraceInformation(string.Concat(EmbeddedStrings.GetString(-1869979772), valueData));
    }

    var policyKey = string.Concat(Program.BuildVersion, subPath);
    PolValue policyValue = policyManager.Get(string.Concat(policyKey, EmbeddedStrings.GetString(-1869979886), policyValueName), keyType);

    // Example: with forceCopy false and IsFullVersion false an existing entry is removed and a
    // missing one is left alone; otherwise the entry is written when absent or when its string
    // data differs.
    if (forceCopy == true || Program.IsFullVersion == true)
    {
      if (policyValue == null || policyValue.GetDataAsString() != valueData)
      {
        if (policyValue == null)
        {
          // A new PolValue is made for a missing entry, while an existing entry is updated in
          // place and passed back to Set.
          policyValue = new PolValue();
        }

        Trace.TraceInformation(string.Concat(Program.GetCallerPrefix(), EmbeddedStrings.GetString(-1869979668), keyType.ToString()
          , EmbeddedStrings.GetString(-1869979886), policyValueName, Environment.NewLine, EmbeddedStrings.GetString(-1869979772), valueData));
        //
        policyValue.m_Key = policyKey;
        policyValue.m_Value = policyValueName;
        // Values written here are always stored as REG_SZ, whatever the registry value's own type,
        // because the data read by GetValue is turned into text.
        policyValue.m_KeyType = KeyType.REG_SZ;
        policyValue.SetDataAsString(valueData);
        policyManager.Set(policyValue, keyType);
        retVal = true;
      }
    }
    else
    {
      if (policyValue != null)
      {
        Trace.TraceInformation(string.Concat(Program.GetCallerPrefix(), EmbeddedStrings.GetString(-1869979651), keyType.ToString()
          , EmbeddedStrings.GetString(-1869979886), policyKey, EmbeddedStrings.GetString(-1869979886), policyValueName));
        //
        policyManager.Remove(string.Concat(policyKey, EmbeddedStrings.GetString(-1869979886), policyValueName), keyType);
        retVal = true;
      }
    }

    Trace.TraceInformation(string.Concat(Program.GetCallerPrefix(), EmbeddedStrings.GetString(-1869979699), retVal));

    return retVal;
  }
  //---
  private static bool RemovePolicyValue(PolFileManager policyManager, PolType keyType, string policyValueName)
  {
    var retVal = false;
    // Removal works only at the build version root, with no sub-path.
    var policyKey = Program.BuildVersion;

    PolValue policyValue = policyManager.Get(policyKey + EmbeddedStrings.GetString(-1869979886) + policyValueName, keyType);
    if (policyValue != null)
    {
      Trace.TraceInformation(EmbeddedStrings.GetString(-1869979681) + keyType.ToString() + EmbeddedStrings.GetString(-1869980097) + policyValueName);
      //
      policyManager.Remove(policyKey + EmbeddedStrings.GetString(-1869979886) + policyValueName, keyType);
      retVal = true;
    }

    Trace.TraceInformation(string.Concat(Program.GetCallerPrefix(), EmbeddedStrings.GetString(-1869979699), retVal));

    return retVal;
  }
  //-----------------
  private static bool False_of_Machine_Adm_Cr(PolFileManager policyManager)
  {
    var retVal = false;

    // Writes a fixed string, up to three product registry strings, one string from a second
    // registry key and a zero DWORD under one policy key, returning true if any write or removal
    // changed the file.
    var keyPath = Program.BuildVersion + EmbeddedStrings.GetString(-1869980834);
    var strMessage = EmbeddedStrings.GetString(-1869980110);
    Trace.TraceInformation(strMessage + keyPath);

    var valueName = EmbeddedStrings.GetString(-1869980138);
    var valueData = EmbeddedStrings.GetString(-1869980056);
    // The first value's data is a fixed embedded string rather than one read from the registry.
    retVal = SetPolicyString(policyManager, keyPath, valueName, valueData) || retVal;

    var registryPath = Program.ProductPath;
    RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryPath);
    // If the product key is absent, these three values are neither written nor removed.
    if (registryKey != null)
    {
      valueName = EmbeddedStrings.GetString(-1869980064);
      valueData = registryKey.GetValue(valueName, string.Empty).ToString();
      retVal = SetPolicyString(policyManager, keyPath, valueName, valueData) || retVal;
      //
      valueName = EmbeddedStrings.GetString(-1869980046);
      valueData = registryKey.GetValue(valueName, string.Empty).ToString();
      retVal = SetPolicyString(policyManager, keyPath, valueName, valueData) || retVal;
      //
      valueName = EmbeddedStrings.GetString(-1869980067);
      valueData = registryKey.GetValue(valueName, string.Empty).ToString();
      retVal = SetPolicyString(policyManager, keyPath, valueName, valueData) || retVal;
    }

    registryPath = EmbeddedStrings.GetString(-1869979985);
    registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryPath);
    if (registryKey != null)
    {
      // The value name is a fixed prefix plus the first launch argument, so the entry synced
      // depends on how the program was started.
      valueName = EmbeddedStrings.GetString(-1869979927) + Program.LaunchArgs[0];
      valueData = registryKey.GetValue(valueName, string.Empty).ToString();
      retVal = SetPolicyString(policyManager, keyPath, valueName, valueData) || retVal;
    }

    var dwordName = EmbeddedStrings.GetString(-1869979917);
    UInt64 dwordValue = 0;
    // The DWORD is set to 0 through SetPolicyDWORD, which, unlike SetPolicyString, does not check
    // IsFullVersion.
    retVal = SetPolicyDWORD(policyManager, keyPath, dwordName, dwordValue) || retVal;

    return retVal;
  }
  //---
  private static bool SetPolicyDWORD(PolFileManager policyManager, string keyPath, string valueName, UInt64 valueData)
  {
    var retVal = false;

    PolValue policyValue = policyManager.Get(keyPath + EmbeddedStrings.GetString(-1869979886) + valueName, PolType.egMachine);
    // The entry is rewritten only when missing or when its DWORD data differs, so a second run
    // with the same value returns false.
    if (policyValue == null || policyValue.GetDataAsDWORD() != valueData)
    {
      if (policyValue == null)
      {
        policyValue = new PolValue();
      }

      Trace.TraceInformation(string.Concat(EmbeddedStrings.GetString(-1869979950), keyPath, EmbeddedStrings.GetString(-1869979886), valueName
        , Environment.NewLine, EmbeddedStrings.GetString(-1869980360), valueData.ToString()));
      //
      policyValue.m_Key = keyPath;
      policyValue.m_Value = valueName;
      policyValue.m_KeyType = KeyType.REG_DWORD;
      policyValue.SetDataAsDWORD(valueData);
      policyManager.Set(policyValue, PolType.egMachine);
      retVal = true;
    }

    Trace.TraceInformation(string.Concat(Program.GetCallerPrefix(), EmbeddedStrings.GetString(-1869980406), retVal));

    return retVal;
  }
  //---
  private static bool SetPolicyString(PolFileManager policyManager, string keyPath, string valueName, string valueData)
  {
    var retVal = false;

    PolValue policyValue = policyManager.Get(keyPath + EmbeddedStrings.GetString(-1869979886) + valueName, PolType.egMachine);

    // Removal is chosen when this is not the full version or when the data is empty; for example,
    // the full version with empty registry data deletes any existing entry rather than writing an
    // empty string.
    var mustRemove = Program.IsFullVersion == false || string.IsNullOrEmpty(valueData);
    if (mustRemove == false)
    {
      if (policyValue == null || policyValue.GetDataAsString() != valueData)
      {
        if (policyValue == null)
        {
          policyValue = new PolValue();
        }

        Trace.TraceInformation(string.Concat(EmbeddedStrings.GetString(-1869979950), keyPath, EmbeddedStrings.GetString(-1869979886), valueName
          , Environment.NewLine, EmbeddedStrings.GetString(-1869980360), valueData));
        //
        policyValue.m_Key = keyPath;
        policyValue.m_Value = valueName;
        policyValue.m_KeyType = KeyType.REG_SZ;
        policyValue.SetDataAsString(valueData);
        policyManager.Set(policyValue, PolType.egMachine);
        retVal = true;
      }
    }
    else
    {
      if (policyValue != null)
      {
        Trace.TraceInformation(EmbeddedStrings.GetString(-1869980395) + valueName);
        //
        policyManager.Remove(keyPath + EmbeddedStrings.GetString(-1869979886) + valueName, PolType.egMachine);
        retVal = true;
      }
    }

    Trace.TraceInformation(string.Concat(EmbeddedStrings.GetString(-1869980291), retVal));

    return retVal;
  }
}
