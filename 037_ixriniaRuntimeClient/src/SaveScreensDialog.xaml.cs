/*
 * Modal window for saving screens. It forwards the IModalWindowView and IView members to Window
 * and, once loaded, locks its height to the size it first laid out at.
 */
namespace ixrinia.RuntimeClient
{
	using System;
	using System.Windows;
	using Utilities;

	public partial class SaveScreensDialog : Window, IModalWindowView
	{
		public SaveScreensDialog()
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
		/// Width becomes the minimum, so the window can only widen. Min and max height are set to
		/// the same value, which fixes the height.
		/// </summary>
		private void OnLoadedPreventVerticalResize(object sender, RoutedEventArgs e)
		{
			MinWidth = ActualWidth;
			MinHeight = ActualHeight;
			MaxHeight = ActualHeight;
		}
	}
}
