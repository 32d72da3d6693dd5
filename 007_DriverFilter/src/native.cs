/*
 * Pairs an earlier recorded open of a path with the driver event that follows it, and turns that
 * event into an event kind. OpenRequestCache keeps one record per lowercased path. RecordOpen
 * stores the record, and TakeOpen removes it and then drops any record older than one second. So
 * RecordOpen must run before the matching event and within about a second. OpenRequestEvent reads
 * the native message, takes the cache record for its device path and picks the kind from the
 * record and the message fields. SecurityQueryEvent only sets a fixed kind.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Globalization;
using CommonTypes = DriverFilter.CommonTypes;

internal sealed class OpenRequestEvent : DriverEventBase
{
    internal OpenRequestEvent(IntPtr filterHandle) : base(filterHandle) { }

    protected override void HandlePayload(IntPtr messagePointer)
    {
        ProtocolConstants.Messages.FileAccessInfo syseventEntry;

        IntPtr command = messagePointer;
        // Copies the native message into a managed struct, so the pointer must reference memory
        // laid out as FileAccessInfo.
        syseventEntry = (ProtocolConstants.Messages.FileAccessInfo)Marshal.PtrToStructure(command, typeof(ProtocolConstants.Messages.FileAccessInfo));

        bool found;
        int processId;

        // The record is consumed here, so a second event for the same path finds nothing and is
        // treated as a create.
        OpenRequestCache.TakeOpen(this.GetDevicePath(), out found, out processId);

        if (found)
        {
            // A nonzero options field marks a denied outcome, and the devaccess bits then choose
            // which denial. The 0x10000 bit is tested first, so a value holding both 0x10000 and
            // 0x2 gives DeleteDenied.
            if (syseventEntry.options != 0)
            {
                if ((syseventEntry.devaccess & 0x10000) != 0)
                {
                    this.EventKind = CommonTypes.EventId.DeleteDenied;
                }
                else if ((syseventEntry.devaccess & 0x40000000) != 0 || (syseventEntry.devaccess & 0x2) != 0)
                {
                    this.EventKind = CommonTypes.EventId.WriteDenied;
                }
                else
                {
                    this.EventKind = CommonTypes.EventId.OpenExistingDenied;
                }
            }
            else
            {
                this.EventKind = CommonTypes.EventId.OpenExisting;
            }
        }
        else if (syseventEntry.options != 0)
        {
            this.EventKind = CommonTypes.EventId.CreateIfNotExistsDenied;
        }
        else
        {
            this.EventKind = CommonTypes.EventId.CreateIfNotExists;
        }

        // Priority carries the raw devaccess value unchanged.
        this.Priority = syseventEntry.devaccess;
        
        // Tags are added in a fixed order, devaccess then buffer, and are formatted with invariant
        // culture.
        this.Tags.Add(syseventEntry.devaccess.ToString(CultureInfo.InvariantCulture));
        this.Tags.Add(syseventEntry.buffer.ToString(CultureInfo.InvariantCulture));
    }
}

internal sealed class SecurityQueryEvent : DriverEventBase
{
    internal SecurityQueryEvent(IntPtr filterHandle) : base(filterHandle) { }

    protected override void HandlePayload(IntPtr messagePointer)
    {
    	// The payload is not read; the kind alone describes this event.
    	this.EventKind = CommonTypes.EventId.QuerySecurity;
    }
}

internal static class OpenRequestCache
{
    /// <summary>
    /// One lock guards the dictionary, and both methods take the writer lock because TakeOpen also
    /// removes entries.
    /// </summary>
    private static ReaderWriterLock rwLock = new ReaderWriterLock();
    private static Dictionary<string, OpenRecord> dictionary = new Dictionary<string, OpenRecord>();
    
    /// <summary>
    /// Granted holds the found argument, Flags holds the processId argument, and Timestamp holds
    /// the local file time at insertion.
    /// </summary>
    private struct OpenRecord
    {
        internal bool Granted;
        internal int Flags;
        internal long Timestamp;
    }
            
    internal static void RecordOpen(string objectPath, bool found, int processId)
    {
    	rwLock.AcquireWriterLock(Timeout.Infinite);
    	try
        {
        	// A null or empty path, or one equal to that resource string, is only logged and
        	// nothing is stored.
        	if ( String.IsNullOrEmpty( objectPath ) || ( String.Compare( objectPath, ResourceStrings.GetString(-1071312674), StringComparison.InvariantCultureIgnoreCase ) == 0 ) )
            {
                Logger.LogWrite( ResourceStrings.GetString(-1071309764), ResourceStrings.GetString(-1071309820) );
            }
            else
            {
            	string key = objectPath.ToLowerInvariant();
            	// The first record wins. A duplicate that arrives before it is taken is ignored,
            	// and the original timestamp is kept.
            	if ( !dictionary.ContainsKey( key ) )
                {
                	OpenRecord newEntry = new OpenRecord();
                	newEntry.Granted = found;
                	newEntry.Flags = processId;
                	newEntry.Timestamp = DateTime.Now.ToFileTime();
                	dictionary.Add( key, newEntry );
                }
            }
        }
        catch(Exception ex)
        {
            Logger.LogWrite( ResourceStrings.GetString(-1071309764), ResourceStrings.GetString(-1071312173) + ex.ToString() );
        }
        rwLock.ReleaseLock();
        
        return;
    }
    
    /// <summary>
    /// Returns the stored values and removes the record; an unknown path yields false and 0.
    /// </summary>
    internal static void TakeOpen(string objectPath, out bool found, out int processId)
    {            
    	rwLock.AcquireWriterLock(Timeout.Infinite);
    	try
        {
        	if ( String.IsNullOrEmpty( objectPath ) || ( String.Compare( objectPath, ResourceStrings.GetString(-1071312674), StringComparison.InvariantCultureIgnoreCase ) == 0 ) )
            {
        		found = false;
        		processId = 0;
                if (Logger.IsLogLevelEnabled())
                {
                    Logger.LogWrite(ResourceStrings.GetString(-1071309590), ResourceStrings.GetString(-1071309820));
                }
            }
            else
            {
            	string key = objectPath.ToLowerInvariant();
            	if ( dictionary.ContainsKey ( key ) )
                {
            		found = dictionary[ key ].Granted;
            		processId = dictionary[ key ].Flags;
            		dictionary.Remove( key );
                }
                else
                {
                	found = false;
                	processId = 0;
                    if (Logger.IsLogLevelEnabled())
                    {
                        Logger.LogWrite(ResourceStrings.GetString(-1071309590), ResourceStrings.GetString(-1071310238));
                    }
                }
            }
            
            // Keys are collected first because removing entries while enumerating the dictionary
            // would throw.
            List<string> keysToRemove = new List<string>();
            long now = DateTime.Now.ToFileTime();
            foreach(string ndxKey in dictionary.Keys)
            {
                //if the timestamp is more than 1 second old, remove it
                if ( (now - dictionary[ndxKey].Timestamp) > 1 * 10000000 )
                {
                	keysToRemove.Add( ndxKey );
                }
            }
            
            foreach(string ndxKey in keysToRemove)
            {
            	dictionary.Remove(ndxKey);
            }
        }
        catch(Exception ex)
        {
            // Any failure resets both outputs to false and 0, so callers see a miss.
            found = false;
            processId = 0;
            Logger.LogWrite( ResourceStrings.GetString(-1071309590), ResourceStrings.GetString(-1071312173) + ex.ToString() );
        }
        rwLock.ReleaseLock();
    }
}
