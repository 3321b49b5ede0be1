/*
 * Acts as the WPF view model for one runtime session window. It binds status-bar, toolbar and menu
 * state to the display host session, the printer session and the display manager, and it routes
 * commands and keystrokes back to them. The constructor stores the injected services, registers
 * the commands, and subscribes to session, display manager and repository events. Most host
 * session events are queued onto the dispatcher before their handlers raise property changes.
 * Keystrokes from the keyboard buffer are tried against runnable shortcuts, the emulator, local
 * editing keys and mnemonics, in that order. RunStartup picks what to run or connect first, and
 * Close or ForceClose raises Closed and releases the screens, helpers and runtime manager.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ixrinia.ApplicationContext;
using ixrinia.ApplicationContext.Session;
using ixrinia.Communications;
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.License;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.RuntimeClient.Console;
using ixrinia.RuntimeClient.Dialogs;
using ixrinia.RuntimeClient.Helpers;
using ixrinia.RuntimeClient.TransactionRecorder;
using ixrinia.RuntimeClient.ViewModels;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.Utilities.UI.MVVM;
using ixrinia.WpfControls;
using Action = System.Action;

namespace ixrinia.RuntimeClient
{
    /// <summary>
    /// Implements the command sink, runtime client, session event, popup and focus interfaces by
    /// passing the work to the injected services. Its own state is window geometry, the current
    /// overlay, a few lazily created child view models, the two certificates and the closed flag.
    /// </summary>
    public class SessionViewModel : ObservableObject, ICommandSink, IRuntimeClient, ISessionEvents, IPopupMessages, IFocusService
    {
        /// <summary>
        /// Created per instance. ReleaseWindowResources removes this instance's MainToolBar from
        /// the shared ToolBarViewModel.AllToolBars list, so that list does not keep closed
        /// sessions.
        /// </summary>
        public IRuntimeToolbarsViewModel ToolBars { get; } = new RuntimeToolBarsViewModel();
        /// <summary>
        /// Filled by RegisterCommands. CanExecuteCommand and ExecuteCommand forward to it, so a
        /// command the view raises only works if it was registered there.
        /// </summary>
        public CommandSink CommandSink { get; } = new CommandSink();

        /// <summary>
        /// The window starts at 500 by 500. Each of the Width, Height, Left and Top setters goes
        /// through SetProperty, so the view and this model stay in sync in both directions.
        /// </summary>
        private int m_Width = 500;
        private int m_Height = 500;
        private bool m_Activated = true;

        /// <summary>
        /// Used by the parameterless RunStartup when the command line names no runnable, connection
        /// or file. It is passed as a startup list entry, so if no runnable has this name it is
        /// skipped without an error popup.
        /// </summary>
        public const string DefaultStartupRunnable = "Startup";

        private int m_Left;
        private int m_Top;
        /// <summary>
        /// Backing field for the lazily created EmulatorViewModel. SendHomeFieldKey writes to this
        /// field directly in emulator mode, which relies on the property having been read before,
        /// as the busy and status handlers do.
        /// </summary>
        private EmulatorViewModel m_EmulatorViewModel;
        private Size m_ClientSize = new Size(0, 0);
        private ConsoleWindowViewModel m_ConsoleViewModel;
        private SelectConnectionRevealerViewModel m_SelectConnectionViewModel;
        /// <summary>
        /// Holds at most one overlay at a time: connect progress, display properties or printer
        /// properties. Handlers check the overlay's type before clearing it, so disconnecting one
        /// session does not close the other session's properties panel.
        /// </summary>
        private ViewModelBase m_OverlayView;
        private Visibility m_Visibility = Visibility.Visible;
        private ObservableCollection<IMenuItemViewModel> m_FunctionKeyMenuItems;
        private Visibility m_ThrobberVisibility = Visibility.Collapsed;
        /// <summary>
        /// Set by Close or ForceClose. Once it is true, UpdatePresentationContainer stops raising
        /// notifications for a window that is going away.
        /// </summary>
        private bool m_IsClosed;

        protected IRuntimeSolution Solution { get; }
        protected ILicenseProvider LicenseProvider { get; }
        protected CommandLineParameters CommandLineParameters { get; }

        /// <summary>
        /// Settings and Repository are read through Solution on every access, so they always follow
        /// the solution's current objects and are never cached here.
        /// </summary>
        protected ISettings Settings => Solution.Settings;
        protected IRepository Repository => Solution.Repository;
        protected IRuntimeEnvironment RuntimeEnvironment { get; }
        protected ISession Session { get; }
        protected IEventQueue EventQueue { get; }
        /// <summary>
        /// Every dispatcher use in this class comes from here: BeginInvoke for session events,
        /// Invoke for the certificate dialog, and Run for asynchronous open and connect calls.
        /// </summary>
        protected IDispatcher Dispatcher => RuntimeEnvironment.Dispatcher;
        protected IClipboard Clipboard { get; }

        protected ISaveScreenHelper SaveScreenHelper { get; }
        private IMessagePopup MessagePopup { get; } 
        private IRuntimeMenusViewModel Menus { get; }
        private ShowWebHelpHelper ShowWebHelp { get; }
        private RecognitionConfiguration RecognitionConfiguration { get; }
        /// <summary>
        /// Set when a host certificate is verified and cleared when that session disconnects.
        /// DisplayImage and PrinterImage read them to choose between the secure and plain images.
        /// </summary>
        private CertificateViewModel DisplayCertificate { get; set; }
        private CertificateViewModel PrinterCertificate { get; set; }
        /// <summary>
        /// Created only when the command line asks for usage recording, so it stays null otherwise.
        /// </summary>
        private UsageRecorder UsageRecorder { get; }

        /// <summary>
        /// The active screen decides the mode when there is one: a graphical screen gives Graphical
        /// and any other screen gives Emulator. Without an active screen the display manager's own
        /// mode is used. For example, if DisplayManager.DisplayMode is Graphical but the active
        /// screen is not graphical, this returns Emulator.
        /// </summary>
        public DisplayMode DisplayMode
        {
            get
            {
                // OnDemand sessions should switch to terminal emulator if the no graphical screen is active
                if (DisplayManager.ActiveScreen != null)
                {
                    return DisplayManager.IsGraphicalScreen(DisplayManager.ActiveScreen)
                        ? DisplayMode.Graphical
                        : DisplayMode.Emulator;
                }

                return DisplayManager.DisplayMode;
            }
        }
        /// <summary>
        /// Raised with Added after a host file opens and with Removed when opening it throws, so
        /// listeners such as a recent-files list can add or drop the path.
        /// </summary>
        public event EventHandler<OpenHostFileArgs> OpenHostFile;
        /// <summary>
        /// Raised by OnShowScreen with the screen IDs and the view mode that OpenScreen collected
        /// for the designer or identify view.
        /// </summary>
        public event EventHandler<ShowScreenEventArgs> ShowScreen;
        /// <summary>
        /// Raised by RestoreFocus so the view can move keyboard focus back into the session.
        /// </summary>
        public event EventHandler FocusRequested;
        public DelegateCommand AidKeyPressedCommand { get; private set; }
        public DisplayManager DisplayManager { get; }

        private IPrinterHostSession PrinterSession { get; }

        IDisplayManager IRuntimeClient.DisplayManager
        {
            get
            {
                return DisplayManager;
            }
        }

        /// <summary>
        /// Exposes the runtime manager as the debugger. IsDebuggingEnabled below reads and writes
        /// the same object.
        /// </summary>
        public IDebugger Debugger
        {
            get
            {
                return RuntimeEnvironment.RuntimeManager;
            }
        }
        public DisplayManagerViewModel DisplayManagerViewModel { get; }
        IRuntimeEnvironment IRuntimeClient.RuntimeEnvironment
        {
            get
            {
                return RuntimeEnvironment;
            }
        }

        /// <summary>
        /// Created on first read from the current display manager, settings, clipboard, dispatcher
        /// and application object. Later reads return the same instance.
        /// </summary>
        public EmulatorViewModel EmulatorViewModel
        {
            get
            {
                if (m_EmulatorViewModel != null)
                    return m_EmulatorViewModel;

                m_EmulatorViewModel = new EmulatorViewModel(DisplayManager, this, Settings, Clipboard, Dispatcher,
                    RuntimeEnvironment.Globals.AppObject(), RecognitionConfiguration);
                // PropertyChangedEventManager is WPF's weak event manager, so this subscription
                // does not keep the emulator view model alive. The empty property name listens to
                // every property, but OnEmulatorViewModelPropertyChanged only relays IsOverType.
                PropertyChangedEventManager.AddHandler(m_EmulatorViewModel, OnEmulatorViewModelPropertyChanged, string.Empty);

                return m_EmulatorViewModel;
            }
        }

        public IModelessDialogService ModelessDialogService { get; }

        public IFileDialogService FileDialogService { get; }

        public IMessageBoxService MessageBoxService { get; }

        public IModalDialogService ModalDialogService { get; }

        public IPrintService PrintService { get; }
        public IKeyboardBuffer KeyboardBuffer { get; }

        /// <summary>
        /// Uses the display manager title while a screen is active, and otherwise the licensed
        /// product name followed by the runtime label. An auto-saving marker is added while
        /// continuous save is on, which is why the save commands raise RuntimeTitle.
        /// </summary>
        public string RuntimeTitle
        {
            get
            {
                var builder = new StringBuilder();

                builder.Append(DisplayManager.ActiveScreen != null ? DisplayManager.Title : LicenseProvider.License.ProductName + " " + UIStrings.Runtime);
                
                if (SaveScreenHelper.ContinuousSave)
                {
                    builder.Append(" (" + UIStrings.AutoSaving + ")");
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// Empty while no screen is active, so the status bar shows nothing rather than a stale
        /// message.
        /// </summary>
        public string Message
        {
            get
            {
                if (DisplayManager.ActiveScreen == null)
                    return string.Empty;

                return DisplayManager.ActiveScreen.Message;
            }
        }

        /// <summary>
        /// Uses the active screen's colour only while the display session is connected and a screen
        /// is active. Otherwise it falls back to red.
        /// </summary>
        public System.Drawing.Color MessageColor
        {
            get
            {
                if (DisplayManager.DisplayHostSession.IsConnected && DisplayManager.ActiveScreen != null)
                    return DisplayManager.ActiveScreen.MessageColor.ToDrawingColor();

                return System.Drawing.Color.Red;
            }
        }

        public string LocaleCode => DisplayManager.ActiveScreen?.LocaleShortName;

        public string LocaleDescription => DisplayManager.ActiveScreen?.LocaleLongName;

        /// <summary>
        /// The overtype state lives on the application object, so it reads false when there is
        /// none. The setter does nothing when there is no application object or the value has not
        /// changed. Otherwise it raises the three dependent properties and pushes the value into
        /// the emulator view model, creating it if needed.
        /// </summary>
        public bool IsOverType
        {
            get
            {
                return RuntimeEnvironment.Globals.AppObject()?.Overtype ?? false;
            }
            set
            {
                var application = RuntimeEnvironment.Globals.AppObject();

                if (application != null && value != application.Overtype)
                {
                    application.Overtype = value;
                    OnPropertyChanged("IsOverType");
                    OnPropertyChanged("OverTypeMode");
                    OnPropertyChanged("OverTypeToolTip");

                    EmulatorViewModel.IsOverType = value;
                }
            }
        }

        /// <summary>
        /// SetProperty is given a callback that queues the application's OnActivate or OnDeactivate
        /// script event on the dispatcher. The event therefore runs after the property change
        /// rather than inside the window activation call. ActivateWindow sets this to true.
        /// </summary>
        public bool Activated
        {
            get
            {
                return m_Activated;
            }
            set
            {
                SetProperty(ref m_Activated, value, () =>
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var application = RuntimeEnvironment.Globals.AppObject();
                        if (value)
                            application?.TriggerEvent("OnActivate", application.OnActivate);
                        else
                            application?.TriggerEvent("OnDeactivate", application.OnDeactivate);
                    }));
                });
            }
        }

        /// <summary>
        /// True only for a locally connected host that has a batch file, so a remote session is
        /// never in batch mode even if a batch file name is set.
        /// </summary>
        public bool IsBatchMode => DisplayManager.DisplayHostSession.IsConnectedLocally && !string.IsNullOrEmpty(DisplayManager.DisplayHostSession.BatchFile);

        /// <summary>
        /// Shows the host's zero-based batch index as one-based. For example, an index of 2 with a
        /// count of 5 gives "NLL (3/5)". It is null when the host is not a local host.
        /// </summary>
        public string BatchModePosition
        {
            get
            {
                if (DisplayManager.DisplayHostSession.Host is ILocalHost host)
                {
                    return $"NLL ({host.BatchFileIndex + 1}/{host.BatchFileCount})";
                }
                return null;
            }
        }

        public Visibility BatchModeVisibility => IsBatchMode ? Visibility.Visible : Visibility.Collapsed;

        public System.Windows.Size DesiredClientSize
        {
            get { return m_ClientSize; }
            set
            {
                SetProperty(ref m_ClientSize, value, "DesiredClientSize");
            }
        }

        /// <summary>
        /// Created on first read if it is still null. The constructor also assigns a fresh console
        /// through the setter, so the lazy branch only matters if something sets it back to null.
        /// </summary>
        public ConsoleWindowViewModel ConsoleWindow
        {
            get { return m_ConsoleViewModel ?? (m_ConsoleViewModel = new ConsoleWindowViewModel(RuntimeEnvironment)); }

            set { SetProperty(ref m_ConsoleViewModel, value, "ConsoleWindow"); }
        }

        /// <summary>
        /// Starts from the disconnected image. When connected, a secure session with a valid
        /// display certificate uses the secure images, a secure session without a valid certificate
        /// uses the insecure images, and a plain session uses the normal images. Each has a busy
        /// variant chosen from DisplayManager.IsBusy.
        /// </summary>
        public ImageSource DisplayImage
        {
            get
            {
                string imageName = "lookStatusBarDisplayDisconnectedImage";
                if (DisplayManager.DisplayHostSession.IsConnected)
                {
                    bool isBusy = DisplayManager.IsBusy;
                    if (DisplayManager.DisplayHostSession.IsSecure)
                    {
                        if (DisplayCertificate != null && DisplayCertificate.IsValid)
                        {
                            imageName = isBusy ? "lookStatusBarDisplaySecureBusyImage" : "lookStatusBarDisplaySecureImage";
                        }
                        else
                        {
                            imageName = isBusy ? "lookStatusBarDisplayInsecureBusyImage" : "lookStatusBarDisplayInsecureImage";
                        }
                    }
                    else
                    {
                        imageName = isBusy ? "lookStatusBarDisplayBusyImage" : "lookStatusBarDisplayImage";
                    }
                }

                return ResourceHelper.LoadImage(imageName, "lookUnknownImage");
            }
        }

        public string DisplayToolTip
        {
            get
            {
                if (!DisplayManager.DisplayHostSession.IsConnected)
                {
                    return UIStrings.DisplayNotConnected;
                }

                return UIStrings.DisplayPropertiesToolTip;
            }
        }

        /// <summary>
        /// Each of EmulatorVisibility and GraphicalVisibility is visible only for its own
        /// DisplayMode value. They are refreshed together wherever the mode can change.
        /// </summary>
        public Visibility EmulatorVisibility
        {
            get
            {
                return DisplayMode == DisplayMode.Emulator ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Offers the click-for-errors hint only while the display session is locked, which is also
        /// the condition CanShowErrorStatus needs.
        /// </summary>
        public string ErrorToolTip
        {
            get
            {
                return DisplayManager.DisplayHostSession.IsLocked ? UIStrings.ClickHereForErrors : UIStrings.NoErrors;
            }
        }

        public Visibility GraphicalVisibility
        {
            get
            {
                return DisplayMode == DisplayMode.Graphical ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public int Height
        {
            get { return m_Height; }
            set { SetProperty(ref m_Height, value, "Height"); }
        }

        /// <summary>
        /// Shows the busy indicator only while connected and the display manager is busy. A busy
        /// flag left over after a disconnect does not show.
        /// </summary>
        public Visibility IsBusyVisibility
        {
            get { return DisplayManager.DisplayHostSession.IsConnected && DisplayManager.IsBusy ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Clipboard access is allowed unless the repository's policies turn it off, including when
        /// there are no policies.
        /// </summary>
        public bool IsClipboardAccessAllowed => Repository.Policies?.ClipboardFeature ?? true;

        /// <summary>
        /// Looks for a tab-stop control on the active screen and then on the master screen. It
        /// returns true only when neither has one, or when there is no screen at all.
        /// </summary>
        public bool IsTabStop
        {
            get
            {
                var activeScreen = DisplayManager.ActiveScreen;
                var @field = activeScreen?.Controls.FirstOrDefault(c => c.TabStop);
                if (@field == null)
                {
                    activeScreen = DisplayManager.MasterScreen;
                    @field = activeScreen?.Controls.FirstOrDefault(c => c.TabStop);
                }
                return @field == null;
            }
        }

        public int Left
        {
            get { return m_Left; }
            set { SetProperty(ref m_Left, value, "Left"); }
        }

        public Visibility ThrobberVisibility
        {
            get { return m_ThrobberVisibility; }
            set { SetProperty(ref m_ThrobberVisibility, value, "ThrobberVisibility"); }
        }


        public string MailToolTip
        {
            get
            {
                return DisplayManager.DisplayHostSession.HasMsgWaiting ? UIStrings.ClickHereForMail : UIStrings.NoMail;
            }
        }

        /// <summary>
        /// The text depends only on IsOverType. The OnPropertyChanged override raises it and
        /// OverTypeToolTip whenever IsOverType is raised.
        /// </summary>
        public string OverTypeMode
        {
            get { return (IsOverType) ? "OVR" : "INS"; }
        }

        public string OverTypeToolTip
        {
            get { return (IsOverType) ? UIStrings.OvertypeIsOn : UIStrings.OvertypeIsOff; }
        }

        /// <summary>
        /// Busy counts either client or host activity. A secure printer session with a valid
        /// certificate uses the secure images. Secure without a valid certificate, or not secure,
        /// uses the plain printer images; the display side's insecure images are not used here.
        /// </summary>
        public ImageSource PrinterImage
        {
            get
            {
                string imageName = "lookStatusBarPrinterDisconnectedImage";
                if (PrinterSession.IsConnected)
                {
                    bool isBusy = PrinterSession.IsClientBusy || PrinterSession.IsHostBusy;
                    if (PrinterSession.IsSecure)
                    {
                        if (PrinterCertificate != null && PrinterCertificate.IsValid)
                        {
                            imageName = isBusy ? "lookStatusBarPrinterSecureBusyImage" : "lookStatusBarPrinterSecureImage";
                        }
                        else
                        {
                            imageName = isBusy ? "lookStatusBarPrinterBusyImage" : "lookStatusBarPrinterImage";
                        }
                    }
                    else
                    {
                        imageName = isBusy ? "lookStatusBarPrinterBusyImage" : "lookStatusBarPrinterImage";
                    }
                }

                return ResourceHelper.LoadImage(imageName, "lookUnknownImage");
            }
        }

        public string PrinterToolTip
        {
            get
            {
                if (!PrinterSession.IsConnected)
                {
                    return UIStrings.PrinterNotConnected;
                }

                return UIStrings.PrinterPropertiesToolTip;
            }
        }

        /// <summary>
        /// Read from settings on each access, so it picks up a skin change after ReloadSettings.
        /// </summary>
        public string RuntimeSkin
        {
            get
            {
                return Settings.Display.Skin;
            }
        }

        /// <summary>
        /// Created on first use and subscribed to ConnectionChosen once. Reading CanSave or
        /// ExecuteSave also creates it, because both check IsOpen first.
        /// </summary>
        public SelectConnectionRevealerViewModel SelectConnectionViewModel
        {
            get
            {
                if (m_SelectConnectionViewModel != null)
                    return m_SelectConnectionViewModel;

                m_SelectConnectionViewModel = new SelectConnectionRevealerViewModel(Solution.Repository, Solution.Settings, LicenseProvider, ModalDialogService);
                m_SelectConnectionViewModel.ConnectionChosen += OnConnectionChosen;

                return m_SelectConnectionViewModel;
            }
        }

        /// <summary>
        /// Returns false when the command line asks for quiet mode or there are no command line
        /// parameters. Otherwise it uses the splash screen preference, which defaults to true when
        /// settings or preferences are missing.
        /// </summary>
        public bool ShowSplashScreen
        {
            get
            {
                if (CommandLineParameters?.Quiet ?? true)
                    return false;

                return Settings?.Preferences?.SplashScreen ?? true;
            }
        }

        /// <summary>
        /// The toolbar is hidden by the HideTool or HideAll flags. The status bar and function key
        /// bar below also honour their full-screen variants.
        /// </summary>
        public Visibility ToolBarVisibility
        {
            get
            {
                // hide Toolbars

                if (CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideTool) ||
                    CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideAll))
                {
                    return Visibility.Collapsed;

                }
                return Visibility.Visible;

            }
        }

        public Visibility StatusBarVisibility
        {
            get
            {
                // hide Status  
                if (CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideStatus) ||
                    CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideStatusFullScreen) ||
                    CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideAll))
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;

            }
        }

        public bool HideFunctionKeyBar
        {
            get
            {
                // hide FN keybar
                if (CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideFunctionKeys) ||
                    CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideFunctionKeysFullScreen) ||
                    CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideAll))
                {
                    return true;
                }

                return false;
            }
        }

        public int Top
        {
            get { return m_Top; }
            set { SetProperty(ref m_Top, value, "Top"); }
        }

        /// <summary>
        /// Visible only while the transaction recorder window exists and is recording.
        /// OnTransactionRecorderWindowPropertyChanged raises this property when recording starts or
        /// stops.
        /// </summary>
        public Visibility IsRecordingVisibility
        {
            get
            {
                if (TransactionRecorderWindow != null && TransactionRecorderWindow.IsRecording)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public ViewModelBase OverlayView
        {
            get { return m_OverlayView; }
            set { SetProperty(ref m_OverlayView, value, "OverlayView"); }
        }

        public int Width
        {
            get { return m_Width; }
            set { SetProperty(ref m_Width, value, "Width"); }
        }

        /// <summary>
        /// A background colour given on the command line wins. Otherwise the application's
        /// lookStatusBarBrush resource is used, and WPF's FindResource throws if that key does not
        /// exist.
        /// </summary>
        public Brush StatusBarBackColor
        {
            get
            {
                if (CommandLineParameters.BackColor != null)
                {
                    return CommandLineParameters.BackColor.ToSolidColorBrush();
                }
                return (Brush) Application.Current.FindResource("lookStatusBarBrush");
            }
        }

        public Visibility Visibility
        {
            get { return m_Visibility; }
            set { SetProperty(ref m_Visibility, value, "Visibility"); }
        }

        /// <summary>
        /// The order matters. Services are stored before any handler can run, and commands are
        /// registered before the display manager view model is built. The session events are wired
        /// before the save helper, web help and licence state are set. RegisterCommands is virtual
        /// and runs here, before any derived constructor body.
        /// </summary>
        public SessionViewModel(
            IRuntimeSolution solution,
            DisplayManager displayManager,
            ISession session,
            IPrinterHostSession printerSession,
            IRuntimeEnvironment runtimeEnvironment,
            IEventQueue eventQueue,
            IClipboard clipboard,
            IKeyboardBuffer keyboardBuffer,
            ILicenseProvider licenseProvider,
            IModalDialogService modalDialogService,
            IModelessDialogService modelessDialogService,
            IMessageBoxService messageBoxService,
            IFileDialogService fileDialogService,
            IPrintService printService,
            IMessagePopup messagePopup,
            IRuntimeMenusViewModel menus,
            CommandLineParameters commandLineParameters,
            RecognitionConfiguration recognitionConfiguration)
        {
            Solution = solution;
            LicenseProvider = licenseProvider;
            CommandLineParameters = commandLineParameters;
            DisplayManager = displayManager;
            Session = session;
            PrinterSession = printerSession;
            RuntimeEnvironment = runtimeEnvironment;
            EventQueue = eventQueue;
            Clipboard = clipboard;
            ModalDialogService = modalDialogService;
            ModelessDialogService = modelessDialogService;
            MessageBoxService = messageBoxService;
            FileDialogService = fileDialogService;
            PrintService = printService;
            MessagePopup = messagePopup;
            Menus = menus;
            RecognitionConfiguration = recognitionConfiguration;

            // Runtime script errors and event queue errors both end up as popup messages, and the
            // runtime error handler tells the runtime to ignore the error and continue.
            RuntimeEnvironment.Error += OnRuntimeEnvironmentError;
            EventQueue.Error += OnEventQueueError;
            KeyboardBuffer = keyboardBuffer;
            // Every key that goes through the keyboard buffer is offered to OnProcessKeystroke
            // first, so local keys, shortcuts and mnemonics are handled there.
            KeyboardBuffer.ProcessKeystroke += OnProcessKeystroke;

            RegisterCommands();
            // Fills the function key menu for whatever screen is active at construction. Later
            // changes come from OnDisplayManagerActiveScreenChanged.
            UpdateFunctionKeyMenuItems(DisplayManager.ActiveScreen);

            DisplayManagerViewModel = new DisplayManagerViewModel(DisplayManager, this, Solution.Settings, Dispatcher, RuntimeEnvironment.Globals, CommandLineParameters);

            // These display manager events are handled directly on the raising thread, unlike the
            // host session events below, which are queued to the dispatcher.
            DisplayManager.BusyStateChanged += OnDisplayManagerBusyStateChanged;
            DisplayManager.StatusChanged += OnSessionStatusChanged;
            DisplayManager.ActiveScreenChanged += OnDisplayManagerActiveScreenChanged;
            DisplayManager.CalculatePropertyError += OnDisplayManagerCalculatePropertyError;

            // Host session events are wrapped in Dispatcher.BeginInvoke, so the handlers, which
            // raise property changes and touch the overlay, run on the dispatcher and not on the
            // connection's thread.
            DisplayManager.DisplayHostSession.ClientBusyStateChanged += (busy) => Dispatcher.BeginInvoke(new ClientBusyStateChangedHandler(OnSessionClientBusyChanged), busy);
            DisplayManager.DisplayHostSession.Connecting += (connection) => Dispatcher.BeginInvoke(new ConnectingHandler(OnSessionConnecting), connection);
            DisplayManager.DisplayHostSession.Connected += (connection) => Dispatcher.BeginInvoke(new ConnectedHandler(OnSessionConnected), connection);
            DisplayManager.DisplayHostSession.ConnectFailed += (connection, exceptionDispatchInfo) => Dispatcher.BeginInvoke(new ConnectFailedHandler(OnSessionConnectFailed), connection, exceptionDispatchInfo);
            DisplayManager.DisplayHostSession.Disconnected += (connection, exceptionDispatchInfo) => Dispatcher.BeginInvoke(new DisconnectedHandler(OnSessionDisconnected), connection, exceptionDispatchInfo);
            // Certificate verification is not queued, because the connection waits for a true or
            // false answer. VerifyCertificateInternal marshals its own dialog with a synchronous
            // Invoke instead.
            DisplayManager.DisplayHostSession.VerifyCertificate += OnVerifyCertificate;
            DisplayManager.DisplayHostSession.BatchEndReached += OnBatchFileEndReached;

            // The printer's Connected event feeds both the printer status handler and, further
            // down, the shared connect-progress handlers. Its Connecting and ConnectFailed events
            // do the same, so a printer connection drives the progress overlay too.
            PrinterSession.Connected += (connection) => Dispatcher.BeginInvoke(new ConnectedHandler(OnPrinterSessionConnected), connection);
            PrinterSession.SessionStatusChanged += (statusIndicators) => Dispatcher.BeginInvoke(new StatusChangedHandler(OnPrinterSessionStatusChanged), statusIndicators);
            PrinterSession.ClientBusyStateChanged += (busy) => Dispatcher.BeginInvoke(new ClientBusyStateChangedHandler(OnPrinterSessionClientBusyChanged), busy);
            PrinterSession.Disconnected += (connection, exceptionDispatchInfo) => Dispatcher.BeginInvoke(new DisconnectedHandler(OnPrinterSessionDisconnected), connection, exceptionDispatchInfo);
            PrinterSession.VerifyCertificate += OnVerifyPrinterCertificate;
            PrinterSession.Connecting += (connection) => Dispatcher.BeginInvoke(new ConnectingHandler(OnSessionConnecting), connection);
            PrinterSession.Connected += (connection) => Dispatcher.BeginInvoke(new ConnectedHandler(OnSessionConnected), connection);
            PrinterSession.ConnectFailed += (connection, exceptionDispatchInfo) => Dispatcher.BeginInvoke(new ConnectFailedHandler(OnSessionConnectFailed), connection, exceptionDispatchInfo);

            // Changes synced into the repository renew the open screens. ReleaseWindowResources
            // removes this subscription when the window closes.
            Repository.SyncRecordUpdated += OnRepositorySyncRecordUpdated;

            ConsoleWindow = new ConsoleWindowViewModel(RuntimeEnvironment);
            // SaveLastScreen comes from the command line. The other save options are set later by
            // ExecuteSave from the save dialog.
            SaveScreenHelper = new SaveScreenHelper(DisplayManager, MessageBoxService, Dispatcher) {SaveLastScreen = CommandLineParameters.SaveLastScreen};

            // Web help failures are reported through ShowPopupError, so they appear as error
            // popups in this session.
            ShowWebHelp = new ShowWebHelpHelper(ShowPopupError);
            if (CommandLineParameters.IsRecordingUsage)
            {
                UsageRecorder = new UsageRecorder(DisplayManager, Solution, null);
            }

            UpdateStateFromLicense();

            Solution.RepositoryLoadError += OnRepositoryLoadError;
        }

        public DelegateCommand CloseMessagePopupCommand { get; private set; }
        public DelegateCommand OpenConsoleCommand { get; private set; }
        public DelegateCommand BatchModePreviousCommand { get; protected set; }
        public DelegateCommand BatchModeNextCommand { get; protected set; }

        #region Open and Close HostFile

        /// <summary>
        /// ShowFileOpenDialog returns true when no path was chosen, so a cancelled dialog ends here
        /// without opening anything.
        /// </summary>
        public void ExecuteOpenHostFile()
        {
            if (ShowFileOpenDialog("Select a host file", out var filePath))
                return;

            ExecuteOpenHostFile(filePath);
        }

        /// <summary>
        /// A remote display connection has to be closed before a local file can be opened. If the
        /// disconnect confirmation is refused, or the session is still connected afterwards, the
        /// open is abandoned.
        /// </summary>
        private void ExecuteOpenHostFile(string hostFileName)
        {
            if (DisplayManager.DisplayHostSession.IsConnectedRemotely)
            {
                if (!ExecuteDisconnect(DisconnectOption.DisconnectDisplayHost))
                    return;

                if (DisplayManager.DisplayHostSession.IsConnectedRemotely) // skip if the user cancelled the disconnect (and we are still connected)
                    return;
            }

            using (new WaitCursor())
            {
                try
                {
                    // Any exception in this block is shown in a popup that replaces the current
                    // one. OpenHostFile is then raised with Removed so listeners can drop the
                    // path, and the batch mode indicators are only refreshed on success.
                    Dispatcher.Run(() => DisplayManager.OpenFileAsync(hostFileName));
                    OpenHostFile?.Invoke(this, new OpenHostFileArgs(hostFileName, OpenFileChange.Added));
                    OnPropertyChanged(nameof(BatchModeVisibility));
                    OnPropertyChanged(nameof(BatchModePosition));
                }
                catch (Exception e)
                {
                    MessagePopup.Replace("Open File Error", "{lookErrorImage}", new RuntimeMessageContent(Session.Name, e.Message));
                    OpenHostFile?.Invoke(this, new OpenHostFileArgs(hostFileName, OpenFileChange.Removed));
                }
            }
        }

        /// <summary>
        /// Raised when a batch file reaches its end. It shows an information popup with just the
        /// batch file's name, not its full path.
        /// </summary>
        private void OnBatchFileEndReached()
        {
            string title = UIStrings.BatchFile;
            string message = string.Format(UIStrings.EndOfBatchFile, Path.GetFileName(DisplayManager.DisplayHostSession.BatchFile) );
            ShowPopupMessage(title, message);
        }

        #endregion

        #region CloseHostFileCommand

        /// <summary>
        /// Closing only applies to a local file session that has an active screen. After CloseFile
        /// the batch indicator is refreshed because batch mode ends with it.
        /// </summary>
        public bool CanCloseHostFile => DisplayManager.DisplayHostSession != null && DisplayManager.DisplayHostSession.IsConnectedLocally && DisplayManager.ActiveScreen != null;

        public void ExecuteCloseHostFile()
        {
            DisplayManager.DisplayHostSession.CloseFile();
            OnPropertyChanged(nameof(BatchModeVisibility));
        }

        #endregion

        #region Save Command

        /// <summary>
        /// While the connection revealer is open, Save saves that panel instead of a screen.
        /// Otherwise a screen can be saved only when its host screen has a presentation space.
        /// </summary>
        public bool CanSave
        {
            get
            {
                if (SelectConnectionViewModel.IsOpen)
                    return SelectConnectionViewModel.CanSave;

                return DisplayManager.ActiveScreen != null && DisplayManager.ActiveScreen.HostScreen.HasPS;
            }
        }

        /// <summary>
        /// Only an explicit false from the save dialog cancels; true or null continues. The
        /// dialog's choices are copied into the save helper before Save runs, so a chosen auto-save
        /// applies from this first save on.
        /// </summary>
        public void ExecuteSave()
        {
            if (SelectConnectionViewModel.IsOpen)
            {
                SelectConnectionViewModel.Save();
                return;
            }

            var suggestedFileName = DisplayManager.ActiveScreen.Title;
            var viewModel = new SaveScreensDialogViewModel(FileDialogService, suggestedFileName) { FileDirectory = SaveScreenHelper.SaveDirectory, FileExt = SaveScreenHelper.SaveExtension};

            Nullable<bool> dialogResult = ModalDialogService.ShowDialog(viewModel);
            if (dialogResult == false)
                return;

            SaveScreenHelper.SaveDirectory = viewModel.FileDirectory;
            SaveScreenHelper.SaveExtension = viewModel.FileExt;
            SaveScreenHelper.ContinuousSave = viewModel.AutoSaveScreen;
            SaveScreenHelper.NotifySaveScreen = viewModel.NotifySaveScreen;
            
            SaveScreenHelper.Save(DisplayManager.ActiveScreen, viewModel.SaveFileName);
            // The stop button and the title marker both follow ContinuousSave. RuntimeTitle is
            // raised only when auto-save was turned on, and ExecuteStopAutoSave raises it when it
            // is turned off.
            ToolBars.ShowStopAutoSave = SaveScreenHelper.ContinuousSave;

            if (SaveScreenHelper.ContinuousSave)
            {
                OnPropertyChanged("RuntimeTitle");
            }
        }

        #endregion

        #region Stop Auto Save Command

        public bool CanStopAutoSave => SaveScreenHelper.ContinuousSave;

        public void ExecuteStopAutoSave()
        {
            SaveScreenHelper.ContinuousSave = false;
            ToolBars.ShowStopAutoSave = false;
            OnPropertyChanged("RuntimeTitle");
        }

        #endregion

        #region Print Command

        public bool CanPrint => DisplayManager.MasterScreen != null || DisplayManager.ActiveScreen != null;

        /// <summary>
        /// Prints the master screen if there is one, and otherwise the active screen. The format is
        /// Auto in graphical mode and Text otherwise. A screen without a presentation space is
        /// always printed with Auto.
        /// </summary>
        public void ExecutePrint()
        {
            var screen = DisplayManager.MasterScreen ?? DisplayManager.ActiveScreen;
            var printFormat = DisplayManager.DisplayMode == DisplayMode.Graphical ? PrintFormat.Auto : PrintFormat.Text;

            if (screen?.HasPs == false)
                printFormat = PrintFormat.Auto;

            PrintService.Print(printFormat, screen);
        }

        #endregion Print Command       
      
        #region BatchModePreviousCommand

        /// <summary>
        /// Batch paging is done by sending PageUp or PageDown to the local host, which moves
        /// through the batch file itself.
        /// </summary>
        private void ExecuteBatchModePrevious()
        {
            DisplayManager.DisplayHostSession.SendKey(VirtualKey.PageUp);
        }

        /// <summary>
        /// Previous is enabled only in batch mode past the first entry, that is when the index is
        /// above 0.
        /// </summary>
        private bool CanBatchModePrevious
        {
            get
            {
                if (IsBatchMode)
                {
                    if (DisplayManager.DisplayHostSession.Host is ILocalHost host)
                    {
                        return host.BatchFileIndex > 0;
                    }
                }
                return false;
            }
        }

        #endregion

        #region BatchModeNextCommand

        private void ExecuteBatchModeNext()
        {
            DisplayManager.DisplayHostSession.SendKey(VirtualKey.PageDown);
        }

        /// <summary>
        /// Next is enabled while the index is below count minus 1. For example, with 5 entries it
        /// is enabled for indexes 0 to 3 and disabled on index 4.
        /// </summary>
        private bool CanBatchModeNext
        {
            get
            {
                if (IsBatchMode)
                {
                    if (DisplayManager.DisplayHostSession.Host is ILocalHost host)
                    {
                        return host.BatchFileIndex < host.BatchFileCount - 1;
                    }
                }
                return false;
            }
        }

        #endregion

        #region CloseMessageCommand

        private void ExecuteCloseMessagePopup()
        {
            MessagePopup.IsOpen = false;
        }

        /// <summary>
        /// Used as the CanExecute of CloseMessagePopupCommand, so the close command is only active
        /// while the popup is open.
        /// </summary>
        private bool CanCloseMessagePopup
        {
            get
            {
                return MessagePopup.IsOpen;
            }
        }

        #endregion CloseMessageCommand

        #region ConnectCommand

        /// <summary>
        /// With no connection it opens the connection revealer for the user to pick one. The
        /// revealer's ConnectionChosen event then comes back through OnConnectionChosen, which a
        /// given connection also uses directly.
        /// </summary>
        public void ExecuteConnect(Connection connection = null)
        {
            if (connection == null) // Open the display properties dialog
            {
                SelectConnectionViewModel.IsOpen = true;
                return;
            }

            OnConnectionChosen(connection);
        }

        #endregion

        #region DisconnectCommand

        public bool CanDisconnect
        {
            get
            {
                return DisplayManager.DisplayHostSession.IsConnected || PrinterSession.IsConnected;
            }
        }

        /// <summary>
        /// Picks the option from what is connected: both sessions, then display only, and otherwise
        /// printer. The printer option is also used when nothing is connected.
        /// </summary>
        public bool ExecuteDisconnect()
        {
            if (DisplayManager.DisplayHostSession.IsConnected && PrinterSession.IsConnected)
                return ExecuteDisconnect(DisconnectOption.DisconnectBothSessions);
            if (DisplayManager.DisplayHostSession.IsConnected)
                return ExecuteDisconnect(DisconnectOption.DisconnectDisplayHost);
            return ExecuteDisconnect(DisconnectOption.DisconnectPrinterHost);
        }

        /// <summary>
        /// Returns false only when the user cancels a confirmation. Otherwise it disconnects and
        /// returns true, including when the chosen session was not connected.
        /// </summary>
        public bool ExecuteDisconnect(DisconnectOption disconnectOption)
        {
            if (((disconnectOption == DisconnectOption.DisconnectDisplayHost) && DisplayManager.DisplayHostSession.IsConnected) ||
                ((disconnectOption == DisconnectOption.DisconnectPrinterHost) && PrinterSession.IsConnected))
            {
                // Confirmation for a single session depends on the ConfirmDisconnect preference
                // and on a known connection. Without a connection object it disconnects without
                // asking.
                if (Settings.Preferences.ConfirmDisconnect)
                {
                    var connection = disconnectOption == DisconnectOption.DisconnectDisplayHost ? DisplayManager.DisplayHostSession.Connection : PrinterSession.Connection;
                    if (connection != null)
                    {
                        var viewModel = new ConfirmationDialogViewModel(RuntimeTitle, string.Format(UIStrings.ConfirmDisconnect, connection.Name), UIStrings.Disconnect, UIStrings.Cancel, true);

                        Nullable<bool> dialogResult = ModalDialogService.ShowDialog(viewModel);
                        if (dialogResult == false)
                            return false;
                    }
                }
            }
            else if (disconnectOption == DisconnectOption.DisconnectBothSessions &&
                     DisplayManager.DisplayHostSession.IsConnected &&
                     Settings.Preferences.ConfirmDisconnect)
            {
                // For both sessions the user picks what to disconnect. The checks run in order and
                // each one overwrites the last, so when several flags are set, DisconnectBoth wins
                // over printer and printer wins over display.
                var dialogViewModel = new DisconnectDialogViewModel();
                Nullable<bool> dialogResult = ModalDialogService.ShowDialog(dialogViewModel);
                if (dialogResult == false)
                    return false;

                if (dialogViewModel.DisconnectDisplay)
                {
                    disconnectOption = DisconnectOption.DisconnectDisplayHost;
                }

                if (dialogViewModel.DisconnectPrinter)
                {
                    disconnectOption = DisconnectOption.DisconnectPrinterHost;
                }

                if (dialogViewModel.DisconnectBoth)
                {
                    disconnectOption = DisconnectOption.DisconnectBothSessions;
                }
            }

            // The disconnect runs through the application object under a wait cursor. Afterwards
            // the mode, locale and batch indicators are refreshed, because the active screen may
            // have gone.
            using (new WaitCursor())
            {
                RuntimeEnvironment.Globals.AppObject().Disconnect(disconnectOption);
                UpdatePresentationContainer();
                OnPropertyChanged(nameof(BatchModeVisibility));
            }
            return true;
        }

        #endregion

        #region LoadInDesignerCommand

        public void DoLoadInDesigner()
        {
            OpenScreen(FormViewMode.DesignerView);
        }

        /// <summary>
        /// Designer loading is allowed with a master screen, or with an active screen that is not a
        /// dummy screen.
        /// </summary>
        public bool CanLoadInDesigner
        {
            get
            {
                return (DisplayManager.MasterScreen != null) ||
                       (DisplayManager.ActiveScreen != null && DisplayManager.ActiveScreen.IsDummy == false);
            }
        }

        #endregion

        #region LoadInIdentifyCommand

        public void DoLoadInIdentify()
        {
            OpenScreen(FormViewMode.IdentifyView);
        }

        /// <summary>
        /// Identify needs the active screen's presentation space, because OpenScreen passes a copy
        /// of its host screen data.
        /// </summary>
        public bool CanLoadInIdentify => DisplayManager.ActiveScreen?.HasPs ?? false;

        #endregion

        #region ToggleViewCommand

        /// <summary>
        /// Returns false when there is no screen, when the screen was added or generated, or when
        /// recognition works on the presentation space, either set on the screen or taken from the
        /// global configuration.
        /// </summary>
        public bool CanToggleView()
        {
            var screen = DisplayManager.ActiveScreen;

            if (screen == null)
                return false;

            if (screen.Added || screen.IsGeneratedForm)
                return false;

            if (screen.HostScreen.RecogLevel == RecognitionLevel.ComparePresentationSpace ||
                screen.HostScreen.RecogLevel == RecognitionLevel.Presentation)
                return false;

            // A host screen level of Global means the level is not set on the screen, so the global
            // recognition configuration decides instead.
            if (screen.HostScreen.RecogLevel == RecognitionLevel.Global)
            {
                if (RecognitionConfiguration.RecogLevel == RecognitionLevel.ComparePresentationSpace || RecognitionConfiguration.RecogLevel == RecognitionLevel.Presentation)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Flips the display manager's stored mode and keeps the emulator toolbar button's checked
        /// state in step. The DisplayMode property still prefers the active screen's own type when
        /// one is active.
        /// </summary>
        public void ExecuteToggleView()
        {
            DisplayManager.DisplayMode = DisplayManager.DisplayMode == DisplayMode.Graphical ? DisplayMode.Emulator : DisplayMode.Graphical;
            ToolBars.EmulatorToolBarItem.IsChecked = DisplayManager.DisplayMode == DisplayMode.Emulator;

            OnPropertyChanged(nameof(GraphicalVisibility));
            OnPropertyChanged(nameof(EmulatorVisibility));
            OnPropertyChanged(nameof(OverTypeMode));
            OnPropertyChanged(nameof(OverTypeToolTip));
        }

        #endregion

        #region ShowDisplayPropertiesCommand

        public bool CanShowDisplayProperties()
        {
            return DisplayManager.ActiveScreen != null;
        }

        /// <summary>
        /// Works as a toggle. A second call while the panel is open closes it, and the Closed
        /// handler then clears OverlayView. The panel receives the current display certificate,
        /// which may be null.
        /// </summary>
        public void ExecuteShowDisplayProperties()
        {
            var viewModel = OverlayView as DisplayPropertiesViewModel;
            if (viewModel != null)
            {
                viewModel.IsOpen = false;
                return;
            }

            OverlayView = viewModel = new DisplayPropertiesViewModel(Repository, DisplayManager, DisplayCertificate);
            viewModel.Closed += (sender, e) =>
            {
                OverlayView = null;
            };

            viewModel.IsOpen = true;
        }

        #endregion

        #region ShowPrinterPropertiesCommand

        public bool CanShowPrinterProperties()
        {
            return PrinterSession.IsConnected;
        }

        /// <summary>
        /// Same toggle pattern as the display properties, using the printer session and its
        /// certificate.
        /// </summary>
        public void ExecuteShowPrinterProperties()
        {
            var viewModel = OverlayView as PrinterPropertiesViewModel;
            if (viewModel != null)
            {
                viewModel.IsOpen = false;
                return;
            }

            OverlayView = viewModel = new PrinterPropertiesViewModel(Repository, PrinterSession, PrinterCertificate);
            viewModel.Closed += (sender, e) =>
            {
                OverlayView = null;
            };

            viewModel.IsOpen = true;
        }

        #endregion

        #region ShowMailStatusCommand

        public bool CanShowMailStatus()
        {
            return DisplayManager.DisplayHostSession.HasMsgWaiting;
        }

        /// <summary>
        /// Asks the host for its waiting messages through a system request. It is enabled only
        /// while a message is waiting.
        /// </summary>
        public void ExecuteShowMailStatus()
        {
            DisplayManager.DisplayHostSession.SysReq(SysReqOptions.GetOISMessages);
        }

        #endregion

        #region ShowErrorStatusCommand

        /// <summary>
        /// The first field on the active screen whose host field type is ErrorMessage. The help and
        /// message paging keys are sent to it.
        /// </summary>
        private IField ErrorMessageField
        {
            get
            {
                var screen = DisplayManager.ActiveScreen;
                if (screen == null)
                    return null;
                return screen.Fields.FirstOrDefault(@field => @field.HostField.Type == FieldType.ErrorMessage);
            }
        }

        /// <summary>
        /// Requires the host not to be busy, in addition to an error message field existing.
        /// </summary>
        private bool ErrorMessageFieldAvailable
        {
            get
            {
                return !DisplayManager.DisplayHostSession.IsHostBusy && ErrorMessageField != null;
            }
        }

        public bool CanShowErrorStatus()
        {
            return ErrorMessageFieldAvailable && DisplayManager.DisplayHostSession.IsLocked;
        }

        /// <summary>
        /// Showing the error status sends the same help key as the message help command.
        /// </summary>
        public void ExecuteShowErrorStatus()
        {
            ExecuteMessageHelp();
        }

        #endregion

        #region MessageHelpCommand

        public bool CanDoMessageHelp()
        {
            return !DisplayManager.IsBusy && ErrorMessageFieldAvailable;
        }

        /// <summary>
        /// A failed key send is reported in a popup that replaces the current one, instead of
        /// escaping to the command.
        /// </summary>
        public void ExecuteMessageHelp()
        {
            try
            {
                var field = ErrorMessageField;
                if (field != null)
                    DisplayManager.SendKey(VirtualKey.Help, field, null);
            }
            catch (Exception e)
            {
                MessagePopup.Replace("Session Error", "{lookNetworkErrorImage}", new RuntimeMessageContent(Session.Name, $"Unable to send key '{VirtualKey.Help}'.\n{e.Message}"));
            }
        }

        #endregion

        #region PreviousMessageCommand

        public bool CanDoPreviousMessage()
        {
            return !DisplayManager.IsBusy && ErrorMessageFieldAvailable;
        }

        public void ExecutePreviousMessage()
        {
            try
            {
                var field = ErrorMessageField;
                if (field != null)
                    DisplayManager.SendKey(VirtualKey.PageUp, field, null);
            }
            catch (Exception e)
            {
                MessagePopup.Replace("Session Error", "pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/General/ConnectError.png", new RuntimeMessageContent(Session.Name, $"Unable to send key '{VirtualKey.PageUp}'.\n{e.Message}"));
            }
        }

        #endregion

        #region NextMessageCommand

        /// <summary>
        /// Unlike previous, next also needs the host screen to report that more error messages
        /// follow.
        /// </summary>
        public bool CanDoNextMessage()
        {
            return ErrorMessageFieldAvailable && !DisplayManager.IsBusy
                   && (DisplayManager.ActiveScreen?.HostScreen.HasErrorMore ?? false);
        }

        public void ExecuteNextMessage()
        {
            try
            {
                var field = ErrorMessageField;
                if (field != null)
                    DisplayManager.SendKey(VirtualKey.PageDown, field, null);
            }
            catch (Exception e)
            {
                MessagePopup.Replace("Session Error", "{lookNetworkErrorImage}", new RuntimeMessageContent(Session.Name, $"Unable to send key '{VirtualKey.PageDown}'.\n{e.Message}"));
            }
        }

        #endregion

        #region ToggleOvertypeCommand

        public bool CanToggleOvertype
        {
            get
            {
                return DisplayManager.ActiveScreen != null;
            }
        }

        public void ExecuteToggleOvertype()
        {
            IsOverType = !IsOverType;
        }

        #endregion

        #region TransactionRecorderCommand

        /// <summary>
        /// Kept while its window is open. The WindowClosed handler clears it, and
        /// ExecuteTransactionRecorder also treats a closed window as gone.
        /// </summary>
        public TransactionRecorderWindowViewModel TransactionRecorderWindow { get; private set; }

        /// <summary>
        /// These two methods are passed to the recorder window as factories, not as instances, so
        /// the window decides when a player or recorder is built.
        /// </summary>
        private ITransactionPlayer CreateTransactionPlayer()
        {
            return new TransactionPlayer(DisplayManager, EventQueue, RuntimeEnvironment.Globals, Solution.Repository.Transactions, Dispatcher);
        }

        private TransactionRecorder.TransactionRecorder CreateTransactionRecorder()
        {
            return new TransactionRecorder.TransactionRecorder(DisplayManager, Dispatcher);
        }

        public bool CanDoTransactionRecorder()
        {
            return true;
        }

        /// <summary>
        /// Reuses the existing recorder window unless it is null or closed. A new window gets
        /// handlers that clear the reference when it closes and update the recording indicator.
        /// </summary>
        public void ExecuteTransactionRecorder()
        {
            if (TransactionRecorderWindow == null || TransactionRecorderWindow.IsWindowClosed)
            {
                TransactionRecorderWindow =
                    new TransactionRecorderWindowViewModel(this, CreateTransactionPlayer, CreateTransactionRecorder, Clipboard, Solution.UserSettings, Solution.Repository, DisplayManager);
                TransactionRecorderWindow.WindowClosed += (sender, args) => {
                    TransactionRecorderWindow = null;
                };
                TransactionRecorderWindow.PropertyChanged += OnTransactionRecorderWindowPropertyChanged;
            }

            ModelessDialogService.Show(TransactionRecorderWindow);
        }

        private void OnTransactionRecorderWindowPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "IsRecording")
            {
                OnPropertyChanged("IsRecordingVisibility");
            }
        }

        #endregion

        public void ExecuteOpenConsole()
        {
            ModelessDialogService.Show(ConsoleWindow);
        }

        /// <summary>
        /// Only an explicit false from the macro dialog cancels. The chosen name, which may carry a
        /// label, runs without stepping into the debugger.
        /// </summary>
        public void ExecuteStartMacro()
        {
            var viewModel = new StartMacroDialogViewModel(Solution.RunnableManager);
            Nullable<bool> dialogResult = ModalDialogService.ShowDialog(viewModel);
            if (dialogResult == false)
                return;

            Run(viewModel.RunnableAndLabel, false);
        }

        /// <summary>
        /// Runnables can run only while the display session's client is not busy.
        /// OnProcessKeystroke checks the same condition before matching shortcuts.
        /// </summary>
        public bool CanRunRunnable => !DisplayManager.DisplayHostSession.IsClientBusy;

        public void ExecuteRunRunnable(object param)
        {
            Run((string) param, false);
        }

        public bool CanFunctionKey => CanProcessKeyboardKeys;

        /// <summary>
        /// Parameters that are not an AidKey are ignored. An AidKey is converted to a VirtualKey
        /// and queued like a typed key.
        /// </summary>
        public void ExecuteFunctionKey(object param)
        {
            if (param is AidKey)
            {
                var aidKey = (AidKey) param;
                KeyboardBuffer.Add((VirtualKey)aidKey);
            }
        }

        /// <summary>
        /// Keys bound to the pre-process check need only a connection. The other keyboard commands
        /// also need the client not to be busy.
        /// </summary>
        public bool CanPreProcessKeyboardKeys => DisplayManager.DisplayHostSession.IsConnected;

        public bool CanProcessKeyboardKeys => DisplayManager.DisplayHostSession.IsConnected && !DisplayManager.DisplayHostSession.IsClientBusy;

        public void ExecuteKeyboardKeys(string keys)
        {
            KeyboardBuffer.Add(keys);
        }

        /// <summary>
        /// Duplicates into the focused text field, or into the active host cell of a data grid. It
        /// then either submits Enter or tabs on, depending on the field's format word.
        /// </summary>
        private void SendDupKey()
        {
            var screen = DisplayManager.ActiveScreen;
            if (screen == null || screen.Added)
                return;

            // DataGrid cell handling
            var focus = DisplayManager.ActiveScreen?.ActiveControl;
            // Without a focused control an empty FieldFormatWord is used. The method then returns
            // on the null focus item before that word is read.
            var ffw = focus?.FFW ?? new FieldFormatWord();
            var focusItem = focus as ITextFacet;
            if (focus is DataGridField gridField)
            {
                if (gridField.ActiveCell is DataGridHostCell hostCell)
                {
                    ffw = hostCell.FFW;
                    focusItem = hostCell;
                }
            }

            if (focusItem == null)
                return;

            if (!ffw.IsDupEnable)
                return;

            // Removes the text from the caret onwards first, so the length check below counts only
            // the kept text.
            ClearTextFromCurrentCaretPositionToEnd();

            // fill with '–' (excluding last character of shift-editable field)
            int fillLength = focusItem.MaxLength;
            if (ffw.FieldShiftEdit == FieldShiftEditCodes.PureNumeric)
                --fillLength;
            int count = fillLength - focusItem.Text.Length;
            if (count > 0)
                focusItem.Text = focusItem.Text + new string('–', count);

            if (ffw.IsAutoEnter)
                screen.SubmitEvent(HostKey.Enter);
            else
                SendTabKey();
        }

        private void SendResetKey()
        {
            // Reset is sent only when the display view accepts input or the session is a local
            // file. Setting the active control to null and back re-applies the same control after
            // the reset.
            if (DisplayManagerViewModel.IsEnabled || DisplayManager.DisplayHostSession.IsConnectedLocally)
            {
                DisplayManager.SendKey(VirtualKey.Reset, null, null);

                var screen = DisplayManager.ActiveScreen;
                if (screen != null)
                {
                    var activeControl = screen.ActiveControl;
                    screen.SetActiveControl(null);
                    screen.SetActiveControl(activeControl);
                }
            }
        }

        /// <summary>
        /// If the host cursor is already at home, it sends OemSemicolon to the host. Otherwise it
        /// moves there locally: in emulator mode by moving the caret, and in graphical mode by
        /// activating the field at that offset.
        /// </summary>
        private void SendHomeFieldKey()
        {
            var screen = DisplayManager.ActiveScreen;
            if (screen == null || screen.Added)
                return;

            var cursorPositionAtHome = screen.HostScreen.HomeCursorPosition;

            // In graphical mode the host cursor position is first updated from the active control,
            // so the comparison uses the caret the user actually sees.
            if (DisplayMode == DisplayMode.Graphical)
                screen.ActiveControl?.UpdateHostCursorPosition();

            if (screen.HostScreen.CursorPosition == cursorPositionAtHome)
            {
                DisplayManager.SendKey(VirtualKey.OemSemicolon, null, null);
                return;
            }

            if (DisplayMode == DisplayMode.Emulator)
            {
                m_EmulatorViewModel.CaretOffset = cursorPositionAtHome;
                return;
            }

            var field = screen.FindFieldByOffset(cursorPositionAtHome);
            if (field != null)
            {
                screen.SetActiveControl(field);
            }
        }

        /// <summary>
        /// In emulator mode nothing is done here. Graphical mode clears from the caret to the line
        /// end through the focused editor.
        /// </summary>
        private void SendEraseEOF()
        {
            if (DisplayMode == DisplayMode.Emulator)
                return;

            ClearTextFromCurrentCaretPositionToEnd();
        }

        /// <summary>
        /// Applies WPF's SelectToLineEnd and then Delete to the element that has keyboard focus,
        /// which removes the text from the caret to the end of the line.
        /// </summary>
        private void ClearTextFromCurrentCaretPositionToEnd()
        {
            var focused = Keyboard.FocusedElement;
            if (focused != null)
            {
                EditingCommands.SelectToLineEnd.Execute(null, focused);
                EditingCommands.Delete.Execute(null, focused);
            }
        }

        /// <summary>
        /// Returns false in emulator mode, and for "Field -" on a field that is not numeric or pure
        /// numeric. Otherwise it clears the rest of the field, adds the minus sign when needed,
        /// tabs on and returns true.
        /// </summary>
        private bool SendFieldExit(string keystroke)
        {
            if (DisplayMode == DisplayMode.Emulator)
                return false;

            var screen = DisplayManager.ActiveScreen;
            var control = screen?.ActiveControl;
            var ffw = control?.FFW;
            var focusItem = control as ITextFacet;
            if (control is DataGridField gridField)
            {
                if (gridField.ActiveCell is DataGridHostCell hostCell)
                {
                    ffw = hostCell.FFW;
                    focusItem = hostCell;
                }
            }

            if (keystroke == "Field -")
            {
                if (!(ffw?.FieldShiftEdit == FieldShiftEditCodes.Numeric || ffw?.FieldShiftEdit == FieldShiftEditCodes.PureNumeric))
                {
                    return false;
                }
            }

            ClearTextFromCurrentCaretPositionToEnd();

            // Example: "Field -" on text "123" gives "123-". Empty text, or text that already
            // contains a minus sign, is left unchanged.
            if (keystroke == "Field -" && focusItem != null)
            {
                string text = focusItem.Text.Trim();
                if (!string.IsNullOrEmpty(text) && !text.Contains('-'))
                {
                    focusItem.Text = text + "-";
                }
            }

            SendTabKey();
            return true;
        }

        /// <summary>
        /// The tab is queued through the keyboard buffer, so it follows any keys already waiting
        /// there.
        /// </summary>
        private void SendTabKey()
        {
            KeyboardBuffer.Add("{Tab}");
        }

        /// <summary>
        /// The local help file comes from the repository's general settings, and nothing happens
        /// when none is set.
        /// </summary>
        private void LocalHelp()
        {
            int helpType = 3;

            var helpFileName = Solution.Repository.General.LocalHelp;
            if (!string.IsNullOrWhiteSpace(helpFileName))
            {
                RuntimeEnvironment.Globals.SystemObject()?.OpenHelp(helpFileName, helpType, 0);
            }
        }

        /// <summary>
        /// The format is Text in emulator mode and Auto otherwise, using the computed DisplayMode
        /// rather than the display manager's stored mode.
        /// </summary>
        private void LocalPrintScreen()
        {
            var printFormat = DisplayMode == DisplayMode.Emulator ? PrintFormat.Text : PrintFormat.Auto;
            RuntimeEnvironment.Globals.AppObject()?.Print((int)printFormat);
        }

        private void ExecuteShowSupport()
        {
            ModalDialogService.ShowDialog(new SupportDialogViewModel(LicenseProvider.License));
        }

        private void ExecuteHelpAbout()
        {
            ModalDialogService.ShowDialog(new HelpAboutDialogViewModel(LicenseProvider.License));
        }

        /// <summary>
        /// The popup title is the error's source, or a generic runtime error title. A positive
        /// error code is shown in decimal; zero or a negative one is shown as hex, for example 0
        /// becomes "0x0000". Ignore lets the runtime go on.
        /// </summary>
        private ErrorAction OnRuntimeEnvironmentError(RuntimeContext runtimeContext, RuntimeError runtimeError)
        {
            string title = !string.IsNullOrEmpty(runtimeError.Source) ? runtimeError.Source : UIStrings.RuntimeError;
            MessagePopup.Add(title,"Error", new RuntimeErrorMessageContent(Session.Name, runtimeError)).ErrorCode = runtimeError.ErrorCode > 0 ? runtimeError.ErrorCode.ToString() : $"0x{runtimeError.ErrorCode:X4}";
            return ErrorAction.Ignore;
        }

        private void OnEventQueueError(object sender, EventErrorEventArgs e)
        {
            string message = ExceptionHelper.Messages(e.Exception);
            ShowPopupError(UIStrings.EventError, message);
        }

        /// <summary>
        /// Returns true when the key was consumed here. Runnable shortcuts come first, then the
        /// emulator, then a busy gate, then local keys such as Dup and Field Exit, and finally Alt
        /// mnemonics in graphical mode.
        /// </summary>
        private bool OnProcessKeystroke(string keystroke)
        {
            if (CanRunRunnable)
            {
                // The first runnable whose shortcut equals the keystroke runs, and the loop ends
                // there.
                foreach (var runnable in Solution.RunnableManager.Runnables)
                {
                    if (runnable.ShortCutKey == keystroke)
                    {
                        ExecuteRunRunnable(runnable.Name);
                        return true;
                    }
                }
            }

            if (DisplayMode == DisplayMode.Emulator)
            {
                if (EmulatorViewModel.ProcessKey(keystroke))
                    return true;
            }

            // While the display is busy, any key other than Reset is refused when keys are already
            // queued. With an empty buffer only Page Down and Page Up get through.
            if (DisplayManager.IsBusy && keystroke != "Reset")
            {
                if (!KeyboardBuffer.IsEmpty)
                    return false;

                if (keystroke != "Page Down" && keystroke != "Page Up")
                    return false;
            }

            // Exceptions from the local key handlers become an error popup, and the key is
            // reported as not handled.
            try
            {
                switch (keystroke)
                {
                    case "Dup":
                        SendDupKey();
                        return true;

                    case "Home Field":
                        SendHomeFieldKey();
                        return true;

                    case "Reset":
                        SendResetKey();
                        return true;

                    case "Erase EOF":
                        SendEraseEOF();
                        return true;

                    case "Field Exit":
                    case "Field +":
                    case "Field -":
                        if (SendFieldExit(keystroke))
                            return true;
                        // When SendFieldExit declines, the key falls through to the mnemonic check
                        // below, which does not match it, so it ends as not handled.
                        break;

                    case "Local Help":
                        LocalHelp();
                        return true;

                    case "Local Print":
                        LocalPrintScreen();
                        return true;
                }
            }
            catch (Exception e)
            {
                ShowPopupError(UIStrings.Error, e.Message);
                return false;
            }
           
            // Only keystrokes of exactly "Alt+" plus one character are mnemonics. The prefix is
            // compared without regard to case, but the character must match the field's Mnemonic
            // exactly. For example, "Alt+S" matches a field whose mnemonic is 'S'.
            var screen = DisplayManager.ActiveScreen;
            if (screen != null && DisplayMode == DisplayMode.Graphical)
            {
                var hotKeyPrefix = "Alt+";
                if (keystroke.Length == hotKeyPrefix.Length + 1 && keystroke.StartsWith(hotKeyPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (var field in screen.Fields)
                    {
                        var mnemonicField = field as IMnemonicFacet;
                        if (mnemonicField != null && mnemonicField.UseMnemonic && keystroke[hotKeyPrefix.Length] == mnemonicField.Mnemonic)
                        {
                            // Find the next tab item for the mnemonic field and send click event (for a command button)
                            var nextTabItem = screen.GetFirstTabItem(field);
                            screen.SetActiveControl(nextTabItem);
                            // A click is sent only when the first tab item is the mnemonic field
                            // itself and it is a command button. A label's mnemonic just moves
                            // focus to the item after it.
                            if (nextTabItem == field)
                            {
                                var commandButtonField = nextTabItem as CommandButtonField;
                                commandButtonField?.Click();
                            }
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Disconnects whatever the new connection would replace, and stops if the user cancels any
        /// of those confirmations. It then connects through the application object and shows a
        /// replacing popup on failure.
        /// </summary>
        private void OnConnectionChosen(Connection connection)
        {
            if (connection == null)
                return;

            // Disconnect any existing connection that isn't compatible with the connection type

            if (connection.ConnectionType == ConnectionTypes.Together && !ExecuteDisconnect(DisconnectOption.DisconnectBothSessions))
                return;
            if (connection.IsDisplayDevice && !ExecuteDisconnect(DisconnectOption.DisconnectDisplayHost))
                return;
            if (connection.IsPrinterDevice && !ExecuteDisconnect(DisconnectOption.DisconnectPrinterHost))
                return;

            try
            {
                var application = RuntimeEnvironment.Globals.AppObject();
                Dispatcher.Run(() => application.ConnectAsync(connection));
            }
            catch (Exception e)
            {
                MessagePopup.Replace("Connection Error", "{lookNetworkErrorImage}", new RuntimeMessageContent(Session.Name, "Unable to connect to '" + connection.Name + "'.\n" + e.Message));
            }
        }

        /// <summary>
        /// While the display is busy the keyboard buffer holds keys and the display view is
        /// disabled. The status bar properties and the emulator's status line are refreshed both
        /// ways.
        /// </summary>
        private void OnDisplayManagerBusyStateChanged(object sender, BusyStateChangedEventArgs args)
        {
            KeyboardBuffer.IsBusy = args.Busy;

            DisplayManagerViewModel.IsEnabled = !args.Busy;

            OnPropertyChanged("IsBusyVisibility");
            OnPropertyChanged("DisplayImage");
            OnPropertyChanged("DisplayToolTip");
            OnPropertyChanged("MailToolTip");
            OnPropertyChanged("ErrorToolTip");

            EmulatorViewModel.UpdateOIA();
        }

        /// <summary>
        /// Status changes can enable or disable commands, so WPF is asked to requery CanExecute as
        /// well as the status bar and emulator being refreshed.
        /// </summary>
        private void OnSessionStatusChanged(StatusIndicators statusIndicators)
        {
            OnPropertyChanged("Message");
            OnPropertyChanged("MessageColor");
            OnPropertyChanged("DisplayImage");
            OnPropertyChanged("DisplayToolTip");
            OnPropertyChanged("MailToolTip");
            OnPropertyChanged("ErrorToolTip");
            CommandManager.InvalidateRequerySuggested();

            EmulatorViewModel.UpdateOIA();
        }

        private void OnSessionClientBusyChanged(bool busy)
        {
            OnPropertyChanged("DisplayImage");
            OnPropertyChanged("DisplayToolTip");
            CommandManager.InvalidateRequerySuggested();

            EmulatorViewModel.UpdateOIA();
        }

        /// <summary>
        /// The command line setting, when present, overrides the preference for hiding the progress
        /// dialog. The progress view model's completion callback clears the overlay.
        /// </summary>
        private void OnSessionConnecting(Connection connection)
        {
            bool hideConnectionDialog = CommandLineParameters.HideConnectionDialog ?? Settings.Preferences.HideConnectionDialog;
            var connectingViewModel = new ConnectProgressViewModel(connection, () => { OverlayView = null; }) { ConnectProgressVisibility = hideConnectionDialog ? Visibility.Hidden : Visibility.Visible };
            OverlayView = connectingViewModel;
        }

        /// <summary>
        /// Also receives printer connections. The progress overlay shows as secure only when the
        /// display certificate is valid.
        /// </summary>
        private void OnSessionConnected(Connection connection)
        {
            if (OverlayView is ConnectProgressViewModel connectingViewModel)
            {
                connectingViewModel.IsSecure = DisplayCertificate?.IsValid ?? false;
                connectingViewModel.IsConnected = true;
            }
        }

        private void OnSessionConnectFailed(Connection connection, ExceptionDispatchInfo exceptionDispatchInfo)
        {
            if (OverlayView is ConnectProgressViewModel connectingViewModel)
            {
                connectingViewModel.IsConnected = false;
            }
        }

        /// <summary>
        /// Clears the display certificate and closes an open display properties panel, so neither
        /// shows data from the old connection. The emulator is marked disconnected.
        /// </summary>
        private void OnSessionDisconnected(Connection connection, ExceptionDispatchInfo exceptionDispatchInfo)
        {
            OnPropertyChanged("Message");
            OnPropertyChanged("DisplayToolTip");
            OnPropertyChanged("MailToolTip");
            OnPropertyChanged("ErrorToolTip");

            DisplayCertificate = null;

            if (OverlayView is DisplayPropertiesViewModel)
                OverlayView = null;

            OnPropertyChanged("DisplayImage");

            EmulatorViewModel.ConnectionState = EmulatorViewModel.ConnectionStates.Disconnected;
            EmulatorViewModel.UpdateOIA();
        }

        /// <summary>
        /// The printer handlers refresh only the printer image and tooltip and requery commands,
        /// because the printer enables Disconnect and printer properties.
        /// </summary>
        private void OnPrinterSessionConnected(Connection connection)
        {
            OnPropertyChanged("PrinterImage");
            OnPropertyChanged("PrinterToolTip");
            CommandManager.InvalidateRequerySuggested();
        }

        private void OnPrinterSessionStatusChanged(StatusIndicators statusIndicators)
        {
            OnPropertyChanged("PrinterImage");
            OnPropertyChanged("PrinterToolTip");
            CommandManager.InvalidateRequerySuggested();
        }

        private void OnPrinterSessionClientBusyChanged(bool busy)
        {
            OnPropertyChanged("PrinterImage");
            OnPropertyChanged("PrinterToolTip");
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Clears the printer certificate and closes an open printer properties panel, the same way
        /// the display disconnect does.
        /// </summary>
        private void OnPrinterSessionDisconnected(Connection connection, ExceptionDispatchInfo exceptionDispatchInfo)
        {
            OnPropertyChanged("PrinterImage");
            OnPropertyChanged("PrinterToolTip");
            PrinterCertificate = null;

            if (OverlayView is PrinterPropertiesViewModel)
                OverlayView = null;

            OnPropertyChanged("PrinterImage");
        }

        /// <summary>
        /// Connect, download and upload requests each show a progress overlay. Responses and
        /// completions mark it connected, and completions also show a system notification. Any
        /// other action clears the overlay.
        /// </summary>
        public void OnFtpNotifyEvent(FtpNotifyEventArgs e)
        {

            // Only the file name part of the local path is shown in messages, and it is empty when
            // no local path is given.
            var fileName = !string.IsNullOrEmpty(e.LocalPath) ? Path.GetFileName(e.LocalPath) : string.Empty;
            switch (e.Action)
            {
                case FtpNotifyAction.ConnectRequest:
                {
                    bool hideConnectionDialog = CommandLineParameters.HideConnectionDialog ?? Settings.Preferences.HideConnectionDialog;
                    var connectingViewModel = new ConnectProgressViewModel(e.Connection, OnProgressComplete) { ConnectProgressVisibility = hideConnectionDialog ? Visibility.Hidden : Visibility.Visible };
                    ReplaceOverlayView(connectingViewModel);
                    break;
                }
                case FtpNotifyAction.DownloadRequest:
                {
                    var connectingViewModel = new ConnectProgressViewModel(e.Connection, OnProgressComplete)
                    {
                        Message = string.Format(UIStrings.FtpDownloading, fileName),
                        IsAnimationReversed = true,
                        SourceImage = ResourceHelper.LoadImage("lookDocumentImage", "lookUnknownImage"),
                        NetworkImage = ResourceHelper.LoadImage("lookDownloadImage", "lookUnknownImage")
                    };
                    ReplaceOverlayView(connectingViewModel);
                    break;
                }

                case FtpNotifyAction.UploadRequest:
                {
                    var connectingViewModel = new ConnectProgressViewModel(e.Connection, OnProgressComplete)
                    {
                        Message = string.Format(UIStrings.FtpUploading, fileName),
                        IsAnimationReversed = false,
                        SourceImage = ResourceHelper.LoadImage("lookDocumentImage", "lookUnknownImage"),
                        NetworkImage = ResourceHelper.LoadImage("lookUploadImage", "lookUnknownImage")
                    };
                    ReplaceOverlayView(connectingViewModel);
                    break;
                }

                // A completed download's notification offers a show-in-folder action; an upload's
                // notification has none.
                case FtpNotifyAction.ConnectResponse:
                case FtpNotifyAction.UploadCompleted:
                case FtpNotifyAction.DownloadCompleted:
                    if (OverlayView is ConnectProgressViewModel progressViewModel)
                        progressViewModel.IsConnected = true;
                    if (e.Action == FtpNotifyAction.DownloadCompleted)
                    {
                        WindowsNotifications.Show(e.LocalPath, string.Format(UIStrings.FtpDownloaded, fileName), "images\\Download.png", UIStrings.ShowInFolder);
                    }

                    if (e.Action == FtpNotifyAction.UploadCompleted)
                    {
                        WindowsNotifications.Show(e.LocalPath, string.Format(UIStrings.FtpUploaded, fileName), "images\\Upload.png", null);
                    }
                    break;
                default:
                    OverlayView = null;
                    break;
            }
        }

        void OnProgressComplete()
        {
            OverlayView = null;
        }

        /// <summary>
        /// Waits up to five seconds, checking every 100 ms, for the current overlay to be cleared,
        /// and then replaces it anyway. The calling thread is blocked for that time.
        /// </summary>
        private void ReplaceOverlayView(ConnectProgressViewModel viewModel)
        {
            var stopWatch = System.Diagnostics.Stopwatch.StartNew();
            while (OverlayView != null && stopWatch.Elapsed.TotalSeconds < 5d)
            {
                System.Threading.Thread.Sleep(100);
            }

            OverlayView = viewModel;
        }

        /// <summary>
        /// Stores the certificate so the status bar and properties panel can show it. Any exception
        /// while checking is written to the console and rejects the certificate.
        /// </summary>
        private bool OnVerifyCertificate(Connection connection, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            try
            {
                DisplayCertificate = new CertificateViewModel(certificate, chain, sslPolicyErrors);
                return VerifyCertificateInternal(connection, DisplayCertificate);
            }
            catch(Exception e)
            {
                System.Console.WriteLine(e);
                return false;
            }
        }

        private bool OnVerifyPrinterCertificate(Connection connection, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            try
            {
                PrinterCertificate = new CertificateViewModel(certificate, chain, sslPolicyErrors);
                return VerifyCertificateInternal(connection, PrinterCertificate);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
                return false;
            }
        }

        /// <summary>
        /// FTP certificates follow the same rules but are not stored, so they do not change the
        /// display or printer images.
        /// </summary>
        public bool OnFtpVerifyCertificate(Connection connection, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            var ftpCertificate = new CertificateViewModel(certificate, chain, sslPolicyErrors);
            return VerifyCertificateInternal(connection, ftpCertificate);
        }

        /// <summary>
        /// A valid certificate is always accepted. Otherwise the connection's Verify setting
        /// decides: Allow accepts, Deny rejects, and any other value asks the user. The dialog is
        /// marshalled to the UI thread with a synchronous Invoke because the verify callback is
        /// raised from the connection's thread and must return a result. Only an explicit true
        /// from the dialog accepts.
        /// </summary>
        private bool VerifyCertificateInternal(Connection connection, CertificateViewModel certificateViewModel)
        {
            if (certificateViewModel.IsValid)
                return true;

            switch (connection.Verify)
            {
                case ConnectionVerifyTypes.Allow:
                    return true;

                case ConnectionVerifyTypes.Deny:
                    return false;

                default:
                {
                    bool result = true;
                    var securityAlertViewModel = new SecurityAlertDialogViewModel(connection.Name, certificateViewModel);

                    Dispatcher.Invoke(new Action(() =>
                    {
                        var dialogResult = ModalDialogService.ShowDialog(securityAlertViewModel);
                        if (dialogResult != true)
                            result = false;
                    }));

                    return result;
                }
            }
        }

        /// <summary>
        /// Rebuilds the function key menu, refreshes the mode and locale, the title and the
        /// message, and refreshes the batch indicators while in batch mode. It then watches the new
        /// screen for message changes.
        /// </summary>
        private void OnDisplayManagerActiveScreenChanged(object sender, ScreenEventArgs screenEventArgs)
        {
            UpdateFunctionKeyMenuItems(screenEventArgs.Screen);
            UpdatePresentationContainer();

            OnPropertyChanged("IsTabStop");
            OnPropertyChanged("RuntimeTitle");
            OnPropertyChanged("Message");
            OnPropertyChanged("MessageColor");
            if (IsBatchMode)
            {
                OnPropertyChanged(nameof(BatchModeVisibility));
                OnPropertyChanged(nameof(BatchModePosition));
            }

            // This is a weak subscription, so screens that are no longer active can still be
            // collected.
            if (screenEventArgs.Screen is INotifyPropertyChanged notifier)
                PropertyChangedEventManager.AddHandler(notifier, OnDisplayManagerActiveScreenPropertyChanged, string.Empty); // add handler in order to monitor message updates
        }

        /// <summary>
        /// Relays a screen message change to the status bar. It then triggers the display manager's
        /// status change so the other status properties and the emulator's status line refresh too.
        /// </summary>
        private void OnDisplayManagerActiveScreenPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Message")
            {
                OnPropertyChanged(e.PropertyName);
                DisplayManager.TriggerStatusChanged();
            }
        }

        private void OnDisplayManagerCalculatePropertyError(object sender, CalculatePropertyErrorEventArgs eventArgs)
        {
            ShowPopupError(UIStrings.ExpressionError, eventArgs.Exception.Message);
        }

        private void OnEmulatorViewModelPropertyChanged(object s, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "IsOverType")
            {
                OnPropertyChanged("IsOverType");
            }
        }

        /// <summary>
        /// A sync record with no table ID, or one for a table that affects screens, re-creates all
        /// screens and refreshes the title, message and locale. Other tables are ignored.
        /// </summary>
        private void OnRepositorySyncRecordUpdated(object sender, SyncRecordUpdatedEventArgs args)
        {
            if (!args.TableID.HasValue ||
                (args.TableID == DbTableID.Forms ||
                 args.TableID == DbTableID.Fields ||
                 args.TableID == DbTableID.Groups ||
                 args.TableID == DbTableID.Connections ||
                 args.TableID == DbTableID.Locales ||
                 args.TableID == DbTableID.Downloads ||
                 args.TableID == DbTableID.Transactions ||
                 args.TableID == DbTableID.File))
            {
                DisplayManager.RenewAllScreens(false);
                OnPropertyChanged("RuntimeTitle");
                OnPropertyChanged("Message");
                OnPropertyChanged("MessageColor");
                OnPropertyChanged("LocaleCode");
                OnPropertyChanged("LocaleDescription");
            }
        }

        /// <summary>
        /// The load exception's message, when present, is added on a new line under the context
        /// text.
        /// </summary>
        private void OnRepositoryLoadError(object sender, RepositoryLoadErrorArgs args)
        {
            string message = args.Context;
            if (!string.IsNullOrEmpty(args.LoadException?.Message))
            {
                message = message + "\n" + args.LoadException.Message;
            }

            MessagePopup.Add(UIStrings.SmartClients, "Error", new RuntimeMessageContent(Session.Name, message));
        }

        public void ActivateWindow()
        {
            Activated = true;
        }

        /// <summary>
        /// Information popups use the "Information" image, while the two-argument ShowPopupError
        /// uses "Error". All of them are tagged with the session name.
        /// </summary>
        public void ShowPopupMessage(string title, string message)
        {
            ShowPopupError(title, message, "Information");
        }
        public void ShowPopupError(string title, string message)
        {
            MessagePopup.Add(title, "Error", new RuntimeMessageContent(Session.Name, message));
        }
        public void ShowPopupError(string title, string message, string image)
        {
            MessagePopup.Add(title, image, new RuntimeMessageContent(Session.Name, message));
        }

        /// <summary>
        /// Developer tools appear only for the developer product type. The transaction recorder
        /// also needs the licence to allow transaction editing. Toolbars and menus are kept
        /// identical.
        /// </summary>
        private void UpdateStateFromLicense()
        {
            var license = LicenseProvider.License;
            var hasDeveloperOptions = false;
            var hasEditTransactions = false;

            if (license.ExecutingProductType == ProductType.SmartClientDeveloper)
            {
                hasDeveloperOptions = true;
            }
            hasEditTransactions = hasDeveloperOptions && license.IsTransactionEditingAllowed;

            ToolBars.ShowDeveloperTools = hasDeveloperOptions;
            ToolBars.ShowTransactionRecorder = hasEditTransactions;
            Menus.ShowDeveloperTools = hasDeveloperOptions;
            Menus.ShowTransactionRecorder = hasEditTransactions;
        }

        /// <summary>
        /// AidKeyPressedCommand and SizeChangedCommand are bound directly by the view. Everything
        /// else goes into CommandSink, where each entry pairs a CanExecute check with its action.
        /// </summary>
        protected virtual void RegisterCommands()
        {
            AidKeyPressedCommand = new DelegateCommand((param) => OnAidKeyPressed((HostKey) param));
            SizeChangedCommand = new DelegateCommand<SizeChangedEventArgs>(ExecuteSizeChanged);

            CommandSink.RegisterCommand(RuntimeCommands.OpenHostFile, param => true, param => ExecuteOpenHostFile());
            CommandSink.RegisterCommand(RuntimeCommands.OpenMRUFile, param => true, param => ExecuteOpenHostFile((string) param));
            CommandSink.RegisterCommand(RuntimeCommands.CloseHostFile, param => CanCloseHostFile, param => ExecuteCloseHostFile());
            CommandSink.RegisterCommand(ApplicationCommands.Save, param => CanSave, param => ExecuteSave());
            CommandSink.RegisterCommand(RuntimeCommands.StopAutoSave, param => CanStopAutoSave, param => ExecuteStopAutoSave());
            CommandSink.RegisterCommand(ApplicationCommands.Print, param => CanPrint, param => ExecutePrint());
            CommandSink.RegisterCommand(RuntimeCommands.Connect, param => true, param => ExecuteConnect());
            CommandSink.RegisterCommand(RuntimeCommands.Disconnect, param => CanDisconnect, param => ExecuteDisconnect());
            CommandSink.RegisterCommand(RuntimeCommands.LoadInDesigner, param => CanLoadInDesigner, param => DoLoadInDesigner());
            CommandSink.RegisterCommand(RuntimeCommands.LoadInIdentify, param => CanLoadInIdentify, param => DoLoadInIdentify());
            CommandSink.RegisterCommand(RuntimeCommands.ToggleView, param => CanToggleView(), param => ExecuteToggleView());
            CommandSink.RegisterCommand(RuntimeCommands.ShowDisplayProperties, param => CanShowDisplayProperties(), param => ExecuteShowDisplayProperties());
            CommandSink.RegisterCommand(RuntimeCommands.ShowPrinterProperties, param => CanShowPrinterProperties(), param => ExecuteShowPrinterProperties());
            CommandSink.RegisterCommand(RuntimeCommands.ShowMailStatus, param => CanShowMailStatus(), param => ExecuteShowMailStatus());
            CommandSink.RegisterCommand(RuntimeCommands.ShowErrorStatus, param => CanShowErrorStatus(), param => ExecuteShowErrorStatus());
            CommandSink.RegisterCommand(RuntimeCommands.MessageHelp, param => CanDoMessageHelp(), param => ExecuteMessageHelp());
            CommandSink.RegisterCommand(RuntimeCommands.PreviousMessage, param => CanDoPreviousMessage(), param => ExecutePreviousMessage());
            CommandSink.RegisterCommand(RuntimeCommands.NextMessage, param => CanDoNextMessage(), param => ExecuteNextMessage());
            CommandSink.RegisterCommand(RuntimeCommands.ToggleOvertype, param => CanToggleOvertype, param => ExecuteToggleOvertype());
            CommandSink.RegisterCommand(RuntimeCommands.TransactionRecorder, param => CanDoTransactionRecorder(), param => ExecuteTransactionRecorder());
            CommandSink.RegisterCommand(RuntimeCommands.StartMacro, param => CanRunRunnable, param => ExecuteStartMacro());

            // These two pass the command parameter straight through: a runnable name for
            // RunRunnable and an AidKey for FunctionKey.
            CommandSink.RegisterCommand(RuntimeCommands.RunRunnable, param => CanRunRunnable, ExecuteRunRunnable);
            CommandSink.RegisterCommand(RuntimeCommands.FunctionKey, param => CanFunctionKey, ExecuteFunctionKey);
            // Keyboard commands queue named keys in braces. Attn, Reset and Sys Req use the looser
            // pre-process check, so they work while the client is busy.
            CommandSink.RegisterCommand(RuntimeCommands.KeyboardAttn, param => CanPreProcessKeyboardKeys, param => ExecuteKeyboardKeys("{Attn}"));
            CommandSink.RegisterCommand(RuntimeCommands.KeyboardReset, param => CanPreProcessKeyboardKeys, param => ExecuteKeyboardKeys("{Reset}"));
            CommandSink.RegisterCommand(RuntimeCommands.KeyboardSysReq, param => CanPreProcessKeyboardKeys, param => ExecuteKeyboardKeys("{Sys Req}"));
            CommandSink.RegisterCommand(RuntimeCommands.KeyboardClear, param => CanProcessKeyboardKeys, param => ExecuteKeyboardKeys("{Clear}"));
            CommandSink.RegisterCommand(RuntimeCommands.KeyboardDup, param => CanProcessKeyboardKeys, param => ExecuteKeyboardKeys("{Dup}"));
            CommandSink.RegisterCommand(RuntimeCommands.KeyboardEraseEOF, param => CanProcessKeyboardKeys, param => ExecuteKeyboardKeys("{Erase EOF}"));
            CommandSink.RegisterCommand(RuntimeCommands.KeyboardFldPlus, param => CanProcessKeyboardKeys, param => ExecuteKeyboardKeys("{Field +}"));
            CommandSink.RegisterCommand(RuntimeCommands.KeyboardFldMinus, param => CanProcessKeyboardKeys, param => ExecuteKeyboardKeys("{Field -}"));
            CommandSink.RegisterCommand(RuntimeCommands.KeyboardFldExit, param => CanProcessKeyboardKeys, param => ExecuteKeyboardKeys("{Field Exit}"));
            CommandSink.RegisterCommand(RuntimeCommands.KeyboardHelp, param => CanProcessKeyboardKeys, param => ExecuteKeyboardKeys("{Help}"));
            CommandSink.RegisterCommand(RuntimeCommands.KeyboardHomeField, param => CanProcessKeyboardKeys, param => ExecuteKeyboardKeys("{Home Field}"));
            CommandSink.RegisterCommand(RuntimeCommands.KeyboardNewLine, param => CanProcessKeyboardKeys, param => ExecuteKeyboardKeys("{New Line}"));
            CommandSink.RegisterCommand(RuntimeCommands.KeyboardPrint, param => CanProcessKeyboardKeys, param => ExecuteKeyboardKeys("{Print}"));
            CommandSink.RegisterCommand(RuntimeCommands.ShowProductHelp, param => true, param => ShowWebHelp.ShowProductHelp());
            CommandSink.RegisterCommand(RuntimeCommands.ShowWhatsNewHelp, param => true, param => ShowWebHelp.ShowWhatsNewHelp());
            CommandSink.RegisterCommand(RuntimeCommands.ShowGettingStartedHelp, param => true, param => ShowWebHelp.ShowGettingStartedHelp());
            CommandSink.RegisterCommand(RuntimeCommands.ShowSupport, param => true, param => ExecuteShowSupport());
            CommandSink.RegisterCommand(RuntimeCommands.HelpAbout, param => true, param => ExecuteHelpAbout());

            // These commands are exposed as properties for direct binding and are not routed
            // through the command sink.
            CloseMessagePopupCommand = new DelegateCommand((p) => ExecuteCloseMessagePopup(), (p) => CanCloseMessagePopup);
            OpenConsoleCommand = new DelegateCommand(param => ExecuteOpenConsole());
            BatchModePreviousCommand = new DelegateCommand((p) => ExecuteBatchModePrevious(), (p) =>CanBatchModePrevious);
            BatchModeNextCommand = new DelegateCommand((p) => ExecuteBatchModeNext(), (p) =>CanBatchModeNext);
        }

        public ObservableCollection<IMenuItemViewModel> FunctionKeyMenuItems
        {
            get { return m_FunctionKeyMenuItems; }
            private set { SetProperty(ref m_FunctionKeyMenuItems, value, "FunctionKeyMenuItems"); }
        }

        /// <summary>
        /// Builds a new collection each time and assigns it at once, so the view sees one property
        /// change and never an empty list in between. No screen gives an empty menu.
        /// </summary>
        private void UpdateFunctionKeyMenuItems(Fields.IScreen screen)
        {
            ObservableCollection<IMenuItemViewModel> menuItems = new ObservableCollection<IMenuItemViewModel>();

            if (screen != null)
            {
                foreach (IFunctionKeyField functionKey  in screen.FunctionKeys)
                {
                    var menuItem = new MenuItemViewModel()
                    {
                        Text = functionKey.Text,
                        IconSource = FunctionKeyViewModel.GetFunctionKeyImage(functionKey.OutputKey),
                        Command = RuntimeCommands.FunctionKey,
                        CommandParameter = functionKey.OutputKey,
                        IsVisible = true
                    };
                    menuItems.Add(menuItem);
                }
            }

            FunctionKeyMenuItems = menuItems;
        }

        /// <summary>
        /// Returns true when no path was chosen, that is when the returned path is null, empty or
        /// whitespace. The dialog opens on the "*.nl" filter.
        /// </summary>
        private bool ShowFileOpenDialog(string title, out string filePath)
        {
            var filters = new[]
            {
                new FileDialogFilter(UIStrings.AllHostFiles, "*.nll;*.nl"),
                new FileDialogFilter(UIStrings.NlFileFilter, "*.nl"),
                new FileDialogFilter(UIStrings.JobFileFilter, "*.nljob"),
                new FileDialogFilter(UIStrings.NllFileFilter, "*.nll"),
                new FileDialogFilter(UIStrings.AllFilesFilter, "*.*")
            };
            filePath = FileDialogService.ShowOpenDialog(title, filters, "*.nl", null);
            if (string.IsNullOrWhiteSpace(filePath))
                return true;
            return false;
        }

        private void UpdatePresentationContainer()
        {
            if (IsClosed)
                return;

            OnPropertyChanged(nameof(GraphicalVisibility));
            OnPropertyChanged(nameof(EmulatorVisibility));
            OnPropertyChanged(nameof(LocaleCode));
            OnPropertyChanged(nameof(LocaleDescription));
        }

        /// <summary>
        /// The master screen's ID comes first. A screen with a presentation space adds its applied
        /// screen IDs in order and passes a clone of its host data. Otherwise only its own ID is
        /// added.
        /// </summary>
        private void OpenScreen(FormViewMode mode)
        {
            var screenIDList = new List<ScreenID>();

            if (DisplayManager.MasterScreen != null)
                screenIDList.Add(DisplayManager.MasterScreen.ScreenID);

            var screen = DisplayManager.ActiveScreen;
            if (screen?.HasPs == true)
            {
                // add screen IDs in applied order (across multiple PS structured fields)
                screenIDList.AddRange(screen.HostScreen.AppliedScreenIDs.Cast<ScreenID>());

                // Make a copy for design or identify
                var hostScreenData = screen.HostScreen.ScreenData.Clone();

                OnShowScreen(screenIDList.ToArray(), mode, hostScreenData);
                return;
            }

            if (screen != null)
                screenIDList.Add(screen.ScreenID);

            OnShowScreen(screenIDList.ToArray(), mode);
        }

        /// <summary>
        /// The aid key is submitted to the active screen, and nothing happens when no screen is
        /// active.
        /// </summary>
        private void OnAidKeyPressed(HostKey hostKey)
        {
            DisplayManager.ActiveScreen?.SubmitEvent(hostKey);
        }

        protected virtual void OnShowScreen(ScreenID[] screenIDs, FormViewMode formViewMode, HostScreenData hostScreenData = null)
        {
            ShowScreen?.Invoke(this, new ShowScreenEventArgs(screenIDs, formViewMode, hostScreenData));
        }

        /// <summary>
        /// Window resizes fire the active screen's OnResize script event.
        /// </summary>
        private void ExecuteSizeChanged(SizeChangedEventArgs e)
        {
            var screen = DisplayManager.ActiveScreen;
            screen?.TriggerEvent("OnResize", screen.OnResize);
        }

        public virtual bool IsDebuggingEnabled
        {
            get { return RuntimeEnvironment.RuntimeManager.IsDebuggingEnabled; }
            set { RuntimeEnvironment.RuntimeManager.IsDebuggingEnabled = value; }
        }
        public virtual bool StepIntoOnLoad { get; set; }
        public virtual string UserRunnable { get; set; }

        /// <summary>
        /// Only one source is used, in this order: runnable, then connection, then file, then the
        /// default Startup runnable. All of them run as "Session1", so the command line checks
        /// apply.
        /// </summary>
        public virtual void RunStartup()
        {
            var startupRunnable = CommandLineParameters.StartupRunnable;
            var startupConnection = CommandLineParameters.StartupConnection;
            var startupFile = CommandLineParameters.StartupFile;

            if (!string.IsNullOrWhiteSpace(startupRunnable))
            {
                RunStartup("Session1", startupRunnable, Enumerable.Empty<SessionStartup>());
            }
            else if (!string.IsNullOrWhiteSpace(startupConnection))
            {
                RunStartup("Session1", string.Empty, new[] {new SessionStartup(SessionStartupType.Connection, startupConnection)});
            }
            else if (!string.IsNullOrWhiteSpace(startupFile))
            {
                RunStartup("Session1", string.Empty, new[] {new SessionStartup(SessionStartupType.File, startupFile)});
            }
            else
            {
                RunStartup("Session1", string.Empty, new[] {new SessionStartup(SessionStartupType.Runnable, DefaultStartupRunnable)});
            }
        }

        public virtual void RunStartup(string sessionName, SessionOptions sessionOptions)
        {
            RunStartup(sessionName, string.Empty, sessionOptions.StartupList);
        }

        /// <summary>
        /// The display manager starts listening before anything runs. For "Session1", a command
        /// line warning shows a popup and continues, while invalid parameters show an error and
        /// stop the startup.
        /// </summary>
        private void RunStartup(string sessionName, string startupRunnable, IEnumerable<SessionStartup> startupList)
        {
            DisplayManager.StartListening();

            if (sessionName == "Session1")
            {
                if (CommandLineParameters.HasWarning)
                    ShowPopupMessage(UIStrings.Startup, string.Format(UIStrings.WarningCommandLineParameters, CommandLineParameters.WarningParameters));

                if (!CommandLineParameters.IsValid)
                {
                    ShowPopupError(UIStrings.Startup, string.Format(UIStrings.InvalidCommandLineParameters, CommandLineParameters.InvalidParameters));
                    return;
                }
            }

            try
            {
                // A user runnable counts only when it is set and differs from the startup
                // runnable, ignoring case. For example, "Main" against "main" does not count, so
                // it is not run twice.
                bool hasUserRunnable = !string.IsNullOrEmpty(UserRunnable) &&
                                       string.Compare(startupRunnable, UserRunnable, StringComparison.OrdinalIgnoreCase) != 0;

                bool connecting = RunStartupRunnable(startupRunnable, hasUserRunnable);

                // The startup list runs only when the startup runnable did not already produce a
                // result. Every entry is then processed, and connecting becomes true if any of
                // them does.
                if (!connecting)
                {
                    foreach (var startup in startupList)
                    {
                        switch (startup.Type)
                        {
                            case SessionStartupType.Runnable:
                                connecting |= RunStartupRunnable(startup.Value, hasUserRunnable, false);
                                break;
                            case SessionStartupType.Connection:
                                connecting |= Validate.IsNewlookUrl(startup.Value) ? RunStartupUrl(startup.Value) : RunStartupConnection(startup.Value);
                                break;
                            case SessionStartupType.File:
                                connecting |= RunStartupFile(startup.Value);
                                break;
                            case SessionStartupType.Form:
                                connecting |= RunStartupForm(startup.Value);
                                break;
                        }
                    }
                }

                // When nothing started and the preference is on, the application's connect dialog
                // is shown.
                if (!connecting && Settings.Preferences.ConnectionDialog)
                {
                    RuntimeEnvironment.Globals.AppObject()?.Connect();
                }

                // The user runnable runs last, and it alone may step into the debugger when a user
                // runnable is present.
                if (hasUserRunnable)
                    Run(UserRunnable, StepIntoOnLoad);
            }
            catch (Exception e)
            {
                ShowPopupError(UIStrings.Startup, string.Format(UIStrings.StartupError, e.Message));
            }
        }

        /// <summary>
        /// Returns true when the runnable was found and run, or was missing and an error was shown.
        /// It returns false for an empty name, or for a missing one when errors are off, so the
        /// caller goes on to other startup options.
        /// </summary>
        private bool RunStartupRunnable(string startupRunnable, bool hasUserRunnable, bool showErrorWhenMissing = true)
        {
            if (!string.IsNullOrEmpty(startupRunnable))
            {
                string name;
                string label;
                Runnable.SplitRunnableName(startupRunnable, out name, out label);

                var runnable = Solution.RunnableManager.Find(name);
                if (runnable == null)
                {
                    if (showErrorWhenMissing)
                    {
                        ShowPopupError(UIStrings.Startup, string.Format(UIStrings.RunnableNotDefined, startupRunnable));
                        return true;
                    }
                }
                else
                {
                    Run(startupRunnable, !hasUserRunnable && StepIntoOnLoad);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true even for an unknown connection, after its error popup, so the connect
        /// dialog is not opened as well.
        /// </summary>
        private bool RunStartupConnection(string startupConnection)
        {
            if (string.IsNullOrEmpty(startupConnection))
                return false;

            var connection = Solution.ConnectionManager.Find(startupConnection);
            if (connection != null)
            {
                ExecuteConnect(connection);
            }
            else
            {
                ShowPopupError(UIStrings.Startup, string.Format(UIStrings.ConnectionNotDefined, startupConnection));
            }

            return true;
        }

        /// <summary>
        /// Relative file paths are resolved against the data path before opening.
        /// </summary>
        private bool RunStartupFile(string startupFile)
        {
            if (string.IsNullOrWhiteSpace(startupFile))
                return false;

            var hostFileName = DataPathResolver.RelativeToAbsolute(startupFile);
            ExecuteOpenHostFile(hostFileName);
            return true;
        }

        /// <summary>
        /// A URL is turned into a connection using the user's default locale and then connected
        /// like any other.
        /// </summary>
        private bool RunStartupUrl(string startupUrl)
        {
            if (string.IsNullOrWhiteSpace(startupUrl))
                return false;

            var connection = Connection.MakeUrlConnection(Locale.UserDefaultLCID, startupUrl);
            ExecuteConnect(connection);

            return true;
        }

        private bool RunStartupForm(string startupForm)
        {
            if (string.IsNullOrWhiteSpace(startupForm))
                return false;

            DisplayManager.OpenForm(startupForm, string.Empty);
            return true;
        }

        /// <summary>
        /// Splits the name into runnable and label and reports an unknown runnable. Exceptions from
        /// starting it become an error popup instead of reaching the caller.
        /// </summary>
        public virtual void Run(string runnableAndLabel, bool stepInto)
        {
            string name;
            string label;
            Runnable.SplitRunnableName(runnableAndLabel, out name, out label);

            var runnable = Solution.RunnableManager.Find(name);
            if (runnable == null)
            {
                ShowPopupError(UIStrings.RuntimeError, string.Format(UIStrings.RunnableNotDefined, name));
                return;
            }

            try
            {
                RuntimeEnvironment.Run(runnable, new RunOptions(label, null, stepInto));
            }
            catch (Exception e)
            {
                ShowPopupError(UIStrings.Error, e.Message);
            }
        }

        public void RestoreFocus()
        {
            FocusRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// INI-based settings are reloaded from their source, and all screens are then re-created
        /// so they use the new values.
        /// </summary>
        public virtual void ReloadSettings()
        {
            if (Settings is IIniSettings settings)
                settings.Reload();

            DisplayManager.RenewAllScreens(false);
        }

        public bool IsClosed
        {
            get { return m_IsClosed; }
            protected set { SetProperty(ref m_IsClosed, value, "IsClosed"); }
        }

        public event EventHandler<RuntimeClosedEventArgs> Closed;

        /// <summary>
        /// Returns true at once when already closed. InnerClose may refuse; only when it succeeds
        /// are Closed raised and the resources released, so a refusal leaves everything running.
        /// </summary>
        public bool Close()
        {
            if (IsClosed)
                return true;

            IsClosed = InnerClose();
            if (IsClosed)
            {
                Closed?.Invoke(this, new RuntimeClosedEventArgs());
                ReleaseResources();
            }

            return IsClosed;
        }

        /// <summary>
        /// Skips InnerClose's checks, so the recorder window and the connection revealer cannot
        /// stop it.
        /// </summary>
        public void ForceClose()
        {
            IsClosed = true;
            Closed?.Invoke(this, new RuntimeClosedEventArgs());
            ReleaseResources();
        }

        /// <summary>
        /// Disposes the forms and the connection revealer before releasing the runtime and the
        /// listeners.
        /// </summary>
        private void ReleaseResources()
        {
            DisplayManagerViewModel.MasterForm?.Dispose();
            DisplayManagerViewModel.Form?.Dispose();
            m_SelectConnectionViewModel?.Dispose();
            ReleaseWindowResources();
        }

        /// <summary>
        /// Closes the recorder window and then the connection revealer. Either can refuse, and a
        /// refusal stops the close.
        /// </summary>
        protected virtual bool InnerClose()
        {
            if (TransactionRecorderWindow?.CloseWindow() == false)
                return false;

            if (m_SelectConnectionViewModel?.Close() == false)
                return false;

            return true;
        }

        /// <summary>
        /// Terminates the runtime, stops listening to repository and display events, disposes the
        /// save helper and detaches the emulator's screen. This instance's toolbar is removed from
        /// the shared list.
        /// </summary>
        private void ReleaseWindowResources()
        {
            RuntimeEnvironment.RuntimeManager.Terminate();
            Repository.SyncRecordUpdated -= OnRepositorySyncRecordUpdated;
            DisplayManager.StopListening();
            SaveScreenHelper?.Dispose();
            EmulatorViewModel.Screen = null;
            ToolBarViewModel.AllToolBars.Remove(ToolBars.MainToolBar);
        }

        /// <summary>
        /// Subscriptions go straight to the runtime manager's top-level events, so this class keeps
        /// no handler list of its own.
        /// </summary>
        public event EventHandler<RunnableEventArgs> RunnableStarted
        {
            add { RuntimeEnvironment.RuntimeManager.TopLevelRuntimeStarted += value; }
            remove { RuntimeEnvironment.RuntimeManager.TopLevelRuntimeStarted -= value; }
        }

        public event EventHandler<RunnableEventArgs> RunnableFinished
        {
            add { RuntimeEnvironment.RuntimeManager.TopLevelRuntimeFinished += value; }
            remove { RuntimeEnvironment.RuntimeManager.TopLevelRuntimeFinished -= value; }
        }

        public event EventHandler<BreakEventArgs> EditSource
        {
            add { }
            remove { }
        }

        public void TriggerCustomEvent(string name, object value)
        {
            Session.TriggerCustomEvent(name, value);
        }

        /// <summary>
        /// Session events are forwarded the same way, by adding and removing the handlers directly
        /// on the session.
        /// </summary>
        public event EventHandler<SessionEventArgs> SessionEventTriggered
        {
            add { Session.SessionEventTriggered += value; }
            remove { Session.SessionEventTriggered -= value; }
        }

        public event EventHandler<SessionExternalEventArgs> SessionExternalEventTriggered
        {
            add { Session.SessionExternalEventTriggered += value; }
            remove { Session.SessionExternalEventTriggered -= value; }
        }

        public DelegateCommand<SizeChangedEventArgs> SizeChangedCommand { get; private set; }

        /// <summary>
        /// Determine whether this sink will process a command.
        /// </summary>
        /// <param name="command">Command to process</param>
        /// <param name="parameter">Parameter to pass with command</param>
        /// <param name="handled">True if command is handled</param>
        /// <returns>True if command can be executed.</returns>
        public bool CanExecuteCommand(ICommand command, object parameter, out bool handled)
        {
            return CommandSink.CanExecuteCommand(command, parameter, out handled);
        }

        /// <summary>
        /// Execute a command
        /// </summary>
        /// <param name="command">Command to process</param>
        /// <param name="parameter">Parameter to pass with command</param>
        /// <param name="handled">True if command is handled</param>
        public void ExecuteCommand(ICommand command, object parameter, out bool handled)
        {
            CommandSink.ExecuteCommand(command, parameter, out handled);
        }

        /// <summary>
        /// Called when a property has been changed
        /// </summary>
        /// <param name="propertyName">Name of the changed property</param>
        protected override void OnPropertyChanged(string propertyName)
        {
            // Raises the name itself first, then the names derived from it. The base method is
            // used for those so they do not run back through this switch.
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case "HostStatus":
                    base.OnPropertyChanged("DisplayImage");
                    base.OnPropertyChanged("DisplayToolTip");
                    base.OnPropertyChanged("PrinterImage");
                    base.OnPropertyChanged("PrinterToolTip");
                    base.OnPropertyChanged("MailToolTip");
                    base.OnPropertyChanged("ErrorToolTip");
                    break;
                case "IsOverType":
                    base.OnPropertyChanged("OverTypeMode");
                    base.OnPropertyChanged("OverTypeToolTip");
                    break;
                default:
                    break;
            }
        }
    }
}
