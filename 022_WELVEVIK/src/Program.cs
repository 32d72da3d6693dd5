/*
 * Main is the tool's entry point: it logs the environment and arguments, then picks a path by
 * command-line switches, and every path returns 0. /DISABLEPRODUCT and /ENABLEPRODUCT write a
 * registry flag and exit before any licensing. /shedulerep removes the GPO, scheduled tasks and
 * app data folder. /shedulerun builds, mails and applies a daily report. Otherwise, unless /norun
 * is given, it checks the license and shows MainDlg. State is shared through static fields:
 * CheckLicense fills m_lh, which FillAbout later reads, so the license check must come first.
 */
using System;

using System.Windows.Forms;
using System.Diagnostics;
using System.Collections.Generic;

using System.IO;

using WELVEVIK.Properties;

using System.Diagnostics.CodeAnalysis;

using PrivaLio;
using PrivaLio.GPO;
using PrivaLio.Log;

using System.Reflection;

using WELVEVIK.Reporting;


namespace WELVEVIK
{
    internal static class Program
    {

        /// <summary>
        /// Set in Main from IsFullVersion; express builds skip the check inside CheckLicense and
        /// cannot postpone.
        /// </summary>
        public static bool m_bFullVersion = false;
        /// <summary>
        /// Null until CheckLicense creates it; FillAbout reads it afterwards.
        /// </summary>
        public static LicenseHelper m_lh = null;

        public static bool IsSetup = false;
		public static bool IsXmlConfig = false;

		public static string exePath = Application.ExecutablePath;
        public static string exeDir = Application.StartupPath;

        #region ---------------------------------------------- Prod Code

        public static string[] productshortcode = { "WELVEVIK" };
        public static string productcode = "WELVEVIK";
        public static string productname = "Workstation Privilege Management";

        public static string gpoDisplayName = "Workstation Privilege Management";
        /// <summary>
        /// Static initializers run in textual order, so productcode is already set here. If this
        /// line moved above productcode, the concatenation would see null and yield the key without
        /// the code segment.
        /// </summary>
        public static string sRootRegKey = @"Software\Netwrix\" + Program.productcode;

		#endregion

		#region NetWrix GPO Agent for WinDesktop

		/// <summary>
		/// Must stay above sAgentRegKey, whose initializer reads this object's sRootRegKey;
		/// otherwise the type initializer would dereference null.
		/// </summary>
		public static TelraLia.AgentProduct WELVEVIKAgent = new TelraLia.WPMAProduct();

		public static string sAgentRegKey = Program.WELVEVIKAgent.sRootRegKey;

		#endregion

		/// <summary>
		/// ti drives the report, cleanup and GPO paths in Main, while tiNew is the instance
		/// PolFileSetting.SetValues reads its selection flags from. Both are created together after
		/// the switch handling.
		/// </summary>
		public static TaskInfo ti = null;
        public static TaskInfo tiNew = null;

