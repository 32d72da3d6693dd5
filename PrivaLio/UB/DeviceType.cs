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

        /// <summary>
        /// Adds copies of the other set's types whose names this set lacks.
        /// </summary>
        public void Merge(DeviceTypes other)
        {
            foreach (DeviceType type in other.Devices)
            {
                if (!Devices.Exists(d => d.DisplayName == type.DisplayName))
                    Devices.Add(type.Clone());
            }
        }

        /// <summary>
        /// The set as the agent's configuration holds it (its XML form); throws on other text.
        /// </summary>
        public static DeviceTypes LoadFromXmlString(string xml)
        {
            using (System.IO.StringReader reader = new System.IO.StringReader(xml))
            {
                return (DeviceTypes)new System.Xml.Serialization.XmlSerializer(typeof(DeviceTypes)).Deserialize(reader);
            }
        }
    }
}
