/*
 * Editor for a file path property that opens an open-file dialog and stores the chosen file as a
 * path relative to the data location.
 */
using System;
using System.IO;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using Microsoft.Win32;

namespace ixrinia.Designer
{
	public class FileNamePropertyEditor : PropertyEditor
	{
		public FileNamePropertyEditor(PropertyItem item) : base(item)
		{
		}

		public override System.Windows.Controls.Control GetEditor()
		{
			return new FileNamePropertyEditorControl() { DataContext = this };
		}

		public virtual void ShowFileDialog(System.Windows.Window owner)
		{
			CommonFileDialog fileDialog = new CommonFileDialog(FileDialogAction.Open);
			fileDialog.Filters.Add(new CommonFileDialog.FileFilter(UIStrings.AllFilesFilter, "*.*"));
			
			fileDialog.Title = UIStrings.SelectFileTitle;
			fileDialog.DefaultExtension = "*.*";

			string file = (string)this.Value;
			if (!string.IsNullOrEmpty(file))
			{
				try
				{
					// The stored value may be relative, so it is resolved to an absolute path to
					// preset the folder and name; if that fails, the raw value is used as the file
					// name. An empty value opens the dialog with nothing preset.
					string absFile = DataPathResolver.RelativeToAbsolute(file);
					fileDialog.InitialDirectory = Path.GetDirectoryName(absFile);
					fileDialog.FileName = Path.GetFileName(absFile);
				}
				catch (Exception)
				{
					 fileDialog.FileName = file;
				}
			}
			
			// Cancelling leaves the value unchanged.
			if (!fileDialog.ShowOpenDialog(owner))
				return;

			this.Value = DataPathResolver.AbsoluteToRelative(fileDialog.FileName);
		}
	}
}
