using System;
using System.Collections.Generic;
using System.Globalization;
using DriverFilter.CommonTypes;
using MessageHeader = ProtocolConstants.Messages.MessageHeader;

/// <summary>
/// Dispatcher of the minifilter's messages: makes the event record of each message, runs it
/// through the event filters made from the configuration's entries, gives the verdict the reply
/// carries and queues the audit record.
/// </summary>
internal static class MessageProcessor
{
    // MessageHeader.MessageType of the driver's messages (11 is the library's reply).
    const int CreateMessage = 1, AccessMessage = 2, SetInformationMessage = 3, SetSecurityMessage = 4, QuerySecurityMessage = 5, QueryEaMessage = 6;

    // Access that changes a file, and the event kinds that do.
    const AccessMask WriteAccess = AccessMask.WriteData | AccessMask.AppendData | AccessMask.WriteAttributes | AccessMask.Delete | AccessMask.WriteDac | AccessMask.WriteOwner | AccessMask.GenericWrite;
    static readonly EventId[] WriteEvents = { EventId.WritePassed, EventId.ReadWritePassed, EventId.CreateExisting, EventId.CreateIfNotExists, EventId.CreateLink, EventId.Rename,
        EventId.SetBasicInformation, EventId.SetDispositionInformation, EventId.SetOtherInformation, EventId.SetSecurity };

    static volatile List<KeyValuePair<FilterEntry, EventFilter>> filters = new List<KeyValuePair<FilterEntry, EventFilter>>();

    /// <summary>Makes one event filter of each entry, in the entries' order.</summary>
    internal static void SetFilters(List<FilterEntry> entries)
    {
        List<KeyValuePair<FilterEntry, EventFilter>> made = new List<KeyValuePair<FilterEntry, EventFilter>>();
        foreach (FilterEntry entry in entries ?? new List<FilterEntry>())
        {
            EventFilter.FilterRules rules = new EventFilter.FilterRules();
            rules.AccessMasks = entry.AccessMasks;
            rules.AccessMasksInverted = entry.AccessMasksExclusive;
            rules.DeviceTypes = entry.DeviceTypes;
            rules.DeviceTypesInverted = entry.DeviceTypesExclusive;
            rules.EventIds = entry.Events;
            rules.EventIdsInverted = entry.EventsExclusive;
            rules.PathPatterns = entry.Masks;
            rules.PathPatternsInverted = entry.MasksExclusive;
            rules.ImageNames = entry.ProcessNames;
            rules.ImageNamesInverted = entry.ProcessNamesExclusive;
            rules.ImagePatterns = entry.ImagePaths;
            rules.ImagePatternsInverted = entry.ImagePathsExclusive;
            rules.ProcessNames = entry.UserNames;
            rules.ProcessNamesInverted = entry.UserNamesExclusive;
            rules.UserSids = entry.Users;
            rules.UserSidsInverted = entry.UsersExclusive;
            Guid conditionGuid;
            made.Add(new KeyValuePair<FilterEntry, EventFilter>(entry, new EventFilter(out conditionGuid, rules)));
        }
        filters = made;
    }

    /// <summary>
    /// The first entry whose filter lets the event in decides: threat tells the driver to block
    /// it. With no such entry, BlockAllRead blocks every event and BlockAllWrite those that write.
    /// Returns an empty string, or the error that stops the port's workers.
    /// </summary>
    internal static string CheckCfgFile(out bool threat, ref MessageHeader header, IntPtr data)
    {
        threat = false;
        DriverEventBase record;
        switch (header.MessageType)
        {
            case CreateMessage:
                record = new CreateRecord(data);
                break;
            case AccessMessage:
                record = new OpenRequestEvent(data);
                break;
            case SetInformationMessage:
                record = new SetInformationRecord(data);
                break;
            case SetSecurityMessage:
                record = new SecurityRecord(data);
                break;
            case QuerySecurityMessage:
                record = new SecurityQueryEvent(data);
                break;
            case QueryEaMessage:
                record = new QueryEventHandler(data);
                break;
            default:
                return "Unknown message type " + header.MessageType.ToString(CultureInfo.InvariantCulture);
        }
        // A record that could not be read has been logged; the event passes unaudited.
        if (record.IsFaulted())
            return string.Empty;

        FilterConfiguration config = ConfigValidator.Current;
        bool writes = ((AccessMask)record.GetPriority() & WriteAccess) != 0 || Array.IndexOf(WriteEvents, record.GetEventKind()) >= 0;
        bool audit = false;
        bool matched = false;
        foreach (KeyValuePair<FilterEntry, EventFilter> filter in filters)
        {
            List<FilterType> actions = filter.Key.Actions ?? new List<FilterType>();
            bool blocks = actions.Contains(FilterType.Deny) || actions.Contains(FilterType.BlockAndNotify) || (actions.Contains(FilterType.ReadOnly) && writes);
            bool logEvent;
            // An entry that lets events through covers a read-write event only if it lists both.
            string error = filter.Value.Evaluate(record, out logEvent, !blocks);
            if (!string.IsNullOrEmpty(error))
                return error;
            if (!logEvent)
                continue;
            matched = true;
            threat = blocks;
            audit = actions.Exists(action => action != FilterType.Pass);
            break;
        }
        if (!matched)
            audit = threat = config.BlockAllRead || (config.BlockAllWrite && writes);
        if (config.SkipBlocking)
            threat = false;

        record.SetBlockedState(threat);
        if (audit && !config.NoAudit)
        {
            string line = record.Describe();
            if (line.Length != 0)
                AuditWriter.Write(line);
        }
        return string.Empty;
    }
}
