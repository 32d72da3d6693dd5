using System;
using System.Diagnostics;

namespace PrivaLio
{
    /// <summary>
    /// Refreshes the computer's group policy, so that settings just given by policy reach the agent.
    /// </summary>
    public static class MainTimer
    {
        /// <summary>
        /// Runs Windows' gpupdate for the computer and waits for it at most five seconds; a failure is
        /// traced. Meant to run on its own thread.
        /// </summary>
        public static void UpdateGP5s()
        {
            try
            {
                using (Process gpupdate = Process.Start(new ProcessStartInfo("gpupdate", "/target:computer") { UseShellExecute = false, CreateNoWindow = true }))
                {
                    if (!gpupdate.WaitForExit(5000))
                        Trace.TraceInformation("gpupdate still running after 5 s");
                }
            }
            catch (Exception e)
            {
                Trace.TraceWarning("gpupdate: " + e.Message);
            }
        }
    }
}
