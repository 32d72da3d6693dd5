/*
 * Drives a Silverlight status page that lists computers in a grid, loading its data from several
 * WCF proxies whose completion handlers push results into MainGrid and Footer. The constructor
 * requests the column headers, the license and the first page of rows, and a timer repeats the row
 * load every three minutes. Header and license failures share one retry counter, and once it is
 * spent a single error message box is shown. A separate chain adds new computers, reloads the
 * page, asks the server to refresh the listed IDs and then reloads again. Each row's info panel
 * calls back into RefreshSingle to update just that row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.ServiceModel;
using System.ServiceModel.Channels;
using LightClasses;
using TeltaTor;
using LightClasses.Structuries;
using TeltaTor.Controls;
using TeltaTor.Structuries;
using StatusList.HeadersData;
using System.Windows.Threading;
using StatusList.LicenseService;
using StatusList.LogService;
using StatusList.WebServer;
using LightClasses.Structuries.USBBlocker;
using System.Windows.Browser;
using TeltaTor.Controls.AdvertControls;

namespace StatusList
{
	public partial class MainPage : UserControl
	{
		/// <summary>
		/// Ticks every three minutes, as set in the constructor, to reload the visible page of
		/// rows.
		/// </summary>
		private readonly DispatcherTimer m_refreshTimer = new DispatcherTimer();
		private readonly MainLog m_log = MainLog.Instance;
        /// <summary>
        /// Retry budget shared by the header and license requests: m_errorCount counts failures,
        /// and while it is below this limit a failed call is sent again.
        /// </summary>
        private const int MAX_ERROR_COUNT = 10; 

		public MainPage()
		{
            InitializeComponent();
		    // The three header requests go out on one proxy, and each completion either sets one
		    // MainGrid header text or retries on its own.
		    HeadersDataClient client = new HeadersDataClient();
            client.GetNameHeaderCompleted += client_GetNameHeaderCompleted;
            client.GetStatusHeaderCompleted += client_GetStatusHeaderCompleted;
            client.GetHasBlockedDeviceHeaderCompleted += client_GetHasBlockedDeviceHeaderCompleted;
            client.OpenAsync();
            client.GetNameHeaderAsync();
            client.GetStatusHeaderAsync();
            client.GetHasBlockedDeviceHeaderAsync();
            client.CloseAsync();

			// TimeSpan(0,3,0) is three minutes; the load below runs at once so the grid does not
			// wait for the first tick.
			m_refreshTimer.Interval = new TimeSpan(0,3,0);
			m_refreshTimer.Tick += MainGrid_ReselectAll;
			m_refreshTimer.Start();

            MainGrid_ReselectAll(null, null);

            // The license reply sets the footer license info and, for a free version, starts the
            // row-count check.
            LicenseServiceClient lic = new LicenseServiceClient();
            lic.CurrentLicenseCompleted += lic_CurrentLicenseCompleted;
            lic.CurrentLicenseAsync();
            lic.CloseAsync();

            var aPath = HtmlPage.Document.DocumentUri.ToString().ToLower();
            var sPath = aPath.Remove(aPath.LastIndexOf("/statuslist", StringComparison.CurrentCultureIgnoreCase));
		    SettingsButton.NavigateUri = new Uri(sPath + "/admin");
            }

	    /// <summary>
	    /// Shared by every retry path, so ten failures in any mix of header and license calls use
	    /// up the budget.
	    /// </summary>
	    private int m_errorCount = 0;
        /// <summary>
        /// Set by AnimateError so that the error box appears at most once per page.
        /// </summary>
        private bool m_wereErrors;

        /// <summary>
        /// Handles the all-elements row count that only a free license asks for. Errors and counts
        /// below 50 are ignored; at 50 or more, a notice with the count goes into the footer and a
        /// window showing the count pops up.
        /// </summary>
        void list_RowsCountCompleted(object sender, RowsCountCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                return;
            }
            if (e.Result < 50)
            {
                return;
            }
            OutOfLicenseNotice notice = new OutOfLicenseNotice();
            notice.CurrentComputerCount = e.Result;
            Footer.AdditionalInfo = notice;

            OutOfLicenseWindow window = new OutOfLicenseWindow();
            window.ComputerCount = e.Result;
            window.Show();
        }

        void lic_CurrentLicenseCompleted(object sender, CurrentLicenseCompletedEventArgs e)
        {
            // A null result counts as a failure just like an error, but only errors are logged.
            if (e.Error != null || e.Result == null)
            {
                if (e.Error != null)
                {
                    m_log.WriteException("Error with checking license", e.Error);
                }
                // Post-increment: while the count is 0 through 9, the request is sent again on a
                // new proxy with this same handler. The failure that finds the count at 10 shows
                // the error instead, and the count keeps growing after that.
                if (m_errorCount++ < MAX_ERROR_COUNT)
                {
                    LicenseServiceClient lic = new LicenseServiceClient();
                    lic.CurrentLicenseCompleted += lic_CurrentLicenseCompleted;
                    lic.CurrentLicenseAsync();
                    lic.CloseAsync();
                    return;
                }
                AnimateError();
                return;
            }

            Footer.LicenseInfo = e.Result;

            // Only free-version licenses trigger the all-elements row count handled by
            // list_RowsCountCompleted.
            if (e.Result.IsFreeVersion)
            {
                var list = new StatusListServiceClient();
                list.RowsCountAsync(string.Empty, LightClasses.GridDataClass.State.AllElements);
                list.RowsCountCompleted += list_RowsCountCompleted;
                list.CloseAsync();
            }

        }

		/// <summary>
		/// Called when the retry budget is used up; m_wereErrors makes every later call return at
		/// once.
		/// </summary>
		private void AnimateError()
		{
            if (m_wereErrors)
            {
                return;
            }
		    m_wereErrors = true;
            MessageBox.Show("Can`t connect to the WCF services on the server. Please, check your configuration","Error",MessageBoxButton.OK);
		}

	    /// <summary>
	    /// Asks the server to refresh one computer by ID, and the reply replaces that row in
	    /// client_RefreshSingleCompleted. USBBlockerStateView calls this from its refresh button.
	    /// </summary>
	    public void RefreshSingle(int id)
        {
            var client = new StatusListServiceClient();
            client.RefreshSingleCompleted += client_RefreshSingleCompleted;
            client.RefreshSingleAsync(id);
            client.CloseAsync();
        }

        #region --  Refreshing data  -- 

        //Суда приходят результаты попыток загрузить заголовки
        private void client_GetStatusHeaderCompleted(object sender, GetStatusHeaderCompletedEventArgs e)
        {
            // On failure, only this header request is sent again on a fresh proxy while the shared
            // budget lasts. On success, the text becomes the grid's status column header.
            if (e.Error != null)
            {
                m_log.WriteException("Can`t load header:",e.Error);
               if (m_errorCount++ < MAX_ERROR_COUNT)
                {
                    var client = new HeadersDataClient();
                    client.GetStatusHeaderCompleted += client_GetStatusHeaderCompleted;
                    client.OpenAsync();
                    client.GetStatusHeaderAsync();
                    client.CloseAsync();
                    return;
                }
                AnimateError();
                return;
            }

            MainGrid.HeaderStatus = e.Result;
        }

        void client_GetNameHeaderCompleted(object sender, GetNameHeaderCompletedEventArgs e)
        {
            // Same retry pattern as the status header, here feeding the name column header.
            if (e.Error != null)
            {
                m_log.WriteException("Can`t load header:",e.Error);
   					   if (m_errorCount++ < MAX_ERROR_COUNT)
                {
                    var client = new HeadersDataClient();
                    client.GetNameHeaderCompleted += client_GetNameHeaderCompleted;
                    client.OpenAsync();
                    client.GetNameHeaderAsync();
                    client.CloseAsync();
                    return;
                }
                AnimateError();
                return;
            }

            MainGrid.HeaderName = e.Result;
        }

        void client_GetHasBlockedDeviceHeaderCompleted(object sender, GetHasBlockedDeviceHeaderCompletedEventArgs e)
        {
            // Same retry pattern again, for the blocked-device column header.
            if (e.Error != null)
            {
                m_log.WriteException("Can`t load header:",e.Error);
   					   if (m_errorCount++ < MAX_ERROR_COUNT)
                {
                    var client = new HeadersDataClient();
                    client.GetHasBlockedDeviceHeaderCompleted += client_GetHasBlockedDeviceHeaderCompleted;
                    client.OpenAsync();
                    client.GetHasBlockedDeviceHeaderAsync();
                    client.CloseAsync();
                    return;
                }
                AnimateError();
                return;
            }

            MainGrid.HeaderHasBlockedDevice = e.Result;
        }

        void StatesGrid_RefreshSingle(StatesGrid owner, int id)
        {
            RefreshSingle(id);
        }

        /// <summary>
        /// Errors and null results are only logged, so the row keeps whatever it showed, including
        /// a view's wait placeholders.
        /// </summary>
        void client_RefreshSingleCompleted(object sender, RefreshSingleCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                m_log.WriteLine("Error during refreshing single computer. Message: " + e.Error.Message + "\n Stack trace: " + e.Error.StackTrace);
                return;
            }
            if (e.Result == null)
            {
                m_log.WriteLine("Unknown error during refreshing single computer");
                return;
            }
            // Convert builds a new GridItem with fresh images and a new info panel, and the item
            // is handed to MainGrid.UpdateElement.
            MainGrid.UpdateElement(Convert(e.Result));
        }

        #endregion

        #region --  Updating elements  -- 


        /// <summary>
        /// Last step of the add-computers chain: once the server has refreshed the listed IDs, the
        /// whole page is reloaded. On error nothing is reloaded.
        /// </summary>
        private void client_RefreshElementsCompleted(object sender, RefreshElementsCompletedEventArgs e)
        {
            if (e.Error != null)
                return;

            MainGrid_ReselectAll(null, null);
        }

        /// <summary>
        /// Reloads the visible page using the grid's current sort, search and filter. It runs at
        /// startup, on each timer tick and after a set refresh, and owner and obj are not read.
        /// </summary>
        private void MainGrid_ReselectAll(object owner, object obj)
        {
            var client = new StatusListServiceClient();
            client.GetElementsCompleted += client_GetElementsCompleted;
            client.RowsCountCompleted += client_RowsCountCompleted;
            client.StatusCountCompleted += client_StatusCountCompleted;
            // Two status counts are requested, AllRight and Error; both replies arrive in
            // client_StatusCountCompleted and go to SetStatusCount.
            client.StatusCountAsync(GridDataClass.State.AllRight);
            client.StatusCountAsync(GridDataClass.State.Error);
            // The sort columns are copied into an ObservableCollection, the collection type that
            // GetElementsAsync takes.
            var temp = new ObservableCollection<SortColumn>();
            foreach (var item in MainGrid.Sort)
            {
                temp.Add(item);
            }
		    var searchString = MainGrid.SearchFilter;
            // A lone "*" search means no filter and is sent as an empty string.
            if (searchString == "*")
            {
                searchString = string.Empty;
            }
            client.GetElementsAsync(MainGrid.CurrentPage, MainGrid.ViewCount, temp, searchString,
                                    MainGrid.FilterState);
            // The row count uses the same search and filter as the element query, so the count
            // matches the listed rows.
            client.RowsCountAsync(searchString, MainGrid.FilterState);
            client.CloseAsync();
        }

	    private void client_RowsCountCompleted(object sender, RowsCountCompletedEventArgs e)
	    {
	        if (e.Error != null)
	        {
	            m_log.WriteLine(e.Error.Message);
	            return;
	        }
	        // The server's row count is stored as the grid's PagesCount.
	        MainGrid.PagesCount = e.Result;
	    }

	    private void client_StatusCountCompleted(object sender, StatusCountCompletedEventArgs e)
	    {
            if (e.Error != null)
            {
                m_log.WriteException("Error in client_StatusCountCompleted: ", e.Error);
                return;
            }
            MainGrid.SetStatusCount(e.Result);
	    }

        void client_GetElementsCompleted(object sender, GetElementsCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                m_log.WriteLine(e.Error.Message);
                return;
            }
            ObservableCollection<GridDataClass> temp = e.Result;
            MainGrid.Elements = Convert(temp);
        }
        #endregion

        /// <summary>
        /// Shows the help window titled with the inner HTML of the host page's first title element;
        /// with no such element, the window keeps its own title.
        /// </summary>
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new HelpWindow();
            var title = HtmlPage.Document.GetElementsByTagName("Title");
            if (title != null && title.Count > 0)
            {
                HtmlElement t = (HtmlElement)title[0];
                var innerHTML = (string)t.GetProperty("innerHTML");

                dlg.Title = innerHTML;
            }
            dlg.Show();
        }

        /// <summary>
        /// Keeps the input order, and an empty input gives an empty list.
        /// </summary>
        private ICollection<GridItem> Convert(ICollection<GridDataClass> input)
        {
            var result = new List<GridItem>(input.Count);
            foreach (GridDataClass gdc in input)
            {
                result.Add(Convert(gdc));
            }
            return result;
        }

        /// <summary>
        /// The status picks the status image, and a status outside the four cases leaves
        /// StatusImage unset.
        /// </summary>
        private GridItem Convert(GridDataClass gdc)
        {
            var result = new GridItem(gdc);
            switch (gdc.Status)
            {
                case GridDataClass.State.AllRight:
                    result.StatusImage = ImageAllRight;
                    break;
                case GridDataClass.State.Warning:
                    result.StatusImage = ImageWarning;
                    break;
                case GridDataClass.State.Error:
                    result.StatusImage = ImageError;
                    break;
                case GridDataClass.State.FileNotFound:
                    result.StatusImage = ImageFileNotFound;
                    break;
            }
            // The HasBlockedDevice flag selects one of two images.
            result.HasBlockedDeviceImage = result.HasBlockedDevice ? ImageHasBlockedDeviceTrue : ImageHasBlockedDeviceFalse;
            gdc.AdditionalInfo.StatusInfo = gdc.AdditionalInfo.StatusInfo;
            // The info panel gets this page and the row ID so that its refresh button can call
            // RefreshSingle for this row.
            result.Info = new USBBlockerStateView(gdc.AdditionalInfo, this, result.ID);
            return result;
        }


        #region Редактирование AD

        /// <summary>
        /// Starts the add-computers chain: AddNewComputers, then reload the page, then refresh the
        /// loaded IDs, then reload again. The ids argument is not used.
        /// </summary>
        void MainGrid_RefreshSet_1(StatesGrid owner, IEnumerable<int> ids)
        {
            StatusListServiceClient client = new StatusListServiceClient();
            client.AddNewComputersCompleted += client_AddNewComputersCompleted;
            client.AddNewComputersAsync();
            client.CloseAsync();
        }

        private void client_AddNewComputersCompleted(object sender, AddNewComputersCompletedEventArgs e)
        {
            // Runs whatever AddNewComputers returned, since e is not checked, and sends the loaded
            // page to client_GetElementsToRefreshCompleted instead of the normal handler.
            StatusListServiceClient client = new StatusListServiceClient();
            client.GetElementsCompleted += client_GetElementsToRefreshCompleted;

            var temp = new ObservableCollection<SortColumn>();
            foreach (var item in MainGrid.Sort)
            {
                temp.Add(item);
            }
		    var searchString = MainGrid.SearchFilter;
            if (searchString == "*")
            {
                searchString = string.Empty;
            }
            client.GetElementsAsync(MainGrid.CurrentPage, MainGrid.ViewCount, temp, searchString,
                                    MainGrid.FilterState);
            client.RowsCountCompleted += client_RowsCountCompleted;
            client.RowsCountAsync(searchString, MainGrid.FilterState);

            client.CloseAsync();
        }

        void client_GetElementsToRefreshCompleted(object sender, GetElementsCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                m_log.WriteLine(e.Error.Message);
                return;
            }
            // The loaded rows are shown and the waiting animation is started before the grid's
            // ElementsIDs are collected for the server refresh.
            MainGrid.Elements = Convert(e.Result);
            MainGrid.StartWainingAnimation();

            StatusListServiceClient client = new StatusListServiceClient();
            client.RefreshElementsCompleted += client_RefreshElementsCompleted;


            var temp = new ObservableCollection<int>();
            foreach (var item in MainGrid.ElementsIDs)
            {
                temp.Add(item);
            }
            // With no IDs there is nothing to refresh: the grid is set to an empty list and the
            // chain stops here, so client_RefreshElementsCompleted never runs.
            if (temp.Count == 0)
            {
                MainGrid.Elements = new List<GridItem>();
            }
            else
            {
                client.RefreshElementsAsync(temp);
            }
            client.CloseAsync();
        }

        #endregion


	}
}
