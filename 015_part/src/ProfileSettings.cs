using System.Configuration;

/// <summary>
/// The monitoring service's settings (appSettings of its .exe.config).
/// </summary>
internal static class ProfileSettings
{
    /// <summary>
    /// How agents are deployed (setting "Deployment"). Empty: the service installs an agent
    /// itself where it is missing or must be reinstalled (ScriptRunner); any other value leaves
    /// deployment to that way.
    /// </summary>
    public static string GetDeploymentSetting()
    {
        return ConfigurationManager.AppSettings["Deployment"] ?? string.Empty;
    }
}
