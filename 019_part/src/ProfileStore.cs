/// <summary>
/// Persists two lists of ListEntry records in the registry. LoadProfiles appends each entry found
/// under a list subkey of root to the settings list chosen by kind, and SaveProfiles deletes that
/// subkey tree and rebuilds it from the same list. The default ListKind value selects ErrorRecords
/// and any other value selects WarningRecords; both methods use the same value names, so a saved
/// entry reloads field for field. ComputerListing traces and counts filtered computer names when a
/// settings flag is on, and StreamTransform XORs a buffer in place with a key-seeded pseudo-random
/// pad.
/// </summary>
public static class ProfileStore
{
    
    /// <summary>
    /// Returns true whenever it does not throw, including when the list subkey is absent, in which
    /// case the list is left untouched. Entries are appended rather than replaced, so loading twice
    /// into the same settings duplicates them.
    /// </summary>
    public static bool LoadProfiles(RegistrySettings settings, 
        Microsoft.Win32.RegistryKey root, ListKind kind)
    {
        string keyName;
        System.Collections.Generic.List<ListEntry> entries;
        if ((kind == default(ListKind)))
        {
            entries = settings.ErrorRecords;
            keyName = EmbeddedStrings.GetString(-1869981166);
        }
        else
        {
            entries = settings.WarningRecords;
            keyName = EmbeddedStrings.GetString(-1869981086);
        }
        
        Microsoft.Win32.RegistryKey listKey = root.OpenSubKey(keyName);
        if ((null != listKey))
        {
            // Each subkey holds one entry, and only its values are read, not its name.
            string[] subKeyNames = listKey.GetSubKeyNames();
            int index = 0;
            while ((index < subKeyNames.Length))
            {
                Microsoft.Win32.RegistryKey entryKey = listKey.OpenSubKey(subKeyNames[index]);
                ListEntry entry = new ListEntry();
                // A missing value falls back to false, whose text "False" parses back. Any stored
                // text other than a boolean string makes Convert.ToBoolean throw.
                entry.Enabled = 
                    System.Convert.ToBoolean(entryKey.GetValue(EmbeddedStrings.GetString(-1869981070), false).ToString());
                // Missing text values become the empty string.
                entry.Name = entryKey.GetValue(EmbeddedStrings.GetString(-1869981113), string.Empty).ToString();
                entry.Source = 
                    entryKey.GetValue(EmbeddedStrings.GetString(-1869981099), string.Empty).ToString();
                entry.Target = 
                    entryKey.GetValue(EmbeddedStrings.GetString(-1869981020), string.Empty).ToString();
                entry.Details = 
                    entryKey.GetValue(EmbeddedStrings.GetString(-1869981004), string.Empty).ToString();
                entry.Description = 
                    entryKey.GetValue(EmbeddedStrings.GetString(-1869981047), string.Empty).ToString();
                entries.Add(entry);
                entryKey.Close();
                index = (index + 1);
            }
            
            listKey.Close();
        }
        return true;
    }
    
    public static void SaveProfiles(RegistrySettings settings, 
        Microsoft.Win32.RegistryKey root, ListKind kind)
    {
        string keyName;
        System.Collections.Generic.List<ListEntry> entries;
        if ((kind == default(ListKind)))
        {
            entries = settings.ErrorRecords;
            keyName = EmbeddedStrings.GetString(-1869981166);
        }
        else
        {
            entries = settings.WarningRecords;
            keyName = EmbeddedStrings.GetString(-1869981086);
        }
        
        Microsoft.Win32.RegistryKey listKey = root.OpenSubKey(keyName);
        if ((null != listKey))
        {
            // The key is opened only to test that it exists and is closed before the tree is
            // deleted.
            listKey.Close();
            try
            {
                root.DeleteSubKeyTree(keyName);
            }
            catch (System.Exception ex)
            {
                // No entries have been written yet when this throws, so the failure leaves the old
                // tree, or whatever part of it survived the partial delete.
                System.Diagnostics.Trace.TraceWarning(
                    (((((((EmbeddedStrings.GetString(-1869981025) + System.Environment.NewLine) + EmbeddedStrings.GetString(-1869980934)) + keyName) + System.Environment.NewLine) + EmbeddedStrings.GetString(-1869980988)) 
                    + root)));
                throw new System.Exception(ex.Message, ex);
            }
        }
        // Recreating the tree from scratch drops subkeys for entries that were removed from the
        // list.
        listKey = root.CreateSubKey(keyName);
        int index = 0;
        while ((index < entries.Count))
        {
            ListEntry entry = entries[index];
            // Every field feeds the hash, and Enabled contributes "True" or "False". Entries that
            // share a name but differ elsewhere get distinct subkeys, while fully identical
            // entries land on one subkey and collapse into a single stored entry.
            string hashText = 
                ((((((entry.Enabled + entry.Name) + entry.Source) + entry.Target) + entry.Details) + entry.Description));
            System.Security.Cryptography.MD5CryptoServiceProvider md5 = new 
                System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] hash = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(hashText));
            hashText = System.BitConverter.ToString(hash).ToLower().Replace(EmbeddedStrings.GetString(-1869980751), string.Empty);
            // This reuses keyName, so after the loop it no longer holds the list key's name.
            keyName = 
                ((entry.Name.Replace(EmbeddedStrings.GetString(-1869980962), string.Empty) + EmbeddedStrings.GetString(-1869980751)) 
                            + hashText);
            Microsoft.Win32.RegistryKey entryKey = listKey.CreateSubKey(keyName);
            // SetValue stores a bool as its string form, which LoadProfiles turns back into a bool
            // with Convert.ToBoolean.
            entryKey.SetValue(EmbeddedStrings.GetString(-1869981070), entry.Enabled);
            entryKey.SetValue(EmbeddedStrings.GetString(-1869981113), entry.Name);
            entryKey.SetValue(EmbeddedStrings.GetString(-1869981099), entry.Source);
            entryKey.SetValue(EmbeddedStrings.GetString(-1869981020), entry.Target);
            entryKey.SetValue(EmbeddedStrings.GetString(-1869981004), entry.Details);
            entryKey.SetValue(EmbeddedStrings.GetString(-1869981047), entry.Description);
            entryKey.Close();
            index = (index + 1);
        }
        
        listKey.Close();
    }
}
internal static class ComputerListing
{
    
