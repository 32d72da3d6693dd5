/*
 * Starts the program and then runs PasswordForm as its main window. Before that it sets up tracing
 * and the event log source, audits the version, decides from the license target whether the full
 * version applies, and audits the combined license description for two agent products. It then
 * checks the license, creates the remoting client and fills the About data. The static fields hold
 * state that other classes read: ConfigureAboutInfo uses licenseHelper, and UsbUnlockClient uses
 * BuildCallerTag. Startup errors are shown and audited, and the closing audit runs after the form
 * closes or an error is caught, but not after the license-warning return.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;

using PrivaLio;
using AuditEvents;
using TelraLia;

#pragma warning disable 1591

static class AppStartup
{
    /// <summary>
    /// Null until Main creates it; ConfigureAboutInfo depends on it being set first.
    /// </summary>
    public static PrivaLio.LicenseHelper licenseHelper;
    /// <summary>
    /// Stays null if Main returns at the license warning, because it is created only after that
    /// check.
    /// </summary>
    public static UsbUnlockClient unlockClient = null;
    public static bool isFullVersion = false;

    /// <summary>
    /// These static initializers read the agent settings once, when the class initializes.
    /// </summary>
    public static string productCode = UBSharedLibrary.InterfaceUB.UBAgent.productcode;
    public static string productName = UBSharedLibrary.InterfaceUB.UBAgent.productname;
    public static string[] productShortCodes = UBSharedLibrary.InterfaceUB.UBAgent.productshortcode;
    public static string rootRegKey = UBSharedLibrary.InterfaceUB.UBAgent.sRootRegKey;
    public static string licensePathHklm = UBSharedLibrary.InterfaceUB.UBAgent.pathLicenseHKLM;
    public static string productEventSource = UBSharedLibrary.InterfaceUB.UBAgent.productEventSource;
    static string enter = Environment.NewLine;

    [STAThread]
    public static void Main()
    {
        try
        {
            TraceHelper.InitTracing();
            CEventLog.SetSourceId(productName);
            // Registered before the rest of startup, so exceptions that escape on other threads
            // are still audited as event 1050.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            Trace.TraceInformation(Environment.NewLine + Environment.NewLine);
            string productVersion = Application.ProductVersion;
            Trace.TraceInformation(StringDecoder.DecodeString(-1459643686) + productVersion);

            InterfaceUBAgent.ubTi = new UBTaskInfoAgent(true, true);

            // Called from Main, so the traced tag names Main.
            Trace.TraceInformation(BuildCallerTag());

            isFullVersion = AD_Utils.IsFullVersion(productCode, UBSharedLibrary.InterfaceUB.UBAgent.pathLicenseTargetHKLM);

            AuditInfo.ai.SetAudit(productEventSource, EventLogEntryType.Information, 1042, 0, productVersion);
            Trace.TraceInformation(isFullVersion ? StringDecoder.DecodeString(-1459643652) : StringDecoder.DecodeString(-1459643660));
            
            // Both queries are built the same way, with no GUI and no copying from policy.
            List<LicAgentHelper.LicenseInfoQuery> arlProduct = new List<LicAgentHelper.LicenseInfoQuery>()
            {
                new LicAgentHelper.LicenseInfoQuery()
                {
                    Product = UBSharedLibrary.InterfaceUB.UBAgent,
                    ShowGUI = false, 
                    CopyLicenseFromPolicy = false
                }
            };
            arlProduct.Add(new LicAgentHelper.LicenseInfoQuery()
            {
                Product = TelraLia.InterfaceWELVEVIK.WELVEVIKAgent,
                ShowGUI = false,
                CopyLicenseFromPolicy = false
            });
            string licenseDescription = LicAgentHelper.GetNewLicenseInfo(arlProduct);
            // The suite audit entry 1001 is written only when some description came back.
            if (!String.IsNullOrEmpty(licenseDescription))
                AuditInfo.ai.SetAudit(AgentProduct.suiteEventSource, EventLogEntryType.Information, 1001, 0, licenseDescription);      

            // The license is enforced only for the full version; otherwise startup continues.
            licenseHelper = new PrivaLio.LicenseHelper(productCode, productName, productShortCodes, false, isFullVersion, 4, 0);
            // Returning here skips creating unlockClient and also skips the closing audit 1044.
            if (isFullVersion && !licenseHelper.CheckLicense())
            {
                PasswordForm.ShowWarning(LocalizedStrings.GetMessage06());
                return;
            }

            // Its constructor registers the IPC channel, so it must exist before the form can call
            // CheckPassword.
            unlockClient = new UsbUnlockClient();
            ConfigureAboutInfo();

            // Blocks until the main form closes; only then does control reach the closing audit.
            Application.Run(new PasswordForm());
        }
        catch (Exception e)
        {
            // Catches anything thrown during startup or the form's run; the message is audited as
            // 1052 and shown after a localized caption.
            string caption = LocalizedStrings.GetMessage04();
            AuditInfo.ai.SetAudit(productEventSource, EventLogEntryType.Error, 1052, 0, e.Message);
            PasswordForm.ShowError(caption + enter + e.Message);
            Trace.TraceInformation(e.ToString());
        }

        AuditInfo.ai.SetAudit(productEventSource, EventLogEntryType.Information, 1044, 0);
        Trace.TraceInformation(StringDecoder.DecodeString(-1459643638));
    }

    /// <summary>
    /// Only traces and audits; it shows no dialog, and the process may still end when IsTerminating
    /// is true.
    /// </summary>
    static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        string caption = LocalizedStrings.GetMessage04();

        Trace.TraceError(StringDecoder.DecodeString(-1459643620) + sender.ToString());
        Trace.TraceInformation(e.IsTerminating.ToString());

        AuditInfo.ai.SetAudit(productEventSource, EventLogEntryType.Error, 1050, 0, e.ExceptionObject.ToString());
    }

    public static void ConfigureAboutInfo()
    {
        // Runs first, so the title and productVersion set below replace its values; productVersion
        // is built from the new title and the version it loaded.
        PrivaLio.About.SetProductInfoByAssembly();

        PrivaLio.About.title = productName;
        PrivaLio.About.productVersion = PrivaLio.About.title + StringDecoder.DecodeString(-1459643589) + PrivaLio.About.version;

        PrivaLio.About.iconImage = LocalizedStrings.GetAppIcon().ToBitmap();

        // Needs licenseHelper, which Main creates before calling this.
        PrivaLio.About.SetProductTypeAndStatus(licenseHelper);
        PrivaLio.About.SetUrlsDefault(StringDecoder.DecodeString(-1459643317));
        PrivaLio.About.SetTechSupportDefault();

        PrivaLio.About.bShowChangeLicenseButton = false;

        PrivaLio.About.SetCheckLicenseInfo(licenseHelper);
    }

    /// <summary>
    /// Frame 1 of the new stack trace is the caller, so the tag names the method that called
    /// BuildCallerTag, wrapped in two decoded strings.
    /// </summary>
    public static string BuildCallerTag()
    {
        string sFunction = StringDecoder.DecodeString(-1459643581) + new StackTrace().GetFrame(1).GetMethod().Name + StringDecoder.DecodeString(-1459643566);
        return sFunction;
    }
}
