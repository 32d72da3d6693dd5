/*
 * Builds the file-system filter configuration that a driver reached through DriverManager
 * enforces, and starts, stops and updates that driver. A configuration loaded from a file is
 * merged in ApplyFilters with two built-in entries on FileSystemDevice for the read, write and
 * create events: one for user masks with BlockAndNotify, and one for system masks with Pass.
 * PushConfiguration then fills fixed audit settings, derives block flags from the entries and
 * sends the result. Driver start runs on its own thread, which retries each second, and a
 * mutex-guarded flag lets TryStartDriver skip launching another such thread while it runs. Tracing
 * and one interval value come from registry reads at construction.
 */
#define TRACE

using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using DriverFilter;
using DriverFilter.CommonTypes;

public sealed class AuditFilterManager
{
    #region Fields

    /// <summary>
    /// Read from the registry at construction and copied into EqualAuditMessagesInterval on every
    /// push; it stays 0 when the value is absent or unreadable.
    /// </summary>
    private static int _ifsEvents;
    private FilterConfiguration _agentConfiguration;
    /// <summary>
    /// Passed by reference to DriverManager.Start, which may write to it; it is static, so all
    /// instances share it.
    /// </summary>
    private static int _status; // status of the filter driver
    /// <summary>
    /// True while StartFilterDriverThread is running; it is only read and written under _mutex,
    /// through IfsGetState and IfsSetState.
    /// </summary>
    private bool _bIfsHandling;

    /// <summary>
    /// Only touched by IsPendingUpdate and SetPendingUpdate; no other method in this class acts on
    /// it.
    /// </summary>
    private bool _bPendingUpdate = false;
    private readonly Mutex _mutex = new Mutex();
    /// <summary>
    /// User masks are pushed with BlockAndNotify and system masks with Pass; each entry joins the
    /// pushed configuration only when it holds at least one mask.
    /// </summary>
    private FilterEntry _userMaskFilter = new FilterEntry();
    private FilterEntry _systemMaskFilter = new FilterEntry();

    /// <summary>
    /// Static, and set by LoadGlobalConfiguration on each construction; it gates most trace output,
    /// while catch-block messages and a few failure messages are written regardless.
    /// </summary>
    private static bool _bTraceEnabled = false;

    #endregion
    //----

    #region Construction

    public AuditFilterManager()
    {
        // Both registry reads run before the first trace line, so _bTraceEnabled already holds its
        // value; being static, they are reread by each new instance.
        LoadGlobalConfiguration();
        LoadIfsEventsCnt();

        if (_bTraceEnabled) Trace.WriteLine(StringResources.GetString(787202366));

        _userMaskFilter.DeviceTypes = new System.Collections.Generic.List<DeviceType>();
        _userMaskFilter.Events = new System.Collections.Generic.List<EventId>();
        _userMaskFilter.Actions = new System.Collections.Generic.List<FilterType>();
        _userMaskFilter.Masks = new System.Collections.Generic.List<string>();
        // An empty configuration lets ApplyFilters and HasRequiredFilters run before
        // LoadConfiguration; its FilterEntries may be null, which both methods check.
        _agentConfiguration = new FilterConfiguration();

        _userMaskFilter.DeviceTypes.Add(DeviceType.FileSystemDevice);
        _userMaskFilter.Events.Add(EventId.BeforeWrite);
        _userMaskFilter.Events.Add(EventId.AfterWrite);
        _userMaskFilter.Events.Add(EventId.BeforeRead);
        _userMaskFilter.Events.Add(EventId.AfterRead);
        _userMaskFilter.Events.Add(EventId.AfterCreateOpen);
        _userMaskFilter.Events.Add(EventId.AfterCreateResult);
        _userMaskFilter.Actions.Add(FilterType.BlockAndNotify);

        _systemMaskFilter.DeviceTypes = new System.Collections.Generic.List<DeviceType>();
        _systemMaskFilter.Events = new System.Collections.Generic.List<EventId>();
        _systemMaskFilter.Actions = new System.Collections.Generic.List<FilterType>();
        _systemMaskFilter.Masks = new System.Collections.Generic.List<string>();

        _systemMaskFilter.DeviceTypes.Add(DeviceType.FileSystemDevice);
        _systemMaskFilter.Events.Add(EventId.BeforeWrite);
        _systemMaskFilter.Events.Add(EventId.AfterWrite);
        _systemMaskFilter.Events.Add(EventId.BeforeRead);
        _systemMaskFilter.Events.Add(EventId.AfterRead);
        _systemMaskFilter.Events.Add(EventId.AfterCreateOpen);
        _systemMaskFilter.Events.Add(EventId.AfterCreateResult);
        _systemMaskFilter.Actions.Add(FilterType.Pass);
    }

