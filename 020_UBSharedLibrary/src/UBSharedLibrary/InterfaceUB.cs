using PrivaLio.AgentState;
using TelraLia;

namespace UBSharedLibrary
{
	/// <summary>
	/// What the blocker's parts share in one process: the product, its settings and its state.
	/// </summary>
	public static class InterfaceUB
	{
		public static UBAProduct UBAgent = new UBAProduct();
		public static UBTaskInfoCommon ubTi;

		public static USBBlockerState stateUB
		{
			get { return StateOfAgent.sm.state.USBBlockerState; }
		}
	}
}
