/*
 * Declares the dialogs a caller uses to choose files and folders; the two file dialogs return a
 * path string, while the folder picker returns a flag and passes the path through an out
 * parameter.
 */
namespace ixrinia.Utilities
{
	/// <summary>
	/// Open, save and folder pickers.
	/// </summary>
	public interface IFileDialogService
	{
		string ShowOpenDialog(string title, FileDialogFilter[] filters, string defaultExtension, string initialDirectory = null);

		string ShowSaveAsDialog(string title, FileDialogFilter[] filters, string defaultExtension, string initialDirectory = null, string initialFileName = null);

		bool ShowBrowseFolderDialog(string title, string initialDirectory, out string folderPath);
	}
}