    private static void LoadGlobalConfiguration()
    {
        try
        {
            var rootKey = Registry.LocalMachine.OpenSubKey(StringResources.GetString(787206865));
            if (rootKey != null)
            {
                // Tracing is on when the named value exists at all; its data is never looked at.
                _bTraceEnabled = rootKey.GetValue(StringResources.GetString(787209495)) != null;
            }
        }
        catch (Exception e)
        {
            Trace.WriteLine(StringResources.GetString(787209568) + Environment.NewLine + e.Message);
        }
    }

    private static void LoadIfsEventsCnt()
    {
        try
        {
            var regAgent = Registry.LocalMachine.OpenSubKey(StringResources.GetString(787203755));
            if (regAgent != null)
            {
                var eventsCnt = regAgent.GetValue(StringResources.GetString(787203737));
                if (eventsCnt != null)
                {
                    // The cast only succeeds for a value stored as a DWORD; any other type throws,
                    // the catch writes the message, and _ifsEvents keeps its old value.
                    _ifsEvents = (int)eventsCnt;
                }
            }
        }
        catch (Exception e)
        {
            Trace.WriteLine(StringResources.GetString(787203833) + Environment.NewLine + e.Message);
        }
    }

    #endregion
    //----

    #region Methods

    public bool HasRequiredFilters()
    {
        // Only the loaded agent entries are checked here, not the user and system mask entries
        // that ApplyFilters appends.
        var result = false;

        if (_bTraceEnabled) Trace.WriteLine(StringResources.GetString(787202306));

        if (_agentConfiguration.FilterEntries == null || _agentConfiguration.FilterEntries.Count == 0)
        {
            result = true;
        }
        else
        {
            foreach (var filterEntry in _agentConfiguration.FilterEntries)
            {
                // An entry qualifies only if its masks contain the fixed suffix string by itself,
                // it has a Pass action and it lists all six events.
                if (filterEntry.Masks.Contains(StringResources.GetString(787202404)) && filterEntry.Actions.Contains(FilterType.Pass)
                    && filterEntry.Events.Contains(EventId.BeforeRead) && filterEntry.Events.Contains(EventId.AfterRead)
                    && filterEntry.Events.Contains(EventId.BeforeWrite) && filterEntry.Events.Contains(EventId.AfterWrite)
                    && filterEntry.Events.Contains(EventId.AfterCreateOpen) && filterEntry.Events.Contains(EventId.AfterCreateResult))
                {
                    result = true;
                }

                // Any BlockAndNotify entry ends the scan with false, even after a match; for
                // entries [qualifying Pass entry, BlockAndNotify entry] the result goes true, then
                // false.
                if (filterEntry.Actions.Contains(FilterType.BlockAndNotify))
                {
                    result = false;

                    break;
                }
            }
        }

        return result;
    }

    public void LoadConfiguration(string filePath)
    {
        if (_bTraceEnabled) Trace.WriteLine(StringResources.GetString(787202428));

        FilterConfiguration userConfig;
        // File.ReadAllText throws for a missing or unreadable file, leaving this method before the
        // configuration or the driver changes; DeserializeConfig reports failure by returning a
        // non-empty message.
        var configState = ConfigSerializer.DeserializeConfig(out userConfig, File.ReadAllText(filePath));

        if (!string.IsNullOrEmpty(configState))
        {
            Trace.WriteLine(configState);

            // On a parse failure the loaded entries are dropped, so the following push carries
            // only the mask entries.
            _agentConfiguration = new FilterConfiguration();
        }
        else
        {
            _agentConfiguration = userConfig;
            _agentConfiguration.ConvertFileNames = true;
        }

        ApplyFilters();
    }

