/*
 * Returns text by numeric id, decoding it from a manifest resource of the executing assembly on
 * first use and then caching it. The first miss opens the resource and reads a header that selects
 * either one shared key or per-entry keys. Each id maps to an entry offset holding a key, a length
 * and the bytes, which StreamCipher decodes. After the 79th distinct entry is cached, the resource
 * and key material are released and later lookups read only the cache.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static class StringTable
{
    private static BinaryReader reader;
    private static byte[] sharedKey;
    private static short keyLength;
    private static bool hexMode;
    private static byte[] publicKeyToken;
    private static bool complete;
    /// <summary>
    /// The capacity matches the count at which the table is marked complete.
    /// </summary>
    private static readonly Dictionary<int, string> cache = new Dictionary<int, string>(79);

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string GetString(int id)
    {
        // Once complete, lookups skip the lock because the cache is no longer written; an id that
        // was never cached returns null.
        if (complete)
        {
            string cached;
            cache.TryGetValue(id, out cached);
            return cached;
        }

        string result;
        lock (cache)
        {
            string text;
            if (cache.TryGetValue(id, out text))
            {
                result = text;
            }
            else
            {
                if (reader == null)
                {
                    Assembly executingAssembly = Assembly.GetExecutingAssembly();
                    hexMode = false;
                    reader = new BinaryReader(executingAssembly.GetManifestResourceStream("\u2009\u200A\u2001\u2001\u2006\u200A\u2004\u2003\u2002\u2008\u2006\u2008\u2007"));
                    short header = (short)(reader.ReadInt16() ^ 27944);
                    // A zero header means there is no shared key; the next value then gives a
                    // fixed key length, where -1 means each entry stores its own length.
                    if (header == 0)
                    {
                        keyLength = (short)(reader.ReadInt16() ^ -23605);
                    }
                    else
                    {
                        sharedKey = reader.ReadBytes(header);
                    }
                    AssemblyName name = executingAssembly.GetName();
                    publicKeyToken = name.GetPublicKeyToken();
                    // An empty token, as for an unsigned assembly, is treated like none, so the
                    // token XOR pass below is skipped.
                    if (publicKeyToken != null && publicKeyToken.Length == 0)
                    {
                        publicKeyToken = null;
                    }
                }
                // The id is XORed with a constant to give the entry's byte position in the
                // resource stream.
                int offset = id ^ -10519473;
                reader.BaseStream.Position = offset;
                byte[] key;
                if (sharedKey != null)
                {
                    key = sharedKey;
                }
                else
                {
                    short length;
                    if (keyLength == -1)
                    {
                        length = (short)(reader.ReadInt16() ^ -30069 ^ offset);
                    }
                    else
                    {
                        length = keyLength;
                    }
                    if (length == 0)
                    {
                        key = null;
                    }
                    else
                    {
                        key = reader.ReadBytes(length);
                    }
                }
                int dataLength = reader.ReadInt32() ^ offset ^ 32992460;
                // The top bit of the stored length flags single-byte text and is cleared to get
                // the real byte count; entries without the flag are read as UTF-16.
                bool isAnsi = (dataLength & int.MinValue) != 0;
                if (isAnsi)
                {
                    dataLength &= int.MaxValue;
                }
                byte[] data = StreamCipher.Decrypt(key, reader.ReadBytes(dataLength));
                if ((publicKeyToken != null) != hexMode)
                {
                    for (int i = 0; i < dataLength; i++)
                    {
                        byte b = publicKeyToken[i & 7];
                        // Each data byte is also XORed with a token byte, cycling through the
                        // first eight and rotated left by three bits.
                        b = (byte)(b << 3 | b >> 5);
                        data[i] = (byte)(data[i] ^ b);
                    }
                }
                if (isAnsi && !hexMode)
                {
                    char[] chars = new char[dataLength];
                    for (int j = 0; j < dataLength; j++)
                    {
                        chars[j] = (char)data[j];
                    }
                    text = new string(chars);
                }
                else
                {
                    text = Encoding.Unicode.GetString(data, 0, data.Length);
                }
                if (hexMode)
                {
                    text = (id + dataLength ^ 936568).ToString("X");
                }
                // Interning lets repeated lookups share one string instance.
                text = string.Intern(text);
                cache.Add(id, text);
                // Reaching 79 entries closes the reader and drops the keys; from then on, the
                // lock-free path above serves every call.
                if (cache.Count == 79)
                {
                    reader.Close();
                    reader = null;
                    publicKeyToken = null;
                    sharedKey = null;
                    complete = true;
                }
                result = text;
            }
        }
        return result;
    }
}
