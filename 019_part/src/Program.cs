/*
 * Runs a Windows Forms setup program that logs its environment, reads flags from the command line,
 * checks the edition and licence, and then either removes the program's group policy object and
 * resets its registry settings, or opens the main setup form. Main creates the two shared
 * RegistrySettings contexts before any other code reads them. In settings-only mode,
 * InitAndSaveSettings uses PrimaryContext's domain to find the policy object and hands it to
 * UnlinkAndDeleteGpo. Main returns 0 on every path, including failures.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using PrivaLio;
using PrivaLio.GPO;
using System.Reflection;



////////////////////////////////////////////////////////////////////////
internal static class Program
{
   /// <summary>
   /// Set once in Main from AD_Utils.IsFullVersion; it decides whether the licence is checked and
   /// which product code the About box shows.
   /// </summary>
   public static bool IsFullVersion = false;

   public static LicenseHelper License;

   public static bool IsSilentMode        = false;

   public static string ExecutablePath    = Application.ExecutablePath;
   public static string StartupPath       = Application.StartupPath;
   /// <summary>
   /// A fixed one-element array handed to LicenseHelper in place of the real command-line
   /// arguments.
   /// </summary>
   public static string[] LaunchArgs      = new string[] { "plus" };
   public static string ProductName       = "UB";
   /// <summary>
   /// LicenseKey and GpoName are read from the same embedded string entry, so they start with equal
   /// values.
   /// </summary>
   public static string LicenseKey        = EmbeddedStrings.GetString( -1869987635 );
   public static string GpoName           = EmbeddedStrings.GetString( -1869987635 );
   public static string ProductPath       = EmbeddedStrings.GetString( -1869976832 ) + ProductName;
   public static string BuildVersion      = DeploymentConstants.productPath;
   /// <summary>
   /// Both contexts stay null until Main creates them, so code that reads them before that point
   /// would get null.
   /// </summary>
   public static RegistrySettings PrimaryContext   = null;
   public static RegistrySettings SecondaryContext = null;

   /////////////////////////////////////////////////////////////////////////
   [STAThread]
   static int Main( string[] args )
   {
      // bShowLicense turns false only when bSettingsOnly turns true; the error handler relies on
      // this pairing.
      bool bShowLicense = true;
      bool bSettingsOnly = false;
      string sText;

      try
      {
         TraceHelper.InitTracing();
         // Registered before any other startup work, so crashes on other threads are also written
         // to the trace.
         AppDomain.CurrentDomain.UnhandledException += Program.ExceptionHandler;

         Trace.TraceInformation( Environment.NewLine + Environment.NewLine );

         // Reads the file version from the executing assembly's AssemblyFileVersionAttribute so
         // the log records which build ran.
         string ver = ( (AssemblyFileVersionAttribute)AssemblyFileVersionAttribute.GetCustomAttribute( Assembly.GetExecutingAssembly(), typeof( AssemblyFileVersionAttribute ) ) ).Version;

         Trace.TraceInformation( EmbeddedStrings.GetString( -1869973800 ) + ver );
         Trace.TraceInformation( GetCallerPrefix() );
         Trace.TraceInformation( "Environment.OSVersion.ToString() = " + Environment.OSVersion.ToString() );
         Trace.TraceInformation( "Environment.MachineName = " + Environment.MachineName );
         Trace.TraceInformation( "Environment.GetEnvironmentVariable( \"USERNAME\" ) = " + Environment.GetEnvironmentVariable( "USERNAME" ) );

         Application.EnableVisualStyles();
         Application.SetCompatibleTextRenderingDefault(false);

         // Each flag is checked separately, so several flags can be combined in one command line.
         if( args.Length > 0 )
            if( Array.IndexOf( args, EmbeddedStrings.GetString( -1869974198 ) ) > -1 )
            {
               bShowLicense = false;
               bSettingsOnly = true;
            }

         if( args.Length > 0 )
            if( Array.IndexOf( args, EmbeddedStrings.GetString( -1869974184 ) ) > -1 )
               RegistrySettings.IsInitialized = true;

         if( args.Length > 0 )
            if( Array.IndexOf( args, "loadsubs" ) > -1 )
               Program.IsSilentMode = true;

         IsFullVersion = AD_Utils.IsFullVersion( Program.ProductName );
         Trace.TraceInformation( IsFullVersion ? EmbeddedStrings.GetString( -1869974084 ) : EmbeddedStrings.GetString( -1869972816 ) );

         PrimaryContext = new RegistrySettings();
         SecondaryContext = new RegistrySettings();

         // Settings-only mode skips the licence and the UI, resets the settings and exits with 0.
         if( bSettingsOnly )
         {
            Trace.TraceInformation( EmbeddedStrings.GetString( -1869974198 ) );
            InitAndSaveSettings();
            return 0;
         }

         Trace.TraceInformation( EmbeddedStrings.GetString( -1869974090 ) );

         // Must run before ConfigureAbout, which passes License to the About setup.
         License = new LicenseHelper( ProductName, LicenseKey, LaunchArgs, bShowLicense, IsFullVersion );

         // Only the full version is licence-checked; if the check fails, the program exits before
         // the form is shown.
         if( IsFullVersion )
         {
            if( ! License.CheckLicense() )
               return 0;
         }

         Trace.TraceInformation( EmbeddedStrings.GetString( -1869974135 ) );

         ConfigureAbout( LicenseKey );

         Trace.TraceInformation( EmbeddedStrings.GetString( -1869974116 ) );

         Application.Run( new GpoSetupForm() );

         Trace.TraceInformation( EmbeddedStrings.GetString( -1869974121 ) );
      }
      catch( GPMCUninstalledException ex )
      {
         Trace.TraceInformation( ex.ToString() );
         
         return 0;
      }
      catch (Exception ex)
      {
         // Because bShowLicense is false only in settings-only mode, one of these two branches
         // runs for every general exception.
         if( bSettingsOnly )
         {
            sText = string.Format( Messages.GetFatalErrorFormat(), PrimaryContext.UserDomain ) + Environment.NewLine + ex.Message;

            Trace.TraceInformation( GetCallerPrefix() + "(): " + sText + ex.StackTrace );
            GpoSetupForm.ShowError( sText );
         }
         else if( bShowLicense )
         {
            sText = EmbeddedStrings.GetString( -1869974037 ) + Environment.NewLine + Environment.NewLine + ex.Message;

            Trace.TraceInformation( GetCallerPrefix() + "(): " + sText + ex.StackTrace );
            GpoSetupForm.ShowError( sText );
         }
         
         return 0; 
      }

      return 0;
   }
   //////////////////////////////////////////////////////////////////////////   
   private static void InitAndSaveSettings()
   {
      Trace.TraceInformation( GetCallerPrefix() + "()" );

      GPOManager gpoManager;
      bool bFound;

      try
      {
         gpoManager = new GPOManager( Program.GpoName, Program.PrimaryContext.UserDomain, false );

         // A null gpo is taken to mean no policy object with that name exists in the domain, so
         // there is nothing to unlink.
         bFound = gpoManager.gpo != null;

         if( bFound )
         {            
            UnlinkAndDeleteGpo( Program.PrimaryContext, gpoManager );
         }
      
         // Runs whether or not a policy object was found.
         RegistrySettings.ResetSettings();                
      }
      catch( Exception ex )
      {
         // The double negation is true only when the exception data has a "Customized" entry whose
         // text is exactly "False"; in that case the error is ignored, and in any other case it is
         // rethrown to Main.
         bFound = ex.Data.Contains( "Customized" ) && ! ( ex.Data[ "Customized" ].ToString() != "False" );

         if( ! bFound )
            throw ex;

      }
      
      Trace.TraceInformation( GetCallerPrefix() + "()" );
   }
   //////////////////////////////////////////////////////////////////////////
   static void ExceptionHandler( object sender, UnhandledExceptionEventArgs args )
   {
      string msg = EmbeddedStrings.GetString( -1869974317 );
      object o = sender;

      // Logs the sender and the exception only; the handler does not stop the process from
      // terminating.
      Trace.TraceError( msg + o.ToString() + Environment.NewLine + args.ExceptionObject.ToString() );
      Trace.TraceInformation( args.IsTerminating.ToString() );
   }
   //////////////////////////////////////////
   public static void UnlinkAndDeleteGpo( RegistrySettings settings, GPOManager gpoManager )
   {
      Trace.TraceInformation( GetCallerPrefix() + "()" );
      List<string> configOUs = new List<string>();

      // The domain's own path is always added first; client names follow, and empty names are
      // skipped.
      configOUs.Add( GpoSetupForm.ConvertDnToPath( settings.UserDomain ) );

      foreach( string o in settings.ClientNames ) 
      {
         if( o.Length > 0 )
         {
            Trace.TraceInformation( "  O: " + GpoSetupForm.ConvertDnToPath( o ) );
            configOUs.Add( GpoSetupForm.ConvertDnToPath( o ) );
         }
      }
      
      Trace.TraceInformation( "Set gpo.GpoLinkTargets()" );

      if( gpoManager != null )
      {
         // Passes an empty list first and the collected paths second; this runs before the delete
         // so that the links are handled while the object still exists.
         gpoManager.GpoLinkAndUnlinkOUs( new List<string>(), configOUs );

         Trace.TraceInformation( "GpoLinkTargets() Set" );

         if( gpoManager.gpo != null )
         {
            gpoManager.gpo.Delete();
         }
         else
            Trace.TraceInformation( "gpoManager.gpo.Delete() NOT called - gpoManager.gpo == null" );
      }
      else
         Trace.TraceInformation( "GpoLinkTargets() NOT Set - gpoManager == null" );

      Trace.TraceInformation( GetCallerPrefix() + "()" );
   }
   /////////////////////////////
   public static string GetCallerPrefix()
   {
      // Frame 1 is the method that called this one, so a call from Main returns "...:: Main()
      // ::...".
      string name =  "...:: " + new StackTrace().GetFrame( 1 ).GetMethod().Name + "() ::...";

      return name;
   }
   /////////////////////////////
   public static void ConfigureAbout( string licenseKey )
   {
      // Reads License, so it must run only after Main has created it.
      About.SetProductInfoByAssembly();
      About.productCode = IsFullVersion ? EmbeddedStrings.GetString( -1869974306 ) : EmbeddedStrings.GetString( -1869974327 );
      About.iconImage = Messages.GetLogoIcon().ToBitmap();
      About.SetProductTypeAndStatus( License );
      About.SetUrlsDefault( EmbeddedStrings.GetString( -1869981814 ) );
      About.SetTechSupportDefault();
      About.SetCheckLicenseInfo( License );
      About.bShowUpdSettingsBtn = true;
   }
}
