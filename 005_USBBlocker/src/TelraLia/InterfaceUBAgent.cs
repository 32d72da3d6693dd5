using System;
using UBSharedLibrary;

namespace TelraLia
{
    /// <summary>
    /// The blocker agent's shared parts in this process: its settings, its USB driver and whether it
    /// runs and is licensed.
    /// </summary>
    public static class InterfaceUBAgent
    {
        /// <summary>
        /// The blocker's settings: the same object as InterfaceUB.ubTi, which the device code of the
        /// shared library reads.
        /// </summary>
        public static UBTaskInfoAgent ubTi
        {
            get { return (UBTaskInfoAgent)InterfaceUB.ubTi; }
            set { InterfaceUB.ubTi = value; }
        }

        public static UsbDriver Driver = new UsbDriver();

        /// <summary>Set by the agent service while it runs.</summary>
        public static bool IsWorking;

        /// <summary>The result of the last licence check of the settings.</summary>
        public static bool Licensed
        {
            get { return UBTaskInfoAgent.licChecked; }
        }

        /// <summary>Raised when the agent's state must be applied and reported again at once.</summary>
        public static event EventHandler Heartbeat;

        public static void OnHeartbeatEvent()
        {
            EventHandler handler = Heartbeat;
            if (handler != null)
                handler(null, EventArgs.Empty);
        }
    }
}
