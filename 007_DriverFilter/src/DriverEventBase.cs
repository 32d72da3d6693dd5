/*
 * Turns a raw driver event buffer into an object, and later into one text audit record. The
 * constructor reads a fixed header from the buffer and copies its counters into AuditWriter. It
 * then decodes the device kind, time, path and user strings at fixed offsets, and passes the bytes
 * after the header to the derived class through HandlePayload. Getters resolve account, owner, SID
 * and path values lazily and cache them in fields. Describe may turn a Passed or Blocked kind into
 * a Delete or Create kind that SetBlockedState no longer matches, so blocking should be set before
 * Describe runs. Exceptions in the constructor and in Describe are logged instead of thrown: the
 * constructor sets Faulted and Describe returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Globalization;
using DriverFilter.CommonTypes;

abstract class DriverEventBase
{
    /// <summary>
    /// When true, Describe turns a Write, Read or ReadWrite kind into DeleteBlocked or
    /// DeleteAllowed, keeping whether it was blocked.
    /// </summary>
    internal bool IsDeleteRequested = false;
    /// <summary>
    /// When false, Describe turns those kinds into CreateBlocked or CreateAllowed. This check runs
    /// after the delete check, so it wins when both apply.
    /// </summary>
    internal bool AllowCreate = true;

    protected int ProcessId;
    protected int RequestType;
    protected int SessionId;
    protected DeviceType DeviceKind;
    protected int VolumeFlags;
    protected long VolumeSize;
    protected DateTime Timestamp;
    protected int UnixTime;
    protected System.Security.Principal.SecurityIdentifier UserSid;
    protected string ImagePath;
    protected string RawPayload;
    protected string Owner;
    protected string Account;
    protected List<string> Tags = new List<string>();
    protected EventId EventKind;
    /// <summary>
    /// Set when the constructor or HandlePayload throws. Fields read after the failing step keep
    /// their defaults.
    /// </summary>
    protected bool Faulted;
    protected string DevicePath;
    /// <summary>
    /// Length of the device prefix inside DevicePath. It stays 0 when the driver's prefix is longer
    /// than the trimmed path, and GetNormalizedPath then falls back to the placeholder.
    /// </summary>
    protected int PathLength;
    /// <summary>
    /// Caches the result of GetNormalizedPath, including the placeholder, so the conversion runs at
    /// most once per event.
    /// </summary>
    protected string NormalizedPath;
    protected bool ReadOnlyFlag;
    protected long Attributes;
    protected bool IsSystem;
    protected int Priority;
    protected int SequenceNumber;
    /// <summary>
    /// Shared by all instances and only changed through Interlocked.Increment, so events built on
    /// different threads still get distinct numbers.
    /// </summary>
    protected static int GlobalSequence;


    /// <summary>
    /// eventBuffer must point at an EventHeader followed by the event-specific payload, with
    /// strings at the fixed offsets in ProtocolConstants.EventLayout. The constructor reads from it
    /// and does not release it.
    /// </summary>
    internal DriverEventBase(IntPtr eventBuffer)
    {
        try
        {
            // If this throws, the outer catch logs the error and sets Faulted. Every other field
            // keeps its default, including SequenceNumber at 0.
            ProtocolConstants.Messages.EventHeader header = (ProtocolConstants.Messages.EventHeader)Marshal.PtrToStructure(eventBuffer, typeof(ProtocolConstants.Messages.EventHeader));
            ProcessId = header.ProcessId;
            // The first event gets 1. Interlocked.Increment wraps past int.MaxValue to
            // int.MinValue instead of throwing.
            SequenceNumber = System.Threading.Interlocked.Increment(ref GlobalSequence);
            RequestType = header.RequestType;
            SessionId = header.LookupProcessId;

            // These check flags only produce warnings and never set Faulted. Of them, only
            // StringsChecksumError also changes behaviour, since it stops the path from being read
            // below.
            if (Logger.IsDriverLogEnabled())
            {
                if (header.Checks.ChecksumError != 0)
                {
                    Logger.WriteWarning("tmpEvent", "Deserialize BaseEvent. Hash checksum error: " + Utilities.FormatCheck(header.Checks.ChecksumError, header.Checks.ChecksumValue) + FormatStatus());
                }

                if (header.Checks.StringsHashError != 0)
                {
                    Logger.WriteWarning("tmpEvent", "Deserialize BaseEvent. Hash of strings error: " + Utilities.FormatCheck(header.Checks.StringsHashError, header.Checks.StringsHashValue) + FormatStatus());
                }

                if (header.Checks.LastEventHashError != 0)
                {
                    Logger.WriteWarning("tmpEvent", "Deserialize BaseEvent. Hash last event error: " + Utilities.FormatCheck(header.Checks.LastEventHashError, header.Checks.LastEventHashValue) + FormatStatus());
                }

                if (header.Checks.StringsChecksumError != 0)
                {
                    Logger.WriteWarning("tmpEvent", "Deserialize BaseEvent. Hash checksum deserialized strings error: " + Utilities.FormatCheck(header.Checks.StringsChecksumError, header.Checks.StringsChecksumValue) + FormatStatus());
                }

                if (header.Checks.OtherStringsHashError != 0)
                {
                    Logger.WriteWarning("tmpEvent", "Deserialize BaseEvent. Hash strings xxx error: " + Utilities.FormatCheck(header.Checks.OtherStringsHashError, header.Checks.OtherStringsHashValue) + FormatStatus());
                }
            }

            // Every counter from this header is copied into AuditWriter before counters are marked
            // as received and the diagnostics report is triggered, so a report sent now sees this
            // event's values.
            AuditWriter.SetDriverCounter45(header.Counters.Counter45);

            AuditWriter.SetDriverCounter44(header.Counters.Counter44);
            AuditWriter.SetDriverCounter47(header.Counters.Counter47);
            AuditWriter.SetDriverCounter48(header.Counters.Counter48);
            AuditWriter.SetDriverCounter51(header.Counters.Counter51);
            AuditWriter.SetDriverCounter52(header.Counters.Counter52);
            AuditWriter.SetDriverCounter49(header.Counters.Counter49);
            AuditWriter.SetDriverCounter50(header.Counters.Counter50);
            AuditWriter.SetDriverCounter46(header.Counters.Counter46);

            AuditWriter.SetDriverCounter43(header.Counters.Counter43);
            AuditWriter.SetDriverCounter42(header.Counters.Counter42);
            AuditWriter.SetDriverCounter41(header.Counters.Counter41);
            AuditWriter.SetDriverCounter40(header.Counters.Counter40);
            AuditWriter.SetDriverCounter37(header.Counters.Counter37);
            AuditWriter.SetDriverCounter39(header.Counters.Counter39);
            AuditWriter.SetDriverCounter38(header.Counters.Counter38);
            AuditWriter.SetDriverCounter36(header.Counters.Counter36);
            AuditWriter.SetDriverCounter33(header.Counters.Counter33);
            AuditWriter.SetDriverCounter32(header.Counters.Counter32);
            AuditWriter.SetDriverCounter35(header.Counters.Counter35);
            AuditWriter.SetDriverCounter34(header.Counters.Counter34);
            AuditWriter.SetDriverCounter30(header.Counters.Counter30);
            AuditWriter.SetDriverCounter31(header.Counters.Counter31);
            AuditWriter.SetDriverCounter8(header.Counters.Counter8);
            AuditWriter.SetDriverCounter9(header.Counters.Counter9);
            AuditWriter.SetDriverCounter10(header.Counters.Counter10);
            AuditWriter.SetDriverCounter11(header.Counters.Counter11);
            AuditWriter.SetDriverCounter12(header.Counters.Counter12);
            AuditWriter.SetDriverCounter13(header.Counters.Counter13);
            AuditWriter.SetDriverCounter14(header.Counters.Counter14);
            AuditWriter.SetDriverCounter15(header.Counters.Counter15);
            AuditWriter.SetDriverCounter16(header.Counters.Counter16);
            AuditWriter.SetDriverCounter17(header.Counters.Counter17);
            AuditWriter.SetDriverCounter18(header.Counters.Counter18);
            AuditWriter.SetDriverCounter19(header.Counters.Counter19);
            AuditWriter.SetDriverCounter20(header.Counters.Counter20);
            AuditWriter.SetDriverCounter21(header.Counters.Counter21);
            AuditWriter.SetDriverCounter22(header.Counters.Counter22);
            AuditWriter.SetDriverCounter23(header.Counters.Counter23);
            AuditWriter.SetDriverCounter24(header.Counters.Counter24);
            AuditWriter.SetDriverCounter25(header.Counters.Counter25);
            AuditWriter.SetDriverCounter26(header.Counters.Counter26);
            AuditWriter.SetDriverCounter27(header.Counters.Counter27);
            AuditWriter.SetDriverCounter28(header.Counters.Counter28);
            AuditWriter.SetDriverCounter29(header.Counters.Counter29);

            AuditWriter.SetDriverCounter0(header.Counters.Counter0);
            AuditWriter.SetDriverCounter1(header.Counters.Counter1);
            AuditWriter.SetDriverCounter2(header.Counters.Counter2);
            AuditWriter.SetDriverCounter3(header.Counters.Counter3);
            AuditWriter.SetDriverCounter4(header.Counters.Counter4);
            AuditWriter.SetDriverCounter5(header.Counters.Counter5);
            AuditWriter.SetDriverCounter6(header.Counters.Counter6);
            AuditWriter.SetDriverCounter7(header.Counters.Counter7);

            AuditWriter.SetDriverCountersReceived(true);
            AuditWriter.ReportDiagnosticsIfDue();

            // The event-specific payload starts directly after the header struct. Its size comes
            // from Marshal.SizeOf, so the managed layout of EventHeader must match the driver's.
            IntPtr ptrSub = new IntPtr(eventBuffer.ToInt64() + Marshal.SizeOf(typeof(ProtocolConstants.Messages.EventHeader)));

            // The user string sits at a fixed offset from the buffer start, not after the payload.
            IntPtr ptrTmpStr = new IntPtr(eventBuffer.ToInt64() + ProtocolConstants.EventLayout.Strings.Offsets.UserSid);

            // Type 2 is split by the Removable flag: zero means a local disk, any other value means
            // removable. Unlisted types map to Unknown.
            switch (header.Device.Type)
            {
                case 3:
                    DeviceKind = DeviceType.Network;
                    break;
                case 4:
                    DeviceKind = DeviceType.Optical;
                    break;
                case 2:
                    if (header.Device.Removable == 0)
                    {
                        DeviceKind = DeviceType.Local;
                    }
                    else
                    {
                        DeviceKind = DeviceType.Removable;
                    }
                    break;
                default:
                    DeviceKind = DeviceType.Unknown;
                    break;
            }

            VolumeFlags = header.Volume.Flags;
            VolumeSize = header.Volume.Size;
            UnixTime = header.Time.UnixTime;

            // Like the user string, the path is found by a fixed offset from the start of the
            // buffer.
            IntPtr IntptrFilePath1 = new IntPtr(eventBuffer.ToInt64() + ProtocolConstants.EventLayout.Strings.Offsets.Path);

            // The path string is read only when the deserialized-strings check reports no
            // error. Otherwise DevicePath stays null and the getters fall back to the placeholder.
            if (header.Checks.StringsChecksumError == 0)
            {

                // ByteLength is a byte count and the string is UTF-16, so halving it gives
                // characters. For example, 20 bytes give 10 characters. A single byte also rounds
                // to zero and is skipped.
                if (header.Path.ByteLength / 2 != 0)
                {
                    DevicePath = Marshal.PtrToStringUni(IntptrFilePath1, header.Path.ByteLength / 2);


                    // Strings of three characters or fewer keep their trailing backslash, so a
                    // bare root of the form X:\ stays intact. A longer path such as X:\dir\\
                    // becomes X:\dir.
                    if (DevicePath.Length > 3)
                    {
                        DevicePath = DevicePath.TrimEnd(new[] { '\\' });
                    }


                    // The prefix length is checked against the trimmed length, so
                    // GetNormalizedPath's Substring stays within the string.
                    if (header.Path.PrefixLength <= DevicePath.Length)
                    {
                        PathLength = header.Path.PrefixLength;
                    }

                }
            }
            else
            {
                if (Logger.IsDriverLogEnabled())
                {
                    // Only request types 1, 14 and 15 log the damaged path text. The string is
                    // read here even though its check failed.
                    if (RequestType == 1 || RequestType == 15 || RequestType == 14)
                    {
                        String str = Marshal.PtrToStringUni(IntptrFilePath1, header.Path.ByteLength / 2);

                        Logger.WriteWarning("tmpEvent", "Tamper error! FileURL string:" + str + "   URL hash: " + header.Path.ByteLength.ToString(CultureInfo.InvariantCulture) + "   " + FormatStatus());
                    }
                }

            }

            if (header.FileState.ReadOnly != 0)
            {
                ReadOnlyFlag = true;
            }

            if (header.FileState.SystemFile != 0)
            {
                IsSystem = true;
            }

            Attributes = header.FileState.Attributes;

            //prevent from DateTime ex
            try
            {
                // An invalid field, for example month 0, makes the DateTime constructor throw
                // ArgumentOutOfRangeException, and the catch below replaces the whole timestamp.
                Timestamp = new DateTime(header.Time.Year,
                              header.Time.Month,
                              header.Time.Day,
                              header.Time.Hour,
                              header.Time.Minute,
                              header.Time.Second,
                              header.Time.Millisecond);
            }
            catch (Exception ex)
            {
                Logger.WriteWarning("tmpEvent", "Deserialize BaseEvent. Wrong datetime: " + ex.ToString() + FormatStatus());
                // The fallback is the local time at decoding, not the driver's time, so the record
                // no longer shows when the event happened.
                Timestamp = DateTime.Now;
            }

            // Runs before any getter that passes SessionId to UserLookup, such as GetAccount and
            // GetOwner.
            UserLookup.LookUp(SessionId);


            //prevent from exceptions
            try
            {
                // 128 characters is 256 bytes of UTF-16. Anything longer is logged, and
                // PrefetchAccountName is not called.
                int MaxLenAllowed = 128;
                int currLen = header.User.SidByteLength / 2;
                if (currLen > MaxLenAllowed)
                {
                    // For example, a SidByteLength of 300 gives 150 characters, which exceeds 128.
                    // RawPayload stays null, and GetImagePath and GetUserSid later pass null to
                    // PathResolver.
                    Logger.WriteWarning("tmpEvent", "Deserialize BaseEvent. Unable to get file path. PathLen is too big: " + (header.User.SidByteLength / 2).ToString(CultureInfo.InvariantCulture) + FormatStatus());
                }
                else
                {
                    // With a zero length, RawPayload stays null but is still passed to PrefetchAccountName.
                    if (header.User.SidByteLength / 2 != 0)
                    {
                        RawPayload = Marshal.PtrToStringUni(ptrTmpStr, header.User.SidByteLength / 2);
                    }
                    // The account name is fetched now, and GetImagePath reads it later from
                    // PathResolver using the same RawPayload.
                    PathResolver.PrefetchAccountName(RawPayload);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteWarning("tmpEvent", "Deserialize BaseEvent. Unable to get file path. Error: " + ex.ToString() + FormatStatus());
            }


            try
            {
                // This virtual call comes from the base constructor. A derived class's field
                // initializers have run by now, but its constructor body has not, so HandlePayload
                // cannot rely on values set there.
                HandlePayload(ptrSub);
            }
            catch (Exception ex)
            {
                Logger.WriteWarning("tmpEvent", "Deserialize BaseEvent. Unable to SpecificDeserialize. Error: " + ex.ToString() + FormatStatus());

                // Fields the derived class set before the exception stay set. The event is only
                // marked as faulted.
                Faulted = true;
            }

        }
        catch (Exception ex)
        {
            Logger.WriteWarning("tmpEvent", "Deserialize BaseEvent. General error: " + ex.ToString() + FormatStatus());

            Faulted = true;
        }
    }

    /// <summary>
    /// Receives a pointer just past EventHeader and reads the event-specific part, setting fields
    /// such as EventKind. Anything it throws is caught by the constructor, logged, and turns into
    /// Faulted.
    /// </summary>
    protected abstract void HandlePayload(IntPtr payload);

    internal int GetProcessId()
    {
        return ProcessId;
    }

    internal int GetSequenceNumber()
    {
        return SequenceNumber;
    }

    internal int GetRequestType()
    {
        return RequestType;
    }

    internal int GetPriority()
    {
        return Priority;
    }

    /// <summary>
    /// Resolves through PathResolver on first use and caches the result. An empty or null result is
    /// looked up again on each call.
    /// </summary>
    internal string GetImagePath()
    {
        if (string.IsNullOrEmpty(ImagePath))
        {
            ImagePath = PathResolver.GetAccountName(RawPayload);
        }
        return ImagePath;
    }

    /// <summary>
    /// A null parse result is not cached, so each call with a RawPayload that does not parse tries
    /// again. Describe calls this twice in a row.
    /// </summary>
    internal System.Security.Principal.SecurityIdentifier GetUserSid()
    {
        if (UserSid == null)
        {
            UserSid = PathResolver.ParseSid(RawPayload);
        }
        return UserSid;
    }

    /// <summary>
    /// Resolves from SessionId through UserLookup, which was primed in the constructor, and caches
    /// any non-empty result.
    /// </summary>
    internal string GetAccount()
    {
        if (string.IsNullOrEmpty(Account))
        {
            Account = UserLookup.GetFileName(SessionId);
        }
        return Account;
    }

    /// <summary>
    /// Cached the same way as GetAccount. Describe writes it as the S field.
    /// </summary>
    internal string GetOwner()
    {
        if (string.IsNullOrEmpty(Owner))
        {
            Owner = UserLookup.GetImagePath(SessionId);
        }
        return Owner;
    }

    internal bool IsReadOnly()
    {
        return ReadOnlyFlag;
    }

    /// <summary>
    /// Writes the placeholder into DevicePath itself. GetNormalizedPath still falls back
    /// afterwards, because PathLength was never set for an empty path and stays 0.
    /// </summary>
    internal string GetDevicePath()
    {
        if ( string.IsNullOrEmpty(DevicePath))
        {
            DevicePath = "!#GETFROMDISK_PROCESSUNAVAILABLE#!";
        }

        return DevicePath;
    }

    /// <summary>
    /// Splits DevicePath at PathLength, converts the device prefix with PathSplitter, and appends
    /// the rest unchanged. A missing path, a zero prefix length or a conversion error gives the
    /// placeholder.
    /// </summary>
    internal string GetNormalizedPath()
    {
        if (!string.IsNullOrEmpty(NormalizedPath))
        {
            return NormalizedPath;
        }
        else
        {
            if (!string.IsNullOrEmpty(DevicePath))
            {
                if (PathLength > 0)
                {
                    // For example, with a 30-character DevicePath and PathLength 23, the first 23
                    // characters are converted and the last 7 are appended after the converted
                    // prefix.
                    String hardDrive = DevicePath.Substring(0, PathLength);
                    String restPath = DevicePath.Remove(0, PathLength);

                    String hardDriveNew = null;

                    string convertError = PathSplitter.ConvertDevicePrefix(out hardDriveNew, hardDrive);

                    // ConvertDevicePrefix reports failure through a non-empty returned string, not
                    // through an exception, and hardDriveNew is then ignored.
                    if (!string.IsNullOrEmpty(convertError))
                    {
                        Logger.WriteWarning("tmpEvent", "Unable to convert HardDrive " + convertError);
                        NormalizedPath = "!#GETFROMDISK_PROCESSUNAVAILABLE#!"; //fallback
                    }
                    else
                    {
                        NormalizedPath = hardDriveNew + restPath;
                    }

                }
                else
                {
                    NormalizedPath = "!#GETFROMDISK_PROCESSUNAVAILABLE#!"; //fallback
                }

            }
            else
            {
                NormalizedPath = "!#GETFROMDISK_PROCESSUNAVAILABLE#!"; //fallback
            }
        }
        return NormalizedPath;
    }

    internal bool IsFaulted()
    {
        return Faulted;
    }

    internal EventId GetEventKind()
    {
        return EventKind;
    }

    internal DeviceType GetDeviceKind()
    {
        return DeviceKind;
    }

    /// <summary>
    /// Only the three Passed kinds have Blocked counterparts here. Any other kind, including Delete
    /// and Create kinds set by Describe, is left as it is, and passing false never changes
    /// anything.
    /// </summary>
    internal void SetBlockedState(bool blocked)
    {
        if (blocked)
        {
            switch (EventKind)
            {
                case EventId.WritePassed:
                    EventKind = EventId.WriteBlocked;
                    break;

                case EventId.ReadPassed:
                    EventKind = EventId.ReadBlocked;
                    break;

                case EventId.ReadWritePassed:
                    EventKind = EventId.ReadWriteBlocked;
                    break;
            }
        }
    }

    /// <summary>
    /// Replaces each separator used by the record format with the hex code of its character, so
    /// values cannot break field boundaries. For example, "a:b" becomes "a3Ab". Because "^" is
    /// handled first and later codes contain only hex digits, no output is escaped twice.
    /// </summary>
    static string EscapeValue(string value)
    {
        string escaped;
        escaped = value.Replace("^", string.Format(CultureInfo.InvariantCulture, "{0:X}", 94).Replace(' ', '0'));
        escaped = escaped.Replace("#", string.Format(CultureInfo.InvariantCulture, "{0:X}", 35).Replace(' ', '0'));
        escaped = escaped.Replace("~", string.Format(CultureInfo.InvariantCulture, "{0:X}", 126).Replace(' ', '0'));
        escaped = escaped.Replace(";", string.Format(CultureInfo.InvariantCulture, "{0:X}", 59).Replace(' ', '0'));
        escaped = escaped.Replace(":", string.Format(CultureInfo.InvariantCulture, "{0:X}", 58).Replace(' ', '0'));
        escaped = escaped.Replace("\r", string.Format(CultureInfo.InvariantCulture, "{0:X}", 13).Replace(' ', '0'));
        escaped = escaped.Replace("\n", string.Format(CultureInfo.InvariantCulture, "{0:X}", 10).Replace(' ', '0'));

        return escaped;
    }

    /// <summary>
    /// Builds one record of comma-terminated "key:value" fields closed by "#", optionally preceded
    /// by a header. The record's event code can differ from the kind held before the call, because
    /// this method rewrites EventKind. Any exception gives an empty string.
    /// </summary>
    internal string Describe()
    {
        try
        {
            string deviceCode = String.Empty;

            //EventType 
            switch (DeviceKind)
            {
                case DeviceType.Local:
                    deviceCode = "D0";
                    break;
                case DeviceType.Removable:
                    deviceCode = "DR";
                    break;
                case DeviceType.Network:
                    deviceCode = "DN";
                    break;
                case DeviceType.Optical:
                    deviceCode = "DC";
                    break;
                default:
                    deviceCode = "FS";
                    break;
            }


            StringBuilder builder = new StringBuilder();


            //Header
            if (AuditWriter.IncludeRecordHeader())
            {
                // The header holds ProcessId in hexadecimal and SequenceNumber in decimal. For
                // example, process 255 with sequence 7 gives ^FF.7#.
                builder.Append(string.Format(CultureInfo.InvariantCulture, "^{0:X}.{1}#", ProcessId, SequenceNumber));
            }

            // The 00 format pads to at least two digits but does not cut longer ones, so a
            // millisecond of 5 prints as 05 and 123 prints as 123.
            builder.Append(string.Format(CultureInfo.InvariantCulture,
                                    "D:{0:00}{1:00}{2:00}T{3:00}{4:00}{5:00}.{6:00},",
                                    Timestamp.Year,
                                    Timestamp.Month,
                                    Timestamp.Day,
                                    Timestamp.Hour,
                                    Timestamp.Minute,
                                    Timestamp.Second,
                                    Timestamp.Millisecond));


            if (FeatureFlags.AuditSeconds1970())
            {
                // A zero value is replaced by the current UTC seconds since 1970 and stored, so
                // later calls print the same number.
                if (UnixTime == 0)
                {
                    UnixTime = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
                }


                builder.Append(string.Format(CultureInfo.InvariantCulture,
                                    "UnixTime:{0:0},",
                                    UnixTime));
            }


            builder.Append("E:");

            // Each of the six Passed and Blocked kinds is checked in turn. A remapped Delete or
            // Create kind matches none of the later checks, so at most one remap takes effect per
            // kind, and a second call to Describe repeats none of them.
            if (EventKind == EventId.WriteBlocked)
            {

                if (IsDeleteRequested)
                {
                    EventKind = EventId.DeleteBlocked;
                }

                if (!AllowCreate)
                {
                    EventKind = EventId.CreateBlocked;
                }

            }

            if (EventKind == EventId.WritePassed)
            {

                if (IsDeleteRequested)
                {
                    EventKind = EventId.DeleteAllowed;
                }

                if (!AllowCreate)
                {
                    EventKind = EventId.CreateAllowed;
                }
            }

            if (EventKind == EventId.ReadBlocked)
            {
                if (IsDeleteRequested)
                {
                    EventKind = EventId.DeleteBlocked;
                }

                if (!AllowCreate)
                {
                    EventKind = EventId.CreateBlocked;
                }
            }

            if (EventKind == EventId.ReadPassed)
            {
                if (IsDeleteRequested)
                {
                    EventKind = EventId.DeleteAllowed;
                }

                if (!AllowCreate)
                {
                    EventKind = EventId.CreateAllowed;
                }
            }
            if (EventKind == EventId.ReadWriteBlocked)
            {
                if (IsDeleteRequested)
                {
                    EventKind = EventId.DeleteBlocked;
                }

                if (!AllowCreate)
                {
                    EventKind = EventId.CreateBlocked;
                }
            }

            if (EventKind == EventId.ReadWritePassed)
            {
                if (IsDeleteRequested)
                {
                    EventKind = EventId.DeleteAllowed;
                }

                if (!AllowCreate)
                {
                    EventKind = EventId.CreateAllowed;
                }
            }

            // The kind is written as its numeric value cast to short, not as its name.
            builder.Append(string.Format(CultureInfo.InvariantCulture, "{0:D},", (short)EventKind));

            builder.Append(string.Format(CultureInfo.InvariantCulture, "p:{0},", EscapeValue(ProcessInfo.GetMachineName())));

            String pptr = "!#GETFROMDISK_PROCESSUNAVAILABLE#!";

            // When no SID can be parsed, the U field carries the placeholder text.
            if (GetUserSid() != null)
            {
                pptr = GetUserSid().Value;
            }

            builder.Append(string.Format(CultureInfo.InvariantCulture, "U:{0},", EscapeValue(pptr)));

            if (FeatureFlags.ResolveUserNames())
            {
                if (ConfigValidator.AuditUserDomain())
                {
                    String[] spl = GetImagePath().Split('\\');
                    if (spl.Length == 2)
                    {
                        builder.Append(string.Format(CultureInfo.InvariantCulture, "T:{0},", EscapeValue(spl[1])));
                        builder.Append(string.Format(CultureInfo.InvariantCulture, "DEPATH:{0},", EscapeValue(spl[0])));
                    }
                    if (spl.Length == 1)
                    {
                        builder.Append(string.Format(CultureInfo.InvariantCulture, "T:{0},", EscapeValue(spl[0])));
                    }
                }
                else
                {
                    builder.Append(string.Format(CultureInfo.InvariantCulture, "T:{0},", EscapeValue(GetImagePath())));
                }

            }

            builder.Append(string.Format(CultureInfo.InvariantCulture, "S:{0},", EscapeValue(GetOwner())));
            builder.Append(string.Format(CultureInfo.InvariantCulture, "PP:{0},", EscapeValue(deviceCode)));

            // With conversion on, the path uses the drive prefix from PathSplitter. Otherwise the
            // raw device path is written. Both give the placeholder when no path was decoded.
            builder.Append(string.Format(CultureInfo.InvariantCulture, "P:{0},", EscapeValue(FeatureFlags.ConvertFileNames() ? GetNormalizedPath() : GetDevicePath())));

            builder.Append(string.Format(CultureInfo.InvariantCulture, "FP:{0},", IsReadOnly() ? 1 : 0));

            for (int i = 0; i < Tags.Count; i++)
            {
                // Numbering starts at 4, so two tags produce I4 and I5.
                builder.Append(String.Format(CultureInfo.InvariantCulture, @"I{0}:{1},", i + 4, EscapeValue(Tags[i])));
            }

            builder.Append("#");

            return builder.ToString();
        }
        catch(Exception ex)
        {
            Logger.WriteWarning("tmpEvent", "Serialize Event. Error:" + ex.ToString() + FormatStatus());

            // Returning an empty string instead of a partial record means a failure inside any
            // getter drops the whole record.
            return string.Empty;
        }
    }

    /// <summary>
    /// Builds the warning suffix appended to the constructor's log messages. The name is chosen
    /// from RequestType, and any value not listed maps to Unknown.
    /// </summary>
    protected string FormatStatus()
    {
        string eventName;

        switch(RequestType)
        {
            case 15:
                eventName = "TP-PostCreateROMountPoint";
                break;
            case 14:
                eventName = "TP-PostCreateDiskRemovable";
                break;
            case 1:
                eventName = "TP-PreCreateFile";
                break;
            case 2:
                eventName = "TP-PreCreateDir";
                break;
            case 5:
                eventName = "TP-PreDeleteFile";
                break;
            case 6:
                eventName = "TP-PreDeleteDir";
                break;
            case 7:
                eventName = "Pre-Renamer";
                break;
            case 8:
                eventName = "TP-PreRenameDir";
                break;
            case 9:
                eventName = "TP-PrePasteD2D";
                break;
            case 10:
                eventName = "TP-PrePasteDF";
                break;
            case 13:
                eventName = "TP-PostDeviceMount";
                break;
            default:
                eventName = "Unknown";
                break;
        }

        // The suffix carries ProcessId and SequenceNumber under the labels shown. It is called
        // during construction, so both hold whatever the constructor had set when the warning was
        // raised.
        return String.Format(CultureInfo.InvariantCulture,  ". Tampering protection: Data is potentially damaged | event type: {0}, MessageID: {1}, Driver version {2}", eventName, ProcessId, SequenceNumber);
    }
}
