using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using DriverFilter;
using DriverFilter.CommonTypes;
using Microsoft.Win32;
using Xunit;
using EventHeader = ProtocolConstants.Messages.EventHeader;
using MessageHeader = ProtocolConstants.Messages.MessageHeader;

namespace Tests
{
  // With the installer tests: both install nwxub, so they do not run at the same time.
  [Collection("Driver installs")]
  public class DriverFilterTests
  {
    const string Sid = "S-1-5-21-1004336348-1177238915-682003330-512";
    const int SetInformation = 3, QuerySecurity = 5, QueryEa = 6;

    // The library logs to the event log; Mono keeps it in this folder.
    static DriverFilterTests()
    {
      Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Programs.NewFolder());
    }

    static string[] Log()
    {
      return new EventLog("Application").Entries.Cast<EventLogEntry>().Where(e => e.Source == "DriverFilter").Select(e => e.Message).ToArray();
    }

    static FilterConfiguration Config(params FilterEntry[] entries)
    {
      return new FilterConfiguration { AuditPath = Programs.NewFolder(), ErrorLog = true, FilterEntries = entries.ToList() };
    }

    /// <summary>An event as the driver sends it: header, payload (a set-information class), path and SID.</summary>
    static IntPtr Event(int deviceKind, int removable, string sid = Sid, int infoClass = 1)
    {
      IntPtr data = Marshal.AllocHGlobal(ProtocolConstants.MaxMessageDataLength);
      Marshal.Copy(new byte[ProtocolConstants.MaxMessageDataLength], 0, data, ProtocolConstants.MaxMessageDataLength);
      string path = @"\Device\HarddiskVolume9\docs\a.txt";
      EventHeader header = new EventHeader();
      header.LookupProcessId = Process.GetCurrentProcess().Id;
      header.ProcessId = 0x4D2;
      header.Device.Type = deviceKind;
      header.Device.Removable = removable;
      header.Time.Year = 2024; header.Time.Month = 5; header.Time.Day = 6; header.Time.Hour = 7; header.Time.Minute = 8; header.Time.Second = 9; header.Time.Millisecond = 10;
      header.Path.ByteLength = path.Length * 2;
      header.User.SidByteLength = sid.Length * 2;
      Marshal.StructureToPtr(header, data, false);
      Marshal.WriteInt32(data, Marshal.SizeOf(typeof(EventHeader)), infoClass);
      Marshal.Copy(path.ToCharArray(), 0, data + ProtocolConstants.EventLayout.Strings.Offsets.Path, path.Length);
      Marshal.Copy(sid.ToCharArray(), 0, data + ProtocolConstants.EventLayout.Strings.Offsets.UserSid, sid.Length);
      return data;
    }

    /// <summary>Runs one message through the dispatcher as the port's reply loop does.</summary>
    static bool Dispatch(int messageType, IntPtr data)
    {
      MessageHeader header = new MessageHeader { Magic = 666, MessageType = messageType, ReplyRequired = 1 };
      bool threat;
      Assert.Equal("", MessageProcessor.CheckCfgFile(out threat, ref header, data));
      return threat;
    }

    /// <summary>Ends the audit file and returns its records.</summary>
    static List<string> Records(FilterConfiguration config)
    {
      string name = DriverManager.GetCurrentFileName();
      Assert.True(DriverManager.ChangeAuditFile());
      List<string> records = new List<string>();
      if (name == "")
        return records;
      using (BinaryReader reader = new BinaryReader(File.OpenRead(Path.Combine(config.AuditPath, name)), Encoding.UTF8))
        while (reader.BaseStream.Position < reader.BaseStream.Length)
        {
          reader.ReadInt32();
          records.Add(reader.ReadString());
        }
      return records;
    }

    /// <summary>
    /// True when the filter lets the event into the audit. A refused event's reason is a hidden
    /// string, so that branch stops at the absent resource.
    /// </summary>
    static bool Passes(EventFilter.FilterRules rules, DriverEventBase record)
    {
      Guid id;
      bool logEvent;
      try
      {
        Assert.Equal("", new EventFilter(out id, rules).Evaluate(record, out logEvent, false));
        return logEvent;
      }
      catch (ArgumentNullException)
      {
        return false;
      }
    }

