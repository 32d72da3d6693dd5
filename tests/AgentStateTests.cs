using System;
using System.Globalization;
using System.IO;
using System.Text;
using PrivaLio.AgentState;
using PrivaLio.UB;
using Xunit;

namespace Tests
{
  public class AgentStateTests
  {
    [Fact]
    public void The_agent_state_file_reads_back_as_the_console_reads_it()
    {
      StateOfAgent state = new StateOfAgent();
      USBBlockerState blocker = state.USBBlockerState;
      DateTime now = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
      blocker.Version.Version = "4.0.1";
      blocker.Monitoring.Time = now.ToString(XSGlobals.sDateFormat);
      blocker.AgentState = USBAgentStateEnum.WaitingForUpdatesToBeApplied;
      Device device = new Device("Disk drives", 12, 7);
      device.Blocked = true;
      device.PluggedInBy.Name = @"DOMAIN\ann";
      blocker.Environ.Devices.Add(device);
      blocker.Environ.RegistredUsers.Add(new RegistredUser(@"DOMAIN\ann", "CONSOLE", "S-1-5-21-1-2-3-1001"));
      DeviceType disks = new DeviceType();
      disks.DisplayName = "Disk drives";
      disks.SystemNames.Add("DiskDrive");
      blocker.Configuration.BlockDevClasses.Devices.Add(disks);
      blocker.Configuration.BlackDevices.Add(new BWDevice("Disk drives", "0019E06B", "1642", "0951", "lost"));
      state.WELVEVIKState.Environ.Power.UpdateRunningState = WURunningEnum.Running;
      string path = Path.Combine(Programs.NewFolder(), "state.xml");

      new StateManager<StateOfAgent>(state).Save(path);
      string text = File.ReadAllText(path);
      StateOfAgent read = new StateManager<StateOfAgent>(new StateOfAgent())
        .ReadState(new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(text))));

      Assert.Contains("!DOCTYPE AGENTINFO", text);
      USBBlockerState back = read.USBBlockerState;
      Assert.Equal("4.0.1", back.Version.Version);
      Assert.Equal(USBAgentStateEnum.WaitingForUpdatesToBeApplied, back.AgentState);
      DateTime time;
      Assert.True(DateTime.TryParseExact(back.Monitoring.Time, XSGlobals.sDateFormat, new DateTimeFormatInfo(), DateTimeStyles.AssumeUniversal, out time));
      Assert.Equal(now, time.ToUniversalTime());
      Device deviceBack = Assert.Single(back.Environ.Devices);
      Assert.True(deviceBack.Blocked);
      Assert.Equal(12, deviceBack.DevInst);
      Assert.Equal(@"DOMAIN\ann", deviceBack.PluggedInBy.Name);
      Assert.Equal("CONSOLE", Assert.Single(back.Environ.RegistredUsers).Session);
      Assert.Equal("DiskDrive", Assert.Single(Assert.Single(back.Configuration.BlockDevClasses.Devices).SystemNames));
      Assert.Equal("0951", Assert.Single(back.Configuration.BlackDevices).Port);
      Assert.Equal(WURunningEnum.Running, read.WELVEVIKState.Environ.Power.UpdateRunningState);
      Assert.Equal("4.0.1", new StateManager<StateOfAgent>(new StateOfAgent()).ReadState(path).USBBlockerState.Version.Version);
    }
  }
}
