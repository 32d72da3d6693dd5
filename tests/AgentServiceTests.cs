using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using Microsoft.Win32;
using TelraLia;
using Xunit;

namespace Tests
{
  public class AgentServiceTests
  {
    static AgentServiceTests()
    {
      // The dialogs' clients ask for ensureSecurity, which Mono refuses; this client does not.
      ChannelServices.RegisterChannel(new IpcClientChannel(), false);
    }

    /// <summary>The agent service as the README starts it: mono-service, in the foreground.</summary>
    static Process StartService()
    {
      ProcessStartInfo start = new ProcessStartInfo("mono-service",
        "--no-daemon -l:" + Path.Combine(Programs.NewFolder(), "agent.lock") + " -d:" + Programs.Output + " 005_USBBlocker.exe");
      start.UseShellExecute = false;
      start.EnvironmentVariables["MONO_IOMAP"] = "all";
      return Process.Start(start);
    }

    static T Connect<T>(string url) where T : MarshalByRefObject
    {
      return (T)Activator.GetObject(typeof(T), url);
    }

    [Fact]
    public void The_service_serves_both_dialogs_and_stops_cleanly()
    {
      using (Process service = StartService())
      {
        WELVEVIK.WelvevikGuiIPC countdown = Connect<WELVEVIK.WelvevikGuiIPC>("ipc://EllaVanWelvevikGuiIPC/EllaVanWelvevikGuiIPC");
        int postponed = -1;
        for (int tries = 0; tries < 60 && postponed == -1; tries++)
        {
          try { postponed = countdown.PostponeClick(30); }
          catch (System.Runtime.Remoting.RemotingException) { Thread.Sleep(500); }
        }
        Assert.Equal(0, postponed);

        USBBlocker.Unlocker unlocker = Connect<USBBlocker.Unlocker>("ipc://EllaVanWelvevikGuiIPC/Unlocker");
        Assert.False(unlocker.PasswordIsTrue("not the code"));

        Process.Start("kill", "-TERM " + service.Id).WaitForExit();
        Assert.True(service.WaitForExit(30000));
        Assert.Equal(0, service.ExitCode);
      }
    }

    [Fact]
    public void Stored_registration_and_licence_values_pass_neither_check()
    {
      AgentProduct product = new WPMAProduct();
      using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + product.sRootRegKey))
        key.SetValue("SID", "0;1");
      using (RegistryKey key = Registry.LocalMachine.CreateSubKey(product.pathLicenseTargetHKLM))
        key.SetValue("License", "any");

      Assert.False(LicenseValidator.IsMachineRegistered(false, product));
      Assert.False(LicAgentHelper.CheckLicenseOfAgent(product, false, true));
      Assert.True(product.m_bFullVersion);
    }
  }
}
