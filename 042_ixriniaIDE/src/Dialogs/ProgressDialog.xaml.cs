using System;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Windows;

namespace ixrinia.IDE.Dialogs
{
    /// <summary>
    /// Runs a job on a worker thread while a modal dialog shows its progress: the dialog text, a
    /// progress bar that follows the worker's ReportProgress (a string user state is shown under
    /// it) and, when cancelling is enabled, a Cancel button that asks the worker to stop.
    /// RunWorkerThread returns when the job has ended; an exception thrown by the job is thrown
    /// again there.
    /// </summary>
    public partial class ProgressDialog : Window
    {
        private BackgroundWorker m_Worker;
        private Exception m_Error;

        public ProgressDialog()
        {
            InitializeComponent();
            IsCancellingEnabled = false;
        }

        public string DialogText
        {
            get { return dialogText.Text; }
            set
            {
                dialogText.Text = value;
                Title = value;
            }
        }

        public bool IsCancellingEnabled
        {
            get { return cancelButton.Visibility == Visibility.Visible; }
            set { cancelButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool ShowProgressBar
        {
            get { return progressBar.Visibility == Visibility.Visible; }
            set { progressBar.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// The step of the progress bar.
        /// </summary>
        public double ProgressBarIncrement
        {
            get { return progressBar.SmallChange; }
            set { progressBar.SmallChange = value; }
        }

        public void RunWorkerThread(Action<BackgroundWorker> work)
        {
            Run((worker, e) => work(worker));
        }

        public void RunWorkerThread<T>(T argument, Action<BackgroundWorker, T> work)
        {
            Run((worker, e) => work(worker, argument));
        }

        private void Run(Action<BackgroundWorker, DoWorkEventArgs> work)
        {
            m_Worker = new BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };
            m_Worker.DoWork += (sender, e) => work((BackgroundWorker)sender, e);
            m_Worker.ProgressChanged += OnProgressChanged;
            m_Worker.RunWorkerCompleted += OnRunWorkerCompleted;
            Loaded += (sender, e) => m_Worker.RunWorkerAsync();
            ShowDialog();
            if (m_Error != null)
                ExceptionDispatchInfo.Capture(m_Error).Throw();
        }

        private void OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, e.ProgressPercentage));
            if (e.UserState is string text)
                progressText.Text = text;
        }

        private void OnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_Error = e.Error;
            m_Worker = null;
            Close();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            if (m_Worker != null && m_Worker.IsBusy)
            {
                m_Worker.CancelAsync();
                cancelButton.IsEnabled = false;
                e.Handled = true;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // While the job runs, closing the window only asks it to stop; the window closes
            // when the job has ended.
            if (m_Worker != null && m_Worker.IsBusy)
            {
                m_Worker.CancelAsync();
                e.Cancel = true;
            }
            base.OnClosing(e);
        }
    }
}
