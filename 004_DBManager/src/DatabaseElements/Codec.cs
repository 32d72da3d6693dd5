/*
 * Reads encrypted text entries from a resource embedded in the executing assembly, decrypts them
 * on demand by id, and caches each result. ResourceTexts and Computer.ParseDBStrings get their
 * strings through EncodedStrings.GetString. On the first uncached lookup, GetString opens the
 * resource and reads a header that holds either one shared key or a key-length setting, and it
 * also reads the assembly's public key token. Each lookup seeks to an offset derived from the id
 * and reads the entry's key and length. It passes the bytes to StreamDecoder.Decrypt, applies the
 * token mask and picks a character encoding. Computer holds one computer's status row, built
 * directly or from a DbDataReader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

internal static class EncodedStrings
{
    /// <summary>
    /// The reader stays open across calls, and its position is shared state, so it is only moved
    /// while the cache lock is held.
    /// </summary>
    private static BinaryReader reader;
    private static byte[] sharedKey;
    /// <summary>
    /// A value of -1 means each entry stores its own key length before its key; any other value is
    /// the fixed key length for every entry.
    /// </summary>
    private static short keyLength;
    private static bool hexMode;
    private static byte[] publicKeyToken;
    /// <summary>
    /// Once this is set the cache is never written again, which is what lets the fast path read it
    /// without the lock.
    /// </summary>
    private static bool complete;
    private static readonly Dictionary<int, string> cache = new Dictionary<int, string>(88);

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string GetString(int id)
    {
        // After all entries are cached, an unknown id finds nothing and returns null instead of
        // reading the closed stream.
        if (complete)
        {
            string cached;
            cache.TryGetValue(id, out cached);
            return cached;
        }
        string text = null;
        Dictionary<int, string> x;
        Monitor.Enter(x = cache);
        try
        {
            // This check is repeated under the lock because another thread may have decoded the
            // same id while this one waited.
            if (cache.TryGetValue(id, out text))
            {
                return text;
            }
            if (reader == null)
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                hexMode = false;
                reader = new BinaryReader(assembly.GetManifestResourceStream("\u2006\u2007\u2003\u2005\u2005\u2001\u2006\u2006\u2001\u2008\u2002\u200A\u2004\u2000"));
                // A nonzero header count is the length of a single key shared by every entry; zero
                // means a key-length setting follows instead.
                short num = (short)(reader.ReadInt16() ^ -26778);
                if (num == 0)
                {
                    keyLength = (short)(reader.ReadInt16() ^ -327);
                }
                else
                {
                    sharedKey = reader.ReadBytes((int)num);
                }
                AssemblyName name = assembly.GetName();
                publicKeyToken = name.GetPublicKeyToken();
                // An empty token is treated as no token, so an unsigned assembly gets no mask.
                if (publicKeyToken != null && publicKeyToken.Length == 0)
                {
                    publicKeyToken = null;
                }
            }
            // The id, XORed with a constant, is the entry's byte offset in the stream; for
            // example, PrimaryText's id 1307030219 gives offset 4.
            int num2 = id ^ 1307030223;
            reader.BaseStream.Position = num2;
            byte[] array;
            if (sharedKey != null)
            {
                array = sharedKey;
            }
            else
            {
                short num3 = (keyLength == -1) ? ((short)(reader.ReadInt16() ^ -18398 ^ num2)) : keyLength;
                if (num3 == 0)
                {
                    array = null;
                }
                else
                {
                    array = reader.ReadBytes((int)num3);
                }
            }
            // The top bit of the decoded length marks one-byte-per-character text; the remaining
            // 31 bits are the byte count.
            int num4 = reader.ReadInt32() ^ num2 ^ -1263753680;
            bool flag = (num4 & -2147483648) != 0;
            if (flag)
            {
                num4 &= 2147483647;
            }
            // Decrypt changes the buffer it is given in place and returns it.
            byte[] array2 = StreamDecoder.Decrypt(array, reader.ReadBytes(num4));
            // With hexMode false, the mask runs exactly when the assembly has a public key token.
            if ((publicKeyToken != null) != hexMode)
            {
                // Each byte is XORed with token byte (index mod 8), rotated left by three bits;
                // the & 7 keeps the index within the token's eight bytes.
                for (int index = 0; index < num4; index++)
                {
                    byte b = publicKeyToken[index & 7];
                    b = (byte)(b << 3 | b >> 5);
                    array2[index] = (byte)(array2[index] ^ b);
                }
            }
            // Flagged entries widen each byte to one char; all others are decoded as UTF-16
            // little-endian.
            if (flag && !hexMode)
            {
                char[] array3 = new char[num4];
                for (int index = 0; index < num4; index++)
                {
                    array3[index] = (char)array2[index];
                }
                text = new string(array3);
            }
            else
            {
                text = Encoding.Unicode.GetString(array2, 0, array2.Length);
            }
            if (hexMode)
            {
                text = (id + num4 ^ 936568).ToString("X");
            }
            text = string.Intern(text);
            cache.Add(id, text);
            // When the 88th entry is cached, the stream and keys are released and later calls take
            // the lock-free path.
            if (cache.Count == 88)
            {
                reader.Close();
                reader = null;
                publicKeyToken = null;
                sharedKey = null;
                complete = true;
            }
            return text;
        }
        finally
        {
            Monitor.Exit(x);
        }
    }
}

internal static class StreamDecoder
{
    /// <summary>
    /// The key needs at least three bytes. The keystream comes from the linear congruential
    /// generator of the C runtime's rand, seeded from key[0], key[2] and the data length. Each
    /// output byte also mixes in the previous ciphertext byte, so a change in one byte alters the
    /// decoding of the next.
    /// </summary>
    public static byte[] Decrypt(byte[] key, byte[] data)
    {
        byte keyByte = key[1];
        int length = data.Length;
        // Since + binds tighter than ^, this is (length + 11) ^ (keyByte + 7); for example, length
        // 4 with keyByte 0 gives 15 ^ 7 = 8.
        byte previous = (byte)(length + 11 ^ keyByte + 7);
        uint num = (key[0] | (uint)key[2] << 8) + ((uint)previous << 3);
        ushort num2 = 0;
        for (int i = 0; i < length; i++)
        {
            // The generator only advances on even indices: the low byte of its upper 16 bits
            // serves the even byte, and the next byte serves the odd one.
            if ((i & 1) == 0)
            {
                num = num * 214013u + 2531011u;
                num2 = (ushort)(num >> 16);
            }
            byte b3 = (byte)num2;
            num2 >>= 8;
            byte b4 = data[i];
            data[i] = (byte)(b4 ^ keyByte ^ previous + 3 ^ b3);
            previous = b4;
        }
        return data;
    }
}

internal static class ResourceTexts
{
    /// <summary>
    /// These fields are decoded when ResourceTexts is first used; the first four are trimmed and
    /// the fifth is kept as stored.
    /// </summary>
    public static readonly string PrimaryText = EncodedStrings.GetString(1307030219).Trim();
    public static readonly string SecondaryText = EncodedStrings.GetString(1307031401).Trim();
    public static readonly string TertiaryText = EncodedStrings.GetString(1307030675).Trim();
    public static readonly string QuaternaryText = EncodedStrings.GetString(1307031010).Trim();
    public static readonly string QuinaryText = EncodedStrings.GetString(1307032139);
}

namespace DBManager.DatabaseElements
{
    using System;
    using System.Data.Common;

    public class Computer
    {
        /// <summary>
        /// Only two distinct values exist, so the aliases compare equal to Suscess or Failed and
        /// cannot be told apart.
        /// </summary>
        public enum Status
        {
            Suscess = 0,
            Failed = 1,
            // The names 015 and 021 use; the stored codes stay 1 (Suscess) and 3 (Failed).
            Ok = Suscess,
            Running = Suscess,
            Unspecified = Failed,
            PossiblyDown = Failed,
            NOT_SET = Failed
        }

        private int id;
        private string name;
        private Status currentStatus;
        private string currentStatusString;
        private string additionalInfo;
        private bool hasBlockedDevice;

        public Computer(int id, string name, Status status, string statusString, bool hasBlockedDevice, string additionalInfo)
        {
            this.AssignID(id);
            this.Name = name;
            this.CurrentStatus = status;
            this.AdditionalInfo = additionalInfo;
            this.HasBlockedDevice = hasBlockedDevice;
            this.CurrentStatusString = statusString;
        }

        public Computer(string name, Status status, string statusString, bool hasBlockedDevice, string additionalInfo)
            : this(-1, name, status, statusString, hasBlockedDevice, additionalInfo)
        {
        }

        /// <summary>
        /// A computer listed before its first check: the two times become its status text and its
        /// additional info, in the agent state's date format.
        /// </summary>
        public Computer(string name, Status status, DateTime statusTime, bool hasBlockedDevice, DateTime infoTime)
            : this(name, status, statusTime.ToString(PrivaLio.AgentState.XSGlobals.sDateFormat), hasBlockedDevice,
                infoTime.ToString(PrivaLio.AgentState.XSGlobals.sDateFormat))
        {
        }

        public Computer()
            : this(-1, string.Empty, Status.Failed, string.Empty, false, string.Empty)
        {
        }

        public int ID
        {
            get { return this.id; }
        }

        /// <summary>
        /// ID has no setter, so the id is fixed by whichever constructor builds the object.
        /// </summary>
        private void AssignID(int value)
        {
            this.id = value;
        }

        /// <summary>
        /// Reads six named columns and returns null instead of throwing when a row does not fit.
        /// </summary>
        public static Computer ParseDBStrings(DbDataReader reader)
        {
            object obj = reader[EncodedStrings.GetString(1307026325)];
            object obj2 = reader[EncodedStrings.GetString(1307026340)];
            object obj3 = reader[EncodedStrings.GetString(1307026353)];
            object obj4 = reader[EncodedStrings.GetString(1307026242)];
            object obj5 = reader[EncodedStrings.GetString(1307026257)];
            object obj6 = reader[EncodedStrings.GetString(1307026300)];
            if (obj == null || obj2 == null || obj3 == null || obj5 == null || obj4 == null)
            {
                return null;
            }
            // A database NULL arrives as DBNull.Value, which fails these type tests, so such rows
            // also yield null.
            if (!(obj is int) || !(obj3 is int) || !(obj6 is bool))
            {
                return null;
            }
            Computer.Status status;
            // Any status code other than 1 or 3 rejects the whole row.
            switch ((int)obj3)
            {
                case 1:
                    status = Status.Suscess;
                    break;
                case 3:
                    status = Status.Failed;
                    break;
                default:
                    return null;
            }
            // The name, status text and info columns go through ToString, so any column type is
            // accepted for them.
            return new Computer((int)obj, obj2.ToString(), status, obj4.ToString(), (bool)obj6, obj5.ToString());
        }

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public Status CurrentStatus
        {
            get { return this.currentStatus; }
            set { this.currentStatus = value; }
        }

        public string CurrentStatusString
        {
            get { return this.currentStatusString; }
            set { this.currentStatusString = value; }
        }

        public string AdditionalInfo
        {
            get { return this.additionalInfo; }
            set { this.additionalInfo = value; }
        }

        public bool HasBlockedDevice
        {
            get { return this.hasBlockedDevice; }
            set { this.hasBlockedDevice = value; }
        }
    }
}
