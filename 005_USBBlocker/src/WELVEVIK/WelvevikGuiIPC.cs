using System;
using System.Diagnostics;

namespace WELVEVIK
{
    /// <summary>
    /// The agent's object that the countdown dialog (014) calls over Remoting IPC at
    /// ipc://EllaVanWelvevikGuiIPC/EllaVanWelvevikGuiIPC: the user postpones the power action or has
    /// it done at once.
    /// </summary>
    public class WelvevikGuiIPC : MarshalByRefObject
    {
        public const string PortName = "EllaVanWelvevikGuiIPC";
        public const string ObjectUri = "EllaVanWelvevikGuiIPC";

        /// <summary>
        /// Postpones the power action for the given minutes from now; 0, or -2 when that fails.
        /// </summary>
        public int PostponeClick(int minutes)
        {
            try
            {
                DateTime now = DateTime.Now;
                PostponeWindow.End = now.AddMinutes(minutes);
                PostponeWindow.Begin = now;
                Trace.TraceInformation("Power action postponed until " + PostponeWindow.End);
                return 0;
            }
            catch (Exception e)
            {
                Trace.TraceError("PostponeClick: " + e);
                return -2;
            }
        }

        /// <summary>
        /// Does the power action now; empty, or the reason it failed.
        /// </summary>
        public string CompOff()
        {
            try
            {
                return PowerActionService.ExecutePowerAction();
            }
            catch (Exception e)
            {
                Trace.TraceError("CompOff: " + e);
                return e.Message;
            }
        }

        /// <summary>
        /// The object lives as long as the agent.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
