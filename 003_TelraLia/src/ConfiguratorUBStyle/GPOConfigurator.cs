using System;
using System.Diagnostics;
using Microsoft.Win32;
using PrivaLio.GPO;

namespace ConfiguratorUBStyle
{
    /// <summary>
    /// Puts the agent's settings and package into the product's group policy. The settings go
    /// from the product's registry key (HKLM\ConfInit.sRootRegKey) into the policy's settings
    /// file, under the agent's key (ConfInit.sAgentRegKey), as text.
    /// </summary>
    public class GPOConfigurator
    {
        private readonly GPOManager gpoManager;

        public GPOConfigurator(GPOManager gpoManager)
        {
            this.gpoManager = gpoManager;
        }

        /// <summary>
        /// Makes the policy install the package from msiPath, assigned, removing it from computers
        /// that leave its scope; nothing changes when it already does so. A new policy gets it in
        /// its computer half.
        /// </summary>
        public void ConfigureSoftwareInstallationIfNeeds(string packageName, string msiPath, GPOConfiguration configuration)
        {
            GPOSoftwareInstallation installation = new GPOSoftwareInstallation(gpoManager, packageName, ConfInit.productname,
                configuration == GPOConfiguration.User ? GPOConfiguration.User : GPOConfiguration.Computer);
            installation.msiPathSrc = msiPath;
            if (!installation.SingleNeedsUpdate())
                return;
            installation.UninstallPackages();
            string id = installation.InstallPackage(InstallDeploymentMethod.Assigned);
            installation.SetFlags_UninstallWhenOutScope(id);
            installation.IncrementGPVer();
        }

        /// <summary>
        /// Copies the registry value regName into the policy value polName where it is missing or
        /// differs. Only the full version copies a value that isn't forced; the express version
        /// removes it from the policy instead. True when the file changed.
        /// </summary>
        public static bool SetCommonSetting(PolFileManager polFileManager, PolType polType, string regName, string polName, bool forceCopy = true)
        {
            string data = string.Empty;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ConfInit.sRootRegKey))
            {
                if (key != null)
                    data = Convert.ToString(key.GetValue(regName, string.Empty));
            }
            if (!forceCopy && !ConfInit.m_bFullVersion)
                return RemoveSettingPolFile(polFileManager, polType, polName);
            PolValue value = polFileManager.Get(ConfInit.sAgentRegKey + "\\" + polName, polType);
            if (value != null && value.GetDataAsString() == data)
                return false;
            value = new PolValue { m_Key = ConfInit.sAgentRegKey, m_Value = polName, m_KeyType = KeyType.REG_SZ };
            value.SetDataAsString(data);
            polFileManager.Set(value, polType);
            Trace.TraceInformation("Policy value " + polName + " = " + data);
            return true;
        }

        /// <summary>
        /// Removes the policy value polName; true when it was there.
        /// </summary>
        public static bool RemoveSettingPolFile(PolFileManager polFileManager, PolType polType, string polName)
        {
            string name = ConfInit.sAgentRegKey + "\\" + polName;
            if (polFileManager.Get(name, polType) == null)
                return false;
            polFileManager.Remove(name, polType);
            Trace.TraceInformation("Policy value " + polName + " removed");
            return true;
        }
    }
}
