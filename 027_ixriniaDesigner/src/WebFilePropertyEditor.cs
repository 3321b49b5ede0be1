using System.IO;
using System.Windows;

using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.Designer
{
	/// <summary />
	public class WebFilePropertyEditor : FileNamePropertyEditor
	{
		/// <summary />
		public WebFilePropertyEditor(PropertyItem item) : base(item)
		{ }

		/// <summary />
		public override void ShowFileDialog(Window owner)
		{
			// The HTML filter is added first so that it is the one selected when the dialog opens.
			var dlg = new CommonFileDialog(FileDialogAction.Open);

			var htmlFileFilter = "*.htm;*.html;*.xhtml";
			dlg.Filters.Add(new CommonFileDialog.FileFilter("HTML Files", htmlFileFilter));
			dlg.Filters.Add(new CommonFileDialog.FileFilter("All Files (*.*)", "*.*"));

			dlg.Title = "Select a web file";
			dlg.DefaultExtension = htmlFileFilter;

			var initialFileNameValue = (string)Value;
			if (!string.IsNullOrEmpty(initialFileNameValue))
			{
				try
				{
					// The stored value is relative to the data path, so it is made absolute before
					// the dialog splits it into folder and file name.
					var absFileName = DataPathResolver.RelativeToAbsolute(initialFileNameValue);
					dlg.InitialDirectory = Path.GetDirectoryName(absFileName);
					dlg.FileName = Path.GetFileName(absFileName);
				}
				catch
				{
					// If the path is a non-local relative path then we will fail miserably.
					// Just set the FileName property and let the dialog sort it out.
					dlg.FileName = initialFileNameValue;
				}
			}

			if (!dlg.ShowOpenDialog(owner))
			{
				return;
			}

			// The chosen file is stored relative to the data path again, matching the form that
			// was read above.
			var filePath = DataPathResolver.AbsoluteToRelative(dlg.FileName);
			Value = filePath;
		}
	}
}
