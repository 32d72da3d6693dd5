/*
 * Applies saved settings to an Active Directory domain by creating or updating a Group Policy
 * Object, linking it to chosen OUs or to the domain root, and starting agent installation, with
 * results shown in message boxes and an optional progress handler. BeginApplySettings is the entry
 * point. It swaps Program.ti to the new TaskInfo and keeps the old one for rollback. It then runs
 * staged steps tracked by messageLevel, so a failure can restore the GPO from a backup taken by
 * CheckGpo. ConvertPathOuToCNAME turns slash-separated OU paths into distinguished names for
 * AddOUsToDomain and AddsOusToDomainDistableList, which decide which links to add and which to
 * remove.
 */
#region Using Directives

using ConfiguratorUBStyle;
using Microsoft.Win32;
using PrivaLio;
using PrivaLio.GPO;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using WELVEVIK.Properties;

#endregion


namespace WELVEVIK
{
    class GPOAndAgentsInstaller
    {
        /// <summary>
        /// Stays true until the first backup attempt, so on one instance CheckGpo runs at most
        /// once, even if BeginApplySettings is called again.
        /// </summary>
        private bool bCacheBackup = true;
        /// <summary>
        /// Records whether CheckGpo made a backup; on rollback this chooses between restoring the
        /// backup and unlinking and deleting the GPO.
        /// </summary>
        private bool bCache = false;
        //Backup
        private TaskInfo _thisgpoInfo = null;
        /// <summary>
        /// Manager for the GPO named Program.gpoDisplayName in the target domain; it is created
        /// inside BeginApplySettings and must exist before CheckGpo runs.
        /// </summary>
        private GPOManager _thisgpoManager = null;
        /// <summary>
        /// Keeps the manager that holds the backup, so rollback calls RestoreGPO on the same object
        /// that called BackupGPO.
        /// </summary>
        private GPOManager dbGpoManager = null;

        /// <summary>
        /// A null argument is only traced and leaves _thisgpoInfo null, so callers must pass a
        /// TaskInfo before calling BeginApplySettings.
        /// </summary>
        public GPOAndAgentsInstaller(TaskInfo gpoInfo)
        {
            if (gpoInfo != null)
            {
                this._thisgpoInfo = gpoInfo;
            }
            else
            {
                Trace.TraceInformation(ResourceStrings.GetString(537419231));
            }
        }

