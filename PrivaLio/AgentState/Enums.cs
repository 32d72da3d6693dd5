namespace PrivaLio.AgentState
{
    /// <summary>
    /// Date format of every time written into the agent state and read back by the console.
    /// </summary>
    public static class XSGlobals
    {
        public static string sDateFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss";
    }

    public enum USBAgentStateEnum { SERVERSIDE, CLIENTSIDE, WaitingForUpdatesToBeApplied }

    public enum PowerEnum { Sleep, StandBy, Hibernate, Shutdown, HibernateOrStand, Switch_on, PowerOff, CancelAll }

    public enum WURunningEnum { NotRunning, Running, Unknown }
}