		[STAThread]
        static int Main(string[] args)
		{
			bool bNormalRunning = true;
			bool bOpenMainForm = false;

			try
			{ 
				TraceHelper.InitTracing();
				AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

                string sCurrVer = ((System.Reflection.AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyFileVersionAttribute))).Version;
                Trace.TraceInformation(Environment.NewLine + Environment.NewLine + "Starting load of WELVEVIK (tool) version - " + sCurrVer);

                Trace.TraceInformation(MethodName());
				Trace.TraceInformation("Environment.OSVersion: " + Environment.OSVersion.ToString());
				Trace.TraceInformation("Environment.MachineName: " + Environment.MachineName);
				Trace.TraceInformation("Environment.UserName: " + Environment.GetEnvironmentVariable("USERDOMAIN") + @"\" + Environment.GetEnvironmentVariable("USERNAME"));
				Trace.TraceInformation("GetCommandLineArgs: " + string.Empty);
				for (int i = 0; i < args.Length; ++i)
				{
					Trace.TraceInformation("args[" + i + "]: " + args[i]);
				}

				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);

				// Array.IndexOf compares whole strings exactly and case-sensitively, so a switch
				// written in other case is not recognised. Several switches can be combined.
				if (args.Length > 0)
				{
					if (Array.IndexOf(args, "/norun") > -1)
					{
						bNormalRunning = false;
					}
				}

				if (args.Length > 0)
				{
					if (Array.IndexOf(args, "/shedulerep") > -1)
					{
						bOpenMainForm = true;
                        // bTopMost is static, so it applies to every TaskInfo instance, including
                        // the two created below.
                        TaskInfo.bTopMost = true;
					}
				}

				if (args.Length > 0)
				{
					if (Array.IndexOf(args, "/setup") > -1)
					{
						IsSetup = true;
					}
				}

				if (args.Length > 0)
				{
					if (Array.IndexOf(args, "/xmlconfig") > -1)
					{
						IsXmlConfig = true;
					}
            }

            if (args.Length > 0)
            {
                // These two switches run before TaskInfo or licensing is set up. Disabling writes
                // DisableProduct=1 under HKLM and exits only if the key opened. If it did not
                // open, control falls through to the enable check and then to the normal start.
                if (Array.IndexOf(args, "/DISABLEPRODUCT") > -1)
                {


                    Log.Trace("disable");
                    PrivaLio.Registry rk = new PrivaLio.Registry(Program.sRootRegKey, Microsoft.Win32.Registry.LocalMachine, true);
                    if (rk.RegistryKey != null)
                    {                  
                       
                        rk.SetValue("DisableProduct", 1, Microsoft.Win32.RegistryValueKind.DWord);

                        rk.Close();
                        Log.Write("DisableProduct registry has been set", true);

                        return 0;

                      
                    }
                }

                if (args.Length > 0)

                {

                    if (Array.IndexOf(args, "/ENABLEPRODUCT") > -1)
                    {

                        Log.Trace("enable");
                        PrivaLio.Registry rk = new PrivaLio.Registry(Program.sRootRegKey, Microsoft.Win32.Registry.LocalMachine, true);
                        if (rk.RegistryKey != null)
                        {

                            // Enabling writes 0 and returns whether or not the key could be
                            // opened.
                            rk.SetValue("DisableProduct", 0, Microsoft.Win32.RegistryValueKind.DWord);
                            rk.Close();
                        }

                        return 0;
                    }
                }
            }
						m_bFullVersion = false;
				m_bFullVersion = PrivaLio.AD_Utils.IsFullVersion(Program.productcode);
				Trace.TraceInformation(m_bFullVersion ? "Full version" : "Express version");
				ti = new TaskInfo();
				tiNew = new TaskInfo();
				
				// Only ti is changed here, not tiNew.
				if (!m_bFullVersion)
					ti.allowPostpone = false;

				if (bOpenMainForm)
				{
					Trace.TraceInformation("Program running with parameter /shedulerep. Open Main Form.");
					// Cleanup runs in this order: scheduled tasks, then the GPO and stored
					// settings, then the app data folder. DeleteScheduledTasks logs its own
					// failures. An exception rethrown by DeleteRegistry skips CleanUpOldVersion
					// and lands in the catch below, where bOpenMainForm selects the
					// domain-specific message.
					DeleteScheduledTasks();
					DeleteRegistry();
					CleanUpOldVersion();
					return 0;
				}

                if (args.Length > 0)
                {
                    // No return follows this call in Main, so once it comes back the later switch
                    // checks, and without /norun the main form, still run.
                    if (Array.IndexOf(args, "/xmlconfig") > -1)
                        xmlconfigconsole.mainConfig();

                }
				if (args.Length > 0)
				{
					if (Array.IndexOf(args, "/shedulerun") > -1)
					{
						if (ti.dailyReports)
						{
							// The license result is ignored on this path, but the call still
							// creates m_lh.
							CheckLicense(false);
							// A report or mail failure is only logged, so the settings are still
							// applied afterwards.
							try
							{
								Trace.TraceInformation("Creating report parameters");

								ReportCreater reportCreater = new ReportCreater(ti);
								string repFiles = reportCreater.CreateReport();

								Mailer mailer = new Mailer(ti);
								mailer.SendMail(repFiles);

								Trace.TraceInformation("Report was created successfully");
							}
							catch (Exception ex)
							{
								Trace.TraceError(MethodName() + " ERROR:\n" + ex);
							}

							var gaif = new GPOAndAgentsInstaller(ti);
							gaif.BeginApplySettings(null, null, true);
						}
						// Returns here even when daily reports are off, having done nothing else.
						return 0;
					}
				}

				Trace.TraceInformation("m_isFullVersion = " + m_bFullVersion.ToString());

				if (bNormalRunning)
				{
					Trace.TraceInformation("Check license");
					if (!CheckLicense(bOpenMainForm))
					{
						return 0;
					}

					// fill form about
					Trace.TraceInformation("Fill Splash");
					FillAbout(Program.productname);

                    Trace.TraceInformation("Start Form");
                    Application.Run(new MainDlg());
                    Trace.TraceInformation("Stop Form");
				}
			}
            catch (GPMCUninstalledException e)
            {
                Trace.TraceInformation(e.ToString());
                return 0;

            }
		    catch(Exception e)
            {
                // With /norun and without /shedulerep, the error is neither shown nor traced here.
                if (bOpenMainForm)
                {
                    string strMsg = string.Format(Resources.GetString29(), ti.strDomainName) + Environment.NewLine + e.Message;
                    Trace.TraceInformation(MethodName() + " ERROR:\n" + strMsg + e.StackTrace);
                    MainDlg.UserShowError(strMsg);
                }
                else if(bNormalRunning)
                {
                    string strMsg = Resources.strInitFormError + Environment.NewLine + Environment.NewLine + e.Message;
                    Trace.TraceInformation(MethodName() + " ERROR:\n" + strMsg + e.StackTrace);
                    MainDlg.UserShowError(strMsg);
                }
            }
			return 0;
		}

