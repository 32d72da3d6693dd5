using System.Drawing;

/// <summary>
/// The wizard's texts; those ending in Format are format strings. Its icon and logo are not in
/// the tree: both are the system's application icon.
/// </summary>
internal static class Messages
{
    public static Icon AppIcon()
    {
        return SystemIcons.Application;
    }

    public static Icon GetLogoIcon()
    {
        return SystemIcons.Application;
    }

    public static string AppTitle()
    {
        return "GPO Setup Wizard";
    }

    public static string Caption()
    {
        return "Device Entry";
    }

    public static string InformationCaption()
    {
        return "Information";
    }

    public static string NoSelectionText()
    {
        return "Select an entry first.";
    }

    public static string NoItemSelected()
    {
        return "No entry is selected.";
    }

    public static string ConnectDevicePrompt()
    {
        return "Connect the device now, wait until the system has found it, then click OK.";
    }

    public static string NoNewDevice()
    {
        return "No newly connected device was found.";
    }

    public static string UnknownDevice()
    {
        return "The connected device is of no known device type.";
    }

    public static string IncompleteEntry()
    {
        return "Each identifier used must have at least two characters.";
    }

    public static string ErrorOccurred()
    {
        return "The settings could not be applied; the previous settings were restored.";
    }

    public static string FullVersionRequired()
    {
        return "This option is available in the full version only.";
    }

    public static string DomainRequired()
    {
        return "Enter the domain.";
    }

    public static string LogPathRequired()
    {
        return "Enter the share for the agent package and logs.";
    }

    public static string OuListRequired()
    {
        return "Add at least one organizational unit.";
    }

    public static string OuNameEmpty()
    {
        return "The organizational unit's name is empty.";
    }

    public static string OuNestedConflict()
    {
        return "An organizational unit in the list contains another one in the list.";
    }

    public static string RunConfigPrompt()
    {
        return "The policy is ready. Do you want to start the configuration now?";
    }

    public static string RunConfigForSelectedPrompt()
    {
        return "The policy is ready for the selected organizational units. Do you want to start the configuration now?";
    }

    public static string SelectLogFolderTitle()
    {
        return "Select the shared folder for the agent package and logs.";
    }

    public static string IncludedNamesDescription()
    {
        return "The groups chosen here are written to the policy.";
    }

    public static string IncludedNamesTitle()
    {
        return "Groups";
    }

    public static string SkipNamesDescription()
    {
        return "The policy is not applied to the computers listed here.";
    }

    public static string SkipNamesTitle()
    {
        return "Excluded Computers";
    }

    public static string OuNotChildFormat()
    {
        return "The organizational unit must belong to the domain {0}.";
    }

    public static string ShareAlreadyExistsFormat()
    {
        return "The share {0} can't be reached. Share the folder as {1}, or choose another share.";
    }

    public static string SharePermissionFailedFormat()
    {
        return "The access rights of the share {0} could not be set. Make sure the computers can read {1}.";
    }

    public static string SharePermissionWarningFormat()
    {
        return "The computers may be unable to read the share {0}.";
    }

    public static string MsiCompareFailedFormat()
    {
        return "The package {0} in {1} could not be compared with the one in {2}. If it has changed, copy it from {3} to {4} and run the wizard again ({5}).";
    }

    public static string FilePermissionFailedFormat()
    {
        return "The access rights of {0} could not be set; the computers may be unable to install it.";
    }

    public static string DefaultShareFailedFormat()
    {
        return "The share {0} for the folder {1} could not be made. Share the folder as {2}, or choose another share.";
    }

    public static string MsiCopyFailedFormat()
    {
        return "{0} could not be written. Copy the package from {1} to {2} and make sure {3} can be replaced.";
    }

    public static string MsiSourceMissingFormat()
    {
        return "The agent package {0} is missing.";
    }

    public static string DeploymentFailedFormat()
    {
        return "The package {0} in {1} could not be added to the group policy.";
    }

    public static string LogShareWarningFormat()
    {
        return "The computers may be unable to write their logs to {0}.";
    }

    public static string UnlinkFailedFormat()
    {
        return "The group policy of the domain {0} could not be unlinked and deleted.";
    }

    public static string TooManyComputersFormat()
    {
        return "{0} computers get the policy; this version serves up to 50.";
    }

    public static string GetFatalErrorFormat()
    {
        return "The settings of the domain {0} could not be reset.";
    }

    public static string PackageMsiDoesNotExist()
    {
        return "The agent package {0} does not exist.";
    }
}
