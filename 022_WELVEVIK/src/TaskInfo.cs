/*
 * Holds the console's settings in one object. The constructor reads them from the registry root
 * key, fills empty SMTP fields from the domain and the current user, and copies the share and
 * product paths into ConfiguratorUBStyle.ConfInit. LoadFromSource can instead take values from the
 * policy file of the product's GPO, writing each one back into the registry key as it goes, and
 * Save writes the current fields to the root key through WriteSettings. List settings are kept as
 * separator-terminated strings, and loading appends their entries to the public lists.
 * OnlyAddLicensedComputers and GetManagedComputers merge the stored licensed names with computers
 * found in the domain or the chosen OUs, limited by the license count, and the static
 * ClearRegistry removes all but a few values and one subkey under the root key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GPMGMTLib;
using System.Diagnostics;
using System.IO;
using System.Collections;
using System.Security.Principal;
using Microsoft.Win32;
using PrivaLio.GPO;
using PrivaLio.Log;

namespace WELVEVIK
{
    public class TaskInfo
    {
        private static string newLine = Environment.NewLine;

        #region Nested Type: SettingsSource

        public enum SettingsSource
        {
            None,
            Registry,
            PolFile
        }

        #endregion

        public static string tracer = string.Empty;

        /// <summary>
        /// Declared so that the static fields below are set when TaskInfo is first used, not
        /// already when a method that names it (Main) is compiled.
        /// </summary>
        static TaskInfo()
        {
        }

        public static bool bTopMost = false;

        public static string nameMsiFile = ResourceStrings.GetString(537421820);
        public static string nameShareMsiAgentDefault = ResourceStrings.GetString(537421782);
        /// <summary>
        /// Static initialisers run in textual order, so nameShareMsiAgentDefault must stay above
        /// this line. If it were moved below, it would still be null here, and the concatenation
        /// would drop the share name from the path. The result names a share on the machine running
        /// this code, built from Environment.MachineName between two resource strings.
        /// </summary>
        public static string dirUNCShareMsiAgentDefault = ResourceStrings.GetString(537421732) + Environment.MachineName + ResourceStrings.GetString(537419328) + nameShareMsiAgentDefault;
        /// <summary>
        /// Local counterpart of the share, under the common program files folder. It is only handed
        /// on to ConfInit in ConfigureUBStyle.
        /// </summary>
        public static string dirLocalShareMsiAgentDefault = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + ResourceStrings.GetString(537421741);
        /// <summary>
        /// Built from the static default share, not from the per-instance dirUNCShareMsiAgent, so a
        /// share loaded from settings does not change this path.
        /// </summary>
        internal static string remotePathToInstallAgents = System.IO.Path.Combine(dirUNCShareMsiAgentDefault, nameMsiFile);

        /// <summary>
        /// Loaded only when the registry is the source. It is decoded on load and encoded again by
        /// WriteSettings.
        /// </summary>
        public string m_strSmtpPass;
        public string m_strSmtpAuthUser;

        public string m_strSmtpServer;
        public int m_nSmtpPort;
        public string m_strSmtpUser;
        public string m_strSmtpUserFrom;
        /// <summary>
        /// Created in the constructor after ReadSettings, so it is still null while settings load.
        /// It then gets a single entry: the final m_strSmtpUser.
        /// </summary>
        public System.Collections.ArrayList m_arrAdminAddrs;

        public bool bBackupGPO_off = false;

        /// <summary>
        /// Starts as the static default and is replaced by LoadFromSource. If the loaded value ends
        /// with the installer suffix, the file name is stripped so that this field keeps only the
        /// folder.
        /// </summary>
        public string dirUNCShareMsiAgent = dirUNCShareMsiAgentDefault;

        public bool dailyReports = true;

        public bool bSavePower = true;
        public string strDomainName = String.Empty;
        public bool bSavePowerOU = false;

        /// <summary>
        /// Filled by ParseSavePowerOUs, which runs only in the full version. When bSavePowerOU is
        /// set, GetManagedComputers searches these OUs instead of the whole domain.
        /// </summary>
        public List<string> savePowerOUs = new List<string>();
        public bool bExclComp = false;


        /// <summary>
        /// Stored and written back by WriteExcludedComputers. The domain filter in
        /// GetManagedComputers uses exclCompsNames, not this list.
        /// </summary>
        public List<string> exclComps = new List<string>();

        public List<string> exclCompsNames = new List<string>();


        public bool bUseSpecifiedUsers = false;
        /// <summary>
        /// Filled by ParseSpecifiedUsers from the same load as specifiedUsersNames. The two lists
        /// are split and appended independently, so their lengths can differ.
        /// </summary>
        public List<string> specifiedUsers = new List<string>();

        public List<string> specifiedUsersNames = new List<string>();


        /// <summary>
        /// Defaults are 07:00 and 18:00. Both are stored and read as text in the format named by
        /// resource 537426789, and ParseTime keeps the current value when stored text does not
        /// parse.
        /// </summary>
        public DateTime businessHoursFrom = new DateTime(2001, 1, 1, 7, 0, 0);
        public DateTime businessHoursTo = new DateTime(2001, 1, 1, 18, 0, 0);
        public string businessDays = ResourceStrings.GetString(537426993);
        public static string[] lstDays = { ResourceStrings.GetString(537416390), ResourceStrings.GetString(537416392), ResourceStrings.GetString(537416370), ResourceStrings.GetString(537416356), ResourceStrings.GetString(537416366), ResourceStrings.GetString(537416336), ResourceStrings.GetString(537416346) };

        /// <summary>
        /// Read only from the registry source. A policy-file load leaves both this flag and the
        /// list unchanged.
        /// </summary>
        public bool bUseProgramsWhiteList;
        private List<string> programsWhiteList;

        public PrivaLio.AgentState.PowerEnum standbyAction = PrivaLio.AgentState.PowerEnum.HibernateOrStand;
        public bool keepRunningIfUpdates = true;
        public bool allowPostpone = true;
        /// <summary>
        /// Loaded only in the full version, as text parsed with Int32.TryParse. Text that does not
        /// parse keeps the current value, 180 by default.
        /// </summary>
        public int waitForUserAnswer = 180;
        /// <summary>
        /// The constructor turns a loaded 0 back into 0.10, so a cost of exactly zero is not kept.
        /// </summary>
        public double kilowattHourCost = 0.10;
        public string currentCurrencyName = ResourceStrings.GetString(537424787);

        public bool useSMTPAuth =false;
        public bool useSSL = false;
        public bool useSSLImplicit = false;


        /// <summary>
        /// Returns the held list itself, not a copy. Adding to it changes what
        /// WriteProgramsWhiteList serialises on the next save.
        /// </summary>
        public List<string> GetProgramsWhiteList()
        {
            return programsWhiteList;
        }

        /// <summary>
        /// Keeps the caller's list reference, so later changes the caller makes to that list reach
        /// these settings.
        /// </summary>
        public void SetProgramsWhiteList(List<string> pars)
        {
            programsWhiteList = pars;
        }

        /// <summary>
        /// Builds the separator-terminated string of computers allowed to run the agent. Names
        /// already stored as licensed are kept, then computers from GetManagedComputers that are
        /// not yet listed are appended while the count allows it. The loop body returns on its
        /// first pass, so it runs once.
        /// </summary>
        internal string OnlyAddLicensedComputers()
        {
            string res = string.Empty;
            while (true)
            {
                //уже есть лицензированные
                List<string> currComps = new List<string>(GetLicensedComputers());

                try
                {
                    List<string> newcomps = new List<string>(GetManagedComputers().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));

                    int licenseCount = GetLicenseCount();

                    // Outside the full version the limit is fixed at 50, whatever Program.m_lh
                    // holds. In the full version a license text that does not parse gives 0, which
                    // admits one new name only when no name is stored.
                    if (Program.m_bFullVersion == false)
                        licenseCount = 50;

                    Trace.TraceInformation(ResourceStrings.GetString(537427726) + licenseCount.ToString());

                    foreach (string s in newcomps)
                    {
                        // Stored names are lowercased by GetLicensedComputers, so each new name is
                        // lowercased before the comparison. A name is added while the list has at
                        // most licenseCount entries, so it can end with licenseCount + 1. With
                        // licenseCount 2 and one stored name, two new names pass (at counts 1 and
                        // 2) and a third is refused at count 3.
                        if (!currComps.Contains(s.ToLower()) && currComps.Count <= licenseCount)
                            currComps.Add(s);
                    }
                }
                catch (Exception ex)
                {
                    // If reading the managed computers fails, the stored licensed names are still
                    // returned, so a domain error does not shrink the list.
                    Trace.TraceWarning(ResourceStrings.GetString(537427892) + ex.ToString());
                }

                // Each name is followed by the separator resource, so a non-empty result ends with
                // one. An empty list yields an empty string.
                foreach (string s in currComps)
                    res += s + ResourceStrings.GetString(537415843);

                return res;
            }
        }

        /// <summary>
        /// TryParse sets licenseCount to 0 when Program.m_lh.licenseCount is null or not a number.
        /// GetManagedComputers treats 0 as no limit.
        /// </summary>
        private int GetLicenseCount()
        {
            int licenseCount = 0;

            bool result = Int32.TryParse(Program.m_lh.licenseCount, out licenseCount);

            return licenseCount;
        }

        /// <summary>
        /// Reads the licensed list from the root key, splits it on ';', drops empty parts and
        /// lowercases each name. If the key is missing, OpenSubKey returns null and GetValue
        /// throws; the catch turns that into an empty list.
        /// </summary>
        private List<string> GetLicensedComputers()
        {
            try
            {
                // получить список лицензированных комп
                RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Program.sRootRegKey,
                                                                                 Microsoft.Win32.RegistryKeyPermissionCheck
                                                                                     .ReadWriteSubTree);

                string strComps = regKey.GetValue(ResourceStrings.GetString(537418318), string.Empty).ToString();

                List<string> strCompsLst = new List<string>(strComps.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries));

                return strCompsLst.ConvertAll(delegate(string s) { return s.ToLower(); });
            }
            catch (Exception ex)
            {
                Trace.TraceError(ResourceStrings.GetString(537427843) + ex);
                return new List<string>();
            }
        }

        /// <summary>
        /// Lists the computers this console manages, as a separator-terminated string, from the
        /// chosen OUs or the whole domain. Excluded names are removed, domain suffixes are
        /// stripped, and the list is cut to the allowed count. WriteSettings stores this result as
        /// the licensed list that OnlyAddLicensedComputers and GetLicensedComputers read.
        /// </summary>
        private string GetManagedComputers()
        {
            StringBuilder sResult = new StringBuilder();
            List<string> lst = new List<string>();
            try
            {
                IEnumerable<string> domcomps;

                // With bSavePowerOU the search covers only savePowerOUs; otherwise every computer
                // of strDomainName is taken.
                if (bSavePowerOU)
                    domcomps =
                        PrivaLio.NetWork.DomainComputers.GetOUsComputers(savePowerOUs, true);
                else domcomps = PrivaLio.NetWork.DomainComputers.GetDomainComputers(strDomainName, true);

                if (bExclComp)
                {
                    // The exclusion names lose their domain suffixes before FilterComputers runs,
                    // while the found names lose theirs only afterwards, on the next line.
                    domcomps = PrivaLio.NetWork.DomainComputers.FilterComputers(domcomps,
                                                                                  PrivaLio.NetWork.DomainComputers.
                                                                                      RemoveDomainSuffixes(exclCompsNames));
                }
                domcomps = PrivaLio.NetWork.DomainComputers.RemoveDomainSuffixes(domcomps);
                lst.AddRange(domcomps);

                // The 50 cap applies only when a non-full version finds more than 50 names. Any
                // other case falls to the license check, including a non-full version with 50 or
                // fewer. For example, a non-full version with 30 names and a license count of 20
                // is cut to 20.
                if (Program.m_bFullVersion == false && lst.Count > 50)
                    lst.RemoveRange(50, lst.Count - 50);
                else
                {
                    int licenseCount = GetLicenseCount();
                    // A license count of 0, as from unparsable text, leaves the list uncut.
                    if (lst.Count > licenseCount && licenseCount != 0)
                    {
                        lst.RemoveRange(licenseCount, lst.Count - licenseCount);
                    }
                }

                // Each name gets a trailing separator, matching the layout that
                // WriteExcludedComputers uses.
                foreach (string s in lst)
                    sResult.Append(s + ResourceStrings.GetString(537415843));
            }
            catch (Exception ex)
            {
                // A failure before the final loop leaves the builder empty, so an empty string is
                // returned and stored as the licensed list.
                Trace.WriteLine(ex.ToString());
            }
            return sResult.ToString();
        }

        /// <summary>
        /// Copies this object's share paths and Program's product settings into the static
        /// ConfInit, so the most recent call decides what ConfInit holds. Call it again after
        /// changing dirUNCShareMsiAgent. The policy-file callback is installed only when none is
        /// set, so a callback set elsewhere is kept.
        /// </summary>
        public void ConfigureUBStyle()
        {
            if(ConfiguratorUBStyle.ConfInit.PolFileSetValuesCallback == null)
            {
                ConfiguratorUBStyle.ConfInit.PolFileSetValuesCallback = new ConfiguratorUBStyle.PolFileSettingDelegate(PolFileSetting.SetValues);
            }
            
            ConfiguratorUBStyle.ConfInit.nameShareMsiAgentDefault = nameShareMsiAgentDefault;
            ConfiguratorUBStyle.ConfInit.dirUNCShareMsiAgentDefault = dirUNCShareMsiAgentDefault;
            ConfiguratorUBStyle.ConfInit.dirLocalShareMsiAgentDefault = dirLocalShareMsiAgentDefault;
            ConfiguratorUBStyle.ConfInit.nameMsiFile = nameMsiFile;
            ConfiguratorUBStyle.ConfInit.dirUNCShareMsiAgent = dirUNCShareMsiAgent;
            ConfiguratorUBStyle.ConfInit.sRootRegKey = Program.sRootRegKey;
            ConfiguratorUBStyle.ConfInit.sAgentRegKey = Program.sAgentRegKey;
            ConfiguratorUBStyle.ConfInit.m_bFullVersion = Program.m_bFullVersion;
            ConfiguratorUBStyle.ConfInit.agProduct = Program.WELVEVIKAgent;
            ConfiguratorUBStyle.ConfInit.productcode = Program.productcode;
            ConfiguratorUBStyle.ConfInit.productname = Program.productname;
            ConfiguratorUBStyle.ConfInit.gpoDisplayName = Program.gpoDisplayName;

        }

        /// <summary>
        /// Loads the settings, then fills empty SMTP fields from defaults. The steps run in a fixed
        /// order: load, then defaults, then ConfInit, so that defaults fill only what the registry
        /// left empty and ConfInit sees the loaded share.
        /// </summary>
        public TaskInfo()
        {
            Trace.TraceInformation(Program.MethodName());

            // Set before ReadSettings so the white list is not null when the registry key or value
            // is missing. LoadFromSource replaces it when the registry holds one.
            SetProgramsWhiteList(new List<string>());

            bUseProgramsWhiteList = false;
            
            ReadSettings();
            
            m_arrAdminAddrs = new System.Collections.ArrayList();

            // A missing SMTP value makes LoadFromSource set the port to 0, which becomes 25 here.
            if (m_nSmtpPort == 0)
                m_nSmtpPort = 25;

            if (kilowattHourCost == 0f)
                kilowattHourCost = 0.10;

            string sDomain = string.Empty;

            // strDomainName has already been filled by ReadDomainName from the registry, the
            // environment variable or Environment.UserDomainName. The environment variable is read
            // again here only if it is still empty. The result is lowercased for the address
            // defaults below.
            if (string.IsNullOrEmpty(strDomainName))
                sDomain = Environment.GetEnvironmentVariable(ResourceStrings.GetString(537414140));
            else
                sDomain = strDomainName;

            if (!string.IsNullOrEmpty(sDomain))
                sDomain = sDomain.ToLower();

            // With no server configured, the lowercased domain name is used as the server.
            if (string.IsNullOrEmpty(m_strSmtpServer))
                m_strSmtpServer = sDomain;

            if (!string.IsNullOrEmpty(sDomain)) //we are in domain
            {
                // Each address default is the user name, a resource separator and the domain. It
                // is applied only when the field is empty, so values from the registry win. The
                // auth user falls back to the SMTP user.
                if (string.IsNullOrEmpty(m_strSmtpUser))
                    m_strSmtpUser = Environment.UserName + ResourceStrings.GetString(537424302) + sDomain;
               
                if (string.IsNullOrEmpty(m_strSmtpUserFrom))
                    m_strSmtpUserFrom = Environment.UserName + ResourceStrings.GetString(537424302) + sDomain;
               
                if (string.IsNullOrEmpty(m_strSmtpAuthUser))
                    m_strSmtpAuthUser = m_strSmtpUser;
            }
            else
            {
                // Without a domain, both addresses are set unconditionally to a resource value,
                // replacing anything loaded from the registry.
                m_strSmtpUser = ResourceStrings.GetString(537426989);
                m_strSmtpUserFrom = ResourceStrings.GetString(537426989);
            }

            m_arrAdminAddrs.Add(m_strSmtpUser);

            // Runs after loading so that ConfInit receives the loaded dirUNCShareMsiAgent rather
            // than the default.
            ConfigureUBStyle();

            Trace.TraceInformation(Program.MethodName() + ResourceStrings.GetString(537425066));
        }
        
        /// <summary>
        /// The registry is always the source here. Policy-file values are read only when a caller
        /// invokes LoadFromSource with PolFile.
        /// </summary>
        private void ReadSettings()
        {
            Trace.TraceInformation(Program.MethodName() + ResourceStrings.GetString(537425061));

            strDomainName = ReadDomainName();

            LoadFromSource(strDomainName, SettingsSource.Registry);

            Trace.TraceInformation(Program.MethodName() + ResourceStrings.GetString(537425066));
        }

        /// <summary>
        /// Tries three sources in order and stops at the first non-empty one: the registry value
        /// (which defaults to the current field), the environment variable named by resource
        /// 537414140, and then Environment.UserDomainName. It also writes strDomainName directly,
        /// besides returning the value.
        /// </summary>
        private string ReadDomainName()
        {
            RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Program.sRootRegKey);
            if (regKey != null)
            {
                strDomainName = regKey.GetValue(ResourceStrings.GetString(537427760), strDomainName).ToString();
                Trace.TraceInformation(ResourceStrings.GetString(537426949) + strDomainName);
            }
            else
                Trace.TraceWarning(Program.MethodName() + ResourceStrings.GetString(537427186) + Program.sRootRegKey);

            if (String.IsNullOrEmpty(strDomainName))
            {
                strDomainName = Environment.GetEnvironmentVariable(ResourceStrings.GetString(537414140));
                Trace.TraceInformation(ResourceStrings.GetString(537427161) + strDomainName);
            }

            if (String.IsNullOrEmpty(strDomainName))
            {
                strDomainName = Environment.UserDomainName;
                Trace.TraceInformation(ResourceStrings.GetString(537427127) + strDomainName);
            }
            
            return strDomainName;
        }

        /// <summary>
        /// Returns false and changes no setting when the registry key, or for PolFile the GPO,
        /// cannot be opened. Otherwise settings are read in a fixed order. With PolFile, a value
        /// found in the policy file replaces the field and a missing one keeps the current field;
        /// either way the result is written back to the root key with SetRegistryValue. The white
        /// list, SMTP and currency settings have no PolFile branch. Parse exceptions are not caught
        /// and leave fields read before them already changed.
        /// </summary>
        public bool LoadFromSource(string domainName, SettingsSource source)
        {
            Trace.TraceInformation(Program.MethodName() + ResourceStrings.GetString(537427100) + source);

            bool retVal = true;

            bool regkeyOnly = false;
            RegistryKey regKey = null;
            PolFileManager polmanager = null;

            if (source == SettingsSource.PolFile)
            {
                GPOManager gpomanager = null;
                try
                {
                    // domainName selects the domain in which the GPO named by
                    // Program.gpoDisplayName is looked up. If that fails, the null gpomanager
                    // below makes the method return false.
                    gpomanager = new GPOManager(Program.gpoDisplayName, domainName, false);
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning(ResourceStrings.GetString(537425689) + ex.ToString());
                }

                polmanager = new PolFileManager();

                if (polmanager == null || gpomanager == null || gpomanager.gpo == null)
                {
                    regkeyOnly = true;
                    retVal = false;
                    Trace.TraceWarning(Program.MethodName() + ResourceStrings.GetString(537425918) + (polmanager == null) + (gpomanager == null));
                }
                else
                {
                    // The policy file is opened only when the GPO object exists. Its path is the
                    // GPO's base path plus a resource suffix.
                    string filePath = gpomanager.BaseGpoPath() + ResourceStrings.GetString(537425846);
                    Trace.TraceInformation(ResourceStrings.GetString(537425833) + filePath);
                    polmanager.OpenPolFile(filePath, PolType.Machine);
                }
                try
                {
                    // With the policy file as source, the key is opened for writing so the values
                    // can be mirrored. If it fails, regKey stays null, and nothing is loaded and
                    // false is returned, as for the registry source.
                    regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Program.sRootRegKey,
                                                                              Microsoft.Win32.RegistryKeyPermissionCheck.
                                                                                  ReadWriteSubTree);
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning(ResourceStrings.GetString(537427313) + ex.ToString());
                }
                if (regKey == null)
                {
                    regkeyOnly = true;
                    retVal = false;
                    Trace.TraceWarning(Program.MethodName() + ResourceStrings.GetString(537427186) + Program.sRootRegKey);
                }
            }
            else
                if(source == SettingsSource.Registry)
                {
                    // Opened read-only, since the registry source only reads. A missing key
                    // returns null, which makes the method return false.
                    regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Program.sRootRegKey);
                    if(regKey == null)
                    {
                        regkeyOnly = true;
                        retVal = false;
                        Trace.TraceWarning(Program.MethodName() + ResourceStrings.GetString(537427186) + Program.sRootRegKey);
                     
                    }else
                        Trace.TraceInformation(ResourceStrings.GetString(537427293) + regKey.Name);
                }
            if (!regkeyOnly)
            {
                // Always read from the registry, even with PolFile as the source. WriteSettings
                // does not write it.
                bBackupGPO_off = Convert.ToBoolean(regKey.GetValue(ResourceStrings.GetString(537427271), false).ToString());

                // Policy entries are looked up as the agent's root key path plus a per-setting
                // resource suffix. Their registry copies use the value names that WriteSettings
                // writes.
                string rootKeySrv = Program.WELVEVIKAgent.sRootRegKey;

                PolValue pol = null;

                //bSavePower

                if (source == SettingsSource.Registry)
                    bSavePower = Convert.ToBoolean(regKey.GetValue(ResourceStrings.GetString(537424278), bSavePower).ToString());
                else if (source == SettingsSource.PolFile)
                // if GPO active
                {
                    pol = polmanager.Get(rootKeySrv + ResourceStrings.GetString(537427251), PolType.Machine);
                    // Convert.ToBoolean throws FormatException unless the text is a boolean
                    // string, and nothing in this method catches it.
                    bSavePower = Convert.ToBoolean(pol != null ? pol.GetDataAsString() : bSavePower.ToString());
                    SetRegistryValue(regKey, ResourceStrings.GetString(537424278), bSavePower.ToString());
                }

                //dirUNCShareMsiAgent
                if (source == SettingsSource.Registry)
                    dirUNCShareMsiAgent = regKey.GetValue(ResourceStrings.GetString(537427805), dirUNCShareMsiAgent).ToString();
                else if (source == SettingsSource.PolFile)
                // if GPO active
                {
                    pol = polmanager.Get(rootKeySrv + ResourceStrings.GetString(537427244), PolType.Machine);
                    dirUNCShareMsiAgent = pol != null ? pol.GetDataAsString() : dirUNCShareMsiAgent;
                    SetRegistryValue(regKey, ResourceStrings.GetString(537427805), dirUNCShareMsiAgent);
                }
                // WriteSettings stores the share combined with nameMsiFile under this value name.
                // When the value ends with the resource suffix, GetDirectoryName drops the last
                // path component. It returns null for a root path, and the static default is used
                // then.
                if (dirUNCShareMsiAgent.EndsWith(ResourceStrings.GetString(537427200)))
                {
                    dirUNCShareMsiAgent = System.IO.Path.GetDirectoryName(dirUNCShareMsiAgent);
                    if (dirUNCShareMsiAgent == null)
                        dirUNCShareMsiAgent = dirUNCShareMsiAgentDefault;
                }

                //bExclComp
                string comps = string.Empty;
                string compnames = string.Empty;

                if (source == SettingsSource.Registry)
                {
                    // Unlike the other flags this uses bool.Parse. Text that is not a boolean
                    // throws FormatException out of the method.
                    bExclComp = bool.Parse(regKey.GetValue(ResourceStrings.GetString(537427617), bExclComp).ToString());
                    comps = regKey.GetValue(ResourceStrings.GetString(537427608), string.Empty).ToString();
                    compnames = regKey.GetValue(ResourceStrings.GetString(537427836), string.Empty).ToString();
                }
                else if (source == SettingsSource.PolFile)
                // if GPO active
                {
                    pol = polmanager.Get(rootKeySrv + ResourceStrings.GetString(537427211), PolType.Machine);
                    bExclComp = Convert.ToBoolean(pol != null ? pol.GetDataAsString() : bExclComp.ToString());
                    SetRegistryValue(regKey, ResourceStrings.GetString(537427617), bExclComp.ToString());

                    pol = polmanager.Get(rootKeySrv + ResourceStrings.GetString(537427427), PolType.Machine);
                    comps = pol != null ? pol.GetDataAsString() : string.Empty;
                    SetRegistryValue(regKey, ResourceStrings.GetString(537427608), comps);

                    pol = polmanager.Get(rootKeySrv + ResourceStrings.GetString(537427392), PolType.Machine);
                    compnames = pol != null ? pol.GetDataAsString() : string.Empty;
                    SetRegistryValue(regKey, ResourceStrings.GetString(537427836), compnames);
                }

                // Parsing appends to exclComps and exclCompsNames rather than replacing them, so
                // loading twice into one instance lists each entry twice. The returned text is
                // only used for tracing.
                string strComps = ParseExcludedComputers(comps, compnames);

                if (source == SettingsSource.Registry)
                {
                    bUseProgramsWhiteList = Convert.ToBoolean(regKey.GetValue(ResourceStrings.GetString(537427362), bUseProgramsWhiteList).ToString());

                    // A missing value yields an empty string for ReadProgramsWhiteList. Any
                    // failure there gives an empty list rather than an exception.
                    SetProgramsWhiteList(ReadProgramsWhiteList(regKey.GetValue(ResourceStrings.GetString(537427333), string.Empty).ToString()));
                }
                

                //bUseSpecifiedUsers
                string strUser = string.Empty;
                string strUserNames = string.Empty;

                if (source == SettingsSource.Registry)
                {
                    bUseSpecifiedUsers = Convert.ToBoolean(regKey.GetValue(ResourceStrings.GetString(537427706), bUseSpecifiedUsers).ToString());
                    strUser = regKey.GetValue(ResourceStrings.GetString(537427666), string.Empty).ToString();
                    strUserNames = regKey.GetValue(ResourceStrings.GetString(537427663), string.Empty).ToString();
                }
                else if (source == SettingsSource.PolFile)
                // if GPO active
                {
                    pol = polmanager.Get(rootKeySrv + ResourceStrings.GetString(537426557), PolType.Machine);
                    bUseSpecifiedUsers = Convert.ToBoolean(pol != null ? pol.GetDataAsString() : bUseSpecifiedUsers.ToString());
                    SetRegistryValue(regKey, ResourceStrings.GetString(537427706), bUseSpecifiedUsers.ToString());

                    pol = polmanager.Get(rootKeySrv + ResourceStrings.GetString(537426518), PolType.Machine);
                    strUser = pol != null ? pol.GetDataAsString() : string.Empty;
                    SetRegistryValue(regKey, ResourceStrings.GetString(537427666), strUser);

                    pol = polmanager.Get(rootKeySrv + ResourceStrings.GetString(537426508), PolType.Machine);
                    strUserNames = pol != null ? pol.GetDataAsString() : string.Empty;
                    SetRegistryValue(regKey, ResourceStrings.GetString(537427663), strUserNames);
                }

                // Appends to specifiedUsers and specifiedUsersNames, as the exclusion parse does.
                // The returned text is only traced.
                string strUsers = ParseSpecifiedUsers(strUser, strUserNames);

                //SMTP OPTIONS
                if (source == SettingsSource.Registry)
                {
                    try
                    {
                        // Without a default, GetValue returns null for a missing value and
                        // ToString throws NullReferenceException. The catch then resets all five
                        // auth fields, including those already read. bool.TryParse writes false
                        // whenever the text does not parse.
                        bool.TryParse(regKey.GetValue(ResourceStrings.GetString(537426471)).ToString(), out useSMTPAuth);
                        m_strSmtpAuthUser = regKey.GetValue(ResourceStrings.GetString(537426449)).ToString();
                        // The password is stored encoded with PrivaLio.AD_Utils.EncodeString in
                        // WriteSettings and decoded here.
                        m_strSmtpPass = PrivaLio.AD_Utils.DecodeString(regKey.GetValue(ResourceStrings.GetString(537426444)).ToString());
                        bool.TryParse(regKey.GetValue(ResourceStrings.GetString(537426663)).ToString(), out useSSL);
                        bool.TryParse(regKey.GetValue(ResourceStrings.GetString(537426644)).ToString(), out useSSLImplicit);
                    }
                    catch (NullReferenceException)
                    {
                        useSMTPAuth = false;
                        m_strSmtpAuthUser = string.Empty;
                        m_strSmtpPass = string.Empty;
                        useSSL = false;
                        useSSLImplicit = false;
                    }
                }

                if (source == SettingsSource.Registry)
                {
                    try
                    {
                        bool.TryParse(regKey.GetValue(ResourceStrings.GetString(537426625)).ToString(), out dailyReports);
                        m_strSmtpUserFrom = regKey.GetValue(ResourceStrings.GetString(537426619)).ToString();
                        m_strSmtpUser = regKey.GetValue(ResourceStrings.GetString(537426582)).ToString();
                        // The raw value is cast, which matches the DWORD that WriteSettings stores
                        // for an int. A value of another registry type raises
                        // InvalidCastException, which this catch does not handle.
                        m_nSmtpPort = (int) regKey.GetValue(ResourceStrings.GetString(537426565));
                        m_strSmtpServer = regKey.GetValue(ResourceStrings.GetString(537426804)).ToString();
                    }
                    catch (NullReferenceException)
                    {
                        // One missing value clears all four fields, even those read before it.
                        // dailyReports keeps whatever TryParse produced.
                        m_strSmtpUserFrom = string.Empty;
                        m_strSmtpUser = string.Empty;
                        m_nSmtpPort = 0;
                        m_strSmtpServer = string.Empty;
                    }
                }

                // report time
                if (source == SettingsSource.Registry)
                {
                    // The default is the current time formatted in the same pattern that
                    // WriteSettings uses. ParseTime falls back to the current field if the stored
                    // text does not parse.
                    string sDate = regKey.GetValue(ResourceStrings.GetString(537424262), businessHoursFrom.ToString(ResourceStrings.GetString(537426789))).ToString();
                    businessHoursFrom = ParseTime(sDate, ResourceStrings.GetString(537424262), businessHoursFrom);

                    sDate = regKey.GetValue(ResourceStrings.GetString(537427582), businessHoursTo.ToString(ResourceStrings.GetString(537426789))).ToString();
                    businessHoursTo = ParseTime(sDate, ResourceStrings.GetString(537427582), businessHoursTo);
                    try
                    {
                        businessDays =
                            regKey.GetValue(ResourceStrings.GetString(537427540), businessDays).ToString();
                    }
                    catch (Exception)
                    {
                        businessDays = string.Empty;
                    }
                }
                else if (source == SettingsSource.PolFile)
                // if GPO active
                {
                    pol = polmanager.Get(rootKeySrv + ResourceStrings.GetString(537426797), PolType.Machine);
                    string sDate = pol != null ? pol.GetDataAsString() : businessHoursFrom.ToString(ResourceStrings.GetString(537426789));
                    businessHoursFrom = ParseTime(sDate, ResourceStrings.GetString(537424262), businessHoursFrom);
                    // The raw policy text is copied to the registry, not the parsed time. An
                    // unparsable entry is therefore mirrored while the field keeps its previous
                    // value.
                    SetRegistryValue(regKey, ResourceStrings.GetString(537424262), sDate);

                    pol = polmanager.Get(rootKeySrv + ResourceStrings.GetString(537426758), PolType.Machine);
                    sDate = pol != null ? pol.GetDataAsString() : businessHoursTo.ToString(ResourceStrings.GetString(537426789));
                    businessHoursTo = ParseTime(sDate, ResourceStrings.GetString(537427582), businessHoursTo);
                    SetRegistryValue(regKey, ResourceStrings.GetString(537427582), sDate);


                    pol = polmanager.Get(rootKeySrv + ResourceStrings.GetString(537426749), PolType.Machine);
                    businessDays = pol != null ? pol.GetDataAsString() : businessDays;
                    SetRegistryValue(regKey, ResourceStrings.GetString(537427540), businessDays);
                }

                //power

                if (source == SettingsSource.Registry)
                {
                    // int.Parse throws on text that is not a number. The cast to PowerEnum does
                    // not check the range, so any integer becomes a value of the enum.
                    standbyAction =
                        (PrivaLio.AgentState.PowerEnum) int.Parse(regKey.GetValue(ResourceStrings.GetString(537427527), (int) standbyAction).ToString());
                    keepRunningIfUpdates =
                        Convert.ToBoolean(regKey.GetValue(ResourceStrings.GetString(537427507), keepRunningIfUpdates).ToString());
                    allowPostpone = Convert.ToBoolean(regKey.GetValue(ResourceStrings.GetString(537427478), allowPostpone).ToString());
                }
                else if (source == SettingsSource.PolFile)
                // if GPO active
                {
                    pol = polmanager.Get(rootKeySrv + ResourceStrings.GetString(537426729), PolType.Machine);
                    // The enum is written back as its integer text, the same form that
                    // WriteSettings stores and that int.Parse reads.
                    standbyAction = pol != null ? (PrivaLio.AgentState.PowerEnum) int.Parse(pol.GetDataAsString()) : standbyAction;
                    SetRegistryValue(regKey, ResourceStrings.GetString(537427527), ((int) standbyAction).ToString());

                    pol = polmanager.Get(rootKeySrv + ResourceStrings.GetString(537426694), PolType.Machine);
                    keepRunningIfUpdates = Convert.ToBoolean(pol != null ? pol.GetDataAsString() : keepRunningIfUpdates.ToString());
                    SetRegistryValue(regKey, ResourceStrings.GetString(537427507), keepRunningIfUpdates.ToString());

                    pol = polmanager.Get(rootKeySrv + ResourceStrings.GetString(537426938), PolType.Machine);
                    allowPostpone = Convert.ToBoolean(pol != null ? pol.GetDataAsString() : allowPostpone.ToString());
                    SetRegistryValue(regKey, ResourceStrings.GetString(537427478), allowPostpone.ToString());
                }

                if (source == SettingsSource.Registry)
                    currentCurrencyName = regKey.GetValue(ResourceStrings.GetString(537426903), currentCurrencyName).ToString();

                string sKwCost = string.Empty;

                if (source == SettingsSource.Registry)
                {
                    // The default is the double itself. Its ToString and the TryParse below both
                    // use the current culture, so a value written and read on the same machine
                    // round-trips: 0.1 becomes "0.1" or "0,1" and parses back. Text that does not
                    // parse keeps the current cost.
                    sKwCost = regKey.GetValue(ResourceStrings.GetString(537426893), kilowattHourCost).ToString();
                }
                else if (source == SettingsSource.PolFile)
                {
                    pol = polmanager.Get(rootKeySrv + ResourceStrings.GetString(537426852), PolType.Machine);
                    sKwCost = pol != null ? pol.GetDataAsString() : kilowattHourCost.ToString();
                    SetRegistryValue(regKey, ResourceStrings.GetString(537426893), sKwCost);
                }

                double kwCost;
                if (double.TryParse(sKwCost, out kwCost))
                    kilowattHourCost = kwCost;
                else
                    Trace.TraceInformation(ResourceStrings.GetString(537426844) + sKwCost);

                Trace.TraceInformation(Environment.NewLine + ResourceStrings.GetString(537426007) + bBackupGPO_off +
                                       Environment.NewLine + ResourceStrings.GetString(537425996) + bSavePower +
                                       Environment.NewLine + ResourceStrings.GetString(537425981) + domainName +
                                       Environment.NewLine + ResourceStrings.GetString(537425967) + bExclComp +
                                       Environment.NewLine + ResourceStrings.GetString(537425927) + strComps +
                                       Environment.NewLine + ResourceStrings.GetString(537426148) + bUseSpecifiedUsers +
                                       Environment.NewLine + ResourceStrings.GetString(537426141) + strUsers +
                                       Environment.NewLine + ResourceStrings.GetString(537426123) + businessHoursFrom.ToString(ResourceStrings.GetString(537426789)) +
                                       Environment.NewLine + ResourceStrings.GetString(537426092) + businessHoursTo.ToString(ResourceStrings.GetString(537426789)) +
                                       Environment.NewLine + ResourceStrings.GetString(537426075) + businessDays +
                                       Environment.NewLine + ResourceStrings.GetString(537426295) + GetProgramsWhiteList()
                                       );

                // OU selection and the wait time are loaded only in the full version. The standby,
                // update and postpone settings above are loaded in every version but traced only
                // here.
                if (Program.m_bFullVersion)
                {
                    if (source == SettingsSource.Registry)
                        bSavePowerOU = Convert.ToBoolean(regKey.GetValue(ResourceStrings.GetString(537427745), bSavePowerOU).ToString());
                    else if (source == SettingsSource.PolFile)
                    {
                        pol = polmanager.Get(rootKeySrv + ResourceStrings.GetString(537426278), PolType.Machine);
                        bSavePowerOU = Convert.ToBoolean(pol != null ? pol.GetDataAsString() : bSavePowerOU.ToString());
                        SetRegistryValue(regKey, ResourceStrings.GetString(537427745), bSavePowerOU.ToString());
                    }

                    string comps2 = string.Empty;

                    if (source == SettingsSource.Registry)
                        comps2 = regKey.GetValue(ResourceStrings.GetString(537427731), string.Empty).ToString();
                    else if (source == SettingsSource.PolFile)
                    {
                        pol = polmanager.Get(rootKeySrv + ResourceStrings.GetString(537426257), PolType.Machine);
                        comps2 = pol != null ? pol.GetDataAsString() : string.Empty;
                        SetRegistryValue(regKey, ResourceStrings.GetString(537427731), comps2);
                    }

                    // Appends each OU to savePowerOUs; the returned text is the raw string, for
                    // tracing.
                    string strComps2 = ParseSavePowerOUs(comps2);

                    string sWaitForUserAnswer = string.Empty;

                    if (source == SettingsSource.Registry)
                    {
                        sWaitForUserAnswer = regKey.GetValue(ResourceStrings.GetString(537427458), waitForUserAnswer).ToString();
                    }
                    else if (source == SettingsSource.PolFile)
                    {
                        pol = polmanager.Get(rootKeySrv + ResourceStrings.GetString(537426253), PolType.Machine);
                        sWaitForUserAnswer = pol != null ? pol.GetDataAsString() : waitForUserAnswer.ToString();
                        SetRegistryValue(regKey, ResourceStrings.GetString(537427458), sWaitForUserAnswer);
                    }

                    int wfua;
                    if (Int32.TryParse(sWaitForUserAnswer, out wfua))
                        waitForUserAnswer = wfua;
                    else
                        Trace.TraceInformation(ResourceStrings.GetString(537426214) + sWaitForUserAnswer);

                    Trace.TraceInformation(Environment.NewLine + ResourceStrings.GetString(537426426) + bSavePowerOU +
                                           Environment.NewLine + ResourceStrings.GetString(537426389) + strComps2 +
                                           Environment.NewLine + ResourceStrings.GetString(537426369) + standbyAction +
                                           Environment.NewLine + ResourceStrings.GetString(537426366) + keepRunningIfUpdates +
                                           Environment.NewLine + ResourceStrings.GetString(537426322) + allowPostpone +
                                           Environment.NewLine + ResourceStrings.GetString(537426319) + waitForUserAnswer
                                           );
                }
                // Reached only when the key was opened, so regKey is not null here.
                if (regKey != null)
                    regKey.Close();
            }
            Trace.TraceInformation(Program.MethodName() + ResourceStrings.GetString(537425066));

            return retVal;
        }

        /// <summary>
        /// Writes the value as a string, so flags mirrored from the policy file are stored as
        /// "True" or "False". Convert.ToBoolean reads that form back. A failure is only traced, so
        /// one value that cannot be written does not stop the load.
        /// </summary>
        private void SetRegistryValue(RegistryKey regKey, string valueName, string value)
        {
            try
            {
                regKey.SetValue(valueName, value);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(ResourceStrings.GetString(537421408) + ex.ToString());
            }
        }

        /// <summary>
        /// Splits on each character of the separator resource and drops empty parts, so the
        /// trailing separator that WriteExcludedComputers adds produces no entry. For example,
        /// "a&lt;sep&gt;b&lt;sep&gt;" adds a and b. It returns both raw strings joined by a
        /// newline, for tracing.
        /// </summary>
        private string ParseExcludedComputers(string lstExclComps, string lstExclCompsNames)
        {
            string[] sCompArray = lstExclComps.Split(ResourceStrings.GetString(537415843).ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            foreach (string comp in sCompArray)
                exclComps.Add(comp);

            sCompArray = lstExclCompsNames.Split(ResourceStrings.GetString(537415843).ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            foreach (string comp in sCompArray)
                exclCompsNames.Add(comp);

            string sRes = lstExclComps + Environment.NewLine + lstExclCompsNames;

            return sRes;
        }

        /// <summary>
        /// Uses DateTime.TryParse with the current culture. Text that does not parse is traced
        /// under valueName, and defaultDate is returned.
        /// </summary>
        private DateTime ParseTime(string sDate, string valueName, DateTime defaultDate)
        {
            Trace.TraceInformation(Program.MethodName() + ResourceStrings.GetString(537425061));

            DateTime parsedDate;
            bool res = DateTime.TryParse(sDate, out parsedDate);

            DateTime ret;
            if (!res)
            {
                Trace.TraceInformation(ResourceStrings.GetString(537421384) + valueName + ResourceStrings.GetString(537425138) + sDate);
                ret = defaultDate;
            }
            else ret = parsedDate;

            Trace.TraceInformation(Program.MethodName() + ResourceStrings.GetString(537425066));

            return ret;
        }

        /// <summary>
        /// Works like ParseExcludedComputers on the two user strings: entries are split on the
        /// separator characters, empty parts are dropped, and the rest are appended to the lists.
        /// </summary>
        private string ParseSpecifiedUsers(string lstIncludedUsers, string lstIncludedUsersNames)
        {
            Trace.TraceInformation(Program.MethodName() + ResourceStrings.GetString(537425061));
            string[] sUserArray = lstIncludedUsers.Split(ResourceStrings.GetString(537415843).ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            foreach (string user in sUserArray)
                specifiedUsers.Add(user);

            sUserArray = lstIncludedUsersNames.Split(ResourceStrings.GetString(537415843).ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            foreach (string user in sUserArray)
                specifiedUsersNames.Add(user);

            Trace.TraceInformation(Program.MethodName() + ResourceStrings.GetString(537425066));

            string sRes = lstIncludedUsers + Environment.NewLine + lstIncludedUsersNames;

            return sRes;
        }

        /// <summary>
        /// Returns its input unchanged. Only savePowerOUs gains entries.
        /// </summary>
        private string ParseSavePowerOUs(string lstOUs)
        {
            Trace.TraceInformation(Program.MethodName() + ResourceStrings.GetString(537425061));

            string[] sOUArray = lstOUs.Split(ResourceStrings.GetString(537415843).ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            foreach (string ou in sOUArray)
                savePowerOUs.Add(ou);

            Trace.TraceInformation(Program.MethodName() + ResourceStrings.GetString(537425066));

            return lstOUs;
        }

        #region Save config

        /// <summary>
        /// The loop body breaks on its first pass, so only the root key is written. The agent key
        /// is not touched here.
        /// </summary>
        public void Save()
        {
            while (true)
            {
                // save this in local settings
                SaveToRootKey();

                break;
            }
        }

        /// <summary>
        /// Opens or creates the agent key and calls DeleteSubKeyTree with an empty name on it. A
        /// second CreateSubKey then gives a fresh handle, and the settings are written to it. A UI
        /// subkey gets 1 in the full version and 0 otherwise.
        /// </summary>
        private void SaveToAgentKey()
        {
            RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Program.sAgentRegKey,
                                                                               Microsoft.Win32.RegistryKeyPermissionCheck.
                                                                                   ReadWriteSubTree);
            if (regKey != null)
            {
                regKey.DeleteSubKeyTree(string.Empty);
                regKey.Close();
            }

            regKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Program.sAgentRegKey,
                                                                               Microsoft.Win32.RegistryKeyPermissionCheck.
                                                                                   ReadWriteSubTree);

            WriteSettings(regKey);


            if (regKey != null)
            {
                RegistryKey uiKey = regKey.CreateSubKey(ResourceStrings.GetString(537421341));
                if (uiKey != null)
                {
                    if (Program.m_bFullVersion)
                    {
                        uiKey.SetValue(ResourceStrings.GetString(537425816), 1);
                    }
                    else
                    {
                        uiKey.SetValue(ResourceStrings.GetString(537425816), 0);
                    }
                    uiKey.Close();
                }
                regKey.Close();
            }
        }

        /// <summary>
        /// CreateSubKey opens the root key or creates it. WriteSettings skips writing when the
        /// handle is null.
        /// </summary>
        private void SaveToRootKey()
        {
            RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Program.sRootRegKey,
               Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
            WriteSettings(regKey);
            if (regKey != null)
            {
                regKey.Close();
            }
        }

        /// <summary>
        /// Writes every setting to rk. bool values go to SetValue as objects and are stored as
        /// strings such as "True", while ints are stored as DWORD, which is why the port is read
        /// back with a cast. Settings that are full-version only are written only in that version.
        /// </summary>
        private void WriteSettings(RegistryKey rk)
        {

            Trace.TraceInformation(Program.MethodName() + ResourceStrings.GetString(537425061));

            if (rk != null)
            {
                rk.SetValue(ResourceStrings.GetString(537424278), bSavePower);
                rk.SetValue(ResourceStrings.GetString(537427760), strDomainName);
                // The installer file name is appended here. LoadFromSource strips it again, so the
                // field itself holds only the folder.
                rk.SetValue(ResourceStrings.GetString(537427805), Path.Combine(dirUNCShareMsiAgent, nameMsiFile));
                rk.SetValue(ResourceStrings.GetString(537427617), bExclComp);

                string sComps = WriteExcludedComputers(rk);

                rk.SetValue(ResourceStrings.GetString(537427706), bUseSpecifiedUsers);
                string sUsers = WriteSpecifiedUsers(rk);

                rk.SetValue(ResourceStrings.GetString(537427362), bUseProgramsWhiteList);
                string strEntryNode = WriteProgramsWhiteList(rk);

                rk.SetValue(ResourceStrings.GetString(537424262), businessHoursFrom.ToString(ResourceStrings.GetString(537426789)));
                rk.SetValue(ResourceStrings.GetString(537427582), businessHoursTo.ToString(ResourceStrings.GetString(537426789)));

                rk.SetValue(ResourceStrings.GetString(537427540), businessDays);
                

                rk.SetValue(ResourceStrings.GetString(537426471), useSMTPAuth);
                rk.SetValue(ResourceStrings.GetString(537426449), m_strSmtpAuthUser);
                // Stored encoded; LoadFromSource decodes it with DecodeString. A null password is
                // passed to EncodeString as it is.
                rk.SetValue(ResourceStrings.GetString(537426444), PrivaLio.AD_Utils.EncodeString(m_strSmtpPass));
                rk.SetValue(ResourceStrings.GetString(537426663), useSSL);
                rk.SetValue(ResourceStrings.GetString(537426644), useSSLImplicit);
                rk.SetValue(ResourceStrings.GetString(537426625), dailyReports);
                rk.SetValue(ResourceStrings.GetString(537426582), m_strSmtpUser);
                rk.SetValue(ResourceStrings.GetString(537426619), m_strSmtpUserFrom);
                rk.SetValue(ResourceStrings.GetString(537426565), m_nSmtpPort);
                rk.SetValue(ResourceStrings.GetString(537426804), m_strSmtpServer);

                // Stored as culture-dependent text and read back with double.TryParse.
                rk.SetValue(ResourceStrings.GetString(537426893), kilowattHourCost.ToString());
                rk.SetValue(ResourceStrings.GetString(537426903), currentCurrencyName);

                // The licensed list is recomputed from the directory on every save, and it is
                // computed again for the trace below. Each call queries the domain or OUs anew.
                rk.SetValue(ResourceStrings.GetString(537418318), GetManagedComputers());
                rk.SetValue(ResourceStrings.GetString(537427507), keepRunningIfUpdates);

                Trace.TraceInformation(Environment.NewLine + ResourceStrings.GetString(537425996) + bSavePower +
                                       Environment.NewLine + ResourceStrings.GetString(537427760) + strDomainName +
                                       Environment.NewLine + ResourceStrings.GetString(537427617) + bExclComp +
                                       Environment.NewLine + ResourceStrings.GetString(537421315) + sComps +
                                       Environment.NewLine + ResourceStrings.GetString(537427706) + bUseSpecifiedUsers +
                                       Environment.NewLine + ResourceStrings.GetString(537427666) + sUsers +
                                       Environment.NewLine + ResourceStrings.GetString(537418318) + GetManagedComputers() +
                                       Environment.NewLine + ResourceStrings.GetString(537424262) + businessHoursFrom.ToString(ResourceStrings.GetString(537426789)) +
                                       Environment.NewLine + ResourceStrings.GetString(537427582) + businessHoursTo.ToString(ResourceStrings.GetString(537426789)) +
                                       Environment.NewLine + ResourceStrings.GetString(537427540) + businessDays +
                                       Environment.NewLine + ResourceStrings.GetString(537426295) + strEntryNode +
                                       Environment.NewLine + ResourceStrings.GetString(537427507) + keepRunningIfUpdates);

                // The OU list, standby action, postpone flag and wait time are written only in the
                // full version. standbyAction and waitForUserAnswer are stored as text for
                // int.Parse and TryParse.
                if (Program.m_bFullVersion)
                {
                    rk.SetValue(ResourceStrings.GetString(537427745), bSavePowerOU);
                    string sOUs = WriteSavePowerOUs(rk);

                    rk.SetValue(ResourceStrings.GetString(537427527), ((int)standbyAction).ToString());
                    rk.SetValue(ResourceStrings.GetString(537427478), allowPostpone);
                    rk.SetValue(ResourceStrings.GetString(537427458), waitForUserAnswer.ToString());

                    Trace.TraceInformation(Environment.NewLine + ResourceStrings.GetString(537426426) + bSavePowerOU +
                                           Environment.NewLine + ResourceStrings.GetString(537427731) + sOUs + 
                                           Environment.NewLine + ResourceStrings.GetString(537427527) + standbyAction +
                                           Environment.NewLine + ResourceStrings.GetString(537427478) + allowPostpone +
                                           Environment.NewLine + ResourceStrings.GetString(537427458) + waitForUserAnswer);
                }
            }

            Trace.TraceInformation(Program.MethodName() + ResourceStrings.GetString(537425066));
        }


        /// <summary>
        /// Each entry is followed by the separator resource, so ["a","b"] is stored as
        /// "a&lt;sep&gt;b&lt;sep&gt;". The load drops the empty tail. It returns both strings
        /// joined by a newline, for the trace in WriteSettings.
        /// </summary>
        private string WriteExcludedComputers(RegistryKey regKey)
        {
            string sComps = string.Empty;
            foreach (string s in exclComps)
                sComps += s + ResourceStrings.GetString(537415843);
            regKey.SetValue(ResourceStrings.GetString(537427608), sComps);

            string sCompsNames = string.Empty;
            foreach (string s in exclCompsNames)
                sCompsNames += s + ResourceStrings.GetString(537415843);
            regKey.SetValue(ResourceStrings.GetString(537427836), sCompsNames);

            string sResult = sComps + Environment.NewLine + sCompsNames;
            return sResult;
        }

        /// <summary>
        /// Same layout as WriteExcludedComputers, applied to specifiedUsers and
        /// specifiedUsersNames.
        /// </summary>
        private string WriteSpecifiedUsers(RegistryKey regKey)
        {

            Trace.TraceInformation(Program.MethodName() + ResourceStrings.GetString(537425061));

            string sComps2 = string.Empty;
            foreach (string s in specifiedUsers)
                sComps2 += s + ResourceStrings.GetString(537415843);
            regKey.SetValue(ResourceStrings.GetString(537427666), sComps2);

            string sComps2Names = string.Empty;
            foreach (string s in specifiedUsersNames)
                sComps2Names += s + ResourceStrings.GetString(537415843);
            regKey.SetValue(ResourceStrings.GetString(537427663), sComps2Names);

            Trace.TraceInformation(Program.MethodName() + ResourceStrings.GetString(537425066));

            string sResult = sComps2 + Environment.NewLine + sComps2Names;
            return sResult;
        }

        #endregion

        #region Static Функция очистки реестра

        /// <summary>
        /// Deletes every value under the root key except four names. Names are compared after
        /// ToLower, so a kept name matches in any case as long as its resource string is lowercase.
        /// Every subkey except one is removed through ClearRegistry_Fltr. Each deletion has its own
        /// try, so one failure is traced and the rest continue.
        /// </summary>
        public static void ClearRegistry()
        {
            Trace.TraceInformation(Program.MethodName() + ResourceStrings.GetString(537425061));
            RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Program.sRootRegKey, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

            if (regKey != null)
            {
                string[] subkeyNames = regKey.GetValueNames();
                foreach (string keyName in subkeyNames)
                {
                    try
                    {
                        if (keyName.ToLower() != ResourceStrings.GetString(537421542) && keyName.ToLower() != ResourceStrings.GetString(537425020)
                            && keyName.ToLower() != ResourceStrings.GetString(537425794) && keyName.ToLower() != ResourceStrings.GetString(537425007))
                            regKey.DeleteValue(keyName, false);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceWarning(ResourceStrings.GetString(537421544) + keyName + ex.ToString());
                    }
                }
                subkeyNames = regKey.GetSubKeyNames();
                foreach (string keyName in subkeyNames)
                {
                    try
                    {
                        if (keyName.ToLower() != ResourceStrings.GetString(537421502))
                            ClearRegistry_Fltr(regKey, keyName);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceWarning(ResourceStrings.GetString(537421484) + keyName + ex.ToString());
                    }
                }

                regKey.Close();
                Trace.TraceInformation(Program.MethodName() + ResourceStrings.GetString(537425066));
            }
        }

        /// <summary>
        /// Opens the child only to confirm that it exists, and closes it before DeleteSubKeyTree
        /// removes it and its subkeys. A missing child is skipped.
        /// </summary>
        private static void ClearRegistry_Fltr(RegistryKey rk, string key)
        {
            Trace.TraceInformation(Program.MethodName() + ResourceStrings.GetString(537425061));
            RegistryKey childKey = rk.OpenSubKey(key);
            if (childKey != null)
            {
                childKey.Close();
                rk.DeleteSubKeyTree(key);
            }
            Trace.TraceInformation(Program.MethodName() + ResourceStrings.GetString(537425066));
        }

        #endregion

        /// <summary>
        /// Writes the OUs as a separator-terminated string, which ParseSavePowerOUs splits on load,
        /// and returns it for the trace.
        /// </summary>
        private string WriteSavePowerOUs(RegistryKey regKey)
        {
            Trace.TraceInformation(Program.MethodName() + ResourceStrings.GetString(537425061));

            string ous = string.Empty;

            foreach (string s in savePowerOUs)
                ous += s + ResourceStrings.GetString(537415843);

            regKey.SetValue(ResourceStrings.GetString(537427731), ous);

            Trace.TraceInformation(Program.MethodName() + ResourceStrings.GetString(537425066));

            return ous;
        }

        /// <summary>
        /// Serialises the white list to XML and stores it. If serialising or writing fails, the
        /// error is traced, the old value stays, and an empty string is returned for the trace.
        /// </summary>
        private string WriteProgramsWhiteList(RegistryKey regKey)
        {
            Trace.TraceInformation(Program.MethodName() + ResourceStrings.GetString(537425061));
            string strEntryNode = string.Empty;
            try
            {
                strEntryNode = PrivaLio.XmlUtility.Obj2XmlStr(GetProgramsWhiteList());
                regKey.SetValue(ResourceStrings.GetString(537427333), strEntryNode);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ResourceStrings.GetString(537421689) + ex.ToString());
            }

            Trace.TraceInformation(Program.MethodName() + ResourceStrings.GetString(537425066));
            return strEntryNode;
        }

        /// <summary>
        /// Deserialises the XML stored by WriteProgramsWhiteList. On any exception, the empty list
        /// created above is returned instead.
        /// </summary>
        private List<string> ReadProgramsWhiteList(string xmlContent)
        {
            Trace.TraceInformation(Program.MethodName() + ResourceStrings.GetString(537425061));
            List<string> retList = new List<string>();
            try
            {
                retList = PrivaLio.XmlUtility.XmlStr2Obj<List<string>>(xmlContent);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ResourceStrings.GetString(537421630) + ex.ToString());
            }
            Trace.TraceInformation(Program.MethodName() + ResourceStrings.GetString(537425066));

            return retList;
        }

    }
}
