using System;
using ConfiguratorUBStyle;

/// <summary>
/// The shares the agent's package and logs lie in, through the share helper of 003
/// (ConfiguratorUBStyle.AgentLocation: netapi32 shares, advapi32 descriptors). Its failures come
/// back as ShareException, whose Source names the operation.
/// </summary>
public static class ShareHelper
{
    /// <summary>
    /// Throws CheckExistsShare unless the path (\\server\share) can be reached.
    /// </summary>
    public static void CheckShare(string path)
    {
        Run(delegate { AgentLocation.CheckExistsShare(path); });
    }

    /// <summary>
    /// Makes the default share (RegistrySettings.DefaultSubKey on this computer, for the folder
    /// RegistrySettings.CommonProgramsFolder) where it is missing and gives it the access rights
    /// of sddl. Throws CreateDefaultShare or CreateShare when the share can't be made,
    /// SetPermission when its rights can't be set.
    /// </summary>
    public static void SetDefaultSharePermissions(string sddl)
    {
        ConfInit.nameShareMsiAgentDefault = RegistrySettings.DefaultSubKey;
        ConfInit.dirLocalShareMsiAgentDefault = RegistrySettings.CommonProgramsFolder;
        Run(delegate { AgentLocation.CreateDefaultShare(sddl); });
    }

    /// <summary>
    /// The share's access rights, as SDDL.
    /// </summary>
    public static string ReadShareSecurity(string server, string share)
    {
        string sddl = null;
        Run(delegate { sddl = AgentLocation.GetPermShareSDDL(server, share); });
        return sddl;
    }

    /// <summary>
    /// Throws when the share's rights (SDDL) deny someone or don't let everyone read.
    /// </summary>
    public static void ApplyShareSecurity(string sddl)
    {
        Run(delegate { AgentLocation.WarningSharePermissions(sddl); });
    }

    /// <summary>
    /// Gives the share the access rights of sddl; throws SetPermission when that fails.
    /// </summary>
    public static void WriteShareSecurity(string server, string share, string sddl)
    {
        Run(delegate { AgentLocation.SetPermShare(server, share, sddl); });
    }

    /// <summary>
    /// The access rights of the share's folder, as SDDL.
    /// </summary>
    public static string ReadFolderSecurity(string server, string share)
    {
        string sddl = null;
        Run(delegate { sddl = AgentLocation.GetPermDirShareSDDL(server, share); });
        return sddl;
    }

    /// <summary>
    /// Throws when the folder's rights (SDDL) deny someone or let neither users nor
    /// authenticated users read.
    /// </summary>
    public static void ApplyFolderSecurity(string sddl)
    {
        Run(delegate { AgentLocation.WarningDirSharePermissions(sddl); });
    }

    private static void Run(Action operation)
    {
        try
        {
            operation();
        }
        catch (AgentLocationException e)
        {
            ShareException failure = new ShareException(e.Message, e);
            failure.Source = e.Source == AgentLocationException.Sources.SetSharePermission.ToString()
                ? ShareException.ShareOperation.SetPermission.ToString() : e.Source;
            throw failure;
        }
    }
}

/// <summary>
/// A failed share operation; Source names it (a ShareOperation member, or the name 003 gives it).
/// </summary>
public sealed class ShareException : Exception
{
    public enum ShareOperation
    {
        CheckExistsShare,
        SetPermission,
        CreateDefaultShare,
        CreateShare
    }

    public ShareException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
