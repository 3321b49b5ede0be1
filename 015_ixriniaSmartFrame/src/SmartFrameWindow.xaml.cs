/*
 * Hosts a Chromium browser in a WPF window that shows HTML supplied by a view model and moves
 * keyboard focus between the page and the native runtime session views held in an items control.
 * Once the DataContext is set, bindings feed the window's bounds, HTML, zoom, clients and commands
 * from the view model, and both an HTML change and browser initialization lead into LoadHtml. Two
 * objects are exposed to page script: one raises viewport and focus events that are marshalled
 * back to the UI dispatcher, and the other receives the view model and can veto closing. A Tab
 * press inside a session either stays among that session's controls or is handed to page script
 * through a focus callback, and focus coming back from the page lands on the matching session's
 * first or last control. Extra items are added to the Win32 system menu once the window has
 * loaded, and a window hook runs their commands until closing removes it.
 */
using CefSharp;
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using ixrinia.Controls;
using ixrinia.RuntimeClient;
using ixrinia.RuntimeClient.Dialogs;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.Utilities.UI.Automation;
using ixrinia.WpfControls;
using CefSharp.Wpf;

namespace ixrinia.SmartFrame
{
    public partial class SmartFrameWindow : Window, IModelessWindowView
    {
        /// <summary>
        /// Win32 message and menu-flag values used with the user32 imports and compared in WndProc;
        /// with MF_BYPOSITION, InsertMenu reads its position argument as a zero-based index instead
        /// of a command ID.
        /// </summary>
        public const int WM_SYSCOMMAND = 274;
        public const int WM_INITMENUPOPUP = 279;
        public const int MF_SEPARATOR = 2048;
        public const int MF_BYCOMMAND = 0;
        public const int MF_BYPOSITION = 1024;
        public const int MF_STRNG = 0;
        public const int MF_DISABLED = 2;
        public const int MF_ENABLED = 0;
        /// <summary>
        /// With bRevert false this returns the window's system menu in a form that can be changed,
        /// which SetupSystemMenu then extends.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        /// <summary>
        /// With MF_BYPOSITION the new item goes in before the item currently at wPosition, and
        /// wIDNewItem is the command ID that later arrives as the wParam of WM_SYSCOMMAND.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool InsertMenu(
          IntPtr hMenu,
          int wPosition,
          int wFlags,
          int wIDNewItem,
          string lpNewItem);

