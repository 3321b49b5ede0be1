/*
 * Presents the display manager's screens through two containers: a base (master) container and a
 * popup container layered above it. Display manager events are passed through the dispatcher. A
 * screen that is not yet loaded is applied only when its Loaded event fires, through a one-shot
 * subscription that holds the screen weakly. The private ActiveScreen setter is the central
 * switch: a popup screen goes to the popup container and disables the base container, and any
 * other screen goes to the base container and clears the popup. Most read-only properties derive
 * from whichever container is active, and Submit events forward AID keys to the display manager.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ixrinia.ApplicationContext;
using ixrinia.Communications;
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using ixrinia.Utilities.UI;
using ixrinia.WpfControls;

namespace ixrinia.RuntimeClient
{
    public class DisplayManagerViewModel : ViewModelBase
    {
        private readonly IPopupMessages m_PopupMessages;
        private readonly IDisplayManager m_DisplayManager;
        private readonly ISettings m_Settings;
        private readonly IDispatcher m_Dispatcher;
        private readonly IGlobalObjectCollection m_GlobalObjectCollection;

        /// <summary>
        /// Keeps the handlers that turn scaling changes on the display settings into change
        /// notifications on this view model.
        /// </summary>
        private readonly PropertyObserver<IDisplaySettings> m_DisplaySettingsPropertyObserver;

        private readonly MasterPresentationContainerViewModel m_BaseContainer;
        private readonly PresentationContainerViewModel m_PopupContainer;        
        /// <summary>
        /// Starts at default(Visibility), which is Visible, so PopupVisibility is governed only by
        /// IsPopupVisible until the setter stores something else.
        /// </summary>
        private Visibility m_PopupVisibility;

        // Title bar color overrides
        private readonly LookColor m_TitleBarBackColor;
        private readonly LookColor m_TitleBarForeColor;

        public DisplayManagerViewModel (
            IDisplayManager displayManager, 
            IPopupMessages popupMessages, 
            ISettings settings, 
            IDispatcher dispatcher, 
            IGlobalObjectCollection globalObjectCollection,
            CommandLineParameters commandLineParameters)
        {
            m_PopupMessages = popupMessages;
            m_GlobalObjectCollection = globalObjectCollection;

            AppObject = m_GlobalObjectCollection.AppObject();
            if (AppObject is INotifyPropertyChanged notifyPropertyChanged)
            {
                PropertyChangedEventManager.AddHandler(notifyPropertyChanged, OnAppObjectPropertyChanged, string.Empty);
            }

            // With no command-line parameters this becomes HideNone, so both flags below are
            // false.
            var hideToolbars = commandLineParameters?.HideMenusAndToolBars ?? HideToolbars.HideNone;
            // Menus hide for HideFunctionKeys, HideFunctionKeysFullScreen or HideAll, but the
            // function key bar hides only for HideFunctionKeys or HideAll. With
            // HideFunctionKeysFullScreen alone, the base container hides menus while the popup
            // container keeps its function key bar.
            var hideMenus = hideToolbars.HasFlag(HideToolbars.HideFunctionKeys) || hideToolbars.HasFlag(HideToolbars.HideFunctionKeysFullScreen) || hideToolbars.HasFlag(HideToolbars.HideAll);
            var hideFunctionKeyBar = hideToolbars.HasFlag(HideToolbars.HideFunctionKeys) || hideToolbars.HasFlag(HideToolbars.HideAll);

            // Apply title bar color overrides from command-line parameters
            m_TitleBarBackColor = commandLineParameters?.BackColor;
            m_TitleBarForeColor = commandLineParameters?.ForeColor;

            // Both containers share the same display settings and command-line back color.
            m_BaseContainer = new MasterPresentationContainerViewModel(settings.Display, hideMenus, commandLineParameters?.BackColor);
            m_PopupContainer = new PresentationContainerViewModel(settings.Display, hideFunctionKeyBar, commandLineParameters?.BackColor);

            m_DisplayManager = displayManager;
            // The handlers call m_Dispatcher with a null-conditional, and m_Dispatcher is only
            // assigned further down this constructor. An event raised before that assignment does
            // nothing.
            m_DisplayManager.BaseScreenChanged += (sender, args) =>
            {
                m_Dispatcher?.Invoke(() => OnDisplayManagerBaseScreenChanged(sender, args));
            };

            m_DisplayManager.ActiveScreenChanged += (sender, args) =>
            {
                m_Dispatcher?.Invoke(() => OnDisplayManagerActiveScreenChanged(sender, args));
            };

            m_DisplayManager.MasterScreenChanged += (object sender, ScreenEventArgs args) =>
            {
                m_Dispatcher?.Invoke(() => OnDisplayManagerMasterScreenChanged(sender, args));
            };

            m_DisplayManager.BackColorChanged += (sender, args) =>
            {
                m_Dispatcher?.Invoke(() => OnPropertyChanged(nameof(BackgroundBrush)));
            };

            m_DisplayManager.Submit += (sender, args) =>
            {
                m_Dispatcher?.Invoke(() => OnSubmitScreen(sender, args));
            };

            // Unlike the other handlers, this notification is raised directly, on whichever thread
            // raises BusyStateChanged.
            m_DisplayManager.BusyStateChanged += (sender, args) => OnPropertyChanged(nameof(IsBusyVisibility));

            m_Settings = settings;
            m_DisplaySettingsPropertyObserver = new PropertyObserver<IDisplaySettings>(m_Settings.Display);
            // ScaleX and ScaleY are computed from ScalingPercentage, so all three are notified
            // together.
            m_DisplaySettingsPropertyObserver.RegisterHandler(p => p.ScalingPercentage, (display) =>
            {
                OnPropertyChanged(nameof(ScalingPercentage));
                OnPropertyChanged(nameof(ScaleX));
                OnPropertyChanged(nameof(ScaleY));
            });

            m_DisplaySettingsPropertyObserver.RegisterHandler(p => p.ScalingType, (display) =>
            {
                OnPropertyChanged(nameof(ScalingType));
            });

            m_Dispatcher = dispatcher;

            // The command's CanExecute follows the popup container's IsCloseable.
            ClosePopupCommand = new DelegateCommand(p => DoClosePopup(), p => CanClosePopup);

            // The initial screen is assigned directly, without the loaded check that the event
            // handlers below apply.
            ActiveScreen = m_DisplayManager.ActiveScreen;
        }

        /// <summary>
        /// The popup container takes precedence whenever it holds a screen; otherwise bindings see
        /// the base container.
        /// </summary>
        public PresentationContainerViewModel ActiveContainer
        {
            get
            {
                if (m_PopupContainer.ActiveScreen == null)
                    return m_BaseContainer;

                return m_PopupContainer;
            }
        }

        public IScreen ActiveScreen
        {
            get => ActiveContainer.ActiveScreen;
            private set
            {
                // Assigning the popup that is already shown returns early, so none of the
                // notifications below, including DisplayForm and Form, are raised.
                if (value != null && value.Popup)
                {
                    if (value == m_PopupContainer.ActiveScreen) return;

                    m_PopupContainer.ActiveScreen = value;

                    // Reset position defaults
                    m_PopupContainer.PopupFrameLeft = double.NaN;
                    m_PopupContainer.PopupFrameTop = double.NaN;
                    m_PopupContainer.PopupFrameWidth = double.NaN;
                    m_PopupContainer.PopupFrameHeight = double.NaN;
                    // The base screen stays displayed underneath but is disabled while a popup is
                    // active.
                    m_BaseContainer.IsEnabled = false;

                    OnPropertyChanged(nameof(ActiveScreen));
                    OnPropertyChanged(nameof(PopupContainer));
                    OnPropertyChanged(nameof(IsPopupVisible));
                    OnPropertyChanged(nameof(PopupVisibility));
                    OnPropertyChanged(nameof(PopupUnderlayVisibility));
                    OnPropertyChanged(nameof(ClosePopupVisibility));
                    OnPropertyChanged(nameof(PopupLeft));
                    OnPropertyChanged(nameof(PopupTop));
                }
                else
                {
                    // Null or non-popup screens land here. Null clears the base screen and also
                    // closes any popup.
                    if (value != m_BaseContainer.ActiveScreen)
                    {
                        m_BaseContainer.ActiveScreen = value;
                        OnPropertyChanged(nameof(ActiveScreen));
                        OnPropertyChanged(nameof(BaseContainer));
                    }

                    // Leaving popup mode clears the popup container, so ActiveContainer and Form
                    // fall back to the base container.
                    if (m_PopupContainer.ActiveScreen != null)
                    {
                        m_PopupContainer.ActiveScreen = null;
                        OnPropertyChanged(nameof(IsPopupVisible));
                        OnPropertyChanged(nameof(PopupVisibility));
                        OnPropertyChanged(nameof(PopupUnderlayVisibility));
                    }
                    m_BaseContainer.IsEnabled = true;
                }

                // Both form properties depend on which container is active, so they are notified
                // after every change that was not skipped above.
                OnPropertyChanged(nameof(DisplayForm));
                OnPropertyChanged(nameof(Form));
            }
        }

        private IApplicationObject AppObject { get; }

        /// <summary>
        /// Close the popup screen
        /// </summary>
        public DelegateCommand ClosePopupCommand { get; }

        public MasterPresentationContainerViewModel BaseContainer => m_BaseContainer;

        public Brush BackgroundBrush => m_DisplayManager.BackColor.ToSolidColorBrush();

        // Title bar — returns override color if set via command-line, else falls back to theme resource
        public Brush TitleBarBackColor => m_TitleBarBackColor != null
            ? m_TitleBarBackColor.ToSolidColorBrush()
            : (Brush)Application.Current.FindResource("lookTitleBarBrush");

        public Brush TitleBarForeColor => m_TitleBarForeColor != null
            ? m_TitleBarForeColor.ToSolidColorBrush()
            : (Brush)Application.Current.FindResource("lookTitleBarTextBrush");

        /// <summary>
        /// Prefers the active screen's caption, then the master screen's. A null or empty result
        /// becomes a single space.
        /// </summary>
        public string Caption
        {
            get
            {
                string caption = null;
                if (ActiveScreen != null)
                    caption = ActiveScreen.Caption;
                else if (MasterScreen != null)
                    caption = MasterScreen.Caption;

                return string.IsNullOrEmpty(caption) ? " " : caption;
            }
        }

        /// <summary>
        /// Takes the close key from the active container's form, then from the master form, and
        /// otherwise returns NoAID.
        /// </summary>
        public AidKey CloseKey
        {
            get
            {
                if (Form != null)
                    return Form.CloseKey;

                if (MasterForm != null)
                    return MasterForm.CloseKey;

                return AidKey.NoAID;
            }
        }

        /// <summary>
        /// The master form, when present, takes precedence over the active container's form for
        /// display.
        /// </summary>
        public FormViewModel DisplayForm => MasterForm ?? Form;

        public FormViewModel Form
        {
            get
            {
                if (m_PopupContainer.ActiveScreen != null)
                    return m_PopupContainer.DisplayForm;

                return m_BaseContainer.DisplayForm;
            }
        }

        public FunctionKeyBarViewModel FunctionKeyBar => DisplayForm?.FunctionKeyBar;

        /// <summary>
        /// Visible only while the host session is connected and the display manager reports busy.
        /// </summary>
        public Visibility IsBusyVisibility =>
            (m_DisplayManager.DisplayHostSession.IsConnected && m_DisplayManager.IsBusy)
                ? Visibility.Visible
                : Visibility.Collapsed;

        public bool IsEnabled
        {
            get { return ActiveContainer.IsEnabled; }
            set
            {
                // Targets the popup container while a popup screen is shown, otherwise the base
                // container.
                if (PopupContainer.ActiveScreen != null)
                    PopupContainer.IsEnabled = value;
                else
                    BaseContainer.IsEnabled = value;
            }
        }

        public FormViewModel MasterForm => m_BaseContainer.MasterForm;

        public IScreen MasterScreen => m_BaseContainer.MasterScreen;

        public string Message
        {
            get
            {
                string message = null;
                if (Form != null)
                    message = Form.Message;
                else if (MasterForm != null)
                    message = MasterForm.Message;

                return string.IsNullOrEmpty(message) ? " " : message;
            }
        }

        public PresentationContainerViewModel PopupContainer => m_PopupContainer;
        /// <summary>
        /// A non-popup screen, or a screen in emulator mode, never shows the popup frame.
        /// </summary>
        public bool IsPopupVisible
        {
            get
            {
                var screen = m_PopupContainer?.ActiveScreen;
                if (screen == null || !screen.Popup)
                    return false;

                if (screen.IsEmulatorMode)
                    return false;

                //If the form has a position, but no width or height set -> hide
                return double.IsNaN(PopupContainer.PopupFrameWidth) || 
                    double.IsNaN(PopupContainer.PopupFrameHeight) || 
                    (PopupContainer.PopupFrameWidth > 1 && PopupContainer.PopupFrameHeight > 1);
            }
        }

        public double PopupLeft => PopupContainer.PopupFrameLeft;
        public double PopupTop => PopupContainer.PopupFrameTop;

        /// <summary>
        /// Visible only when the stored visibility is Visible and IsPopupVisible holds.
        /// </summary>
        public Visibility PopupVisibility
        {
            get
            {
                if (m_PopupVisibility != Visibility.Visible)
                    return Visibility.Collapsed;

                if (!IsPopupVisible)
                    return Visibility.Collapsed;                

                return Visibility.Visible;
            }

            set
            {
                m_PopupVisibility = value;
                OnPropertyChanged(nameof(PopupVisibility));
            }
        }

        /// <summary>
        /// Depends only on whether the popup screen is a popup, so the underlay can show while the
        /// frame itself is hidden (emulator mode or a size of 1 or less).
        /// </summary>
        public Visibility PopupUnderlayVisibility
        {
            get
            {
                var screen = m_PopupContainer?.ActiveScreen;
                if (screen?.Popup == true)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Falls back to Proportional and 100 percent when no settings object is present.
        /// </summary>
        public DisplayScalingType ScalingType => m_Settings?.Display.ScalingType ?? DisplayScalingType.Proportional;

        public int ScalingPercentage => m_Settings?.Display.ScalingPercentage ?? 100;
        /// <summary>
        /// Example: ScalingPercentage 150 gives 150 / 100.0 = 1.5 on both axes.
        /// </summary>
        public double ScaleX => (ScalingPercentage / 100.0d);
        public double ScaleY => (ScalingPercentage / 100.0d);

        private bool m_ShowForms = true;
        /// <summary>
        /// Mirrored from the application object's ShowForms in OnAppObjectPropertyChanged.
        /// </summary>
        public bool ShowForms
        {
            get => m_ShowForms;
            set => SetProperty(ref m_ShowForms, value);
        }

        public Visibility Visible
        {
            get
            {
                if(MasterForm != null) 
                    return MasterForm.Visible;
                else if (Form != null)
                    return Form.Visible;

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Drives both the close command's CanExecute and ClosePopupVisibility.
        /// </summary>
        private bool CanClosePopup => PopupContainer.IsCloseable;

        public Visibility ClosePopupVisibility => !CanClosePopup ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Tries close paths in order: close the form when the popup screen has HasPs false, close
        /// the file on a local connection, then close the popup container when a close key exists.
        /// Otherwise the window-level Close command runs. With no popup screen, HasPs is null,
        /// which is not false, so the first branch is skipped.
        /// </summary>
        private void DoClosePopup()
        {
            if(PopupContainer.ActiveScreen?.HasPs == false)
                AppObject.CloseForm();

            else if (m_DisplayManager.DisplayHostSession.IsConnectedLocally)
                AppObject.CloseFile();

            else if (CloseKey != AidKey.NoAID)
                PopupContainer.Close();

            else
                ApplicationCommands.Close.Execute(null, null);
        }

        /// <summary>
        /// Only the ShowForms property is copied, and all other application-object changes are
        /// ignored. The handler is registered through PropertyChangedEventManager with an empty
        /// property name, so it receives every property change.
        /// </summary>
        private void OnAppObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ShowForms) && AppObject != null)
            {
                ShowForms = AppObject.ShowForms;
            }
        }

        /// <summary>
        /// Writes the base container directly, bypassing the ActiveScreen setter and its popup
        /// handling and notifications.
        /// </summary>
        private void OnBaseScreenChanged(object screen, LoadedEventArgs args)
        {
            m_BaseContainer.ActiveScreen = (IScreen)screen;
        }

        /// <summary>
        /// Routes through the ActiveScreen setter so that popup and non-popup screens go to the
        /// correct container.
        /// </summary>
        private void OnActiveScreenChanged(object screen, LoadedEventArgs args)
        {
            ActiveScreen = (IScreen)screen;
        }

        /// <summary>
        /// Only the master screen changes; the active screen and the popup container are left as
        /// they are.
        /// </summary>
        private void OnMasterScreenChanged(object masterScreen, LoadedEventArgs args)
        {
            BaseContainer.MasterScreen = (IScreen)masterScreen;
        }

        private void OnSubmitScreen(object sender, SubmitEventArgs e)
        {
            // IsEnabled reads the active container, so a key submitted while a popup is open is
            // dropped if the popup container is disabled.
            if (IsEnabled && e.AIDKey != HostKey.NoKey)
            {
                try
                {
                    PerformanceHelper.StartingSending();
                    // The AID key is cast to VirtualKey and sent with no extra argument, passing
                    // the auto-enter flag through.
                    m_DisplayManager?.SendKey((VirtualKey)e.AIDKey, null, e.AutoEnter);
                }
                catch (HostDisconnectException)
                {
                    // No reason to report on disconnect
                }
                catch (Exception ex)
                {
                    m_PopupMessages.ShowPopupError("Connection Error", ex.Message, "{lookNetworkErrorImage}");
                }
                finally
                {
                    // Runs even when sending throws, so every StartingSending call is paired with
                    // FinishedSending.
                    PerformanceHelper.FinishedSending();
                }
            }
            else if (e.AIDKey != HostKey.NoKey)
            {
                // Keys arriving while the display is disabled are only traced; NoKey is neither
                // sent nor traced.
                DebugSingleton.Trace(LogCategory.Client, LogLevel.Debug, "Display not enabled. Cannot process AID key '{0}'.", e.AIDKey);
            }
        }

        /// <summary>
        /// A screen is applied at once when it is loaded, is a dummy, or has an ActiveX field.
        /// Otherwise it is applied when its Loaded event fires, and a null screen clears the master
        /// screen immediately.
        /// </summary>
        private void OnDisplayManagerMasterScreenChanged(object sender, ScreenEventArgs args)
        {
            if (args.Screen != null)
            {
                if (args.Screen.IsLoaded || (args.Screen.IsDummy || args.Screen.Controls.OfType<IActiveXField>().Any()))
                {
                    OnMasterScreenChanged(args.Screen, new LoadedEventArgs(LoadEventType.Activation));
                }
                else
                {
                    // The second argument removes the wrapped handler from the screen's Loaded
                    // event.
                    var wrappedAction = WeakEventHandler.Wrap<EventHandler<LoadedEventArgs>>(OnMasterScreenChanged, evt => args.Screen.Loaded -= evt);

                    OnLoadedOnce(new ixrinia.Utilities.WeakReference<IScreen>(args.Screen), wrappedAction);
                }
            }
            else
                BaseContainer.MasterScreen = null;
            
        }

        /// <summary>
        /// Same pattern as the master-screen handler, but the result goes through the ActiveScreen
        /// setter, and null clears both containers' screens.
        /// </summary>
        private void OnDisplayManagerActiveScreenChanged(object sender, ScreenEventArgs args)
        {
            if (args.Screen != null)
            {
                if (args.Screen.IsLoaded || (args.Screen.IsDummy || args.Screen.Controls.OfType<IActiveXField>().Any()))
                {
                    OnActiveScreenChanged(args.Screen, new LoadedEventArgs(LoadEventType.Activation));
                }
                else
                {
                    var wrappedAction = WeakEventHandler.Wrap<EventHandler<LoadedEventArgs>>(OnActiveScreenChanged, eventHandler => args.Screen.Loaded -= eventHandler);
                    
                    OnLoadedOnce(new ixrinia.Utilities.WeakReference<IScreen>(args.Screen), wrappedAction);
                }
            }
            else
                ActiveScreen = null;
        }

        /// <summary>
        /// Same pattern again, but it writes only the base container, leaving any popup in place.
        /// </summary>
        private void OnDisplayManagerBaseScreenChanged(object sender, ScreenEventArgs args)
        {
            if (args.Screen != null)
            {
                if (args.Screen.IsLoaded || (args.Screen.IsDummy || args.Screen.Controls.OfType<IActiveXField>().Any()))
                {
                    OnBaseScreenChanged(args.Screen, new LoadedEventArgs(LoadEventType.Activation));
                }
                else
                {
                    var wrappedAction = WeakEventHandler.Wrap<EventHandler<LoadedEventArgs>>(OnBaseScreenChanged, eventHandler => args.Screen.Loaded -= eventHandler);

                    OnLoadedOnce(new ixrinia.Utilities.WeakReference<IScreen>(args.Screen), wrappedAction);
                }
            }
            else
                BaseContainer.ActiveScreen = null;
        }

        /// <summary>
        /// Subscribes only if the screen is still alive. If it has already been collected, the
        /// handler never runs.
        /// </summary>
        private static void OnLoadedOnce(ixrinia.Utilities.WeakReference<IScreen> weakScreen, EventHandler<LoadedEventArgs> eventHandler)
        {
            //Remove event handler immediately after fire
            var screen = weakScreen.Target;
            if (screen != null)
                screen.Loaded += OnScreenLoaded;

            // The local function calls the handler, then unsubscribes itself, so it fires at most
            // once per subscription.
            void OnScreenLoaded(object sender, LoadedEventArgs args)
            {
                eventHandler.Invoke(sender, args);
                var loadedScreen = weakScreen.Target;
                if (loadedScreen != null)
                    loadedScreen.Loaded -= OnScreenLoaded;
            }
        }

        /// <summary>
        /// Submits the active form's close key back through its screen's SubmitEvent, which raises
        /// the same submit path as a pressed key. A close key that is not positive does nothing.
        /// </summary>
        public void Close()
        {
            var form = Form;
            if (form != null && form.CloseKey > 0)
            {
                form.Screen.SubmitEvent((HostKey)form.CloseKey);
            }
        }

        /// <summary>
        /// Stores the popup frame rectangle in pixels and re-evaluates visibility. A width or
        /// height of 1 or less hides the frame.
        /// </summary>
        public void PositionPopup(int x, int y, int width, int height)
        {
            if (PopupContainer != null)
            {
                PopupContainer.PopupFrameLeft = x;
                PopupContainer.PopupFrameTop = y;
                PopupContainer.PopupFrameWidth = width;
                PopupContainer.PopupFrameHeight = height;
            }

            OnPropertyChanged(nameof(IsPopupVisible));
            OnPropertyChanged(nameof(PopupVisibility));
            OnPropertyChanged(nameof(PopupUnderlayVisibility));

            // Position changes are notified only when the frame is actually shown.
            if (IsPopupVisible)
            {
                OnPropertyChanged(nameof(PopupLeft));
                OnPropertyChanged(nameof(PopupTop));
            }
        }
    }
}
