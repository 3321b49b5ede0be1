/*
 * Drives a dialog that imports a repository from a chosen folder. The user picks a folder and
 * confirms a warning, then a BackgroundWorker runs RepositoryImporter.ImportAll off the UI thread.
 * Progress comes back through StatusCallback: it either reports a percentage and status text
 * through the worker, or appends an imported topic to ImportedItems via the dispatcher. IsStarted
 * and IsComplete together define IsImporting, which gates both commands, and their setters raise
 * the notifications and command requery that keep the view in step. ModalDialogService must be
 * assigned before the import command runs, because DoImport shows its confirmation through it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Threading;

using ixrinia.ApplicationContext;
using ixrinia.Repository;
using ixrinia.RuntimeClient;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

using DialogResult = System.Nullable<bool>;

using CommandManager = System.Windows.Input.CommandManager;

namespace ixrinia.IDE
{
    public class RepositoryImportDialogViewModel : ViewModelBase
    {
        // Constructor
        public RepositoryImportDialogViewModel(SidRepository repository, ixrinia.Utilities.IUserSettings userSettings)
            : this(repository, new RepositoryExportImportUserSettings(userSettings, repository))
        {
        }

        public RepositoryImportDialogViewModel(SidRepository repository, RepositoryExportImportUserSettings userSettings)
        {
            m_Repository = repository;
            m_UserSettings = userSettings;

            // Both commands take their enabled state from properties that depend on IsImporting
            // and ImportPath, so those setters call InvalidateRequerySuggested to make WPF
            // re-evaluate them.
            BrowseCommand = new DelegateCommand(
               new Action<object>((p) => DoBrowse()),
               new Func<object, bool>((p) => CanBrowse));

            ImportCommand = new DelegateCommand(
               new Action<object>((p) => DoImport()),
               new Func<object, bool>((p) => CanImport));

            // The starting folder comes from the saved settings; DoImport writes the chosen folder
            // back only once the user confirms.
            ImportPath = userSettings.DefaultPath;
            ImportedItems = new ObservableCollection<string>();
        }

        // Properties
        public DelegateCommand BrowseCommand { get; private set; }
        public DelegateCommand ImportCommand { get; private set; }

        public string ImportPath
        {
            get { return m_ImportPath; }
            // Changing the path requeries the commands because CanImport checks whether the new
            // path is an existing directory.
            set { if (value != m_ImportPath) { m_ImportPath = value; OnPropertyChanged("ImportPath"); CommandManager.InvalidateRequerySuggested(); } }
        }

        public bool IsStarted
        {
            get { return m_IsStarted; }
            // IsImporting is derived from both flags, so each flag's setter also raises a change
            // for IsImporting.
            set { if (value != m_IsStarted) { m_IsStarted = value; OnPropertyChanged("IsStarted"); OnPropertyChanged("IsImporting"); CommandManager.InvalidateRequerySuggested(); } }
        }

        public bool IsComplete
        {
            get { return m_IsComplete; }
            set { if (value != m_IsComplete) { m_IsComplete = value; OnPropertyChanged("IsComplete"); OnPropertyChanged("IsImporting"); } }
        }

        /// <summary>
        /// True only between a confirmed start and the end of the work. For example, started=true
        /// and complete=false gives true; once the worker sets complete, it drops back to false and
        /// the commands re-enable.
        /// </summary>
        public bool IsImporting { get { return m_IsStarted && !m_IsComplete; } }

        public int PercentComplete
        {
            get { return m_PercentComplete; }
            set { if (value != m_PercentComplete) { m_PercentComplete = value; OnPropertyChanged("PercentComplete"); } }
        }

        public string StatusMessage
        {
            get { return m_StatusMessage; }
            set { if (value != m_StatusMessage) { m_StatusMessage = value; OnPropertyChanged("StatusMessage"); } }
        }

        public DialogResult DialogResult
        {
            get { return m_DialogResult; }
            set { if (value != m_DialogResult) { m_DialogResult = value; OnPropertyChanged("DialogResult"); } }
        }

        public ObservableCollection<string> ImportedItems { get; }

        public IModalDialogService ModalDialogService { get; set; }

        // Methods
        private void DoBrowse()
        {
            // Seeds the folder browser with the current path and overwrites ImportPath only when
            // the user presses OK.
            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            folderDialog.Description = Resources.UIStrings.ImportSelectFolder;
            folderDialog.SelectedPath = ImportPath;
            folderDialog.ShowNewFolderButton = true;
            System.Windows.Forms.DialogResult result = folderDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                ImportPath = folderDialog.SelectedPath;
            }
        }
        private bool CanBrowse { get { return !IsImporting; } }

        private void DoImport()
        {
            ConfirmationDialogViewModel confirm = new ConfirmationDialogViewModel(
                Resources.UIStrings.ImportRepository, 
                Resources.UIStrings.ImportWarning, 
                Resources.UIStrings.Import, 
                Resources.UIStrings.Cancel, false, 
                ResourceHelper.LoadImage("lookWarningIcon", "lookDefaultImage"));

            // Only an explicit true starts the import; a null result (dialog closed without
            // choosing) or false cancels it.
            DialogResult result = ModalDialogService.ShowDialog<ConfirmationDialogViewModel>(confirm);
            if (result != true)
            { 
                return;
            }

            // The path is stored as the default only after confirmation, so a cancelled prompt
            // leaves the setting unchanged.
            m_UserSettings.DefaultPath = ImportPath;
            IsStarted = true;

            // A fresh importer and worker are created for each import; the handlers below reach
            // both through these fields.
            m_Importer = new RepositoryImporter(m_Repository, ImportPath);
            m_Worker = new BackgroundWorker();
            m_Worker.WorkerReportsProgress = true;
            m_Worker.WorkerSupportsCancellation = true;
            m_Worker.DoWork += OnWorkerDoWork;
            m_Worker.ProgressChanged += OnWorkerProgressChanged;
            m_Worker.RunWorkerCompleted += OnWorkerCompleted;
            // The current service provider is passed as the worker argument so that OnWorkerDoWork
            // can make it active on the background thread for the length of the import.
            m_Worker.RunWorkerAsync(ixrinia.Utilities.ServiceProvider.Current);
        }
        private bool CanImport
        {
            get
            {
                // Import is disabled while running, when the path is empty, and when the path is
                // not an existing directory; any exception from Directory.Exists on a malformed
                // path counts as not existing.
                if (IsImporting)
                    return false;
                if (String.IsNullOrEmpty(ImportPath))
                    return false;

                try { return Directory.Exists(ImportPath); }
                catch { return false; }
            }
        }

        private void OnWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // Makes the service provider handed over by DoImport active on this background thread;
            // the using block ends that scope whether the import succeeds or throws.
            using (new ixrinia.Utilities.ScopeActiveServiceProvider(e.Argument as System.IServiceProvider))
            {
                try
                {
                    m_Importer.ImportAll(StatusCallback);
                    // On success the bar is forced to 100 with the completion text, then
                    // IsComplete ends the importing state.
                    m_Worker.ReportProgress(100, Resources.UIStrings.ImportComplete);
                    IsComplete = true;
                }
                catch (Exception e1)
                {
                    // The error box has to be shown on the UI thread, so the failure handling runs
                    // through the dispatcher. ReportProgress keeps the current percentage and only
                    // swaps the status text for the failure message.
                    System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        string importFailed = Resources.UIStrings.ImportFailed;

                        string message = importFailed + "\n\n" + e1.Message;
                        System.Windows.MessageBox.Show(message, Resources.UIStrings.ImportRepository, MessageBoxButton.OK, MessageBoxImage.Error);

                        m_Worker.ReportProgress(this.PercentComplete, importFailed);
                        IsComplete = true;
                    })
                    );
                }
            }
        }

        /// <summary>
        /// BackgroundWorker raises this on the side that started it, so the bound properties are
        /// set from the UI side. UserState is always the string passed to ReportProgress in this
        /// class.
        /// </summary>
        private void OnWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            PercentComplete = e.ProgressPercentage;
            StatusMessage = (string)e.UserState;   
        }

        /// <summary>
        /// Runs after both success and failure; if no topics were reported, one placeholder line is
        /// added so the list is not left empty.
        /// </summary>
        private void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if(this.ImportedItems.Count == 0)
            {
                this.ImportedItems.Add(Resources.UIStrings.ImportedNothing);
            }
        }

        /// <summary>
        /// The importer calls this for each step. A progress of zero or more is a percentage, with
        /// topic inserted into the status format string; a negative progress means topic names an
        /// imported item. For example, (40, name) reports 40 percent, while (-1, name) appends name
        /// to ImportedItems.
        /// </summary>
        private void StatusCallback(int progress, string topic)
        {
            if (progress >= 0)
            {
                string message = string.Format(Resources.UIStrings.ImportingRepository, topic);
                m_Worker.ReportProgress(progress, message);
            }
            else
            {
                // This adds to the bound collection on the UI thread through the dispatcher, not
                // through ReportProgress.
                System.Windows.Application.Current.Dispatcher.Invoke((Action)(() => ImportedItems.Add(topic)));
            }

            // Blocks the worker thread for 20 ms after every callback, so each reported step adds
            // that delay to the import.
            Thread.Sleep(20);
        }

        // Data Members
        private readonly SidRepository m_Repository;
        private readonly RepositoryExportImportUserSettings m_UserSettings;
        private string m_ImportPath;
        private bool m_IsStarted;
        private bool m_IsComplete;
        private DialogResult m_DialogResult;
        private int m_PercentComplete;
        private string m_StatusMessage;

        /// <summary>
        /// Created in DoImport and read by the worker handlers and StatusCallback; null until the
        /// first confirmed import.
        /// </summary>
        private BackgroundWorker m_Worker;
        private RepositoryImporter m_Importer;

    }
}
