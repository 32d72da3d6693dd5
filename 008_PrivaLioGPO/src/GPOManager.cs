/*
 * Manages one Group Policy Object through the GPMC COM interfaces. The constructor creates the
 * GPMC root object, binds to a domain, and finds the GPO by display name, creating it if allowed.
 * After that, the instance's members back the GPO up to a shared SYSVOL folder and restore it,
 * link it to and unlink it from scope-of-management paths, and copy an ADM template into the GPO's
 * Adm folder while keeping its entry in Registry.pol. They can also rewrite the GPO's DACL with
 * deny entries for a set of computers. Every later call depends on g_IGpm, g_ConstantsInterface,
 * g_GPODomain and gpo, which the constructor sets. RestoreGPO(true) also depends on the result
 * left by an earlier BackupGPO.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Text;
using System.Windows.Forms;
using ActiveDs;
using GPMGMTLib;

namespace PrivaLio.GPO
{
    /// <summary>
    /// Holds no static state, so every instance binds to its own domain and GPO during
    /// construction; a constructor that throws leaves no usable object.
    /// </summary>
    public class GPOManager
    {

        #region Fields

        /// <summary>
        /// A string describing the GPO.
        /// Display name for this GPO
        /// </summary>
        string g_GPODisplayName = string.Empty;

        /// <summary>
        /// GPMC root object set by initIGPM; constants, domain binding, search criteria, backup
        /// folders and trustees are all obtained through it.
        /// </summary>
        IGPM g_IGpm = null;

        /// <summary>
        /// Domain binding returned by GetDomain; it is used for GPO search and creation, SOM lookup
        /// and restore.
        /// </summary>
        IGPMDomain g_GPODomain = null;

        /// <summary>
        /// Supplies the search property and operator codes and the DC flags passed to GPMC calls;
        /// it is fetched once in the constructor.
        /// </summary>
        IGPMConstants g_ConstantsInterface = null;

        /// <summary>
        /// Filled by reference in AD_Utils.GetDomainParameters and passed to GetDomain.
        /// </summary>
        string g_DomainController = string.Empty;
        /// <summary>
        /// Also filled by AD_Utils.GetDomainParameters; BaseGpoPath uses this name, not the
        /// GPMC-reported domain, for the Policies path.
        /// </summary>
        string g_DomainName = string.Empty;

        /// <summary>
        /// Body text of the install-GPMC dialog; the main constructor overwrites it before initIGPM
        /// can show the dialog.
        /// </summary>
        string message = Messages.PleaseInstallGpmcPrompt();
        /// <summary>
        /// Dialog caption; readonly, but any constructor may still assign it.
        /// </summary>
        readonly string g_ProductName = "#GPME_fdbm1";

        #endregion Fields

        #region 본본본본본본본본본 Variables 본본본본본본본본본

        /// <summary>
        /// Controller name read back from the GPMC domain object after binding, so it reflects the
        /// controller GPMC actually chose; SYSVOL paths are built from it.
        /// </summary>
        public readonly string domainController = null;

        /// <summary>
        /// Domain name reported by GPMC; GetBackupDir passes it with domainController to locate
        /// SYSVOL.
        /// </summary>
        public readonly string domain = null;

        /// <summary>
        /// Stays null when no GPO has the display name and creation was not requested; members that
        /// read gpo.ID need it set.
        /// </summary>
        public readonly GPMGPO gpo = null;

        /// <summary>
        /// True only when GetGPO created the GPO during construction.
        /// </summary>
        public readonly bool itisNewGPO = false;

        #endregion 본본본본본본본본본 Variables 본본본본본본본본본

        #region 본본본본본본본본본 Constants 본본본본본본본본본

        /// <summary>
        /// Result of the last backup in this instance; null means no successful backup yet, which
        /// RestoreGPO(true) treats as "nothing to restore".
        /// </summary>
        private GPMResult result = null;

        /// <summary>
        /// Opened with Process.Start when the user accepts the prompt and the OS major version is
        /// not 6.
        /// </summary>
        private static readonly string UrlPrefixServer2008 = "#GPM1_x8";

        /// <summary>
        /// Opened for an OS 6.0 workstation whose user accepts the prompt.
        /// </summary>
        private static readonly string UrlPrefixServer2012 = "#GPMW8_x82";

        /// <summary>
        /// Opened for an OS 6.1 or later workstation whose user accepts the prompt.
        /// </summary>
        private static readonly string g_UrlGPMWin8_x86_ = "#UrlGPMWin8_x86_x82";

        /// <summary>
        /// DACL_SECURITY_INFORMATION flag for the GPO security descriptor.
        /// </summary>
        private const int DaclSecurityInformation = 4;

        /// <summary>
        /// Trustee type of a computer account.
        /// </summary>
        private const int TrusteeTypeComputer = 9;

        #endregion 본본본본본본본본본 Constants 본본본본본본본본본

        #region 본본본본본본본본본 Constructors 본본본본본본본본본

        /// <summary>
        /// Uses the default caption and prompt, and creates the GPO if it is missing.
        /// </summary>
        public GPOManager(string gpoDisplayName, string tiDomainName)
            : this(gpoDisplayName, tiDomainName, true)
        {
        }

        /// <summary>
        /// The chained constructor already ran with the default caption, so a GPMC prompt during
        /// construction still shows the default; this caption applies only afterwards.
        /// </summary>
        public GPOManager(string gpoDisplayName, string tiDomainName, string productName)
            : this(gpoDisplayName, tiDomainName, true)
        {
            g_ProductName = productName;
        }

        /// <summary>
        /// Supplies the default caption and prompt text to the main constructor.
        /// </summary>
        public GPOManager(string gpoDisplayName, string tiDomainName, bool bCreateGpoIfNotExist)
            : this(gpoDisplayName, tiDomainName, bCreateGpoIfNotExist, "#GPME_fdbm1", Messages.PleaseInstallGpmcPrompt())
        {
        }

        /// <summary>
        /// The caption and prompt are assigned first because initIGPM may show a dialog that uses
        /// them.
        /// </summary>
        public GPOManager(string gpoDisplayName, string tiDomainName, bool bCreateGpoIfNotExist, string productName, string message)
        {
            g_ProductName = productName;
            this.message = message;

            #region Trace assembly version

            // The executing assembly must carry an AssemblyFileVersionAttribute; its version is
            // only traced.
            string bak_FileVersion = ((AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyFileVersionAttribute))).Version;
            Trace.TraceInformation("Version: " + bak_FileVersion);

            #endregion Trace assembly version

            #region Check input parameters

            // A missing name is rejected before any COM object is created.
            if (String.IsNullOrEmpty(gpoDisplayName))
            {
                string bak_msg = Messages.GroupPolicyNameNotSpecified();
                Trace.TraceError(bak_msg);
                throw new Exception(bak_msg);
            }
            else
            {
                g_GPODisplayName = gpoDisplayName;
            }

            #endregion Check input parameters

            #region Try to init GPM

            Trace.TraceInformation("IGPM Init start");
            // Either sets g_IGpm or throws, so the block below can use it without a null check.
            initIGPM();

            #endregion Try to init GPM

            #region Try to create GPO if need.

            // Each completed step appends its tag, so on failure the trace shows how far it got.
            // For example, "GeneralGetConstantsGetDomainParameters" means GetDomain failed.
            string level = "General";

            try
            {
                g_ConstantsInterface = g_IGpm.GetConstants();
                level += "GetConstants";

                Trace.TraceInformation("GPOManager::tiDomainName=" + tiDomainName);
                // Both domain fields are filled by reference here, so they are empty until this
                // call succeeds.
                AD_Utils.GetDomainParameters(tiDomainName, ref g_DomainController, ref g_DomainName); //get requiered domain variables

                Trace.TraceInformation("GPOManager::g_DomainController=" + g_DomainController);
                level += "GetDomainParameters";

                Trace.TraceInformation("GPM:g_DomainController=" + g_DomainController);
                // UseAnyDC lets GPMC pick a controller; the name it chose is read back just below.
                g_GPODomain = g_IGpm.GetDomain(g_DomainController, null, g_ConstantsInterface.UseAnyDC);
                level += "GetDomain";

                // Readonly fields can be assigned here because this is still the constructor.
                domainController = g_GPODomain.DomainController;
                level += "get_DomainController";

                domain = g_GPODomain.Domain;
                Trace.TraceInformation("GPM:domainController=" + domainController);
                level += "get_Domain";

                // itisNewGPO is readonly, but passing it by reference is allowed inside a
                // constructor. GetGPO returns null if no GPO exists and creation is off.
                gpo = GetGPO(bCreateGpoIfNotExist, ref itisNewGPO);

                level += "GetGPO";
            }
            catch (Exception)
            {
                Trace.TraceInformation("General error:" + level);
                // A bare throw keeps the original exception and stack; only the step tag is added
                // to the trace.
                throw;
            }

            #endregion Try to create GPO if need.
        }

        #endregion 본본본본본본본본본본 Constructors 본본본본본본본본본본

        #region 본본본본본본본본본본 GPMC initialization 본본본본본본본본본본

        /// <summary>
        /// Creating GPMClass fails when the GPMC COM classes are not registered. Any "/silent"
        /// argument on the command line, in any letter case, makes it throw without a dialog.
        /// Otherwise it shows the install prompt and throws with Data["MessageShown"] set to
        /// "true", recording that the user already saw a dialog.
        /// </summary>
        private void initIGPM()
        {
            try
            {
                g_IGpm = new GPMClass();
            }
            catch (Exception ex)
            {
                string[] args = Environment.GetCommandLineArgs();
                for (int i = 0; i < args.Length; i++)
                {
                    string arg = args[i];
                    if (arg.ToLower() == "/silent")
                        throw new GPMCUninstalledException("GPMC is not installed.", ex);
                }

                Trace.TraceError(Messages.UnableToInitializeGpmc() + Environment.NewLine + ex.ToString());
                ShowInstallGpmcPrompt();
                Exception notInstalled = new GPMCUninstalledException(Messages.GpmcNotInstalled(), ex);
                notInstalled.Data.Add("MessageShown", "true");
                throw notInstalled;
            }
        }

        /// <summary>
        /// Picks the dialog by OS version. A major version other than 6 gets a Yes/No prompt.
        /// Version 6.0 and version 6.1 or later each split into workstation (Yes/No prompt with its
        /// own link) and server (OK-only message with no link). For example, 6.2 on a server goes
        /// to the last else branch and only shows InstallGpmcOnServerPrompt.
        /// </summary>
        private void ShowInstallGpmcPrompt()
        {
            int major = Environment.OSVersion.Version.Major;
            int minor = Environment.OSVersion.Version.Minor;

            if (major != 6)
            {
                if (MessageBox.Show(message, g_ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Hand) == DialogResult.Yes)
                    Process.Start(UrlPrefixServer2008);
            }
            else if (minor < 1)
            {
                if (OSTypeDetector.IsWorkstation())
                {
                    if (MessageBox.Show(message, g_ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Hand) == DialogResult.Yes)
                        Process.Start(UrlPrefixServer2012);
                }
                else
                {
                    MessageBox.Show(Messages.InstallGpmcOnServerPrompt(), g_ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            else
            {
                if (OSTypeDetector.IsWorkstation())
                {
                    if (MessageBox.Show(message, g_ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Hand) == DialogResult.Yes)
                        Process.Start(g_UrlGPMWin8_x86_);
                }
                else
                {
                    MessageBox.Show(Messages.InstallGpmcOnServerPrompt(), g_ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }

        #endregion 본본본본본본본본본본 GPMC initialization 본본본본본본본본본본

        #region 본본본본본본본본본본 Public Methods 본본본본본본본본본본

        /// <summary>
        /// Backs up with eraseOld true and swallows every error. It resets result to null on
        /// failure, so RestoreGPO(true) then reports that no backup exists.
        /// </summary>
        public void BackupGPOThread()
        {
            try
            {
                BackupGPO(true);
            }
            catch (Exception ex)
            {
                this.result = null;
                Trace.TraceInformation(MethodName() + ex.ToString());
            }
        }

        /// <summary>
        /// Backup GPO to the backup folder in SYSVOL.
        /// </summary>
        public void BackupGPO(bool eraseOld)
        {
            // Cleared first so that a failed backup does not leave an older result behind.
            this.result = null;
            Trace.TraceInformation(MethodName());

            #region Prepe/delete folder

            // GetBackupDir creates the folder if it is missing, so it exists before erasing and
            // before Backup.
            string podirname = GetBackupDir();
            try
            {
                // Erasing runs only when a GPO is bound and eraseOld is set. It clears the whole
                // shared folder, including backups of other GPOs stored there.
                if (gpo != null)
                {
                    if (eraseOld)
                    {
                        Trace.TraceInformation("Erase the folder content:");
                        if (Directory.Exists(podirname))
                        {
                            // Returns both files and subfolders; each is removed by its own
                            // method, and a failure on one entry is ignored so the rest are still
                            // tried.
                            string[] files = Directory.GetFileSystemEntries(podirname);
                            foreach (string fil in files)
                            {
                                try
                                {
                                    if (Directory.Exists(fil))
                                    {
                                        Directory.Delete(fil, true);
                                    }
                                    else
                                    {
                                        if (File.Exists(fil))
                                        {
                                            File.Delete(fil);
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Enumeration errors are only traced; the backup below still runs.
                Trace.TraceInformation(MethodName() + ex.ToString());
            }

            #endregion Prepe/delete folder

            // A null progress object requests the synchronous form, so the result is complete when
            // Backup returns.
            object progress = null;
            object cancel;
            Trace.TraceInformation("Try to backup GPO.");
            // Backs up into the shared GPOBackup folder. With eraseOld false, older backups stay,
            // and RestoreGPO picks this policy's most recent one among them.
            result = gpo.Backup(podirname, "", ref progress, out cancel);
            // A failing overall status surfaces as a COM exception; result has already been
            // assigned at that point.
            result.OverallStatus();
            for (int ii = 0; ii < result.Status.Count; ii++)
            {
                string msg = ((IGPMStatusMsg)result.Status[ii]).ToString();
            }
            Trace.TraceInformation("GPO Backuped.");
        }

        /// <summary>
        /// Returns the shared "GPOBackup" folder under the path from
        /// GPOSoftwareInstallation.GetEllaVanSysvolDir, creating it if needed. The suffix is
        /// appended without a separator, so the returned base must end with one.
        /// </summary>
        private string GetBackupDir()
        {
            string resultdir = GPOSoftwareInstallation.GetEllaVanSysvolDir(this.domain, this.domainController) + @"GPOBackup\";

            if (!Directory.Exists(resultdir)) Directory.CreateDirectory(resultdir);
            return resultdir;
        }

        /// <summary>
        /// Builds a braced per-GPO subfolder and creates it. For example, baseDir "B" and gpoGuid
        /// "G" give "B\{G}\".
        /// </summary>
        private static string PrepareGpoBackupDir(string baseDir, string gpoGuid)
        {
            string dirName = baseDir + @"\{" + gpoGuid + @"}\";
            if (!Directory.Exists(dirName)) Directory.CreateDirectory(dirName);
            return dirName;
        }

        /// <summary>
        /// Passes false, so it restores from the newest backup in the folder even when this
        /// instance made none.
        /// </summary>
        public void RestoreGPO()
        {
            GPMResult result = RestoreGPO(false);
        }

        /// <summary>
        /// With onlyCurrentSeans true, it returns null without touching GPMC unless this instance
        /// has a backup result. Otherwise it searches the shared folder for this GPO's most recent
        /// backup and restores it over the GPO in the bound domain.
        /// </summary>
        public GPMResult RestoreGPO(bool onlyCurrentSeans)
        {
            GPMResult resultRestore = null;

            // With onlyCurrentSeans false, the method only logs here and goes on to search the
            // shared folder anyway.
            if (this.result == null)
            {
                Trace.TraceInformation("No backup has been made in the current session.");
                if (onlyCurrentSeans)
                {
                    return null;
                }
            }

            // Wraps the same shared folder that BackupGPO writes to.
            GPMBackupDir gbd = g_IGpm.GetBackupDir(GetBackupDir());
            GPMBackup activeBackup = null;

            GPMSearchCriteria criteria = g_IGpm.CreateSearchCriteria();

            Trace.TraceInformation("criteria=" + criteria.ToString());
            // Only the most recent backup of this policy in the folder is searched for.
            criteria.Add(g_ConstantsInterface.SearchPropertyGPOID, g_ConstantsInterface.SearchOpEquals, gpo.ID);
            criteria.Add(g_ConstantsInterface.SearchPropertyBackupMostRecent, g_ConstantsInterface.SearchOpEquals, true);

            GPMBackupCollection gpoBackups = gbd.SearchBackups(criteria);

            // GPMC collections are indexed from 1, so [1] is the first and only match.
            if (gpoBackups.Count > 0)
            {
                activeBackup = (GPMBackup)gpoBackups[1];
            }

            // With no matching backup, activeBackup is still null and this read throws
            // NullReferenceException before any restore is attempted.
            string ss1 = activeBackup.ID;
            string ss2 = activeBackup.GPODisplayName;
            string ss3 = activeBackup.GPOID;

            object progress = null;
            object cancel;

            // DoNotValidateDC skips the controller check. The backup's GPO identity decides which
            // GPO is overwritten.
            resultRestore = g_GPODomain.RestoreGPO(activeBackup, g_ConstantsInterface.DoNotValidateDC, ref progress, out cancel);

            // As in BackupGPO, a failing overall status surfaces as an exception here.
            resultRestore.OverallStatus();
            for (int ii = 0; ii < resultRestore.Status.Count; ii++)
            {
                string msg = ((IGPMStatusMsg)resultRestore.Status[ii]).ToString(); // Message describing the result.
            }
            return resultRestore;
        }

        /// <summary>
        /// All unlinks run before all links, so a path that appears in both lists ends up linked.
        /// Every entry is attempted, and the errors are thrown together at the end, unlink messages
        /// first. UnLinkSomToGpo returns false without throwing when a SOM cannot be found, so such
        /// paths add nothing to the message.
        /// </summary>
        public void GpoLinkAndUnlinkOUs(List<string> lstLinkOU, List<string> lstUnLinkOU)
        {
            string strBigMessage = String.Empty;
            for (int i = 0; i < lstUnLinkOU.Count; i++)
                try
                { UnLinkSomToGpo(lstUnLinkOU[i]); } //Unlink GPO from SOM
                catch (Exception err) { strBigMessage += err.Message + Environment.NewLine; }

            string ADstrBigMesBunch = string.Empty;
            for (int i = 0; i < lstLinkOU.Count; i++)
                try
                { LinkSomToGpo(lstLinkOU[i]); } //Link GPO to SOM
                catch (Exception err) { ADstrBigMesBunch = ADstrBigMesBunch + err.Message + Environment.NewLine; }

            if ((strBigMessage.Length > 0) || (ADstrBigMesBunch.Length > 0)) throw new Exception(strBigMessage + ADstrBigMesBunch);
        }

        /// <summary>
        /// Copy the addmin file to the sysvol.
        /// </summary>
        public void AdmCopy(string admFileName)
        {
            // Rejected before any path is built or any folder is created.
            if (string.IsNullOrEmpty(admFileName))
            {
                string emptyMessage = Messages.AdmFileNameNotSpecified();
                Trace.TraceInformation(emptyMessage);
                throw new Exception(emptyMessage);
            }
            string exeDir;
            Trace.TraceInformation("Prepare baseGpoDir.");
            string baseGpoDir = BaseGpoPath();
            Trace.TraceInformation("baseGpoDir:" + baseGpoDir);
            // BaseGpoPath has no trailing separator, so the Adm folder name is given with both
            // separators.
            string admDir = baseGpoDir + @"\Adm\";
            Trace.TraceInformation("admDir:" + admDir);
            if (!Directory.Exists(admDir)) Directory.CreateDirectory(admDir);
            Trace.TraceInformation("Prepare source adm.");
            // The ADM file is taken from the folder holding this assembly, not from the current
            // directory.
            exeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Trace.TraceInformation("exeDir:" + exeDir);
            string destAdm = admDir;
            Trace.TraceInformation("destAdm:" + destAdm);
            //Copy file
            Trace.TraceInformation("Copy admin file.");
            string tmpRet = string.Empty;
            // Overwrites an existing copy. IO errors are retried, and tmpRet holds the last error
            // text for the exception below.
            if (!CopyFileRetry(Path.Combine(exeDir, admFileName), destAdm + admFileName, out tmpRet))
            {
                string tmrMessage = String.Format(Messages.AdmFileCantBeCopied(), Path.Combine(exeDir, admFileName), destAdm + admFileName);
                Trace.TraceError(tmrMessage + Environment.NewLine + tmpRet);
                throw new Exception(tmrMessage + Environment.NewLine + tmpRet);
            }

            // Runs only after a successful copy, so Registry.pol never names a file that failed to
            // copy.
            AdmEnable(admFileName);
        }

        /// <summary>
        /// ADD REFERENCE ON TEMPLATE FROM ADM FILE TO REGISTRY.POL. NEEDED TO DISPLAY DATA IN GPO EDITOR
        /// </summary>
        /// <param name="admFileName"></param>
        public void AdmEnable(string admFileName)
        {
            // Ensures the Adm folder exists, then makes sure Registry.pol holds an "Add" entry for
            // the file. Entries for other files are kept.
            string cur = BaseGpoPath();
            string admDir = cur + @"\Adm\";
            Trace.TraceInformation("admDir:" + admDir);
            if (!Directory.Exists(admDir)) Directory.CreateDirectory(admDir);

            Trace.TraceInformation("Prepare file names:");
            string polFileName = admDir + "Registry.pol";
            Trace.TraceInformation("polFileName:" + polFileName);
            // Defaults to true, so a missing Registry.pol is created with only the header and this
            // file's entry.
            bool updatePol = true;
            List<string> lstNewContent = new List<string>(); ;
            if (File.Exists(polFileName))
            {
                Trace.TraceInformation("Read template file.");
                StreamReader sr = new StreamReader(polFileName);
                string sOneLine;
                while ((sOneLine = sr.ReadLine()) != null)
                {
                    // NUL characters are removed before comparing, so lines whose characters are
                    // separated by zero bytes still match the plain-text prefixes. The original
                    // line is what gets kept.
                    var sOneLineTemp = sOneLine.Replace("\0", string.Empty);
                    // A line "name,{..." means the reference is already present, and nothing is
                    // rewritten. For "x.adm", a line "x.adm,{...}" stops the scan.
                    if (sOneLineTemp.StartsWith(admFileName + ",{"))
                    {
                        Trace.TraceInformation("String already exist, line: " + sOneLine);
                        updatePol = false;
                        break;
                    }
                    else
                    {
                        // Drops "[" header lines and any other entry for this file, such as
                        // "x.adm,Remove", so the rewrite can add them back. For example, lines
                        // "[", "x.adm,Remove", "y.adm,Add" keep only "y.adm,Add", and the result
                        // is "[", "x.adm,Add", "y.adm,Add".
                        if (!(sOneLineTemp.StartsWith(admFileName + ",") || sOneLineTemp.StartsWith("[")))
                        {
                            Trace.TraceInformation("Part already exist, line: " + sOneLine);
                            lstNewContent.Add(sOneLine);
                        }
                    }
                }

                // The reader must be closed before WriteReferenceToTemplate deletes the file, or
                // the open handle would block the delete.
                sr.Close();
                sr = null;
            }
            if (updatePol)
            {
                WriteReferenceToTemplate(admFileName, lstNewContent, polFileName, "Add");
            }
            else Trace.TraceInformation("Template file already has reference on Adm file.");
        }

        public void AdmRemove(string admFileName)
        {
            // Deletes the copied ADM file, then rewrites Registry.pol with a "Remove" entry for
            // it, but only if the file held some entry for that name.
            string cur = BaseGpoPath();
            string admDir = cur + @"\Adm\";
            Trace.TraceInformation("admDir:" + admDir);
            // The folder is created even for removal, so the paths below are always valid.
            if (!Directory.Exists(admDir)) Directory.CreateDirectory(admDir);
            string admDestFile = Path.Combine(admDir, admFileName);
            if (File.Exists(admDestFile))
            {
                File.Delete(admDestFile);
            }
            Trace.TraceInformation("Prepare file names:");
            string polFileName = admDir + "Registry.pol";
            Trace.TraceInformation("polFileName:" + polFileName);
            bool updatePol = false;
            List<string> lstNewContent = new List<string>();
            if (File.Exists(polFileName))
            {
                Trace.TraceInformation("Read template file.");
                StreamReader sr = new StreamReader(polFileName);
                string sOneLine;
                while ((sOneLine = sr.ReadLine()) != null)
                {
                    // Zero characters are stripped only for the comparison, as in AdmEnable.
                    var sOneLineTemp = sOneLine.Replace("\0", string.Empty);
                    // Any entry for this file, including "x.adm,Remove" from an earlier call,
                    // triggers a rewrite. Repeated removals therefore keep rewriting the same
                    // single "Remove" line.
                    if (sOneLineTemp.StartsWith(admFileName + ","))
                    {
                        Trace.TraceInformation("String already exist, line: " + sOneLine);
                        updatePol = true;
                    }
                    else
                    {
                        if (!(sOneLineTemp.StartsWith(admFileName + ",") || sOneLineTemp.StartsWith("[")))
                        {
                            Trace.TraceInformation("Part already exist, line: " + sOneLine);
                            lstNewContent.Add(sOneLine);
                        }
                    }
                }

                sr.Close();
                sr = null;
            }
            // When no entry for the file was found, Registry.pol is left unchanged.
            if (updatePol)
            {
                WriteReferenceToTemplate(admFileName, lstNewContent, polFileName, "Remove");
            }
            else Trace.TraceInformation("Template file already has reference on Adm file.");
        }

        /// <summary>
        /// Replaces polFileName with a "[" header line, then "name,action", then the retained lines
        /// in their original order. For example, "x.adm" and "Add" with retained "y.adm,Add"
        /// produce three lines.
        /// </summary>
        private void WriteReferenceToTemplate(string admFileName, List<string> lstNewContent, string polFileName, string action_str)
        {
            if (File.Exists(polFileName))
            {
                Trace.TraceInformation("Need create and copy file.");
                File.Delete(polFileName);
            }
            Trace.TraceInformation("Create file with" + lstNewContent.Count.ToString());
            // A StreamWriter without an explicit encoding writes UTF-8 without a byte order mark.
            StreamWriter sw = new StreamWriter(polFileName);
            sw.AutoFlush = true;
            //need Pol-file Head in there        
            sw.WriteLine("[");
            Trace.TraceInformation("Enable refence in UTF16 Little Endian format can't work with ANSI format. Enabling: " + admFileName +
                "," + action_str);
            sw.WriteLine(admFileName + "," + action_str);
            //write data to the POL-file (each row from original file)
            for (int i = 0; i < lstNewContent.Count; ++i)
            {
                Trace.TraceInformation("Writing\t" + lstNewContent[i]);
                sw.WriteLine(lstNewContent[i]);
            }
            sw.Flush();
            // Closing releases the file so the next AdmEnable or AdmRemove can read it.
            sw.Close();
            sw = null;
            Trace.TraceInformation("Written refence to template.");
        }
        #endregion 본본본본본본본본본본 Public Methods 본본본본본본본본본본

        #region 본본본본본본본본본 Private stuff 본본본본본본본본본본

        /// <summary>
        /// Builds the UNC folder of the GPO in SYSVOL from the GPMC-chosen controller, the AD_Utils
        /// domain name and the GPO ID. For example, controller "DC", domain "D" and ID "G" give
        /// "\\DC\sysvol\D\Policies\{G}". There is no trailing separator.
        /// </summary>
        public string BaseGpoPath()
        {
            string result = @"\\" + this.domainController + @"\sysvol\" + g_DomainName + @"\Policies\{" + gpo.ID + @"}";
            return result;
        }

        /// <summary>
        /// Returns existed or new GPO.
        /// Creates new GPO with the specified name/GUID combination.
        /// </summary>
        /// <param name="bCreateGpoIfNotExist"> Create the GPO if it is not found. </param>
        /// <param name="itIsNewGPO"> Set to true if the GPO has been created. </param>
        private GPMGPO GetGPO(bool bCreateGpoIfNotExist, ref bool itIsNewGPO)
        {
            // Stays null when nothing matches and creation is off, and the constructor then keeps
            // gpo null.
            GPMGPO resultGPO = null;
            // Records the phase so the catch block can choose between the "create" and "find"
            // messages; search failures keep the initial value and get the "find" message.
            string logString = "Not defined";
            try
            {
                #region Search for GPO

                Trace.TraceInformation("gpoName=" + g_GPODisplayName);
                GPMSearchCriteria criteria = g_IGpm.CreateSearchCriteria();

                Trace.TraceInformation("criteria=" + criteria.ToString());

                // Matches the display name exactly through GPMC's equals operator.
                criteria.Add(g_ConstantsInterface.SearchPropertyGPODisplayName, g_ConstantsInterface.SearchOpEquals, g_GPODisplayName);
                GPMGPOCollection foundGposCollection = g_GPODomain.SearchGPOs(criteria);
                
                Trace.TraceInformation(@"GPMGPOCollection.Count (GPOs found):" + foundGposCollection.Count);

                #endregion Search for GPO

                // Creates only when the search found nothing and creation is allowed; it never
                // creates a second GPO with the same name.
                if (foundGposCollection.Count == 0 && bCreateGpoIfNotExist)
                {
                    #region Create new GPO

                    logString = "Create GPO";
                    // The GPO is created first and named afterwards, so a failure on the name
                    // assignment leaves an unnamed GPO behind.
                    resultGPO = g_GPODomain.CreateGPO();
                    resultGPO.DisplayName = g_GPODisplayName;

                    Trace.TraceInformation("GPO has been created: '" + g_GPODisplayName +
                                              "'. Added computer part as enabled. Path=" + resultGPO.Path);
                    // Both paths enable the computer configuration part, so an existing GPO is
                    // modified as well.
                    resultGPO.SetComputerEnabled(true);
                    itIsNewGPO = true;

                    #endregion Create new GPO
                }
                else
                {
                    if (foundGposCollection.Count > 0)
                    {
                        logString = "Use GPO";
                        // If several GPOs share the name, the first in GPMC's 1-based collection
                        // is used.
                        resultGPO = (GPMGPO)foundGposCollection[1];
                        Trace.TraceInformation("GPO has been found: '" + g_GPODisplayName +
                                                  "'. Added computer part as enabled. Path=" + resultGPO.Path);
                        resultGPO.SetComputerEnabled(true);
                        itIsNewGPO = false;
                    }
                }
            }
            catch (Exception ex)
            {
                string message;
                if (logString == "Create GPO")
                    message = string.Format(Messages.UnableToCreateTargetGroupPolicy(), g_GPODisplayName);
                else
                    message = string.Format(Messages.UnableToFindTargetGroupPolicy(), g_GPODisplayName);
                Trace.TraceInformation("event status=ERROR '" + logString + "'::" + message + Environment.NewLine + ex.ToString());
                // The original exception becomes the inner exception, and its message is appended
                // after the localized text.
                throw new Exception(message + Environment.NewLine + ex.Message, ex);
            }
            return resultGPO;
        }

        /// <summary>
        /// Links the GPO to the som.
        /// </summary>
        /// <param name="somPath">SOM Path (Path is equal to Som.Path).</param>
        private void LinkSomToGpo(string somPath)
        {
            // Reuses an existing link of this GPO on the SOM or creates one. Either way the link
            // ends up not enforced and enabled. Failures in the lookup or the link phase are both
            // rethrown with the same "unable to find" text.
            Trace.TraceInformation("event===LinkSomToGpo");
            GPMSOM som;
            try
            {
                Trace.TraceInformation("Get SOM (Scope Management Object).");
                // The path must name an existing SOM; otherwise the error is rethrown as a
                // localized message.
                som = g_GPODomain.GetSOM(somPath);
                Trace.TraceInformation("Som.Name:" + som.Name);
                Trace.TraceInformation("Som.Path:" + som.Path);
            }
            catch (Exception ex)
            {
                string message = string.Format(Messages.UnableToFindObjectWithPath(), somPath);
                Trace.TraceInformation(message + Environment.NewLine + ex.ToString());
                Trace.TraceInformation("event end=LinkSomToGpo");

                throw new Exception(message + Environment.NewLine + ex.Message, ex);
            }

            try
            {
                Trace.TraceInformation("Get links.");
                GPMGPOLinksCollection gpoLinksColl = som.GetGPOLinks(); //GP Links were found

                #region Search by each link

                GPMGPOLink gpoLink = null;
                // Links are matched by GPO ID, not display name, so a renamed GPO is still
                // recognized.
                foreach (GPMGPOLink link in gpoLinksColl)
                {
                    if (link.GPOID == this.gpo.ID)
                    {
                        gpoLink = (GPMGPOLink)link;
                        gpoLink.Enforced = false;
                        Trace.TraceInformation("Link to GPO has been found.");
                        Trace.TraceInformation("Som.Name:" + gpoLink.SOM.Name);
                        Trace.TraceInformation("Som.Path:" + gpoLink.SOM.Path);
                        break;
                    }
                }

                #endregion Search by each link

                if (gpoLink == null)
                {
                    Trace.TraceInformation("Create new link.");
                    // Link order 1 places the new link first on the SOM.
                    gpoLink = som.CreateGPOLink(1, this.gpo);
                    gpoLink.Enforced = false;

                    Trace.TraceInformation("event status=Link done.");
                    Trace.TraceInformation("Som.Name:" + gpoLink.SOM.Name);
                    Trace.TraceInformation("Som.Path:" + gpoLink.SOM.Path);
                }
                Trace.TraceInformation("Enable created link.");
                // Set for both found and new links, so a disabled existing link is re-enabled.
                gpoLink.Enabled = true;
            }
            catch (Exception ex)
            {
                string message = string.Format(Messages.UnableToFindObjectWithPath(), somPath);

                Trace.TraceInformation(message + " Can't link gpo to som." + Environment.NewLine + ex.ToString());
                Trace.TraceInformation("event end=LinkSomToGpo");
                throw new Exception(message + Environment.NewLine + ex.Message, ex);
            }
            Trace.TraceInformation("event end=LinkSomToGpo");
        }

        /// <summary>
        /// Unlinks the GPO from the specified som.
        /// </summary>
        private bool UnLinkSomToGpo(string somPath)
        {
            // Returns false without throwing when the SOM cannot be resolved, and true when the
            // link is removed or was already absent. Errors while reading or deleting links are
            // rethrown. GpoLinkAndUnlinkOUs ignores the return value.
            bool bReturn = true;
            Trace.TraceInformation("event===UnLinkSomToGpo (Clear GPO)");

            GPMSOM som;
            try
            {
                Trace.TraceInformation("Get SOM (Scope Management Object).");
                som = g_GPODomain.GetSOM(somPath);
                Trace.TraceInformation("Som.Name:" + som.Name);
                Trace.TraceInformation("Som.Path:" + som.Path);
            }
            catch (Exception ex)
            {
                bReturn = false;
                string mesage = string.Format(Messages.UnableToUnlinkObjectWithPath(), somPath);
                Trace.TraceInformation(mesage + Environment.NewLine + ex.ToString());
                Trace.TraceInformation("event end=UnLinkSomToGpo");

                return bReturn;
            }
            try
            {
                Trace.TraceInformation("Get links.");
                GPMGPOLinksCollection gpoLinksColl = som.GetGPOLinks(); //GP Links were found
                GPMGPOLink gpoFoundLink = null;
                foreach (GPMGPOLink link in gpoLinksColl)
                {
                    if (link.GPOID == this.gpo.ID)
                    {
                        gpoFoundLink = (GPMGPOLink)link;
                        Trace.TraceInformation("Link to GPO has been found.");
                        Trace.TraceInformation("Som.Name:" + gpoFoundLink.SOM.Name);
                        Trace.TraceInformation("Som.Path:" + gpoFoundLink.SOM.Path);
                        // Only the first link with this GPO's ID is deleted, and the loop stops
                        // right after it.
                        link.Delete();
                        break;
                    }
                }
                // A missing link counts as success, so unlinking twice is harmless.
                if (gpoFoundLink == null)
                {
                    Trace.TraceInformation("GPO link to SOM not found, or already has been deleted.");
                }
                else
                {
                    Trace.TraceInformation("Link to GPO has been deleted.");
                }
            }
            catch (Exception ex)
            {
                bReturn = false;
                string message = string.Format(Messages.UnableToUnlinkObjectWithPath(), somPath);
                Trace.TraceInformation(message + " Can't unlink gpo from som." + Environment.NewLine + ex.ToString());
                Trace.TraceInformation("event end=UnLinkSomToGpo");

                throw new Exception(message + Environment.NewLine + ex.Message, ex);
            }
            Trace.TraceInformation("event end=UnLinkSomToGpo");
            return bReturn;
        }

        /// <summary>
        /// Copy file to remote location and retries if error occurs
        /// </summary>
        public static bool CopyFileRetry(String src, String dst, out String err_msg)
        {
            // Makes at most 10 attempts with a one-second pause after each IOException, so it
            // waits about 10 seconds before giving up. FileNotFoundException derives from
            // IOException, so a missing source is retried as well. Other exceptions, such as
            // access denial, propagate at once. err_msg is empty on success, otherwise it holds
            // the last IO message.
            err_msg = String.Empty;
            int i = 0;
            while (i < 10)
            {
                try
                {
                    File.Copy(src, dst, true);
                    return true;
                }
                catch (IOException ex)
                {
                    Trace.TraceInformation("Copy file retry: " + ex.Message);
                    Thread.Sleep(1000);
                    err_msg = ex.Message;
                }
                i = i + 1;
            }
            return false;
        }

        /// <summary>
        /// Reads a file only when load is false; load true returns an empty list without touching
        /// the file. Each non-blank trimmed line loses a leading "\\" and gains a trailing "$". For
        /// example, "\\PC01" becomes "PC01$" and "PC02$" is kept as is.
        /// </summary>
        public List<string> LoadExcludeComputersFile(bool load, string path)
        {
            var objCollection = new List<string>();
            if (load == false)
            {
                if (File.Exists(path))
                {
                    StreamReader sr = null;
                    try
                    {
                        sr = File.OpenText(path);
                        string sOneLine = null;
                        while ((sOneLine = sr.ReadLine()) != null)
                        {
                            sOneLine = sOneLine.Trim();
                            if (!string.IsNullOrEmpty(sOneLine))
                            {
                                if (sOneLine.StartsWith(@"\\")) sOneLine = sOneLine.Remove(0, 2);
                                if (!sOneLine.EndsWith("$")) sOneLine += "$";
                                objCollection.Add(sOneLine);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The cause is folded into the message text and is not attached as an
                        // inner exception.
                        string message = string.Format("Unable to read file '{0}'.", path) + 
                                         Environment.NewLine + ex.ToString();
                        Trace.TraceError(message);
                        throw new Exception(message);
                    }
                    finally
                    {
                        // The reader is closed even when a read fails.
                        if (sr != null) sr.Close();
                    }
                }
                else
                {
                    // A missing file is an error only when loading was requested through load
                    // false.
                    string message = string.Format("Group policy templates can't be found: '{0}'.", path);
                    Trace.TraceError(message);
                    throw new FileNotFoundException(message);
                }
            }
            return objCollection;
        }

        public void ChangeComputerSecurityPermissionsAD(List<string> lstComputers)
        {
            DirectoryEntry d = new DirectoryEntry(@"LDAP://" + gpo.DomainName + @"/OU=Auditor Services,DC=example,DC=com");

            string[] lstAceName;
            string[] whatWeNeed = new string[] { "baseschemaversion", "accountexpires" };
            lstAceName = whatWeNeed;

            // Searches only the direct children of the entry for groups, asking for just two
            // properties. The first result that has baseschemaversion is used.
            DirectorySearcher dirSerch = new DirectorySearcher(d, "(objectClass=group)", lstAceName, SearchScope.OneLevel);
            SearchResultCollection results = dirSerch.FindAll();
            DirectoryEntry resEnt = null;

            foreach (SearchResult searchResult in results)
            {
                ResultPropertyCollection resultPropColl = searchResult.Properties;
                if (resultPropColl.Contains("baseschemaversion"))
                {
                    resEnt = searchResult.GetDirectoryEntry();
                    break;
                }
            }

            #region Check entry

            // Stops here when no child group carries that property.
            if (resEnt == null)
            {
                Trace.TraceError("resEnt == null");
                throw new Exception(string.Format(Messages.UnableFindSecuritySetting(), g_GPODisplayName));
            }
            #endregion

            ActiveDirectorySecurity sec = resEnt.ObjectSecurity;
            NTAccount everyone = new NTAccount(gpo.DomainName, lstComputers[0]);

            sec.AddAccessRule(null);

            AuthorizationRuleCollection ruleCollection = sec.GetAccessRules(true, true, typeof(NTAccount));
            foreach (AuthorizationRule rule in ruleCollection)
            {

                ActiveDirectoryAccessRule adRule = (ActiveDirectoryAccessRule)rule;
            }
        }

        /// <summary>
        /// Reads the GPO's DACL and removes deny entries of the two shapes written below whose
        /// trustee string is not in lstComputers. It then adds both deny entries for each listed
        /// computer account and writes the descriptor back if anything changed. Failed computers
        /// are reported together at the end.
        /// </summary>
        public void ChangeComputerSecurityPermissions(ICollection<string> lstComputers)
        {
            IADsSecurityDescriptor sd = (IADsSecurityDescriptor)gpo.GetSecurityDescriptor(DaclSecurityInformation);
            IADsAccessControlList acl = (IADsAccessControlList)sd.DiscretionaryAcl;
            int removedACE = 0;
            // The while loop runs once because of the break at its end, and it is skipped entirely
            // when the DACL is null.
            while (acl != null)
            {
                List<string> removedUserList = new List<string>();
                List<IADsAccessControlEntry> removedAces = new List<IADsAccessControlEntry>();
                foreach (IADsAccessControlEntry ace in acl)
                {
                    string trustee = ace.Trustee;
                    int trusteeAccessMask = ace.AccessMask;
                    int tmpAceType = ace.AceType;
                    // Trustee strings are compared exactly as stored in the ACE. For a List
                    // argument this is case-sensitive, so an ACE for "D\PC01$" is removed when the
                    // list holds "PC01$".
                    if (!lstComputers.Contains(trustee) &&
                        ((ace.AccessMask == 0x100 && tmpAceType == (int)ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_DENIED_OBJECT) ||
                        (ace.AccessMask == 0x20014 && tmpAceType == (int)ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_DENIED)))
                    {
                        Trace.TraceInformation("Removing ace acc=[{0}], users=[{1}]", ace.AccessMask, ace.Trustee);
                        removedUserList.Add(trustee);

                        removedAces.Add(ace);
                        ++removedACE;
                    }
                }

                // Entries are collected first and removed afterwards, so the ACL is not changed
                // while it is being enumerated.
                foreach (IADsAccessControlEntry ace in removedAces)
                {
                    acl.RemoveAce(ace);
                }

                StringBuilder errors = new StringBuilder();
                foreach (string computer in lstComputers)
                {
                    IGPMTrustee tb;
                    try
                    {
                        tb = g_IGpm.CreateTrustee(computer);
                        // Only trustees that GPMC resolves as computer accounts get entries. Any
                        // other type throws inside the try and is recorded like a lookup failure.
                        if (tb.TrusteeType == TrusteeTypeComputer)
                        {
                            IADsAccessControlEntry ace1 = new AccessControlEntryClass();
                            ace1.AccessMask = 0x100;
                            ace1.AceType = (int)ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_DENIED_OBJECT;
                            ace1.Flags = (int)ADS_FLAGTYPE_ENUM.ADS_FLAG_OBJECT_TYPE_PRESENT;

                            ace1.Trustee = tb.TrusteeName;
                            acl.AddAce(ace1);
                            // The counter also counts additions, so adding entries alone is enough
                            // to trigger the write-back.
                            ++removedACE;
                            Trace.TraceInformation(@"Add computer ""{0}"" ACE 1", tb.TrusteeName);

                            ace1 = new AccessControlEntryClass();
                            ace1.AccessMask = 0x20014;
                            ace1.AceType = (int)ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_DENIED;
                            ace1.Trustee = tb.TrusteeName;
                            acl.AddAce(ace1);
                            ++removedACE;
                            Trace.TraceInformation(@"Add computer ""{0}"" ACE 2", tb.TrusteeName);
                        }
                        else
                        {
                            string message = string.Format(Messages.UnableToAddComputer(), tb.TrusteeName);
                            Trace.TraceWarning(message);
                            throw new Exception(message);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Each failure is traced with full details, but only the computer name is
                        // added to the aggregated message.
                        string message = string.Format(Messages.GroupSecurityError(), computer) + Environment.NewLine + ex.ToString();
                        errors.AppendFormat(" \"{0}\"", computer);
                        Trace.TraceError(message);
                        tb = null;

                    }
                }

                // The descriptor is written before any error is thrown, so the computers that
                // succeeded keep their entries even when others failed.
                if (removedACE > 0)
                {
                    sd.DiscretionaryAcl = acl;
                    gpo.SetSecurityDescriptor(DaclSecurityInformation, sd);
                }
                else Trace.TraceWarning("No ACE has been changed.");
                if (errors.Length > 0)
                {
                    throw new Exception(string.Format(Messages.GroupSecurityError(), errors.ToString()));
                }

                break;
            }
        }

        /// <summary>
        /// Returns the caller's name for trace prefixes. Called from BackupGPO, it gives "Exec
        /// method 'BackupGPO'::".
        /// </summary>
        public static String MethodName()
        {
            return "Exec method '" + new StackTrace().GetFrame(1).GetMethod().Name + "'::";
        }
        #endregion 본본본본본본본본본본 Private stuff 본본본본본본본본본본
    }
}
