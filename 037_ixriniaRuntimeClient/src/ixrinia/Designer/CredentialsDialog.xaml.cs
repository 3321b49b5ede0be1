/*
 * Code-behind for the sign-on credentials window.
 */
using System.Windows;

using ixrinia.Utilities;

namespace ixrinia.Designer
{
	/// <summary>
	///     Interaction logic for CredentialsDialog.xaml
	/// </summary>
	public partial class CredentialsDialog : Window, IModalWindowView
	{
		public CredentialsDialog()
		{
			InitializeComponent();
		}

		private void OnOkClicked(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult on a window opened with ShowDialog closes it and returns true
			// to the caller.
			DialogResult = true;
		}
	}
}
