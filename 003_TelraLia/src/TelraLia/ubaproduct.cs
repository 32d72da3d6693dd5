/*
 * Describes the USB blocker product. The constructor builds its registry paths under the policies
 * root and then calls Update. Update counts the product as installed if its HKLM policy key or its
 * local config file exists. The static StateManager holds one USBBlockerConfig that all instances
 * share.
 */
using System;
using System.IO;
using Microsoft.Win32;
using PrivaLio.AgentState;

namespace TelraLia
{
    public class UBAProduct : AgentProduct
    {
        /// <summary>
        /// The template is filled with the parent of the system directory, so for example
        /// C:\Windows\System32 yields a path under C:\Windows.
        /// </summary>
        public static string pathConfig = String.Format(USBBlockerConfig.pathTemplate, System.IO.Path.GetDirectoryName(Environment.SystemDirectory));        
        public static StateManager<USBBlockerConfig> smConfig = new StateManager<USBBlockerConfig>(new USBBlockerConfig());

        public UBAProduct()
        {
            productEventSource = "M4HAlmic2ojOmpolQEnh";
            m_bFullVersion = false;

            productcode = "7fmeitywMM2cmwqum8DJ";
            productname = productEventSource;

            productshortcode = new string[1];
            productshortcode[0] = "DR8mXROvlYCJdkZGxZ#p";
            enableBrowseGroupName = "PBuoHlJUG2n7ZqFe4Wj8" + productshortcode[0];

            // The product key is the policies root followed directly by productcode. Update opens
            // this key under HKLM.
            sRootRegKey = sRootEllaVanKey + productcode;
            pathLicenseHKLM = sRootRegKey + "\\" + "Prime7Overiggut#Mije";
            pathLicenseTargetHKLM = "Prime7Overiggut#Mije";                    

            // Update must run last because it reads sRootRegKey, which is assigned just above.
            Update();
        }        

        public override void Update()
        {
            // Both results are reset first, so values from an earlier call cannot survive a
            // rescan.
            configSource = ConfigSource.None;
            isInstalled = false;
            RegistryKey rkLocal = Registry.LocalMachine;

            RegistryKey keyProduct = rkLocal.OpenSubKey(sRootRegKey);
            string pathConfig = string.Format(USBBlockerConfig.pathTemplate, Path.GetDirectoryName(Environment.SystemDirectory));
            isInstalled = (keyProduct != null);
            isInstalled = isInstalled || File.Exists(pathConfig);


            // The registry is checked first, so when both the key and the file exist,
            // RegistryPolicy wins over LocalFile.
            if (keyProduct != null)
                configSource = ConfigSource.RegistryPolicy;
            else if (File.Exists(pathConfig))
                configSource = ConfigSource.LocalFile;
        }
    }
}