    /// <summary>
    /// Returns 0 without any lookup when UseLocalCopy is false. Otherwise it returns how many names
    /// were traced after filtering.
    /// </summary>
    public static int ListComputers()
    {
        RegistrySettings settings = Program.SecondaryContext;
        if ((settings.UseLocalCopy == false))
        {
            int result = 0;
            return result;
        }
        System.Collections.Generic.IEnumerable<string> computers;
        // ShowTimestamps picks the source: true looks up computers for the ClientNames list, and
        // false enumerates the UserDomain.
        if ((settings.ShowTimestamps == true))
        {
            System.Diagnostics.Trace.WriteLine(EmbeddedStrings.GetString(-1869976681));
            computers = PrivaLio.NetWork.DomainComputers.GetOUsComputers(settings.ClientNames);
        }
        else
        {
            System.Diagnostics.Trace.WriteLine(EmbeddedStrings.GetString(-1869976607));
            computers = 
                PrivaLio.NetWork.DomainComputers.GetDomainComputers(settings.UserDomain);
        }
        // Domain suffixes are stripped from both the found names and SkipPaths before both are
        // handed to FilterComputers.
        computers = PrivaLio.NetWork.DomainComputers.RemoveDomainSuffixes(computers);
        computers = PrivaLio.NetWork.DomainComputers.FilterComputers(computers, 
            PrivaLio.NetWork.DomainComputers.RemoveDomainSuffixes(settings.SkipPaths));
        int count = 0;
        foreach (string computer in computers)
        {
            // The names are written onto one trace line, each followed by a separator, and the
            // WriteLine after the loop ends that line.
            System.Diagnostics.Trace.Write((computer + EmbeddedStrings.GetString(-1869971502)));
            count = (count + 1);
        }
        
        System.Diagnostics.Trace.WriteLine(string.Empty);
        int total = count;
        return total;
    }
}
internal static class StreamTransform
{
    
    /// <summary>
    /// Needs at least three key bytes. It overwrites data in place and returns the same array.
    /// </summary>
    public static byte[] Transform(byte[] key, byte[] data)
    {
        byte keyByte = key[1];
        int length = data.Length;
        // For example, with key {1,2,3}, previous is (1+11)^(2+7) = 12^9 = 5, and state is 1 +
        // (3<<8) + (5<<3) = 1 + 768 + 40 = 809.
        byte previous = ((byte)(((key[0] + 11) 
                        ^ (keyByte + 7))));
        uint state = ((key[0] + ((uint)key[2] << 8)) + ((uint)previous << 3));
        ushort pad = 0;
        for (
        int index = 0; (index < length); index = (index + 1))
        {
            // The generator advances once per two bytes, wrapping modulo 2^32. The even index uses
            // the low byte of the state's high 16 bits, and after the shift the odd index uses
            // their high byte.
            if (((index & 1) == 0))
            {
                state = (state * 214013 + 2531011);
                pad = ((ushort)((state >> 16)));
            }
            byte mask = ((byte)(pad));
            pad = ((ushort)((pad >> 8)));
            byte current = data[index];
            // The sum keyByte + previous + 3 is computed as an int, and only its low 8 bits
            // survive the byte cast. The next mask depends on previous, which holds the original
            // input byte rather than the output.
            data[index] = ((byte)(((current 
                            ^ (keyByte + (previous + 3))) 
                            ^ mask)));
            previous = current;
        }
        
        return data;
    }
}
