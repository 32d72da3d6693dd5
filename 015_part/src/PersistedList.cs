using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// The computers whose agent installation failed, kept across restarts in a file (one name a
/// line) beside the database settings. Names compare without case.
/// </summary>
internal static class PersistedList
{
    private static readonly string path = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "EllaVan", "USBBlocker", "InstallFailures.txt");
    private static readonly object sync = new object();

    public static void AddItem(string item)
    {
        lock (sync)
        {
            List<string> items = Read();
            if (!items.Exists(i => Matches(i, item)))
            {
                items.Add(item);
                Write(items);
            }
        }
    }

    public static void RemoveMatching(string item)
    {
        lock (sync)
        {
            List<string> items = Read();
            if (items.RemoveAll(i => Matches(i, item)) > 0)
                Write(items);
        }
    }

    public static bool ContainsItem(string item)
    {
        lock (sync)
        {
            return Read().Exists(i => Matches(i, item));
        }
    }

    private static bool Matches(string stored, string item)
    {
        return string.Equals(stored, item, StringComparison.OrdinalIgnoreCase);
    }

    private static List<string> Read()
    {
        return File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
    }

    private static void Write(List<string> items)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllLines(path, items.ToArray());
    }
}
