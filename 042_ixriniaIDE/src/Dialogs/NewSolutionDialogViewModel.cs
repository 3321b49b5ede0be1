/*
 * Drives the dialog that creates a new solution by copying an existing settings .ini and the
 * shared repository file it points to. The user edits a source file, a name, a location and
 * optional subdirectory and suffix options. The paths of the new .ini and .sid files are derived
 * from these on every read, and each input setter re-announces them. Validation goes through the
 * IDataErrorInfo indexer. The NewSolution command is enabled only while the whole object is valid,
 * asks before overwriting existing targets and then sets DialogResult to true. After that, the
 * view calls CopySolution to write the files.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using ixrinia.Configuration;
using ixrinia.RuntimeClient;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using static ixrinia.Resources.UIStrings;
using ixrinia.Utilities.Platform;
using File = System.IO.File;
using Path = System.IO.Path;

namespace ixrinia.IDE.Dialogs
{
    public class NewSolutionDialogViewModel : ObservableObject, IDataErrorInfo
    {
        /// <summary>
        /// Injected through the constructor; the modal service shows overwrite confirmations and
        /// the file service shows folder and open-file pickers.
        /// </summary>
        IModalDialogService m_ModalDialogService;
        IFileDialogService m_FileDialogService;

        /// <summary>
        /// Null until the user accepts. The setter raises a change only when the value differs, so
        /// repeated acceptance notifies once.
        /// </summary>
        bool? m_DialogResult;
        public bool? DialogResult
        {
            get => m_DialogResult;
            set
            {
                if (value != m_DialogResult)
                {
                    m_DialogResult = value;
                    OnPropertyChanged(nameof(DialogResult));
                }
            }
        }

        public DelegateCommand NewSolution { get; }
        public DelegateCommand BrowseNewSolution { get; }
        public DelegateCommand BrowseOldSolution { get; }

        /// <summary>
        /// The initial name contains '&lt;' and '&gt;', which are invalid file-name characters on
        /// Windows. Validation therefore reports InvalidSolutionName until the user types a real
        /// name.
        /// </summary>
        string m_NewSolutionName = "<Empty>";
        public string NewSolutionName
        {
            get => m_NewSolutionName;
            set
            {
                // The setter has no equality check and always notifies; it also raises both
                // derived file names because they embed this value.
                m_NewSolutionName = value;
                OnPropertyChanged(nameof(NewSolutionName));
                OnPropertyChanged(nameof(NewSolutionFileName));
                OnPropertyChanged(nameof(NewSolutionRepositoryName));
            }
        }

        string m_NewLocationName = DataPathResolver.BasePath;
        public string NewLocationName
        {
            get => m_NewLocationName;
            set
            {
                // This is the parent folder; when CreateSolutionDirectory is set, the solution
                // lands in a subfolder of it.
                m_NewLocationName = value;
                OnPropertyChanged(nameof(NewLocationName));
                OnPropertyChanged(nameof(NewSolutionFileName));
                OnPropertyChanged(nameof(NewSolutionRepositoryName));
            }
        }

        /// <summary>
        /// A relative default, so the existence check and the copy resolve it against the process's
        /// current directory.
        /// </summary>
        string m_OldSolutionFileName = "Default.ini";
        public string OldSolutionFileName
        {
            get => m_OldSolutionFileName;
            set
            {
                m_OldSolutionFileName = value;
                OnPropertyChanged(nameof(OldSolutionFileName));
            }
        }

        public string NewSolutionPath
        {
            get
            {
                // Example: location C:\Sol and name Demo give C:\Sol\Demo; with the suffix option
                // and suffix "@" they give C:\Sol\@Demo; with CreateSolutionDirectory off, the
                // result is C:\Sol.
                if (m_CreateSolutionDirectory)
                {
                    string directoryName = m_AddSolutionDirectorySuffix ?  m_SolutionDirectorySuffix + NewSolutionName : NewSolutionName;
                    return $"{NewLocationName}{Path.DirectorySeparatorChar}{directoryName}";
                }

                return NewLocationName;
            }
            set
            {
                // Setting the path only replaces the parent location, so a picked folder still
                // gets the name subfolder appended when CreateSolutionDirectory is on.
                NewLocationName = value;
            }
        }

        public string NewSolutionFileName
        {
            get
            {
                // Example: C:\Sol\Demo\Demo.ini when a subdirectory is created for solution Demo.
                string newSolutionFileName = $"{NewSolutionName}.ini";
                return $"{NewSolutionPath}{Path.DirectorySeparatorChar}{newSolutionFileName}";
            }
        }

        public string NewSolutionRepositoryName
        {
            get
            {
                // Same folder and base name as the .ini, with .sid; CopySolution copies the old
                // repository here and points the new settings at it.
                string newRepositoryName = $"{NewSolutionName}.sid";
                return $"{NewSolutionPath}{Path.DirectorySeparatorChar}{newRepositoryName}";
            }
        }

        bool m_CreateSolutionDirectory = true;
        public bool CreateSolutionDirectory
        {
            get => m_CreateSolutionDirectory;
            set
            {
                m_CreateSolutionDirectory = value;
                OnPropertyChanged(nameof(CreateSolutionDirectory));
                OnPropertyChanged(nameof(NewSolutionFileName));
                OnPropertyChanged(nameof(NewSolutionRepositoryName));
            }
        }

        bool m_AddSolutionDirectorySuffix;
        public bool AddSolutionDirectorySuffix
        {
            get => m_AddSolutionDirectorySuffix;
            set
            {
                m_AddSolutionDirectorySuffix = value;
                OnPropertyChanged(nameof(AddSolutionDirectorySuffix));
                OnPropertyChanged(nameof(NewSolutionFileName));
                OnPropertyChanged(nameof(NewSolutionRepositoryName));
            }
        }

        string m_SolutionDirectorySuffix = "@";
        public string SolutionDirectorySuffix
        {
            get => m_SolutionDirectorySuffix;
            set
            {
                m_SolutionDirectorySuffix = value;
                OnPropertyChanged(nameof(SolutionDirectorySuffix));
                OnPropertyChanged(nameof(NewSolutionFileName));
                OnPropertyChanged(nameof(NewSolutionRepositoryName));
            }
        }

        public string ValidCharactersWarningMessage => "The '<, >, /' characters are not allowed.";

        /// <summary>
        /// Valid is true only when the full check from this[null] finds no error.
        /// </summary>
        public bool Valid => string.IsNullOrEmpty(this.Error);

        public NewSolutionDialogViewModel(IFileDialogService fileDialogService, IModalDialogService modalDialogService)
        {
            m_ModalDialogService = modalDialogService;
            m_FileDialogService = fileDialogService;

            NewSolution = new DelegateCommand(new Action<object>(
                (param) => 
                {
                    ExecuteCreateNewSolution();
                }), 
                new Func<object, bool>(
                    (param) =>
                    {
                        // The create command is enabled only while every validation rule passes.
                        return Valid;
                    }));

            BrowseNewSolution = new DelegateCommand(new Action<object>(
                (param) =>
                {
                    ExecuteBrowseNewSolution();
                }));

            BrowseOldSolution = new DelegateCommand(new Action<object>(
                (param) =>
                {
                    ExecuteBrowseOldSolution();
                }));
        }

        /// <summary>
        /// Called by the view when combined with end of view validation and the clicking NewSolution. Exceptions will be caught and 
        /// alerted to the user by the exception handling framework.
        /// </summary>
        public void CopySolution()
        {
            // This guards against a call while invalid and surfaces the first failing rule's
            // message as the exception text.
            if (! Valid)
                throw new Exception(Error);

            // The old settings are loaded only to read the path of the shared repository file that
            // must be copied along.
            IniSettings newSolutionSettings = new IniSettings(new SolutionUserSettings(), new WindowsUserContext());
            newSolutionSettings.Load(OldSolutionFileName);

            if (CreateSolutionDirectory)
            {
                // CreateDirectory also creates missing parents and succeeds if the folder already
                // exists.
                Directory.CreateDirectory(NewSolutionPath);
            }

            // The overwrite flag equals the target's existence, so an existing file is replaced.
            // The user already confirmed this in ExecuteCreateNewSolution.
            File.Copy(OldSolutionFileName, NewSolutionFileName, overwrite: File.Exists(NewSolutionFileName));
            File.Copy(newSolutionSettings.General.RepositoryShared, NewSolutionRepositoryName, overwrite: File.Exists(NewSolutionRepositoryName));

            // In the new solution, point these setting to the new location.

            var newSettings = new IniSettings(new SolutionUserSettings(), new WindowsUserContext());
            // This must run after the copy: the freshly copied .ini is reloaded so that only the
            // new solution's repository setting is redirected.
            newSettings.Load(NewSolutionFileName);
            newSettings.General.StoredRepositoryShared = NewSolutionRepositoryName;
            newSettings.General.Save();
        }

        /// <summary>
        /// Synchronous validation of entire object.
        /// </summary>
        public virtual string Error => this[null];

        /// <summary>
        /// Synchronous property validation.
        /// </summary>
        /// <returns>null if the property is valid, otherwise a string representing the error message.</returns>
        [SuppressMessage("Microsoft.MicrosoftCodeAnalysisCorrectness", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Warning is generated but why??.")]
        public virtual string this[string propertyName]
        {
            get
            {
                // A null or empty property name runs every rule in order (source file, name,
                // location, suffix) and returns the first failure. A specific name runs only its
                // own rule.
                if (string.IsNullOrEmpty(propertyName) || nameof(OldSolutionFileName) == propertyName)
                {
                    if (!File.Exists(m_OldSolutionFileName)) return TheFileDoesNotExist;
                }

                if (string.IsNullOrEmpty(propertyName) || nameof(NewSolutionName) == propertyName)
                {
                    int index = m_NewSolutionName.IndexOfAny(Path.GetInvalidFileNameChars());
                    // Example: "  Demo" fails here as InvalidSolutionName because of the leading
                    // space. An empty string passes this line and fails the next with
                    // SpecifySolutionName.
                    if (index >= 0 || m_NewSolutionName.StartsWith(" ", StringComparison.Ordinal)) return InvalidSolutionName;
                    if (string.IsNullOrWhiteSpace(m_NewSolutionName)) return SpecifySolutionName;
                }

                if (string.IsNullOrEmpty(propertyName) || nameof(NewLocationName) == propertyName)
                {
                    // Only the parent location must exist; the solution subfolder is created later
                    // by CopySolution.
                    if (!Directory.Exists(m_NewLocationName)) return DirectoryDoesNotExist;
                }

                if (string.IsNullOrEmpty(propertyName) || nameof(SolutionDirectorySuffix) == propertyName)
                {
                    // The suffix is checked only while the suffix option is on, so invalid
                    // characters in an unused suffix are ignored.
                    if (m_AddSolutionDirectorySuffix && m_SolutionDirectorySuffix.LastIndexOfAny(Path.GetInvalidPathChars()) >= 0) return InvalidPathCharacters;
                }

                return null;
            }
        }


        void ExecuteCreateNewSolution()
        {
            // Each flag stays true unless the user declines its prompt. The repository prompt
            // appears only if the .ini prompt was accepted or not needed.
            bool shouldCreate = true;
            bool shouldCreate2 = true;

            if (File.Exists(NewSolutionFileName))
            {
                var result = m_ModalDialogService.ShowDialog(new ConfirmationDialogViewModel(
                        Warning,
                        "The solution file \"" + NewSolutionFileName + "\" already exists",
                        OverwriteFile,
                        Cancel,
                        false,
                        ResourceHelper.LoadImage("lookWarningIcon", "lookDefaultImage")));
                // Comparing with true treats a null result, such as a dialog closed without
                // choosing, as declining.
                shouldCreate = result == true;
            }

            if (shouldCreate && File.Exists(NewSolutionRepositoryName))
            {
                var result = m_ModalDialogService.ShowDialog(new ConfirmationDialogViewModel(
                        Warning,
                        "The solution file \"" + NewSolutionRepositoryName + "\" already exists",
                        OverwriteFile,
                        Cancel,
                        false,
                        ResourceHelper.LoadImage("lookWarningIcon", "lookDefaultImage")));
                shouldCreate2 = result == true;
            }

            if (shouldCreate && shouldCreate2)
            {
                // DialogResult is set only when no existing file was declined; otherwise the
                // dialog stays open with its values unchanged.
                DialogResult = true;
            }
        }

        void ExecuteBrowseNewSolution()
        {
            // A null start folder is passed when the current location does not exist, instead of a
            // path that cannot be opened.
            string initialLocation = Directory.Exists(NewLocationName) ? NewLocationName : null;

            if (m_FileDialogService.ShowBrowseFolderDialog(BrowseNewSolutionFolder, initialLocation, out string folder))
            {
                NewSolutionPath = folder;
            }
        }

        void ExecuteBrowseOldSolution()
        {
            string newFileName = m_FileDialogService.ShowOpenDialog(
                SelectSettingsFile,
                new[] 
                {
                    new FileDialogFilter("Settings Files (*.ini)", "*.ini"),
                    new FileDialogFilter("All Files (*.*)", "*.*")
                },
                "*.ini",
                NewLocationName);

            // An empty or whitespace result from the picker leaves the previous source file in
            // place.
            if (string.IsNullOrWhiteSpace(newFileName)) return;

            OldSolutionFileName = newFileName;
        }
    }
}
