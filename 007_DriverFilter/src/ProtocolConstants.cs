using System.Runtime.InteropServices;

/// <summary>
/// Layout of the messages the minifilter sends over its communication port. Each message is a
/// MessageHeader followed by an event: an EventHeader, the payload of its type (the structures
/// below), then the UTF-16 path and the user's SID string at the fixed offsets of
/// EventLayout.Strings.Offsets. The driver's own header is not in the tree; this is the layout the
/// library reads and writes.
/// </summary>
internal static class ProtocolConstants
{
    // The payload holds the file's security descriptor and, 65540 bytes in, the volume's.
    const int PayloadLength = 65540 + 65536;
    // Paths are up to 32768 UTF-16 characters, SID strings up to 128.
    const int PathLength = 65536;
    const int UserLength = 256;

    internal static readonly int MaxMessageDataLength = Marshal.SizeOf(typeof(Messages.MessageHeader)) + EventLayout.Strings.Offsets.UserSid + UserLength;
    internal static readonly int ReplyDataLength = Marshal.SizeOf(typeof(Messages.MessageHeader)) + Marshal.SizeOf(typeof(Messages.ReplyResult));

    internal static class EventLayout
    {
        internal static class Strings
        {
            /// <summary>Offsets from the start of an event of the path and of the user's SID string.</summary>
            internal static class Offsets
            {
                internal static readonly int Path = Marshal.SizeOf(typeof(Messages.EventHeader)) + PayloadLength;
                internal static readonly int UserSid = Path + PathLength;
            }
        }
    }

    internal static class Messages
    {
        [StructLayout(LayoutKind.Sequential)]
        internal struct MessageHeader
        {
            internal int Magic;
            internal int MessageType;
            internal int Size;
            internal int ReplyRequired;
            internal long Timestamp;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct ReplyResult
        {
            internal int Result;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct EventHeader
        {
            internal int LookupProcessId;   // process looked up for name and image path
            internal int ProcessId;         // process id reported in records
            internal int RequestType;
            internal Device Device;
            internal Time Time;
            internal User User;
            internal Volume Volume;
            internal PathInfo Path;
            internal FileState FileState;
            internal Checks Checks;
            internal Counters Counters;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct Device
        {
            internal int Type;      // 2 disk, 3 network, 4 optical
            internal int Removable; // nonzero: removable disk
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct Time
        {
            internal int UnixTime;  // seconds since 1970
            internal int Year, Month, Day, Hour, Minute, Second, Millisecond;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct User
        {
            internal int SidByteLength;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct Volume
        {
            internal int Flags;
            internal long Size;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct PathInfo
        {
            internal int ByteLength;
            internal int PrefixLength;  // characters of its device prefix
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct FileState
        {
            internal int SystemFile;
            internal long Attributes;
            internal int ReadOnly;
        }

        /// <summary>Integrity checks of the driver: an error flag and its value for each.</summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct Checks
        {
            internal int LastEventHashError, LastEventHashValue;
            internal int ChecksumError, ChecksumValue;
            internal int StringsHashError, StringsHashValue;
            internal int StringsChecksumError, StringsChecksumValue;
            internal int OtherStringsHashError, OtherStringsHashValue;
        }

        /// <summary>
        /// The driver's own counters, handed to AuditWriter with each event; each is numbered by its
        /// place in the diagnostic report.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct Counters
        {
            internal int Counter44, Counter45, Counter46, Counter47, Counter48, Counter49, Counter50;
            internal int Counter51, Counter52, Counter43, Counter41, Counter42, Counter39, Counter40;
            internal int Counter36, Counter37, Counter38, Counter32, Counter33, Counter34, Counter35;
            internal int Counter30, Counter31, Counter8, Counter9, Counter10, Counter11, Counter12;
            internal int Counter13, Counter14, Counter15, Counter16, Counter17, Counter18, Counter19;
            internal int Counter20, Counter21, Counter22, Counter23, Counter24, Counter25, Counter26;
            internal int Counter27, Counter28, Counter29, Counter0, Counter1, Counter2, Counter3;
            internal int Counter4, Counter5, Counter6, Counter7;
        }

        /// <summary>Payload of an access check: the driver's denial, the access asked for, a buffer size.</summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct FileAccessInfo
        {
            internal int options;
            internal int devaccess;
            internal int buffer;
        }

        /// <summary>Payload of a set-information request: the information class, then its data; a new name follows at byte 12.</summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct FileInfoData
        {
            [FieldOffset(0)] internal int InformationClass;
            [FieldOffset(4)] internal RenameInfo Rename;
            [FieldOffset(4)] internal LinkInfo Link;
            [FieldOffset(4)] internal BasicInfo Basic;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct RenameInfo
        {
            internal int ReplaceIfExists;
            internal int NameByteLength;    // of the new name
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct LinkInfo
        {
            internal int ReplaceIfExists;
            internal int NameByteLength;    // of the link name
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        internal struct BasicInfo
        {
            internal long CreationTime;
            internal long LastWriteTime;
            internal Check IntegrityCheck;

            [StructLayout(LayoutKind.Sequential)]
            internal struct Check
            {
                internal int Error, Value;
            }
        }

        /// <summary>Payload of a create request.</summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct CreateData
        {
            internal int Exists;
            internal int CreateOptions;     // the top byte is the disposition
            internal int DesiredAccess;
            internal int ShareAccess;
            internal Check IntegrityCheck;

            [StructLayout(LayoutKind.Sequential)]
            internal struct Check
            {
                internal int Error, Value;
            }
        }

        /// <summary>Payload of a set-security request.</summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct SecurityData
        {
            internal Info Volume;
            internal Errors IntegrityChecks;

            [StructLayout(LayoutKind.Sequential)]
            internal struct Info
            {
                internal int SecurityInformation;   // of the volume descriptor
            }

            [StructLayout(LayoutKind.Sequential)]
            internal struct Errors
            {
                internal int FirstError, FirstValue, SecondError, SecondValue;
            }
        }
    }
}
