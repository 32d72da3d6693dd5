using System;
using System.Runtime.InteropServices;
using System.Text;

namespace UBSharedLibrary
{
	/// <summary>
	/// The setupapi and cfgmgr32 calls that enumerate, describe and eject devices. Device
	/// information sets are held as int, as the callers hold them.
	/// </summary>
	public static class SetupAPI
	{
		public const int CR_SUCCESS = 0;
		/// <summary>Size in bytes of DATA_BUFFER.</summary>
		public const int DATA_BUFFER_SIZE = 1024;

		/// <summary>Results of SetupDiEnumDeviceInfo.</summary>
		public static class EnumDeviceInfoResult
		{
			public const int EmptyInfoList = 0;
			public const int DeviceFound = 1;
		}

		[Flags]
		public enum ClassDevsFlags
		{
			Present = 0x2,
			AllClasses = 0x4
		}

		public enum RegPropertyType
		{
			SPDRP_DEVICEDESC = 0x0,
			SPDRP_HARDWAREID = 0x1,
			SPDRP_CLASS = 0x7,
			SPDRP_CLASSGUID = 0x8,
			SPDRP_DRIVER = 0x9,
			SPDRP_FRIENDLYNAME = 0xC,
			SPDRP_LOCATION_INFORMATION = 0xD,
			SPDRP_PHYSICAL_DEVICE_OBJECT_NAME = 0xE,
			SPDRP_ENUMERATOR_NAME = 0x16
		}

		public enum PNP_VETO_TYPE
		{
			Ok,
			TypeUnknown,
			LegacyDevice,
			PendingClose,
			WindowsApp,
			WindowsService,
			OutstandingOpen,
			Device,
			Driver,
			IllegalDeviceRequest,
			InsufficientPower,
			NonDisableable,
			LegacyDriver,
			InsufficientRights
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct SP_DEVINFO_DATA
		{
			public int cbSize;
			public Guid ClassGuid;
			public int DevInst;
			public IntPtr Reserved;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct DATA_BUFFER
		{
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = DATA_BUFFER_SIZE / 2)]
			public string Buffer;
		}

		[DllImport("setupapi.dll", CharSet = CharSet.Unicode, EntryPoint = "SetupDiGetClassDevsW")]
		public static extern unsafe int SetupDiGetClassDevs(Guid* classGuid, char* enumerator, void* hwndParent, ClassDevsFlags flags);

		[DllImport("setupapi.dll")]
		public static extern int SetupDiEnumDeviceInfo(int deviceInfoSet, int memberIndex, ref SP_DEVINFO_DATA deviceInfoData);

		[DllImport("setupapi.dll", CharSet = CharSet.Unicode, EntryPoint = "SetupDiGetDeviceRegistryPropertyW")]
		public static extern int SetupDiGetDeviceRegistryProperty(int deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, RegPropertyType property,
			int[] propertyRegDataType, ref DATA_BUFFER propertyBuffer, int propertyBufferSize, ref int requiredSize);

		[DllImport("setupapi.dll")]
		public static extern int SetupDiDestroyDeviceInfoList(int deviceInfoSet);

		[DllImport("cfgmgr32.dll")]
		public static extern int CM_Get_DevNode_Status(ref int status, ref int problemNumber, int devInst, int flags);

		[DllImport("cfgmgr32.dll")]
		public static extern int CM_Get_Parent(ref int parentDevInst, int devInst, int flags);

		[DllImport("cfgmgr32.dll", CharSet = CharSet.Unicode, EntryPoint = "CM_Get_Device_IDW")]
		public static extern int CM_Get_Device_ID(int devInst, StringBuilder buffer, int bufferLen, int flags);

		[DllImport("cfgmgr32.dll", CharSet = CharSet.Unicode, EntryPoint = "CM_Request_Device_EjectW")]
		public static extern int CM_Request_Device_Eject(int devInst, out PNP_VETO_TYPE vetoType, StringBuilder vetoName, int nameLength, int flags);

		[DllImport("cfgmgr32.dll", CharSet = CharSet.Unicode, EntryPoint = "CM_Query_And_Remove_SubTreeW")]
		public static extern int CM_Query_And_Remove_SubTree(int ancestorDevInst, out PNP_VETO_TYPE vetoType, StringBuilder vetoName, int nameLength, int flags);
	}
}
