/*
 * A modal window whose Retry handler closes it with a dialog result of true.
 */
using System.Windows;
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient
{
	public partial class LicenseLimitReachedDialog : Window, IModalWindowView
	{
		public LicenseLimitReachedDialog()
		{
			InitializeComponent();
		}

		private void OnRetryClicked( object sender, RoutedEventArgs e )
		{
			DialogResult = true;
		}
	}
}
