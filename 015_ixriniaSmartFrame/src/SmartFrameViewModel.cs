/*
 * Backs a window that shows an HTML file and hosts runtime clients placed on it. Setting FileName
 * loads the file into Html and starts a watcher whose write events reload it with retries. Clients
 * come from the supplied factory and are kept both by id and in the observable Runtimes list.
 * Closing the window first closes all clients, and the close is cancelled if any client refuses.
 */
using CefSharp;
using ixrinia.RuntimeClient;
using ixrinia.RuntimeClient.Interfaces;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace ixrinia.SmartFrame
{
    public class SmartFrameViewModel : ViewModelBase, IWindowCloseCancelable, IRuntimeClients
    {
        /// <summary>
        /// Used for reloads started by the watcher; each failed attempt sleeps 500 ms, so five
        /// failures wait about 2.5 seconds and then leave Html unchanged.
        /// </summary>
        private const int RetryAttempts = 5;
        #region Properties

        public ObservableCollection<IRuntimeClient> Runtimes { get; } = new ObservableCollection<IRuntimeClient>();
        /// <summary>
        /// Holds the same clients as Runtimes; Add inserts into both, and CloseAllClients prunes
        /// both by IsWindowClosed.
        /// </summary>
        private readonly Dictionary<string, IManagedRuntimeClient> m_RuntimeDictionary = new Dictionary<string, IManagedRuntimeClient>();

        private string[] CommandLineArguments { get; }
        private Func<CommandLineParameters, IManagedRuntimeClient> CreateRuntimeFunc { get; }

        private string m_Html;
        private string m_FileName;
        #endregion Properties

        #region Fields
        private FileSystemWatcher m_FileWatcher;
        #endregion Fields

        public SmartFrameViewModel(string[] commandLineArguments, Func<CommandLineParameters, IManagedRuntimeClient> createRuntimeFunc)
        {
            this.CommandLineArguments = commandLineArguments;
            this.CreateRuntimeFunc = createRuntimeFunc;
            // Reload closes every client and ignores the result, so clients that refuse to close
            // stay registered.
            this.BrowserReloadCommand = new DelegateCommand(() =>
            {
                this.CloseAllClients();
            });

            this.WindowClosingCommand = new DelegateCommand<CancelEventArgs>((p) =>
            {
                p.Cancel = !ExecuteWindowClosing();
            });
            this.CommandSink.RegisterCommand(
                ApplicationCommands.Close,
                (parameter) => true,
                (parameter) => ExecuteCloseWindow());
        }

        public event EventHandler RequestCloseWindow;
        public event EventHandler<WindowClosedEventArgs> WindowClosed;

        #region Methods

        public bool CloseWindow()
        {
            // Handlers close the window, and IsWindowClosed is only set by ExecuteWindowClosing,
            // so true means the closing path ran and closed all clients, either during this call
            // or before it.
            RequestCloseWindow?.Invoke(this, EventArgs.Empty);

            return this.IsWindowClosed;
        }

        private void ExecuteCloseWindow()
        {
            RequestCloseWindow?.Invoke(this, EventArgs.Empty);
        }

        private bool ExecuteWindowClosing()
        {
            // Once closed, later closing requests succeed at once, without closing clients again
            // or raising WindowClosed a second time.
            if (this.IsWindowClosed)
                return true;

            this.IsWindowClosed = CloseAllClients();
            if (this.IsWindowClosed)
                WindowClosed?.Invoke(this, new WindowClosedEventArgs());

            return this.IsWindowClosed;
        }

        public string FileName
        {
            get { return m_FileName; }
            set
            {
                if (value != m_FileName)
                {
                    // The watcher is stopped first so that writes to the previous file no longer
                    // trigger LoadHtml, which reads whatever FileName currently holds.
                    StopFileWatcher();

                    m_FileName = value;
                    base.OnPropertyChanged(nameof(FileName));
                    base.OnPropertyChanged(nameof(SmartFrameTitle));

                    // If the new file does not exist, no watcher runs and Html keeps its previous
                    // content; with a single load attempt, any read error is rethrown out of this
                    // setter.
                    if (File.Exists(m_FileName))
                    {
                        StartFileWatcher();

                        LoadHtml(1);
                    }
                }
            }
        }
        public string Html
        {
            get { return m_Html; }
            private set
            {
                m_Html = value;
                base.OnPropertyChanged(nameof(Html));
            }
        }
        public string SmartFrameTitle
        {
            get { return "SmartFrame (Beta) - [" + FileName + "]"; }
        }

        private void StartFileWatcher()
        {
            try
            {
                // Any exception while setting up the watcher leaves m_FileWatcher null, so the
                // file is still shown but is not reloaded when it changes.
                m_FileWatcher = new FileSystemWatcher()
                {
                    Path = Path.GetDirectoryName(FileName),
                    Filter = Path.GetFileName(FileName),
                    NotifyFilter = NotifyFilters.LastWrite
                };

                m_FileWatcher.Changed += OnFileChanged;
                m_FileWatcher.EnableRaisingEvents = true;
            }
            catch
            {
                m_FileWatcher = null;
            }
        }

        private void StopFileWatcher()
        {
            if (m_FileWatcher != null)
            {
                m_FileWatcher.EnableRaisingEvents = false;
                m_FileWatcher.Changed -= OnFileChanged;
                m_FileWatcher.Dispose();

                m_FileWatcher = null;
            }
        }

        private void OnFileChanged(object source, FileSystemEventArgs e)
        {
            // Runs on the watcher's event thread; more attempts are used because the writer may
            // still hold the file when the change is reported.
            LoadHtml(SmartFrameViewModel.RetryAttempts);
        }

        private void LoadHtml(int retryAttempts = 1)
        {
            FileStream fileStream = null;
            // Opening with FileShare.Read fails while another handle has the file open for
            // writing, so it acts as a check before ReadAllText; with several attempts each
            // failure waits 500 ms and the last failure is swallowed, while with one attempt it is
            // rethrown.
            for (int i = 0; i < retryAttempts; i++)
            {
                try
                {
                    fileStream = File.Open(FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                    this.Html = File.ReadAllText(FileName);
                    break;
                }
                catch (Exception)
                {
                    if (retryAttempts > 1)
                        Thread.Sleep(500);
                    else
                        throw;
                }
                finally
                {
                    fileStream?.Close();
                }
            }
        }

        #region ISmartFrameRuntimeManager Members

        public bool IsDebuggingEnabled { get; set; }
        public IDebugger Debugger
        {
            get { return null; }
        }

        public IRuntimeEnvironment RuntimeEnvironment
        {
            get { return null; }
        }
        #endregion ISmartFrameRuntimeManager Members

        #region IWindowCloseCancelable Members

        public bool IsWindowClosed { get; private set; }

        public DelegateCommand BrowserReloadCommand { get; }

        public DelegateCommand<CancelEventArgs> WindowClosingCommand { get; }

        #endregion IWindowCloseCancelable Members

        #region IRuntimeClients Members

        public bool StepIntoOnLoad { get; set; }
        public string UserRunnable { get; set; }

        /// <summary>
        /// Each access wraps the live dictionary in a new read-only view rather than copying it.
        /// </summary>
        public IReadOnlyDictionary<string, IManagedRuntimeClient> Clients => new System.Collections.ObjectModel.ReadOnlyDictionary<string, IManagedRuntimeClient>(m_RuntimeDictionary);

        public void Add(ClientUpdate[] clientUpdates)
        {
            foreach (var clientUpdate in clientUpdates)
            {
                // Per-client parameters are built first, and the window's own command-line
                // arguments are applied to them before the factory creates the client.
                var commandLineParams = BuildCommandLineParameters(clientUpdate.Params);
                commandLineParams.Apply(this.CommandLineArguments);

                var client = CreateRuntimeFunc(commandLineParams);
                if (clientUpdate.Rect != null)
                {
                    client.Left = (int)clientUpdate.Rect.Value.Left;
                    client.Top = (int)clientUpdate.Rect.Value.Top;
                    client.Width = (int)clientUpdate.Rect.Value.Width;
                    client.Height = (int)clientUpdate.Rect.Value.Height;
                }

                // A repeated id throws InvalidOperationException after the new client was created;
                // clients added earlier from the same array stay registered, and later ones are
                // not processed.
                if (m_RuntimeDictionary.TryGetValue(clientUpdate.Id, out var existingClient))
                    throw new InvalidOperationException();

                m_RuntimeDictionary[clientUpdate.Id] = client;
                this.Runtimes.Add(client);
            }
        }

        private static CommandLineParameters BuildCommandLineParameters(IDictionary<string, string> clientParams)
        {
            // Starts from an empty argument list; an options string is parsed in full, and a
            // hidetoolbars value is used only when it parses as a HideToolbars name or number,
            // otherwise it is ignored.
            CommandLineParameters commandLineParams = new CommandLineParameters(new string[0]);
            string options;
            if (clientParams.TryGetValue("options", out options))
                commandLineParams.Parse(options);

            string hideToolbarsParam;
            HideToolbars hideToolbars;
            if (clientParams.TryGetValue("hidetoolbars", out hideToolbarsParam) && Enum.TryParse(hideToolbarsParam, out hideToolbars))
                commandLineParams.HideMenusAndToolBars = hideToolbars;

            // if the run-time is run from SmartFrame, all the menus and toolbars must be hidden.
            // This allows clients to override prior hideMenuAndToolbars settings though.
            commandLineParams.HideMenusAndToolBars |= HideToolbars.Application;

            return commandLineParams;
        }

        public void Update(ClientUpdate[] clientUpdates)
        {
            foreach (var clientUpdate in clientUpdates)
            {
                // Unknown ids are skipped silently, and only position and size change; no other
                // setting of an existing client is updated.
                if (m_RuntimeDictionary.TryGetValue(clientUpdate.Id, out var client))
                {
                    if (clientUpdate.Rect != null)
                    {
                        client.Left = (int)clientUpdate.Rect.Value.Left;
                        client.Top = (int)clientUpdate.Rect.Value.Top;
                        client.Width = (int)clientUpdate.Rect.Value.Width;
                        client.Height = (int)clientUpdate.Rect.Value.Height;
                    }
                }
            }
        }

        public bool CloseAllClients()
        {
            // All stops at the first client whose CloseWindow returns false, so clients after it
            // are not asked; afterwards both collections drop every client that reports
            // IsWindowClosed, whatever the result.
            var result = m_RuntimeDictionary.Values.All(item => item.CloseWindow());

            m_RuntimeDictionary.RemoveWhere(client => client.Value.IsWindowClosed);
            this.Runtimes.RemoveWhere(client => client.IsWindowClosed);

            return result;
        }

        public bool TryGet(string id, out IManagedRuntimeClient runtimeViewModel)
        {
            return m_RuntimeDictionary.TryGetValue(id, out runtimeViewModel);
        }
        #endregion IRuntimeClients Members

        public static string ConvertHtaFileName(IMessageBoxService messageBoxService, string filename)
        {
            // Names that do not end in .hta (compared case-insensitively) are returned unchanged,
            // as is an .hta name without a directory part; null comes back as null.
            if (".hta" != Path.GetExtension(filename)?.ToLower())
                return filename;

            var folder = Path.GetDirectoryName(filename);
            if (string.IsNullOrWhiteSpace(folder))
                return filename;

            // Looks for a sibling with the same base name, .htm first and then .html; for example
            // C:\pages\a.hta with only a.html present yields C:\pages\a.html if the user confirms.
            var htmlPath = Path.Combine(folder, Path.GetFileNameWithoutExtension(filename) +".htm");
            if (!File.Exists(htmlPath))
                htmlPath = Path.Combine(folder, Path.GetFileNameWithoutExtension(filename) + ".html");

            // When neither file exists the user is told .hta is unsupported and null is returned;
            // null also comes back if the offer is not accepted with OK.
            if (!File.Exists(htmlPath))
            {
                messageBoxService.Show(ixrinia.Resources.UIStrings.HtaNotSupported, ixrinia.Resources.UIStrings.SmartFrame, MessageBoxButton.OK, MessageBoxImage.Hand);
                return null;
            }

            var replaceFolderMessage = ixrinia.Resources.UIStrings.HtaNotSupported + "\n\n" + string.Format(ixrinia.Resources.UIStrings.OpenInstead, System.IO.Path.GetFileName(htmlPath));
            var result = messageBoxService.Show(replaceFolderMessage, ixrinia.Resources.UIStrings.SmartFrame, MessageBoxButton.OKCancel, MessageBoxImage.Hand);

            if (result != MessageBoxResult.OK)
                return null;

            return htmlPath;
        }
        #endregion Methods
    }
}
