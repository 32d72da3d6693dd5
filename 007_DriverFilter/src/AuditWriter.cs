using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using DriverFilter.CommonTypes;

/// <summary>
/// Audit records waiting to be written, and the counters of the port and of the driver that the
/// diagnostic report gives.
/// </summary>
internal static class AuditWriter
{
    /// <summary>Records not yet written; locked while it is used.</summary>
    internal static readonly List<string> Pending = new List<string>();

    static int received, scannerTime, replyTime, dropped;
    static readonly int[] kernel = new int[53];
    static bool kernelReceived;
    static DateTime lastReport = DateTime.UtcNow;

    /// <summary>Queues a record; the queue is written once it holds more than AuditBufferSize.</summary>
    internal static void Write(string record)
    {
        lock (Pending)
        {
            Pending.Add(record);
            if (Pending.Count > ConfigValidator.Current.AuditBufferSize)
                Flush();
        }
    }

    internal static void Flush()
    {
        lock (Pending)
        {
            try
            {
                foreach (string record in Pending)
                    AuditRecordStore.Append(record);
            }
            catch (Exception e)
            {
                Logger.WriteError("AuditWriter.Flush(): ", e.ToString());
            }
            Pending.Clear();
        }
    }

    /// <summary>Ends the audit file once the port has stopped.</summary>
    internal static void Close()
    {
        AuditRecordStore.End();
    }

    internal static int GetReceivedCount()
    {
        return received;
    }

    internal static void SetReceivedCount(int count)
    {
        received = count;
    }

    /// <summary>Time from the driver's sending of the last message to its reception.</summary>
    internal static void SetScannerTime(int time)
    {
        scannerTime = time;
    }

    /// <summary>Time the last message took from reception to the next read.</summary>
    internal static void SetSendReplyApiToMessageApi(int time)
    {
        replyTime = time;
    }

    /// <summary>Header "^pid.seq#" in each record (DetailedDiagnosticInfoReport).</summary>
    internal static bool IncludeRecordHeader()
    {
        return ConfigValidator.Current.DetailedDiagnosticInfoReport;
    }

    /// <summary>An event that a filter did not let into the audit; told in the detailed log.</summary>
    internal static void ReportFilteredOut(int processId, int sequence, int requestType, string reason, string path)
    {
        Interlocked.Increment(ref dropped);
        if (Logger.IsLogLevelEnabled())
            Logger.LogWrite("EventFilter: ", string.Format(CultureInfo.InvariantCulture, "event {0:X}.{1} of type {2} not audited: {3} ({4})", processId, sequence, requestType, reason, path));
    }

    /// <summary>Marks that the driver's counters have been received.</summary>
    internal static void SetDriverCountersReceived(bool receivedCounters)
    {
        kernelReceived = receivedCounters;
    }

    /// <summary>Reports the counters every ErrorLogKernelDiagnosticInfoInterval seconds while ErrorLogKernelDiagnosticInfo is on.</summary>
    internal static void ReportDiagnosticsIfDue()
    {
        FilterConfiguration config = ConfigValidator.Current;
        if (!config.ErrorLogKernelDiagnosticInfo || DateTime.UtcNow - lastReport < TimeSpan.FromSeconds(config.ErrorLogKernelDiagnosticInfoInterval))
            return;
        lastReport = DateTime.UtcNow;
        WriteDiagnosticInformation(true);
    }

    /// <summary>Logs the port's counters; the driver's too when asked or with DetailedDiagnosticInfoReport.</summary>
    internal static void WriteDiagnosticInformation(bool driverCounters)
    {
        StringBuilder text = new StringBuilder();
        text.AppendFormat(CultureInfo.InvariantCulture, "messages received {0}, last scanner time {1}, last reply time {2}, events not audited {3}, last record {4}, audit files ended {5}",
            received, scannerTime, replyTime, dropped, AuditRecordStore.GetLastRecordId(), AuditRecordStore.StopCount);
        if (kernelReceived && (driverCounters || ConfigValidator.Current.DetailedDiagnosticInfoReport))
            text.Append(", driver counters ").Append(string.Join(" ", Array.ConvertAll(kernel, c => c.ToString(CultureInfo.InvariantCulture))));
        Logger.LogWrite("AuditWriter.WriteDiagnosticInformation(): ", text.ToString());
    }

