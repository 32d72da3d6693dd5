/*
 * Writes the tool's settings into a policy file through one static method, SetValues. It passes
 * each named value to GPOConfigurator.SetCommonSetting. For the optional user and computer filters
 * it calls RemoveSettingPolFile instead. Which of the two runs for the OU, group and exclusion
 * values depends on flags in Program.tiNew, so Main must have created tiNew before this runs. The
 * method reports whether any single call returned true.
 */
using WELVEVIK;

using GPMGMTLib;
using Microsoft.Win32;
using System.Security.Principal;

using PrivaLio;
using PrivaLio.GPO;



namespace WELVEVIK
{
    public class PolFileSetting
    {

        /// <summary>
        /// Every call runs no matter how earlier ones turned out. The `? true : result` form makes
        /// result sticky: it becomes true once any call returns true and stays false only if all of
        /// them return false. For example, outcomes true, false, false give true.
        /// </summary>
        public static bool SetValues(PolFileManager pPolFileManager, PolType pPolType)
        {
            // Starting at false means a run in which no call reports true returns false.
            bool result = false;

            // Legal Notice
            result = ConfiguratorUBStyle.GPOConfigurator.SetCommonSetting(pPolFileManager, pPolType, WPMA_Constants.LegalNoticeCaptionRegValueName, WPMA_Constants.LegalNoticeCaptionRegValueName) ? true : result;
            result = ConfiguratorUBStyle.GPOConfigurator.SetCommonSetting(pPolFileManager, pPolType, WPMA_Constants.LegalNoticeTextRegValueName, WPMA_Constants.LegalNoticeTextRegValueName) ? true : result;
            // Policy Messaging
            result = ConfiguratorUBStyle.GPOConfigurator.SetCommonSetting(pPolFileManager, pPolType, WPMA_Constants.PolicyMssgInfo, WPMA_Constants.PolicyMssgInfo) ? true : result;
            result = ConfiguratorUBStyle.GPOConfigurator.SetCommonSetting(pPolFileManager, pPolType, WPMA_Constants.PolicyMssgErrorStart, WPMA_Constants.PolicyMssgErrorStart) ? true : result;
            result = ConfiguratorUBStyle.GPOConfigurator.SetCommonSetting(pPolFileManager, pPolType, WPMA_Constants.PolicyMssgErrorTail, WPMA_Constants.PolicyMssgErrorTail) ? true : result;
            result = ConfiguratorUBStyle.GPOConfigurator.SetCommonSetting(pPolFileManager, pPolType, WPMA_Constants.UserNotificationIntervalRegValueName, WPMA_Constants.UserNotificationIntervalRegValueName) ? true : result;
            // These three calls, and the idle timeout and session lock calls at the end, pass an
            // extra false argument that the other calls leave at its default.
            result = ConfiguratorUBStyle.GPOConfigurator.SetCommonSetting(pPolFileManager, pPolType, WPMA_Constants.ClearEventLogsRegValueName, WPMA_Constants.ClearEventLogsRegValueName, false) ? true : result;
            result = ConfiguratorUBStyle.GPOConfigurator.SetCommonSetting(pPolFileManager, pPolType, WPMA_Constants.AllowLocalAdminsRegValueName, WPMA_Constants.AllowLocalAdminsRegValueName, false) ? true : result;
            result = ConfiguratorUBStyle.GPOConfigurator.SetCommonSetting(pPolFileManager, pPolType, WPMA_Constants.AltLSPasswordRegValueName, WPMA_Constants.AltLSPasswordRegValueName, false) ? true : result;

            // User selection
            result = ConfiguratorUBStyle.GPOConfigurator.SetCommonSetting(pPolFileManager, pPolType, WPMA_Constants.DisableUserSelectionRegValueName, WPMA_Constants.DisableUserSelectionRegValueName) ? true : result;
            // Reading tiNew throws NullReferenceException if Program.tiNew has not been assigned
            // yet. When specified users are on, the OU and group values are written; otherwise
            // they are removed from the policy file.
            if (Program.tiNew.bUseSpecifiedUsers)
            {
                result = ConfiguratorUBStyle.GPOConfigurator.SetCommonSetting(pPolFileManager, pPolType, WPMA_Constants.UserOU, WPMA_Constants.UserOU) ? true : result;
                result = ConfiguratorUBStyle.GPOConfigurator.SetCommonSetting(pPolFileManager, pPolType, WPMA_Constants.UserGroup, WPMA_Constants.UserGroup) ? true : result;
            }
            else
            {
                // A removal counts toward the result exactly as a set does, through the same
                // sticky pattern.
                result = ConfiguratorUBStyle.GPOConfigurator.RemoveSettingPolFile(pPolFileManager, pPolType, WPMA_Constants.UserOU) ? true : result;
                result = ConfiguratorUBStyle.GPOConfigurator.RemoveSettingPolFile(pPolFileManager, pPolType, WPMA_Constants.UserGroup) ? true : result;
            }

            // Computer selection
            result = ConfiguratorUBStyle.GPOConfigurator.SetCommonSetting(pPolFileManager, pPolType, WPMA_Constants.DisableCompSelectionRegValueName, WPMA_Constants.DisableCompSelectionRegValueName) ? true : result;
            // The exclusion OU and list follow the same set-or-remove pattern, keyed on bExclComp
            // instead of bUseSpecifiedUsers.
            if (Program.tiNew.bExclComp)
            {
                result = ConfiguratorUBStyle.GPOConfigurator.SetCommonSetting(pPolFileManager, pPolType, WPMA_Constants.ExclCompOU, WPMA_Constants.ExclCompOU) ? true : result;
                result = ConfiguratorUBStyle.GPOConfigurator.SetCommonSetting(pPolFileManager, pPolType, WPMA_Constants.ExclCompList, WPMA_Constants.ExclCompList) ? true : result;
            }
            else
            {
                result = ConfiguratorUBStyle.GPOConfigurator.RemoveSettingPolFile(pPolFileManager, pPolType, WPMA_Constants.ExclCompOU) ? true : result;
                result = ConfiguratorUBStyle.GPOConfigurator.RemoveSettingPolFile(pPolFileManager, pPolType, WPMA_Constants.ExclCompList) ? true : result;
            }

            // Comment
            result = ConfiguratorUBStyle.GPOConfigurator.SetCommonSetting(pPolFileManager, pPolType, WPMA_Constants.EnableCommentsRegValueName, WPMA_Constants.EnableCommentsRegValueName) ? true : result;
            result = ConfiguratorUBStyle.GPOConfigurator.SetCommonSetting(pPolFileManager, pPolType, WPMA_Constants.CommentPrompt, WPMA_Constants.CommentPrompt) ? true : result;

            result = ConfiguratorUBStyle.GPOConfigurator.SetCommonSetting(pPolFileManager, pPolType, WPMA_Constants.IdleTimeoutRegValueName, WPMA_Constants.IdleTimeoutRegValueName, false) ? true : result;
            result = ConfiguratorUBStyle.GPOConfigurator.SetCommonSetting(pPolFileManager, pPolType, WPMA_Constants.SessionLockRegValueName, WPMA_Constants.SessionLockRegValueName, false) ? true : result;
            
            // False here means none of the set or remove calls returned true.
            return result;
        }
                
    }
}
