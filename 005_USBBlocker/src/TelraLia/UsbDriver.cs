using System.Collections.Generic;
using System.Diagnostics;

namespace TelraLia
{
    /// <summary>
    /// STAND-IN for the agent's USB driver, a kernel device these machines lack. It keeps what the
    /// agent asks of it (the configuration, restriction on or off, the drive prefixes held and
    /// black-listed) and traces each call; it reports no low-level driver at work and blocks nothing.
    /// </summary>
    public sealed class UsbDriver
    {
        public string State = string.Empty;
        public bool Unrestricted;
        public readonly List<string> Held = new List<string>();
        public readonly List<string> BlackListed = new List<string>();

        void Record(string call)
        {
            Trace.WriteLine("USB driver (stand-in): " + call);
        }

        public void SetState(string configuration)
        {
            Record("SetState");
            State = configuration;
        }

        /// <summary>True: do not restrict devices.</summary>
        public void SetUnrestricted(bool unrestricted)
        {
            Record("SetUnrestricted " + unrestricted);
            Unrestricted = unrestricted;
        }

        /// <summary>Whether the low-level driver is at work.</summary>
        public bool IsLowLevelDriverActive()
        {
            Record("IsLowLevelDriverActive");
            return false;
        }

        /// <summary>Holds a drive prefix.</summary>
        public void HoldPrefix(string prefix)
        {
            Record("HoldPrefix " + prefix);
            if (!Held.Contains(prefix)) Held.Add(prefix);
        }

        /// <summary>Holds a black-listed drive prefix.</summary>
        public void HoldBlackListedPrefix(string prefix)
        {
            Record("HoldBlackListedPrefix " + prefix);
            if (!BlackListed.Contains(prefix)) BlackListed.Add(prefix);
        }

        /// <summary>Releases a black-listed prefix.</summary>
        public void ReleaseBlackListedPrefix(string prefix)
        {
            Record("ReleaseBlackListedPrefix " + prefix);
            BlackListed.Remove(prefix);
        }

        /// <summary>Releases a held prefix.</summary>
        public void ReleasePrefix(string prefix)
        {
            Record("ReleasePrefix " + prefix);
            Held.Remove(prefix);
        }
    }
}