    // The driver's counters, each numbered by its place in the diagnostic report.
    internal static void SetDriverCounter0(int value) { kernel[0] = value; }
    internal static void SetDriverCounter1(int value) { kernel[1] = value; }
    internal static void SetDriverCounter2(int value) { kernel[2] = value; }
    internal static void SetDriverCounter3(int value) { kernel[3] = value; }
    internal static void SetDriverCounter4(int value) { kernel[4] = value; }
    internal static void SetDriverCounter5(int value) { kernel[5] = value; }
    internal static void SetDriverCounter6(int value) { kernel[6] = value; }
    internal static void SetDriverCounter7(int value) { kernel[7] = value; }
    internal static void SetDriverCounter8(int value) { kernel[8] = value; }
    internal static void SetDriverCounter9(int value) { kernel[9] = value; }
    internal static void SetDriverCounter10(int value) { kernel[10] = value; }
    internal static void SetDriverCounter11(int value) { kernel[11] = value; }
    internal static void SetDriverCounter12(int value) { kernel[12] = value; }
    internal static void SetDriverCounter13(int value) { kernel[13] = value; }
    internal static void SetDriverCounter14(int value) { kernel[14] = value; }
    internal static void SetDriverCounter15(int value) { kernel[15] = value; }
    internal static void SetDriverCounter16(int value) { kernel[16] = value; }
    internal static void SetDriverCounter17(int value) { kernel[17] = value; }
    internal static void SetDriverCounter18(int value) { kernel[18] = value; }
    internal static void SetDriverCounter19(int value) { kernel[19] = value; }
    internal static void SetDriverCounter20(int value) { kernel[20] = value; }
    internal static void SetDriverCounter21(int value) { kernel[21] = value; }
    internal static void SetDriverCounter22(int value) { kernel[22] = value; }
    internal static void SetDriverCounter23(int value) { kernel[23] = value; }
    internal static void SetDriverCounter24(int value) { kernel[24] = value; }
    internal static void SetDriverCounter25(int value) { kernel[25] = value; }
    internal static void SetDriverCounter26(int value) { kernel[26] = value; }
    internal static void SetDriverCounter27(int value) { kernel[27] = value; }
    internal static void SetDriverCounter28(int value) { kernel[28] = value; }
    internal static void SetDriverCounter29(int value) { kernel[29] = value; }
    internal static void SetDriverCounter30(int value) { kernel[30] = value; }
    internal static void SetDriverCounter31(int value) { kernel[31] = value; }
    internal static void SetDriverCounter32(int value) { kernel[32] = value; }
    internal static void SetDriverCounter33(int value) { kernel[33] = value; }
    internal static void SetDriverCounter34(int value) { kernel[34] = value; }
    internal static void SetDriverCounter35(int value) { kernel[35] = value; }
    internal static void SetDriverCounter36(int value) { kernel[36] = value; }
    internal static void SetDriverCounter37(int value) { kernel[37] = value; }
    internal static void SetDriverCounter38(int value) { kernel[38] = value; }
    internal static void SetDriverCounter39(int value) { kernel[39] = value; }
    internal static void SetDriverCounter40(int value) { kernel[40] = value; }
    internal static void SetDriverCounter41(int value) { kernel[41] = value; }
    internal static void SetDriverCounter42(int value) { kernel[42] = value; }
    internal static void SetDriverCounter43(int value) { kernel[43] = value; }
    internal static void SetDriverCounter44(int value) { kernel[44] = value; }
    internal static void SetDriverCounter45(int value) { kernel[45] = value; }
    internal static void SetDriverCounter46(int value) { kernel[46] = value; }
    internal static void SetDriverCounter47(int value) { kernel[47] = value; }
    internal static void SetDriverCounter48(int value) { kernel[48] = value; }
    internal static void SetDriverCounter49(int value) { kernel[49] = value; }
    internal static void SetDriverCounter50(int value) { kernel[50] = value; }
    internal static void SetDriverCounter51(int value) { kernel[51] = value; }
    internal static void SetDriverCounter52(int value) { kernel[52] = value; }
}

/// <summary>
/// The audit files: records are appended to "FSC-Audit" + UTC time + ".bin" in AuditPath, each
/// as its record id (Int32) and its text (length-prefixed UTF-8). A file ends when it reaches
/// AuditFileSize bytes, when AuditPath changes, when the audit file is changed and when the port
/// stops.
/// </summary>
internal static class AuditRecordStore
{
    static readonly object sync = new object();
    static int lastRecordId;
    static BinaryWriter file;
    static string fileName = string.Empty;
    static string folder;
    static DateTime started;

    /// <summary>Times the audit file was ended by Stop or ChangeAuditFile.</summary>
    internal static int StopCount;

    internal static void SetLastRecordId(int id)
    {
        lock (sync)
            lastRecordId = id;
    }

    internal static int GetLastRecordId()
    {
        lock (sync)
            return lastRecordId;
    }

    /// <summary>Name of the file records are written to, or empty when none is open.</summary>
    internal static string QueryAuditFile()
    {
        lock (sync)
            return fileName;
    }

    /// <summary>Writes the queued records and ends the file, so the next record starts a new one.</summary>
    internal static string IncrementStopDriverWorkingCount()
    {
        try
        {
            AuditWriter.Flush();
            Interlocked.Increment(ref StopCount);
            End();
            return string.Empty;
        }
        catch (Exception e)
        {
            return e.ToString();
        }
    }

    internal static void Append(string record)
    {
        lock (sync)
        {
            FilterConfiguration config = ConfigValidator.Current;
            if (file != null && folder != config.AuditPath)
                End();
            if (file == null)
            {
                Directory.CreateDirectory(config.AuditPath);
                folder = config.AuditPath;
                // A file started within the same millisecond as the last one gets the next millisecond.
                started = DateTime.UtcNow < started.AddMilliseconds(1) ? started.AddMilliseconds(1) : DateTime.UtcNow;
                fileName = "FSC-Audit" + started.ToString("yyyy-MM-dd-HH-mm-ss-fff", CultureInfo.InvariantCulture) + ".bin";
                file = new BinaryWriter(new FileStream(Path.Combine(config.AuditPath, fileName), FileMode.Append, FileAccess.Write, FileShare.Read), Encoding.UTF8);
            }
            file.Write(++lastRecordId);
            file.Write(record);
            file.Flush();
            if (config.AuditFileSize > 0 && file.BaseStream.Length >= config.AuditFileSize)
                End();
        }
    }

    internal static void End()
    {
        lock (sync)
        {
            if (file != null)
                file.Close();
            file = null;
            fileName = string.Empty;
        }
    }
}
