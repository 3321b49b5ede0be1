/*
 * Code-behind whose search button has its FileNamePropertyEditor DataContext show a file dialog
 * over the main window.
 */
using ixrinia.Controls;
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.Designer
{
	/// <summary>
	/// Interaction logic for FileNamePropertyEditorControl.xaml
	/// </summary>
	public partial class FileNamePropertyEditorControl : UserControl
	{
		#region Constructors

		public FileNamePropertyEditorControl()
		{
			InitializeComponent();

			Button.Click += OnSearchClick;
		}

		#endregion
		#region Eventhandling

		void OnSearchClick(object sender, RoutedEventArgs e)
		{
			// A direct cast throws on another type, while a null DataContext just skips the
			// dialog.
			var propertyEditor = (FileNamePropertyEditor)DataContext;
			propertyEditor?.ShowFileDialog(System.Windows.Application.Current.MainWindow);

			e.Handled = true;
		}

		#endregion
	}
}
