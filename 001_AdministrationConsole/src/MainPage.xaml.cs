/*
 * Root page of the console. On construction it requests the current license from the license
 * service, and a valid reply is handed to the footer for display. A failed call or a null license
 * is logged and reported through AnimateError, which shows the connection-error dialog at most
 * once per page.
 */
using System.Windows.Controls;
using TeltaTor;
using LightClasses.Structuries;
using System.Windows;

namespace AdministrationConsole
{
    /// <summary>
    /// Parent page class for the administration console
    /// </summary>
    public partial class MainPage : UserControl
    {
        #region Properties

        private readonly MainLog m_log = MainLog.Instance;

        #endregion

        #region Constructor

        /// <summary>
        /// Constractor
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
            LicenseService.LicenseServiceClient lic = new LicenseService.LicenseServiceClient();
            lic.CurrentLicenseCompleted += new System.EventHandler<LicenseService.CurrentLicenseCompletedEventArgs>(lic_CurrentLicenseCompleted);
            lic.CurrentLicenseAsync();
            lic.CloseAsync();
        }

        #endregion

        #region WCF response

        void lic_CurrentLicenseCompleted(object sender, LicenseService.CurrentLicenseCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                m_log.WriteException("Error with checking license", e.Error);
                AnimateError(e.Error.Message);
                return;
            }
            // A reply that carries no error but also no license is treated as a failure.
            if (e.Result == null)
            {
                m_log.WriteLine("Unknown error with checking license");
                AnimateError("Unknown error with checking license");
                return;
            }
            Footer.LicenseInfo = e.Result;
        }

        #endregion

        #region Methods

        private bool m_wereErrors;
        private void AnimateError(string message)
        {
            if (m_wereErrors)
                return;
            // The flag is set before the dialog is shown, so a second error on this page does not
            // open another one.
            m_wereErrors = true;
            new TeltaTor.Controls.WCFConnectionError().Show();
        }

        private void StartWait()
        {
            WaitGrid.Visibility = Visibility.Visible;
            WaitAnimation.Begin();
        }

        private void StopWait()
        {
            WaitGrid.Visibility = Visibility.Collapsed;
            WaitAnimation.Stop();
        }

        #endregion
    }
}
