using System.Windows;
using ixrinia.Utilities;

namespace ixrinia.NativeRuntimeClient
{
	/// <summary>
	/// The view of ErrorDialogViewModel (found by name by the ViewInitializationService); OK is its only button.
	/// </summary>
	public partial class ErrorDialog : Window, IModalWindowView
	{
		public ErrorDialog()
		{
			InitializeComponent();
		}

		private void OnClickOk(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
