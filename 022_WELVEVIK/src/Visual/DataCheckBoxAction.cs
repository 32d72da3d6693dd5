/*
 * Pairs a power state with its display text; both are set once in the constructor and exposed only
 * through read-only properties.
 */
using PrivaLio;
using AgentState = PrivaLio.AgentState;

namespace WELVEVIK.Visual
{
    internal sealed class DataCheckBoxAction
    {
        private AgentState.PowerEnum _val;
        private string _display;

        public DataCheckBoxAction(AgentState.PowerEnum val, string display)
        {
            _val = val;
            _display = display;
        }

        public AgentState.PowerEnum PowerState => _val;

        public string display => _display;
    }
}
