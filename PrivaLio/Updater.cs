using System.Diagnostics;

namespace PrivaLio
{
    /// <summary>
    /// Stand-in for the update check against the maker's update server, which the suite can't
    /// reach: it asks no server, so it never finds a newer version; it only traces the check.
    /// GenerateUpdateInfo accordingly has no update to tell of. IsSupportExpired is what the
    /// caller sets.
    /// </summary>
    public class Updater
    {
        private readonly string title;
        private readonly string version;

        public bool IsSupportExpired { get; set; }

        public Updater()
            : this(string.Empty, string.Empty, string.Empty, string.Empty)
        {
        }

        public Updater(string title, string productCode, string version, string product)
        {
            this.title = title;
            this.version = version;
        }

        /// <summary>
        /// isSilent (a setup run) would keep a found update from being offered on screen.
        /// </summary>
        public void StartUpdate(LicenseHelper licenseHelper, bool isSilent)
        {
            Trace.TraceInformation("Update check for " + title + " " + version + ": no update server, no newer version.");
        }

        public static string GenerateUpdateInfo(string productName, string productCode, string version, string productReg)
        {
            return string.Empty;
        }
    }
}
