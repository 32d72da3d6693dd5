using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PrivaLio.GPO
{
    /// <summary>
    /// Which half of a group policy a settings file belongs to (Machine\Registry.pol).
    /// egMachine is another name of Machine.
    /// </summary>
    public enum PolType
    {
        Machine,
        egMachine = Machine
    }

    /// <summary>
    /// Registry value types, with the numbers the file stores.
    /// </summary>
    public enum KeyType
    {
        REG_SZ = 1,
        REG_DWORD = 4
    }

    /// <summary>
    /// One registry value of a policy file: key path, value name, type and data.
    /// </summary>
    public class PolValue
    {
        public string m_Key = string.Empty;
        public string m_Value = string.Empty;
        public KeyType m_KeyType = KeyType.REG_SZ;
        internal byte[] data = new byte[0];

        /// <summary>
        /// Text data without its terminating zero; a DWORD (or QWORD, type 11) as its number.
        /// </summary>
        public string GetDataAsString()
        {
            if (m_KeyType == KeyType.REG_DWORD || (int)m_KeyType == 11)
                return GetDataAsDWORD().ToString();
            return Encoding.Unicode.GetString(data).TrimEnd('\0');
        }

        public void SetDataAsString(string text)
        {
            data = Encoding.Unicode.GetBytes((text ?? string.Empty) + "\0");
        }

        public ulong GetDataAsDWORD()
        {
            if (m_KeyType != KeyType.REG_DWORD && (int)m_KeyType != 11)
                return ulong.Parse(GetDataAsString());
            byte[] number = new byte[8];
            Array.Copy(data, number, Math.Min(data.Length, 8));
            return BitConverter.ToUInt64(number, 0);
        }

        /// <summary>
        /// Four bytes for a DWORD, eight for a QWORD.
        /// </summary>
        public void SetDataAsDWORD(ulong number)
        {
            byte[] bytes = BitConverter.GetBytes(number);
            data = new byte[(int)m_KeyType == 11 ? 8 : 4];
            Array.Copy(bytes, data, data.Length);
        }
    }

    /// <summary>
    /// Reads and writes a group policy's registry settings file (Registry.pol). Its format: the
    /// signature "PReg", version 1 (both 32-bit little-endian), then one record per value:
    /// [key;value;type;size;data] where the brackets and semicolons are UTF-16LE characters, key
    /// and value names UTF-16LE with a terminating zero, type and size 32-bit little-endian.
    /// Values are named "key\valueName"; names match without regard to case.
    /// </summary>
    public class PolFileManager
    {
        private const uint Signature = 0x67655250;
        private const uint Version = 1;

        private readonly Dictionary<PolType, string> paths = new Dictionary<PolType, string>();
        private readonly Dictionary<PolType, List<PolValue>> files = new Dictionary<PolType, List<PolValue>>();

        /// <summary>
        /// Reads the file; a missing file counts as empty, and SavePolFile creates it.
        /// </summary>
        public void OpenPolFile(string path, PolType type)
        {
            List<PolValue> values = new List<PolValue>();
            if (File.Exists(path))
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(path), Encoding.Unicode))
                {
                    if (reader.BaseStream.Length > 0)
                    {
                        if (reader.BaseStream.Length < 8 || reader.ReadUInt32() != Signature || reader.ReadUInt32() != Version)
                            throw new InvalidDataException(path + " is not a registry policy file.");
                        while (reader.BaseStream.Position < reader.BaseStream.Length)
                            values.Add(ReadRecord(reader, path));
                    }
                }
            }
            paths[type] = path;
            files[type] = values;
        }

        public void SavePolFile(PolType type)
        {
            string path = paths[type];
            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            using (BinaryWriter writer = new BinaryWriter(File.Create(path), Encoding.Unicode))
            {
                writer.Write(Signature);
                writer.Write(Version);
                foreach (PolValue value in files[type])
                {
                    writer.Write('[');
                    writer.Write((value.m_Key + "\0").ToCharArray());
                    writer.Write(';');
                    writer.Write((value.m_Value + "\0").ToCharArray());
                    writer.Write(';');
                    writer.Write((uint)value.m_KeyType);
                    writer.Write(';');
                    writer.Write((uint)value.data.Length);
                    writer.Write(';');
                    writer.Write(value.data);
                    writer.Write(']');
                }
            }
        }

        /// <summary>
        /// The value named "key\valueName", or null.
        /// </summary>
        public PolValue Get(string name, PolType type)
        {
            int index = IndexOf(name, type);
            return index < 0 ? null : files[type][index];
        }

        /// <summary>
        /// Adds the value, or replaces the one of the same key and name.
        /// </summary>
        public void Set(PolValue value, PolType type)
        {
            int index = IndexOf(value.m_Key + "\\" + value.m_Value, type);
            if (index < 0)
                files[type].Add(value);
            else
                files[type][index] = value;
        }

        public void Remove(string name, PolType type)
        {
            int index = IndexOf(name, type);
            if (index >= 0)
                files[type].RemoveAt(index);
        }

        /// <summary>
        /// The values whose key is keyPrefix or lies below it (PolValue items).
        /// </summary>
        public ArrayList GetLike(string keyPrefix, PolType type)
        {
            ArrayList found = new ArrayList();
            string prefix = keyPrefix.TrimEnd('\\');
            foreach (PolValue value in files[type])
                if (value.m_Key.Equals(prefix, StringComparison.OrdinalIgnoreCase) || value.m_Key.StartsWith(prefix + "\\", StringComparison.OrdinalIgnoreCase))
                    found.Add(value);
            return found;
        }

        private int IndexOf(string name, PolType type)
        {
            int slash = name.LastIndexOf('\\');
            string key = slash < 0 ? string.Empty : name.Substring(0, slash);
            string valueName = name.Substring(slash + 1);
            List<PolValue> values = files[type];
            for (int i = 0; i < values.Count; i++)
                if (values[i].m_Key.Equals(key, StringComparison.OrdinalIgnoreCase) && values[i].m_Value.Equals(valueName, StringComparison.OrdinalIgnoreCase))
                    return i;
            return -1;
        }

        private static PolValue ReadRecord(BinaryReader reader, string path)
        {
            PolValue value = new PolValue();
            Expect(reader, '[', path);
            value.m_Key = ReadName(reader);
            Expect(reader, ';', path);
            value.m_Value = ReadName(reader);
            Expect(reader, ';', path);
            value.m_KeyType = (KeyType)reader.ReadUInt32();
            Expect(reader, ';', path);
            uint size = reader.ReadUInt32();
            Expect(reader, ';', path);
            value.data = reader.ReadBytes((int)size);
            Expect(reader, ']', path);
            return value;
        }

        private static string ReadName(BinaryReader reader)
        {
            StringBuilder name = new StringBuilder();
            for (char c = reader.ReadChar(); c != '\0'; c = reader.ReadChar())
                name.Append(c);
            return name.ToString();
        }

        private static void Expect(BinaryReader reader, char expected, string path)
        {
            if (reader.ReadChar() != expected)
                throw new InvalidDataException(path + ": '" + expected + "' expected at byte " + (reader.BaseStream.Position - 2) + ".");
        }
    }
}
