/*
 * Holds one blocking policy's settings in instance fields and copies them into the agent-state
 * configuration. The static state field is bound to the agent's shared state when the type is
 * first initialized, so every instance writes into that same configuration object.
 * ConfigFromTaskInfo overwrites each configuration value from the instance fields, its ClientsInfo
 * and string arguments, and the static auditing set, and then rebuilds the black and white device
 * lists. IsStorageChosen tests the chosen categories against class names taken from
 * ResourceStrings. IsStorage tests a single device's class against those names, using a different
 * set depending on the OS version.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using PrivaLio;
using PrivaLio.AgentState;
using PrivaLio.UB;
using System.Management;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using System.Timers;

namespace UBSharedLibrary
{
    public abstract class UBTaskInfoCommon
    {
        /// <summary>
        /// Information about agent state.
        /// </summary>
        public static USBBlockerState state = StateOfAgent.sm.state.USBBlockerState;

        #region Fields
        /// <summary>
        /// Contains settings about auditing events
        /// </summary>
        public static PrivaLio.HashSet<int> hsAuditingEvents = new PrivaLio.HashSet<int>();

        public static string NEWLINE = Environment.NewLine;
        public string DrvConfig = string.Empty;
        public bool EnableAudit;
        public string strDisabledUsers = string.Empty;
        public string strDisabledUsersNames = string.Empty;
        public string strAccessOfUsers = string.Empty;
        public string strAccessOfUsersNames = string.Empty;
        public string tempAccess = string.Empty;
        public DeviceTypes supportedDevTypes = new DeviceTypes();
        public DeviceTypes chosenDevTypes = new DeviceTypes();
        public bool bUseBWLists = false;
        public bool bUseTempAccess = false;
        public bool bTampering = false;
        public bool bUseAccessOfUsers = false;
        /// <summary>
        /// Both lists reach the agent state only when bUseBWLists is true, because
        /// ConfigFromTaskInfo skips converting them otherwise.
        /// </summary>
        public List<BWParameters> lstBlack = new List<BWParameters>();
        public List<BWParameters> lstWhite = new List<BWParameters>();
        public bool bBlock = false;
        public string blockDevTypes = string.Empty;
        public bool bBlockMessage = false;
        public string strBlockMessage = string.Empty;
        public string strBlockMessageCaption = string.Empty;
        public static string tracer = string.Empty;

        #region Properties
        /// <summary>
        /// Information about domain, groups and entities that are excluded from blocking
        /// </summary>
        [XmlIgnore]
        public ClientsInfo ClientsInformation
        {
            get { return this.clientsInformation; }
            set { this.clientsInformation = value; }
        }

        private ClientsInfo clientsInformation;

        public string LicenseName
        {
            get { return licenseName; }
            set { licenseName = value; }
        }

        private string licenseName;

        public string LicenseCode
        {
            get { return licenseCode; }
            set { licenseCode = value; }
        }

        private string licenseCode;

        public string LicenseCount
        {
            get { return licenseCount; }
            set { licenseCount = value; }
        }

        private string licenseCount;

        public bool FullVersion
        {
            get { return fullVersion; }
            set { fullVersion = value; }
        }

        private bool fullVersion;


        #endregion
        #endregion

        /// <summary>
        /// Checks if at least one catefory chosen is associated with storage devices (CD-Rom, Floppy or DiskDrives)
        /// </summary>

        public bool IsStorageChosen()
        {
            // Returns on the first case-insensitive match between any system name of any chosen
            // category and one of three resource names. It returns false when no categories are
            // chosen or nothing matches.
            foreach (DeviceType dt in this.chosenDevTypes.Devices)
            {
                foreach (string name in dt.SystemNames)
                {
                    if (string.Compare(name, ResourceStrings.u(18695838), true) == 0) return true;
                    if (string.Compare(name, ResourceStrings.u(18695790), true) == 0) return true;
                    if (string.Compare(name, ResourceStrings.u(18695800), true) == 0) return true;
                }
            }
            return false;
        }

        public bool IsStorage(USBDevice Device)
        {
            //Storage check is different in 2000 OS because at such OS CD-ROMs are associated with DiskDrives category
            if (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 0)
            {
                // string.Compare with ignoreCase true tolerates a null devClass. Null sorts before
                // any non-null name, so the result is nonzero and the method returns false.
                if (string.Compare(Device.devClass, ResourceStrings.u(18695838), true) != 0) return false;
                return true;
            }
            else
            {
                if (string.Compare(Device.devClass, ResourceStrings.u(18695838), true) == 0) return true;
                else if (string.Compare(Device.devClass, ResourceStrings.u(18695790), true) == 0) return true;
                else if (string.Compare(Device.devClass, ResourceStrings.u(18695800), true) == 0) return true;
                else if (string.Compare(Device.devClass, ResourceStrings.u(18697830), true) == 0) return true;
                else return false;
            }
        }

        /// <summary>
        /// The string parameters share names with instance fields, so the arguments, not
        /// this.strAccessOfUsers or this.strAccessOfUsersNames, are written into SpecifiedUsers.
        /// </summary>
        public void ConfigFromTaskInfo(ClientsInfo info, string strAccessOfUsers, string strAccessOfUsersNames, string disabledUsers, string disabledUsersNames)
        {
            // Section is always set to the GPO value, and Time is the current UTC time formatted
            // with XSGlobals.sDateFormat.
            state.Configuration.Section = USBBlockerState.GPOConfiguration.GPO.ToString();
            state.Configuration.Time = DateTime.Now.ToUniversalTime().ToString(XSGlobals.sDateFormat);
            state.Configuration.Block = bBlock;
            state.Configuration.DomainName = info.DomainName;
            state.Configuration.SupportedDevClasses = this.supportedDevTypes;
            state.Configuration.BlockDevClasses = this.chosenDevTypes;
            state.Configuration.BlockOU = info.UseBlockOUs;
            state.Configuration.BlockOUs = info.BlockOUs;
            state.Configuration.TamperingProtection = this.bTampering;
            state.Configuration.UseAccessByPasscode = bUseTempAccess;
            state.Configuration.AccessByPasscode = tempAccess;
            state.Configuration.UseBlockMessage = bBlockMessage;
            state.Configuration.BlockMessage = strBlockMessage;
            state.Configuration.DriverConfig = DrvConfig;
            state.Configuration.AuditingEvents = AuditEvents.EventTypes.Parse(hsAuditingEvents);
            state.Configuration.UseSpecifiedUsers = bUseAccessOfUsers;
            state.Configuration.SpecifiedUsers.SIDs = strAccessOfUsers;
            state.Configuration.SpecifiedUsers.Names = strAccessOfUsersNames;
            state.Configuration.DisabledUsers.SIDs = disabledUsers;
            state.Configuration.DisabledUsers.Names = disabledUsersNames;
            state.Configuration.UseExcludedComputers = info.UseExcludedComputer;
            state.Configuration.ExcludedComputers.SIDs = info.ExclComps;
            state.Configuration.ExcludedComputers.Names = info.ExclCompsNames;
            state.Configuration.UseBWLists = this.bUseBWLists;
            // Clearing both lists before refilling keeps repeated calls from piling up entries.
            // When bUseBWLists is false, both lists end up empty.
            state.Configuration.BlackDevices.Clear();
            state.Configuration.WhiteDevices.Clear();
            if (bUseBWLists == true)
            {
                foreach (BWParameters p in lstBlack)
                {
                    // Each BWParameters entry becomes a new BWDevice from five of its values. The
                    // enable flag is copied after construction.
                    BWDevice bwd = new BWDevice(p.deviceType, p.number, p.pid, p.vid, p.comment);
                    bwd.Enable = p.enable;
                    state.Configuration.BlackDevices.Add(bwd);
                }
                foreach (BWParameters p in lstWhite)
                {
                    BWDevice bwd = new BWDevice(p.deviceType, p.number, p.pid, p.vid, p.comment);
                    bwd.Enable = p.enable;
                    state.Configuration.WhiteDevices.Add(bwd);
                }
            }
        }
    }
}
