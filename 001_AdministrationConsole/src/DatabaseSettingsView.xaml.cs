/*
 * Loads default database connection settings into the shared DatabaseSettings.Config object and,
 * when the user commits, checks and applies them. The constructor sends five default-value
 * requests at once, and each successful reply fills one field and raises m_fieldsCount until the
 * waiting animation stops. A commit starts a chain in which each call is issued from the previous
 * one's completion handler: Pinged checks the server, CheckDatabase checks the database, and
 * ChangeDatabaseInstance applies the settings, after which the status list is refreshed and the
 * app redirects. m_busy blocks a second commit while the chain runs and is reset wherever the
 * chain ends.
 */
using System.Windows.Controls;
using TeltaTor;
using TeltaTor.Structuries;
using System.Windows;
using AdministrationConsole.AdministrationService;

namespace AdministrationConsole
{
    /// <summary>
    /// Main user control for configure database
    /// </summary>
    public partial class DatabaseSettingsView : UserControl
    {
        #region Properties

        public delegate void SaveEnded();
        public event SaveEnded SaveEndedEvent;

        private readonly MainLog m_log = MainLog.Instance;
        /// <summary>
        /// Number of successful default-value replies that stops the waiting animation; five values
        /// are requested, so the fourth success stops it.
        /// </summary>
        private const int FIELD_COUNT = 4;
        private readonly DatabaseConfiguration m_config;
        /// <summary>
        /// Counts only successful default-value replies; failed ones are logged and not counted.
        /// </summary>
        private int m_fieldsCount;
        /// <summary>
        /// True from a commit until the check-and-apply chain ends, so a repeated commit is ignored
        /// instead of starting a second chain.
        /// </summary>
        private bool m_busy;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public DatabaseSettingsView()
        {
            InitializeComponent();
            m_config = DatabaseSettings.Config;
            m_config.CommitSettingsEvent += new DatabaseConfiguration.CommitSettings(Config_CommitSettingsEvent);
            m_config.CancelSettingsEvent += new DatabaseConfiguration.CancelSettings(m_config_CancelSettingsEvent);
            m_config.StartConfiguration = m_config;
            DatabaseSettings.StartWainingAnimation();
            
            AdministrationServiceClient client = new AdministrationServiceClient();
            client.GetDefaultDatabaseCompleted += new System.EventHandler<GetDefaultDatabaseCompletedEventArgs>(client_GetDefaultDatabaseCompleted);
            client.GetDefaultServerCompleted += client_GetDefaultServerCompleted;
            client.GetDefaultUsernameCompleted += client_GetDefaultUsernameCompleted;
            client.GetDefaultPasswordCompleted += client_GetDefaultPasswordCompleted;
            client.GetDefaultUsingIntegratedAuthCompleted += client_GetDefaultUsingIntegratedAuthCompleted;
            // The five requests run concurrently and may complete in any order; each handler fills
            // exactly one field of m_config.
            client.GetDefaultDatabaseAsync();
            client.GetDefaultServerAsync();
            client.GetDefaultUsernameAsync();
            client.GetDefaultPasswordAsync();
            client.GetDefaultUsingIntegratedAuthAsync();
            client.CloseAsync();
        }

        #endregion

        #region WCF ansver

        void m_config_CancelSettingsEvent()
        {
            // Cancelling the settings closes the browser window through page script.
            App.Current.CloseWindow();
        }

        /// <summary>
        /// Each default-value handler follows the same pattern: log and stop on error, otherwise
        /// store the value, count it and stop the animation once the count reaches FIELD_COUNT.
        /// </summary>
        void client_GetDefaultServerCompleted(object sender, GetDefaultServerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                m_log.WriteException("Error during load default DB Settings: ", e.Error);
                return;
            }
            m_config.Server = e.Result;
            ++m_fieldsCount;
            if (m_fieldsCount >= FIELD_COUNT)
                DatabaseSettings.StopWaitingAnimation();
        }

