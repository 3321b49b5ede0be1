/*
 * Backs a dialog that edits a desktop shortcut's text, icon file and command line. The constructor
 * copies the shortcut's values into editable properties, so typing changes only this view model.
 * The shortcut itself is written only when DialogResult becomes true, which the OK command does
 * once validation passes. Validation fills the shared Errors dictionary and raises
 * ValidationOccurred. The browse command lets the user replace the icon path through the injected
 * file dialog service.
 */
using System.Collections.Generic;
using System.Windows;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE
{
    public class DesktopShortcutDialogViewModel : ObservableObject, IDataValidator
    {
        /// <summary>
        /// Keyed by property name; cleared and refilled on every Validate call, so it only holds
        /// the errors of the latest check.
        /// </summary>
        IDictionary<string, string> m_Errors = new Dictionary<string, string>();

        DesktopShortcut m_Shortcut;
        string m_Text;
        string m_IconFile;
        string m_CommandLine;
        IFileDialogService m_FileDialogService;
        bool? m_DialogResult;

        public bool? DialogResult
        {
            get { return m_DialogResult; }
            set
            {
                if (value != m_DialogResult)
                {
                    // Only a change to true copies the edited fields back to the shortcut; false
                    // or null closes without touching it, so a cancelled dialog leaves the
                    // original values intact.
                    if (value == true)
                    {
                        m_Shortcut.Text = Text;
                        m_Shortcut.IconFile = IconFile;
                        m_Shortcut.CommandLine = CommandLine;
                    }
                    m_DialogResult = value;
                    OnPropertyChanged("DialogResult");
                }
            }
        }

        public DelegateCommand BrowseForIconCommand { get; }

        public DelegateCommand OkCommand { get; }

        public IDictionary<string, string> Errors => m_Errors;

        public DesktopShortcutDialogViewModel(DesktopShortcut shortcut, IFileDialogService fileDialogService)
        {
            m_Shortcut = shortcut;
            m_FileDialogService = fileDialogService;
            Text = shortcut.Text;
            IconFile = shortcut.IconFile;
            CommandLine = shortcut.CommandLine;

            BrowseForIconCommand = new DelegateCommand(DoBrowseForIcon);

            OkCommand = new DelegateCommand(
                delegate (object p)
                {
                    DialogResult = true;
                },
                delegate (object p)
                {
                    // The can-execute check runs Validate each time it is queried, so asking
                    // whether OK is enabled also refreshes Errors and raises ValidationOccurred.
                    return IsValid;
                });
        }

        public string Text
        {
            get { return m_Text; }
            set
            {
                if (value != m_Text)
                {
                    m_Text = value;
                    OnPropertyChanged(nameof(Text));
                }
            }
        }

        public string IconFile
        {
            get { return m_IconFile; }
            set
            {
                if (value != m_IconFile)
                {
                    m_IconFile = value;
                    OnPropertyChanged(nameof(IconFile));
                }
            }
        }

        public string CommandLine
        {
            get { return m_CommandLine; }
            set
            {
                if (value != m_CommandLine)
                {
                    m_CommandLine = value;
                    OnPropertyChanged(nameof(CommandLine));
                }
            }
        }

        public bool IsValid => Validate();

        void DoBrowseForIcon()
        {
            // A relative icon path is resolved here so that its folder can serve as the dialog's
            // starting location.
            string path = DataPathResolver.RelativeToAbsolute(IconFile);
            string baseFolder = System.IO.Path.GetDirectoryName(path);
            const string defaultExtension = "*.ico";
            FileDialogFilter[] filters = {
                    new FileDialogFilter(UIStrings.IconFilesFilter, "*.ico"),
                    new FileDialogFilter(UIStrings.AllFilesFilter, "*.*")
                };
            var fileName = m_FileDialogService.ShowOpenDialog(UIStrings.ShortcutIcon, filters, defaultExtension, baseFolder);
            // A null or empty result, as when the user cancels, keeps the current icon path.
            if (!string.IsNullOrEmpty(fileName))
            {
                IconFile = fileName;
            }
        }

        public event System.EventHandler<ValidationArgs> ValidationOccurred;
        /// <summary>
        /// IconFile is not checked; only Text and CommandLine must be non-empty. For example, Text
        /// "Editor" with an empty CommandLine gives one entry under "CommandLine" and returns
        /// false.
        /// </summary>
        public bool Validate()
        {
            Errors.Clear();

            if (string.IsNullOrEmpty(Text))
            {
                Errors["Text"] = UIStrings.ShortcutTextIsMandatory;
            }
            if (string.IsNullOrEmpty(CommandLine))
            {
                Errors["CommandLine"] = UIStrings.CommandLineIsMandatory;
            }

            // Signal that validations just took place
            ValidationOccurred?.Invoke(this, new ValidationArgs(Errors));

            return (Errors.Count == 0);
        }
    }
}
