using ixrinia.Utilities;

namespace ixrinia.RuntimeClient.Dialogs
{
	/// <summary>
	/// Interaction logic for SupportDialog.xaml
	/// </summary>
	public partial class SupportDialog : IModalWindowView
	{
		public SupportDialog()
		{
			InitializeComponent();
		}
	}
}
