using ixrinia.Utilities;

namespace ixrinia.RuntimeClient.TransactionRecorder
{
	/// <summary>
	/// Interaction logic for OpenTransactionDialog.xaml
	/// </summary>
	public partial class OpenTransactionDialog : IModalWindowView
	{
		public OpenTransactionDialog()
		{
			InitializeComponent();
		}
	}
}
