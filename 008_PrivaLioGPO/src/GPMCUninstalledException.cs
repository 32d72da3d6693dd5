using System;

namespace PrivaLio.GPO
{
    /// <summary>
    /// Thrown by GPOManager when the Group Policy Management Console cannot be started.
    /// </summary>
    public class GPMCUninstalledException : Exception
    {
        public GPMCUninstalledException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