    [Fact]
    public void ConfigSerializer_round_trip_keeps_the_configuration()
    {
      FilterEntry entry = new FilterEntry
      {
        Actions = new List<FilterType> { FilterType.ReadOnly },
        DeviceTypes = new List<DeviceType> { DeviceType.Removable, DeviceType.FileSystemDevice },
        DeviceTypesExclusive = true,
        Events = new List<EventId> { EventId.WritePassed, EventId.AfterWrite },
        Masks = new List<string> { @"E:\*" },
        ProcessNames = new List<string>(),
        Users = new List<SecurityIdentifier> { new SecurityIdentifier(Sid) },
        AccessMasks = new List<AccessMask> { AccessMask.WriteData | AccessMask.Delete },
      };
      FilterConfiguration config = new FilterConfiguration { AuditPath = @"C:\Windows\Audit", NoAudit = true, AuditBufferSize = 512, EqualAuditMessagesInterval = 7, FilterEntries = new List<FilterEntry> { entry } };

      string xml;
      Assert.Equal("", ConfigSerializer.SerializeConfig(out xml, config));
      Assert.DoesNotContain("xmlns:xsd", xml);
      FilterConfiguration read;
      Assert.Equal("", ConfigSerializer.DeserializeConfig(out read, xml));

      Assert.Equal(@"C:\Windows\Audit", read.AuditPath);
      Assert.True(read.NoAudit);
      Assert.Equal(512, read.AuditBufferSize);
      Assert.Equal(7, read.EqualAuditMessagesInterval);
      FilterEntry back = Assert.Single(read.FilterEntries);
      Assert.Equal(entry.Actions, back.Actions);
      Assert.Equal(entry.DeviceTypes, back.DeviceTypes);
      Assert.True(back.DeviceTypesExclusive);
      Assert.Equal(entry.Events, back.Events);
      Assert.Equal(entry.Masks, back.Masks);
      Assert.Null(back.ProcessNames);
      Assert.Equal(entry.Users, back.Users);
      Assert.Equal(entry.AccessMasks, back.AccessMasks);
    }

    [Fact]
    public void DeserializeConfig_of_a_file_path_instead_of_xml_gives_the_error_and_a_default_configuration()
    {
      FilterConfiguration read;
      Assert.NotEqual("", ConfigSerializer.DeserializeConfig(out read, @"C:\Program Files\Agent\filter.xml"));
      Assert.NotNull(read);
      Assert.Null(read.FilterEntries);
    }

    [Fact]
    public void ParseFileName_reads_the_time_of_an_audit_file_name_only()
    {
      DateTime time;
      Assert.True(DriverManager.ParseFileName("FSC-Audit2007-08-09-09-57-23-214.bin", out time));
      Assert.Equal(new DateTime(2007, 8, 9, 9, 57, 23, 214), time);
      Assert.False(DriverManager.ParseFileName("FSC-Audit2007-08-09.bin", out time));
      Assert.False(DriverManager.ParseFileName("Audit2007-08-09-09-57-23-214.bin", out time));
      Assert.False(DriverManager.ParseFileName("FSC-Audit2007-13-09-09-57-23-214.bin", out time));
    }

