/*
 * Describes a second product that uses the same identity and registry-path scheme as the USB
 * blocker. Its Update looks only for the HKLM policy key and checks no local file, so configSource
 * can only be None or RegistryPolicy, and isInstalled follows the key alone.
 */
using Microsoft.Win32;
using PrivaLio.AgentState;

namespace TelraLia
{
    public class WPMAProduct : AgentProduct
    {  
        public WPMAProduct()
        {
            productEventSource = "P3bwED6IitRsYBhH7aFj";
            m_bFullVersion = false;

            productcode = "Gc2GRHGK8g38ujALhZY6";
            productname = productEventSource;

            productshortcode = new string[1];
            productshortcode[0] = "M5bzrcL37USvr9hga6JM";
            enableBrowseGroupName = "Wes8L7bOds8jqKxcW0u5" + productshortcode[0];

            sRootRegKey = sRootEllaVanKey + productcode;
            pathLicenseHKLM = sRootRegKey + "\\" + "hsm02Lhx048esn1bgPmE";
            // Here the license target name ends with productcode, unlike the USB blocker's fixed
            // target name.
            pathLicenseTargetHKLM = "7VTHdsSNFaYnk1zhvxEE" + productcode;  
            
            // This call comes after sRootRegKey is set, because Update opens that key.
            Update();
        }

        public override void Update()
        {            
            isInstalled = false;
            configSource = ConfigSource.None;
            RegistryKey rkLocal = Registry.LocalMachine;

            RegistryKey keyProduct = rkLocal.OpenSubKey(sRootRegKey);
            // If the key is missing, isInstalled stays false and configSource stays None, as set
            // just above.
            isInstalled = (keyProduct != null); if (keyProduct != null) configSource = ConfigSource.RegistryPolicy;                        
        }
    }
}