        void client_GetDefaultDatabaseCompleted(object sender, GetDefaultDatabaseCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                m_log.WriteException("Error during load default DB Settings: ", e.Error);
                return;
            }
            m_config.Database = e.Result;
            ++m_fieldsCount;
            if (m_fieldsCount >= FIELD_COUNT)
                DatabaseSettings.StopWaitingAnimation();
        }

        void client_GetDefaultUsingIntegratedAuthCompleted(object sender, GetDefaultUsingIntegratedAuthCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                m_log.WriteException("Error during load default DB Settings: ", e.Error);
                return;
            }
            m_config.IntegratedAuthorization = e.Result;
            ++m_fieldsCount;
            if (m_fieldsCount >= FIELD_COUNT)
                DatabaseSettings.StopWaitingAnimation();
        }

        void client_GetDefaultUsernameCompleted(object sender, GetDefaultUsernameCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                m_log.WriteException("Error during load default DB Settings: ", e.Error);
                return;
            }
            m_config.Username = e.Result;
            ++m_fieldsCount;
            if (m_fieldsCount >= FIELD_COUNT)
                DatabaseSettings.StopWaitingAnimation();
        }

        void client_GetDefaultPasswordCompleted(object sender, GetDefaultPasswordCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                m_log.WriteException("Error during load default DB Settings: ", e.Error);
                return;
            }
            m_config.Password = e.Result;
            ++m_fieldsCount;
            if (m_fieldsCount >= FIELD_COUNT)
                DatabaseSettings.StopWaitingAnimation();
        }

        #endregion

        #region Change DB settings

        void Config_CommitSettingsEvent()
        {
            // A commit that arrives while a previous chain is running is dropped.
            if (m_busy)
                return;
            m_busy = true;
            StartWait();
            AdministrationServiceClient client = new AdministrationServiceClient();
            client.PingedCompleted += new System.EventHandler<PingedCompletedEventArgs>(client_PingedCompleted);
            // First step: the server is checked with the credentials only; the database name is
            // not sent yet.
            client.PingedAsync(m_config.Server, m_config.Username, m_config.Password, m_config.IntegratedAuthorization);
            client.CloseAsync();
        }

        void client_PingedCompleted(object sender, PingedCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                m_busy = false;
                m_log.WriteException("Error during checking DB server", e.Error);
                MessageBox.Show("Error during checking DB server", "Error", MessageBoxButton.OK);
                StopWait();
                return;
            }
            // A non-empty reply is an error text from the service and ends the chain; null or
            // empty means the server check passed.
            if (!string.IsNullOrEmpty(e.Result))
            {
                m_busy = false;
                MessageBox.Show(e.Result, "Error", MessageBoxButton.OK);
                StopWait();
                return;
            }
            // The database check starts only from this handler, so it never overlaps the server
            // check.
            AdministrationServiceClient client = new AdministrationServiceClient();
            client.CheckDatabaseCompleted += new System.EventHandler<CheckDatabaseCompletedEventArgs>(client_CheckDatabaseCompleted);
            client.CheckDatabaseAsync(m_config.Server, m_config.Database, m_config.Username, m_config.Password, m_config.IntegratedAuthorization);
            client.CloseAsync();
        }

        void client_CheckDatabaseCompleted(object sender, CheckDatabaseCompletedEventArgs e)
        {
            // The wait overlay is hidden before a confirmation dialog can appear, and it is shown
            // again before the apply call.
            StopWait();
            if (e.Error != null)
            {
                m_log.WriteException("Error during checking DB", e.Error);
                MessageBox.Show("Error during checking DB", "Error", MessageBoxButton.OK);
                m_busy = false;
                return;
            }
            // A non-empty reply means the database was not found; Cancel ends the chain, while OK
            // goes on to ChangeDatabaseInstance with the same settings.
            if (!string.IsNullOrEmpty(e.Result))
            {
                MessageBoxResult result = MessageBox.Show(string.Format("Database {0} does not exist on the server {1}. Do you want to create a new database with this name?", m_config.Database, m_config.Server), "EllaVan USB Blocker Monitoring Console", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.Cancel)
                {
                    m_busy = false;
                    return;
                }
            }
            StartWait();
            AdministrationServiceClient client = new AdministrationServiceClient();
            client.ChangeDatabaseInstanceCompleted += new System.EventHandler<ChangeDatabaseInstanceCompletedEventArgs>(client_ChangeDatabaseInstanceCompleted);
            client.ChangeDatabaseInstanceAsync(m_config.Server, m_config.Database, m_config.Username, m_config.Password, m_config.IntegratedAuthorization);
            client.CloseAsync();
        }

        void client_ChangeDatabaseInstanceCompleted(object sender, ChangeDatabaseInstanceCompletedEventArgs e)
        {
            StopWait();
            if (e.Error != null)
            {
                string message = "Error during updating DB";
                m_log.WriteException(message, e.Error);
                MessageBox.Show(message, "Error", MessageBoxButton.OK);
                m_busy = false;
                return;
            }
            // A non-empty reply is an error text; it is logged and shown, and m_busy is cleared so
            // the user can commit again.
            if (!string.IsNullOrEmpty(e.Result))
            {
                m_log.WriteLine(e.Result);
                MessageBox.Show(e.Result, "Error", MessageBoxButton.OK);
                m_busy = false;
                return;
            }
            // On success the status list is asked to refresh all rows without waiting for the
            // answer, the user is told, subscribers are notified, and RedirectToStatuses closes or
            // redirects the page.
            WebServer.StatusListServiceClient client = new WebServer.StatusListServiceClient();
            client.RefreshAllAsync();
            client.CloseAsync();
            MessageBox.Show(StringResources.SavingSuccessful, StringResources.SavingTitle, MessageBoxButton.OK);
            if (SaveEndedEvent != null)
                SaveEndedEvent();
            App.Current.RedirectToStatuses();
            // Cleared only after the redirect call has been made.
            m_busy = false;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Makes AnimateError show the error text, the animation and the dialog only once per view;
        /// later calls return at once.
        /// </summary>
        private bool m_wereErrors;
        private void AnimateError(string message)
        {
            if (m_wereErrors)
                return;
            ErrorText.Visibility = Visibility.Visible;
            Animation.Begin();
            m_wereErrors = true;
            MessageBox.Show("Error with database: " + message, "Error", MessageBoxButton.OK);
        }

        /// <summary>
        /// Shows the overlay that covers the form while a service call is running; StopWait hides
        /// it again.
        /// </summary>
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
