/*
 * Converts filter configurations to and from XML, and manages the driver service and its
 * communication port. ConfigSerializer copies every field between the runtime FilterConfiguration
 * and a serializable mirror type, then uses XmlSerializer on that mirror. DriverManager keeps the
 * service name chosen by Start in a static field. Stop later uses that field to shut down the port
 * and stop the service. Most methods report failure through an error string, empty on success, or
 * through a false return after logging; Start and Stop catch every exception themselves.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Win32;

#pragma warning disable 1591 // Missing XML comment for publicly visible type or member

/// <summary>
/// Handler whose payload handling ignores the payload and only records the event kind as QueryEA.
/// </summary>
internal sealed class QueryEventHandler : DriverEventBase
{
	internal QueryEventHandler(IntPtr payload) : base(payload)
	{
	}

	protected override void HandlePayload(IntPtr payload)
	{
		EventKind = DriverFilter.CommonTypes.EventId.QueryEA;
	}
}

// ReSharper disable once CheckNamespace
namespace DriverFilter
{
	public static class ConfigSerializer
	{
		/// <summary>
		/// Returns an empty string on success with the XML in Result; on any exception Result is
		/// null and the exception text is returned.
		/// </summary>
		public static string SerializeConfig(out string Result, CommonTypes.FilterConfiguration Config)
		{
			try
			{
				// The scalar fields copied here must match the set copied back in
				// DeserializeConfig, or a setting will not survive a round trip.
				SerializableStructures.SerializableFilterConfiguration serializableConfig = new SerializableStructures.SerializableFilterConfiguration();
				serializableConfig.AuditPath = Config.AuditPath;
				serializableConfig.SkipBlocking = Config.SkipBlocking;
				serializableConfig.SkipResolvingUserNames = Config.SkipResolvingUserNames;
				serializableConfig.ConvertFileNames = Config.ConvertFileNames;
				serializableConfig.AuditBufferSize = Config.AuditBufferSize;
				serializableConfig.ErrorLog = Config.ErrorLog;
				serializableConfig.ErrorLogSize = Config.ErrorLogSize;
				serializableConfig.ErrorLogBackupsCount = Config.ErrorLogBackupsCount;
				serializableConfig.KernelErrorLog = Config.KernelErrorLog;
				serializableConfig.WritePartialRecords = Config.WritePartialRecords;
				serializableConfig.UsersCacheSize = Config.UsersCacheSize;
				serializableConfig.ProcessesCacheSize = Config.ProcessesCacheSize;
				serializableConfig.UsersCacheUpdateInterval = Config.UsersCacheUpdateInterval;
				serializableConfig.ProcessesCacheUpdateInterval = Config.ProcessesCacheUpdateInterval;
				serializableConfig.VolumesCacheUpdateInterval = Config.VolumesCacheUpdateInterval;
				serializableConfig.ErrorLogKernelDiagnosticInfo = Config.ErrorLogKernelDiagnosticInfo;
				serializableConfig.AuditFileSize = Config.AuditFileSize;
				serializableConfig.ErrorLogKernelDiagnosticInfoInterval = Config.ErrorLogKernelDiagnosticInfoInterval;
				serializableConfig.AuditUserDomainProperty = Config.AuditUserDomainProperty;
				serializableConfig.AuditSeconds1970Property = Config.AuditSeconds1970Property;
				serializableConfig.BlockAllRead = Config.BlockAllRead;
				serializableConfig.BlockAllWrite = Config.BlockAllWrite;
				serializableConfig.NoAudit = Config.NoAudit;
				serializableConfig.MessagesQueueSize = Config.MessagesQueueSize;
				serializableConfig.DetailedDiagnosticInfoReport = Config.DetailedDiagnosticInfoReport;
				serializableConfig.DetailedMessageReport = Config.DetailedMessageReport;
				serializableConfig.EqualAuditMessagesInterval = Config.EqualAuditMessagesInterval;

				// The mirror always gets non-null lists, even for null source lists, so a null
				// list and an empty list both serialize as an empty element.
				serializableConfig.FilterEntries = new List<SerializableStructures.SerializableFilterEntry>();
				if (Config.FilterEntries != null)
				{
					foreach (CommonTypes.FilterEntry entry in Config.FilterEntries)
					{
						SerializableStructures.SerializableFilterEntry filterEntry = new SerializableStructures.SerializableFilterEntry();

						filterEntry.Actions = new List<CommonTypes.FilterType>();
						if (entry.Actions != null)
							filterEntry.Actions.AddRange(entry.Actions);

						filterEntry.DeviceTypes = new List<CommonTypes.DeviceType>();
						if (entry.DeviceTypes != null)
							filterEntry.DeviceTypes.AddRange(entry.DeviceTypes);

						filterEntry.DeviceTypesExclusive = entry.DeviceTypesExclusive;

						filterEntry.Events = new List<CommonTypes.EventId>();
						if (entry.Events != null)
							filterEntry.Events.AddRange(entry.Events);

						filterEntry.EventsExclusive = entry.EventsExclusive;

						filterEntry.ImagePaths = new List<string>();
						if (entry.ImagePaths != null)
							filterEntry.ImagePaths.AddRange(entry.ImagePaths);

						filterEntry.ImagePathsExclusive = entry.ImagePathsExclusive;

						filterEntry.Masks = new List<string>();
						if (entry.Masks != null)
							filterEntry.Masks.AddRange(entry.Masks);

						filterEntry.MasksExclusive = entry.MasksExclusive;

						filterEntry.ProcessNames = new List<string>();
						if (entry.ProcessNames != null)
							filterEntry.ProcessNames.AddRange(entry.ProcessNames);

						filterEntry.ProcessNamesExclusive = entry.ProcessNamesExclusive;

						filterEntry.UserNames = new List<string>();
						if (entry.UserNames != null)
							filterEntry.UserNames.AddRange(entry.UserNames);

						filterEntry.UserNamesExclusive = entry.UserNamesExclusive;

						// SIDs are stored as their string form (the S-1-... text), because
						// SecurityIdentifier itself is not XML-serializable; DeserializeConfig
						// parses them back.
						filterEntry.Users = new List<string>();
						if (entry.Users != null)
						{
							foreach (SecurityIdentifier si in entry.Users)
								filterEntry.Users.Add(si.Value);
						}

						filterEntry.UsersExclusive = entry.UsersExclusive;

						filterEntry.AccessMasks = new List<CommonTypes.AccessMask>();
						if (entry.AccessMasks != null)
							filterEntry.AccessMasks.AddRange(entry.AccessMasks);

						filterEntry.AccessMasksExclusive = entry.AccessMasksExclusive;

						serializableConfig.FilterEntries.Add(filterEntry);
					}
				}

				// StringWriter reports UTF-16, so the XML declaration written here names utf-16;
				// DeserializeConfig reads through a TextReader, where that declaration has no
				// effect.
				StringWriter sw = new StringWriter(CultureInfo.InvariantCulture);
				XmlSerializer serializer = new XmlSerializer(typeof (SerializableStructures.SerializableFilterConfiguration));
				serializer.Serialize(sw, serializableConfig);
				// Only the xsd namespace declaration text is removed from the output; the xsi
				// declaration stays.
				Result = sw.ToString().Replace(@"xmlns:xsd=""http://www.w3.org/2001/XMLSchema""", @"");
				sw.Close();

				return string.Empty;
			}
			catch (Exception e)
			{
				Result = null;
				return e.ToString();
			}
		}

		/// <summary>
		/// Returns an empty string on success. On failure, Result is a new default configuration,
		/// never null, and the exception text is returned.
		/// </summary>
		public static string DeserializeConfig(out CommonTypes.FilterConfiguration Result, string ConfigString)
		{
			try
			{
				// Null or empty input counts as success and yields a default configuration.
				if (string.IsNullOrEmpty(ConfigString))
				{
					Result = new CommonTypes.FilterConfiguration();
					return string.Empty;
				}

				byte[] data = Encoding.UTF8.GetBytes(ConfigString);

				MemoryStream ms = new MemoryStream(data);
				XmlReaderSettings readerSettings = new XmlReaderSettings();
				// With DTDs prohibited, input containing a DOCTYPE throws, and the catch below
				// reports it. With no resolver, no external resources are fetched.
				readerSettings.DtdProcessing = DtdProcessing.Prohibit;
				readerSettings.XmlResolver = null;
				XmlReader reader = XmlReader.Create(new StringReader(ConfigString), readerSettings);
				XmlSerializer serializer = new XmlSerializer(typeof (SerializableStructures.SerializableFilterConfiguration));
				SerializableStructures.SerializableFilterConfiguration serializableConfig = (SerializableStructures.SerializableFilterConfiguration)serializer.Deserialize(reader);
				reader.Close();
				ms.Close();

				CommonTypes.FilterConfiguration config = new CommonTypes.FilterConfiguration();
				config.AuditPath = serializableConfig.AuditPath;
				config.SkipBlocking = serializableConfig.SkipBlocking;
				config.SkipResolvingUserNames = serializableConfig.SkipResolvingUserNames;
				config.ConvertFileNames = serializableConfig.ConvertFileNames;
				config.AuditBufferSize = serializableConfig.AuditBufferSize;
				config.ErrorLog = serializableConfig.ErrorLog;
				config.ErrorLogSize = serializableConfig.ErrorLogSize;
				config.ErrorLogBackupsCount = serializableConfig.ErrorLogBackupsCount;
				config.KernelErrorLog = serializableConfig.KernelErrorLog;
				config.WritePartialRecords = serializableConfig.WritePartialRecords;
				config.UsersCacheSize = serializableConfig.UsersCacheSize;
				config.ProcessesCacheSize = serializableConfig.ProcessesCacheSize;
				config.UsersCacheUpdateInterval = serializableConfig.UsersCacheUpdateInterval;
				config.ProcessesCacheUpdateInterval = serializableConfig.ProcessesCacheUpdateInterval;
				config.VolumesCacheUpdateInterval = serializableConfig.VolumesCacheUpdateInterval;
				config.ErrorLogKernelDiagnosticInfo = serializableConfig.ErrorLogKernelDiagnosticInfo;
				config.AuditFileSize = serializableConfig.AuditFileSize;
				config.ErrorLogKernelDiagnosticInfoInterval = serializableConfig.ErrorLogKernelDiagnosticInfoInterval;
				config.AuditSeconds1970Property = serializableConfig.AuditSeconds1970Property;
				config.AuditUserDomainProperty = serializableConfig.AuditUserDomainProperty;
				config.BlockAllRead = serializableConfig.BlockAllRead;
				config.BlockAllWrite = serializableConfig.BlockAllWrite;
				config.NoAudit = serializableConfig.NoAudit;
				config.EqualAuditMessagesInterval = serializableConfig.EqualAuditMessagesInterval;
				config.MessagesQueueSize = serializableConfig.MessagesQueueSize;
				config.DetailedDiagnosticInfoReport = serializableConfig.DetailedDiagnosticInfoReport;
				config.DetailedMessageReport = serializableConfig.DetailedMessageReport;

				// Unlike serialization, missing or empty lists come back as null rather than
				// empty, so an entry with an empty list returns with that list set to null.
				if (serializableConfig.FilterEntries != null && serializableConfig.FilterEntries.Count != 0)
				{
					config.FilterEntries = new List<CommonTypes.FilterEntry>();

					foreach (SerializableStructures.SerializableFilterEntry serializableEntry in serializableConfig.FilterEntries)
					{
						CommonTypes.FilterEntry entry = new CommonTypes.FilterEntry();

						if (serializableEntry.Actions != null && serializableEntry.Actions.Count != 0)
						{
							entry.Actions = new List<CommonTypes.FilterType>();
							foreach (CommonTypes.FilterType filterType in serializableEntry.Actions)
								entry.Actions.Add(filterType);
						}

						if (serializableEntry.DeviceTypes != null && serializableEntry.DeviceTypes.Count != 0)
						{
							entry.DeviceTypes = new List<CommonTypes.DeviceType>();
							foreach (CommonTypes.DeviceType deviceType in serializableEntry.DeviceTypes)
								entry.DeviceTypes.Add(deviceType);
						}

						entry.DeviceTypesExclusive = serializableEntry.DeviceTypesExclusive;

						if (serializableEntry.Events != null && serializableEntry.Events.Count != 0)
						{
							entry.Events = new List<CommonTypes.EventId>();
							foreach (CommonTypes.EventId eventId in serializableEntry.Events)
								entry.Events.Add(eventId);
						}

						entry.EventsExclusive = serializableEntry.EventsExclusive;

						if (serializableEntry.ImagePaths != null && serializableEntry.ImagePaths.Count != 0)
						{
							entry.ImagePaths = new List<string>();
							foreach (string imagePath in serializableEntry.ImagePaths)
								entry.ImagePaths.Add(imagePath);
						}

						entry.ImagePathsExclusive = serializableEntry.ImagePathsExclusive;

						if (serializableEntry.Masks != null && serializableEntry.Masks.Count != 0)
						{
							entry.Masks = new List<string>();
							foreach (string mask in serializableEntry.Masks)
								entry.Masks.Add(mask);
						}

						entry.MasksExclusive = serializableEntry.MasksExclusive;

						if (serializableEntry.ProcessNames != null && serializableEntry.ProcessNames.Count != 0)
						{
							entry.ProcessNames = new List<string>();
							foreach (string processName in serializableEntry.ProcessNames)
								entry.ProcessNames.Add(processName);
						}

						entry.ProcessNamesExclusive = serializableEntry.ProcessNamesExclusive;

						if (serializableEntry.UserNames != null && serializableEntry.UserNames.Count != 0)
						{
							entry.UserNames = new List<string>();
							foreach (string userName in serializableEntry.UserNames)
								entry.UserNames.Add(userName);
						}

						entry.UserNamesExclusive = serializableEntry.UserNamesExclusive;

						// A string that is not a valid SID makes the SecurityIdentifier
						// constructor throw, which discards the whole configuration through the
						// catch.
						if (serializableEntry.Users != null && serializableEntry.Users.Count != 0)
						{
							entry.Users = new List<SecurityIdentifier>();
							foreach (string securityIdentifier in serializableEntry.Users)
								entry.Users.Add(new SecurityIdentifier(securityIdentifier));
						}

						entry.UsersExclusive = serializableEntry.UsersExclusive;

						if (serializableEntry.AccessMasks != null && serializableEntry.AccessMasks.Count != 0)
						{
							entry.AccessMasks = new List<CommonTypes.AccessMask>();
							foreach (CommonTypes.AccessMask accessMask in serializableEntry.AccessMasks)
								entry.AccessMasks.Add(accessMask);
						}

						entry.AccessMasksExclusive = serializableEntry.AccessMasksExclusive;

						config.FilterEntries.Add(entry);
					}
				}

				Result = config;
				return string.Empty;
			}
			catch (Exception e)
			{
				Result = new CommonTypes.FilterConfiguration();
				return e.ToString();
			}
		}
	}

	public static class DriverManager
	{
		/// <summary>
		/// Set by Start and read by Stop, so Stop touches the service only after a successful
		/// product lookup in an earlier Start.
		/// </summary>
		private static string PortName;

		/// <summary>
		/// LastRecordId is both input and output: it seeds AuditRecordStore before the port starts
		/// and is read back from it afterwards. Returns false, after logging, on any failure.
		/// </summary>
		public static bool Start(ref int LastRecordId, CommonTypes.ProductType Product, CommonTypes.FilterConfiguration Config)
		{
			try
			{
				// A product not listed here leaves PortName unchanged, so the empty check below
				// rejects it only when no earlier call has set PortName.
				switch (Product)
				{
					case CommonTypes.ProductType.FileServerChangeReporter:
						PortName = ProductInformation.FSCBDaemonName;
						break;
					case CommonTypes.ProductType.UsbBlocker:
						PortName = ProductInformation.USBBDaemonName;
						break;
				}

				if (string.IsNullOrEmpty(PortName))
				{
					Logger.WriteError("DriverManager.Start(): ", Messages.ERR_WRONG_PRODUCT_TYPE);
					return false;
				}

				ServiceController driverService = new ServiceController(PortName);

				// Only a stopped service is started and a running one is used as is. Any pending
				// or paused state is rejected, because the port is started only against a service
				// that is stopped or running.
				switch (driverService.Status)
				{
					case ServiceControllerStatus.Stopped:
						try
						{
							driverService.Start();
						}
						catch (Exception e)
						{
							Logger.WriteError("DriverManager.Start(): ", Messages.ERR_START_FILTER_DRIVER + e);
							driverService.Dispose();
							return false;
						}
						break;
					case ServiceControllerStatus.Running:
						break;
					default:
						Logger.WriteError("DriverManager.Start(): ", Messages.ERR_WRONG_FILTER_DRIVER_STATE);
						driverService.Dispose();
						return false;
				}

				driverService.Dispose();

				// The record id is stored before the port starts, and the audit queue is cleared
				// with false just before StartPort.
				AuditRecordStore.SetLastRecordId(LastRecordId);

				FeatureFlags.ClearAuditQueue(false);

				// The service is already disposed here; the port is opened by name, using the same
				// name as the service.
				string errorString = MinifilterPort.StartPort(PortName, Config);
				if (!string.IsNullOrEmpty(errorString))
				{
					Logger.WriteError("DriverManager.Start(): ", Messages.ERR_SEND_MESSAGE_TO_FILTER + errorString);
					return false;
				}

				LastRecordId = AuditRecordStore.GetLastRecordId();

				return true;
			}
			catch (Exception e)
			{
				Logger.WriteError("DriverManager.Start(): ", Messages.ERR_START_FILTER_DRIVER + e);
				return false;
			}
		}

		/// <summary>
		/// The port is shut down before the service is stopped. Every exception is logged, so
		/// callers never see a throw.
		/// </summary>
		public static void Stop()
		{
			try
			{
				MinifilterPort.Shutdown();

				// This error string is checked only on the path where it is overwritten by
				// ResetDriverWorkingCount.
				string errorString = AuditRecordStore.IncrementStopDriverWorkingCount();

				if (!string.IsNullOrEmpty(PortName))
				{
					ServiceController driverService = new ServiceController(PortName);

					ServiceControllerStatus status = driverService.Status;

					if (status != ServiceControllerStatus.Stopped)
					{
						if (status == ServiceControllerStatus.Running)
						{
							try
							{
								driverService.Stop();
							}
							catch (Exception e)
							{
								Logger.WriteError("DriverManager.Stop(): ", Messages.ERR_STOP_FILTER_DRIVER + e);
							}
						}
						else
						{
							Logger.WriteError("DriverManager.Stop(): ", Messages.ERR_WRONG_FILTER_DRIVER_STATE);

							FeatureFlags.ClearAuditQueue(true);

							errorString = FeatureFlags.ResetDriverWorkingCount();
							if (!string.IsNullOrEmpty(errorString))
							{
								Logger.WriteError("DriverManager.Stop(): ", Messages.ERR_FAILED_INSTALLER_ACTION + errorString);
							}
						}
					}

					driverService.Dispose();
				}
			}
			catch (Exception e)
			{
				Logger.WriteError("DriverManager.Stop(): ", Messages.ERR_STOP_FILTER_DRIVER + e);
			}
		}

		/// <summary>
		/// With the error flag set to true, any call to this method fails to compile, so callers
		/// must use the configuration field.
		/// </summary>
		[Obsolete("Use ErrorLog field in FilterConfiguration structure", true)]
		public static void EnableLog(bool Enable)
		{
			Logger.EnableEventLog(Enable);
		}

		[Obsolete("Use KernelErrorLog field in FilterConfiguration structure", true)]
		public static void EnableDriverErrorsLogging(bool Enable)
		{
			Logger.EnableDriverLog(Enable);
		}

		public static void WriteDiagnosticInformationToLog()
		{
			AuditWriter.WriteDiagnosticInformation(false);
		}

		/// <summary>
		/// Checks the configuration, which then gives the port its filters; nothing is sent to the
		/// driver here. Returns false and logs the reason when validation fails.
		/// </summary>
		public static bool UpdateConfiguration(CommonTypes.FilterConfiguration Config)
		{
			// Success means CheckConfig returned null or an empty string; any other text is logged
			// and gives false.
			string errorString = ConfigValidator.CheckConfig(Config);
			if (!string.IsNullOrEmpty(errorString))
			{
				Logger.WriteError("DriverManager.UpdateConfiguration(): ", Messages.ERR_UPDATE_CONFIG + errorString);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Success depends only on IncrementStopDriverWorkingCount returning null or empty; the
		/// returned error text is logged on failure.
		/// </summary>
		public static bool ChangeAuditFile()
		{
			string errorString = AuditRecordStore.IncrementStopDriverWorkingCount();
			if (!string.IsNullOrEmpty(errorString))
			{
				Logger.WriteError("DriverManager.ChangeAuditFile(): ", Messages.ERR_FILE_CHANGE + errorString);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns true only when a driver service with the product's name exists and its registry
		/// entry holds a parsable DriverVersion.
		/// </summary>
		public static bool IsInstalled(CommonTypes.ProductType Product, out Version InstalledVersion)
		{
			// An unlisted product leaves this empty, and the lookup below then runs against the
			// empty name.
			string serviceName = string.Empty;

			try
			{
				switch (Product)
				{
					case CommonTypes.ProductType.FileServerChangeReporter:
						serviceName = ProductInformation.FSCBDaemonName;
						break;
					case CommonTypes.ProductType.UsbBlocker:
						serviceName = ProductInformation.USBBDaemonName;
						break;
				}

				// GetDevices lists driver services only, so a normal Win32 service with the same
				// name is not found.
				ServiceController[] installedDevices = ServiceController.GetDevices();
				foreach (ServiceController device in installedDevices)
				{
					// The name match ignores case and uses the current culture.
					if (string.Compare(device.ServiceName, serviceName, true, CultureInfo.CurrentCulture) == 0)
					{
						// A missing key makes key null and throws, and a non-string DriverVersion
						// value throws on the cast; both end in the empty catch and report not
						// installed. A found service without a DriverVersion value also counts as
						// not installed.
						RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + serviceName);

						string buildVersion = (string)key.GetValue("DriverVersion");

						key.Close();

						if (string.IsNullOrEmpty(buildVersion))
						{
							InstalledVersion = null;
							return false;
						}

						InstalledVersion = new Version(buildVersion);
						return true;
					}
				}
			}
			catch
			{
			}

			InstalledVersion = null;
			return false;
		}

		//-----------------------------------------------------------------------
        // Summary:
        //     Gets datetime in audit file name. 
        //
        // Parameters:
        //   FileName: name of audit file.
        //   
        //   Result:    false if audit file name does not correspond.
		//------------------------------------------------------------------------
		public static bool ParseFileName(string FileName, out DateTime Result)
		{
			try
			{
				// The name must start with the nine-character prefix and end in .bin; otherwise
				// Result is set to the current time and false is returned.
				if (string.IsNullOrEmpty(FileName) || !FileName.StartsWith(@"FSC-Audit") || !FileName.EndsWith(@".bin"))
				{
					Result = DateTime.Now;
					return false;
				}

				// The 23 characters after the prefix are the timestamp. For
				// "FSC-Audit2007-08-09-09-57-23-214.bin", this gives "2007-08-09-09-57-23-214". A
				// name too short for this makes Substring throw, which the catch turns into false.
				string value = FileName.Substring(9, 23);

				// 2007-08-09-09-57-23-214
				DateTime val = DateTime.ParseExact(value, @"yyyy-MM-dd-HH-mm-ss-fff", CultureInfo.InvariantCulture);
				Result = val;

				return true;
			}
			catch
			{
				// On failure, Result is the current time and not a value from the name, so callers
				// must check the return value before using Result.
				Result = DateTime.Now;
				return false;
			}
		}

		//-----------------------------------------------------------------------
        // Summary:
        //     Gets name of current audit file.
		//------------------------------------------------------------------------
		public static string GetCurrentFileName()
		{
			// The name comes from AuditRecordStore.QueryAuditFile and is returned as is.
			return AuditRecordStore.QueryAuditFile();
		}
	}
}