		#region --------------------------- Helpers

		/// <summary>
		/// Recursively deletes this product's folder under CommonApplicationData. Any failure,
		/// including a missing folder, is only traced.
		/// </summary>
		private static void CleanUpOldVersion()
		{
			try
			{
				string appDataDir = System.IO.Path.Combine(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "NetWrix"), Program.productcode);
				Directory.Delete(appDataDir, true);
			}
			catch (System.Exception e)
			{
				string strWarning = "[DLR] Failed to CleanUp:\n";
				Trace.TraceError(strWarning + e);
			}
		}

		/// <summary>
		/// Always replaces m_lh with a new helper built from the product code, name, short codes
		/// and assembly version. Returns true for the express version and
		/// LicenseHelper.CheckLicense's result for the full version.
		/// </summary>
		public static bool CheckLicense(bool bOpenMainForm)
		{
			bool bResult = true;

            int prodVersionMajor;
			int prodVersionMinor;
			PrivaLio.AD_Utils.GetProductVersionByAssembly(Assembly.GetExecutingAssembly(), out prodVersionMajor, out prodVersionMinor);


			string code = Program.productcode;
			string name = Program.productname;
			string[] shortCodes = Program.productshortcode;
            Program.m_lh = new LicenseHelper(code, name, shortCodes, false, Program.m_bFullVersion, prodVersionMajor, prodVersionMinor);

			// chek lic
			if (m_bFullVersion)
			{
				bResult = m_lh.CheckLicense();
			}
			return bResult;
		}

		/// <summary>
		/// Unlinks and deletes the GPO named gpoDisplayName in ti's domain, then clears the stored
		/// task information. An exception whose Data["ExceptionTag"] is "Warning" is swallowed and
		/// skips ClearRegistry. Any other exception is rethrown, wrapped with the same message.
		/// </summary>
		private static void DeleteRegistry()
		{
			Trace.TraceInformation(MethodName() + " Enter");

            try
            {
                GPOManager gpo = new GPOManager(gpoDisplayName, ti.strDomainName, false);
                if (gpo.gpo == null)
                {
                    UnlinkAndDeleteGpo(ti, gpo);
                }
                else
                {
                    UnlinkAndDeleteGpo(ti, gpo);
                }

                // Remove information about last launch
                TaskInfo.ClearRegistry();

            }
            catch (System.Exception exc)
            {
                bool bWarning = exc.Data.Contains("ExceptionTag") && exc.Data["ExceptionTag"].ToString() == "Warning";
                if (!bWarning) throw new System.Exception(exc.Message, exc);
            }
			  
			Trace.TraceInformation(MethodName() + " Exit");
		}

		/// <summary>
		/// Collects the domain root plus each non-empty saved OU, each converted by
		/// ConvertPathOuToCNAME, then unlinks the GPO from all of them with an empty link list. For
		/// example, saved OUs {A, ""} give two entries: the domain and A.
		/// </summary>
		public static void UnlinkAndDeleteGpo(TaskInfo ti, GPOManager gpo)
		{
			Trace.TraceInformation(MethodName() + " Enter");

			List<string> ListOus = new List<string>();

			ListOus.Add(MainDlg.ConvertPathOuToCNAME(ti.strDomainName));
			foreach (string ou in ti.savePowerOUs)
			{
				if (ou.Length > 0)
				{
					Trace.TraceInformation("UnlinkAndDeleteGpo CNAME - " + MainDlg.ConvertPathOuToCNAME(ou));
					ListOus.Add(MainDlg.ConvertPathOuToCNAME(ou));
				}
			}
            // This check comes after the list is built, so the CNAME traces still appear on a
            // read-only controller, which then returns with no change.
            if (AD_Utils.IsRODC())
            {
                Trace.TraceInformation("The local Domain Controller is read-only. Changes are not permited.");
                return;
            }

			Trace.TraceInformation("before GpoLinkAndUnlinkOUs");

			if (gpo != null)
			{
				gpo.GpoLinkAndUnlinkOUs(new List<string>(), ListOus);
				Trace.TraceInformation("after GpoLinkAndUnlinkOUs");
				if (gpo.gpo != null)
				{
					// Deletion happens only after unlinking, and only when the manager actually
					// loaded a GPO.
					gpo.gpo.Delete();
				}
				else
				{
					Trace.TraceInformation("after GpoLinkAndUnlinkOUs - after this - if (gpo.gpo != null) {gpo.gpo.Delete();}");
				}
			}
			else
			{
				Trace.TraceInformation("gpo == null");
			}
			Trace.TraceInformation(MethodName() + " Exit");
		}

		/// <summary>
		/// Deletes every scheduled task whose name contains productname as a case-sensitive
		/// substring. The try wraps the whole loop, so the first failure stops the remaining
		/// deletions and is only logged.
		/// </summary>
		public static void DeleteScheduledTasks()
		{
			try
			{
				PrivaLio.TaskScheduler.ScheduledTasks Tasks = new PrivaLio.TaskScheduler.ScheduledTasks();
				String[] strings = Tasks.GetTaskNames(); 
				for (int count = 0; count < strings.Length; count++) 
				{ 
					string str = strings[count]; 
					if(str.Contains(productname)) 
					{ 
						PrivaLio.TaskScheduler.Task T = Tasks.OpenTask(str); 
						T.Delete();
					} 
				} 
			}
			catch (Exception exp)
			{
				Trace.TraceError("Could not DeleteScheduledTasks" + exp);
			}
		}

		/// <summary>
		/// Frame 0 is MethodName itself, so frame 1 gives the calling method's name, wrapped in the
		/// marker text.
		/// </summary>
		public static string MethodName()
		{
			string methodName = "### DLR ===> " + new StackTrace().GetFrame(1).GetMethod().Name + " ###";
			return methodName;
		}

		/// <summary>
		/// Reads m_lh, so CheckLicense must have run first; the product code shown is FULL or
		/// EXPRESS according to m_bFullVersion.
		/// </summary>
		public static void FillAbout(string sProductName)
		{
			About.SetProductInfoByAssembly();
			About.productCode = m_bFullVersion ? "FULL" : "EXPRESS";
			About.iconImage = Resources.GetIcon().ToBitmap();
		    About.SetProductTypeAndStatus(m_lh);
			About.SetUrlsDefault("WELVEVIK");
			About.SetTechSupportDefault();
			About.SetCheckLicenseInfo(m_lh);
            About.bShowUpdSettingsBtn = true;
        }

		/// <summary>
		/// Only traces the exception and whether the runtime is terminating; handling this event
		/// does not prevent termination.
		/// </summary>
		static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			const string strWarning = "##### UnhandledException on AppDomain caused by: \n";

			Trace.TraceError(strWarning + sender.ToString() + System.Environment.NewLine + e.ExceptionObject.ToString());
			Trace.TraceInformation(e.IsTerminating.ToString());
		}
		#endregion
	}
}