    [Fact]
    public void IsInstalled_after_the_installer_stops_at_the_device_list_that_Mono_lacks()
    {
      Assert.Equal(0, Programs.Run(DriverSetupTests.Package("nwxub"), "/i nwxub"));
      using (RegistryKey service = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\nwxub"))
        Assert.Equal("0.0.0.0", service.GetValue("DriverVersion"));

      // ServiceController.GetDevices is not implemented by Mono: the check ends there, not installed.
      Version version;
      Assert.False(DriverManager.IsInstalled(ProductType.Workstation, out version));
      Assert.Null(version);
    }

    [Fact]
    public void Start_and_Stop_of_the_workstation_driver_stop_at_the_service_that_Mono_does_not_control()
    {
      Assert.True(DriverManager.UpdateConfiguration(Config(new FilterEntry { Actions = new List<FilterType> { FilterType.Deny } })));
      Assert.True(Dispatch(QueryEa, Event(2, 1)));
      Assert.NotEqual("", DriverManager.GetCurrentFileName());
      int before = Log().Length;

      int lastRecordId = 41;
      Assert.False(DriverManager.Start(ref lastRecordId, ProductType.Workstation, Config()));
      Assert.Equal(41, lastRecordId);
      // Stop ends the audit file before it reaches the service.
      DriverManager.Stop();
      Assert.Equal("", DriverManager.GetCurrentFileName());

      string[] log = Log().Skip(before).ToArray();
      Assert.Equal(2, log.Length);
      Assert.StartsWith("DriverManager.Start(): " + Messages.ERR_START_FILTER_DRIVER + "System.NotImplementedException", log[0]);
      Assert.StartsWith("DriverManager.Stop(): " + Messages.ERR_STOP_FILTER_DRIVER + "System.NotImplementedException", log[1]);
    }

    [Fact]
    public void UpdateConfiguration_gives_the_port_its_rules_and_its_records_go_to_the_current_audit_file()
    {
      FilterConfiguration config = Config(new FilterEntry { DeviceTypes = new List<DeviceType> { DeviceType.Removable }, Actions = new List<FilterType> { FilterType.Deny } });
      Assert.True(DriverManager.UpdateConfiguration(config));
      Assert.True(DriverManager.ChangeAuditFile());
      Assert.Equal("", DriverManager.GetCurrentFileName());

      Assert.True(Dispatch(QueryEa, Event(2, 1)));
      DateTime time;
      Assert.True(DriverManager.ParseFileName(DriverManager.GetCurrentFileName(), out time));
      Assert.InRange(time, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);

      string record = Assert.Single(Records(config));
      Assert.Equal("", DriverManager.GetCurrentFileName());
      Assert.StartsWith("D:20240506T070809.10,E:" + (short)EventId.QueryEA + ",p:" + Environment.MachineName + ",U:" + Sid + ",", record);
      Assert.EndsWith(@",PP:DR,P:\Device\HarddiskVolume9\docs\a.txt,FP:0,#", record);

      // A refused configuration leaves the rules in force.
      FilterConfiguration refused = Config();
      refused.AuditFileSize = -1;
      Assert.False(DriverManager.UpdateConfiguration(refused));
      Assert.True(Dispatch(QueryEa, Event(2, 1)));
    }

    [Fact]
    public void An_entrys_actions_decide_block_and_audit()
    {
      FilterConfiguration config = Config(new FilterEntry { Actions = new List<FilterType> { FilterType.ReadOnly } });
      Assert.True(DriverManager.UpdateConfiguration(config));
      Assert.True(Dispatch(SetInformation, Event(2, 1)));
      Assert.False(Dispatch(QuerySecurity, Event(2, 1)));
      Assert.Equal(new[] { (short)EventId.SetOtherInformation, (short)EventId.QuerySecurity }, Records(config).Select(r => short.Parse(r.Split(',')[1].Substring(2))));

      config = Config(new FilterEntry { Actions = new List<FilterType> { FilterType.Pass } }, new FilterEntry { Actions = new List<FilterType> { FilterType.Deny } });
      Assert.True(DriverManager.UpdateConfiguration(config));
      Assert.False(Dispatch(SetInformation, Event(2, 1)));
      Assert.Empty(Records(config));

      config.NoAudit = true;
      config.FilterEntries.Reverse();
      Assert.True(DriverManager.UpdateConfiguration(config));
      Assert.True(Dispatch(SetInformation, Event(2, 1)));
      Assert.Empty(Records(config));
    }

    [Fact]
    public void Without_entries_the_block_all_switches_decide_and_SkipBlocking_only_audits()
    {
      FilterConfiguration config = Config();
      config.BlockAllWrite = true;
      Assert.True(DriverManager.UpdateConfiguration(config));
      Assert.True(Dispatch(SetInformation, Event(2, 1)));
      Assert.False(Dispatch(QuerySecurity, Event(2, 1)));
      Assert.Single(Records(config));

      config.BlockAllRead = true;
      config.SkipBlocking = true;
      Assert.True(DriverManager.UpdateConfiguration(config));
      Assert.False(Dispatch(QuerySecurity, Event(2, 1)));
      Assert.Contains(",E:" + (short)EventId.QuerySecurity + ",", Assert.Single(Records(config)));
    }

    [Fact]
    public void Records_with_a_file_ended_between_them_land_in_separate_files()
    {
      FilterConfiguration config = Config(new FilterEntry { Actions = new List<FilterType> { FilterType.Deny } });
      Assert.True(DriverManager.UpdateConfiguration(config));
      List<string> names = new List<string>();
      for (int i = 0; i < 20; i++)
      {
        Assert.True(Dispatch(QueryEa, Event(2, 1)));
        names.Add(DriverManager.GetCurrentFileName());
        Assert.True(DriverManager.ChangeAuditFile());
      }
      Assert.Equal(names.Count, Directory.GetFiles(config.AuditPath).Length);
      DateTime time;
      Assert.All(names, name => Assert.True(DriverManager.ParseFileName(name, out time)));
      Assert.Equal(names.OrderBy(name => name, StringComparer.Ordinal), names);
    }

    [Fact]
    public void An_unknown_message_type_is_the_error_that_stops_the_port()
    {
      MessageHeader header = new MessageHeader { Magic = 666, MessageType = 11 };
      bool threat;
      Assert.Equal("Unknown message type 11", MessageProcessor.CheckCfgFile(out threat, ref header, Event(2, 1)));
    }

    static EventFilter.FilterRules Devices(bool inverted, params DeviceType[] types)
    {
      return new EventFilter.FilterRules { DeviceTypes = types.ToList(), DeviceTypesInverted = inverted };
    }

    static EventFilter.FilterRules Events(bool inverted, params EventId[] ids)
    {
      return new EventFilter.FilterRules { EventIds = ids.ToList(), EventIdsInverted = inverted };
    }

    [Fact]
    public void EventFilter_device_and_event_rules_match_the_listed_values_or_All_and_invert()
    {
      Assert.True(DriverManager.UpdateConfiguration(Config()));
      DriverEventBase removable = new SecurityQueryEvent(Event(2, 1));
      Assert.True(Passes(Devices(false, DeviceType.Removable), removable));
      Assert.True(Passes(Devices(false, DeviceType.All), removable));
      Assert.False(Passes(Devices(false, DeviceType.Local, DeviceType.Network), removable));
      Assert.False(Passes(Devices(true, DeviceType.Removable), removable));
      Assert.True(Passes(Devices(false, DeviceType.Network), new SecurityQueryEvent(Event(3, 0))));

      Assert.True(Passes(Events(false, EventId.QuerySecurity), removable));
      Assert.True(Passes(Events(false, EventId.All), removable));
      Assert.False(Passes(Events(false, EventId.QueryEA), removable));
      Assert.True(Passes(Events(true, EventId.QueryEA), removable));
    }

    [Fact]
    public void EventFilter_user_rules_compare_the_SID_and_let_an_event_without_one_pass_only_with_WritePartialRecords()
    {
      FilterConfiguration config = Config();
      Assert.True(DriverManager.UpdateConfiguration(config));
      EventFilter.FilterRules users = new EventFilter.FilterRules { UserSids = new List<SecurityIdentifier> { new SecurityIdentifier(Sid) } };
      Assert.True(Passes(users, new QueryEventHandler(Event(2, 1))));
      Assert.False(Passes(users, new QueryEventHandler(Event(2, 1, "S-1-5-18"))));
      users.UserSidsInverted = true;
      Assert.True(Passes(users, new QueryEventHandler(Event(2, 1, "S-1-5-18"))));

      Assert.False(Passes(users, new QueryEventHandler(Event(2, 1, ""))));
      config.WritePartialRecords = true;
      Assert.True(DriverManager.UpdateConfiguration(config));
      Assert.True(Passes(users, new QueryEventHandler(Event(2, 1, ""))));
    }

    [Fact]
    public void EventFilter_skips_access_rules_for_events_without_access_and_user_name_rules_when_names_are_not_resolved()
    {
      FilterConfiguration config = Config();
      config.SkipResolvingUserNames = true;
      Assert.True(DriverManager.UpdateConfiguration(config));
      DriverEventBase record = new QueryEventHandler(Event(2, 1));
      Assert.True(Passes(new EventFilter.FilterRules { AccessMasks = new List<AccessMask> { AccessMask.WriteData } }, record));
      Assert.True(Passes(new EventFilter.FilterRules { ProcessNames = new List<string> { @"DOMAIN\someone" } }, record));

      config.SkipResolvingUserNames = false;
      Assert.True(DriverManager.UpdateConfiguration(config));
      Assert.False(Passes(new EventFilter.FilterRules { ProcessNames = new List<string> { @"DOMAIN\someone" } }, record));
    }

    [Fact]
    public void EventFilter_mask_and_process_rules_stop_at_hidden_strings()
    {
      Assert.True(DriverManager.UpdateConfiguration(Config()));
      DriverEventBase record = new QueryEventHandler(Event(2, 1));
      Guid id;
      bool logEvent;
      foreach (EventFilter.FilterRules rules in new[] {
        new EventFilter.FilterRules { PathPatterns = new List<string> { @"\Device\*" } },
        new EventFilter.FilterRules { ImageNames = new List<string> { "mono" } },
        new EventFilter.FilterRules { ImagePatterns = new List<string> { "*" } } })
        Assert.Throws<ArgumentNullException>(() => new EventFilter(out id, rules).Evaluate(record, out logEvent, false));
    }
  }
}
