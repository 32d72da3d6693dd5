using PrivaLio;

namespace WELVEVIK.Reporting
{
    public delegate int CalcKilowattsDelegate(byte monitorsOn);

    /// <summary>
    /// One power-saving session record: how many computers, how long, in which power state, and the
    /// kilowatts saved.
    /// </summary>
    public struct PowerSavingSession
    {
        public int computersCount;
        public double duration;
        public AgentState.PowerEnum powerState;
        public double kilowattSaved;
    }
}
