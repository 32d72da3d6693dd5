/*
 * Wraps one entry of a SetupAPI device information set as a USBDevice. The constructor enumerates
 * the entry, reads its registry properties and classifies its enumerator and class names. It then
 * parses vendor and product tokens from the device ID through USBInterfaceInfo and matches the
 * device to a configured device type. IsBlockDevType compares that type with the types chosen in
 * InterfaceUB.ubTi, and Eject asks Plug and Play to remove the device, recording failures in
 * actionErrors instead of throwing. Status, problem and removability are queried live on each
 * call, and DeviceDescription gathers everything into diagnostic text for the error traces.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.IO;

namespace UBSharedLibrary
{
	public class USBDevice
	{
		/// <summary>
		/// Filled by SetupDiEnumDeviceInfo in the constructor and passed by ref to every property
		/// query, so it must be populated before GetRegistryProperty or any node query runs.
		/// </summary>
		SetupAPI.SP_DEVINFO_DATA devInfoData;
		public DateTime connectingTime = DateTime.MinValue;
		public string pluggedInBySid = String.Empty;
		public string pluggedInByName = String.Empty;
		/// <summary>
		/// Copied from devInfoData only when enumeration succeeds; otherwise it stays 0, as do the
		/// other readonly fields that are set only on success.
		/// </summary>
		public readonly int devInst;
		public readonly int parentDevInst;
		public readonly int PnPHandle;
		public readonly int resultEnumDeviceInfo;
		public readonly string enumeratorName;
		public readonly string devClass;
		public readonly string devDesc;
		public readonly string driver;
		public readonly string hardwareID;
		public readonly string phisicalName;
		public readonly string locationInfo;
		public readonly bool isUSBname;
		public readonly bool isUSBclass;
		public readonly bool is1394name;
		public readonly bool is1394class;
		public readonly string GUID;
		public string friendlyName;
		public bool isRemovable;
		/// <summary>
		/// Holds a default DeviceType until SetSupportedDevType runs, which happens only for
		/// devices that pass the enumerator check in the constructor.
		/// </summary>
		public PrivaLio.UB.DeviceType supportedType = new PrivaLio.UB.DeviceType();
		public bool mustBeBlocked = false;
		public bool MasksBlockedOnly;
		public string actionReason = String.Empty;
		public string actionErrors = String.Empty;
		public bool IsReallyBlocked = false;
		public string AllowReason = String.Empty;
		public string BlockReason = String.Empty;
		public bool JustConnected = false;
		/// <summary>
		/// The placeholder holds no "VID_", "VEN_", "PID_" or "PROD_" token and no backslash, so
		/// every parsed field stays empty until the constructor replaces it.
		/// </summary>
		public USBInterfaceInfo vendorInfo = new USBInterfaceInfo(@"S/R/V/C/I");
		public bool Allowed = false;
		/// <summary>
		/// Shared by all instances and advanced with Interlocked so concurrent Eject calls each get
		/// a distinct number.
		/// </summary>
		static int ejectionNumber;

		/// <summary>
		/// Shared by all instances, so the 10-second popup throttle in Eject applies across
		/// devices, not per device.
		/// </summary>
		static DateTime lastTime = DateTime.MinValue;

		/// <summary>
		/// Walks the supported types in order and takes the first whose system name matches the
		/// GUID, class or location info, ignoring case; a copy is stored so later changes stay per
		/// device.
		/// </summary>
		public void SetSupportedDevType()
		{
			bool found = false;
			foreach (var ubDevType in InterfaceUB.ubTi.supportedDevTypes.Devices)
			{
				foreach (var against in ubDevType.SystemNames)
				{
					if (against.ToUpper() == GUID.ToUpper() || against.ToUpper() == devClass.ToUpper() || against.ToUpper() == locationInfo.ToUpper())
					{
						// For a device whose location info is "VOLUME" in any case, only an entry
						// spelled exactly "VOLUME" may match; other entries that matched, for
						// example by GUID, are skipped.
						if (locationInfo.ToUpper() == "VOLUME" && against != "VOLUME")
							continue;
						supportedType = ubDevType.Clone();
						found = true;
						break;
					}
				}
				if (found) break;
			}
			// With no match the device gets a type named "Other Plug and Play devices" whose only
			// system name is "Other", so it is blocked only if a chosen type also lists "Other".
			if (!found)
			{
				PrivaLio.UB.DeviceType other = new PrivaLio.UB.DeviceType();
				other.DisplayName = "Other Plug and Play devices";
				var others = new List<string>();
				others.Add("Other");
				other.SystemNames = others;
				supportedType = other;
			}
		}

		/// <summary>
		/// Returns true as soon as any system name of any chosen type equals any system name of
		/// supportedType, ignoring case; an empty chosen list gives false.
		/// </summary>
		public bool IsBlockDevType()
		{
			foreach (var type in InterfaceUB.ubTi.chosenDevTypes.Devices)
			{
				foreach (var chosenGUID in type.SystemNames)
				{
					foreach (var USBDevGUID in supportedType.SystemNames)
					{
						if (USBDevGUID.ToUpper() == chosenGUID.ToUpper())
							return true;
					}
				}
			}

			return false;
		}

		public USBDevice(int PnPHandle, int devIndex)
		{
			this.PnPHandle = PnPHandle;
			devInfoData = new SetupAPI.SP_DEVINFO_DATA();
			// cbSize must be set to the structure size before enumeration, because SetupAPI checks
			// it.
			devInfoData.cbSize = (int)Marshal.SizeOf(devInfoData);
			resultEnumDeviceInfo = SetupAPI.SetupDiEnumDeviceInfo(PnPHandle, devIndex, ref devInfoData);

			// A result of 1 means the entry exists; any other result leaves every property unset.
			if (resultEnumDeviceInfo == 1)
			{
				devInst = devInfoData.DevInst;
				parentDevInst = GetParentDevInstance();

				friendlyName = GetRegistryProperty(SetupAPI.RegPropertyType.SPDRP_FRIENDLYNAME);
				GUID = GetRegistryProperty(SetupAPI.RegPropertyType.SPDRP_CLASSGUID);

				enumeratorName = GetRegistryProperty(SetupAPI.RegPropertyType.SPDRP_ENUMERATOR_NAME);
				isUSBname = IsUSBe(enumeratorName);

				devClass = GetRegistryProperty(SetupAPI.RegPropertyType.SPDRP_CLASS);
				isUSBclass = IsUSBc(devClass);

				is1394name = Is1394e(enumeratorName);
				is1394class = Is1394c(devClass);

				// Devices whose enumerator name passes neither check stop here, leaving devDesc,
				// driver, hardwareID, phisicalName and locationInfo null, vendorInfo as the
				// placeholder, isRemovable false and supportedType unmatched.
				if (!(isUSBname || is1394name)) return;

				devDesc = GetRegistryProperty(SetupAPI.RegPropertyType.SPDRP_DEVICEDESC);
				driver = GetRegistryProperty(SetupAPI.RegPropertyType.SPDRP_DRIVER);
				hardwareID = GetRegistryProperty(SetupAPI.RegPropertyType.SPDRP_HARDWAREID);
				phisicalName = GetRegistryProperty(SetupAPI.RegPropertyType.SPDRP_PHYSICAL_DEVICE_OBJECT_NAME);
				locationInfo = GetRegistryProperty(SetupAPI.RegPropertyType.SPDRP_LOCATION_INFORMATION);

				var deviceID = DeviceID();

				vendorInfo = new USBInterfaceInfo(deviceID);

				isRemovable = IsRemovable();
				// Must run after locationInfo is read, because the matching compares against it.
				SetSupportedDevType();
			}
		}

		public SetupAPI.SP_DEVINFO_DATA deviceInfoData
		{
			get
			{
				return devInfoData;
			}
		}

		/// <summary>
		/// The return code and required size are not examined, so the result is whatever the buffer
		/// holds after the call.
		/// </summary>
		public string GetRegistryProperty(SetupAPI.RegPropertyType Property)
		{
			int i = 0;
			var buffer = new SetupAPI.DATA_BUFFER();

			int result = SetupAPI.SetupDiGetDeviceRegistryProperty(
				this.PnPHandle,
				ref this.devInfoData,
				Property,
				null,
				ref buffer,
				SetupAPI.DATA_BUFFER_SIZE,
				ref i);

			return buffer.Buffer;
		}

		public int Status()
		{
			int status = 0;
			int problem = 0;
			// The call's result is ignored; if it fails, status and problem keep 0. This also
			// holds in Problem, IsRemovable and IsHeldForEject.
			int result = SetupAPI.CM_Get_DevNode_Status(ref status, ref problem, this.devInfoData.DevInst, 0);
			return status;
		}

		public int Problem()
		{
			int status = 0;
			int problem = 0;
			int result = SetupAPI.CM_Get_DevNode_Status(ref status, ref problem, this.devInfoData.DevInst, 0);
			return problem;
		}


		bool IsRemovable()
		{
			int status = 0;
			int problem = 0;
			int result = SetupAPI.CM_Get_DevNode_Status(ref status, ref problem, this.devInfoData.DevInst, 0);
			// Tests bit 0x4000 of the node status; with a status of 0 the result is false.
			return (status & 0x4000) != 0;
		}

		public bool IsHeldForEject()
		{
			int status = 0;
			int problem = 0;
			int result = SetupAPI.CM_Get_DevNode_Status(ref status, ref problem, this.devInfoData.DevInst, 0);
			return problem == 47;
		}

		static bool IsUSBe(string name)
		{
			return (name.ToUpper().StartsWith("USBSTOR") && name.Length >= 3);

		}

		static bool IsUSBc(string name)
		{
			return (name.ToUpper().StartsWith("USBSTOR") && name.Length >= 3);
		}

		static bool Is1394e(string name)
		{
			// Because && binds tighter than ||, this is true when the name starts with "SBP2", or
			// when it contains "USBSTOR" and has at least 3 characters.
			return (name.ToUpper().StartsWith("SBP2") || name.ToUpper().Contains("USBSTOR") && name.Length >= 3);
		}

		static bool Is1394c(string name)
		{
			return (name.ToUpper().Contains("USBSTOR") && name.Length >= 3);
		}

		int GetParentDevInstance()
		{
			// Starts at -1 and returns whatever CM_Get_Parent leaves in it; a non-success code is
			// only traced.
			int res = -1;

			try
			{
				int Status = SetupAPI.CM_Get_Parent(ref res, this.devInfoData.DevInst, 0);

				if (Status != SetupAPI.CR_SUCCESS)
					Trace.WriteLine("DevInstance = " + Status.ToString());
			}
			catch (Exception x)
			{
				var mess = "Ошибка получения родительского атрибута CM_Get_Parent" + Environment.NewLine;
				Trace.TraceError(mess + Environment.NewLine + DeviceDescription() + Environment.NewLine + x.ToString());
			}
			return res;
		}

		public string DeviceID()
		{
			StringBuilder device_id = new StringBuilder(4096);
			int res = SetupAPI.CM_Get_Device_ID(devInfoData.DevInst, device_id, device_id.Capacity, 0);
			// On failure the returned text "Error N" contains no backslash or ID tokens, so
			// USBInterfaceInfo parses every field as empty.
			if (res != 0)
				return "Error " + res.ToString();
			return device_id.ToString();
		}

		public void Eject()
		{
			var ejNumber = Interlocked.Increment(ref ejectionNumber);
			var TID = ejectionNumber;
			var mess = string.Empty;

			try
			{
				// A device already held for eject is left alone, so no second eject request is
				// made.
				if (IsHeldForEject())
					return;

				// The popup throttle uses lastTime, which is updated only when a popup is shown.
				// Devices ejected within 10 seconds of a shown popup are ejected silently.
				if ((DateTime.Now - lastTime).TotalSeconds > 10)
				{
					Trace.WriteLine("Processing IsReallyBlocked state, BlockMessage:" + InterfaceUB.ubTi.bBlockMessage.ToString());
					if (InterfaceUB.ubTi.bBlockMessage && JustConnected)
					{

						lastTime = DateTime.Now;
						Trace.WriteLine("Showing blocked popup");
						string balloon = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\";

						var formattedMessage = string.Format(balloon, InterfaceUB.ubTi.strBlockMessage, InterfaceUB.UBAgent.productname);
						var messageToShow = "Popup: " + formattedMessage;
						Trace.WriteLine(messageToShow);
						UBUserActionsPipe.ShowBalloonStatic();
					}
					else
						Trace.WriteLine("Muting message");

				}
				else
				{
					Trace.WriteLine("Skipping IsReallyBlocked state");
				}

				Trace.TraceInformation("TID:" + TID.ToString() + "; ID:" + this.GUID);
				StringBuilder VetoName = new StringBuilder(1024);
				SetupAPI.PNP_VETO_TYPE vetoType;
				int ejectResult = SetupAPI.CM_Request_Device_Eject
						(
							this.deviceInfoData.DevInst, out vetoType, VetoName, VetoName.Capacity, 0
						);
				Trace.WriteLine("TID:" + TID.ToString() + ";JC:" + JustConnected.ToString());
				// If the eject request fails, code 51 falls back to CM_Query_And_Remove_SubTree,
				// whose failure throws. Any other code throws only when no veto was reported; a
				// vetoed request falls through to the veto check below.
				if (ejectResult != SetupAPI.CR_SUCCESS)
				{
					Trace.WriteLine("eject result: " + ejectResult.ToString() + " stopping device");

					// 51 - трабл
					if (ejectResult == 51)
					{
						ejectResult = SetupAPI.CM_Query_And_Remove_SubTree
						(
							this.deviceInfoData.DevInst, out vetoType, VetoName, VetoName.Capacity, 0
						);
						if (ejectResult != SetupAPI.CR_SUCCESS)
						{
							Trace.WriteLine("force trouble: " + ejectResult.ToString() + " stopping device");

							throw new Win32Exception(ejectResult);
						}
					}
					else if (vetoType == SetupAPI.PNP_VETO_TYPE.Ok)
						throw new Win32Exception(ejectResult);

				}
				// After the fallback call, vetoType holds that call's result, so a veto reported
				// there also ends here as "Block failed" with the veto type name.
				if (vetoType != SetupAPI.PNP_VETO_TYPE.Ok)
				{
					string message = "Block failed " + vetoType.ToString();
					throw new Exception(message);
				}
				actionErrors = string.Empty;
				mess = String.Empty;

				Trace.TraceInformation("blocked OK");

			}
			catch (Exception x)
			{
				mess = "Полное имя устройства: " + x.Message;
				actionErrors = mess;
				Trace.TraceError(mess + Environment.NewLine + x.StackTrace + Environment.NewLine + DeviceDescription());
			}
		}

		/// <summary>
		/// Each line calls live queries such as Problem, Status, IsHeldForEject and IsBlockDevType.
		/// If any of them throws, the text built so far is returned and the exception is only
		/// traced.
		/// </summary>
		public string DeviceDescription()
		{
			String mess = String.Empty;

			try
			{

				mess = mess + Environment.NewLine + " Device details";
				mess = mess + Environment.NewLine + " Problem code             :" + Problem();
				mess = mess + Environment.NewLine + " Device status            :" + Status();

				mess = mess + Environment.NewLine + " Vendor/Model             :" + vendorInfo.number;
				mess = mess + Environment.NewLine + " Model/Product ID         :" + vendorInfo.pid;
				mess = mess + Environment.NewLine + " Vendor/Product ID        :" + vendorInfo.VendorId;
				mess = mess + Environment.NewLine + " Vendor/Product Text      :" + vendorInfo.prod;
				mess = mess + Environment.NewLine + " Vendor/Model ID          :" + vendorInfo.VendorName;

				mess = mess + Environment.NewLine + " Plugged in by user       :" + pluggedInByName;
				mess = mess + Environment.NewLine + " Plugged in by user SID   :" + pluggedInBySid;
				mess = mess + Environment.NewLine + " Action errors            :" + actionErrors;
				mess = mess + Environment.NewLine + " Allow/Block rule         :" + actionReason;
				mess = mess + Environment.NewLine + " Connected time           :" + connectingTime;
				mess = mess + Environment.NewLine + " Is held for eject        :" + IsHeldForEject();
				mess = mess + Environment.NewLine + " Must be blocked          :" + mustBeBlocked;
				mess = mess + Environment.NewLine + " Block device type        :" + IsBlockDevType();

				mess = mess + Environment.NewLine + " Enumearator name         :" + enumeratorName;
				mess = mess + Environment.NewLine + " Device class             :" + devClass;
				mess = mess + Environment.NewLine + " GUID                     :" + GUID;
				mess = mess + Environment.NewLine + " Friendly name            :" + friendlyName;
				mess = mess + Environment.NewLine + " Device description       :" + devDesc;
				mess = mess + Environment.NewLine + " Location information    :" + locationInfo;
				mess = mess + Environment.NewLine + " Hardware ID              :" + hardwareID;
				mess = mess + Environment.NewLine + " Physical device name     :" + phisicalName;
				mess = mess + Environment.NewLine + " Driver                   :" + driver;

				mess = mess + Environment.NewLine + " DevInst                  :" + devInst;
				mess = mess + Environment.NewLine + " DevInst of parent        :" + parentDevInst;
				mess = mess + Environment.NewLine + " Is removable             :" + isRemovable;
				mess = mess + Environment.NewLine + " Is USB Class             :" + isUSBclass;
				mess = mess + Environment.NewLine + " Is USB enumerator name  :" + isUSBname;

				mess = mess + Environment.NewLine;
			}
			catch (Exception x)
			{
				Trace.TraceInformation(x.ToString());
			}
			return mess;

		}
	}

	public class USBInterfaceInfo
	{
		public string VendorId = String.Empty;
		public string VendorName = String.Empty;
		public string pid = String.Empty;
		public string prod = String.Empty;
		public string number = String.Empty;


		/// <summary>
		/// Parses a device ID. For example, "USBSTOR\DISK&amp;VEN_ABC&amp;PROD_XYZ&amp;REV_1\99"
		/// gives VendorName "abc", prod "xyz", empty VendorId and pid, and number "99".
		/// </summary>
		public USBInterfaceInfo(string realPath)
		{
			VendorId = GetConcreteBetween(realPath, "VID_", "&");
			VendorName = GetConcreteBetween(realPath, "VEN_", "&");
			pid = GetConcreteBetween(realPath, "PID_", "&");
			prod = GetConcreteBetween(realPath, "PROD_", "&");

			try
			{
				int numberIdx = realPath.LastIndexOf('\\');
				// Without a backslash, number keeps its empty value.
				if (numberIdx > -1) number = realPath.Substring(numberIdx + 1);
			}
			catch (Exception)
			{

				number = "Undefined";
			}
		}

		/// <summary>
		/// Matching ignores case, and the returned text is lowercase. Failed argument checks are
		/// caught and returned as "Device ID error : ..." text, which happens, for example, for an
		/// empty test string.
		/// </summary>
		private string GetConcreteBetween(string test, string begin, string end)
		{
			string strInfo = String.Empty;

			try
			{
				if (test == null)
					throw new ArgumentNullException("source");
				if (test.Length == 0)
					throw new ArgumentException("", "source");
				if (begin == null)
					throw new ArgumentNullException("begin");
				if (begin.Length == 0)
					throw new ArgumentException("", "begin");
				if (end == null)
					throw new ArgumentNullException("end");
				if (end.Length == 0)
					throw new ArgumentException("", "end");

				string sourceLow = test.ToLower();
				begin = begin.ToLower();
				end = end.ToLower();

				int beginIndex = sourceLow.IndexOf(begin);
				int endIndex = -1;

				if (beginIndex > -1)
				{
					// Each character of end acts as a delimiter, and the loop keeps the earliest
					// one found after beginIndex; if none is found the result stays empty.
					endIndex = sourceLow.IndexOf(end[0], beginIndex);

					for (int i = 1; i < end.Length; i++)
					{
						int cur = sourceLow.IndexOf(end[i], beginIndex);

						if (cur > -1 && endIndex > -1 && cur < endIndex) endIndex = cur;
						else
							if (endIndex == -1) endIndex = cur;
					}

					if (endIndex > -1)
					{
						// For "x\VID_1A2B&PID_3" with begin "VID_", beginIndex is 2 and endIndex
						// is 10, so 4 characters from index 6 give "1a2b".
						strInfo = sourceLow.Substring(beginIndex + begin.Length, endIndex - beginIndex - begin.Length);
					}
				}
			}

			catch (Exception x)
			{
				strInfo = "Device ID error : " + x.Message;
				Trace.TraceInformation(x.Message + x.StackTrace);
			}

			return strInfo;
		}
	}
}