        /// <summary>
        /// The loop body runs at most once because every branch returns. The result is true only
        /// when Domain.GetDomain resolves strDomainName; a lookup failure or an empty name shows an
        /// error dialog and returns false.
        /// </summary>
        private bool CheckDomainName()
        {
            while (!String.IsNullOrEmpty(_thisgpoInfo.strDomainName))
            {
                try
                {
                    Domain domain = Domain.GetDomain(
                            new DirectoryContext(DirectoryContextType.Domain, _thisgpoInfo.strDomainName));
                    return true;
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.Message, Resources.GetString56(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            DialogResult dlg = MessageBox.Show(Resources.GetString12(), Resources.GetString67(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }

        #region Main function

        /// <summary>
        /// Takes one of three paths: isHideMac configures the GPO and runs agent installation
        /// inline, bSavePower false removes the old GPO, and otherwise the full staged apply runs
        /// with rollback on failure.
        /// </summary>
        internal void BeginApplySettings(IProgressHandler iph, MainDlg gpopolicy, bool isHideMac)
        {
            // Program.ti holds the previously saved settings and is used as the rollback source
            // and to find links to remove; from here on it holds the settings being applied.
            TaskInfo oldSgpoInfo = Program.ti;
            Program.ti = _thisgpoInfo;
            string sDbigFilePath = _thisgpoInfo.dirUNCShareMsiAgent;
            // This path reports no progress and no result messages, and it calls _InstallAgents on
            // the calling thread with a null handler and the old settings.
            if (isHideMac)
            {
                oldSgpoInfo.ConfigureUBStyle();
                try// init gpomanager
                {
                    _thisgpoManager = new GPOManager(Program.gpoDisplayName, _thisgpoInfo.strDomainName, true, Resources.GetString56(), Resources.GetString28());
                }
                catch (Exception exc)
                {
                    Trace.TraceWarning(ResourceStrings.GetString(537418339) + exc);
                    CloseForm(iph, gpopolicy);
                    return;
                }
                // A backup is taken only when the domain is unchanged, because only then does the
                // existing GPO belong to the same domain. dbGpoManager is set even when the backup
                // fails, and bCache then stays false.
                if (bCacheBackup && _thisgpoInfo.strDomainName == oldSgpoInfo.strDomainName)
                {
                    bCache = CheckGpo();
                    dbGpoManager = _thisgpoManager;
                    bCacheBackup = false;
                }
                try
                {
                    string onlyAddLicensedComputers = _thisgpoInfo.OnlyAddLicensedComputers();
                    // OpenSubKey returns null when the key is missing, and a failed write is only
                    // traced, so ALCOnly may stay unset without stopping the apply.
                    RegistryKey regWosa = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Program.sRootRegKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    regWosa.SetValue("ALCOnly", onlyAddLicensedComputers);
                }
                catch (Exception exc)
                {
                    Trace.WriteLine(ResourceStrings.GetString(537418278) + exc);
                }
                _thisgpoInfo.ConfigureUBStyle();
                ConfAgentUserText messageType = ConfAgentUserText.Okay;
                //AD Coonfigurations
                string message = AgentConfigurator.ConfigureGPOAndPermissions(_thisgpoManager, out messageType);
                _InstallAgents(null, oldSgpoInfo);
                return;
            }

            IncrementProgressBar(iph);
            // Turning power saving off saves the old settings with bSavePower cleared, then
            // removes the GPO from the old domain, if one is found, before closing the dialog.
            if (!_thisgpoInfo.bSavePower)
            {
                oldSgpoInfo.bSavePower = false;
                oldSgpoInfo.Save();

                try
                {
                    IncrementProgressBar(iph, 50);
                    GPOManager restoreGPO = new GPOManager(Program.gpoDisplayName, oldSgpoInfo.strDomainName, false);
                    if (restoreGPO.gpo != null)
                    {
                        Program.UnlinkAndDeleteGpo(oldSgpoInfo, restoreGPO);
                    }
                    // The info message and CloseForm run only if the unlink succeeds; on an
                    // exception the error is shown and the dialog stays open with its progress
                    // completed.
                    UserShowInfo(Resources.GetString59());
                    CloseForm(iph, gpopolicy);
                }
                catch (Exception exc)
                {
                    UserShowError(exc.Message);
                    CompleteProgressBar(iph);
                }
                return;
            }
            else
            {
                // Agents install on a separate thread, so that work overlaps with all the GPO
                // steps below and its errors never reach this method's catch blocks.
                InstallAgents(iph, _thisgpoInfo);
                string fileName = string.Empty;
                GPOManager filterGPO = null;
                try
                {
                    // A second GPO, named by a resource string, is opened only to check its
                    // software installation package. A GPMCUninstalledException closes the dialog
                    // silently, while any other failure shows an error and stops.
                    filterGPO = new GPOManager(ResourceStrings.GetString(537418480), Program.ti.strDomainName, false, Resources.GetString56(), Resources.GetString28());
                }
                catch (GPMCUninstalledException e)
                {
                    Trace.TraceWarning(ResourceStrings.GetString(537418466) + e);
                    CloseForm(iph, gpopolicy);
                    return;
                }
                catch (Exception exc)
                {
                    Trace.TraceWarning(ResourceStrings.GetString(537418400) + exc);
                    System.Windows.Forms.MessageBox.Show(Resources.GetString11() + exc.Message, Resources.GetString67(),
                                                       MessageBoxButtons.OK, MessageBoxIcon.Error);
                    CompleteProgressBar(iph);
                    return;
                }
                if (filterGPO != null && filterGPO.gpo != null)
                {
                    try
                    {
                        UserShowWarning(Resources.GetString16());
                        // Builds a directory path from a resource prefix and the GPO path, then
                        // steps down three child containers named by resource strings;
                        // Children.Find throws if any one is missing, which the catch below
                        // reports.
                        string query = ResourceStrings.GetString(537418371) + filterGPO.gpo.Path;
                        using (DirectoryEntry probeObjDomain = new DirectoryEntry(query))
                        using (DirectoryEntry sDIR = probeObjDomain.Children.Find(ResourceStrings.GetString(537418609)))
                        using (DirectoryEntry sDIRs = sDIR.Children.Find(ResourceStrings.GetString(537418594)))
                        using (DirectoryEntry sDIRss = sDIRs.Children.Find(ResourceStrings.GetString(537418591)))
                        {
                            object obj = false;
                            // Only the first child entry is read: its packageName with the first
                            // two characters dropped, and its versionNumber. When there are no
                            // children, fileName stays empty and obj stays false.
                            foreach (DirectoryEntry entry in sDIRss.Children)
                            {
                                fileName = entry.Properties["packageName"].Value.ToString().Substring(2);
                                obj = entry.Properties["versionNumber"].Value;
                                break;
                            }
                            // The package is refreshed only when one was found and its version is
                            // below 4. File.Replace moves the share's MSI onto fileName, keeps the
                            // previous file as fileName plus a suffix, and removes the source
                            // path; software installation is then reconfigured for that file.
                            if (!string.IsNullOrEmpty(fileName) && (Convert.ToInt32(obj) < 4))
                            {
                                File.Replace(Path.Combine(Program.ti.dirUNCShareMsiAgent, TaskInfo.nameMsiFile), fileName, fileName + ResourceStrings.GetString(537418513));

                                GPOConfigurator gpoconf = new GPOConfigurator(filterGPO);
                                gpoconf.ConfigureSoftwareInstallationIfNeeds(fileName, fileName, GPOConfiguration.NewGPO);
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        Trace.WriteLine(exc.ToString());
                        // A failure here stops the apply before messageLevel is used, so nothing
                        // is rolled back; the message names the package path that was read, if
                        // any.
                        UserShowError(String.Format(Resources.GetString17(), fileName));
                        CompleteProgressBar(iph);
                        return;
                    }
                }

                #region Configuration GPO
                // messageLevel marks the last stage reached, and the catch below uses it. Below 3
                // it only checks for the dubleMSI tag. From 3 to 9 nothing is undone. From 10 on,
                // the old settings are saved back and the GPO is restored or deleted. From 40 on,
                // the OU links are reversed too.
                int messageLevel = 0;
                List<string> enableList;
                List<string> disableList;
                try
                {
                    try
                    {
                        IncrementProgressBar(iph, 30);
                        _thisgpoManager = new GPOManager(Program.gpoDisplayName, _thisgpoInfo.strDomainName, true, Resources.GetString56(), Resources.GetString28());
                    }
                    catch (Exception exc)
                    {
                        Trace.TraceWarning(ResourceStrings.GetString(537418339) + exc);
                        CloseForm(iph, gpopolicy);
                        return;
                    }
                    IncrementProgressBar(iph, 33);

                    messageLevel = 3;

                    // Same backup rule as the isHideMac path; bCacheBackup keeps the backup to one
                    // per instance.
                    if (bCacheBackup && _thisgpoInfo.strDomainName == oldSgpoInfo.strDomainName)
                    {
                        bCache = CheckGpo();
                        dbGpoManager = _thisgpoManager;
                        bCacheBackup = false;
                    }
                    IncrementProgressBar(iph, 36);

                    messageLevel = 6;
                    // Save runs at level 6, so if it throws, the old settings are not written
                    // back.
                    _thisgpoInfo.Save();
                    IncrementProgressBar(iph, 40);

                    messageLevel = 10;
                    // From level 10 on, GPO content and permissions may change, so failures from
                    // here on trigger the restore branch.
                    _thisgpoInfo.ConfigureUBStyle();

                    ConfAgentUserText messageType = ConfAgentUserText.Okay;
                    //AD Coonfigurations
                    string message = AgentConfigurator.ConfigureGPOAndPermissions(_thisgpoManager, out messageType);
                    IncrementProgressBar(iph, 45);

                    messageLevel = 15;
                    //Share
                    try
                    {
                        // Both failure branches return from inside the try instead of throwing, so
                        // the outer catch and its rollback do not run. A Source equal to the
                        // CheckExistsShare value gets a message that names the share path twice;
                        // other errors show their own text.
                        AgentLocation.CheckExistsShare(sDbigFilePath);
                    }
                    catch (Exception exc)
                    {
                        if (exc.Source == AgentLocationException.Sources.CheckExistsShare.ToString())
                        {
                            UserShowWarning(String.Format(Resources.GetString27(), sDbigFilePath, sDbigFilePath));
                        }
                        else
                            UserShowWarning(exc.Message);
                        CompleteProgressBar(iph);
                        return;
                    }

                    IncrementProgressBar(iph, 50);

                    messageLevel = 20;

                    // An empty message shows nothing; otherwise the dialog icon follows
                    // messageType, and Okay or Info both show as information.
                    if (message.Length > 0)
                    {
                        if (messageType == ConfAgentUserText.Warning)
                            UserShowWarning(message);
                        else if (messageType == ConfAgentUserText.Error)
                            UserShowError(message);
                        else
                            UserShowInfo(message);
                    }

                    IncrementProgressBar(iph, 55);

                    messageLevel = 25;

                    //Applying
                    enableList = AddOUsToDomain(_thisgpoInfo);

                    messageLevel = 30;

                    // The removal list is built from the old settings, minus whatever the new
                    // settings still link, so only stale links are removed.
                    disableList = AddsOusToDomainDistableList(oldSgpoInfo, _thisgpoInfo);

                    messageLevel = 40;
                    // Reaching level 40 before this call lets rollback reverse links even if this
                    // call is what failed.
                    _thisgpoManager.GpoLinkAndUnlinkOUs(enableList, disableList);
                    IncrementProgressBar(iph, 80);

                    messageLevel = 50;
                    try
                    {
                        // With exclusions turned off, an empty list is passed so that all earlier
                        // exclusions are cleared.
                        if (_thisgpoInfo.bExclComp)//excluding
                            _thisgpoManager.ChangeComputerSecurityPermissions(
                                _thisgpoInfo.exclComps);
                        else//removing computer exclusions
                        {
                            _thisgpoManager.ChangeComputerSecurityPermissions(
                                new List<string>());
                        }

                    }
                    catch (Exception exc)
                    {
                        // A failure here is only a warning and does not roll back; raising
                        // messageType to Warning suppresses the success message below.
                        if (messageType == ConfAgentUserText.Okay)//do not overwrite previous messages
                            messageType = ConfAgentUserText.Warning;
                        UserShowWarning(exc.Message);
                    }
                    IncrementProgressBar(iph, 90);
                    messageLevel = 60;

                    // When the domain changed, this removes the GPO from the previous domain; its
                    // own errors become warnings and do not reach the catch.
                    AddGpoSettings(_thisgpoInfo, oldSgpoInfo);
                    messageLevel = 70;
                    // The success message is shown only when no warning or error was recorded
                    // along the way.
                    if (messageType == ConfAgentUserText.Okay || messageType == ConfAgentUserText.Info)
                    {
                        IncrementProgressBar(iph, 100);
                        CompleteProgressBar(iph);
                        UserShowInfo(Resources.GetString60());
                    }

                    // Example: a trial install with 60 computers completes the progress and shows
                    // the limit message, because 60 > 50. A full version whose licenseCount fails
                    // to parse uses int.MaxValue, so no count can exceed it.
                    int count = ComputerCountCalculator.CountComputers();
                    Trace.TraceInformation(ResourceStrings.GetString(537418503), count.ToString());
                    if (!Program.m_bFullVersion && count > 50)
                    {
                        IncrementProgressBar(iph, 100);
                        CompleteProgressBar(iph);
                        UserShowInfo(String.Format(Resources.GetString09(), count));
                    }
                    else
                    {
                        if (Program.m_bFullVersion)
                        {
                            int licensedComputerCount;
                            if (!int.TryParse(Program.m_lh.licenseCount, out licensedComputerCount))
                                licensedComputerCount = int.MaxValue;
                            if (count > licensedComputerCount)
                            {
                                IncrementProgressBar(iph, 100);
                                CompleteProgressBar(iph);
                                UserShowWarning(String.Format(Resources.GetString31(),
                                                              Program.m_lh.licenseCount, count));
                            }
                        }
                    }
                    CompleteProgressBar(iph);
                    CloseForm(iph, gpopolicy);
                    return;
                }
                catch (Exception exc)
                {
                    // Any exception in the staged block lands here. The trace records
                    // messageLevel, so the failing stage can be found.
                    Trace.TraceInformation(ResourceStrings.GetString(537418746) + messageLevel + Environment.NewLine + exc.ToString());
                    ///
                    /// resore to backup
                    /// 
                    if (messageLevel < 3)
                    {
                        // An exception tagged with Data["Source"] equal to "dubleMSI" before level
                        // 3 closes the dialog with no rollback, but the error message below is
                        // skipped only in that case.
                        if (exc.Data.Contains("Source") && exc.Data["Source"].ToString() == "dubleMSI")
                        {
                            CloseForm(iph, gpopolicy);
                            return;
                        }
                    }
                    else if (messageLevel >= 10)
                    {
                        try
                        {
                            // Writes the previous settings back first; a failure is traced, and
                            // the GPO restore is still attempted.
                            oldSgpoInfo.Save();
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceInformation(ResourceStrings.GetString(537418695) + ex.ToString());
                        }
                        try
                        {
                            if (bCache)
                            {
                                // RestoreGPO on the manager that took the backup brings back the
                                // earlier GPO content.
                                dbGpoManager.RestoreGPO(true);
                                if (messageLevel >= 40)
                                {
                                    // Swapping the arguments reverses the earlier linking: the old
                                    // OUs are linked again, and those added only by the new
                                    // settings are unlinked.
                                    enableList = AddOUsToDomain(oldSgpoInfo);

                                    disableList = AddsOusToDomainDistableList(_thisgpoInfo, oldSgpoInfo);
                                    _thisgpoManager.GpoLinkAndUnlinkOUs(enableList, disableList);
                                }
                            }
                            else
                            {
                                // With no backup there is nothing to restore, so the GPO is
                                // unlinked from the new settings' targets and deleted.
                                Program.UnlinkAndDeleteGpo(_thisgpoInfo, _thisgpoManager);
                            }

                        }
                        catch (Exception ex)
                        {
                            Trace.TraceInformation(ResourceStrings.GetString(537418685) + ex.ToString());
                        }
                    }
                    string errMsg = Resources.GetString11() +
                                    Environment.NewLine + Environment.NewLine +
                                    exc.Message;
                    UserShowError(errMsg);
                    CompleteProgressBar(iph);
                }
                // Reached only after the catch, because the success path returns earlier.
                CompleteProgressBar(iph);
                return;
                #endregion

            }

        }

        /// <summary>
        /// Returns early only when both arguments are null; otherwise the dialog closes and
        /// receives the progress handler.
        /// </summary>
        private void CloseForm(IProgressHandler iph, MainDlg gpopolicy)
        {
            if (iph == null && gpopolicy == null)
                return;
            gpopolicy.CloseForm(iph);
        }


        #endregion


        #region Agent

        /// <summary>
        /// Installs agents on target computers in separate thread, this prevents app from deadlocking.
        /// </summary>
        private void InstallAgents(IProgressHandler iph, TaskInfo gpoInfo)
        {
            // A thread created this way is a foreground thread, so the process keeps running until
            // agent installation ends.
            Thread workerThread = new Thread(() => _InstallAgents(iph, gpoInfo));
            workerThread.Start();
        }

        /// <summary>
        /// Every exception is caught and only traced, so a failure never ends the thread with an
        /// unhandled exception or shows anything to the user.
        /// </summary>
        private void _InstallAgents(IProgressHandler iph, TaskInfo gpoInfo)
        {
            try
            {
                AgnetsInstaller agentsInstaller = new AgnetsInstaller(gpoInfo, iph);
                agentsInstaller.InstallAgents();
            }
            catch (Exception exc)
            {
                Trace.TraceError(ResourceStrings.GetString(537418645) + exc);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Skips the backup and returns false for a newly created GPO, a missing GPO, or backups
        /// turned off in Program.ti, which holds the new settings by then. Otherwise it returns
        /// true only if BackupGPO completes.
        /// </summary>
        private bool CheckGpo()
        {
            bool result = false;
            if (_thisgpoManager.itisNewGPO || _thisgpoManager.gpo == null || Program.ti.bBackupGPO_off)
                return result;
            if (!result)
            {
                try
                {
                    _thisgpoManager.BackupGPO(true);
                    result = true;
                }
                catch (Exception e)
                {
                    result = false;
                    Trace.TraceInformation(Program.MethodName() + e.ToString());
                }
            }
            return result;
        }

        /// <summary>
        /// Acts only when the domain changed: it deletes the GPO left in the previous domain. step
        /// records progress for the trace, and a failure becomes a warning instead of an exception.
        /// </summary>
        private void AddGpoSettings(TaskInfo gpoInfo, TaskInfo gpoInfoBackup)
        {
            int step = 0;

            string domainName = gpoInfo.strDomainName;

            if (domainName != gpoInfoBackup.strDomainName)
            {
                step = 1;
                Trace.TraceInformation(ResourceStrings.GetString(537417853));
                try
                {
                    GPOManager restoreGPO = new GPOManager(Program.gpoDisplayName, gpoInfoBackup.strDomainName, false, Resources.GetString56(), Resources.GetString28());
                    step = 10;

                    if (restoreGPO.gpo != null)
                    {
                        step = 15;
                        Trace.TraceInformation(ResourceStrings.GetString(537417811));

                        Program.UnlinkAndDeleteGpo(gpoInfoBackup, restoreGPO);
                    }
                    step = 20;
                }
                catch (Exception exc)
                {
                    string message = string.Format(Resources.GetString29(),
                                                   gpoInfoBackup.strDomainName);
                    Trace.TraceInformation(Program.MethodName() + ResourceStrings.GetString(537417781) + message);
                    Trace.TraceInformation(Program.MethodName() + ResourceStrings.GetString(537418746) + step + Environment.NewLine + exc.Message + exc.StackTrace);
                    UserShowWarning(message);
                }
            }
        }

        /// <summary>
        /// The old domain root is always added first. Example: old domain corp.example.com with OU
        /// corp.example.com/Sales, new settings limited to that same OU. The list
        /// [DC=corp,DC=example,DC=com, OU=Sales,DC=corp,DC=example,DC=com] loses the Sales entry,
        /// so only the root link is removed.
        /// </summary>
        private List<string> AddsOusToDomainDistableList(TaskInfo oldSgpoInfo, TaskInfo sgpoInfo)
        {
            List<string> oldOuDomainList = new List<string>();
            oldOuDomainList.Add(ConvertPathOuToCNAME(oldSgpoInfo.strDomainName));
            Trace.TraceInformation(ResourceStrings.GetString(537417748) + oldSgpoInfo.savePowerOUs.Count);
            // Empty old paths are skipped. If the new settings disable power saving, nothing is
            // removed from the list, so every old link and the root are unlinked.
            foreach (string path in oldSgpoInfo.savePowerOUs)
                if (path.Length > 0)
                {
                    string nameDomain = ConvertPathOuToCNAME(path);
                    oldOuDomainList.Add(nameDomain);
                }

            if (sgpoInfo.bSavePower && sgpoInfo.bSavePowerOU)
            {
                foreach (string path in sgpoInfo.savePowerOUs)
                {
                    string nameDomain = ConvertPathOuToCNAME(path);

                    // List.Remove deletes only the first match, so a path that appears twice in
                    // the old list stays in it once.
                    if (oldOuDomainList.Contains(nameDomain))
                        oldOuDomainList.Remove(nameDomain);
                }
            }
            else if (sgpoInfo.bSavePower) //если не указаны OU, то применяем на весть домен
            {
                oldOuDomainList.Remove(ConvertPathOuToCNAME(sgpoInfo.strDomainName));
            }

            return oldOuDomainList;
        }

        /// <summary>
        /// Returns an empty list when power saving is off. Otherwise it returns one entry per
        /// configured OU, or only the domain root when no OUs are selected.
        /// </summary>
        private List<string> AddOUsToDomain(TaskInfo gpoInfo)
        {
            Trace.TraceInformation(Program.MethodName());

            List<string> ouDomainList = new List<string>();

            if (gpoInfo.bSavePower)
            {
                if (gpoInfo.bSavePowerOU)
                {
                    Trace.TraceInformation(ResourceStrings.GetString(537417741));
                    foreach (string path in gpoInfo.savePowerOUs)
                    {
                        string cn = ConvertPathOuToCNAME(path);
                        ouDomainList.Add(cn);
                    }
                }
                else
                {
                    Trace.TraceInformation(ResourceStrings.GetString(537417979));
                    ouDomainList.Add(ConvertPathOuToCNAME(gpoInfo.strDomainName));
                }
            }

            Trace.TraceInformation(Program.MethodName() + ResourceStrings.GetString(537417949));

            return ouDomainList;
        }

        /// <summary>
        /// Example: "corp.example.com/Sales/East" splits into three parts. Read from last to first,
        /// it becomes OU=East,OU=Sales,DC=corp,DC=example,DC=com once the trailing comma is
        /// removed. An empty path yields an empty string, and on any exception the input path is
        /// returned unchanged.
        /// </summary>
        public static string ConvertPathOuToCNAME(string path)
        {
            string domainOuPath = String.Empty;
            try
            {
                string[] oupath = path.Split("/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                // Reverse order is needed because distinguished names list the most specific
                // component first, while the input path lists the domain first.
                for (int i = oupath.Length - 1; i >= 0; i--)
                {
                    string part = oupath[i];

                    if (i > 0)
                        domainOuPath += String.Format("OU={0}", part) + ",";

                    if (i == 0) //если это домен, то DC
                    {
                        string[] dcoupath = part.Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                        for (int j = 0; j < dcoupath.Length; j++)
                        {
                            string dcPart = dcoupath[j];
                            domainOuPath += string.Format("DC={0}", dcPart) + ",";
                        }
                    }
                }

                // Every appended component ends with a comma, so removing the last character drops
                // exactly that trailing comma.
                if (domainOuPath.Length > 1)
                    domainOuPath = domainOuPath.Remove(domainOuPath.Length - 1);
            }
            catch (Exception exc)
            {
                if (domainOuPath == null)
                    domainOuPath = string.Empty;
                Trace.TraceWarning(ResourceStrings.GetString(537417878) + domainOuPath + Environment.NewLine + exc.ToString());
                domainOuPath = path;
            }
            return domainOuPath;
        }

        #endregion

        #region UserShow
        /// <summary>
        /// Method for user show functionality
        /// </summary>
        public static void UserShowError(string message)
        {
            // MessageBox.Show is modal and blocks the calling thread until dismissed, so
            // BeginApplySettings pauses at each message it shows between steps.
            DialogResult dialog = MessageBox.Show(message, Resources.GetString67(), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        /// <summary>
        /// Method for user show functionality
        /// </summary>
        public static void UserShowInfo(string message)
        {
            DialogResult dialog = MessageBox.Show(message, Resources.GetString67(), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        /// <summary>
        /// Method for user show functionality
        /// </summary>
        public static void UserShowWarning(string message)
        {
            DialogResult dialog = MessageBox.Show(message, Resources.GetString67(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        #endregion
        #region Progress Bar

        /// <summary>
        /// Does nothing when no handler is given, which lets the same calls serve runs with and
        /// without a progress dialog.
        /// </summary>
        void IncrementProgressBar(IProgressHandler iph, int percent)
        {
            if (iph != null)
                iph.ShowProgress(percent);
        }

        /// <summary>
        /// Resets the progress to 0 and shows a status text taken from the resource strings.
        /// </summary>
        void IncrementProgressBar(IProgressHandler iph)
        {
            if (iph != null)
                iph.ShowProgress(0, ResourceStrings.GetString(537418105));
        }

        /// <summary>
        /// May run more than once in a single apply; any repeat calls go to the handler's Complete
        /// method as well.
        /// </summary>
        void CompleteProgressBar(IProgressHandler iph)
        {
            if (iph != null)
                iph.Complete();
        }

        #endregion
    }
}
