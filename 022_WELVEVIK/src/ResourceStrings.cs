/*
 * Returns strings by numeric id from an embedded resource, decoding each entry on first use and
 * caching it. The first call opens the stream and reads the header. Each id maps to a stream
 * offset whose entry runs through ByteScrambler and, for a signed assembly, a token mask.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static class ResourceStrings
{
    private static readonly Dictionary<int, String> cache = new Dictionary<int, String>(589);
    private static BinaryReader reader;
    private static Byte[] sharedKey;
    private static Int16 keyLength;
    private static Boolean useIdsAsText;
    private static Byte[] publicKeyToken;
    private static Boolean allLoaded;

#pragma warning disable 1591

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static String GetString(Int32 id)
    {
        // Once everything is loaded this path skips the lock; any id not cached then returns null.
        if (allLoaded)
        {
            String cached;
            return cache.TryGetValue(id, out cached) ? cached : null;
        }
        String result;
        lock (cache)
        {
            if (cache.TryGetValue(id, out result))
                return result;
            if (reader == null)
            {
                var assembly = Assembly.GetExecutingAssembly();
                useIdsAsText = false;
                reader = new BinaryReader(assembly.GetManifestResourceStream(
					"\u2009\u2004\u2001\u2002\u2006\u2004\u200A\u200A\u2006\u200B\u2002\u200A\u2009"));
                Int16 headerLength = (Int16)(reader.ReadInt16() ^ -14373);
                // A zero header means no shared key. The next word then gives a key length for
                // every entry, and -1 means each entry carries its own length.
                if (headerLength == 0)
                    keyLength = (Int16)(reader.ReadInt16() ^ -19460);
                else
                    sharedKey = reader.ReadBytes(headerLength);
                var assemblyName = assembly.GetName();
                publicKeyToken = assemblyName.GetPublicKeyToken();
                // An assembly can report an empty token; treating it as null skips the token mask.
                if (publicKeyToken != null && publicKeyToken.Length == 0)
                    publicKeyToken = null;
            }
            var offset = id ^ 537417332;
            reader.BaseStream.Position = offset;
            Byte[] key;
            if (sharedKey != null)
                key = sharedKey;
            else
            {
                var length = keyLength;
                if (length == -1)
                    length = (Int16)(reader.ReadInt16() ^ -1461 ^ offset);
                key = length == 0 ? null : reader.ReadBytes(length);
            }
            var dataLength = reader.ReadInt32() ^ offset ^ 1940846652;
            // The top bit flags one byte per character. A decoded length of 0x80000006 means 6
            // bytes and 6 characters; without the bit, the bytes are read as UTF-16.
            Boolean isSingleByte = (dataLength & Int32.MinValue) != 0;
            if (isSingleByte)
                dataLength &= (Int32)~(1 << 31);
            var data = ByteScrambler.ApplyKeyStream(key, reader.ReadBytes(dataLength));
            if ((publicKeyToken != null) != useIdsAsText)
            {
                for (var index = 0; index < dataLength; index++)
                {
                    var tokenByte = publicKeyToken[index & 7];
                    // Token bytes are cycled every 8 positions, and each is rotated left by 3
                    // bits; e.g. 0x81 becomes 0x0C.
                    tokenByte = (Byte)(tokenByte << 3 | tokenByte >> 5);
                    data[index] = (Byte)(data[index] ^ tokenByte);
                }
            }
            if (isSingleByte && !useIdsAsText)
            {
                var chars = new Char[dataLength];
                for (var index = 0; index < dataLength; index++)
                    chars[index] = (Char)data[index];
                result = new String(chars);
            }
            else
                result = Encoding.Unicode.GetString(data, 0, data.Length);
            if (useIdsAsText)
                result = (id + dataLength ^ 936568).ToString("X");
            result = String.Intern(result);
            cache.Add(id, result);
            // At 589 cached entries the reader and keys are dropped and allLoaded is set, which
            // switches later calls to the lock-free path.
            if (cache.Count == 589)
            {
                reader.Close();
                reader = null;
                publicKeyToken = null;
                sharedKey = null;
                allLoaded = true;
            }
        }
        return result;
    }

#pragma warning restore 1591
}
