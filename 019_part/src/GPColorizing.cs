using PrivaLio;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

public sealed partial class RegistrySettings
{
    public bool TraceEnabled = false, ShowDetails = false;

    public List<ListEntry> ErrorRecords = new List<ListEntry>(), WarningRecords = new List<ListEntry>();

    public List<AliasRule> LoadedEntries = new List<AliasRule>();

    public string DefaultLogName = EmbeddedStrings.GetString(-1869971632);

    public List<AliasRule> ExcludedEntries = new List<AliasRule>();

    public bool ForceOverwrite = false;

    public string FilterText = string.Empty;
    public bool RunAtStartup = false;

    public List<string> IncludedNames = new List<string>(), ExcludedNames = new List<string>();
    public bool UseLocalCopy = false;

    public string LogPath = DefaultLogPath, UserDomain = string.Empty;

    public bool ShowTimestamps = false;

    public List<string> ClientNames = new List<string>();
    public bool CheckUpdates = false;

    public List<string> SkipNames = new List<string>(), SkipPaths = new List<string>();

    public bool AutoClose = false;

    public string ConfigPath = string.Empty;

    public RegistrySettings()
    {
        Trace.TraceInformation(Program.GetCallerPrefix());

        Load();

        Trace.TraceInformation(Program.GetCallerPrefix() + EmbeddedStrings.GetString(-1869971570));
    }

    private static string iniFilePath = Program.StartupPath + EmbeddedStrings.GetString(-1869971787);

    private static string aliasSection = EmbeddedStrings.GetString(-1869971837);

    /// <summary>
    /// Runs during static initialisation and relies on iniFilePath being declared above it.
    /// </summary>
    public static string IniValue = IniFileWriter.ReadValue(iniFilePath, EmbeddedStrings.GetString(-1869971822), EmbeddedStrings.GetString(-1869971719), EmbeddedStrings.GetString(-1869971773));

    public static string DefaultText = string.Empty;
    public static string LogFileNameSuffix = EmbeddedStrings.GetString(-1869972185);

    public static string DefaultSubKey = EmbeddedStrings.GetString(-1869972215);

    /// <summary>
    /// Static fields initialise in textual order, so DefaultSubKey must stay declared above this
    /// line; otherwise it is still null here and concatenates as empty.
    /// </summary>
    public static string DefaultLogPath = EmbeddedStrings.GetString(-1869985978) + Environment.MachineName + EmbeddedStrings.GetString(-1869979886) + DefaultSubKey;

    public static string CommonProgramsFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + EmbeddedStrings.GetString(-1869972119);
    public static bool IsInitialized = false;

    private void Load()
    {
        // Alias rules must be loaded before the registry is read, because the excluded-entry
        // loaders resolve names against this list.
        LoadedEntries = AliasRule.ReadFromIni(iniFilePath, aliasSection);

        LoadFromRegistry();

        if (string.IsNullOrEmpty(UserDomain))
        {
            UserDomain = Environment.GetEnvironmentVariable(EmbeddedStrings.GetString(-1869971583));
        }

        // Fallback chain for the domain: the registry value, then the environment variable, then
        // the machine's domain with the suffix appended. The suffix check is case-insensitive
        // through ToUpper.
        if (string.IsNullOrEmpty(UserDomain))
        {
            UserDomain = Environment.UserDomainName;

            if (!UserDomain.ToUpper().EndsWith(EmbeddedStrings.GetString(-1869971475)))
                UserDomain += EmbeddedStrings.GetString(-1869971475);
        }
    }

    private void LoadFromRegistry()
    {
        Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Program.ProductPath);

