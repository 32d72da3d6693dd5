using System;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using PrivaLio.GPO;

namespace ConfiguratorUBStyle
{
    /// <summary>
    /// How serious the text that ConfigureGPOAndPermissions hands back is.
    /// </summary>
    public enum ConfAgentUserText
    {
        Okay,
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// Prepares the product's group policy and the agent package's share, from the values in
    /// ConfInit.
    /// </summary>
    public static class AgentConfigurator
    {
        /// <summary>
        /// Share and access rights every computer needs to read the package: the built-in
        /// administrators have full control, everyone may read.
        /// </summary>
        public const string DefaultShareSddl = "D:(A;;GA;;;BA)(A;;GR;;;WD)";

        /// <summary>
        /// 1. The package share: the default one is made (folder, share and its rights); a share of
        /// the administrator's is only checked, and missing read rights are a warning.
        /// 2. The package file gets read rights for every computer (Authenticated Users).
        /// 3. The policy installs the package from the share (GPOConfigurator).
        /// 4. The settings callback (ConfInit.PolFileSetValuesCallback) writes the policy's
        /// settings file (Machine\Registry.pol); when it changed the file is saved and the
        /// policy's version counted up.
        /// A failed share or rights step doesn't stop the rest: its text is handed back, with the
        /// gravest kind of text in messageType; the policy steps throw.
        /// </summary>
        public static string ConfigureGPOAndPermissions(GPOManager gpoManager, out ConfAgentUserText messageType)
        {
            messageType = ConfAgentUserText.Okay;
            string message = string.Empty;
            string msiPath = Path.Combine(ConfInit.dirUNCShareMsiAgent, ConfInit.nameMsiFile);

            try
            {
                if (string.Equals(ConfInit.dirUNCShareMsiAgent, ConfInit.dirUNCShareMsiAgentDefault, StringComparison.OrdinalIgnoreCase))
                    AgentLocation.CreateDefaultShare(DefaultShareSddl);
                else
                {
                    // \\server\share: the checks read the rights of the share and of its folder as SDDL.
                    string[] unc = ConfInit.dirUNCShareMsiAgent.TrimStart('\\').Split('\\');
                    AgentLocation.WarningSharePermissions(AgentLocation.GetPermShareSDDL(unc[0], unc[1]));
                    AgentLocation.WarningDirSharePermissions(AgentLocation.GetPermDirShareSDDL(unc[0], unc[1]));
                }
            }
            catch (AgentLocationException e)
            {
                bool warning = e.Source == AgentLocationException.Sources.WarningSharePermissions.ToString()
                    || e.Source == AgentLocationException.Sources.WarningDirSharePermissions.ToString();
                Add(ref message, ref messageType, warning ? ConfAgentUserText.Warning : ConfAgentUserText.Error,
                    (warning ? "The computers may be unable to read the share " : "The share could not be prepared: ")
                    + ConfInit.dirUNCShareMsiAgent + (e.Message.Length > 0 ? " (" + e.Message + ")" : string.Empty)
                    + (e.NetError != 0 ? ", error " + e.NetError : string.Empty) + ".");
            }

            if (File.Exists(msiPath))
            {
                try
                {
                    AgentLocation.SetFileSecurityWithoutInherited(msiPath, new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), FileSystemRights.ReadAndExecute, true);
                }
                catch (AgentLocationException e)
                {
                    Add(ref message, ref messageType, ConfAgentUserText.Warning, "The computers may be unable to read " + msiPath + " (" + e.Message + ").");
                }
            }

            new GPOConfigurator(gpoManager).ConfigureSoftwareInstallationIfNeeds(ConfInit.productname, msiPath, GPOConfiguration.Computer);

            if (ConfInit.PolFileSetValuesCallback != null)
            {
                PolFileManager polFileManager = new PolFileManager();
                polFileManager.OpenPolFile(gpoManager.BaseGpoPath() + @"\Machine\Registry.pol", PolType.Machine);
                if (ConfInit.PolFileSetValuesCallback(polFileManager, PolType.Machine))
                {
                    polFileManager.SavePolFile(PolType.Machine);
                    GPOClass.IncrementGPVer(gpoManager.domain, gpoManager.domainController, gpoManager.gpo.ID, Configuration.egMACHINE,
                        ExtensionNames.egABSTRACT_VERSION | ExtensionNames.egREGISTRY);
                }
            }

            Trace.TraceInformation("Policy " + ConfInit.gpoDisplayName + " configured" + (message.Length > 0 ? ": " + message : "."));
            return message;
        }

        private static void Add(ref string message, ref ConfAgentUserText messageType, ConfAgentUserText type, string text)
        {
            message += (message.Length > 0 ? Environment.NewLine : string.Empty) + text;
            if (type > messageType)
                messageType = type;
        }
    }
}
