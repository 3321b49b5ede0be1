/*
 * Modal window for starting a macro. It forwards the interface members to Window, and its Run and
 * Cancel handlers close it with true or false.
 */
namespace ixrinia.RuntimeClient
{
    using System;
    using System.Windows;
    using Utilities;

	public  partial class StartMacroDialog : Window, IModalWindowView
	{
		public StartMacroDialog()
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
		private void OnRunClicked(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		/// <summary>
		/// Closes the modal window, and ShowDialog then returns false.
		/// </summary>
		private void OnCancelClicked(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}
	}
}