        // When the product key is absent, every field keeps its initialiser and no default
        // excluded entry is added.
        if (key != null)
        {
            // Bools written with SetValue are stored as "True"/"False" text, hence ToString before
            // converting. Any other text throws FormatException out of the constructor.
            TraceEnabled = Convert.ToBoolean(key.GetValue(EmbeddedStrings.GetString(-1869971486), (object)false).ToString());
            UseLocalCopy = Convert.ToBoolean(key.GetValue(EmbeddedStrings.GetString(-1869981193), (object)false).ToString());
            UserDomain = key.GetValue(EmbeddedStrings.GetString(-1869981582), (object)string.Empty).ToString();
            LogPath = key.GetValue(EmbeddedStrings.GetString(-1869981585), (object)LogPath).ToString();
            // When the stored value ends with this string, its last segment is dropped to get the
            // folder. A root path gives null from GetDirectoryName, so the default is used
            // instead.
            if (LogPath.EndsWith(EmbeddedStrings.GetString(-1869971506)))
            {
                LogPath = Path.GetDirectoryName(LogPath);
                if (LogPath == null) LogPath = DefaultLogPath;
            }
            try
            {
                // Only the parent of LogPath has to exist. A malformed path throws inside Path and
                // also falls back to the default.
                if (!Directory.Exists(Path.GetDirectoryName(LogPath)))
                    LogPath = DefaultLogPath;
            }
            catch
            {
                LogPath = DefaultLogPath;
            }
            CheckUpdates = bool.Parse(key.GetValue(EmbeddedStrings.GetString(-1869981444), (object)false).ToString());
            LoadSkipLists(key);
            ConfigPath = key.GetValue(EmbeddedStrings.GetString(-1869971519), (object)string.Empty).ToString();
            RunAtStartup = Convert.ToBoolean(key.GetValue(EmbeddedStrings.GetString(-1869981536), (object)false).ToString());
            LoadNameFilters(key);

            // The remaining settings are read only in the full version. Otherwise the excluded
            // list is just the single default entry.
            if (Program.IsFullVersion)
            {
                ShowTimestamps = Convert.ToBoolean(key.GetValue(EmbeddedStrings.GetString(-1869981629), (object)false).ToString());

                ShowDetails = Convert.ToBoolean(key.GetValue(EmbeddedStrings.GetString(-1869981666), (object)false).ToString());
                ForceOverwrite = Convert.ToBoolean(key.GetValue(EmbeddedStrings.GetString(-1869981633), (object)false).ToString());
                FilterText = key.GetValue(EmbeddedStrings.GetString(-1869981688), (object)string.Empty).ToString();
                AutoClose = Convert.ToBoolean(key.GetValue(EmbeddedStrings.GetString(-1869979896), (object)false).ToString());
                LoadClientNames(key);
                LoadExcludedEntries(key);
                LoadProfiles(key, ListKind.Error);
                LoadProfiles(key, ListKind.Warning);
            } else
            {
                AddDefaultExcludedEntry();
            }
            key.Close();
        }
    }

    private void LoadSkipLists(Microsoft.Win32.RegistryKey key)
    {
        // Each character of the separator string splits, and empty pieces are dropped, so the
        // trailing separator written on save adds no blank item. An item that contains a separator
        // character comes back as several items.
        string[] values = key.GetValue(EmbeddedStrings.GetString(-1869981493), (object)string.Empty).ToString().Split(EmbeddedStrings.GetString(-1869971502).ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

        foreach (string item in values)
        {
            SkipNames.Add(item);
        }

        values =
            key.GetValue(EmbeddedStrings.GetString(-1869979857), (object)string.Empty).ToString().Split(EmbeddedStrings.GetString(-1869971502).ToCharArray(),
                StringSplitOptions.RemoveEmptyEntries);

        foreach (string item in values)
        {
            SkipPaths.Add(item);
        }
    }

    private void LoadNameFilters(Microsoft.Win32.RegistryKey key)
    {
        string[] values = key.GetValue(EmbeddedStrings.GetString(-1869981553), (object)string.Empty).ToString().Split(EmbeddedStrings.GetString(-1869971502).ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

        foreach (string item in values)
        {
            IncludedNames.Add(item);
        }

        values =
            key.GetValue(EmbeddedStrings.GetString(-1869981541), (object)string.Empty).ToString().Split(EmbeddedStrings.GetString(-1869971502).ToCharArray(),
                StringSplitOptions.RemoveEmptyEntries);

        foreach (string item in values)
        {
            ExcludedNames.Add(item);
        }
    }

    private void AddDefaultExcludedEntry()
    {
        bool found = false;

        foreach (AliasRule rule in LoadedEntries)
        {
            if (rule.Name == EmbeddedStrings.GetString(-1869971926))
            {
                found = true;
                // Stores a new AliasRule built from the name and value, not the object held in
                // LoadedEntries.
                ExcludedEntries.Add(new AliasRule(rule.Name, rule.Value));
                break;
            }
        }

        if (!found)
        {
            Trace.TraceWarning(EmbeddedStrings.GetString(-1869971910));
        }
    }

    private void LoadExcludedEntries(Microsoft.Win32.RegistryKey key)
    {
        bool valueExists = false;

        string[] valueNames = key.GetValueNames();

        foreach (string valueName in valueNames)
        {
            if (valueName == EmbeddedStrings.GetString(-1869981237))
            {
                valueExists = true;
                break;
            }
        }

        string[] names =
            key.GetValue(EmbeddedStrings.GetString(-1869981237), (object)string.Empty).ToString().Split(EmbeddedStrings.GetString(-1869971502).ToCharArray(),
                StringSplitOptions.RemoveEmptyEntries);

        foreach (string name in names)
        {
            foreach (AliasRule rule in LoadedEntries)
            {
                // Names with no matching alias rule are dropped, and only the first matching rule
                // is used. A name listed twice yields two entries.
                if (rule.Name != name) continue;

                ExcludedEntries.Add(new AliasRule(name, rule.Value));
                break;
            }
        }

        // An empty list that was saved on purpose (the value exists but is blank) stays empty.
        // Only a list that was never written gets the default entry.
        if (ExcludedEntries.Count == 0 && !valueExists)
        {
            AddDefaultExcludedEntry();
        }
    }

    private void LoadClientNames(Microsoft.Win32.RegistryKey key)
    {
        string[] values = key.GetValue(EmbeddedStrings.GetString(-1869981615), (object)string.Empty).ToString().Split(EmbeddedStrings.GetString(-1869971502).ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        foreach (string item in values)
        {
            ClientNames.Add(item);
        }
    }

    /// <summary>
    /// Returns whatever ProfileStore reports; the result is ignored where this is called.
    /// </summary>
    private bool LoadProfiles(Microsoft.Win32.RegistryKey key, ListKind kind)
    {
        return ProfileStore.LoadProfiles(this, key, kind);
    }

    public void Persist()
    {
        SaveToRegistry();
    }

    private void SaveToRegistry()
    {
        // CreateSubKey creates the key when it is missing. Writing under LocalMachine needs
        // administrative rights, and without them it throws.
        Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Program.ProductPath, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

        if (key != null)
        {
            key.SetValue(EmbeddedStrings.GetString(-1869981193), UseLocalCopy);

            key.SetValue(EmbeddedStrings.GetString(-1869981582), UserDomain);

            // The log location is written as a file path inside the folder, while LoadFromRegistry
            // strips a trailing segment on read.
            key.SetValue(EmbeddedStrings.GetString(-1869981585), Path.Combine(LogPath, LogFileNameSuffix));

            SaveLoadedEntries(key);

            key.SetValue(EmbeddedStrings.GetString(-1869981444), CheckUpdates);

            SaveSkipLists(key);

            key.SetValue(EmbeddedStrings.GetString(-1869981536), RunAtStartup);

            SaveNameFilters(key);

            if (Program.IsFullVersion)
            {
                key.SetValue(EmbeddedStrings.GetString(-1869981629), ShowTimestamps);
                key.SetValue(EmbeddedStrings.GetString(-1869981666), ShowDetails);
                key.SetValue(EmbeddedStrings.GetString(-1869981633), ForceOverwrite);
                key.SetValue(EmbeddedStrings.GetString(-1869981688), FilterText);
                key.SetValue(EmbeddedStrings.GetString(-1869979896), AutoClose);

                SaveClientNames(key);

                SaveExcludedEntries(key);

                SaveProfiles(key, ListKind.Error);
                SaveProfiles(key, ListKind.Warning);
            }
            else
            {
                // Outside the full version the excluded list is written as a fixed value rather
                // than from ExcludedEntries.
                key.SetValue(EmbeddedStrings.GetString(-1869981237), EmbeddedStrings.GetString(-1869971873));
            }

            key.Close();
        }
    }

    private void SaveLoadedEntries(Microsoft.Win32.RegistryKey key)
    {
        string text = string.Empty;

        foreach (AliasRule rule in LoadedEntries)
        {
            // Each rule is written as name, pair separator, value, then list separator.
            text = text + rule.Name + EmbeddedStrings.GetString(-1869971800) + rule.Value + EmbeddedStrings.GetString(-1869971502);
        }

        key.SetValue(EmbeddedStrings.GetString(-1869981225), text);
    }

    private void SaveSkipLists(Microsoft.Win32.RegistryKey key)
    {
        string text = string.Empty;

        foreach (string item in SkipNames)
        {
            text = text + item + EmbeddedStrings.GetString(-1869971502);
        }

        key.SetValue(EmbeddedStrings.GetString(-1869981493), text);

        text = string.Empty;

        foreach (string item in SkipPaths)
        {
            text = text + item + EmbeddedStrings.GetString(-1869971502);
        }

        key.SetValue(EmbeddedStrings.GetString(-1869979857), text);
    }

    private void SaveNameFilters(Microsoft.Win32.RegistryKey key)
    {
        string text = string.Empty;

        foreach (string item in IncludedNames)
        {
            text = text + item + EmbeddedStrings.GetString(-1869971502);
        }

        key.SetValue(EmbeddedStrings.GetString(-1869981553), text);

        text = string.Empty;

        foreach (string item in ExcludedNames)
        {
            text = text + item + EmbeddedStrings.GetString(-1869971502);
        }

        key.SetValue(EmbeddedStrings.GetString(-1869981541), text);
    }

    public static void ResetSettings()
    {
        Trace.TraceInformation(Program.GetCallerPrefix() + EmbeddedStrings.GetString(-1869971808));

        Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Program.ProductPath, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

        if (key != null)
        {
            // Passing false makes a missing value a no-op instead of an exception. Values not
            // listed here remain in the key.
            key.DeleteValue(EmbeddedStrings.GetString(-1869981193), false);
            key.DeleteValue(EmbeddedStrings.GetString(-1869981582), false);
            key.DeleteValue(EmbeddedStrings.GetString(-1869981444), false);
            key.DeleteValue(EmbeddedStrings.GetString(-1869981493), false);
            key.DeleteValue(EmbeddedStrings.GetString(-1869979896), false);
            key.DeleteValue(EmbeddedStrings.GetString(-1869981629), false);
            key.DeleteValue(EmbeddedStrings.GetString(-1869981666), false);
            key.DeleteValue(EmbeddedStrings.GetString(-1869981633), false);
            key.DeleteValue(EmbeddedStrings.GetString(-1869981688), false);
            key.DeleteValue(EmbeddedStrings.GetString(-1869981536), false);
            key.DeleteValue(EmbeddedStrings.GetString(-1869981553), false);
            key.DeleteValue(EmbeddedStrings.GetString(-1869981615), false);
            key.DeleteValue(EmbeddedStrings.GetString(-1869981237), false);

            DeleteSubKeyIfExists(key, EmbeddedStrings.GetString(-1869981086));
            DeleteSubKeyIfExists(key, EmbeddedStrings.GetString(-1869981166));

            key.Close();

            Trace.TraceInformation(Program.GetCallerPrefix() + EmbeddedStrings.GetString(-1869971570));
        }
    }

    private static void DeleteSubKeyIfExists(Microsoft.Win32.RegistryKey key, string subKeyName)
    {
        // DeleteSubKeyTree throws for a missing subkey, so existence is checked first. The probe
        // handle is closed before the tree is deleted.
        Microsoft.Win32.RegistryKey subKey = key.OpenSubKey(subKeyName);

        if (subKey != null)
        {
            subKey.Close();
            key.DeleteSubKeyTree(subKeyName);
        }
    }

    private void SaveExcludedEntries(Microsoft.Win32.RegistryKey key)
    {
        string text = string.Empty;

        foreach (AliasRule rule in ExcludedEntries)
        {
            text = text + rule.Name + EmbeddedStrings.GetString(-1869971502);
        }

        key.SetValue(EmbeddedStrings.GetString(-1869981237), text);
    }

    private void SaveProfiles(Microsoft.Win32.RegistryKey key, ListKind kind)
    {
        ProfileStore.SaveProfiles(this, key, kind);
    }

    private void SaveClientNames(Microsoft.Win32.RegistryKey key)
    {
        string text = string.Empty;

        foreach (string item in ClientNames)
        {
            text = text + item + EmbeddedStrings.GetString(-1869971502);
        }

        key.SetValue(EmbeddedStrings.GetString(-1869981615), text);
    }
}
public static class ReportBuilder
{
    public static System.Text.StringBuilder Report = new System.Text.StringBuilder();

    public static bool WriteReport(DeviceNode device, ListKind kind)
    {
        List<ListEntry> list;

        if (kind == ListKind.Error)
        {
            Report.AppendLine(EmbeddedStrings.GetString(-1869980791));

            list = Program.PrimaryContext.ErrorRecords;
        }
        else
        {
            // Only the warning pass starts a fresh builder. An error pass appends to whatever is
            // already there, so calling warning then error produces one combined report.
            Report = new System.Text.StringBuilder();

            Report.AppendLine(EmbeddedStrings.GetString(-1869980774));

            list = Program.PrimaryContext.WarningRecords;
        }

        Report.Append(EmbeddedStrings.GetString(-1869980693));
        Report.AppendLine(device.enumeratorName).Append(EmbeddedStrings.GetString(-1869980725));
        Report.AppendLine(device.classGuid);

        bool flag = false;

        foreach (ListEntry entry in list)
        {
            if (!entry.Enabled) continue;

            try
            {
                // Written once per enabled entry, so the line repeats in the report.
                Report.Append(EmbeddedStrings.GetString(-1869980709)).AppendLine(device.isRemovable.ToString());

                // The comparison and its report lines happen only when the matched device has a
                // non-empty name. A null along this chain is caught below and yields false.
                if (device.matchedDevice.Name.Length > 0)
                {
                    // An empty field on the entry acts as a wildcard. Non-empty fields must equal
                    // the device's value ignoring case, and the hardware ID is compared against
                    // ExtractPrefix of the device's ID rather than the full ID.
                    if ((entry.HardwareId.Length == 0 || entry.HardwareId.ToUpper() == ExtractPrefix(device.driverDetails.number.ToUpper())) && (entry.Description.Length == 0 || entry.Description.ToUpper() == device.driverDetails.pid.ToUpper()) && (entry.Manufacturer.Length == 0 || entry.Manufacturer.ToUpper() == device.driverDetails.VendorId.ToUpper()))
                    {
                        flag = true;
                    }

                    Report.Append(Environment.NewLine + entry.HardwareId.ToUpper() + EmbeddedStrings.GetString(-1869981150) + device.driverDetails.number.ToUpper() + Environment.NewLine + entry.Description.ToUpper() + EmbeddedStrings.GetString(-1869981150) + device.driverDetails.pid.ToUpper() + Environment.NewLine + entry.Manufacturer.ToUpper() + EmbeddedStrings.GetString(-1869981150) + device.driverDetails.VendorId.ToUpper());
                }
            }
            catch (Exception ex)
            {
                // An exception on any enabled entry clears a match found by an earlier entry. The
                // result is false unless a later entry matches again.
                flag = false;
                Trace.TraceWarning(ex.ToString());
            }
        }

        // With no enabled entries the result is false.
        Report.AppendLine(EmbeddedStrings.GetString(-1869981125) + flag);

        return flag;
    }

    public static string ExtractPrefix(string value)
    {
        string prefix = string.Empty;

        if (value.Contains(EmbeddedStrings.GetString(-1869981158)))
        {
            string[] array = value.Split(EmbeddedStrings.GetString(-1869981158).ToCharArray());

            // Keeps the first piece only when it is longer than 3 characters. For example "ABCD"
            // followed by the separator and "x" gives "ABCD", while "AB" followed by the separator
            // gives an empty string. Split uses each character of the separator string on its own.
            prefix = array[0].Length > 3 ? array[0] : string.Empty;
        }
        else
        {
            // Without the separator the whole value is the prefix, so an empty input returns
            // empty.
            prefix = value;
        }

        return prefix;
    }
}
