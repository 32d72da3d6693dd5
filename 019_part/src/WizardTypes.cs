using System.Collections.Generic;

/// <summary>
/// The two device lists of the settings. The first (Primary, Error, Allowed) is the list of
/// allowed devices, kept in ErrorRecords; the second (Secondary, Warning, Blocked) the list of
/// blocked ones, kept in WarningRecords.
/// </summary>
public enum ListKind
{
    Primary = 0,
    Error = Primary,
    Allowed = Primary,
    Secondary = 1,
    Warning = Secondary,
    Blocked = Secondary
}

/// <summary>
/// Whether EntryEditorForm adds a row or edits the selected one.
/// </summary>
public enum DialogMode
{
    Add,
    Edit
}

/// <summary>
/// The gravest kind of message the deployment ended with.
/// </summary>
public enum DeployStatus
{
    Success,
    Info,
    Warning,
    Error
}

/// <summary>
/// Which controls of GpoSetupForm change state: the optional features, or all of them.
/// </summary>
public enum ScopeMode
{
    Features,
    All
}

/// <summary>
/// One device of an allow or block list. Its three identifiers are the vendor id (Source, shown
/// as the first column), the product id (Target, second) and the instance id's prefix (Details,
/// third); FirstValue, SecondValue and ThirdValue, and Manufacturer and HardwareId, are other
/// names of them. Name is the device type (an alias rule's name).
/// </summary>
public sealed class ListEntry
{
    public bool Enabled;
    public string Name = string.Empty;
    public string Source = string.Empty;
    public string Target = string.Empty;
    public string Details = string.Empty;
    public string Description = string.Empty;

    public string FirstValue
    {
        get { return Source; }
        set { Source = value; }
    }

    public string SecondValue
    {
        get { return Target; }
        set { Target = value; }
    }

    public string ThirdValue
    {
        get { return Details; }
        set { Details = value; }
    }

    public string Manufacturer
    {
        get { return Source; }
    }

    public string HardwareId
    {
        get { return Details; }
    }
}

/// <summary>
/// A device type: its system name (an enumerator, class name or class GUID; Name, or Key) and
/// its display name (Value, or Alias, Title, DN). The wizard reads them from a section of its
/// ini file, one "name=display name" line each.
/// </summary>
public sealed class AliasRule
{
    public readonly string Name;
    public readonly string Value;

    public AliasRule(string name, string value)
    {
        Name = name;
        Value = value;
    }

    public string Key
    {
        get { return Name; }
    }

    public string Alias
    {
        get { return Value; }
    }

    public string Title
    {
        get { return Value; }
    }

    public string DN
    {
        get { return Value; }
    }

    /// <summary>
    /// The rules of the section, in the file's order; none when the file or section is missing.
    /// </summary>
    public static List<AliasRule> ReadFromIni(string iniPath, string section)
    {
        List<AliasRule> rules = new List<AliasRule>();
        foreach (KeyValuePair<string, string> line in IniFileWriter.ReadSection(iniPath, section))
        {
            rules.Add(new AliasRule(line.Key, line.Value));
        }
        return rules;
    }
}
