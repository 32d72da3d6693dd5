namespace PrivaLio.GPO
{
    /// <summary>
    /// The texts GPOManager shows and traces; those with {0} and {1} are format strings.
    /// </summary>
    public static class Messages
    {
        public static string PleaseInstallGpmcPrompt()
        {
            return "The Group Policy Management Console is not installed. Do you want to download it now?";
        }

        public static string InstallGpmcOnServerPrompt()
        {
            return "The Group Policy Management Console is not installed. Add the Group Policy Management feature on this server and start again.";
        }

        public static string GpmcNotInstalled()
        {
            return "The Group Policy Management Console is not installed.";
        }

        public static string UnableToInitializeGpmc()
        {
            return "Unable to initialize the Group Policy Management Console.";
        }

        public static string GroupPolicyNameNotSpecified()
        {
            return "The group policy name is not specified.";
        }

        public static string AdmFileNameNotSpecified()
        {
            return "The administrative template file name is not specified.";
        }

        public static string AdmFileCantBeCopied()
        {
            return "The administrative template '{0}' can't be copied to '{1}'.";
        }

        public static string UnableToCreateTargetGroupPolicy()
        {
            return "Unable to create the group policy '{0}'.";
        }

        public static string UnableToFindTargetGroupPolicy()
        {
            return "Unable to find the group policy '{0}'.";
        }

        public static string UnableToFindObjectWithPath()
        {
            return "Unable to find the object with the path '{0}'.";
        }

        public static string UnableToUnlinkObjectWithPath()
        {
            return "Unable to unlink the group policy from the object '{0}'.";
        }

        public static string UnableFindSecuritySetting()
        {
            return "Unable to find the security settings of the group policy '{0}'.";
        }

        public static string UnableToAddComputer()
        {
            return "'{0}' is not a computer account and can't be excluded from the group policy.";
        }

        public static string GroupSecurityError()
        {
            return "Unable to change the group policy's security for {0}.";
        }
    }
}
