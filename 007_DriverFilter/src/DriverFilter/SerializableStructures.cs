using System.Collections.Generic;
using DriverFilter.CommonTypes;

// The XML form of the configuration written and read by ConfigSerializer: the same fields, with
// the users' SIDs kept as strings.
namespace DriverFilter.SerializableStructures
{
	public class SerializableFilterConfiguration
	{
		public string AuditPath;
		public bool SkipBlocking;
		public bool SkipResolvingUserNames;
		public bool ConvertFileNames;
		public int AuditBufferSize;
		public bool ErrorLog;
		public int ErrorLogSize;
		public int ErrorLogBackupsCount;
		public bool KernelErrorLog;
		public bool WritePartialRecords;
		public int UsersCacheSize;
		public int ProcessesCacheSize;
		public int UsersCacheUpdateInterval;
		public int ProcessesCacheUpdateInterval;
		public int VolumesCacheUpdateInterval;
		public bool ErrorLogKernelDiagnosticInfo;
		public int AuditFileSize;
		public int ErrorLogKernelDiagnosticInfoInterval;
		public bool AuditUserDomainProperty;
		public bool AuditSeconds1970Property;
		public bool BlockAllRead;
		public bool BlockAllWrite;
		public bool NoAudit;
		public int MessagesQueueSize;
		public bool DetailedDiagnosticInfoReport;
		public bool DetailedMessageReport;
		public int EqualAuditMessagesInterval;
		public List<SerializableFilterEntry> FilterEntries;
	}

	public class SerializableFilterEntry
	{
		public List<FilterType> Actions;
		public List<DeviceType> DeviceTypes;
		public bool DeviceTypesExclusive;
		public List<EventId> Events;
		public bool EventsExclusive;
		public List<string> ImagePaths;
		public bool ImagePathsExclusive;
		public List<string> Masks;
		public bool MasksExclusive;
		public List<string> ProcessNames;
		public bool ProcessNamesExclusive;
		public List<string> UserNames;
		public bool UserNamesExclusive;
		public List<string> Users;
		public bool UsersExclusive;
		public List<AccessMask> AccessMasks;
		public bool AccessMasksExclusive;
	}
}
