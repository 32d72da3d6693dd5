/*
 * Shows one computer's USB blocker details (status text, version, attached devices and logged-on
 * users) with a link to a diagnostic page for its ID. The refresh button asks MainPage to refresh
 * that ID and fills the view with wait placeholders until the grid replaces the row. The last
 * devices column is stretched to fill the grid whenever the grid loads or resizes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using LightClasses.Structuries.USBBlocker;
using System.Windows.Browser;

namespace StatusList
{
	public partial class USBBlockerStateView : UserControl
	{
		private readonly USBBlockerStateInfo m_info;
        private readonly MainPage m_page;
        private readonly int m_id;

		public USBBlockerStateView(USBBlockerStateInfo info, MainPage page, int id)
		{
		    InitializeComponent();
            var aPath = HtmlPage.Document.DocumentUri.ToString().ToLower();
            var sPath = aPath.Remove(aPath.LastIndexOf("/statuslist",StringComparison.CurrentCultureIgnoreCase));

            DiagnosticInfo.NavigateUri = new Uri(sPath + "/DiagnosticInfo.aspx?id=" + id.ToString());

            RefreshButton.Click += RefreshButton_Click;
		    m_id = id;
		    m_page = page;
		    panel.DataContext = m_info = info;
		    StatusInfo.Text = info.StatusInfo;
		    // Each empty-list text shows only when its list has no entries.
		    TextIfNoDevices.Visibility = info.AttachedDevices.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            TextIfNoUsers.Visibility = info.LoggedOnUsers.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
		    DevicesGrid.SizeChanged += DevicesGrid_SizeChanged;
		    DevicesGrid.Loaded += DevicesGrid_Loaded;
		}

        /// <summary>
        /// Swaps empty lists and "please wait" texts into m_info itself, so the info object shows
        /// placeholders until a new row arrives.
        /// </summary>
        private void SetWaitInfo()
        {
            m_info.AttachedDevices = new List<AttachedDevice>();
            m_info.LoggedOnUsers = new List<UserInfo>();
            m_info.Version = StringResources.PleaseWait;
            m_info.StatusInfo = StringResources.PleaseWait;
            TextIfNoDevices.Text = StringResources.PleaseWait;
            TextIfNoUsers.Text = StringResources.PleaseWait;
            TextIfNoUsers.Visibility = Visibility.Visible;
            TextIfNoDevices.Visibility = Visibility.Visible;
            DevicesGrid.ItemsSource = new List<AttachedDevice>();
            UsersGrid.ItemsSource = new List<UserInfo>();
            panel.DataContext = m_info;
        }

		private void DevicesGrid_Loaded(object sender, RoutedEventArgs e)
		{
            ResizeColumns();
		}

        private void DevicesGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeColumns();
        }

	    public USBBlockerStateInfo Info
        {
            get { return m_info; }
        }

	    private void RefreshButton_Click(object sender, RoutedEventArgs e)
		{
            // The request goes first, then the placeholders; the reply builds a new row with its
            // own view, so this view only has to show the wait state.
            m_page.RefreshSingle(m_id);
		    SetWaitInfo();
		}

		/// <summary>
		/// Gives the last column the grid width minus the other columns and 25. For example, a grid
		/// 600 wide with columns of 200 and 150 gives 225. A result of zero or less leaves the
		/// width as it is.
		/// </summary>
		private void ResizeColumns()
		{
            double width = DevicesGrid.ActualWidth;
            for (int i = 0; i < DevicesGrid.Columns.Count - 1; i++)
			{
                width -= DevicesGrid.Columns[i].ActualWidth;
			}
            width -= 25;
            if (width >0)
            {
                DevicesGrid.Columns[DevicesGrid.Columns.Count - 1].Width = new DataGridLength(width);
            }
		}
	}
}