    public void ApplyFilters()
    {
        if (_bTraceEnabled) Trace.WriteLine(StringResources.GetString(787202373));

        // Entries are copied into a new list, so appending the mask entries never changes
        // _agentConfiguration; the entries themselves are the same objects. With two loaded
        // entries, one user mask and no system masks, three entries are pushed, in that order.
        var tmpConfiguration = new FilterConfiguration { FilterEntries = new System.Collections.Generic.List<FilterEntry>() };

        if (_agentConfiguration.FilterEntries != null)
        {
            foreach (var entry in _agentConfiguration.FilterEntries)
            {
                tmpConfiguration.FilterEntries.Add(entry);
            }
        }

        if (_userMaskFilter.Masks.Count != 0)
        {
            tmpConfiguration.FilterEntries.Add(_userMaskFilter);
        }

        if (_systemMaskFilter.Masks.Count != 0)
        {
            tmpConfiguration.FilterEntries.Add(_systemMaskFilter);
        }

        // A failed push is only traced; callers of ApplyFilters get no signal.
        var res = PushConfiguration(tmpConfiguration);

        if (!res)
        {
            if (_bTraceEnabled) Trace.WriteLine(StringResources.GetString(787202467));
        }
    }

    private void StartFilterDriverThread()
    {
        // Set before the loop, so a TryStartDriver call during the retries returns without
        // starting a second thread.
        IfsSetState(true);

        if (_bTraceEnabled) Trace.WriteLine(StringResources.GetString(787202460));

        // Retries with no upper bound, one second apart, until DriverManager.Start succeeds; it
        // passes _agentConfiguration alone, without the mask entries.
        for (;;)
        {
            var productType = ProductType.Workstation;
            var success = DriverManager.Start(ref _status, productType, _agentConfiguration);
            if (success)
            {
                if (_bTraceEnabled) Trace.WriteLine(StringResources.GetString(787202535));
                break;
            }

            if (_bTraceEnabled) Trace.WriteLine(StringResources.GetString(787202553));
            Thread.Sleep(1000);
        }

        IfsSetState(false);
    }

    private void IfsSetState(bool state)
    {
        // Reads in IfsGetState take the same mutex, so reads and writes of the flag are
        // serialized.
        var locked = _mutex.WaitOne();
        _bIfsHandling = state;
        _mutex.ReleaseMutex();
    }

    public bool TryStartDriver()
    {
        if (_bTraceEnabled) Trace.WriteLine(StringResources.GetString(787202501));

        // On OS version 5.0 no driver is started and success is reported.
        if (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 0)
        {
            return true;
        }

        if (IfsGetState())
        {
            if (_bTraceEnabled) Trace.WriteLine(StringResources.GetString(787202092));

            return true;
        }

        try
        {
            // A new Thread is a foreground thread by default, so an unfinished retry loop keeps
            // the process alive.
            var starter = new Thread(StartFilterDriverThread);

            if (_bTraceEnabled) Trace.WriteLine(StringResources.GetString(787202102));

            starter.Start();

            if (_bTraceEnabled) Trace.WriteLine(StringResources.GetString(787202070));

            // The half-second pause gives the thread time to set _bIfsHandling. True is returned
            // whether or not the driver has started by then; false comes only when creating or
            // starting the thread throws.
            Thread.Sleep(500);
        }
        catch (Exception e)
        {
            Trace.WriteLine(e.ToString());
            return false;
        }

        if (_bTraceEnabled) Trace.WriteLine(StringResources.GetString(787202169));

        return true;
    }

