using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;

/// <summary>
/// Error log of the library: entries go to the Application event log under the source
/// "DriverFilter" while the configuration's ErrorLog is on (it is on until a configuration is
/// applied). Logging never throws.
/// </summary>
internal static class Logger
{
    const string Source = "DriverFilter";
    static bool eventLog = true;
    static bool driverLog;

    internal static void EnableEventLog(bool enable)
    {
        eventLog = enable;
    }

    /// <summary>Errors that the driver reports with an event (KernelErrorLog).</summary>
    internal static void EnableDriverLog(bool enable)
    {
        driverLog = enable;
    }

    internal static bool IsDriverLogEnabled()
    {
        return driverLog;
    }

    /// <summary>Detailed messages (DetailedMessageReport).</summary>
    internal static bool IsLogLevelEnabled()
    {
        return ConfigValidator.Current.DetailedMessageReport;
    }

    internal static void LogWrite(string where, string message)
    {
        Write(where + message, EventLogEntryType.Information);
    }

    internal static void WriteError(string where, string message)
    {
        Write(where + message, EventLogEntryType.Error);
    }

    /// <summary>An error met while an event record is read or written.</summary>
    internal static void WriteWarning(string where, string message)
    {
        Write(where + ": " + message, EventLogEntryType.Warning);
    }

    static void Write(string text, EventLogEntryType type)
    {
        if (!eventLog)
            return;
        try
        {
            EventLog.WriteEntry(Source, text, type);
        }
        catch (Exception)
        {
        }
    }
}

internal static class Utilities
{
    /// <summary>An integrity check's error flag and value, e.g. "1 (0x0000BEEF)".</summary>
    internal static string FormatCheck(int error, int value)
    {
        return string.Format(CultureInfo.InvariantCulture, "{0} (0x{1:X8})", error, value);
    }

    /// <summary>
    /// Empties a lookup cache that holds size entries or is older than interval seconds; a size or
    /// interval of 0 sets no limit. Called under the cache's lock.
    /// </summary>
    internal static void Expire(IDictionary cache, ref DateTime filled, int size, int interval)
    {
        if ((size > 0 && cache.Count >= size) || (interval > 0 && DateTime.UtcNow - filled > TimeSpan.FromSeconds(interval)))
            cache.Clear();
        if (cache.Count == 0)
            filled = DateTime.UtcNow;
    }
}
