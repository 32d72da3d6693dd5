using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaLio.UB;

namespace PrivaLio.AgentState
{
    /// <summary>
    /// What an agent reports about itself: one section per product.
    /// </summary>
    [XmlRoot("AGENTINFO")]
    public class StateOfAgent
    {
        /// <summary>
        /// The state of the agent running in this process.
        /// </summary>
        public static StateManager<StateOfAgent> sm = new StateManager<StateOfAgent>(new StateOfAgent());

        private const string stateFileName = "AgentState.xml";

        /// <summary>
        /// This computer's state file, in its Windows folder.
        /// </summary>
        public static string pathState
        {
            get { return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Environment.SystemDirectory), stateFileName); }
        }

        /// <summary>
        /// Another computer's state file over the network: {0} is the share of its Windows folder;
        /// formatting with it leaves {0} for the computer's name.
        /// </summary>
        public static string statePathTemplate = @"\\{{0}}\{0}\" + stateFileName;

        public USBBlockerState USBBlockerState = new USBBlockerState();
        public PowerSavingState WELVEVIKState = new PowerSavingState();
    }

    /// <summary>
    /// The sections that both products report.
    /// </summary>
    public abstract class ProductState
    {
        public class monitoring
        {
            public string Time;
            public int PeriodMinutes;
        }

        public class license
        {
            public bool FullVersion;
            public bool Commercial;
            public bool Eval;
            public string Time;
            public int LeftDays;
        }

        public class machine
        {
            public string Name;
            public string Time;
        }

        public class version
        {
            public string Version;
            public string Time;
        }

        public monitoring Monitoring = new monitoring();
        public license License = new license();
        public machine Machine = new machine();
        public version Version = new version();
        public USBAgentStateEnum AgentState;
        public bool Installed;
    }

    public class USBBlockerState : ProductState
    {
        public enum GPOConfiguration { Common, GPO }

        public class environ
        {
            public string TimeDevices;
            public string TimeRegistredUsers;
            public List<Device> Devices = new List<Device>();
            public List<RegistredUser> RegistredUsers = new List<RegistredUser>();
        }

        public class accounts
        {
            public string SIDs;
            public string Names;
        }

        /// <summary>
        /// The blocker's settings, as the agent applies them and as its configuration file holds them.
        /// </summary>
        public class configuration
        {
            public string Section;
            public string Time;
            public bool Block;
            public string DomainName;
            public DeviceTypes SupportedDevClasses = new DeviceTypes();
            public DeviceTypes BlockDevClasses = new DeviceTypes();
            public bool BlockOU;
            public string BlockOUs;
            public bool TamperingProtection;
            public bool UseAccessByPasscode;
            public string AccessByPasscode;
            public bool UseBlockMessage;
            public string BlockMessage;
            public string DriverConfig;
            public string AuditingEvents;
            public bool UseSpecifiedUsers;
            public accounts SpecifiedUsers = new accounts();
            public accounts DisabledUsers = new accounts();
            public bool UseExcludedComputers;
            public accounts ExcludedComputers = new accounts();
            public bool UseBWLists;
            public List<BWDevice> BlackDevices = new List<BWDevice>();
            public List<BWDevice> WhiteDevices = new List<BWDevice>();
        }

        public environ Environ = new environ();
        public configuration Configuration = new configuration();
    }

    public class PowerSavingState : ProductState
    {
        public class power
        {
            public bool IsCountdown;
            public bool Success;
            public string PostponeBegin;
            public string PostponeEnd;
            public string Desc;
            public string Reason;
            public int Id;
            public WURunningEnum UpdateRunningState;
        }

        public class windowsUpdate
        {
            public int Id;
            public string Desc;
            public string Reason;
        }

        // Named apart from the blocker's environ, as one XML document holds both.
        [XmlType("PowerEnviron")]
        public class environ
        {
            public string TimeRegistredUsers;
            public List<RegistredUser> RegistredUsers = new List<RegistredUser>();
            public power Power = new power();
            public windowsUpdate WindowsUpdate = new windowsUpdate();
        }

        public environ Environ = new environ();
    }

    /// <summary>
    /// The blocker's configuration file under the Windows folder.
    /// </summary>
    public class USBBlockerConfig
    {
        /// <summary>
        /// {0} is the Windows folder.
        /// </summary>
        public static string pathTemplate = @"{0}\USBBlockerConfig.xml";

        public USBBlockerState.configuration Configuration = new USBBlockerState.configuration();
    }
}
