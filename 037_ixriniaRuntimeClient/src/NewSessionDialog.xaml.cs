using ixrinia.Utilities;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// Interaction logic for NewSessionDialog.xaml
	/// </summary>
	public partial class NewSessionDialog : IModalWindowView
	{
		public NewSessionDialog()
		{
			InitializeComponent();
		}
	}
}
