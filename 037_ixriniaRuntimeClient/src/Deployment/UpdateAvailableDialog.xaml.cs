/*
 * Window for the update prompt; its code-behind only loads the markup and implements
 * IModalWindowView.
 */
using System.Windows;
using System.Windows.Controls;

using ixrinia.Utilities;

namespace ixrinia.RuntimeClient.Deployment
{
	/// <summary>
	/// Interaction logic for UpdateAvailableDialog.xaml
	/// </summary>
	public partial class UpdateAvailableDialog : Window, IModalWindowView
	{
		public UpdateAvailableDialog()
		{
			InitializeComponent();
		}
	}
}
