using System.Collections.Generic;

/// <summary>
/// Other names the wizard's parts use for the settings' members.
/// </summary>
public sealed partial class RegistrySettings
{
    /// <summary>
    /// The device types of the ini file (LoadedEntries), which devices are matched against.
    /// </summary>
    public List<AliasRule> AliasRules
    {
        get { return LoadedEntries; }
    }

    /// <summary>
    /// The allowed devices that ItemListForm edits: the list ErrorRecords that is saved.
    /// </summary>
    public List<ListEntry> PrimaryEntries
    {
        get { return ErrorRecords; }
    }

    /// <summary>
    /// The blocked devices that ItemListForm edits: the list WarningRecords that is saved.
    /// </summary>
    public List<ListEntry> SecondaryEntries
    {
        get { return WarningRecords; }
    }

    /// <summary>
    /// The names of the excluded device types, each followed by the list separator, as
    /// SaveExcludedEntries stores them.
    /// </summary>
    public string RegistryFilter
    {
        get
        {
            string text = string.Empty;
            foreach (AliasRule rule in ExcludedEntries)
                text = text + rule.Name + EmbeddedStrings.GetString(-1869971502);
            return text;
        }
    }

    /// <summary>
    /// Whether the policy gets the share options (FilterText): their check box, ForceOverwrite.
    /// </summary>
    public bool CopyPrimaryOptions
    {
        get { return ForceOverwrite; }
    }

    /// <summary>
    /// Whether the policy gets the chosen groups (IncludedNames, ExcludedNames): their check box,
    /// RunAtStartup.
    /// </summary>
    public bool CopySecondaryOptions
    {
        get { return RunAtStartup; }
    }

    /// <summary>
    /// Whether the policy gets the skipped computers (SkipNames, SkipPaths): their check box,
    /// CheckUpdates.
    /// </summary>
    public bool CopyTertiaryOptions
    {
        get { return CheckUpdates; }
    }

    /// <summary>
    /// Whether the policy gets the allowed and blocked device lists: their check box, ShowDetails.
    /// </summary>
    public bool CopyListSubkeys
    {
        get { return ShowDetails; }
    }
}
