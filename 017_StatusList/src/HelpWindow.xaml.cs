/*
 * Dialog window whose OK and Cancel buttons set DialogResult to true or false respectively.
 */
using System.Windows;
using System.Windows.Controls;
namespace StatusList
{
	public partial class HelpWindow
	{
		public HelpWindow()
		{
			InitializeComponent();
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}
	}
}