    public bool WaitForDriver()
    {
        if (_bTraceEnabled) Trace.WriteLine(StringResources.GetString(787202115));

        // Up to ten IsInstalled checks, with a 750 ms sleep after each failed one, give about 7.5
        // seconds before giving up; the reported version is not used.
        var retryCounter = 0;
        do
        {
            Version version;
            var locRes = DriverManager.IsInstalled(ProductType.Workstation, out version);

            if (locRes)
            {
                if (_bTraceEnabled) Trace.WriteLine(StringResources.GetString(787202234));

                // The first successful check decides the result: either TryStartDriver's true is
                // returned, or the loop is left and false is returned, without further checks.
                if (TryStartDriver())
                {
                    return true;
                }

                if (_bTraceEnabled) Trace.WriteLine(StringResources.GetString(787202205));

                break;
            }

            Thread.Sleep(750);
        }
        while (++retryCounter < 10);

        Trace.WriteLine(StringResources.GetString(787202275));

        return false;
    }

    private bool IfsGetState()
    {
        var locked = _mutex.WaitOne();
        var fRes = _bIfsHandling;
        _mutex.ReleaseMutex();

        return fRes;
    }

    public bool StopDriver()
    {
        if (_bTraceEnabled) Trace.WriteLine(StringResources.GetString(787202293));

        if (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 0)
        {
            return true;
        }

        // The result of Stop is not examined; true is returned in every case.
        DriverManager.Stop();

        return true;
    }

    /// <summary>
    /// Mutates the passed configuration in place; its FilterEntries must not be null, which
    /// ApplyFilters guarantees.
    /// </summary>
    public bool PushConfiguration(FilterConfiguration modifiedConfig)
    {
        if (_bTraceEnabled) Trace.WriteLine(StringResources.GetString(787202271));

        // Audit files go under the parent of the system directory: with C:\Windows\System32 the
        // path becomes C:\Windows followed by the fixed suffix. IsConfigEmpty builds the same
        // path.
        modifiedConfig.AuditPath = Path.GetDirectoryName(Environment.SystemDirectory) + StringResources.GetString(787202877);
        modifiedConfig.SkipBlocking = false;
        modifiedConfig.SkipResolvingUserNames = false;
        modifiedConfig.ConvertFileNames = true;
        modifiedConfig.ErrorLog = true;
        modifiedConfig.KernelErrorLog = true;
        modifiedConfig.AuditUserDomainProperty = true;
        modifiedConfig.AuditSeconds1970Property = true;
        modifiedConfig.WritePartialRecords = false;
        modifiedConfig.AuditBufferSize = 512;
        modifiedConfig.EqualAuditMessagesInterval = _ifsEvents;

        // Analyze masks
        var noAudit = true;
        var blockRead = false;
        var blockWrite = false;

        foreach (var entry in modifiedConfig.FilterEntries)
        {
            if (entry.Actions.Contains(FilterType.BlockAndNotify))
            {
                // Clears both block flags and stops the scan, but noAudit keeps any value set by
                // earlier entries. Because the user mask entry follows the loaded entries, adding
                // any user mask yields BlockAllRead and BlockAllWrite false.
                blockRead = blockWrite = false;

                break;
            }

            // Any write event on a matching Pass entry sets blockWrite, and any read event sets
            // blockRead.
            if (entry.Masks.Contains(StringResources.GetString(787202404)) && entry.Actions.Contains(FilterType.Pass))
            {
                if (entry.Events.Contains(EventId.BeforeWrite) || entry.Events.Contains(EventId.AfterWrite))
                {
                    blockWrite = true;
                }

                if (entry.Events.Contains(EventId.BeforeRead) || entry.Events.Contains(EventId.AfterRead))
                {
                    blockRead = true;
                }
            }

            if (entry.Actions.Contains(FilterType.Deny) || entry.Actions.Contains(FilterType.NotGeneratedMinusBlock)
                || entry.Actions.Contains(FilterType.ReadOnly))
            {
                noAudit = false;
            }
        }

        // Example: one Pass entry with the suffix mask and only BeforeRead gives blockRead true
        // and blockWrite false, so NoAudit, BlockAllRead and BlockAllWrite all end up true.
        modifiedConfig.NoAudit = noAudit | blockRead;
        modifiedConfig.BlockAllRead = blockRead;
        modifiedConfig.BlockAllWrite = blockWrite | blockRead;

        // End of Analyze masks

        // Serialize START
        string tempConfigString;
        // The serialized text is used only for the trace line below.
        ConfigSerializer.SerializeConfig(out tempConfigString, modifiedConfig);
        if (_bTraceEnabled) Trace.WriteLine(StringResources.GetString(787202835) + tempConfigString);
        // Serialize END

        bool result;
        // On OS version 5.0 the driver is not updated and true is returned.
        if (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 0)
        {
            result = true;
        }
        else if (DriverManager.UpdateConfiguration(modifiedConfig))
        {
            result = true;
        }
        else
        {
            if (_bTraceEnabled) Trace.WriteLine(StringResources.GetString(787202941));

            result = false;
        }

        return result;
    }

