/*
 * Starts the agent's postpone window, but only after the agent's license check passes. Main sets
 * up tracing, the event-log source and a handler for unhandled exceptions, logs startup details,
 * builds the shared settings from the arguments and checks the license. It records any new license
 * notice in the suite audit log, then creates the IPC client and runs PostponeForm until it
 * closes. Any exception that escapes these steps or Application.Run is shown through
 * PostponeForm.ShowError and traced. The helpers at the end turn the current call stack and an
 * exception into trace text, and every log text comes from StringTable.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;

using PrivaLio;

using TelraLia;
using UBSharedLibrary;

using AuditEvents;

internal static class Program
{
    #region Vars

    /// <summary>
    /// Stays null until Main has passed the license check, so it is still null if the agent exits
    /// early.
    /// </summary>
    public static IpcClient ipcClient = null;
    /// <summary>
    /// These product identity values are copied once from the WELVEVIK agent descriptor during type
    /// initialization.
    /// </summary>
    public static string productCode = InterfaceWELVEVIK.WELVEVIKAgent.productcode;
    public static string productName = InterfaceWELVEVIK.WELVEVIKAgent.productname;
    public static string[] productShortCodes = InterfaceWELVEVIK.WELVEVIKAgent.productshortcode;
    public static string eventSourceName = InterfaceWELVEVIK.WELVEVIKAgent.productEventSource;
    static string nl = Environment.NewLine;

    /// <summary>
    /// Built from the command-line arguments in Main; it is null before that and stays null if
    /// startup fails earlier.
    /// </summary>
    public static AgentSettings settings = null;

    #endregion
    
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
        // Tracing is initialized first so that every later step, including failures caught below,
        // can write to the trace.
        TraceHelper.InitTracing();
        try
        {
            CEventLog.SetSourceId(productName);
            // This is registered early so that exceptions on other threads are still traced; the
            // handler only logs and cannot prevent termination.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CustomExceptionHandler);
            Trace.TraceInformation(StringTable.GetString(-10519501) + nl);
            LogStartupInfo(args);

            settings = new AgentSettings(args);
        
            //Check License
            bool allow = false;
            // Only this result decides whether the agent starts; the license-info query below just
            // records notices.
            bool ok = LicAgentHelper.CheckLicenseOfAgent(InterfaceWELVEVIK.WELVEVIKAgent, false, false);

            List<LicAgentHelper.LicenseInfoQuery> queryLI = new List<LicAgentHelper.LicenseInfoQuery>();
            queryLI.Add(new LicAgentHelper.LicenseInfoQuery() { Product = InterfaceUB.UBAgent, ShowGUI = false, CopyLicenseFromPolicy = false });
            queryLI.Add(new LicAgentHelper.LicenseInfoQuery() { Product = InterfaceWELVEVIK.WELVEVIKAgent, ShowGUI = false, CopyLicenseFromPolicy = false });
            // Both the UB and WELVEVIK agents are queried, so a notice about either product ends up in
            // the suite audit log, not only WELVEVIK's.
            string warnText = LicAgentHelper.GetNewLicenseInfo(queryLI);
            if (!string.IsNullOrEmpty(warnText))
            {
                // A non-empty notice is written as an Information entry with event id 1001 under
                // the suite event source.
                AuditEvents.AuditInfo.ai.SetAudit(AgentProduct.suiteEventSource, EventLogEntryType.Information, 1001, 0, warnText);
            }
            
            // allow ends up equal to ok, so a failed check returns from Main before any window or
            // IPC client is created.
            allow = ok ? ok : allow;
            if (!allow)
            {
                Trace.TraceInformation(StringTable.GetString(-10519314));
                return;
            }

            // all okay
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Trace.TraceInformation(StringTable.GetString(-10519304));
    
            ipcClient = new IpcClient();

            Trace.TraceInformation(StringTable.GetString(-10519420));

            // Blocks until the form closes; the program ends when Main returns.
            Application.Run(new PostponeForm());
        }
        catch (Exception ex)
        {
            string thisMethod = AppResources.GetPrimaryText();
            PostponeForm.ShowError(thisMethod + nl + ex.Message);

            Trace.TraceInformation(ex.ToString());
        }
    }

    /// <summary>
    /// Writes a blank separator to the trace, then the file version, OS version, machine name, one
    /// environment variable named by StringTable and the joined arguments.
    /// </summary>
    static void LogStartupInfo(string[] args)
    {
        Trace.TraceInformation(Environment.NewLine + Environment.NewLine);
        string version = ((AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyFileVersionAttribute))).Version;
        Trace.TraceInformation(StringTable.GetString(-10519377) + version);
        Trace.TraceInformation(StringTable.GetString(-10519232) + Environment.OSVersion.ToString());
        Trace.TraceInformation(StringTable.GetString(-10519197) + Environment.MachineName);
        Trace.TraceInformation(StringTable.GetString(-10519292) + Environment.GetEnvironmentVariable(StringTable.GetString(-10519249)));

        string commandLine = string.Empty;
        foreach (string arg in args)
        {
            // With no arguments, the joined text stays empty.
            commandLine = commandLine + arg + StringTable.GetString(-10519237);
        }
        Trace.TraceInformation(StringTable.GetString(-10519245) + commandLine.Trim());
    }

    /// <summary>
    /// Traces the sender and whether the runtime is terminating; the exception object itself is not
    /// logged.
    /// </summary>
    static void CustomExceptionHandler(object sender, UnhandledExceptionEventArgs args)
    {
        string thisMethod = AppResources.GetPrimaryText();

        Trace.TraceError(StringTable.GetString(-10519078) + sender.ToString());
        Trace.TraceInformation(args.IsTerminating.ToString());
    }

    #region TOOLS

    /// <summary>
    /// Frame 0 is GetCallerName itself, so frame 1 is the method that called it; that method's name
    /// is wrapped between two StringTable texts.
    /// </summary>
    public static string GetCallerName()
    {
        StackTrace st = new StackTrace();
        System.Reflection.MethodBase mb = st.GetFrame(1).GetMethod();
        return StringTable.GetString(-10519041) + mb.Name + StringTable.GetString(-10519056);
    }

    public static string FormatException(Exception ex)
    {
        return BuildExceptionReport(ex, string.Empty);
    }

    /// <summary>
    /// Lists the current call chain from the direct caller outward, followed by the exception type,
    /// the optional extra info, the message and the stack trace.
    /// </summary>
    public static string BuildExceptionReport(Exception ex, string info)
    {
        string MethodCaller;
        try
        {
            string rlt = string.Empty;
            // 1 is the direct caller
            // 0 is this method
            int intFrame = new StackTrace().FrameCount;
            // Each frame name that differs from the excluded StringTable name is appended with a
            // separator.
            for (int intSub = 1; intSub < intFrame; intSub++)
            {
                StackTrace trace1 = new StackTrace();
                string MethodName2 = trace1.GetFrame(intSub).GetMethod().Name;

                if (MethodName2 != StringTable.GetString(-10519161))
                {
                    rlt += new StackTrace().GetFrame(intSub).GetMethod().Name + StringTable.GetString(-10519144);
                }
            }
            // Drops the last two characters after the final name; if nothing was appended, this
            // throws and the catch falls back to ex.ToString().
            rlt = rlt.Substring(0, rlt.Length - 2);
            if (info.Length > 0)
            {
                // A non-empty info goes on its own line after a StringTable label; an empty info,
                // as FormatException passes, adds nothing.
                info = Environment.NewLine + StringTable.GetString(-10519121) + info;
            }
            MethodCaller = StringTable.GetString(-10519105) + rlt + StringTable.GetString(-10519056) + ex.GetType().FullName +
                info + nl + ex.Message + nl + ex.StackTrace;
        }
        catch (Exception)
        {
            // Any failure while building the report falls back to the exception's own text.
            MethodCaller = ex.ToString();
        }

        return MethodCaller;
    }
    #endregion
}
