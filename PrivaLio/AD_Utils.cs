using System;
using System.DirectoryServices;
using System.Reflection;
using System.Text;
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
            using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(licensePath))
            {
                return key != null && key.GetValue("License") != null;
            }
        }
    
        /// <summary>
        /// The program's major and minor version, from its assembly.
        /// </summary>
        public static void GetProductVersionByAssembly(Assembly assembly, out int major, out int minor)
        {
            Version version = assembly.GetName().Version;
            major = version.Major;
            minor = version.Minor;
        }

        /// <summary>
        /// Whether the domain controller this computer binds to is read-only: the root entry names
        /// the controller's directory service object (dsServiceName), whose msDS-isRODC is TRUE on
        /// a read-only controller. A controller without that attribute is writable.
        /// </summary>
        public static bool IsRODC()
        {
            using (DirectoryEntry rootDse = new DirectoryEntry("LDAP://RootDSE"))
            {
                string serviceName = (string)rootDse.Properties["dsServiceName"].Value;
                if (string.IsNullOrEmpty(serviceName))
                    return false;
                using (DirectoryEntry service = new DirectoryEntry("LDAP://" + serviceName))
                {
                    object readOnly = service.Properties["msDS-isRODC"].Value;
                    return readOnly != null && Convert.ToBoolean(readOnly);
                }
            }
        }

        /// <summary>
        /// The form in which a secret (the SMTP password) is stored in the registry: Base64 of its
        /// UTF-8 bytes. DecodeString reverses it.
        /// </summary>
        public static string EncodeString(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty));
        }

        public static string DecodeString(string encoded)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(encoded ?? string.Empty));
        }

        /// <summary>
        /// The server the tools run on: this computer's name.
        /// </summary>
        public static string GetServer()
        {
            return Environment.MachineName;
        }
    }
}
