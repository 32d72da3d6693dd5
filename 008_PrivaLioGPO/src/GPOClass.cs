using System;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Text.RegularExpressions;

namespace PrivaLio.GPO
{
    /// <summary>
    /// The half of a group policy that changed.
    /// </summary>
    public enum Configuration
    {
        egMACHINE,
        egUSER
    }

    /// <summary>
    /// What changed in it: only the version (egABSTRACT_VERSION), registry settings
    /// (Registry.pol) or software installation. Each but the first names client-side extensions
    /// the clients must run.
    /// </summary>
    [Flags]
    public enum ExtensionNames
    {
        egABSTRACT_VERSION = 1,
        egREGISTRY = 2,
        egSOFTWARE_INSTALLATION = 4
    }

    /// <summary>
    /// Versions of a group policy.
    /// </summary>
    public static class GPOClass
    {
        // Windows' client-side extension and its editor extension, as the directory lists them.
        private const string RegistryExtension = "[{35378EAC-683F-11D2-A89A-00C04FBBCFA2}{0F6B957D-509E-11D1-A7CC-0000F87571E3}]";
        private const string SoftwareExtension = "[{C6DC5466-785A-11D2-84D0-00C04FB169F7}{BACF5C8A-A3C7-11D1-A760-00C04FB9603F}]";

        /// <summary>
        /// Counts the policy's version up, so that clients apply it again: the version of the
        /// changed half (the low 16 bits count the machine half, the high 16 the user half) in the
        /// policy's gpt.ini on SYSVOL and, with the same number, the policy's versionNumber in the
        /// directory, whose extension list gets the extensions named.
        /// </summary>
        public static void IncrementGPVer(string domain, string domainController, string gpoId, Configuration configuration, ExtensionNames extensions)
        {
            string id = "{" + gpoId.Trim('{', '}') + "}";
            string gptIni = @"\\" + domainController + @"\sysvol\" + domain + @"\Policies\" + id + @"\gpt.ini";
            string text = File.Exists(gptIni) ? File.ReadAllText(gptIni) : "[General]\r\nVersion=0\r\n";
            Match match = Regex.Match(text, @"^Version=(\d+)\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            uint version = match.Success ? uint.Parse(match.Groups[1].Value) : 0;
            uint machine = version & 0xFFFF;
            uint user = version >> 16;
            if (configuration == Configuration.egMACHINE)
                machine = (machine + 1) & 0xFFFF;
            else
                user = (user + 1) & 0xFFFF;
            version = (user << 16) | machine;

            string distinguishedName = "DC=" + domain.Replace(".", ",DC=");
            using (DirectoryEntry policy = new DirectoryEntry("LDAP://" + domainController + "/CN=" + id + ",CN=Policies,CN=System," + distinguishedName))
            {
                policy.Properties["versionNumber"].Value = (int)version;
                string attribute = configuration == Configuration.egMACHINE ? "gPCMachineExtensionNames" : "gPCUserExtensionNames";
                string names = (string)policy.Properties[attribute].Value ?? string.Empty;
                if ((extensions & ExtensionNames.egREGISTRY) != 0 && names.IndexOf(RegistryExtension, StringComparison.OrdinalIgnoreCase) < 0)
                    names += RegistryExtension;
                if ((extensions & ExtensionNames.egSOFTWARE_INSTALLATION) != 0 && names.IndexOf(SoftwareExtension, StringComparison.OrdinalIgnoreCase) < 0)
                    names += SoftwareExtension;
                if (names.Length > 0)
                    policy.Properties[attribute].Value = names;
                policy.CommitChanges();
            }

            text = match.Success ? text.Substring(0, match.Groups[1].Index) + version + text.Substring(match.Groups[1].Index + match.Groups[1].Length)
                : text.TrimEnd() + "\r\nVersion=" + version + "\r\n";
            File.WriteAllText(gptIni, text);
            Trace.TraceInformation("Policy " + id + " of " + domain + ": version " + version);
        }
    }
}
