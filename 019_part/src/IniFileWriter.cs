using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Reads the wizard's ini file: "[section]" lines open a section, "key=value" lines follow;
/// names match without regard to case, blanks around names and values are dropped, and lines
/// starting with ';' are comments.
/// </summary>
public static class IniFileWriter
{
    /// <summary>
    /// The key's value in the section, or defaultValue when the file, section or key is missing.
    /// </summary>
    public static string ReadValue(string iniPath, string section, string key, string defaultValue)
    {
        foreach (KeyValuePair<string, string> line in ReadSection(iniPath, section))
        {
            if (string.Equals(line.Key, key, StringComparison.OrdinalIgnoreCase))
                return line.Value;
        }
        return defaultValue;
    }

    internal static List<KeyValuePair<string, string>> ReadSection(string iniPath, string section)
    {
        List<KeyValuePair<string, string>> lines = new List<KeyValuePair<string, string>>();
        if (!File.Exists(iniPath))
            return lines;
        bool inSection = false;
        foreach (string raw in File.ReadAllLines(iniPath))
        {
            string line = raw.Trim();
            if (line.StartsWith("[") && line.EndsWith("]"))
            {
                inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                continue;
            }
            int equals = line.IndexOf('=');
            if (inSection && equals > 0 && !line.StartsWith(";"))
                lines.Add(new KeyValuePair<string, string>(line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim()));
        }
        return lines;
    }
}
