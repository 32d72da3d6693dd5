using System;
using System.Collections.Generic;
using System.IO;
using DriverFilter.CommonTypes;

/// <summary>
/// Checks a filter configuration and, when it is valid, makes it the one the port works with:
/// its entries become the dispatcher's event filters and its flags those of the log and records.
/// </summary>
internal static class ConfigValidator
{
    internal static volatile FilterConfiguration Current = new FilterConfiguration();

    /// <summary>The configuration given to Start, checked once the port is connected.</summary>
    internal static string Validate(FilterConfiguration config)
    {
        return CheckConfig(config);
    }

    /// <summary>Returns an empty string and applies the configuration, or the reason it is refused.</summary>
    internal static string CheckConfig(FilterConfiguration config)
    {
        if (config == null)
            return "The configuration is missing.";
        if (config.AuditPath != null && config.AuditPath.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            return "AuditPath holds characters a path cannot have: " + config.AuditPath;
        int[] numbers = { config.AuditBufferSize, config.ErrorLogSize, config.ErrorLogBackupsCount, config.UsersCacheSize,
            config.ProcessesCacheSize, config.UsersCacheUpdateInterval, config.ProcessesCacheUpdateInterval,
            config.VolumesCacheUpdateInterval, config.AuditFileSize, config.ErrorLogKernelDiagnosticInfoInterval,
            config.MessagesQueueSize, config.EqualAuditMessagesInterval };
        if (Array.Exists(numbers, n => n < 0))
            return "Sizes, counts and intervals cannot be negative.";
        if (config.FilterEntries != null && config.FilterEntries.Contains(null))
            return "A filter entry is missing.";

        MessageProcessor.SetFilters(config.FilterEntries);
        Logger.EnableEventLog(config.ErrorLog);
        Logger.EnableDriverLog(config.KernelErrorLog);
        Current = config;
        return string.Empty;
    }

    /// <summary>Records split a user name into name and domain (AuditUserDomainProperty).</summary>
    internal static bool AuditUserDomain()
    {
        return Current.AuditUserDomainProperty;
    }
}

/// <summary>Switches of the current configuration and the state of the audit queue.</summary>
internal static class FeatureFlags
{
    /// <summary>Drops the records not yet written; with write true they are written first.</summary>
    internal static void ClearAuditQueue(bool write)
    {
        lock (AuditWriter.Pending)
        {
            if (write)
                AuditWriter.Flush();
            AuditWriter.Pending.Clear();
        }
    }

    internal static string ResetDriverWorkingCount()
    {
        AuditRecordStore.StopCount = 0;
        return string.Empty;
    }

    /// <summary>Messages queued for the receive workers at most (MessagesQueueSize, 1024 when 0).</summary>
    internal static int ApiThreadLimitValue()
    {
        return Current.MessagesQueueSize > 0 ? Current.MessagesQueueSize : 1024;
    }

    /// <summary>Records carry the time in seconds since 1970.</summary>
    internal static bool AuditSeconds1970()
    {
        return Current.AuditSeconds1970Property;
    }

    /// <summary>User names are resolved, recorded and filtered on.</summary>
    internal static bool ResolveUserNames()
    {
        return !Current.SkipResolvingUserNames;
    }

    /// <summary>Records carry drive-letter paths instead of device paths.</summary>
    internal static bool ConvertFileNames()
    {
        return Current.ConvertFileNames;
    }

    /// <summary>Events whose path, process or user could not be read still pass the filters.</summary>
    internal static bool WritePartialRecords()
    {
        return Current.WritePartialRecords;
    }

    static FilterConfiguration Current
    {
        get { return ConfigValidator.Current; }
    }
}

/// <summary>Service names of the filter drivers, as the installer registers them.</summary>
internal static class ProductInformation
{
    internal const string FSCBDaemonName = "nwxfscr";
    internal const string USBBDaemonName = "nwxub";
}

internal static class Messages
{
    internal const string ERR_WRONG_PRODUCT_TYPE = "Unknown product type.";
    internal const string ERR_START_FILTER_DRIVER = "The filter driver could not be started. ";
    internal const string ERR_WRONG_FILTER_DRIVER_STATE = "The filter driver service is neither running nor stopped.";
    internal const string ERR_SEND_MESSAGE_TO_FILTER = "The filter driver's port failed: ";
    internal const string ERR_STOP_FILTER_DRIVER = "The filter driver could not be stopped. ";
    internal const string ERR_FAILED_INSTALLER_ACTION = "The driver's working count could not be reset: ";
    internal const string ERR_UPDATE_CONFIG = "The configuration was refused: ";
    internal const string ERR_FILE_CHANGE = "The audit file could not be changed: ";
}
