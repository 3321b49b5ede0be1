/*
 * Shows a modal input dialog sized to a fifth of the primary screen's width. Its handlers turn OK
 * and Yes into a dialog result of true and No and Cancel into false. When it closes, it activates
 * the owner window if one is set.
 */
using System.Windows;
using Microsoft.Win32;
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// Interaction logic for inputboxdialog.xaml
	/// </summary>
	public partial class InputBoxDialog : Window, IModalWindowView
	{
		public InputBoxDialog()
			: base()
		{
			InitializeComponent();
			// A primary screen 1920 units wide gives a width of 384.
			Width = SystemParameters.PrimaryScreenWidth / 5;
			TxtValue.Focus();
		}

		#region dialog

		private void OK_Click( object sender, RoutedEventArgs e )
		{
			DialogResult = true;
		}

		private void Yes_Click( object sender, RoutedEventArgs e )
		{
			DialogResult = true;
		}

		private void No_Click( object sender, RoutedEventArgs e )
		{
			DialogResult = false;
		}

		private void Cancel_Click( object sender, RoutedEventArgs e )
		{
			DialogResult = false;
		}

		#endregion

		/// <summary>
		/// Force focus onto the host window after closing
		/// </summary>
		/// <param name="e"></param>
		protected override void OnClosing( System.ComponentModel.CancelEventArgs e )
		{
			base.OnClosing( e );
			Owner?.Activate();
		}
	}
}
