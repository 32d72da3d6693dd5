/*
 * Models a stretch of power saving for reporting: each PowerSavingSession records a computer
 * count, a duration in minutes and a power state, and computes its kilowatts saved from those
 * three values in the constructor.
 */
using PrivaLio;
using AgentState = PrivaLio.AgentState;

namespace WELVEVIK.Reporting
{
    public delegate int CalcKilowattsDelegate(byte monitorsOn);

    public struct PowerSavingSession
    {
        public int computersCount;
        public double duration;
        public AgentState.PowerEnum powerState;
        public double kilowattSaved;

        /// <summary>
        /// A session of durationInMinutes, with the kilowatts it saved (Calculations.CalcKilowattsSaved).
        /// </summary>
        public PowerSavingSession(int computersCount, double durationInMinutes, AgentState.PowerEnum powerState)
        {
            this.computersCount = computersCount;
            this.duration = durationInMinutes;
            this.powerState = powerState;
            // This is worked out only here, so editing the public fields afterwards leaves
            // kilowattSaved out of step with them.
            this.kilowattSaved = Calculations.CalcKilowattsSaved(durationInMinutes, powerState, computersCount);
        }
    }
}
