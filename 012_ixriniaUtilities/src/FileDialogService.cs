namespace ixrinia.Utilities
{
    using System.IO;
    using System.Windows;
    using System.Windows.Forms;
    using ixrinia.Utilities.UI;

    /// <summary>
    /// Wrapper for opening file dialogs.
    /// </summary>
    public class FileDialogService : IFileDialogService
    {
        #region Fields

        private Window m_OwnerWindow;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Owner window for opened dialogs. Set to <see cref="System.Windows.Application.MainWindow"/> by default.
        /// </summary>
        public Window OwnerWindow
        {
            // This is resolved on every get, so without an assigned owner the current main window
            // is used. That needs a running WPF Application.
            get => m_OwnerWindow ?? System.Windows.Application.Current.MainWindow;
            set => m_OwnerWindow = value;
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Shows an open file dialog window.
        /// </summary>
        /// <param name="title">Title of the dialog.</param>
        /// <param name="filters">Displayable filters to show.</param>
        /// <param name="defaultExtension">The default extension to use if one isn't supplied.</param>
        /// <param name="initialDirectory">The initial directory to show to the user.</param>
        /// <returns>Full file path of opened file. Null if user didn't select any file.</returns>
        public string ShowOpenDialog(string title,
                                     FileDialogFilter[] filters,
                                     string defaultExtension,
                                     string initialDirectory = null)
        {
            CommonFileDialog ofd = new(FileDialogAction.Open)
            {
                Title = title,
                DefaultExtension = defaultExtension,
                InitialDirectory = initialDirectory
            };

            // filters must not be null. An empty array adds no filters.
            foreach (var filter in filters)
            {
                ofd.Filters.Add(new CommonFileDialog.FileFilter(filter.Display, filter.Extension));
            }

            // Null means the user cancelled; otherwise the chosen full path is returned.
            return !ofd.ShowOpenDialog(OwnerWindow) ? null : ofd.FileName;
        }

        /// <summary>
        /// Shows a save file dialog window.
        /// </summary>
        /// <param name="title">Title of the dialog.</param>
        /// <param name="filters">Displayable filters to show.</param>
        /// <param name="defaultExtension">The default extension to use if one isn't supplied.</param>
        /// <param name="initialDirectory">The directory to show to the user when opening the dialog.</param>
        /// <param name="initialFileName">The file name to show to the user when opening the dialog.</param>
        /// <returns>Full file path of saved file. Null if user didn't select any file.</returns>
        public string ShowSaveAsDialog(string title,
                                       FileDialogFilter[] filters,
                                       string defaultExtension,
                                       string initialDirectory = null,
                                       string initialFileName = null)
        {
            CommonFileDialog saveFileDialog = new(FileDialogAction.Save)
            {
                Title = title
            };

            // Unlike the open dialog, an initial directory that doesn't exist is ignored instead
            // of being passed on.
            if (initialDirectory is not null && Directory.Exists(initialDirectory))
            {
                saveFileDialog.InitialDirectory = initialDirectory;
            }

            if (initialFileName is not null)
            {
                saveFileDialog.FileName = initialFileName;
            }

            foreach (var filter in filters)
            {
                saveFileDialog.Filters.Add(new CommonFileDialog.FileFilter(filter.Display, filter.Extension));
            }

            saveFileDialog.DefaultExtension = defaultExtension;

            return !saveFileDialog.ShowSaveAsDialog(OwnerWindow) ? null : saveFileDialog.FileName;
        }

        /// <summary>
        /// Shows a common folder browser dialog window.
        /// </summary>
        /// <param name="title">The <see cref="FolderBrowserDialog.Description"/>.</param>
        /// <param name="initialDirectory">The directory to show to the user when opening the dialog.</param>
        /// <param name="folderPath">The folder path chosen to save information.</param>
        /// <returns>If <c>true</c>, <paramref name="folderPath"/> is set and a selection was made; otherwise <c>false</c>.</returns>
        public bool ShowBrowseFolderDialog(string title,
                                           string initialDirectory,
                                           out string folderPath)
        {
            // folderPath is null on every false return.
            folderPath = null;
            var dialog = new FolderBrowserDialog
            {
                Description = title
            };

            // Directory.Exists is false for null or empty, so those leave the dialog's own start
            // folder.
            if (Directory.Exists(initialDirectory))
            {
                dialog.SelectedPath = initialDirectory;
            }

            // This dialog is shown without an owner, so OwnerWindow is not used here.
            var result = dialog.ShowDialog();

            if (DialogResult.OK != result) return false;

            folderPath = dialog.SelectedPath;
            return true;
        }

        #endregion Methods
    }
}
