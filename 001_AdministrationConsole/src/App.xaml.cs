/*
 * Hosts the Silverlight application. The constructor wires up logging, lifecycle and
 * unhandled-error handlers, then asks the administration service whether the browser window should
 * close after configuration and keeps the reply in m_close. Each MainLog message event is
 * forwarded to the log service. Startup makes MainPage the root visual. CloseWindow and
 * RedirectToStatuses drive the hosting page through script calls, and RedirectToStatuses depends
 * on the earlier CloseAfterConfigure reply having arrived.
 */
using System.Windows;
using System;
using TeltaTor;
using AdministrationConsole.LogService;
using System.Windows.Browser;
using AdministrationConsole.AdministrationService;

namespace AdministrationConsole
{
    /// <summary>
    /// The main app
    /// </summary>
    public partial class App : Application
    {
        #region Properties

        /// <summary>
        /// Typed access to the running application; the as-cast yields null if Application.Current
        /// is not an App.
        /// </summary>
        public static App Current
        {
            get
            {
                return Application.Current as App;
            }
        }

        private readonly MainLog m_log = MainLog.Instance;
        /// <summary>
        /// Filled from the CloseAfterConfigure reply; it stays false until that reply arrives, or
        /// for good if the call fails, and RedirectToStatuses then redirects instead of closing.
        /// </summary>
        private bool m_close;

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public App()
        {
            m_log.MessageEvent += new MainLog.NewMessage(m_log_MessageEvent);
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;
            AdministrationServiceClient client = new AdministrationServiceClient();
            client.CloseAfterConfigureCompleted += new EventHandler<CloseAfterConfigureCompletedEventArgs>(client_CloseAfterConfigureCompleted);
            // The request is issued and the client is closed right away; the answer is picked up
            // in client_CloseAfterConfigureCompleted.
            client.CloseAfterConfigureAsync();
            client.CloseAsync();
            
            InitializeComponent();
        }

        void client_CloseAfterConfigureCompleted(object sender, CloseAfterConfigureCompletedEventArgs e)
        {
            // On a failed call m_close keeps its default of false.
            if (e.Error != null)
                return;
            m_close = e.Result;
        }
        #endregion

        #region Logging methods

        void m_log_MessageEvent(string value)
        {
            // A fresh client is used for each message and closed after the write is queued; no
            // reply is awaited.
            LogServiceClient client = new LogServiceClient();
            client.WriteLineAsync(value);
            client.CloseAsync();
        }

        #endregion

        #region Startup Trash

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RootVisual = new MainPage();
        }

        private void Application_Exit(object sender, EventArgs e)
        {
            m_log.WriteLine("Admimistration console exited");
        }
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // With a debugger attached the exception is left unhandled so the debugger can break
            // on it.
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                e.Handled = true;
                // Reporting is queued on the dispatcher, so the message box and script call run
                // after this handler has returned.
                Deployment.Current.Dispatcher.BeginInvoke(delegate { ReportErrorToDOM(e); });
            }
        }

        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // Makes the text fit inside the double-quoted JavaScript string built below, e.g.
                // Bad "x" followed by CRLF and "at" becomes Bad 'x'\nat; any failure while
                // reporting is swallowed by the empty catch.
                errorMsg = errorMsg.Replace('"', '\'').Replace("\r\n", @"\n");
                MessageBox.Show(errorMsg, "Error", MessageBoxButton.OK);
                System.Windows.Browser.HtmlPage.Window
                   .Eval("throw new Error(\"Unhandled Error in Silverlight Application "
                            + errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        }

        #region Interaction with page

        /// <summary>
        /// Calls the page's closeWindow script function; returns false if the script call throws.
        /// </summary>
        public bool CloseWindow()
        {
            try
            {
                System.Windows.Browser.HtmlPage.Window
                    .Eval("closeWindow()");
            }
            catch
            {
                return false;
            }
            return true;
        }

        public bool RedirectToStatuses()
        {
            try
            {
                // A true reply to CloseAfterConfigure closes the window; otherwise the page is
                // sent to the status list.
                if (m_close)
                    System.Windows.Browser.HtmlPage.Window
                    .Eval("closeWindow()");
                else
                    System.Windows.Browser.HtmlPage.Window
                       .Eval("redirectToStatuses()");
            }
            catch
            {
                return false;
            }
            return true;
        }

        #endregion

        #endregion
    }
}
