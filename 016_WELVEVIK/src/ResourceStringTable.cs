/// <summary>
/// Reads up to four strings by number from one embedded resource and caches them. The first lookup
/// opens the resource and reads its header once. Each lookup then seeks to its entry, finds the
/// key, decrypts with PayloadCipher and builds the string. On the fourth distinct string the reader
/// is closed and later lookups read only the cache.
/// </summary>
internal static class ResourceStringTable {
    private static System.IO.BinaryReader reader;
    private static byte[] sharedKey;
    private static short keyLength;
    private static byte[] publicKeyToken;
    private static bool complete;
    private static readonly System.Collections.Generic.Dictionary<int, string> cache = new System.Collections.Generic.Dictionary<int, string>(4);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static string LookupString(int id) {
        // After completion this path takes no lock, and an id that was never cached returns null.
        if (complete) {
            string cached;
            cache.TryGetValue(id, out cached);
            return cached;
        }
        // The lock keeps the shared reader's seek and reads from interleaving between threads.
        lock (cache) {
            string text;
            if (cache.TryGetValue(id, out text)) {
                return text;
            }
            if (reader == null) {
                System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                reader = new System.IO.BinaryReader(assembly.GetManifestResourceStream("\u200B\u2003\u2004\u200A\u2008\u2004\u2004\u2002\u2002\u2007"));
                short header = (short)(reader.ReadInt16() ^ -15890);
                // A zero header means no shared key, and the value read next is either a fixed key
                // length or -1, which means each entry stores its own length.
                if (header == 0) {
                    keyLength = (short)(reader.ReadInt16() ^ 11036);
                } else {
                    sharedKey = reader.ReadBytes((int)header);
                }
                System.Reflection.AssemblyName assemblyName = assembly.GetName();
                publicKeyToken = assemblyName.GetPublicKeyToken();
                // An empty token is treated like a missing one, so the token XOR step below is
                // skipped.
                if (publicKeyToken != null && publicKeyToken.Length == 0) {
                    publicKeyToken = null;
                }
            }
            // The id maps to a byte position in the resource stream, so every entry is read by
            // seeking.
            int offset = id ^ -697305082;
            reader.BaseStream.Position = (long)offset;
            byte[] key;
            if (sharedKey != null) {
                key = sharedKey;
            } else {
                short length;
                if (keyLength == -1) {
                    length = (short)(reader.ReadInt16() ^ -6169 ^ offset);
                } else {
                    length = keyLength;
                }
                if (length == 0) {
                    key = null;
                } else {
                    key = reader.ReadBytes((int)length);
                }
            }
            // The top bit of the stored size marks one byte per character rather than UTF-16. For
            // example, 0x80000005 gives five bytes read as five characters.
            int size = reader.ReadInt32() ^ offset ^ 1973845182;
            bool narrow = (size & int.MinValue) != 0;
            if (narrow) {
                size &= int.MaxValue;
            }
            byte[] bytes = PayloadCipher.Decrypt(key, reader.ReadBytes(size));
            if (publicKeyToken != null) {
                for (int index = 0; index < size; index++) {
                    // The token repeats every eight bytes, and each byte is rotated left by 3
                    // bits, so 0x81 becomes 0x0C.
                    byte tokenByte = publicKeyToken[index & 7];
                    tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
                    bytes[index] = (byte)(bytes[index] ^ tokenByte);
                }
            }
            if (narrow) {
                char[] chars = new char[size];
                for (int index = 0; index < size; index++) {
                    chars[index] = (char)bytes[index];
                }
                text = new string(chars);
            } else {
                text = System.Text.Encoding.Unicode.GetString(bytes, 0, bytes.Length);
            }
            text = string.Intern(text);
            cache.Add(id, text);
            // The fourth cached string ends the lazy phase, and the resource is not opened again.
            if (cache.Count == 4) {
                reader.Close();
                reader = null;
                publicKeyToken = null;
                sharedKey = null;
                complete = true;
            }
            return text;
        }
    }
}
