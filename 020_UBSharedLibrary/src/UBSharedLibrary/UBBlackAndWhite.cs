using System;
using System.Collections.Generic;

namespace UBSharedLibrary
{
	public enum BWList { White, Black }

	/// <summary>
	/// The blocker's black and white lists of devices, as the agent's settings (InterfaceUB.ubTi)
	/// hold them.
	/// </summary>
	public static class UBBlackAndWhite
	{
		/// <summary>
		/// True when the lists are in use and an enabled entry of the list matches the device. An
		/// empty field of an entry matches any device; the others must equal the device's vendor id,
		/// product id and serial number, ignoring case.
		/// </summary>
		public static bool IsPresentInBWList(USBDevice device, BWList list)
		{
			UBTaskInfoCommon ti = InterfaceUB.ubTi;
			if (!ti.bUseBWLists)
				return false;

			string number = CheckDeviceNumber(device.vendorInfo.number);
			foreach (BWParameters entry in list == BWList.Black ? ti.lstBlack : ti.lstWhite)
			{
				if (!entry.enable)
					continue;
				if (Matches(entry.vid, device.vendorInfo.VendorId) && Matches(entry.pid, device.vendorInfo.pid) && Matches(entry.number, number))
					return true;
			}
			return false;
		}

		static bool Matches(string entry, string value)
		{
			return string.IsNullOrEmpty(entry) || string.Compare(entry, value, true) == 0;
		}

		/// <summary>
		/// The serial number in the last part of a device's instance id. An id that Windows made up
		/// for a device without a serial number ("5&amp;2b3f0c61&amp;0&amp;2") gives an empty string; a
		/// storage id with its suffix ("aa00000000000489&amp;0") gives the part before the suffix.
		/// </summary>
		public static string CheckDeviceNumber(string number)
		{
			if (string.IsNullOrEmpty(number))
				return string.Empty;
			if (!number.Contains("&"))
				return number;
			string first = number.Split('&')[0];
			return first.Length > 3 ? first : string.Empty;
		}
	}
}
