using System;
using System.DirectoryServices;
using Microsoft.Win32;

namespace PrivaLio
{
    /// <summary>
    /// Active Directory helpers.
    /// </summary>
    public static class AD_Utils
    {
        /// <summary>
        /// Binds to the domain's head entry and gives the domain's DNS name (corp.example.com),
        /// read from the entry's distinguished name (DC=corp,DC=example,DC=com): as the domain's
        /// name, and as the domain part of canonical names and of SYSVOL paths. An empty domain is
        /// the computer's own domain.
        /// </summary>
        public static void GetDomainParameters(string domain, ref string domainName, ref string domainPart)
        {
            string distinguishedName;
            using (DirectoryEntry entry = string.IsNullOrEmpty(domain) ? new DirectoryEntry() : new DirectoryEntry("LDAP://" + domain))
            {
                distinguishedName = (string)entry.Properties["distinguishedName"].Value;
            }
            string dnsName = string.Empty;
            foreach (string part in distinguishedName.Split(','))
            {
                if (part.Trim().StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
                    dnsName += (dnsName.Length > 0 ? "." : string.Empty) + part.Trim().Substring(3);
            }
            domainName = dnsName;
            domainPart = dnsName;
        }

        /// <summary>
        /// A product is the full version when a licence is stored for it under HKLM (at its
        /// licence path, by default SOFTWARE\&lt;product code&gt;, value "License"); otherwise it is
        /// the express version. Whether that licence is valid is LicenseHelper's check.
        /// </summary>
        public static bool IsFullVersion(string productCode)
        {
            return IsFullVersion(productCode, "SOFTWARE\\" + productCode);
        }

        public static bool IsFullVersion(string productCode, string licensePath)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(licensePath))
            {
                return key != null && key.GetValue("License") != null;
            }
        }
    }
}
