using System.Collections.Generic;
using System.Security.Principal;

// Types shared by the library and its callers (the agent's AuditFilterManager): the filter
// configuration handed to DriverManager and ConfigSerializer, and the values its entries list.
namespace DriverFilter.CommonTypes
{
	/// <summary>
	/// Kind of a file-system event. The numeric value is written into audit records ("E:").
	/// </summary>
	public enum EventId : short
	{
		All,
		Error,
		InternalSkipNonRW,
		InternalSkipPreCreate,
		ReadPassed,
		ReadBlocked,
		WritePassed,
		WriteBlocked,
		WriteDenied,
		ReadWritePassed,
		ReadWriteBlocked,
		CreateAllowed,
		CreateBlocked,
		CreateExisting,
		CreateIfNotExists,
		CreateIfNotExistsDenied,
		CreateLink,
		OpenExisting,
		OpenExistingDenied,
		OpenNotExisting,
		DeleteAllowed,
		DeleteBlocked,
		DeleteDenied,
		Rename,
		SetBasicInformation,
		SetDispositionInformation,
		SetOtherInformation,
		SetSecurity,
		QuerySecurity,
		QueryEA,
		BeforeRead,
		AfterRead,
		BeforeWrite,
		AfterWrite,
		AfterCreateOpen,
		AfterCreateResult
	}

	/// <summary>
	/// Device an event happened on; All matches every device in a filter entry.
	/// </summary>
	public enum DeviceType
	{
		Unknown,
		Local,
		Removable,
		Network,
		Optical,
		All,
		FileSystemDevice
	}

	/// <summary>
	/// File access rights, compared with the access an event requested.
	/// </summary>
	[System.Flags]
	public enum AccessMask
	{
		ReadData = 0x1,
		WriteData = 0x2,
		AppendData = 0x4,
		Execute = 0x20,
		WriteAttributes = 0x100,
		Delete = 0x10000,
		WriteDac = 0x40000,
		WriteOwner = 0x80000,
		GenericWrite = 0x40000000
	}

	/// <summary>
	/// What is done with an event that a filter entry matches: Pass lets it through unaudited,
	/// NotGeneratedMinusBlock audits it without blocking, ReadOnly blocks its writes, Deny and
	/// BlockAndNotify block and audit it.
	/// </summary>
	public enum FilterType
	{
		Pass,
		NotGeneratedMinusBlock,
		ReadOnly,
		Deny,
		BlockAndNotify
	}

	/// <summary>
	/// The product whose filter driver is meant; the workstation agent is the USB blocker.
	/// </summary>
	public enum ProductType
	{
		FileServerChangeReporter,
		UsbBlocker,
		Workstation = UsbBlocker
	}

	public class FilterConfiguration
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
		public List<FilterEntry> FilterEntries;
	}

	/// <summary>
	/// One rule of the configuration. A null list does not restrict; an Exclusive flag makes its
	/// list name the values that do not match.
	/// </summary>
	public class FilterEntry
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
		public List<SecurityIdentifier> Users;
		public bool UsersExclusive;
		public List<AccessMask> AccessMasks;
		public bool AccessMasksExclusive;
	}
}
