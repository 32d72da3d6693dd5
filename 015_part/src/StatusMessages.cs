/// <summary>
/// The status texts that the monitoring service stores for a computer.
/// </summary>
internal static class StatusMessages
{
    /// <summary>{0} is the account the service runs under.</summary>
    public static string GetAdministrativeRightsRequired()
    {
        return "The account {0} needs administrative rights on this computer.";
    }

    public static string GetFailedToConnectString()
    {
        return "The computer can't be reached.";
    }

    public static string GetAgentReinstallationRequired()
    {
        return "The agent must be reinstalled.";
    }

    /// <summary>Followed by the reason.</summary>
    public static string GetInstallationFailed()
    {
        return "The agent's installation failed: ";
    }

    public static string GetInstallerPathMissing()
    {
        return "the installer's path is not set.";
    }

    public static string GetInstallerArgumentsMissing()
    {
        return "the installer's arguments are not set.";
    }

    public static string GetInvalidStateFile()
    {
        return "The agent's state file is not valid.";
    }

    /// <summary>Followed by the error.</summary>
    public static string GetGenericError()
    {
        return "Error";
    }

    public static string GetNotAnUpdatedState()
    {
        return "The agent's state has not been updated for more than 40 minutes.";
    }

    public static string AtMachineOk()
    {
        return "OK";
    }
}
