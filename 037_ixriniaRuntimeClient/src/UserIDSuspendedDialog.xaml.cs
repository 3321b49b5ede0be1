/*
 * Modal window for a suspended user ID. It forwards the interface members to Window and closes
 * with true when Retry is clicked.
 */
namespace ixrinia.RuntimeClient
{
	using System.Windows;
	using Utilities;

	public partial class UserIDSuspendedDialog : Window, IModalWindowView
	{
		public UserIDSuspendedDialog()
		{
			InitializeComponent();
		}

		bool? IModalWindowView.DialogResult { get => DialogResult; set => DialogResult = value; }
		event System.EventHandler IModalWindowView.Closed { add => Closed += value; remove => Closed -= value; }
		bool? IModalWindowView.ShowDialog() => ShowDialog();
		void IModalWindowView.Close() => Close();
		object IView.FindName(string name) => FindName(name);
		object IView.DataContext { get => DataContext; set => DataContext = value; }
		event RoutedEventHandler IView.Loaded { add => Loaded += value; remove => Loaded -= value; }
		void IView.Show() => Show();

		/// <summary>
		/// Closes the modal window, and ShowDialog then returns true.
		/// </summary>
		private void OnRetryClicked(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
