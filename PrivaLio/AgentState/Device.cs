namespace PrivaLio.AgentState
{
    /// <summary>
    /// A device as the agent reports it.
    /// </summary>
    public class Device
    {
        public class pluggedInBy
        {
            public string Name;
            public string SID;
        }

        public bool Blocked;
        public bool IsHeldForEject;
        public bool IsRemovable;
        public bool Success;
        public string ConnectingTime;
        public string DeviceID;
        public string DevType;
        public string FriendlyName;
        public string HardwareID;
        public string LocationInfo;
        public string Reason;
        public int DevInst;
        public int ParentDevInst;
        public Device DevChild;
        public pluggedInBy PluggedInBy = new pluggedInBy();

        public Device() { }

        public Device(string devType, int devInst, int parentDevInst)
        {
            DevType = devType;
            DevInst = devInst;
            ParentDevInst = parentDevInst;
        }
    }

    /// <summary>
    /// A user logged on to the agent's computer.
    /// </summary>
    public class RegistredUser
    {
        public string Name;
        public string Session;
        public string SID;
        public bool Granted;
        public bool Attention;

        public RegistredUser() { }

        public RegistredUser(string name, string session, string sid)
        {
            Name = name;
            Session = session;
            SID = sid;
        }
    }

    /// <summary>
    /// An entry of the blocker's black or white list.
    /// </summary>
    public class BWDevice
    {
        public string Type;
        public string Id;
        public string SerialNumber;
        public string Port;
        public string User;
        public bool Enable;

        public BWDevice() { }

        public BWDevice(string type, string id, string serialNumber, string port, string user)
        {
            Type = type;
            Id = id;
            SerialNumber = serialNumber;
            Port = port;
            User = user;
        }
    }
}
