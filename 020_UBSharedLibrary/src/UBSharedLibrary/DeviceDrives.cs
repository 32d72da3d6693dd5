using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace UBSharedLibrary
{
	/// <summary>
	/// Drive prefixes ("E:") of the volumes that a device carries, found in the device tree
	/// (cfgmgr32) and matched with the drive letters' device objects (kernel32).
	/// </summary>
	public static class DeviceDrives
	{
		const int CR_SUCCESS = 0;
		const int CM_DRP_PHYSICAL_DEVICE_OBJECT_NAME = 0x0F;
		const int CM_GETIDLIST_FILTER_REMOVALRELATIONS = 0x04;

		[DllImport("cfgmgr32.dll")]
		static extern int CM_Get_Child(out int child, int devInst, int flags);

		[DllImport("cfgmgr32.dll")]
		static extern int CM_Get_Sibling(out int sibling, int devInst, int flags);

		[DllImport("cfgmgr32.dll", CharSet = CharSet.Unicode)]
		static extern int CM_Get_Device_ID(int devInst, StringBuilder buffer, int length, int flags);

		[DllImport("cfgmgr32.dll", CharSet = CharSet.Unicode)]
		static extern int CM_Get_Device_ID_List_Size(out int length, string filter, int flags);

		[DllImport("cfgmgr32.dll", CharSet = CharSet.Unicode)]
		static extern int CM_Get_Device_ID_List(string filter, char[] buffer, int length, int flags);

		[DllImport("cfgmgr32.dll", CharSet = CharSet.Unicode)]
		static extern int CM_Locate_DevNode(out int devInst, string deviceId, int flags);

		[DllImport("cfgmgr32.dll", CharSet = CharSet.Unicode)]
		static extern int CM_Get_DevNode_Registry_Property(int devInst, int property, out int type, StringBuilder buffer, ref int length, int flags);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		static extern int QueryDosDevice(string deviceName, StringBuilder targetPath, int max);

		/// <summary>
		/// The prefixes of the drives whose volumes belong to the device, to its children, or to
		/// what Windows removes together with them (a disk's volumes).
		/// </summary>
		public static List<string> GetDrivePrefixes(int devInst)
		{
			Dictionary<string, string> drives = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			for (char letter = 'A'; letter <= 'Z'; letter++)
			{
				StringBuilder target = new StringBuilder(1024);
				if (QueryDosDevice(letter + ":", target, target.Capacity) != 0 && !drives.ContainsKey(target.ToString()))
					drives.Add(target.ToString(), letter + ":");
			}
			List<string> prefixes = new List<string>();
			Collect(devInst, drives, prefixes);
			return prefixes;
		}

		static void Collect(int devInst, Dictionary<string, string> drives, List<string> prefixes)
		{
			AddDrive(devInst, drives, prefixes);
			StringBuilder id = new StringBuilder(1024);
			int length;
			if (CM_Get_Device_ID(devInst, id, id.Capacity, 0) == CR_SUCCESS
				&& CM_Get_Device_ID_List_Size(out length, id.ToString(), CM_GETIDLIST_FILTER_REMOVALRELATIONS) == CR_SUCCESS && length > 1)
			{
				char[] list = new char[length];
				if (CM_Get_Device_ID_List(id.ToString(), list, length, CM_GETIDLIST_FILTER_REMOVALRELATIONS) == CR_SUCCESS)
				{
					foreach (string related in new string(list).Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries))
					{
						int relatedInst;
						if (CM_Locate_DevNode(out relatedInst, related, 0) == CR_SUCCESS)
							AddDrive(relatedInst, drives, prefixes);
					}
				}
			}
			int child;
			for (int result = CM_Get_Child(out child, devInst, 0); result == CR_SUCCESS; result = CM_Get_Sibling(out child, child, 0))
				Collect(child, drives, prefixes);
		}

		static void AddDrive(int devInst, Dictionary<string, string> drives, List<string> prefixes)
		{
			StringBuilder name = new StringBuilder(1024);
			int length = name.Capacity * 2;
			int type;
			string drive;
			if (CM_Get_DevNode_Registry_Property(devInst, CM_DRP_PHYSICAL_DEVICE_OBJECT_NAME, out type, name, ref length, 0) == CR_SUCCESS
				&& drives.TryGetValue(name.ToString(), out drive) && !prefixes.Contains(drive))
				prefixes.Add(drive);
		}
	}
}
