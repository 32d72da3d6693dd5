using System.Collections.Generic;

namespace PrivaLio.UB
{
    /// <summary>
    /// A class of devices: its shown name and the system names (class names or GUIDs) that belong to it.
    /// </summary>
    public class DeviceType
    {
        public string DisplayName = string.Empty;
        public List<string> SystemNames = new List<string>();

        public DeviceType Clone()
        {
            DeviceType copy = new DeviceType();
            copy.DisplayName = DisplayName;
            copy.SystemNames = new List<string>(SystemNames);
            return copy;
        }
    }

    public class DeviceTypes
    {
        public List<DeviceType> Devices = new List<DeviceType>();
    }
}
