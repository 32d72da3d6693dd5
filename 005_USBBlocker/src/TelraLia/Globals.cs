using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Win32;
using PrivaLio.AgentState;
using UBSharedLibrary;

namespace TelraLia
{
    /// <summary>
    /// Names of the blocker's values under its registry policy key: the names of the settings in its
    /// configuration file (USBBlockerState.configuration), plus "Names" for the names of a SID list.
    /// </summary>
    public static class Globals
    {
        public const string REG_VALUE_BLOCK = "Block";
        public const string REG_SUPPORTED_CLASSES = "SupportedDevClasses";
        public const string REG_VALUE_BLOCK_CLASSES = "BlockDevClasses";
        public const string REG_VALUE_UBDRIVERCONFIG = "DriverConfig";
        public const string REG_VALUE_DOMAINNAME = "DomainName";
        public const string REG_VALUE_USE_SPECIFIED_USERS = "UseSpecifiedUsers";
        public const string REG_VALUE_SPECIFIED_USERS = "SpecifiedUsers";
        public const string REG_VALUE_SPECIFIED_USERS_NAMES = "SpecifiedUsersNames";
        public const string REG_VALUE_USE_EXCLUDED_COMPS = "UseExcludedComputers";
        public const string REG_VALUE_EXCLUDE_COMPS = "ExcludedComputers";
        public const string REG_VALUE_EXCLUDE_COMP_NAMES = "ExcludedComputersNames";
        public const string REG_VALUE_USE_TEMP_ACCESS = "UseAccessByPasscode";
        public const string REG_VALUE_TEMP_ACCESS = "AccessByPasscode";
        public const string REG_VALUE_USE_BWLIST = "UseBWLists";
        public const string REG_VALUE_TAMPERING = "TamperingProtection";
        public const string REG_VALUE_BLOCK_MESSAGE_OPTION = "UseBlockMessage";
        public const string REG_VALUE_BLOCK_MESSAGE = "BlockMessage";
        public const string REG_VALUE_AUDITING_EVENTS = "AuditingEvents";
        public const string REG_VALUE_BLACK_DEVICES = "BlackDevices";
        public const string REG_VALUE_WHITE_DEVICES = "WhiteDevices";

        /// <summary>Separator of the old list formats.</summary>
        public const string delim = ";";
    }

    public enum BWListType { Black, White }

    /// <summary>
    /// Fills the agent's black or white list from its configuration: the configuration file's device
    /// entries, or the same entries as XML in a registry value.
    /// </summary>
    public static class BWListLoader
    {
        public static void LoadFromConfig(UBTaskInfoCommon ti, USBBlockerConfig config, BWListType type)
        {
            Fill(ti, type == BWListType.Black ? config.Configuration.BlackDevices : config.Configuration.WhiteDevices, type);
        }

        public static void LoadFromRegistry(UBTaskInfoCommon ti, RegistryKey key, BWListType type)
        {
            string xml = (key.GetValue(type == BWListType.Black ? Globals.REG_VALUE_BLACK_DEVICES : Globals.REG_VALUE_WHITE_DEVICES) ?? string.Empty).ToString();
            List<BWDevice> devices = new List<BWDevice>();
            if (xml.Length > 0)
            {
                using (StringReader reader = new StringReader(xml))
                    devices = (List<BWDevice>)new XmlSerializer(typeof(List<BWDevice>)).Deserialize(reader);
            }
            Fill(ti, devices, type);
        }

        /// <summary>
        /// Each entry as UBTaskInfoCommon.ConfigFromTaskInfo reports it back (type, number, product id,
        /// vendor id, comment).
        /// </summary>
        static void Fill(UBTaskInfoCommon ti, List<BWDevice> devices, BWListType type)
        {
            List<BWParameters> list = type == BWListType.Black ? ti.lstBlack : ti.lstWhite;
            list.Clear();
            foreach (BWDevice device in devices)
            {
                list.Add(new BWParameters { deviceType = device.Type, number = device.Id ?? string.Empty, pid = device.SerialNumber ?? string.Empty,
                    vid = device.Port ?? string.Empty, comment = device.User ?? string.Empty, enable = device.Enable });
            }
        }
    }
}
