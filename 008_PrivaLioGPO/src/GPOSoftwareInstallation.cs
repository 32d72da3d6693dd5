namespace PrivaLio.GPO
{
    /// <summary>
    /// Software installation through a group policy.
    /// </summary>
    public class GPOSoftwareInstallation
    {
        /// <summary>
        /// The product's own folder in the domain's SYSVOL share, ending with '\'.
        /// </summary>
        public static string GetEllaVanSysvolDir(string domain, string domainController)
        {
            return @"\\" + domainController + @"\sysvol\" + domain + @"\EllaVan\";
        }
    }
}
