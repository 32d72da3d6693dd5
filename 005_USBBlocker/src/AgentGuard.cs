/*
 * Guards the agent against tampering by watching two things: the exit of the first running process
 * whose name comes from the string resources, and changes to a registry key under HKLM, seen
 * through a RegistryWatcher. StartMonitoring sets up both hooks. A registry change calls
 * RestoreProtection with no restart. A process exit is handled only when the agent's tampering
 * flag, working state and license all hold; it calls RestoreProtection with a restart and then
 * hooks the new process instance. RestoreProtection checks the tampering setting, passes AutoStart
 * as the service start type when a registry value differs from its expected text, and can stop and
 * start the service.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using Microsoft.Win32;

public static class AgentGuard
{
    public static void StartMonitoring()
    {
        // sStep collects step markers, so the error trace in the catch block shows how far the
        // method got before it failed.
        string sStep = StringResources.GetString(787216157);
        string sProcessName = StringResources.GetString(787216147);
        Process[] processes = Process.GetProcessesByName(sProcessName);
        sStep = sStep + StringResources.GetString(787216230);
        try
        {
            // Only the first matching process is hooked. If none is running, no exit handler is
            // attached, but the registry watcher below is still set up.
            if (processes.Length > 0)
            {
                Process process = processes[0];
                Trace.TraceInformation(StringResources.GetString(787216252) + process.Handle.ToString());
                sStep += StringResources.GetString(787216295);
                sStep += StringResources.GetString(787216317);
                // Exited is raised only while EnableRaisingEvents is true, so this must be set for
                // the handler below to run.
                process.EnableRaisingEvents = true;
                process.Exited += new EventHandler(OnProcessExited);
                sStep += StringResources.GetString(787216307);
            }

            RegistryWatcher watcher = new RegistryWatcher(RegistryHive.LocalMachine, StringResources.GetString(787216265));
            watcher.AddChangedHandler(new EventHandler(OnRegistryChanged));
            watcher.Start();
        }
        catch (Exception ex)
        {
            // Exceptions are traced and audited as event 1015 instead of being rethrown, so the
            // caller carries on even when monitoring could not be fully set up.
            Trace.TraceError(AgentIdentity.GetCallerName() + sStep + Environment.NewLine + ex.Message + ex.StackTrace);
            AuditEvents.AuditInfo.ai.SetAudit(AgentIdentity.Agent, EventLogEntryType.Error, 1015, 0, ex.Message);
        }
    }

    private static void OnRegistryChanged(object sender, EventArgs e)
    {
        Trace.TraceError(StringResources.GetString(787216329));
        // This reopens the watched key to read its current value. If the key is missing, the
        // handler returns and does nothing.
        RegistryKey key = Registry.LocalMachine.OpenSubKey(StringResources.GetString(787216265));
        if (key == null)
            return;

        // GetValue returns the given default when the value is absent, so a missing value is
        // compared as the default text. Any mismatch with the expected text leads to a restore
        // without a service restart.
        if (key.GetValue(StringResources.GetString(787215919), StringResources.GetString(787215907)).ToString() != StringResources.GetString(787215930))
        {
            RestoreProtection(false);
        }
        key.Close();
    }

    private static void OnProcessExited(object sender, EventArgs e)
    {
        // All three conditions must hold. Otherwise the exit is ignored and no new instance is
        // hooked, so later exits go unnoticed.
        if (TelraLia.InterfaceUBAgent.ubTi.bTampering && TelraLia.InterfaceUBAgent.IsWorking && TelraLia.InterfaceUBAgent.Licensed)
        {
            RestoreProtection(true);
            // The exited process object is not reused. A fresh lookup by name finds the instance
            // that runs after the restore, and hooking it keeps the exit watch going across
            // restarts.
            Process[] processes = Process.GetProcessesByName(StringResources.GetString(787216147));
            if (processes.Length > 0)
            {
                processes[0].EnableRaisingEvents = true;
                processes[0].Exited += new EventHandler(OnProcessExited);
            }
        }
    }

    private static void RestoreProtection(bool bRestartService)
    {
        Trace.TraceInformation(AgentIdentity.GetCallerName());
        AuditEvents.AuditInfo.ai.SetAudit(AgentIdentity.Agent, EventLogEntryType.Warning, 1017, 0);
        string sStep = StringResources.GetString(787215922);
        bool bTampering = IsTamperingProtectionEnabled();
        sStep = sStep + StringResources.GetString(787215880);
        Trace.TraceInformation(StringResources.GetString(787215902) + bTampering);
        // When the tampering setting is off, the method audits event 1018 and returns before
        // touching the registry or the service.
        if (!bTampering)
        {
            AuditEvents.AuditInfo.ai.SetAudit(AgentIdentity.Agent, EventLogEntryType.Warning, 1018, 0);
            sStep = sStep + StringResources.GetString(787215892);
            Trace.TraceInformation(sStep);
            return;
        }

        sStep = sStep + StringResources.GetString(787215978);
        sStep = sStep + StringResources.GetString(787215968);
        try
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(StringResources.GetString(787216265));
            sStep = sStep + StringResources.GetString(787215990);
            if (key != null)
            {
                sStep += StringResources.GetString(787215948);
                string sServiceName = StringResources.GetString(787215938);
                // This is the same value check as in OnRegistryChanged. The start type is changed
                // only on a mismatch, but the restart below depends only on bRestartService, not
                // on this value.
                if (key.GetValue(StringResources.GetString(787215919), StringResources.GetString(787215907)).ToString() != StringResources.GetString(787215930))
                {
                    sStep += StringResources.GetString(787216036);
                    using (ServiceController service = new ServiceController(sServiceName, StringResources.GetString(787216058)))
                    {
                        sStep += StringResources.GetString(787216050);
                        Trace.TraceInformation(StringResources.GetString(787216008));
                        // The raw handle is taken from the open ServiceController, so the call has
                        // to be made inside this using block.
                        ApplyServiceConfig(ServiceNative.ServiceInfoLevel.AutoStart, service.ServiceHandle.DangerousGetHandle());
                        AuditEvents.AuditInfo.ai.SetAudit(AgentIdentity.Agent, EventLogEntryType.Warning, 1019, 0);
                        sStep += StringResources.GetString(787216075);
                    }
                }
                key.Close();
                sStep += StringResources.GetString(787216065);

                // Only the process-exit path asks for a restart. A registry change stops after the
                // start-type step.
                if (bRestartService)
                {
                    sStep += StringResources.GetString(787216087);
                    using (ServiceController service = new ServiceController(sServiceName, StringResources.GetString(787216058)))
                    {
                        sStep += StringResources.GetString(787214637);
                        Trace.TraceInformation(StringResources.GetString(787214627) + AgentIdentity.GetCallerName());
                        // WaitForStatus is given no timeout here, so it blocks until the status is
                        // reached. Stop and Start failures are written to trace and swallowed, so
                        // the 1020 audit below is still recorded.
                        if (service.Status != ServiceControllerStatus.Stopped)
                        {
                            try
                            {
                                Trace.TraceInformation(StringResources.GetString(787214593) + service.Status.ToString());
                                service.Stop();
                                service.WaitForStatus(ServiceControllerStatus.Stopped);
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine(ex.ToString());
                            }
                        }
                        try
                        {
                            service.Start();
                            service.WaitForStatus(ServiceControllerStatus.Running);
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(ex.ToString());
                        }
                        sStep += StringResources.GetString(787214698);
                        AuditEvents.AuditInfo.ai.SetAudit(AgentIdentity.Agent, EventLogEntryType.Warning, 1020, 0);
                    }
                }
            }
            else
            {
                // A missing key is audited as error 1016, and neither the start type nor the
                // service is touched.
                sStep += StringResources.GetString(787202795);
                Trace.TraceInformation(AgentIdentity.GetCallerName() + StringResources.GetString(787214688));
                AuditEvents.AuditInfo.ai.SetAudit(AgentIdentity.Agent, EventLogEntryType.Error, 1016, 0);
            }
        }
        catch (Exception ex)
        {
            // Any exception in the registry or service steps ends up here; it is traced with the
            // step markers so far and audited as 1015.
            sStep += StringResources.GetString(787214766);
            Trace.TraceInformation(sStep);
            Trace.TraceError(AgentIdentity.GetCallerName() + sStep + StringResources.GetString(787214755) + ex.Message + ex.StackTrace);
            AuditEvents.AuditInfo.ai.SetAudit(AgentIdentity.Agent, EventLogEntryType.Error, 1015, 0, ex.Message);
        }
        // The closing marker is traced on every path except the early return taken when tampering
        // protection is off.
        sStep += StringResources.GetString(787214778);
        Trace.TraceInformation(sStep);
    }

    /// <summary>
    /// Returns false unless this is the full version and the config source is RegistryPolicy or
    /// LocalFile; any other source also yields false.
    /// </summary>
    private static bool IsTamperingProtectionEnabled()
    {
        bool bEnabled = false;
        if (!UBSharedLibrary.InterfaceUB.UBAgent.m_bFullVersion)
            return bEnabled;

        if (UBSharedLibrary.InterfaceUB.UBAgent.configSource == TelraLia.AgentProduct.ConfigSource.RegistryPolicy)
        {
            bEnabled = TelraLia.InterfaceUBAgent.ubTi.bTampering;
        }
        else if (UBSharedLibrary.InterfaceUB.UBAgent.configSource == TelraLia.AgentProduct.ConfigSource.LocalFile)
        {
            PrivaLio.AgentState.USBBlockerConfig config = TelraLia.UBAProduct.smConfig.ReadState(TelraLia.UBAProduct.pathConfig);
            bEnabled = config.Configuration.TamperingProtection;
        }
        return bEnabled;
    }

    /// <summary>
    /// Changes only the start type, since every other setting is passed as NoChange or null. A zero
    /// handle returns false without calling the native function; otherwise the native call's result
    /// is returned.
    /// </summary>
    public static bool ApplyServiceConfig(ServiceNative.ServiceInfoLevel startType, IntPtr hService)
    {
        if (hService == IntPtr.Zero)
            return false;

        return ServiceNative.ChangeServiceConfig(hService, ServiceNative.ServiceStartType.NoChange, startType, ServiceNative.ServiceErrorControl.NoChange, null, null, IntPtr.Zero, null, null, null, null);
    }
}
