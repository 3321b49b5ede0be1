/*
 * A modal window for typing or browsing to a repository file path that records whether the user
 * confirmed. The result starts as Cancel and the width is set to a fifth of the primary screen
 * width. OK and Cancel each set the result and DialogResult, and setting DialogResult closes a
 * window opened with ShowDialog. Browse opens an open-file dialog filtered to .sid files.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE
{
	/// <summary>
	/// Interaction logic for BrowseFileDialog.xaml
	/// </summary>
	public partial class BrowseFileDialog : Window
	{
		private string _message;
		private string _value;
		private MessageBoxResult _result;

		public BrowseFileDialog()
		{
			InitializeComponent();
			_message = "";
			_value = "";
			// The result stays Cancel when the window is closed without pressing OK, for example
			// from the title bar.
			_result = MessageBoxResult.Cancel;
			Width = SystemParameters.PrimaryScreenWidth/5;
			txtValue.Focus();
		}

		public ImageSource Image
		{
			set {iconImage.Source = value;}
		}

		public string Message
		{
			get {return _message;}
			set {_message = value;}
		}

		public string Value
		{
			get {return _value;}
			set {_value = value;}
		}

		public MessageBoxResult Result
		{
			get {return _result;}
		}

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			_result = MessageBoxResult.OK;
			DialogResult = true;
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			_result = MessageBoxResult.Cancel;
			DialogResult = false;
		}

		private void Browse_Click(object sender, RoutedEventArgs e)
		{
			CommonFileDialog dlg = new CommonFileDialog(FileDialogAction.Open);
			dlg.Title = "Select a repository file";
			dlg.Filters.Add(new CommonFileDialog.FileFilter("Repository File (*.sid)", "*.sid"));
			dlg.Filters.Add(new CommonFileDialog.FileFilter("All Files (*.*)", "*.*"));
			dlg.DefaultExtension = "*.sid";
			bool? result = dlg.ShowOpenDialog(this);
			// A cancelled or dismissed picker leaves the typed path untouched.
			if(result != true)
				return;
			txtValue.Text = dlg.FileName;
		}
	}
}
