using System.Diagnostics;

namespace TelraLia
{
    /// <summary>
    /// Removes an installed product through Windows Installer.
    /// </summary>
    public static class AppUninstaller
    {
        /// <summary>
        /// Starts msiexec to uninstall the product with this code quietly.
        /// </summary>
        public static void Uninstall(string productCode)
        {
            Trace.TraceWarning("Uninstalling " + productCode);
            Process.Start(new ProcessStartInfo("msiexec", "/x " + productCode + " /qn") { UseShellExecute = false });
        }
    }
}
