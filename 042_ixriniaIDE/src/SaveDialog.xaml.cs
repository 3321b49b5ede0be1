using ixrinia.Utilities;
using System;
using System.Resources;
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.IDE
{
	/// <summary>
	/// Interaction logic for SaveDialog.xaml
	/// </summary>
	public partial class SaveDialog : Window, IModalWindowView
	{
		public SaveDialog()
		{
			InitializeComponent();
		}
		/// <summary>
		/// These explicit members forward the view interface to the Window's own members, so
		/// callers that hold only the interface still drive the real dialog.
		/// </summary>
		bool? IModalWindowView.DialogResult { get { return this.DialogResult; } set { this.DialogResult = value; } }
		event EventHandler IModalWindowView.Closed { add { this.Closed += value; } remove { this.Closed -= value; } }
		bool? IModalWindowView.ShowDialog() { return this.ShowDialog(); }
		void IModalWindowView.Close() { this.Close(); }
		object IView.FindName(string name) { return this.FindName(name); }
		object IView.DataContext { get { return this.DataContext; } set { this.DataContext = value; } }
		event RoutedEventHandler IView.Loaded { add { this.Loaded += value; } remove { this.Loaded -= value; } }
		void IView.Show() { this.Show(); }

		/// <summary>
		/// Don't Save and Save both close with true; the choice between them is read from the
		/// view model's SaveDialogResult, which each button's bound command sets.
		/// </summary>
		private void DontSave_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		/// <summary>
		/// Setting DialogResult closes a window shown through ShowDialog.
		/// </summary>
		private void Save_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		/// <summary>
		/// Cancel is also marked IsCancel, so Escape runs this handler and the dialog returns
		/// false.
		/// </summary>
		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}
	}
}
