/*
 * Defines the shared state that every agent product carries: its identity strings, its registry
 * paths under the common policies root, and whether it is installed and where its configuration
 * comes from. Each subclass fills these fields in its constructor and then calls Update to refresh
 * isInstalled and configSource.
 */
using Microsoft.Win32;
using PrivaLio;

namespace TelraLia
{
    public abstract class AgentProduct
    {
        public static string suiteProductName = "No14taRgugzywa60supW";
        /// <summary>
        /// This is initialized once from suiteProductName, so reassigning suiteProductName later
        /// does not change it.
        /// </summary>
        public static string suiteEventSource = suiteProductName;

        public static string sRootEllaVanKey = "Software\\Policies\\EllaVan\\";

        /// <summary>
        /// None means Update found no configuration. The base Update never changes it.
        /// </summary>
        public enum ConfigSource { None, RegistryPolicy, LocalFile }

        public LicenseHelper m_lh;

        public bool m_bFullVersion = false;
        public string productEventSource;
        public string productcode;
        public string productname;
        public string[] productshortcode;
        public bool isInstalled = false;
        public string enableBrowseGroupName;

        public ConfigSource configSource = ConfigSource.None;

        public string sRootRegKey;
        public string pathLicenseHKLM;
        public string pathLicenseTargetHKLM;


        protected AgentProduct() { }

        /// <summary>
        /// The base version does nothing, so isInstalled and configSource keep their defaults
        /// unless a subclass overrides it.
        /// </summary>
        public virtual void Update() { }
    }
}
