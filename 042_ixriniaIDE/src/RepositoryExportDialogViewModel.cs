using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using ixrinia.RuntimeClient;
using ixrinia.ApplicationContext;
using ixrinia.Repository;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace ixrinia.IDE
{
    /// <summary>
    /// ViewModel for the repository export dialog, RepositoryExportDialog.xaml
    /// </summary>
    public class RepositoryExportDialogViewModel : ViewModelBase
    {
        private readonly SidRepository m_Repository;
        private readonly RepositoryExportImportUserSettings m_UserSettings;
        private string m_ExportPath;
        private bool m_IsStarted;
        private bool m_IsComplete;
        private bool? m_DialogResult;
        private int m_PercentComplete;
        private string m_StatusMessage;
        private BackgroundWorker m_Worker;
        private RepositoryExporter m_Exporter;

        /// <summary>
        /// Constructor using the user settings store
        /// </summary>
        public RepositoryExportDialogViewModel(SidRepository repository, IUserSettings userSettings)
            : this(repository, new RepositoryExportImportUserSettings(userSettings, repository))
        {
        }

        /// <summary>
        /// Constructor using export/import user settings
        /// </summary>
        public RepositoryExportDialogViewModel(SidRepository repository, RepositoryExportImportUserSettings userSettings)
        {
            m_Repository = repository;
            m_UserSettings = userSettings;
            // Both commands are enabled only before an export starts; CanExport also needs a path.
            BrowseCommand = new DelegateCommand(p => DoBrowse(), p => CanBrowse);
            ExportCommand = new DelegateCommand(p => DoExport(), p => CanExport);

            // Starts from the saved or derived default path.
            ExportPath = DefaultPath;
        }

        /// <summary>
        /// Browse command, bind to button
        /// </summary>
        public DelegateCommand BrowseCommand { get; private set; }

        /// <summary>
        /// Export command, bind to button
        /// </summary>
        public DelegateCommand ExportCommand { get; private set; }

        /// <summary>
        /// The default export/import path
        /// </summary>
        public string DefaultPath
        {
            get { return m_UserSettings.DefaultPath; }
            set { m_UserSettings.DefaultPath = value; }
        }

        /// <summary>
        /// The export path, bind to textbox
        /// </summary>
        public string ExportPath
        {
            get { return m_ExportPath; }
            set
            {
                if (value != m_ExportPath)
                {
                    m_ExportPath = value;
                    OnPropertyChanged("ExportPath");
                    // Makes WPF requery CanExport, which depends on the path.
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        /// <summary>
        /// IsStarted flag, true while exporting
        /// </summary>
        public bool IsStarted
        {
            get { return m_IsStarted; }
            set
            {
                if(value != m_IsStarted)
                {
                    m_IsStarted = value;
                    OnPropertyChanged("IsStarted");
                    // Since we are computed on IsStarted and IsComplete, we need to notify both ways to avoid errors
                    OnPropertyChanged("IsExporting");
                    // Re-evaluates CanBrowse and CanExport, both disabled once started.
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        /// <summary>
        /// IsComplete flag, true when export is complete
        /// </summary>
        public bool IsComplete
        {
            get { return m_IsComplete; }
            set
            {
                if(value != m_IsComplete)
                {
                    m_IsComplete = value;
                    OnPropertyChanged("IsComplete");
                    OnPropertyChanged("IsExporting");
                }
            }
        }

        /// <summary>
        /// A calculated value, IsStarted && !IsComplete
        /// </summary>
        public bool IsExporting
        {
            // True between start and completion; the progress view keys off this.
            get { return m_IsStarted && !m_IsComplete; }
        }

        /// <summary>
        /// The export's percent complete, bind to a progress bar if desired
        /// </summary>
        public int PercentComplete
        {
            get { return m_PercentComplete; }
            set
            {
                if(value != m_PercentComplete)
                {
                    m_PercentComplete = value;
                    OnPropertyChanged("PercentComplete");
                }
            }
        }

        /// <summary>
        /// The export's status message
        /// </summary>
        public string StatusMessage
        {
            get { return m_StatusMessage; }
            set
            {
                if(value != m_StatusMessage)
                {
                    m_StatusMessage = value;
                    OnPropertyChanged("StatusMessage");
                }
            }
        }

        /// <summary>
        /// Dialog result, used to programmatically close the dialog
        /// </summary>
        public bool? DialogResult
        {
            get { return m_DialogResult; }
            set
            {
                if (value != m_DialogResult)
                {
                    m_DialogResult = value;
                    OnPropertyChanged("DialogResult");
                }
            }
        }

        /// <summary>
        /// Service used to show a modal confirmation dialog
        /// </summary>
        public IModalDialogService ModalDialogService { get; set; }

        /// <summary>
        /// The browse command
        /// </summary>
        private void DoBrowse()
        {
            var dlg = new FolderBrowserDialog
                          {
                              Description = UIStrings.ExportSelectFolder, 
                              SelectedPath = ExportPath, 
                              ShowNewFolderButton = true
                          };

            var result = dlg.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
                ExportPath = dlg.SelectedPath;
        }

        /// <summary>
        /// Can Browse condition, false when exporting begins
        /// </summary>
        private bool CanBrowse
        {
            get { return !IsStarted; }
        }

        /// <summary>
        /// The export command
        /// </summary>
        private void DoExport()
        {
            // A missing folder needs confirmation; declining stops the export and leaves nothing
            // started.
            if (!System.IO.Directory.Exists(ExportPath))
            {
                var dlg = new ConfirmationDialogViewModel(
                    UIStrings.ExportRepository,
                    string.Format(UIStrings.CreateExportPath, ExportPath),
                    UIStrings.Create,
                    false);

                if (ModalDialogService.ShowDialog(dlg) == false)
                    return;
            }

            // Save off the export path for the next time
            DefaultPath = ExportPath;
            // Set the started flag, this forces the ProgressViewer to show
            IsStarted = true;
            // Setup the export
            m_Exporter = new RepositoryExporter(m_Repository, ExportPath);
            m_Worker = new BackgroundWorker
                           {
                               WorkerReportsProgress = true, 
                               WorkerSupportsCancellation = true
                           };
            m_Worker.DoWork += OnWorkerDoWork;
            m_Worker.ProgressChanged += OnWorkerProgressChanged;
            m_Worker.RunWorkerCompleted += OnWorkerCompleted;
            // The current service provider is passed in because the worker thread needs it for
            // objects deserialized during export.
            m_Worker.RunWorkerAsync(ServiceProvider.Current);
        }
        

        /// <summary>
        /// Export command can execute condition, false while exporting or without a path, true otherwise
        /// </summary>
        private bool CanExport
        {
            get
            {
                if (IsStarted)
                    return false;

                if (string.IsNullOrEmpty(ExportPath))
                    return false;

                try
                {
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Background worker DoWork event, do the export here
        /// </summary>
        private void OnWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            //create a local service provider to be used by model-objects (e.g. IList<GUID> GetInstanceGUIDs())
            //that are deserialized while exporting
            using (new ScopeActiveServiceProvider(e.Argument as IServiceProvider))
            {
                try
                {
                    m_Exporter.ExportAll(StatusCallback);
                    // Reports 100 after ExportAll returns, so the bar always ends full on success.
                    m_Worker.ReportProgress(100, UIStrings.ExportComplete);
                    // Set from the worker thread; the notification it raises is not marshalled
                    // here.
                    IsComplete = true;
                }
                catch (Exception ex)
                {
                    // The message box is shown on the UI thread; the worker waits until it is
                    // dismissed.
                    Application.Current.Dispatcher.Invoke(
                        new Action(() =>
                                       {
                                           var msg = UIStrings.ExportFailed;
                                           var msg2 = msg + "\n\n" + ex.Message;
                                           MessageBox.Show(msg2, UIStrings.ExportRepository, MessageBoxButton.OK, MessageBoxImage.Error);
                                           // Keeps the last percentage so the bar shows where the
                                           // export stopped.
                                           m_Worker.ReportProgress(PercentComplete, msg);
                                           IsComplete = true;
                                       }));

                }
            }
        }

        /// <summary>
        /// Background worker progress changed event, update ProgressViewer status here
        /// </summary>
        private void OnWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            PercentComplete = e.ProgressPercentage;
            // Every ReportProgress call passes a string as UserState.
            StatusMessage = (string) e.UserState;
        }

        /// <summary>
        /// Background worker work completed event
        /// </summary>
        private void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Exporter status callback, push status through to background worker
        /// </summary>
        private void StatusCallback(int progress, string topic)
        {
            var msg = String.Format(UIStrings.ExportingRepository, topic);
            m_Worker.ReportProgress(progress, msg);
            // Briefly slows the worker after each report, so the UI can keep up with progress
            // updates.
            Thread.Sleep(20);
        }

    }
}
