using ixrinia.Utilities;

namespace ixrinia.RuntimeClient.TransactionRecorder
{
	/// <summary>
	/// Interaction logic for PlayTransactionDialog.xaml
	/// </summary>
	public partial class PlayTransactionDialog : IModalWindowView
	{
		public PlayTransactionDialog()
		{
			InitializeComponent();
		}
	}
}
