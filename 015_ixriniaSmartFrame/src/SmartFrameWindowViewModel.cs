/*
 * View model for a window that shows an HTML file and hosts a set of runtime clients, each created
 * on request and keyed by a string id. Setting FileName starts a file watcher and loads the text
 * into Html; each later write to that file reloads it with retries. Add, Update, Remove and
 * CloseAllClients keep the id dictionary and the observable Runtimes collection in step, and
 * subscribe to or unsubscribe from each client's property changes. Zoom commands move through a
 * fixed list of percentages and briefly show a popup driven by a timer. Window position, state and
 * zoom are read from the runtime settings in the constructor and written back when the window
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ixrinia.License;
using ixrinia.Resources;
using ixrinia.RuntimeClient;
using ixrinia.RuntimeClient.Deployment;
using ixrinia.Utilities;
using ixrinia.Utilities.IO;
using ixrinia.Utilities.Logging;
using ixrinia.Utilities.UI;
using ixrinia.Utilities.UI.MVVM;

namespace ixrinia.SmartFrame
{
    public class SmartFrameWindowViewModel : ViewModelBase, RuntimeClient.Interfaces.IRuntimeWindow, Utilities.UI.MVVM.IWindowCloseCancelable, IRuntimeClients
    {
        /// <summary>
        /// Number of open attempts used when the file watcher triggers a reload; each failed
        /// attempt waits half a second, so up to about 2.5 seconds in all.
        /// </summary>
        private const int RetryAttempts = 5;
        private string m_Html;
        private string m_FileName;
        private FileSystemWatcher m_FileWatcher;
        private readonly ISmartFrameRuntimeSettings m_RuntimeSettings;
        private string m_UpdateInstalledTooltip;
        private bool m_IsMouseOverZoomPopup;
        private bool m_IsZoomPopupVisible;
        private string m_StatusMessage;
        private Visibility m_ZoomVisibility;
        private WindowState m_WindowState;
        private string m_SmartFrameTitle;
        private RuntimeClient.CommandLineParameters CommandLineParameters { get; }
        private IDeploymentClientUpdater DeploymentClientUpdater { get; }
        private IMessageBoxService MessageBoxService { get; }
        private CreateRuntimeClientDelegate CreateRuntimeFunc { get; }
        /// <summary>
        /// Default window geometry, kept only when the settings hold no saved position.
        /// </summary>
        private int m_Left = 150;
        private int m_Top = 150;
        private int m_Width = 1450;
        private int m_Height = 800;
        private Visibility m_UpdateInstalledVisibility = Visibility.Collapsed;
        private int m_ZoomPercent = 100;
        /// <summary>
        /// Starts true, and the Activated setter pushes each later value to every hosted client.
        /// </summary>
        private bool m_Activated = true;

        public SmartFrameWindowViewModel(RuntimeClient.CommandLineParameters commandLineParameters,
            ILoggerFactory loggerFactory,
            ISmartFrameRuntimeSettings smartframeRuntimeSettings,
            IDeploymentClientUpdater deploymentClientUpdater,
            IMessageBoxService messageBoxService,
            CreateRuntimeClientDelegate createRuntimeFunc)
        {
            CommandLineParameters = commandLineParameters ?? throw new ArgumentNullException(nameof(commandLineParameters));
            DeploymentClientUpdater = deploymentClientUpdater ?? throw new ArgumentNullException(nameof(deploymentClientUpdater));
            MessageBoxService = messageBoxService ?? throw new ArgumentNullException(nameof(messageBoxService));
            CreateRuntimeFunc = createRuntimeFunc ?? throw new ArgumentNullException(nameof(createRuntimeFunc));

            // The zoom controls are hidden entirely when the command line asks for it, independent
            // of the current zoom value.
            ZoomVisibility = CommandLineParameters.HideZoom ? Visibility.Collapsed : Visibility.Visible;

            LocalStorage = new LocalStorage(new FileSystem(), loggerFactory);

            CommandSink.RegisterCommand(ApplicationCommands.Close, p => true, p => CloseWindow());

            // Reload does not re-read the HTML; it force-closes and drops every hosted client, the
            // same action as PurgeClientsCommand.
            BrowserReloadCommand = new DelegateCommand(() => { CloseAllClients(true); });
            // The can-execute check reads the updater's flag each time the command is queried, so
            // the menu state follows the updater.
            CheckForUpdatesCommand = new DelegateCommand(() => { DeploymentClientUpdater.CheckForUpdates(DeploymentUpdateMode.Deploy); }, () => { return deploymentClientUpdater.CanCheckForUpdates; });
            PrintSmartFrameCommand = new DelegateCommand(() => { PrintSmartFrame(); }, CanPrintSmartFrame);
            PurgeClientsCommand = new DelegateCommand(() => { CloseAllClients(true); });
            // When the updater reports a new version, the version text is stored for the restart
            // prompt and the indicator becomes visible; nothing is installed or restarted here.
            DeploymentClientUpdater.UpdateAvailable += (s, e) =>
            {
                UpdateInstalledVersion = string.Format(UIStrings.ClientUpdateInstalled, e.NewVersion);
                UpdateInstalledTooltip = UpdateInstalledVersion + "\n" + UIStrings.ClientUpdateRestart;
                UpdateInstalledVisibility = Visibility.Visible;
            };
            RestartApplicationCommand = new DelegateCommand(OnRestartApplicationClicked);
            ZoomShowCommand = new DelegateCommand(ZoomShow);
            ZoomOutCommand = new DelegateCommand(ZoomOut);
            ZoomInCommand = new DelegateCommand(ZoomIn);
            ZoomResetCommand = new DelegateCommand(ZoomReset);

            // Two-second timer that keeps the zoom popup visible after a zoom step;
            // OnZoomPopupTimer ends that period.
            ZoomPopupTimer = new DispatcherTimer() { Interval = new TimeSpan(0, 0, 0, 2) };
            ZoomPopupTimer.Tick += OnZoomPopupTimer;

            m_RuntimeSettings = smartframeRuntimeSettings ?? throw new ArgumentNullException(nameof(smartframeRuntimeSettings));
            // The saved state is applied first, but it is replaced with Normal when no saved
            // position exists.
            WindowState = m_RuntimeSettings.WindowState;
            var windowPosition = m_RuntimeSettings.WindowPosition;
            if (windowPosition != null)
            {
                var rect = windowPosition.Value;
                // The saved rectangle is adjusted to lie on a visible screen before use, and its
                // double values are truncated to whole pixels by the int casts.
                VisualHelper.EnsureRectOnScreen(ref rect);
                Left = (int)rect.Left;
                Top = (int)rect.Top;
                Width = (int)rect.Width;
                Height = (int)rect.Height;
            }
            else
            {
                WindowState = WindowState.Normal;
            }
            // The saved zoom passes through the ZoomPercent setter, so a stored value of zero or
            // less makes the constructor throw.
            ZoomPercent = m_RuntimeSettings.ZoomPercent;
        }

        public bool Activated
        {
            get => m_Activated;
            // The value is stored and then copied onto every client currently in Runtimes; clients
            // added later do not receive it here.
            set
            {
                SetProperty(ref m_Activated, value);
                Runtimes.ForEach(runtimeClient => runtimeClient.Activated = value);
            }
        }

        public string FileName
        {
            get => m_FileName;
            // Only a different name does anything: the old watcher is stopped first, title
            // bindings are refreshed, and the rest runs only when the new path exists.
            set
            {
                if (value != m_FileName)
                {
                    StopFileWatcher();
                    m_FileName = value;
                    OnPropertyChanged(nameof(FileName));
                    OnPropertyChanged(nameof(SmartFrameTitle));
                    if (File.Exists(m_FileName))
                    {
                        // URL-encoding the full path gives each HTML file its own section in local
                        // storage, so values kept for one file are not seen by another.
                        LocalStorage.SectionName = WebUtility.UrlEncode(m_FileName);
                        StartFileWatcher();
                        // This load makes a single attempt, so an unreadable file throws out of
                        // the setter; a missing file leaves Html and the watcher untouched.
                        LoadHtml();
                    }
                }
            }
        }

        public bool HideDeveloperTools => CommandLineParameters.HideDeveloperTools;

        public string Html
        {
            get => m_Html;
            private set
            {
                m_Html = value;
                OnPropertyChanged(nameof(Html));
            }
        }

        public LocalStorage LocalStorage { get; }

        public string SmartFrameTitle
        {
            // Before a title is set, the getter shows the default text only when ShowTemplateName
            // is true, otherwise an empty string.
            get => m_SmartFrameTitle ?? (!ShowTemplateName ? string.Empty : SmartFrameTitleDefault);
            set
            {
                // Null and the literal text "null" both become empty. With ShowTemplateName on,
                // FileName "C:\f\a.htm" and value "Plant", the stored title is "Plant - SmartFrame
                // - [C:\f\a.htm]"; an empty value stores only the default part.
                value = value ?? string.Empty;
                if (value == "null")
                {
                    value = string.Empty;
                }

                if (ShowTemplateName)
                {
                    value = !string.IsNullOrWhiteSpace(value) ? (value + " - " + SmartFrameTitleDefault) : SmartFrameTitleDefault;
                }
                SetProperty(ref m_SmartFrameTitle, value);
            }
        }

        public string SmartFrameTitleDefault => "SmartFrame - [" + FileName + "]";

        public bool ShowTemplateName { get; set; }

        public ObservableCollection<IRuntimeClient> Runtimes { get; } = new ObservableCollection<IRuntimeClient>();

        /// <summary>
        /// Always null; this window provides no runtime environment of its own.
        /// </summary>
        public Runtime.IRuntimeEnvironment RuntimeEnvironment => null;

        public string StatusMessage
        {
            get => m_StatusMessage;
            set => SetProperty(ref m_StatusMessage, value);
        }

        public string UpdateInstalledVersion { get; set; }

        public string UpdateInstalledTooltip
        {
            get => m_UpdateInstalledTooltip;
            private set => SetProperty(ref m_UpdateInstalledTooltip, value);
        }

        public Visibility UpdateInstalledVisibility
        {
            get => m_UpdateInstalledVisibility;
            private set => SetProperty(ref m_UpdateInstalledVisibility, value);
        }

        public bool IsZoomPopupVisible
        {
            // The popup counts as visible while the timer runs even if the explicit flag is false,
            // which is how a zoom step shows it briefly.
            get => ZoomPopupTimer.IsEnabled || m_IsZoomPopupVisible;
            set => SetProperty(ref m_IsZoomPopupVisible, value);
        }

        public int ZoomPercent
        {
            get => m_ZoomPercent;
            set
            {
                // Zero or negative values are refused because ZoomFactor and ZoomLevel derive from
                // this number, and the logarithm needs a positive factor.
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(ZoomPercent), "value has to be greater than 0");
                }

                // The names of the derived properties are passed along, so their bindings refresh
                // on each change, including the popup visibility.
                SetProperty(ref m_ZoomPercent, value, nameof(ZoomPercent), nameof(ZoomPercentText), nameof(ZoomFactor),
                    nameof(ZoomLevel), nameof(ZoomImage), nameof(ZoomToolTip), nameof(IsZoomPopupVisible));
            }
        }

        public string ZoomPercentText => $"{ZoomPercent}%";

        /// <summary>
        /// For example 125 gives a factor of 1.25.
        /// </summary>
        public double ZoomFactor => ZoomPercent / 100.0;

        /// <summary>
        /// Zoom level is the exponent of the factor to base 1.2: 100% gives 0, 144% gives 2, and
        /// 83% gives about -1.
        /// </summary>
        public double ZoomLevel => Math.Log(ZoomFactor, 1.2);

        /// <summary>
        /// Zoom-in artwork is shown at 100% and above, zoom-out artwork below.
        /// </summary>
        public ImageSource ZoomImage => ResourceHelper.LoadImage(ZoomPercent >= 100 ? "lookZoomInImage" : "lookZoomOutImage", "lookUnknownImage");

        public string ZoomToolTip => UIStrings.Zoom + ": " + ZoomPercentText;

        /// <summary>
        /// Ascending zoom stops; ZoomIn and ZoomOut move to the neighbouring stop, so a value
        /// loaded between stops snaps onto the list at the first step.
        /// </summary>
        private static int[] ZoomPercentSteps { get; } = { 25, 33, 50, 67, 75, 80, 90, 100, 110, 125, 150, 175, 200, 250, 300, 400, 500 };

        public Visibility ZoomVisibility
        {
            get => m_ZoomVisibility;
            set
            {
                if (value != m_ZoomVisibility)
                {
                    m_ZoomVisibility = value;
                    OnPropertyChanged(nameof(ZoomVisibility));
                }
            }
        }

        public bool IsMouseOverZoomPopup
        {
            get => m_IsMouseOverZoomPopup;
            // When the pointer leaves the popup while the timer is running, the timer restarts,
            // giving the popup another full two seconds before it can hide.
            set
            {
                m_IsMouseOverZoomPopup = value;
                if (!value)
                {
                    if (ZoomPopupTimer.IsEnabled)
                    {
                        ZoomPopupTimer.Stop();
                        ZoomPopupTimer.Start();
                    }
                }
            }
        }

        public DispatcherTimer ZoomPopupTimer { get; }

        public event EventHandler<CancelEventArgs> WindowClosing;
        public event EventHandler<WindowClosedEventArgs> WindowClosed;
        public bool IsWindowClosed { get; private set; }

        public WindowState WindowState
        {
            get => m_WindowState;
            set => SetProperty(ref m_WindowState, value);
        }

        public DelegateCommand BrowserReloadCommand { get; }
        public DelegateCommand CheckForUpdatesCommand { get; }
        public DelegateCommand PrintSmartFrameCommand { get; }
        public DelegateCommand PurgeClientsCommand { get;}
        public DelegateCommand RestartApplicationCommand { get; }
        public DelegateCommand ZoomShowCommand { get; }
        public DelegateCommand ZoomInCommand { get; }
        public DelegateCommand ZoomOutCommand { get; }
        public DelegateCommand ZoomResetCommand { get; }

        public bool CloseWindow()
        {
            // A second call after a successful close returns true at once without raising events
            // or saving settings again.
            if (IsWindowClosed)
            {
                return true;
            }

            var e = new CancelEventArgs();
            // Any WindowClosing handler can veto by setting Cancel; clients are then left open.
            WindowClosing?.Invoke(this, e);
            if (e.Cancel)
            {
                return false;
            }
            // A normal close asks each client to close; if any refuses, the window stays open and
            // nothing is saved or announced.
            IsWindowClosed = CloseAllClients();
            if (IsWindowClosed)
            {
                // Settings are saved and WindowClosed is raised only after all clients are closed.
                ReleaseWindowResources();
                WindowClosed?.Invoke(this, new WindowClosedEventArgs());
            }
            return IsWindowClosed;
        }

        public int Left
        {
            get => m_Left;
            set => SetProperty(ref m_Left, value);
        }

        public int Top
        {
            get => m_Top;
            set => SetProperty(ref m_Top, value);
        }

        public int Width
        {
            get => m_Width;
            set => SetProperty(ref m_Width, value);
        }

        public int Height
        {
            get => m_Height;
            set => SetProperty(ref m_Height, value);
        }

        public void ActivateWindow()
        {
            Activated = true;
        }

        private void ReleaseWindowResources()
        {
            StopFileWatcher();

            // The current geometry, state and zoom are persisted here; the constructor reads them
            // back on the next start.
            m_RuntimeSettings.WindowPosition = new Rect(Left, Top, Width, Height);
            m_RuntimeSettings.WindowState = WindowState;
            m_RuntimeSettings.ZoomPercent = ZoomPercent;
            m_RuntimeSettings.Save();
        }

        private void StartFileWatcher()
        {
            try
            {
                // The watcher covers only the one file name in its directory and reacts only to
                // last-write changes.
                m_FileWatcher = new FileSystemWatcher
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
                // Any failure in setup, such as a bare file name whose directory part is empty,
                // leaves no watcher, so later edits are not reloaded.
                m_FileWatcher = null;
            }
        }

        private void StopFileWatcher()
        {
            if (m_FileWatcher != null)
            {
                // Events are turned off and the handler is detached before disposal, so no reload
                // runs for a watcher that is being dropped.
                m_FileWatcher.EnableRaisingEvents = false;
                m_FileWatcher.Changed -= OnFileChanged;
                m_FileWatcher.Dispose();
                m_FileWatcher = null;
            }
        }

        private void OnFileChanged(object source, FileSystemEventArgs e)
        {
            // FileSystemWatcher raises Changed on a thread-pool thread, so the half-second waits
            // between retries do not block the dispatcher thread.
            LoadHtml(RetryAttempts);
        }

        /// <summary>Retry starting the html file if it is locked, might be locked be editor doing a save or external js file being written by code generation.
        ///  Should only happen when changing file names or the file watcher go off</summary>
        /// <param name="retryAttempts">how many time to attempt to retry</param>
        private void LoadHtml(int retryAttempts = 1)
        {
            FileStream fs = null;
            // With one attempt a failure is rethrown to the caller. With several attempts every
            // failure sleeps and retries, and if all fail the loop simply ends, leaving Html at
            // its previous value.
            for (var i = 0; i < retryAttempts; i++)
            {
                try
                {
                    // open and close the file, will except while it's being saved
                    fs = File.Open(FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                    Html = File.ReadAllText(FileName);
                    break;
                }
                catch (Exception)
                {
                    // if we have more than 1 try wait half a second and try again
                    if (retryAttempts > 1)
                    {
                        Thread.Sleep(500);
                    }
                    else
                    {
                        throw;
                    }
                }
                finally
                {
                    // The stream is closed after each attempt whether or not the read succeeded.
                    fs?.Close();
                }
            }
        }

        /// <summary>
        /// Each call wraps the live dictionary in a new read-only view, so callers cannot change it
        /// but do see later additions and removals.
        /// </summary>
        public IReadOnlyDictionary<string, IRuntimeClient> Clients => new ReadOnlyDictionary<string, IRuntimeClient>(m_RuntimeDictionary);

        private readonly Dictionary<string, IRuntimeClient> m_RuntimeDictionary = new Dictionary<string, IRuntimeClient>();

        /// <summary>
        /// Per entry, parameters come from the client's own settings with the host's applied
        /// command-line list layered on afterwards; the client is created and positioned, then
        /// registered under its id.
        /// </summary>
        public void Add(ClientUpdate[] clientUpdates)
        {
            foreach (var clientUpdate in clientUpdates)
            {
                var clientParameters = BuildCommandLineParameters(clientUpdate.Params);
                var runtimeClientOptions = BuildRuntimeClientOptions(clientUpdate.Params);

                clientParameters.Apply(CommandLineParameters.AppliedParameterList);

                var runtimeClient = CreateRuntimeFunc.Invoke(clientParameters, runtimeClientOptions);

                UpdateClientPosition(runtimeClient, clientUpdate);

                // A repeated id throws after the new client was already created, and entries
                // earlier in the same array stay registered.
                if (m_RuntimeDictionary.TryGetValue(clientUpdate.Id, out var _))
                {
                    throw new InvalidOperationException();
                }

                m_RuntimeDictionary[clientUpdate.Id] = runtimeClient;

                // Only clients that raise property changes are subscribed; the same handler is
                // detached again in Remove and CloseAllClients.
                if (runtimeClient is INotifyPropertyChanged notifyPropertyChanged)
                {
                    notifyPropertyChanged.PropertyChanged += OnRuntimeClientOnPropertyChanged;
                }

                Runtimes.Add(runtimeClient);
            }
        }

        public string Icon
        {
            get
            {
                try
                {
                    // A shortcut start uses the shortcut's icon; if that is not the case or the
                    // lookup throws, the built-in resource path is returned.
                    if (StartupInfo.IsShortcut)
                    {
                        return StartupInfo.ShortcutIconPath;
                    }
                }
                catch (Exception) { }
                return @"/ixrinia.IDE.Resources;Component/Graphics/General/Smartclient.ico";
            }
        }

        public bool IsEnabled { get; set; } = true;

        private void OnRuntimeClientOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A client's Activated change is re-announced as this window's Activated change so
            // bindings re-read it.
            if (e.PropertyName == nameof(IRuntimeClient.Activated))
            {
                OnPropertyChanged(nameof(Activated));
            }
        }

        private static RuntimeClient.CommandLineParameters BuildCommandLineParameters(IDictionary<string, string> clientParams)
        {
            var clientParameters = new RuntimeClient.CommandLineParameters();
            // The free-form options string is applied first, so the individual keys handled below
            // override what it set.
            if (clientParams.TryGetValue("options", out var optionsValue))
            {
                clientParameters.Apply(optionsValue);
            }

            if (clientParams.TryGetValue("backcolor", out var backcolor))
            {
                // A colour that is null or that LookColor cannot parse is ignored and the default
                // stays.
                if (backcolor != null && LookColor.TryParse(backcolor, out var backcolorValue))
                {
                    clientParameters.BackColor = backcolorValue;
                }
            }

            if (clientParams.TryGetValue("forecolor", out var forecolor))
            {
                if (forecolor != null && LookColor.TryParse(forecolor, out var forecolorValue))
                {
                    clientParameters.ForeColor = forecolorValue;
                }
            }

            if (clientParams.TryGetValue("hideconnectiondialog", out var hideconnectiondialog))
            {
                if (hideconnectiondialog != null)
                {
                    // Accepts "true" or "false" in any letter case; otherwise "1" and "-1" mean
                    // true and "0" means false, and any other text leaves the default.
                    if (bool.TryParse(hideconnectiondialog, out var value))
                    {
                        clientParameters.HideConnectionDialog = value;
                    }
                    else
                    {
                        if (hideconnectiondialog.Equals("1"))
                        {
                            clientParameters.HideConnectionDialog = true;
                        }

                        if (hideconnectiondialog.Equals("-1"))
                        {
                            clientParameters.HideConnectionDialog = true;
                        }

                        if (hideconnectiondialog.Equals("0"))
                        {
                            clientParameters.HideConnectionDialog = false;
                        }
                    }
                }
            }

            if (clientParams.TryGetValue("hidetoolbars", out var hidetoolbars))
            {
                // Enum parsing takes an enum name or its numeric text; unparsable text is ignored.
                if (Enum.TryParse(hidetoolbars, out HideToolbars hideToolBarsValue))
                {
                    clientParameters.HideMenusAndToolBars = hideToolBarsValue;
                }
            }

            // Bounds manipulation tools are hidden for every client, whether or not the key was
            // present or parsed.
            clientParameters.HideMenusAndToolBars |= HideToolbars.HideBoundsManipulationTools;

            return clientParameters;
        }

        private static SmartFrameClientOptions BuildRuntimeClientOptions(IDictionary<string, string> clientUpdateParams)
        {
            var runtimeClientOptions = new SmartFrameClientOptions();

            // Only the multi-session events filter is read; its value is passed through unchanged.
            if (clientUpdateParams.TryGetValue("MultiSessionEventsFilter", out var multiSessionEventsFilter))
            {
                runtimeClientOptions.MultiSessionEventsFilter = multiSessionEventsFilter;
            }

            return runtimeClientOptions;
        }

        public void Remove(ClientUpdate[] clientUpdates)
        {
            foreach (var clientUpdate in clientUpdates)
            {
                // Ids not in the dictionary are skipped without error.
                if (m_RuntimeDictionary.TryGetValue(clientUpdate.Id, out var runtimeClient))
                {
                    runtimeClient.Close();

                    // A client whose Close did not finish stays in both collections, so
                    // CloseAllClients can still close it.
                    if (!runtimeClient.IsClosed)
                    {
                        continue;
                    }

                    if (runtimeClient is INotifyPropertyChanged notifyPropertyChanged)
                    {
                        notifyPropertyChanged.PropertyChanged -= OnRuntimeClientOnPropertyChanged;
                    }

                    m_RuntimeDictionary.Remove(clientUpdate.Id);
                    // Runtimes is pruned by IsClosed rather than by identity.
                    Runtimes.RemoveWhere(client => client.IsClosed);
                }
            }
        }

        public void Update(ClientUpdate[] clientUpdates)
        {
            foreach (var clientUpdate in clientUpdates)
            {
                // Only geometry and visibility change; unknown ids are skipped, and no client is
                // created or removed here.
                if (m_RuntimeDictionary.TryGetValue(clientUpdate.Id, out var runtimeClient))
                {
                    UpdateClientPosition(runtimeClient, clientUpdate);
                }
            }
        }

        private static void UpdateClientPosition(IRuntimeClient runtimeClient, ClientUpdate clientUpdate)
        {
            // Without a rectangle, visibility follows IsVisible alone, because this flag stays
            // false.
            bool windowHasNoSize = false;
            if (clientUpdate.Rect.HasValue)
            {
                runtimeClient.Left = (int)clientUpdate.Rect.Value.Left;
                runtimeClient.Top = (int)clientUpdate.Rect.Value.Top;
                runtimeClient.Width = (int)clientUpdate.Rect.Value.Width;
                runtimeClient.Height = (int)clientUpdate.Rect.Value.Height;

                // The int casts truncate, so a rectangle of 0.4 by 0.9 gives width 0 and height 0
                // and the client is collapsed even when IsVisible is true.
                windowHasNoSize = (runtimeClient.Height == 0 && runtimeClient.Width == 0);
            }

            runtimeClient.Visibility = (clientUpdate.IsVisible && !windowHasNoSize) ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool CloseAllClients() => CloseAllClients(false);

        public bool CanPrintSmartFrame()
        {
            // On an empty dictionary FirstOrDefault yields a pair with a null value, so the
            // null-conditional chain returns false.
            var firstRuntimeClient = m_RuntimeDictionary.FirstOrDefault();
            return firstRuntimeClient.Value?.DisplayManager?.ActiveScreen != null;
        }
        public bool PrintSmartFrame()
        {
            var firstRuntimeClient = m_RuntimeDictionary.FirstOrDefault();
            // Printing happens only when the first entry is a multi-session client; it prints that
            // client's active session screen, and any other type returns false.
            if (firstRuntimeClient.Value is RuntimeClient.MultiSessionViewModel runtimeClient)
            {
                runtimeClient.ActiveSession.PrintService.Print(Fields.PrintFormat.PrintScreen, runtimeClient.ActiveSession.DisplayManager.ActiveScreen);
                return true;
            }
            return false;
        }

        public bool CloseAllClients(bool force)
        {
            // Clients are iterated from a copy so the closing pass does not enumerate the
            // dictionary that the cleanup below modifies.
            var runtimes = new Dictionary<string, IRuntimeClient>(m_RuntimeDictionary);
            // Without force, All stops at the first client whose Close returns false, so the
            // clients after it are not asked; with force every client is force-closed and the
            // result is true.
            var allClosed = !force
                ? runtimes.Values.All(runtimeClient => runtimeClient.Close())
                : runtimes.Values.All(runtimeClient =>
                {
                    runtimeClient.ForceClose();
                    return true;
                });

            // Only clients that report IsClosed are dropped and unsubscribed; any still open stay
            // registered so a later call can try again.
            m_RuntimeDictionary.RemoveWhere(clientKeyValuePair =>
            {
                var runtimeClient = clientKeyValuePair.Value;
                if (runtimeClient.IsClosed)
                {
                    if (runtimeClient is INotifyPropertyChanged notifyPropertyChanged)
                    {
                        notifyPropertyChanged.PropertyChanged -= OnRuntimeClientOnPropertyChanged;
                    }
                }
                return runtimeClient.IsClosed;
            });

            // The observable collection is pruned by the same IsClosed test so it matches the
            // dictionary.
            Runtimes.RemoveWhere(runtimeClient => runtimeClient.IsClosed);

            return allClosed;
        }

        public IRuntimeClient Get(string id)
        {
            if (!m_RuntimeDictionary.TryGetValue(id, out var result))
            {
                // An unknown id throws, with the id in the message; TryGet below is the variant
                // that does not throw.
                throw new ArgumentException("The runtime could not be found for '" + id + "'.", nameof(id));
            }
            return result;
        }

        public bool TryGet(string id, out IRuntimeClient runtimeViewModel)
        {
            return m_RuntimeDictionary.TryGetValue(id, out runtimeViewModel);
        }

        public static string ConvertHtaFileName(IMessageBoxService messageBoxService, string filename)
        {
            // Only the ".hta" extension, in any letter case, is handled; every other name is
            // returned unchanged.
            if (".hta" != Path.GetExtension(filename)?.ToLower())
            {
                return filename;
            }
            var directoryName = Path.GetDirectoryName(filename);
            // A name without a directory part is also returned unchanged.
            if (string.IsNullOrWhiteSpace(directoryName))
            {
                return filename;
            }
            // A sibling ".htm" is tried before ".html"; for example "C:\x\frame.hta" with only
            // "frame.html" present resolves to "C:\x\frame.html".
            var htmlFilename = Path.Combine(directoryName, Path.GetFileNameWithoutExtension(filename) + ".htm");
            if (!File.Exists(htmlFilename))
            {
                htmlFilename = Path.Combine(directoryName, Path.GetFileNameWithoutExtension(filename) + ".html");
            }
            if (!File.Exists(htmlFilename))
            {
                // With no HTML sibling an error box is shown and null is returned.
                messageBoxService.Show(UIStrings.HtaNotSupported, UIStrings.SmartFrame, MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
            var message = UIStrings.HtaNotSupported + "\n\n" + string.Format(UIStrings.OpenInstead, Path.GetFileName(htmlFilename));
            var result = messageBoxService.Show(message, UIStrings.SmartFrame, MessageBoxButton.OKCancel, MessageBoxImage.Error);
            // Anything other than OK on the prompt returns null; OK returns the HTML path found.
            if (result != MessageBoxResult.OK)
            {
                return null;
            }
            return htmlFilename;
        }

        private void OnRestartApplicationClicked()
        {
            var message = UpdateInstalledVersion + "\n\n" + UIStrings.ClientUpdateConfirmRestart;
            var result = MessageBoxService.Show(message, UIStrings.SmartFrame, MessageBoxButton.YesNo, MessageBoxImage.Question);
            // The restart goes ahead only after the user answers Yes.
            if (result != MessageBoxResult.Yes)
            {
                return;
            }
            DeploymentClientUpdater.RestartApplication();
        }

        public void ZoomShow()
        {
            // Toggles only the explicit flag; the timer keeps running if it is active.
            IsZoomPopupVisible = !m_IsZoomPopupVisible;
        }

        public void ZoomIn()
        {
            // At or above the top stop nothing happens, so the lookup below always finds a larger
            // stop; for example 105 moves to 110 and 100 moves to 110.
            var maxZoom = ZoomPercentSteps.Last();
            if (ZoomPercent >= maxZoom)
            {
                return;
            }
            ZoomPercent = ZoomPercentSteps.FirstOrDefault(z => z > ZoomPercent);
            // When the popup is not pinned open, the timer restarts and the visibility change is
            // announced, so the popup shows for two seconds.
            if (!m_IsZoomPopupVisible)
            {
                ZoomPopupTimer.Stop();
                ZoomPopupTimer.Start();
                OnPropertyChanged(nameof(IsZoomPopupVisible));
            }
        }

        public void ZoomOut()
        {
            // At or below the bottom stop nothing happens, so a smaller stop always exists; for
            // example 105 moves to 100 and 110 moves to 100.
            var minZoom = ZoomPercentSteps.First();
            if (ZoomPercent <= minZoom)
            {
                return;
            }
            ZoomPercent = ZoomPercentSteps.LastOrDefault(z => z < ZoomPercent);
            if (!m_IsZoomPopupVisible)
            {
                ZoomPopupTimer.Stop();
                ZoomPopupTimer.Start();
                OnPropertyChanged(nameof(IsZoomPopupVisible));
            }
        }

        public void ZoomReset()
        {
            // Resetting does not start the popup timer, unlike ZoomIn and ZoomOut.
            ZoomPercent = 100;
        }

        private void OnZoomPopupTimer(object sender, EventArgs e)
        {
            // While the pointer is over the popup the timer keeps running and the check repeats
            // two seconds later; otherwise the timer stops and the popup can hide.
            if (ZoomPopupTimer.IsEnabled && !IsMouseOverZoomPopup)
            {
                ZoomPopupTimer.Stop();
                OnPropertyChanged(nameof(IsZoomPopupVisible));
            }
        }
    }
}