    public bool IsConfigEmpty(string filePath)
    {
        var sConfDeserializationEventLog = Path.GetDirectoryName(Environment.SystemDirectory)
                                           + StringResources.GetString(787202877);

        // ArchiveAuditFiles gets the same audit directory that PushConfiguration sets; any
        // non-empty return is treated as failure and traced.
        var parserExceptionString = AuditArchiver.ArchiveAuditFiles(sConfDeserializationEventLog, filePath);
        if (!string.IsNullOrEmpty(parserExceptionString))
        {
            Trace.WriteLine(parserExceptionString);
            return false;
        }

        return true;
    }

    public bool IsPendingUpdate()
    {
        return _bPendingUpdate;
    }

    public void SetPendingUpdate(bool bPending)
    {
        _bPendingUpdate = bPending;
    }

    #endregion
    //----

    #region Masks

    public void RemoveSystemMask(string sMask)
    {
        if (_bTraceEnabled) Trace.WriteLine(StringResources.GetString(787202908) + sMask);
        // Masks are stored with the fixed suffix appended, so lookup and removal both use sMask
        // plus that suffix; List.Contains compares case-sensitively, so a differently cased mask
        // is not found.
        if (_systemMaskFilter.Masks.Contains(sMask + StringResources.GetString(787202404)))
        {
            if (_bTraceEnabled) Trace.WriteLine(StringResources.GetString(787202953));
            _systemMaskFilter.Masks.Remove(sMask + StringResources.GetString(787202404));
        }

        // Filters are reapplied even when nothing was removed, so every call pushes to the driver.
        ApplyFilters();
    }

    public void AddSystemMask(string sMask)
    {
        if (_bTraceEnabled) Trace.WriteLine(StringResources.GetString(787203046) + sMask);
        // Prevents duplicates: adding the same mask twice keeps one entry yet pushes the
        // configuration twice.
        if (!_systemMaskFilter.Masks.Contains(sMask + StringResources.GetString(787202404)))
        {
            if (_bTraceEnabled) Trace.WriteLine(StringResources.GetString(787203032));
            _systemMaskFilter.Masks.Add(sMask + StringResources.GetString(787202404));
        }

        ApplyFilters();
    }

    public void RemoveUserMask(string sMask)
    {
        if (_bTraceEnabled) Trace.WriteLine(StringResources.GetString(787202575) + sMask);
        if (_userMaskFilter.Masks.Contains(sMask + StringResources.GetString(787202404)))
        {
            if (_bTraceEnabled) Trace.WriteLine(StringResources.GetString(787202953));
            _userMaskFilter.Masks.Remove(sMask + StringResources.GetString(787202404));
        }

        ApplyFilters();
    }

    public void AddUserMask(string sMask)
    {
        if (_bTraceEnabled) Trace.WriteLine(StringResources.GetString(787202681) + sMask);
        // Same suffix and duplicate rule as for system masks, but this entry carries
        // BlockAndNotify.
        if (!_userMaskFilter.Masks.Contains(sMask + StringResources.GetString(787202404)))
        {
            if (_bTraceEnabled) Trace.WriteLine(StringResources.GetString(787203032));
            _userMaskFilter.Masks.Add(sMask + StringResources.GetString(787202404));
        }

        ApplyFilters();
    }

    #endregion
}
