/*
 * Reads strings from an embedded resource on demand, turns native driver messages into event
 * records, and decides for each record whether it is logged. SetInformationRecord, CreateRecord
 * and SecurityRecord each unpack a payload with Marshal.PtrToStructure in HandlePayload, set
 * EventKind and append Tags in a fixed order. EventFilter.Evaluate checks a record against up to
 * eight rule groups in a fixed order: access mask, device type, event kind, device path pattern,
 * account, owner pattern, image path and user SID. It stops at the first group that rejects the
 * record, sets logEvent to false, reports through AuditWriter.ReportFilteredOut and returns an
 * empty string. The string lookups share one lock-guarded, process-wide cache.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.RegularExpressions;
using DriverFilter.CommonTypes;

/// <summary>
/// Each id maps to an entry in one manifest resource, which is read from a stream offset and a key
/// read from the header or the entry. The bytes go through Scrambler.ApplyKeystream, may be XORed
/// with the assembly's public key token, are turned into a string, then interned and cached.
/// </summary>
internal static class ResourceStrings
{
    /// <summary>
    /// Stays open between calls so later entries can be read, and is closed once every expected
    /// entry is cached.
    /// </summary>
    static BinaryReader reader;
    /// <summary>
    /// Set when the header is non-zero, and then used as the key for every entry.
    /// </summary>
    static byte[] sharedKey;
    /// <summary>
    /// Used only when the header is zero; the value -1 means each entry stores its own key length.
    /// </summary>
    static short keyLength;
    /// <summary>
    /// Non-null only for a strongly named assembly, so a change of signing key changes the bytes
    /// every lookup produces.
    /// </summary>
    static byte[] publicKeyToken;
    /// <summary>
    /// Becomes true only after 320 distinct ids are cached, and from then on lookups skip the lock.
    /// </summary>
    static bool completed;
    /// <summary>
    /// The capacity equals the count at which loading is marked complete.
    /// </summary>
    static readonly Dictionary<int, string> cache = new(320);

    /// <summary>
    /// Callers pass fixed ids and get back the same interned instance on every later call.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string GetString(int id)
    {
        string value;
        // After completion, an id that was never cached gets null, because TryGetValue leaves the
        // default in value.
        if (completed)
        {
            cache.TryGetValue(id, out value);
            return value;
        }

        lock (cache)
        {
            // Checked again under the lock, because another thread may have added the id after the
            // fast-path check.
            if (cache.TryGetValue(id, out value))
                return value;

            // Runs only on the first uncached lookup, and again after the reader has been closed.
            if (reader == null)
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                reader = new BinaryReader(assembly.GetManifestResourceStream("\u2008\u2003\u2000\u2000\u2002\u2009\u2004\u2009\u2000\u200B\u2009\u2002\u2004\u2000"));
                // After the XOR, zero selects per-entry keys; any other value is the length of a
                // shared key that follows at once.
                short header = (short)(reader.ReadInt16() ^ -10567);
                if (header == 0)
                    keyLength = (short)(reader.ReadInt16() ^ 21391);
                else
                    sharedKey = reader.ReadBytes(header);
                AssemblyName assemblyName = assembly.GetName();
                publicKeyToken = assemblyName.GetPublicKeyToken();
                // An empty token is treated like no token, so the XOR pass further down is
                // skipped.
                if (publicKeyToken != null && publicKeyToken.Length == 0)
                    publicKeyToken = null;
            }
            // The id is XORed with a fixed constant to give the stream position; for example,
            // -1071311792 gives offset 1592.
            int offset = id ^ -1071312280;
            reader.BaseStream.Position = offset;
            byte[] key;
            if (sharedKey != null)
                key = sharedKey;
            else
            {
                short length;
                // In this mode the length sits at the entry's offset and is unmasked with both a
                // constant and the offset itself; a length of zero makes key null.
                if (keyLength == -1)
                    length = (short)(reader.ReadInt16() ^ -10899 ^ offset);
                else
                    length = keyLength;

                if (length == 0)
                    key = null;
                else
                    key = reader.ReadBytes(length);
            }
            // The top bit of the unmasked size is a flag, not part of the length. For example,
            // 0x80000005 means 5 single-byte characters.
            int size = reader.ReadInt32() ^ offset ^ 871916688;
            bool ascii = (size & int.MinValue) != 0;
            if (ascii)
                size &= int.MaxValue;

            // The loops below index data up to size, so they rely on the returned array being at
            // least that long.
            byte[] data = Scrambler.ApplyKeystream(key, reader.ReadBytes(size));
            if (publicKeyToken != null)
                for (int i = 0; i < size; i++)
                {
                    // Cycles through the first 8 token bytes, each rotated left by 3 bits; for
                    // example, 0x81 becomes 0x0C.
                    byte tokenByte = publicKeyToken[i & 7];
                    tokenByte = (byte)((tokenByte << 3) | (tokenByte >> 5));
                    data[i] = (byte)(data[i] ^ tokenByte);
                }
            if (ascii)
            {
                // Each byte is widened to one char, so only code points 0 to 255 can occur in this
                // form.
                char[] chars = new char[size];
                for (int i = 0; i < size; i++)
                    chars[i] = (char)data[i];
                value = new string(chars);
            }
            else
                value = System.Text.Encoding.Unicode.GetString(data, 0, data.Length);

            value = string.Intern(value);
            cache.Add(id, value);
            // The count check runs only when a new id is added, and the re-check above means Add
            // never sees a duplicate. After 320 entries the stream and key material are released
            // for good.
            if (cache.Count == 320)
            {
                reader.Close(); reader = null;
                publicKeyToken = null;
                sharedKey = null;
                completed = true;
            }
            return value;
        }
    }
}

/// <summary>
/// Sets EventKind from the information class code and adds tags only for the basic, link and rename
/// classes.
/// </summary>
internal sealed class SetInformationRecord : DriverEventBase
{
    internal SetInformationRecord(nint payload) : base(payload)
    {
    }

    protected override void HandlePayload(nint payload)
    {
        ProtocolConstants.Messages.FileInfoData info = (ProtocolConstants.Messages.FileInfoData)Marshal.PtrToStructure(payload, typeof(ProtocolConstants.Messages.FileInfoData));
        // Codes 1, 4, 6 and 8 all map to SetOtherInformation; any code outside 1 to 8 leaves
        // EventKind as the base class set it.
        switch (info.InformationClass)
        {
            case 1:
                EventKind = EventId.SetOtherInformation;
                break;
            case 2:
                EventKind = EventId.SetBasicInformation;
                // The integrity warning is written only when driver logging is on and the reported
                // error is non-zero; the tags are added either way.
                if (Logger.IsDriverLogEnabled() && info.Basic.IntegrityCheck.Error != 0)
                    Logger.WriteWarning(ResourceStrings.GetString(-1071311792), ResourceStrings.GetString(-1071311941) + Utilities.FormatCheck(info.Basic.IntegrityCheck.Error, info.Basic.IntegrityCheck.Value));
                // Tag order is fixed: last-write time first, then creation time, both in invariant
                // culture.
                Tags.Add(info.Basic.LastWriteTime.ToString(CultureInfo.InvariantCulture));
                Tags.Add(info.Basic.CreationTime.ToString(CultureInfo.InvariantCulture));
                break;
            case 3:
                EventKind = EventId.SetDispositionInformation;
                break;
            case 4:
                EventKind = EventId.SetOtherInformation;
                break;
            case 5:
                EventKind = EventId.CreateLink;
                // The name characters start 12 bytes into the payload, after the fixed fields that
                // the structure covers.
                nint linkNamePtr = (payload + 12);
                // The byte count is halved to get UTF-16 characters and capped at 32768. For
                // example, 70000 bytes gives 35000, which is cut to 32768, and the warning shows
                // 35000.
                int linkNameLength = info.Link.NameByteLength / 2;
                if (linkNameLength > 32768)
                {
                    linkNameLength = 32768;
                    Logger.WriteWarning(ResourceStrings.GetString(-1071311820), ResourceStrings.GetString(-1071311648) + (info.Link.NameByteLength / 2).ToString(CultureInfo.InvariantCulture) + FormatStatus());
                }
                string linkName = string.Empty;
                // A zero length gives an empty tag and does not read from the pointer at all.
                if (linkNameLength != 0)
                    linkName = Marshal.PtrToStringUni(linkNamePtr, linkNameLength);
                Tags.Add(linkName);
                // The second tag depends only on whether ReplaceIfExists is zero, and picks one of
                // two looked-up strings.
                Tags.Add(info.Link.ReplaceIfExists == 0 ? ResourceStrings.GetString(-1071311675) : ResourceStrings.GetString(-1071311667));
                break;
            case 6:
                EventKind = EventId.SetOtherInformation;
                break;
            case 7:
                // Follows the same steps as the link case, but reads the Rename fields.
                EventKind = EventId.Rename;
                nint newNamePtr = (payload + 12);
                int newNameLength = info.Rename.NameByteLength / 2;
                if (newNameLength > 32768)
                {
                    newNameLength = 32768;
                    Logger.WriteWarning(ResourceStrings.GetString(-1071311820), ResourceStrings.GetString(-1071311648) + (info.Rename.NameByteLength / 2).ToString(CultureInfo.InvariantCulture) + FormatStatus());
                }
                string newName = string.Empty;
                if (newNameLength != 0)
                    newName = Marshal.PtrToStringUni(newNamePtr, newNameLength);
                Tags.Add(newName);
                Tags.Add(info.Rename.ReplaceIfExists == 0 ? ResourceStrings.GetString(-1071311675) : ResourceStrings.GetString(-1071311667));
                break;
            case 8:
                EventKind = EventId.SetOtherInformation;
                break;
        }
    }
}

/// <summary>
/// Records every create in OpenRequestCache, then marks the record as reportable only for two
/// disposition and existence pairs.
/// </summary>
internal sealed class CreateRecord : DriverEventBase
{
    internal CreateRecord(nint payload) : base(payload)
    {
    }

    protected override void HandlePayload(nint payload)
    {
        ProtocolConstants.Messages.CreateData data = (ProtocolConstants.Messages.CreateData)Marshal.PtrToStructure(payload, typeof(ProtocolConstants.Messages.CreateData));
        if (Logger.IsDriverLogEnabled() && data.IntegrityCheck.Error != 0)
            Logger.WriteWarning(ResourceStrings.GetString(-1071311792), ResourceStrings.GetString(-1071307178) + Utilities.FormatCheck(data.IntegrityCheck.Error, data.IntegrityCheck.Value));

        // EventFilter matches this value against its AccessMask rules through GetPriority.
        Priority = data.DesiredAccess;
        // The create disposition is the top byte of data.CreateOptions, e.g. 0x02000000 >> 24 = 2.
        // The shift is arithmetic, so a set sign bit gives a negative value that matches neither case.
        bool exists = (data.Exists != 0) ? true : false;
        // Runs before classification, so creates that end up as InternalSkipPreCreate are still
        // recorded.
        OpenRequestCache.RecordOpen(GetDevicePath(), exists, data.CreateOptions);
        int disposition = data.CreateOptions >> 24;

        // This is the default kind, and EventFilter drops it whenever event-id rules exist. Only
        // disposition 1 on a missing target or disposition 2 on an existing one (for example, 2
        // with exists true gives CreateExisting) become reportable kinds.
        EventKind = EventId.InternalSkipPreCreate;
        if (disposition == 1)
            if (!exists)
                EventKind = EventId.OpenNotExisting;
        if (disposition == 2)
            if (exists)
                EventKind = EventId.CreateExisting;

        // Tags are desired access then share access, as invariant decimal numbers.
        Tags.Add(data.DesiredAccess.ToString(CultureInfo.InvariantCulture));
        Tags.Add(data.ShareAccess.ToString(CultureInfo.InvariantCulture));
    }
}

/// <summary>
/// Converts two native security descriptors in the payload to strings and adds both as tags, using
/// an empty string for either one that fails.
/// </summary>
internal sealed class SecurityRecord : DriverEventBase
{
    internal SecurityRecord(nint payload) : base(payload)
    {
    }

    protected override void HandlePayload(nint payload)
    {
        // Both strings start out empty, so the record always gets exactly two tags.
        string sdString = string.Empty;
        string volumeSdString = string.Empty;
        EventKind = EventId.SetSecurity;
        ProtocolConstants.Messages.SecurityData data = (ProtocolConstants.Messages.SecurityData)Marshal.PtrToStructure(payload, typeof(ProtocolConstants.Messages.SecurityData));
        if (Logger.IsDriverLogEnabled())
        {
            // Each of the two integrity checks is reported on its own, under the same message ids.
            if (data.IntegrityChecks.FirstError != 0)
                Logger.WriteWarning(ResourceStrings.GetString(-1071308634), ResourceStrings.GetString(-1071308655) + Utilities.FormatCheck(data.IntegrityChecks.FirstError, data.IntegrityChecks.FirstValue) + FormatStatus());
            if (data.IntegrityChecks.SecondError != 0)
                Logger.WriteWarning(ResourceStrings.GetString(-1071308634), ResourceStrings.GetString(-1071308655) + Utilities.FormatCheck(data.IntegrityChecks.SecondError, data.IntegrityChecks.SecondValue) + FormatStatus());
        }
        // The first descriptor starts at the beginning of the payload and the second at a fixed
        // offset of 65540 bytes.
        nint nextBuffer = (payload);
        nint ss_sd_volume = (payload + 65540);
        // Four unmanaged cells receive the output pointer and length from each conversion; all
        // four are freed after both calls.
        nint ptrStringSecurityDescriptor = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(nint)));
        nint ptrStringSd = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(nint)));
        nint ptrStringSize = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
        nint ptrSize = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
        // The first conversion always asks for the flag value 15, while the second uses the
        // SecurityInformation carried in the message.
        if (NativeFilterApi.ConvertSecurityDescriptorToStringSecurityDescriptor(nextBuffer, 1,
            15, ptrStringSecurityDescriptor, ptrStringSize))
        {
            // The API writes a pointer to its own buffer; the text is copied out first, and only
            // then is the buffer released with LocalFree.
            nint sdBuffer = Marshal.ReadIntPtr(ptrStringSecurityDescriptor);
            int sdLength = Marshal.ReadInt32(ptrStringSize);
            if (sdLength != 0)
                sdString = Marshal.PtrToStringUni(sdBuffer, sdLength);

            NativeFilterApi.LocalFree(sdBuffer);
        }
        else
        {
            sdString = string.Empty;
            // Read right after the failed call, so that no other call in between can overwrite the
            // error.
            int error = Marshal.GetLastWin32Error();
            Logger.WriteWarning(ResourceStrings.GetString(-1071308449), ResourceStrings.GetString(-1071308536) + error.ToString(CultureInfo.InvariantCulture) + FormatStatus());
        }
        if (NativeFilterApi.ConvertSecurityDescriptorToStringSecurityDescriptor(ss_sd_volume, 1,
            data.Volume.SecurityInformation, ptrStringSd, ptrSize))
        {
            nint volumeSdBuffer = Marshal.ReadIntPtr(ptrStringSd);
            int volumeSdLength = Marshal.ReadInt32(ptrSize);
            if (volumeSdLength != 0)
                volumeSdString = Marshal.PtrToStringUni(volumeSdBuffer, volumeSdLength);

            NativeFilterApi.LocalFree(volumeSdBuffer);
        }
        else
        {
            volumeSdString = string.Empty;
            int error = Marshal.GetLastWin32Error();
            Logger.WriteWarning(ResourceStrings.GetString(-1071308449), ResourceStrings.GetString(-1071308378) + error.ToString(CultureInfo.InvariantCulture) + FormatStatus());
        }
        Marshal.FreeHGlobal(ptrSize);
        Marshal.FreeHGlobal(ptrStringSize);
        Marshal.FreeHGlobal(ptrStringSecurityDescriptor);
        Marshal.FreeHGlobal(ptrStringSd);
        // Tag order is fixed: payload-start descriptor first, then the one at the fixed offset.
        Tags.Add(sdString);
        Tags.Add(volumeSdString);
    }
}

/// <summary>
/// Holds one rule set and a new identifier for it. Evaluate reports the first rule group that
/// rejects a record.
/// </summary>
internal sealed class EventFilter
{
    FilterRules filterRules;
    Guid filterId;

    /// <summary>
    /// A new Guid is made for each filter and returned through conditionGuid, so the caller gets
    /// the same value as the one stored.
    /// </summary>
    internal EventFilter(out Guid conditionGuid, FilterRules suppressRule)
    {
        filterId = Guid.NewGuid();
        conditionGuid = filterId;
        filterRules = suppressRule;
    }

    /// <summary>
    /// A rule group whose list is null is skipped. Within a group, "match XOR inverted" must be
    /// true to go on. For example, a match with inverted false passes, while a match with inverted
    /// true drops the record.
    /// </summary>
    internal string Evaluate(DriverEventBase eventRecord, out bool logEvent, bool compareReadWrite)
    {
        logEvent = true;
        try
        {
            // Records whose priority is 0 skip the access-mask group completely, so they can never
            // be dropped by it.
            if (filterRules.AccessMasks != null && eventRecord.GetPriority() != 0)
            {
                bool filter = false;
                foreach (AccessMask rule in filterRules.AccessMasks)
                    if (eventRecord.GetPriority() == (int)rule)
                    {
                        filter = true; break;
                    }
                if (!(filter ^ filterRules.AccessMasksInverted))
                {
                    logEvent = false;
                    AuditWriter.ReportFilteredOut(eventRecord.GetProcessId(), eventRecord.GetSequenceNumber(), eventRecord.GetRequestType(), ResourceStrings.GetString(-1071310222) + eventRecord.GetPriority().ToString(CultureInfo.InvariantCulture), eventRecord.GetDevicePath());
                    return string.Empty;
                }
            }

            if (filterRules.DeviceTypes != null)
            {
                // A DeviceType.All entry counts as a match for every device kind.
                if (!((filterRules.DeviceTypes.Contains(eventRecord.GetDeviceKind())
                    || filterRules.DeviceTypes.Contains(DeviceType.All))
                    ^ filterRules.DeviceTypesInverted))
                {
                    logEvent = false;
                    AuditWriter.ReportFilteredOut(eventRecord.GetProcessId(), eventRecord.GetSequenceNumber(), eventRecord.GetRequestType(), ResourceStrings.GetString(-1071310295) + eventRecord.GetDeviceKind().ToString(CultureInfo.InvariantCulture), eventRecord.GetDevicePath());
                    return string.Empty;
                }
            }

            if (filterRules.EventIds != null)
            {
                // When any event-id list exists, these three kinds are always dropped, whatever
                // the inversion flag says.
                if (eventRecord.GetEventKind() == EventId.Error || eventRecord.GetEventKind() == EventId.InternalSkipNonRW || eventRecord.GetEventKind() == EventId.InternalSkipPreCreate)
                {
                    logEvent = false;
                    AuditWriter.ReportFilteredOut(eventRecord.GetProcessId(), eventRecord.GetSequenceNumber(), eventRecord.GetRequestType(), ResourceStrings.GetString(-1071310336) + eventRecord.GetEventKind().ToString(CultureInfo.InvariantCulture), eventRecord.GetDevicePath());
                    return string.Empty;
                }
                // The combined read/write kind matches if the list holds WritePassed, ReadPassed
                // or All.
                if (eventRecord.GetEventKind() == EventId.ReadWritePassed)
                {
                    if (!((filterRules.EventIds.Contains(EventId.WritePassed) || filterRules.EventIds.Contains(EventId.ReadPassed) || filterRules.EventIds.Contains(EventId.All))
                        ^ filterRules.EventIdsInverted))
                    {
                        logEvent = false;
                        AuditWriter.ReportFilteredOut(eventRecord.GetProcessId(), eventRecord.GetSequenceNumber(), eventRecord.GetRequestType(), ResourceStrings.GetString(-1071310336) + eventRecord.GetEventKind().ToString(CultureInfo.InvariantCulture), eventRecord.GetDevicePath());
                        return string.Empty;
                    }
                    else if (compareReadWrite && (filterRules.EventIds.Contains(EventId.WritePassed) ^ filterRules.EventIds.Contains(EventId.ReadPassed)))
                    {
                        logEvent = false;
                        AuditWriter.ReportFilteredOut(eventRecord.GetProcessId(), eventRecord.GetSequenceNumber(), eventRecord.GetRequestType(), ResourceStrings.GetString(-1071310336) + eventRecord.GetEventKind().ToString(CultureInfo.InvariantCulture), eventRecord.GetDevicePath());
                        return string.Empty;
                    }
                }
                else
                {
                    if (!((filterRules.EventIds.Contains(eventRecord.GetEventKind()) || filterRules.EventIds.Contains(EventId.All))
                        ^ filterRules.EventIdsInverted))
                    {
                        logEvent = false;
                        AuditWriter.ReportFilteredOut(eventRecord.GetProcessId(), eventRecord.GetSequenceNumber(), eventRecord.GetRequestType(), ResourceStrings.GetString(-1071310336) + eventRecord.GetEventKind().ToString(CultureInfo.InvariantCulture), eventRecord.GetDevicePath());
                        return string.Empty;
                    }
                }
            }

            if (filterRules.PathPatterns != null)
            {
                // A device path equal to this looked-up value skips pattern matching; it is kept
                // only when partial records are enabled. The account, owner and image path groups
                // use the same value.
                if (string.Compare(eventRecord.GetDevicePath(), ResourceStrings.GetString(-1071312674), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (!FeatureFlags.WritePartialRecords())
                    {
                        logEvent = false;
                        AuditWriter.ReportFilteredOut(eventRecord.GetProcessId(), eventRecord.GetSequenceNumber(), eventRecord.GetRequestType(), ResourceStrings.GetString(-1071310111) + eventRecord.GetDevicePath() + ResourceStrings.GetString(-1071310143) + eventRecord.GetNormalizedPath(), eventRecord.GetDevicePath());
                        return string.Empty;
                    }
                }
                else
                {
                    bool filter = false;
                    foreach (string rule in filterRules.PathPatterns)
                    {
                        // Any one matching pattern counts as a match for the whole group.
                        if (keepFileNameByPattern(eventRecord.GetDevicePath(), rule))
                        {
                            filter = true; break;
                        }
                    }
                    if (!(filter ^ filterRules.PathPatternsInverted))
                    {
                        logEvent = false;
                        AuditWriter.ReportFilteredOut(eventRecord.GetProcessId(), eventRecord.GetSequenceNumber(), eventRecord.GetRequestType(), ResourceStrings.GetString(-1071310111) + eventRecord.GetDevicePath() + ResourceStrings.GetString(-1071310143) + eventRecord.GetNormalizedPath(), eventRecord.GetDevicePath());
                        return string.Empty;
                    }
                }
            }

            if (filterRules.ImageNames != null)
            {
                if (string.Compare(eventRecord.GetAccount(), ResourceStrings.GetString(-1071312674), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (!FeatureFlags.WritePartialRecords())
                    {
                        logEvent = false;
                        AuditWriter.ReportFilteredOut(eventRecord.GetProcessId(), eventRecord.GetSequenceNumber(), eventRecord.GetRequestType(), ResourceStrings.GetString(-1071310117) + eventRecord.GetAccount(), eventRecord.GetDevicePath());
                        return string.Empty;
                    }
                }
                else
                {
                    bool filter = false;
                    foreach (string rule in filterRules.ImageNames)
                    {
                        string ep = eventRecord.GetAccount();
                        // An empty account stops the loop as a non-match, so it is dropped unless
                        // the group is inverted.
                        if (string.IsNullOrEmpty(ep)) { filter = false; break; }
                        else if (string.Compare(ep, rule, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            filter = true; break;
                        }
                    }
                    if (!(filter ^ filterRules.ImageNamesInverted))
                    {
                        logEvent = false;
                        AuditWriter.ReportFilteredOut(eventRecord.GetProcessId(), eventRecord.GetSequenceNumber(), eventRecord.GetRequestType(), ResourceStrings.GetString(-1071310117) + eventRecord.GetAccount(), eventRecord.GetDevicePath());
                        return string.Empty;
                    }
                }
            }

            if (filterRules.ImagePatterns != null)
            {
                if (string.Compare(eventRecord.GetOwner(), ResourceStrings.GetString(-1071312674), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (!FeatureFlags.WritePartialRecords())
                    {
                        logEvent = false;
                        AuditWriter.ReportFilteredOut(eventRecord.GetProcessId(), eventRecord.GetSequenceNumber(), eventRecord.GetRequestType(), ResourceStrings.GetString(-1071310157) + eventRecord.GetOwner(), eventRecord.GetDevicePath());
                        return string.Empty;
                    }
                }
                else
                {
                    bool filter = false;
                    // The owner is matched with the same regex helper as device paths, so a null
                    // or empty owner never matches.
                    foreach (string rule in filterRules.ImagePatterns)
                    {
                        string ep = eventRecord.GetOwner();
                        if (string.IsNullOrEmpty(ep)) { filter = false; break; }
                        if (keepFileNameByPattern(ep, rule)) { filter = true; break; }
                    }
                    if (!(filter ^ filterRules.ImagePatternsInverted))
                    {
                        logEvent = false;
                        AuditWriter.ReportFilteredOut(eventRecord.GetProcessId(), eventRecord.GetSequenceNumber(), eventRecord.GetRequestType(), ResourceStrings.GetString(-1071310157) + eventRecord.GetOwner(), eventRecord.GetDevicePath());
                        return string.Empty;
                    }
                }
            }

            // This group also runs only when FeatureFlags.ResolveUserNames() is on; otherwise
            // every image path passes it.
            if (filterRules.ProcessNames != null && FeatureFlags.ResolveUserNames())
            {
                if (string.Compare(eventRecord.GetImagePath(), ResourceStrings.GetString(-1071312674), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (!FeatureFlags.WritePartialRecords())
                    {
                        logEvent = false;
                        AuditWriter.ReportFilteredOut(eventRecord.GetProcessId(), eventRecord.GetSequenceNumber(), eventRecord.GetRequestType(), ResourceStrings.GetString(-1071309975) + eventRecord.GetImagePath(), eventRecord.GetDevicePath());
                        return string.Empty;
                    }
                }
                else
                {
                    bool filter = false;
                    // Needs a whole-string ordinal match that ignores case; no patterns are used
                    // here.
                    foreach (string rule in filterRules.ProcessNames)
                        if (string.Compare(eventRecord.GetImagePath(), rule, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            filter = true; break;
                        }
                    if (!(filter ^ filterRules.ProcessNamesInverted))
                    {
                        logEvent = false;
                        AuditWriter.ReportFilteredOut(eventRecord.GetProcessId(), eventRecord.GetSequenceNumber(), eventRecord.GetRequestType(), ResourceStrings.GetString(-1071309975) + eventRecord.GetImagePath(), eventRecord.GetDevicePath());
                        return string.Empty;
                    }
                }
            }

            // A record with no SID is dropped unless partial records are enabled; in that case the
            // SID group is skipped for it.
            if (filterRules.UserSids != null)
                if (eventRecord.GetUserSid() == null)
                {
                    if (!FeatureFlags.WritePartialRecords())
                    {
                        logEvent = false;
                        AuditWriter.ReportFilteredOut(eventRecord.GetProcessId(), eventRecord.GetSequenceNumber(), eventRecord.GetRequestType(), ResourceStrings.GetString(-1071310002) + eventRecord.GetUserSid(), eventRecord.GetDevicePath());
                        return string.Empty;
                    }
                }
                else
                {
                    bool filter = false;
                    // SecurityIdentifier.CompareTo returns 0 only for an equal SID, so this is an
                    // exact-equality test.
                    foreach (SecurityIdentifier rule in filterRules.UserSids)
                        if (eventRecord.GetUserSid().CompareTo(rule) == 0)
                        {
                            filter = true; break;
                        }
                    if (!(filter ^ filterRules.UserSidsInverted))
                    {
                        logEvent = false;
                        AuditWriter.ReportFilteredOut(eventRecord.GetProcessId(), eventRecord.GetSequenceNumber(), eventRecord.GetRequestType(), ResourceStrings.GetString(-1071310002) + eventRecord.GetUserSid().Value, eventRecord.GetDevicePath());
                        return string.Empty;
                    }
                }
        }
        catch (Exception exception)
        {
            logEvent = false;
            Logger.WriteWarning(ResourceStrings.GetString(-1071310034), ResourceStrings.GetString(-1071312173) + exception.ToString());
            return ResourceStrings.GetString(-1071312219);
        }
        // Reached only when every rule group that is present has passed, so logEvent is still
        // true.
        return string.Empty;
    }

    /// <summary>
    /// Turns a filter pattern into regex text through chained Replace calls. Each call works on the
    /// output of the one before it, so text put in by an earlier step can be rewritten by a later
    /// one. Most steps format a character code (92, 93, 91, 94, 36, 40, 41, 123, 125, 43, 124, 35)
    /// with one looked-up format and then turn its spaces into zeros.
    /// </summary>
    static string clear(string filePath)
    {
        filePath = filePath.Replace(ResourceStrings.GetString(-1071310072), string.Format(CultureInfo.InvariantCulture, ResourceStrings.GetString(-1071310080), 92).Replace(' ', '0'));
        filePath = filePath.Replace(ResourceStrings.GetString(-1071310064), string.Format(CultureInfo.InvariantCulture, ResourceStrings.GetString(-1071310080), 93).Replace(' ', '0'));
        filePath = filePath.Replace(ResourceStrings.GetString(-1071310064), string.Format(CultureInfo.InvariantCulture, ResourceStrings.GetString(-1071310080), 91).Replace(' ', '0'));
        filePath = filePath.Replace(ResourceStrings.GetString(-1071312750), string.Format(CultureInfo.InvariantCulture, ResourceStrings.GetString(-1071310080), 94).Replace(' ', '0'));
        filePath = filePath.Replace(ResourceStrings.GetString(-1071309848), string.Format(CultureInfo.InvariantCulture, ResourceStrings.GetString(-1071310080), 36).Replace(' ', '0'));
        filePath = filePath.Replace(ResourceStrings.GetString(-1071309856), string.Format(CultureInfo.InvariantCulture, ResourceStrings.GetString(-1071310080), 40).Replace(' ', '0'));
        filePath = filePath.Replace(ResourceStrings.GetString(-1071309832), string.Format(CultureInfo.InvariantCulture, ResourceStrings.GetString(-1071310080), 41).Replace(' ', '0'));
        filePath = filePath.Replace(ResourceStrings.GetString(-1071309840), string.Format(CultureInfo.InvariantCulture, ResourceStrings.GetString(-1071310080), 123).Replace(' ', '0'));
        filePath = filePath.Replace(ResourceStrings.GetString(-1071309880), string.Format(CultureInfo.InvariantCulture, ResourceStrings.GetString(-1071310080), 125).Replace(' ', '0'));
        filePath = filePath.Replace(ResourceStrings.GetString(-1071309888), string.Format(CultureInfo.InvariantCulture, ResourceStrings.GetString(-1071310080), 43).Replace(' ', '0'));
        filePath = filePath.Replace(ResourceStrings.GetString(-1071309864), string.Format(CultureInfo.InvariantCulture, ResourceStrings.GetString(-1071310080), 124).Replace(' ', '0'));
        filePath = filePath.Replace(ResourceStrings.GetString(-1071312519), string.Format(CultureInfo.InvariantCulture, ResourceStrings.GetString(-1071310080), 35).Replace(' ', '0'));
        // The last of these three steps writes the first step's search text as its output, and
        // because it comes last, that text is not replaced again.
        filePath = filePath.Replace(ResourceStrings.GetString(-1071309872), ResourceStrings.GetString(-1071309912));
        filePath = filePath.Replace(ResourceStrings.GetString(-1071309918), ResourceStrings.GetString(-1071309894));
        filePath = filePath.Replace(ResourceStrings.GetString(-1071309901), ResourceStrings.GetString(-1071309872));
        return filePath;
    }

    /// <summary>
    /// A null or empty path or pattern returns false, which the group loops count as no match.
    /// </summary>
    static bool keepFileNameByPattern(string filePath, string pattern)
    {
        if (string.IsNullOrEmpty(filePath))
            return false;
        if (string.IsNullOrEmpty(pattern))
            return false;

        string regexPattern = clear(pattern);
        // The prefix and suffix use the same ids as two of the search strings in clear, so adding
        // them afterwards keeps them from being rewritten. A new case-insensitive Regex is built
        // on every call.
        Regex regex = new Regex(ResourceStrings.GetString(-1071312750) + regexPattern + ResourceStrings.GetString(-1071309848), RegexOptions.IgnoreCase);
        return regex.IsMatch(filePath);
    }

    /// <summary>
    /// Each list, when null, turns off its rule group in Evaluate, and each paired flag reverses
    /// that group's match result.
    /// </summary>
    internal struct FilterRules
    {
        internal List<DeviceType> DeviceTypes;
        internal bool DeviceTypesInverted;
        internal List<EventId> EventIds;
        internal bool EventIdsInverted;
        internal List<string> PathPatterns;
        internal bool PathPatternsInverted;
        internal List<SecurityIdentifier> UserSids;
        internal bool UserSidsInverted;
        internal List<string> ProcessNames;
        internal bool ProcessNamesInverted;
        internal List<string> ImageNames;
        internal bool ImageNamesInverted;
        internal List<string> ImagePatterns;
        internal bool ImagePatternsInverted;
        /// <summary>
        /// Each entry is cast to int and compared to the record's priority, which is the
        /// desired-access value from a create.
        /// </summary>
        internal List<AccessMask> AccessMasks;
        internal bool AccessMasksInverted;
    }
}
