/*
 * Modal save-prompt window. It forwards the IModalWindowView and IView members to Window, and its
 * three button handlers each close the dialog by setting DialogResult.
 */
namespace ixrinia.RuntimeClient
{
	using System.Windows;
	using Utilities;

	public partial class SaveDialog : Window, IModalWindowView
	{
		public SaveDialog()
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
		/// Don't Save and Save both return true. Only Cancel returns false.
		/// </summary>
		private void DontSave_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		private void Save_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		/// <summary>
		/// Setting false closes the modal dialog, and ShowDialog then returns false.
		/// </summary>
		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}
	}
}
