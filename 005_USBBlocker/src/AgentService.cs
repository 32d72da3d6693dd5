using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using PrivaLio;
using TelraLia;
using WELVEVIK;

/// <summary>
/// The agent service of the USB-device blocker and of the power saver. It creates the agent's parts
/// and sets them going in this order: the agent state, the configuration, the Remoting IPC servers
/// of the temporary-access dialog (USBBlocker.Unlocker) and of the countdown dialog
/// (WelvevikGuiIPC), the device-arrival thread, the tamper guard, the filter configuration, then
/// the periodic device scan and power check. A part that fails is traced, and the others go on.
/// </summary>
public sealed class AgentService : ServiceBase
{
    /// <summary>
    /// A scan every few seconds applies the rules to new devices at once; every monitorPeriod minutes
    /// (or when the agent's state must be reported again) all devices are scanned.
    /// </summary>
    const int ScanSeconds = 5;
    const int PowerCheckSeconds = 60;

    /// <summary>The file-system filter's configuration (ConfigSerializer XML), beside the agent.</summary>
    static readonly string FilterConfigurationPath = Path.Combine(AgentIdentity.AgentFolder, "FilterConfiguration.xml");

    readonly object scanning = new object();
    AuditFilterManager filters;
    PowerPromptForm powerPrompt;
    Timer scanTimer, powerTimer;
    DateTime lastFullScan = DateTime.MinValue;
    bool fullScanDue = true;
    string lastScanError, lastPowerError;

    public AgentService()
    {
        ServiceName = "AgentService";
    }

    static void Main()
    {
        ServiceBase.Run(new AgentService());
    }

    static void Run(string part, ThreadStart action)
    {
        try
        {
            action();
            Trace.TraceInformation("Agent: " + part + ": done");
        }
        catch (Exception e)
        {
            Trace.TraceError("Agent: " + part + ": stopped: " + e);
        }
    }

    static void Background(string part, ThreadStart body)
    {
        Thread thread = new Thread(() => Run(part, body));
        thread.IsBackground = true;
        thread.Start();
    }

    /// <summary>
    /// Registers the agent's IPC server channel and its two Remoting objects on it:
    /// ipc://EllaVanWelvevikGuiIPC/EllaVanWelvevikGuiIPC for the countdown dialog and
    /// ipc://EllaVanWelvevikGuiIPC/Unlocker for the temporary-access dialog (Mono allows one IPC server
    /// channel in a process). The channel is made secure by its "secure" property (impersonation, as
    /// the dialogs ask for) and open to the signed-in users; it is registered without
    /// ensureSecurity, which Mono refuses for IPC channels.
    /// </summary>
    static void Serve()
    {
        IDictionary properties = new Hashtable();
        properties["portName"] = WelvevikGuiIPC.PortName;
        properties["secure"] = true;
        properties["authorizedGroup"] = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null).Translate(typeof(NTAccount)).Value;
        ChannelServices.RegisterChannel(new IpcServerChannel(properties, new BinaryServerFormatterSinkProvider()), false);
        RemotingConfiguration.RegisterWellKnownServiceType(typeof(USBBlocker.Unlocker), "Unlocker", WellKnownObjectMode.Singleton);
        RemotingConfiguration.RegisterWellKnownServiceType(typeof(WelvevikGuiIPC), WelvevikGuiIPC.ObjectUri, WellKnownObjectMode.Singleton);
    }

    protected override void OnStart(string[] args)
    {
        TraceHelper.InitTracing();
        string version = typeof(AgentService).Assembly.GetName().Version.ToString();
        Run("agent state", () =>
        {
            StateInfoCommon.UBStateInit(version);
            StateInfoCommon.WELVEVIKStateInit(version);
        });
        Run("configuration", () =>
        {
            InterfaceUBAgent.ubTi = new UBTaskInfoAgent(true, true);
            InterfaceWELVEVIK.welvevikTi = new WELVEVIKTaskInfo();
        });
        Run("IPC server of USBBlocker.Unlocker and WelvevikGuiIPC", Serve);
        Background("device-arrival thread", DeviceArrivalWatcher.WatchDeviceEvents);
        Run("tamper guard", AgentGuard.StartMonitoring);
        Run("service watchdog", () => ServiceWatchdog.SetDisabled(InterfaceUBAgent.ubTi.bTampering));
        Run("language-file locks", () => FileLocker.SetFileLock(InterfaceUBAgent.ubTi.bTampering));
        Run("filter configuration", () =>
        {
            filters = new AuditFilterManager();
            filters.WaitForDriver();
            if (File.Exists(FilterConfigurationPath))
                filters.LoadConfiguration(FilterConfigurationPath);
            else
                filters.ApplyFilters();
        });
        InterfaceUBAgent.Heartbeat += (sender, e) => fullScanDue = true;
        InterfaceUBAgent.IsWorking = true;
        scanTimer = new Timer(_ => Scan(), null, 0, ScanSeconds * 1000);
        powerTimer = new Timer(_ => CheckPower(), null, 0, PowerCheckSeconds * 1000);
    }

    /// <summary>
    /// One device scan; a failure is traced when it differs from the last one.
    /// </summary>
    void Scan()
    {
        if (!Monitor.TryEnter(scanning))
            return;
        try
        {
            bool full = fullScanDue || DateTime.Now - lastFullScan >= TimeSpan.FromMinutes(UBTaskInfoAgent.monitorPeriod);
            if (full)
            {
                fullScanDue = false;
                lastFullScan = DateTime.Now;
            }
            string errors = UsbDeviceMonitor.ProcessUsbDevices(!full);
            if (errors.Length > 0)
                Trace.TraceWarning("Agent: device scan: " + errors);
            lastScanError = null;
        }
        catch (Exception e)
        {
            TraceChanged("device scan", e, ref lastScanError);
        }
        finally
        {
            Monitor.Exit(scanning);
        }
    }

    /// <summary>
    /// One power check: the countdown dialog is started when a power action is due.
    /// </summary>
    void CheckPower()
    {
        try
        {
            if (powerPrompt == null)
                powerPrompt = new PowerPromptForm();
            powerPrompt.CheckPowerState();
            lastPowerError = null;
        }
        catch (Exception e)
        {
            TraceChanged("power check", e, ref lastPowerError);
        }
    }

    /// <summary>
    /// Traces a periodic part's failure when it differs from the part's last one.
    /// </summary>
    static void TraceChanged(string part, Exception e, ref string last)
    {
        string text = e.ToString();
        if (text != last)
            Trace.TraceError("Agent: " + part + ": stopped: " + text);
        last = text;
    }

    protected override void OnStop()
    {
        InterfaceUBAgent.IsWorking = false;
        scanTimer?.Dispose();
        powerTimer?.Dispose();
        Run("file locks released", () => FileLocker.SetFileLock(false));
        Run("service watchdog off", () => ServiceWatchdog.SetDisabled(false));
        if (filters != null)
            Run("filter driver stopped", () => filters.StopDriver());
        foreach (IChannel channel in ChannelServices.RegisteredChannels)
            ChannelServices.UnregisterChannel(channel);
        Trace.TraceInformation("Agent: stopped");
    }
}
