// Stand-in for the company's remote agent installer, which installs the agent package on other
// computers of the domain (it commands those machines, so it isn't rebuilt here). Initialize
// takes the package to install and tells whether it is there; RemoteInstall installs nothing and
// reports, for each computer, that remote installation is not available, as its error.
using System.IO;
using System.Text;

namespace PrivaLio
{
    public static class AgentInstaller
    {
        private static string package = string.Empty;

        public static bool Initialize(string msiPath, bool showErrors, bool quiet)
        {
            package = msiPath;
            return File.Exists(msiPath);
        }

        /// <summary>
        /// The error installing on the computer, also added to errors; empty would mean installed.
        /// </summary>
        public static string RemoteInstall(string computer, StringBuilder errors)
        {
            string error = computer + ": remote installation of " + package + " is not available (stand-in).";
            errors.AppendLine(error);
            return error;
        }
    }
}
