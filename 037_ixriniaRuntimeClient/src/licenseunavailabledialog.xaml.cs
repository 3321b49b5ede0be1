/*
 * A modal window whose OK handler closes it with a dialog result of true.
 */
using System.Windows;
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient
{
	public partial class LicenseUnavailableDialog : Window, IModalWindowView
	{
		public LicenseUnavailableDialog()
		{
			InitializeComponent();
		}

		private void OnOkClicked( object sender, RoutedEventArgs e )
		{
			DialogResult = true;
		}
	}
}