        /// <summary>
        /// Sets an item's enabled state by command ID, because MF_BYCOMMAND is zero and no
        /// by-position flag is passed; WndProc uses it when the system menu is about to open.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(
          IntPtr hMenu,
          int uIDEnableItem,
          int uEnable);

        /// <summary>
        /// These are registered as attached properties but are read and written through the
        /// instance wrappers below, and each one is filled by a binding set in
        /// OnDataContextChanged. HideDeveloperTools defaults to false, so the developer tools menu
        /// item and the error indicator are active until the view model says otherwise.
        /// </summary>
        public static readonly DependencyProperty HideDeveloperToolsProperty = DependencyProperty.RegisterAttached("HideDeveloperTools", typeof(bool), typeof(SmartFrameWindow), new PropertyMetadata(false));
        public static readonly DependencyProperty BrowserReloadCommandProperty = DependencyProperty.RegisterAttached("BrowserReloadCommand", typeof(ICommand), typeof(SmartFrameWindow), new PropertyMetadata(null));
        public static readonly DependencyProperty CheckForUpdatesCommandProperty = DependencyProperty.RegisterAttached("CheckForUpdatesCommand", typeof(ICommand), typeof(SmartFrameWindow), new PropertyMetadata(null));
        public static readonly DependencyProperty PrintSmartFrameCommandProperty = DependencyProperty.RegisterAttached("PrintSmartFrameCommand", typeof(ICommand), typeof(SmartFrameWindow), new PropertyMetadata(null));
        public static readonly DependencyProperty PurgeClientsCommandProperty = DependencyProperty.RegisterAttached("PurgeClientsCommand", typeof(ICommand), typeof(SmartFrameWindow), new PropertyMetadata(null));
        public static readonly DependencyProperty ZoomShowCommandProperty = DependencyProperty.RegisterAttached("ZoomShowCommand", typeof(ICommand), typeof(SmartFrameWindow), new PropertyMetadata(null));
        public static readonly DependencyProperty ZoomInCommandProperty = DependencyProperty.RegisterAttached("ZoomInCommand", typeof(ICommand), typeof(SmartFrameWindow), new PropertyMetadata(null));
        public static readonly DependencyProperty ZoomOutCommandProperty = DependencyProperty.RegisterAttached("ZoomOutCommand", typeof(ICommand), typeof(SmartFrameWindow), new PropertyMetadata(null));
        public static readonly DependencyProperty ZoomResetCommandProperty = DependencyProperty.RegisterAttached("ZoomResetCommand", typeof(ICommand), typeof(SmartFrameWindow), new PropertyMetadata(null));
        public static readonly DependencyProperty FileNameProperty = DependencyProperty.Register("FileName", typeof(string), typeof(SmartFrameWindow), new FrameworkPropertyMetadata(string.Empty));
        /// <summary>
        /// The change callback reloads the page, so every new Html value from the view model goes
        /// straight to the browser through LoadHtml.
        /// </summary>
        public static readonly DependencyProperty HtmlProperty = DependencyProperty.Register("Html", typeof(string), typeof(SmartFrameWindow), new FrameworkPropertyMetadata(string.Empty, new PropertyChangedCallback(SmartFrameWindow.OnHtmlPropertyChanged)));
        /// <summary>
        /// Binds two-way by default, so the mouse enter and leave handlers on the zoom popup push
        /// their state back to the view model.
        /// </summary>
        public static readonly DependencyProperty IsMouseOverZoomPopupProperty = DependencyProperty.RegisterAttached("IsMouseOverZoomPopup", typeof(bool), typeof(SmartFrameWindow), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty RuntimeClientsProperty = DependencyProperty.Register("RuntimeClients", typeof(IRuntimeClients), typeof(SmartFrameWindow), new FrameworkPropertyMetadata((PropertyChangedCallback)null));
        /// <summary>
        /// Starts as an empty Size. The constructor replaces it with the window's Width and Height,
        /// and after that it follows the viewport sizes that page script reports.
        /// </summary>
        public static readonly DependencyProperty ViewPortProperty = DependencyProperty.Register("ViewPort", typeof(Size), typeof(SmartFrameWindow), new FrameworkPropertyMetadata(new Size()));
        /// <summary>
        /// A Chromium zoom level of 0.0 is the default, unscaled zoom; each load pushes this value
        /// into the browser.
        /// </summary>
        public static readonly DependencyProperty ZoomLevelProperty = DependencyProperty.Register("ZoomLevel", typeof(double), typeof(SmartFrameWindow), new FrameworkPropertyMetadata(0.0));
        /// <summary>
        /// Command IDs given to the added system menu items; WndProc matches them against the
        /// wParam of WM_SYSCOMMAND, and the popup handler enables or disables items by these IDs.
        /// </summary>
        public const int DeveloperToolsMenuID = 1000;
        public const int ReloadMenuID = 1001;
        public const int CheckForUpdatesMenuID = 1002;
        public const int AboutBoxID = 1003;
        public const int PurgeClientsID = 1004;

        /// <summary>
        /// The object registered as "dotnetbound". Its FocusCallback is the script function that
        /// receives Tab focus leaving a session, and its events bring viewport and focus changes
        /// back from the page.
        /// </summary>
        private BoundObject BoundObject { get; }

        /// <summary>
        /// The object registered as "SmartFrame". It gets the view model once the DataContext
        /// arrives, and OnClosing asks it whether the window may close.
        /// </summary>
        private SmartFrameObject SmartFrameObject { get; }

        /// <summary>
        /// Looks up the client object for the id in RuntimeClients, asks the container generator
        /// for that item's container, and then searches its visual tree for the SessionView. It
        /// returns null when the items list is empty or the id is unknown, and the search itself
        /// may also come back empty.
        /// </summary>
        public SessionView GetClient(string id)
        {
            if (Clients.Items.Items.Count <= 0 || !RuntimeClients.TryGet(id, out var client))
            {
                return null;
            }

            return VisualHelper.FindVisualChild<SessionView>(Clients.Items.ItemContainerGenerator.ContainerFromItem(client));
        }

        /// <summary>
        /// The browser belongs to the Clients element built from XAML, so it is only there after
        /// InitializeComponent has run.
        /// </summary>
        public ChromiumWebBrowser Browser
        {
            get { return Clients.Browser; }
        }

        public IFrame Frame
        {
            get
            {
                // Copied into a local so that the null check and the call use the same instance;
                // the result is null when there is no browser.
                var browser = Browser;
                return browser == null ? null : browser.GetMainFrame();
            }
        }

        /// <summary>
        /// The session that most recently held keyboard focus inside its container, kept so focus
        /// can go back to it when the window itself receives focus.
        /// </summary>
        private SessionView LastFocusedRuntime { get; set; }

        public bool HideDeveloperTools
        {
            get => (bool)GetValue(HideDeveloperToolsProperty);
            set => SetValue(HideDeveloperToolsProperty, value);
        }

        public ICommand BrowserReloadCommand
        {
            get => (ICommand)GetValue(BrowserReloadCommandProperty);
            set => SetValue(BrowserReloadCommandProperty, value);
        }

        public ICommand CheckForUpdatesCommand
        {
            get => (ICommand)GetValue(CheckForUpdatesCommandProperty);
            set => SetValue(CheckForUpdatesCommandProperty, value);
        }

        public ICommand PrintSmartFrameCommand
        {
            get => (ICommand)GetValue(PrintSmartFrameCommandProperty);
            set => SetValue(PrintSmartFrameCommandProperty, value);
        }

        public ICommand PurgeClientsCommand
        {
            get => (ICommand)GetValue(PurgeClientsCommandProperty);
            set => SetValue(PurgeClientsCommandProperty, value);
        }

        public ICommand ZoomShowCommand
        {
            get { return (ICommand)GetValue(ZoomShowCommandProperty); }
            set { SetValue(ZoomShowCommandProperty, value); }
        }

        public ICommand ZoomInCommand
        {
            get { return (ICommand)GetValue(ZoomInCommandProperty); }
            set { SetValue(ZoomInCommandProperty, value); }
        }

        public ICommand ZoomOutCommand
        {
            get { return (ICommand)GetValue(ZoomOutCommandProperty); }
            set { SetValue(ZoomOutCommandProperty, value); }
        }

        public ICommand ZoomResetCommand
        {
            get { return (ICommand)GetValue(ZoomResetCommandProperty); }
            set { SetValue(ZoomResetCommandProperty, value); }
        }

        public string FileName
        {
            get { return (string)GetValue(FileNameProperty); }
            set { SetValue(FileNameProperty, value); }
        }

        public string Html
        {
            get { return (string)GetValue(HtmlProperty); }
            set { SetValue(HtmlProperty, value); }
        }

        /// <summary>
        /// Only fires LoadHtml for window instances. LoadHtml returns early if the browser is not
        /// ready yet, and the initialization handler in the constructor loads the page later in
        /// that case.
        /// </summary>
        private static void OnHtmlPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is SmartFrameWindow smartFrameWindow)
            {
                smartFrameWindow.LoadHtml();
            }
        }

        public bool IsMouseOverZoomPopup
        {
            get { return (bool)GetValue(IsMouseOverZoomPopupProperty); }
            set { SetValue(IsMouseOverZoomPopupProperty, value); }
        }

        public IRuntimeClients RuntimeClients
        {
            get { return (IRuntimeClients)GetValue(RuntimeClientsProperty); }
            set { SetValue(RuntimeClientsProperty, value); }
        }

        public Size ViewPort
        {
            get { return (Size)GetValue(ViewPortProperty); }
            set { SetValue(ViewPortProperty, value); }
        }

        public double ZoomLevel
        {
            get { return (double)GetValue(ZoomLevelProperty); }
            set { SetValue(ZoomLevelProperty, value); }
        }

        /// <summary>
        /// InitializeComponent must run first, because every Browser access below reaches into the
        /// XAML-created Clients element.
        /// </summary>
        public SmartFrameWindow()
        {
            InitializeComponent();
            // With legacy binding on, the objects registered below are available to page script
            // without the page having to bind them explicitly, and a null NameConverter keeps .NET
            // member names unchanged in JavaScript instead of camel-casing them.
            Browser.JavascriptObjectRepository.Settings.LegacyBindingEnabled = true;
            Browser.JavascriptObjectRepository.NameConverter = null;
            Browser.ConsoleMessage += OnBrowserConsoleMessage;
            // Html may be set before Chromium has finished starting up, so the load is tried again
            // once the browser reports that it is initialized.
            Browser.IsBrowserInitializedChanged += (sender, args) => LoadHtml();
            Browser.LoadingStateChanged += OnBrowserLoadingStateChanged;
            Browser.FrameLoadStart += OnFrameLoadStart;
            Browser.ToolTipOpening += OnToolTipOpening; // we override the default tooltip provided by the browser.
            
            // The same life span handler instance goes to the browser and to SmartFrameObject, so
            // both work with one handler.
            var lifeSpanHandler = new CefLifeSpanHandler();
            Browser.RequestHandler = new CefRequestHandler();
            Browser.ResourceRequestHandlerFactory = new CefHandlers.CefResourceRequestHandlerFactory();
            Browser.LifeSpanHandler = lifeSpanHandler;
            Browser.MenuHandler = new CefContextMenuHandler();
            Browser.DownloadHandler = new CefDownloadHandler();
            // A first viewport taken from the window's size, used until the page reports its own
            // size through BoundObject.
            ViewPort = new Size(Width, Height);
            BoundObject = RegisterBoundObject(Browser);
            SmartFrameObject = RegisterSmartFrameObject(Browser, lifeSpanHandler);
            // The error indicator starts off; console errors turn it on and opening developer
            // tools from it turns it off again.
            StatusBarErrorImage.IsEnabled = false;
            // Each change in generator status lets newly built client containers be tagged and
            // wired for key and focus handling.
            Clients.Items.ItemContainerGenerator.StatusChanged += OnItemContainerGeneratorOnStatusChanged;
            Loaded += OnLoaded;
            DataContextChanged += OnDataContextChanged;
            PreviewKeyDown += OnPreviewKeyDown;
            GotKeyboardFocus += OnGotKeyboardFocus;
        }

        /// <summary>
        /// Console events arrive off the UI thread, so the indicator is changed through a
        /// synchronous Dispatcher.Invoke.
        /// </summary>
        private void OnBrowserConsoleMessage(object sender, ConsoleMessageEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                // Only Error-level messages light the indicator, and only while developer tools
                // are not hidden.
                if (e.Level == LogSeverity.Error && !HideDeveloperTools)
                {
                    StatusBarErrorImage.IsEnabled = true;
                }
            });

            // Curly braces are escaped because the message is later passed through String.Format by the trace.
            string message = e.Message.Replace("{", "{{").Replace("}", "}}");
            // Only Error and Fatal messages are traced; messages at any other level are dropped
            // here.
            if (e.Level == LogSeverity.Error || e.Level == LogSeverity.Fatal)
            {
                ixrinia.Utilities.DebugSingleton.Trace(ConvertLogSeverity(e.Level), message);
            }
        }

        /// <summary>
        /// Maps CEF severities to application log levels; Error, Fatal, Warning, Verbose and
        /// Disable have their own cases, and any other severity, such as Info or Default, becomes
        /// Info.
        /// </summary>
        private Utilities.Logging.LogLevel ConvertLogSeverity(LogSeverity severity)
        {
            switch (severity)
            {
                case LogSeverity.Error: return Utilities.Logging.LogLevel.Error;
                case LogSeverity.Fatal: return Utilities.Logging.LogLevel.Fatal;
                case LogSeverity.Warning: return Utilities.Logging.LogLevel.Warn;
                case LogSeverity.Verbose: return Utilities.Logging.LogLevel.Verbose;
                case LogSeverity.Disable: return Utilities.Logging.LogLevel.None;
                default: return Utilities.Logging.LogLevel.Info;
            }
        }

        /// <summary>
        /// Acts only when a load has finished, meaning IsLoading is false. It first applies the
        /// window's current ZoomLevel and then binds the browser's ZoomLevel to the DataContext's
        /// ZoomLevel, so later zoom changes in the view model reach the page; the binding is
        /// created again after every finished load.
        /// </summary>
        private void OnBrowserLoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            if (sender is ChromiumWebBrowser browser && !e.IsLoading)
            {
                browser.Dispatcher.Invoke(
                    () =>
                    {
                        browser.SetZoomLevel(this.ZoomLevel);
                        Binding zoomBinding = new Binding("ZoomLevel") { Source = this.DataContext };
                        browser.SetBinding(ChromiumWebBrowser.ZoomLevelProperty, zoomBinding);
                    });
            }
        }

        private void OnFrameLoadStart(object sender, FrameLoadStartEventArgs args)
        {
            // Loads in subframes are ignored, so only navigation of the main frame runs the reload
            // command, and only if the command allows it.
            if (args.Frame.Identifier == args.Browser.MainFrame.Identifier)
            {
                Dispatcher.Invoke(() =>
                {
                    if (BrowserReloadCommand?.CanExecute(null) ?? false)
                    {
                        BrowserReloadCommand?.Execute(null);
                    }
                });
            }
        }

        private void OnToolTipOpening(object sender, ToolTipEventArgs e)
        {
            e.Handled = true;
        }

        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            return Utilities.UI.Automation.DisabledAutomationPeer.CreateAutomationPeer(this,
                () => Utilities.UI.Automation.WindowAutomationPeer.CreateAutomationPeer(this));
        }

        /// <summary>
        /// A DataContext of any other type leaves the existing bindings as they are. The bindings
        /// for Left, Top, Width and Height are two-way, so moving or resizing the window writes the
        /// new values back to the view model.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is SmartFrameWindowViewModel smartFrameWindowViewModel)
            {
                SetBinding(Window.LeftProperty, new Binding("Left") { Source = smartFrameWindowViewModel, Mode = BindingMode.TwoWay });
                SetBinding(Window.TopProperty, new Binding("Top") { Source = smartFrameWindowViewModel, Mode = BindingMode.TwoWay });
                SetBinding(Window.WidthProperty, new Binding("Width") { Source = smartFrameWindowViewModel, Mode = BindingMode.TwoWay });
                SetBinding(Window.HeightProperty, new Binding("Height") { Source = smartFrameWindowViewModel, Mode = BindingMode.TwoWay });
                SmartFrameObject.SmartFrameWindowViewModel = smartFrameWindowViewModel;
                // The window's own properties follow the view model: the page HTML, zoom, clients and commands.
                SetBinding(RuntimeClientsProperty, new Binding { Source = smartFrameWindowViewModel });
                SetBinding(HtmlProperty, new Binding("Html") { Source = smartFrameWindowViewModel });
                SetBinding(FileNameProperty, new Binding("FileName") { Source = smartFrameWindowViewModel });
                SetBinding(ZoomLevelProperty, new Binding("ZoomLevel") { Source = smartFrameWindowViewModel });
                SetBinding(HideDeveloperToolsProperty, new Binding("HideDeveloperTools") { Source = smartFrameWindowViewModel, Mode = BindingMode.OneWay });
                SetBinding(IsMouseOverZoomPopupProperty, new Binding("IsMouseOverZoomPopup") { Source = smartFrameWindowViewModel, Mode = BindingMode.TwoWay });
                // Each command binding uses the registered property name as its path; for example,
                // ZoomInCommandProperty binds to a view model property named "ZoomInCommand".
                foreach (var command in new[] { BrowserReloadCommandProperty, CheckForUpdatesCommandProperty, PrintSmartFrameCommandProperty, PurgeClientsCommandProperty, ZoomShowCommandProperty, ZoomInCommandProperty, ZoomOutCommandProperty, ZoomResetCommandProperty })
                {
                    SetBinding(command, new Binding(command.Name) { Source = smartFrameWindowViewModel });
                }
            }
        }

        /// <summary>
        /// Does nothing while developer tools are hidden. Otherwise it opens them and clears the
        /// indicator until the next console error.
        /// </summary>
        private void OnErrorImageMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (HideDeveloperTools)
            {
                return;
            }

            Browser.ShowDevTools();
            StatusBarErrorImage.IsEnabled = false;
        }

        /// <summary>
        /// Acts only when the window element itself receives focus and not one of its children, so
        /// reactivating the window sends the user back to the last focused session.
        /// </summary>
        private void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (ReferenceEquals(this, e.NewFocus))
            {
                if (LastFocusedRuntime != null)
                {
                    GiveFocusToRuntimeControl(LastFocusedRuntime);
                }
            }
        }

        private void OnLoaded(object sender, EventArgs e)
        {
            SetupSystemMenu();
        }

        /// <summary>
        /// Runs on every generator status change but acts only once containers exist and
        /// RuntimeClients is set. A container's Tag holding the client key marks it as already
        /// wired, so later status changes do not attach handlers twice, and OnClientPreviewKeyDown
        /// reads that Tag as the client id.
        /// </summary>
        private void OnItemContainerGeneratorOnStatusChanged(object sender, EventArgs args)
        {
            if (RuntimeClients == null)
            {
                return;
            }

            ItemsControl items = Clients.Items;
            if (items.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                return;
            }

            foreach (var client in RuntimeClients.Clients)
            {
                DependencyObject dependencyObject = items.ItemContainerGenerator.ContainerFromItem(client.Value);
                if (dependencyObject is FrameworkElement frameworkElement && frameworkElement.Tag == null)
                {
                    frameworkElement.Tag = client.Key;
                    // A weak event manager is used so the container's event does not keep the
                    // window alive.
                    WeakEventManager<FrameworkElement, KeyEventArgs>.AddHandler(frameworkElement, "PreviewKeyDown", OnClientPreviewKeyDown);

                    // IsKeyboardFocusWithinChanged is a plain CLR event, so the handler sits on a
                    // small relay object that holds the window only through a weak reference.
                    var weakSmartFrameWindowRef = new WeakSmartFrameWindow(this);
                    frameworkElement.IsKeyboardFocusWithinChanged += weakSmartFrameWindowRef.OnClientIsKeyboardFocusWithinChanged;

                    // When Online opens we need to give focus to the default runtime client.
                    if (LastFocusedRuntime == null && IsKeyboardFocused)
                    {
                        // Posted at Input priority, so the search for the SessionView runs after
                        // the current status change has been handled and not inside it.
                        Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(() =>
                        {
                            LastFocusedRuntime = VisualHelper.FindVisualChild<SessionView>(frameworkElement);
                            if (LastFocusedRuntime != null)
                            {
                                GiveFocusToRuntimeControl(LastFocusedRuntime);
                            }
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Ctrl with plus or minus, on either the main keys or the numeric keypad, runs the zoom
        /// commands. The event is not marked handled, so the key keeps routing afterwards.
        /// </summary>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key) 
            {
                case Key.Add:
                case Key.OemPlus:
                {
                    if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) && (ZoomInCommand?.CanExecute(null) ?? false))
                    {
                        ZoomInCommand?.Execute(null);
                    }

                    break;
                }
                
                case Key.Subtract:
                case Key.OemMinus:
                {
                    if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) && (ZoomOutCommand?.CanExecute(null) ?? false))
                    {
                        ZoomOutCommand.Execute(null);
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Reached through WeakSmartFrameWindow. Only gaining focus, where NewValue is true,
        /// updates LastFocusedRuntime; losing focus leaves the previous value in place.
        /// </summary>
        private void OnClientIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Make sure the last focused client knows it's always up to date.
            if (sender is ContentPresenter contentPresenter &&
                (bool)e.NewValue)
            {
                SessionView sessionView = VisualHelper.FindVisualChild<SessionView>(contentPresenter);
                if (sessionView != null)
                {
                    LastFocusedRuntime = sessionView;
                }
                else
                {
                    DebugSingleton.Trace(Utilities.Logging.LogCategory.Trace, "Focus changed within the 'SmartFrame' but an associated runtime control couldn't be found.");
                }
            }
        }

        /// <summary>
        /// An async void handler: keyEventArgs.Handled is set before each await, because WPF
        /// finishes routing the event as soon as the handler returns at that await. It acts only
        /// for Tab on a container tagged with a string client id while the script focus callback is
        /// still alive.
        /// </summary>
        private async void OnClientPreviewKeyDown(object sender, KeyEventArgs keyEventArgs)
        {
            if (keyEventArgs?.Key == Key.Tab &&
                sender is FrameworkElement sessionFrameworkElement &&
                BoundObject?.FocusCallback != null &&
                !BoundObject.FocusCallback.IsDisposed &&
                sessionFrameworkElement.Tag is string clientId)
            {
                try
                {
                    SessionView sessionView = VisualHelper.FindVisualChild<SessionView>(sessionFrameworkElement);
                    if (sessionView == null)
                    {
                        return;
                    }
                    
                    // Shift+Tab means backward traversal, which leads to "Previous" if focus
                    // leaves the session.
                    bool isShiftKeyDown = keyEventArgs.KeyboardDevice?.Modifiers.HasFlag(ModifierKeys.Shift) == true;
                    bool shouldFocusPrevious = false;
                    bool shouldFocusNext = false;

                    // Don't allow focus leaving the emulator until the current field is valid (e.g. KF or an acceptable B value) or when toggling close the emulator (via the revealer)
                    if (sessionView.IsEmulatorMode)
                    {
                        // A PredictTab result of false is taken to mean that Tab leaves the
                        // emulator, so focus goes to the neighbouring client. If no emulator view
                        // model is found, neither flag is set and the key goes through normal WPF
                        // traversal.
                        EmulatorViewModel emulatorViewModel = sessionView.FindVisualChild<Emulator>()?.DataContext as EmulatorViewModel;
                        if (emulatorViewModel != null
                            && !emulatorViewModel.PredictTab(isShiftKeyDown))
                        {
                            if (isShiftKeyDown)
                            {
                                shouldFocusPrevious = true;
                            }
                            else
                            {
                                shouldFocusNext = true;
                            }
                        }
                    }
                    else // Panels / LookPresentationContainers
                    {
                        // Outside the emulator, Tab on the last tabbable control (or when there
                        // are none) leaves forward, and Shift+Tab on the first control leaves
                        // backward. For controls A, B and C with focus in C, Tab sets
                        // shouldFocusNext; with focus in B nothing is set and WPF moves focus to
                        // C.
                        IEnumerable<Control> tabbableControls = GetTabbableControls(sessionView);
                        Control firstControl = tabbableControls?.FirstOrDefault();
                        Control lastControl = tabbableControls?.LastOrDefault();

                        if (isShiftKeyDown)
                        {
                            if (firstControl == null || firstControl.IsKeyboardFocusWithin)
                            {
                                shouldFocusPrevious = true;
                            }
                        }

                        if (!isShiftKeyDown)
                        {
                            if (lastControl == null || lastControl.IsKeyboardFocusWithin)
                            {
                                shouldFocusNext = true;
                            }
                        }
                    }

                    // The script callback receives the client id and "Previous" or "Next". A
                    // Boolean true result means the page took the focus, and the browser control
                    // is then focused so that key input goes to the page.
                    if (shouldFocusPrevious)
                    {
                        keyEventArgs.Handled = true;
                        // Give focus to the previous client browser
                        JavascriptResponse response = await BoundObject.FocusCallback.ExecuteAsync(clientId, "Previous");
                        if (response != null
                            && response.Success
                            && response.Result is bool succeeded
                            && succeeded
                            && Browser is ChromiumWebBrowser chromiumWebBrowser)
                        {
                            chromiumWebBrowser.Focus();
                        }

                        return;
                    }

                    if (shouldFocusNext)
                    {
                        keyEventArgs.Handled = true;
                        JavascriptResponse response = await BoundObject.FocusCallback.ExecuteAsync(clientId, "Next");
                        if (response != null
                            && response.Success
                            && response.Result is bool succeeded
                            && succeeded)
                        {
                            Browser?.Focus();
                        }
                    }
                }
                catch (Exception e)
                {
                    // Don't propagate exceptions to outer application.
                    DebugSingleton.Trace(Utilities.Logging.LogCategory.Trace, $"{ixrinia.Resources.UIStrings.SmartFrame} Exception '{e.GetType().FullName}' occurred when processing tab key: {e.Message} ");
                }
            }
        }

        /// <summary>
        /// Registered with isAsync set to false, so page script calls its methods synchronously
        /// under the name "SmartFrame".
        /// </summary>
        private SmartFrameObject RegisterSmartFrameObject(ChromiumWebBrowser browser, CefLifeSpanHandler lifeSpanHandler)
        {
            var smartFrameObject = new SmartFrameObject(lifeSpanHandler, new ApplicationDispatcher(this.Dispatcher), this);
            browser.JavascriptObjectRepository.Register("SmartFrame", smartFrameObject, false, BindingOptions.DefaultBinder);

            return smartFrameObject;
        }

        private BoundObject RegisterBoundObject(ChromiumWebBrowser browser)
        {
            // The Lazy postpones reading RuntimeClients until BoundObject first needs it, because
            // that property is only bound once the DataContext has arrived.
            var boundObject = new BoundObject(new ApplicationDispatcher(this.Dispatcher), new Lazy<IRuntimeClients>(() => RuntimeClients), new MessageBoxService() { OwnerWindow = this });
            // Set view port for all clients
            boundObject.ViewPortChanged += (sender, args) => this.Dispatcher.BeginInvoke(DispatcherPriority.Render, (Action)(() =>
            {
                SetCurrentValue(ViewPortProperty, new Size(args.Width, args.Height));
            }));

            boundObject.FocusChanged += (sender, args) => Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(() =>
            {
                OnBoundObjectFocusChanged(args);
            }));

            browser.JavascriptObjectRepository.Register("dotnetbound", boundObject, false, BindingOptions.DefaultBinder);

            return boundObject;
        }

        /// <summary>
        /// Handles focus coming into a session from the page. The direction "Previous", or a Shift
        /// key held down, means entering from the end, so the last control or the last prompt
        /// receives focus.
        /// </summary>
        private void OnBoundObjectFocusChanged(FocusChangedArgs args)
        {
            SessionView client = GetClient(args.Id);
            if (client == null)
            {
                DebugSingleton.Trace(Utilities.Logging.LogLevel.Error, $"Bound client for id='{args.Id}' cannot be found.");
                return;
            }
            
            bool isShiftKeyDown = args.Direction.Equals("Previous")
                                  || Keyboard.IsKeyDown(Key.LeftShift)
                                  || Keyboard.IsKeyDown(Key.RightShift);

            // If in emulator mode, go to the first prompt in the emulator
            if (client.IsEmulatorMode)
            {
                // In emulator mode the caret moves to the first or last prompt; if there is no
                // emulator or the move fails, the session view itself takes focus.
                bool succeeded = false;
                Emulator emulator = client.FindVisualChild<Emulator>();
                if (emulator?.DataContext is EmulatorViewModel emulatorViewModel)
                {
                    emulator.Focus();
                    succeeded = isShiftKeyDown
                        ? emulatorViewModel.MoveCaretLast()
                        : emulatorViewModel.MoveCaretFirst();
                }

                if (!succeeded)
                {
                    client.Focus();
                }
            }
            else
            {
                // When focus is already inside the active container, normal WPF traversal is tried
                // first, and the method stops if focus stays inside that container. Otherwise the
                // first or last tabbable control is focused, and if there is no container or no
                // tabbable control the code falls back to GiveFocusToRuntimeControl.
                DisplayManagerView displayManagerView = client.FindVisualChild<DisplayManagerView>();
                LookPresentationContainer lookPresentationContainer = displayManagerView?.ActiveContainer;
                if (lookPresentationContainer != null)
                {
                    if (lookPresentationContainer.IsKeyboardFocusWithin)
                    {
                        if (Keyboard.FocusedElement is FrameworkElement focusedElement)
                        {
                            focusedElement.MoveFocus(new TraversalRequest(isShiftKeyDown
                                ? FocusNavigationDirection.Previous
                                : FocusNavigationDirection.Next));

                            if (Keyboard.FocusedElement is FrameworkElement nextFocusedElement
                                && lookPresentationContainer.IsAncestorOf(nextFocusedElement))
                            {
                                return;
                            }
                        }
                    }

                    List<Control> tabbableControls = GetTabbableControls(client)?.ToList();
                    if (tabbableControls != null
                        && tabbableControls.Any())
                    {
                        if (isShiftKeyDown)
                        {
                            tabbableControls.Last().Focus();
                        }
                        else
                        {
                            tabbableControls.First().Focus();
                        }

                        return;
                    }
                }
                
                GiveFocusToRuntimeControl(client, isShiftKeyDown);
            }
        }
    
        /// <summary>
        /// Chooses a single focus scope: the session by default, narrowed to the active container
        /// when one exists, and replaced by the revealer while it is expanded, so the revealer wins
        /// when both are present. The tabbable children of that scope are returned in the order
        /// FindTabbableChildren gives.
        /// </summary>
        private IEnumerable<Control> GetTabbableControls(SessionView sessionView)
        {
            DependencyObject focusScope = sessionView;

            // Check to see if we should include the panel controls or the revealer (we should never have both included as "tab-able" controls). 
            LookPresentationContainer lookPresentationContainer = sessionView.FindVisualChild<DisplayManagerView>()?.ActiveContainer;
            if (lookPresentationContainer != null)
            {
                focusScope = lookPresentationContainer;
            }

            SelectConnectionRevealerView revealer = sessionView.FindVisualChild<SelectConnectionRevealerView>();
            if (revealer.IsExpanded)
            {
                focusScope = revealer;
            }

            return focusScope == null ? null : VisualHelper.FindTabbableChildren(focusScope);
        }

        /// <summary>
        /// An expanded revealer gets a directional First or Last focus move; otherwise keyboard
        /// focus goes to the session view itself and lastControl has no effect.
        /// </summary>
        private void GiveFocusToRuntimeControl(SessionView sessionView, bool lastControl = false)
        {
            if (sessionView == null)
            {
                return;
            }

            SelectConnectionRevealerView selectConnectionRevealer = sessionView.FindVisualChild<SelectConnectionRevealerView>();
            if (selectConnectionRevealer?.IsExpanded == true)
            {
                selectConnectionRevealer.MoveFocus(new TraversalRequest(lastControl 
                    ? FocusNavigationDirection.Last 
                    : FocusNavigationDirection.First));
            }
            else
            {
                Keyboard.Focus(sessionView);
            }
        }

        /// <summary>
        /// SmartFrameObject can veto the close. base.OnClosing still runs after a veto, so Closing
        /// handlers see the request and can cancel as well. Cleanup runs only when the close goes
        /// ahead: clients are disconnected, the window hook is removed and Owner is cleared.
        /// </summary>
        protected override void OnClosing(CancelEventArgs cancelEventArgs)
        {
            if (!SmartFrameObject.InternalOnClosing())
            {
                cancelEventArgs.Cancel = true;
            }

            base.OnClosing(cancelEventArgs);

            if (cancelEventArgs.Cancel)
            {
                return;
            }

            BoundObject.DisconnectClients();
            UnhookSystemMenu();
            Owner = null;
        }

        /// <summary>
        /// Shows the pointer position relative to the window, in device-independent units.
        /// </summary>
        private void OnMainWindowMouseMove(object sender, MouseEventArgs e)
        {
            var position = e.GetPosition(this);
            MousePosition.Text = string.Format("X: {0} Y: {1}", position.X, position.Y);
        }

        private void OnZoomPopupMouseEnter(object sender, MouseEventArgs e)
        {
            IsMouseOverZoomPopup = true;
        }

        private void OnZoomPopupMouseLeave(object sender, MouseEventArgs e)
        {
            IsMouseOverZoomPopup = false;
        }

        /// <summary>
        /// Marks the button-down as handled so that the press does not route past the zoom popup.
        /// </summary>
        private void OnZoomPopupMouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            e.Handled = true;
        }

        private void LoadHtml()
        {
            if (Browser == null)
            {
                return;
            }

            if (!Browser.IsBrowserInitialized)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(Html))
            {
                var url = new Uri(FileName).AbsoluteUri;

                Browser.LoadHtml(Html, url);
            }
            else
            {
                // Html that is empty or only whitespace leads to this fixed navigation instead of
                // loading the document.
                Browser.Load("http://about:blank");
            }
        }

        /// <summary>
        /// Runs from Loaded, once the window has a handle. Items are inserted from index 5 of the
        /// system menu, and each insert moves the index on by one: a separator at 5, Developer
        /// Tools at 6, Reload at 7 and a separator at 8, then Check for Updates at 9 and a
        /// separator at 10 when a deployment configuration exists, and About last. When developer
        /// tools are hidden, every later index moves down by one. The hook is added last so that
        /// the new commands reach WndProc.
        /// </summary>
        private void SetupSystemMenu()
        {
            IntPtr handle = new WindowInteropHelper(this).Handle;
            IntPtr hMenu = GetSystemMenu(handle, false);
            int wPosition = 5;

            // A separator inserted by position, with no ID and no text.
            InsertMenu(hMenu, wPosition++, MF_BYPOSITION | MF_SEPARATOR, 0, string.Empty);
            if (!HideDeveloperTools)
            {
                InsertMenu(hMenu, wPosition++, MF_BYPOSITION, DeveloperToolsMenuID, ixrinia.Resources.UIStrings.MenuDeveloperTools);
            }

            InsertMenu(hMenu, wPosition++, MF_BYPOSITION, ReloadMenuID, ixrinia.Resources.UIStrings.MenuReload);
            InsertMenu(hMenu, wPosition++, MF_BYPOSITION | MF_SEPARATOR, 0, string.Empty);
            if (ixrinia.RuntimeClient.Deployment.DeploymentConfiguration.DeploymentConfigurationFileExists)
            {
                InsertMenu(hMenu, wPosition++, MF_BYPOSITION, CheckForUpdatesMenuID, ixrinia.Resources.UIStrings.MenuCheckForUpdates);
                InsertMenu(hMenu, wPosition++, MF_BYPOSITION | MF_SEPARATOR, 0, string.Empty);
            }

            // Underscores in the resource text become '&' so the Win32 menu shows them as
            // access-key mnemonics.
            InsertMenu(hMenu, wPosition++, MF_BYPOSITION, AboutBoxID, string.Format(ixrinia.Resources.UIStrings.MenuAboutProduct, License.LicenseSingleton.License.ProductName).Replace('_', '&'));
            HwndSource.FromHwnd(handle)?.AddHook(this.WndProc);
        }

        /// <summary>
        /// The handle is zero if the window never got one, and in that case there is no hook to
        /// remove.
        /// </summary>
        private void UnhookSystemMenu()
        {
            IntPtr hWnd = new WindowInteropHelper(this).Handle;
            if (hWnd != IntPtr.Zero)
            {
                HwndSource.FromHwnd(hWnd)?.RemoveHook(this.WndProc);
            }
        }

        /// <summary>
        /// Handles nothing unless the DataContext is the view model, and it always returns zero.
        /// Only the developer tools command sets handled, so the other commands still reach default
        /// processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (DataContext is SmartFrameWindowViewModel)
            {
                if (msg == WM_SYSCOMMAND)
                {
                    switch (wParam.ToInt32())
                    {
                        case DeveloperToolsMenuID:
                            var browser = Browser;
                            if (browser != null)
                            {
                                browser.ShowDevTools();
                            }
                            handled = true;
                            break;                        
                        case ReloadMenuID:
                            var browserToReload = Browser;
                            if (browserToReload == null)
                            {
                                break;
                            }
                            browserToReload.Reload(true);
                            break;      
                        case CheckForUpdatesMenuID:
                            if (!(CheckForUpdatesCommand?.CanExecute(null)
                                  ?? false))
                            {
                                break;
                            }
                            CheckForUpdatesCommand?.Execute(null);
                            break;
                        case AboutBoxID:
                            // The About dialog opens modally, owned by this window, with a view
                            // model built from the current license.
                            new ixrinia.RuntimeClient.Dialogs.HelpAboutDialog { DataContext = new HelpAboutDialogViewModel(ixrinia.License.LicenseSingleton.License), Owner = this }.ShowDialog();
                            break;
                        case PurgeClientsID:
                            if ((PurgeClientsCommand?.CanExecute(null) ?? false))
                            {
                                PurgeClientsCommand?.Execute(null);
                            }
                            break;
                    }
                }
                else if (msg == WM_INITMENUPOPUP)
                {
                    // For WM_INITMENUPOPUP, wParam is the handle of the menu that is about to
                    // open. Items are enabled by command ID, so their positions do not matter:
                    // Reload only once the browser is initialized, and Check for Updates according
                    // to the command's CanExecute.
                    var hMenuPopup = wParam;
                    // Initialize menu items.
                    int enableReload = 0 | (this.Browser.IsBrowserInitialized ? MF_ENABLED : MF_DISABLED);
                    EnableMenuItem(hMenuPopup, ReloadMenuID, enableReload);
                    var AreUpdatesAvailable = CheckForUpdatesCommand?.CanExecute(null) ?? false;
                    var enableCheckForUpdates = 0 | (AreUpdatesAvailable ? MF_ENABLED : MF_DISABLED);
                    EnableMenuItem(hMenuPopup, CheckForUpdatesMenuID, enableCheckForUpdates);
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Serves as the target of a container's focus event, so the event holds this small object
        /// and not the window. After the window has been collected, TryGetTarget fails and events
        /// are ignored.
        /// </summary>
        private class WeakSmartFrameWindow
        {
            private readonly System.WeakReference<SmartFrameWindow> m_WeakSmartWindowRef;

            public WeakSmartFrameWindow(SmartFrameWindow smartFrameWindow)
            {
                m_WeakSmartWindowRef = new System.WeakReference<SmartFrameWindow>(smartFrameWindow);
            }

            public void OnClientIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs args)
            {
                if (m_WeakSmartWindowRef.TryGetTarget(out var smartFrameWindow))
                {
                    smartFrameWindow.OnClientIsKeyboardFocusWithinChanged(sender, args);
                }
            }
        }
    }
}
