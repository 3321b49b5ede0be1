/*
 * Modal WPF window for an expired password. Its explicit interface members pass each
 * IModalWindowView and IView call to the matching Window member.
 */
namespace ixrinia.RuntimeClient
{
	using System.Windows;
	using Utilities;

	public partial class PasswordExpiredDialog : Window, IModalWindowView
	{
		public PasswordExpiredDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Explicit implementations let code that holds only the interface open, close and bind
		/// this window.
		/// </summary>
		bool? IModalWindowView.DialogResult { get => DialogResult; set => DialogResult = value; }
		event System.EventHandler IModalWindowView.Closed { add => Closed += value; remove => Closed -= value; }
		bool? IModalWindowView.ShowDialog() => ShowDialog();
		void IModalWindowView.Close() => Close();
		object IView.FindName(string name) => FindName(name);
		object IView.DataContext { get => DataContext; set => DataContext = value; }
		event RoutedEventHandler IView.Loaded { add => Loaded += value; remove => Loaded -= value; }
		void IView.Show() => Show();

		/// <summary>
		/// In WPF, setting DialogResult closes a window opened with ShowDialog, and ShowDialog then
		/// returns true.
		/// </summary>
		private void OnOkClicked(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
