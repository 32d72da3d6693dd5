using PrivaLio.AgentState;

namespace TelraLia
{
    /// <summary>
    /// The power saver agent's shared parts in this process: the product, its settings and its state.
    /// </summary>
    public static class InterfaceWELVEVIK
    {
        public static AgentProduct WELVEVIKAgent = new WPMAProduct();

        public static WELVEVIK.WELVEVIKTaskInfo welvevikTi;

        /// <summary>The agent state's power-saving section.</summary>
        public static PowerSavingState stateWELVEVIK
        {
            get { return StateOfAgent.sm.state.WELVEVIKState; }
        }
    }
}
