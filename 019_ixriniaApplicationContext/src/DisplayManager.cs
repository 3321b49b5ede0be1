using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using ixrinia.Communications;
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.OpenAccess;
using ixrinia.Recognition;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.Fonts;
using ixrinia.Utilities.Logging;
using Screen = ixrinia.ApplicationContext.Screen;
using ixrinia.Objects;
using System.Windows.Threading;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Provides a display manager for a newlook host session.
    /// </summary>
    /// <remarks>
    /// Workflow is:
    /// <list type="number">
    /// <item>
    /// <description>A custom display manager will initiate a session loading with the appropriate recognition mode recognizer.</description>
    /// </item>
    /// <item>
    /// <description>When a screen is sent (custom display manager will initiate send or pass it on to host), the <see cref="SendScreen"/> event is raised and the custom display manager may inspect the data and take action.</description>
    /// </item>
    /// <item>
    /// <description>The host returns a screen and it is sent back to custom display manager and processed.</description>
    /// </item>
    /// <item>
    /// <description>This presents a new screen to the custom display manager via the <see cref="ReceivedScreen"/> event, to the established recognizer.</description>
    /// <description>If the recognition fails, then the screen shall search for a different screen ID and attempt to recognize with that screen ID.
    /// This process will repeat until either recognition is successful or all screen ids are exhausted</description>
    /// <description>Once recognition is successful, the custom display manager may process the recognized screen's data.</description>
    /// </item>
    /// </list>
    /// Use <see href="https://msdn.microsoft.com/en-us/library/system.diagnostics.switch.level(v=vs.110).aspx">TraceLevel.Info</see>
    /// for logging level <see cref="Utilities.SwitchAttribute.DisplayManager"/> in *.nlsettings
    /// to diagnose running newlook config script. Or use <see cref="Features"/>.
    /// </remarks>
    public class DisplayManager : IDisplayManager, IEnumerable<IScreen>, IEnumerable, IDisposable, IDisposed
    {
        private LookColor m_BackColor;
        private StatusIndicators m_Status;
        /// <summary>
        /// Internal Screen List.
        /// </summary>
        protected List<Screen> m_ScreenStack;
        private Screen m_MasterScreen;
        private Screen m_BaseScreen;
        /// <summary>
        /// The last busy value reported, so that BusyStateChanged is raised on changes only.
        /// </summary>
        bool m_LastBusyValue;
        private IOpenAccessDisplayHostSession m_DisplayHostSession;
        private IDisposable m_SendScope;
        /// <summary>
        /// Nesting depth of Update. Only the outermost call owns m_SendScope.
        /// </summary>
        private int m_ReentrantCount;
        /// <summary>
        /// Unbounded queue between session updates and screen processing.
        /// </summary>
        protected readonly BufferBlock<HostScreenDataQueueEntry> m_HostScreenDataQueue = new BufferBlock<HostScreenDataQueueEntry>();
        /// <summary>
        /// Guards m_CancelTokenSource.
        /// </summary>
        private readonly object m_LockObject = new object();
        private CancellationTokenSource m_CancelTokenSource;


        /// <summary>
        /// A screen was received.
        /// </summary>
        public event EventHandler<ScreenEventArgs> ReceivedScreen;

        /// <summary>
        /// A key is sent to the newlook host.
        /// </summary>
        public event EventHandler<SendScreenEventArgs> SendScreen;

        /// <summary>
        /// The base screen is changing.
        /// </summary>
        public event EventHandler<ScreenEventArgs> BaseScreenChanging;

        /// <summary>
        /// The base screen changed.
        /// </summary>
        public event EventHandler<ScreenEventArgs> BaseScreenChanged;

        /// <summary>
        /// The active screen changed.
        /// </summary>
        public event EventHandler<ScreenEventArgs> ActiveScreenChanged;

        /// <summary>
        /// The master screen changed.
        /// </summary>
        public event EventHandler<ScreenEventArgs> MasterScreenChanged;

        /// <summary>
        /// Back color property changed.
        /// </summary>
        public event EventHandler<EventArgs> BackColorChanged;

        /// <summary>
        /// Indicates the busy state has changed.
        /// </summary>
        public event EventHandler<BusyStateChangedEventArgs> BusyStateChanged;



        #region IDisplayManager Implementation
        /// <summary>
        /// A <see cref="ixrinia.Screen"/> is being closed.
        /// </summary>
        public event EventHandler<ScreenEventArgs> PreCloseForm;

        /// <summary>
        /// A <see cref="ixrinia.Screen"/> was closed.
        /// </summary>
        public event EventHandler<ScreenEventArgs> PostCloseForm;

        /// <summary>
        /// A func key which does not close the form is required.
        /// Typically EXIT or AID keys will close the form.
        /// </summary>
        public event EventHandler<SubmitEventArgs> Submit;

        /// <summary>
        /// Error while calculating property values.
        /// </summary>
        public event EventHandler<CalculatePropertyErrorEventArgs> CalculatePropertyError;

        IScreen IDisplayManager.MasterScreen
        {
            get { return MasterScreen; }
        }

        IScreen IDisplayManager.ActiveScreen
        {
            get { return ActiveScreen; }
        }

        /// <summary>
        /// Gets the master <see cref="Screen"/> if one is defined.
        /// </summary>
        /// <value>The associated newlook master screen if one is defined; <see langword="null" /> otherwise.</value>
        public virtual Screen MasterScreen
        {
            get { return m_MasterScreen; }
            protected set
            {
                // The previous master is disposed when it is replaced or cleared, so references to
                // it must not be used afterwards.
                if (m_MasterScreen != null)
                    m_MasterScreen.Dispose();
                m_MasterScreen = value;
                if (m_MasterScreen != null)
                    m_MasterScreen.BackColorDefault = m_BackColor;
            }
        }

        /// <summary>
        /// Gets or sets the active <see cref="Screen"/>.
        /// </summary>
        /// <value>The active newlook screen.</value>
        public virtual Screen ActiveScreen
        {
            // The top of the chain, which is a popup when one is open. It is null when there is no
            // base screen.
            get { return BaseScreen?.TopMost; }
            set
            {
                // Never pushes the current screen. ActiveScreenChanged fires even when value is
                // already the base screen.
                Screen oldScreen = ActiveScreen;
                SetActiveScreen(value, false);
                OnActiveScreenChanged(oldScreen, value);
            }
        }

        /// <summary>
        /// Gets or sets the back color for new <see cref="Screen"/>s and the color for non-graphical areas on existing <see cref="Screen"/>s.
        /// </summary>
        public LookColor BackColor
        {
            // Falls back to the scheme default when no color was set.
            get { return m_BackColor ?? BackColorDefault; }
            set
            {
                // Compared with the effective color, so setting the scheme default while none is
                // set does nothing and raises no event.
                if (!BackColor.Equals(value))
                {
                    m_BackColor = value;
                    if (MasterScreen != null)
                        MasterScreen.BackColorDefault = value;
                    // Only the master and the non-dummy active chain are updated here. Stacked
                    // screens get m_BackColor when ProcessScreen shows them again.
                    foreach (Screen screen in this)
                        screen.BackColorDefault = value;
                    BackColorChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        #endregion

        #region DisplayManager Members
        /// <summary>
        /// Gets the default back color of the current display scheme.
        /// </summary>
        public LookColor BackColorDefault
        {
            get { return Settings.Display.CurrentDisplayScheme.BackgroundColor(DisplayCategory.BACKGROUND, 0x720000); }
        }

        /// <summary>
        /// Gets the status of the display manager.
        /// </summary>
        public StatusIndicators Status
        {
            get
            {
                return m_Status;
            }
            private set
            {
                // The event and the busy update happen only on a real change.
                if (value != m_Status)
                {
                    m_Status = value;
                    OnStatusChanged();

                    Logger.Debug("DisplayManager.Status = {0}", m_Status);
                }
            }
        }

        /// <summary>
        /// Triggered when the display manager status changes.
        /// </summary>
        public event StatusChangedHandler StatusChanged;

        /// <summary>
        /// Triggered the <see cref="StatusChanged"/> event.
        /// </summary>
        protected void OnStatusChanged()
        {
            StatusChanged?.Invoke(Status);

            // Busy status is recomputed after the StatusChanged handlers run.
            UpdateBusyStatus();
        }

        /// <summary>
        /// Gets or sets wait time in seconds for the host to become idle after sending a command.
        /// </summary>
        public TimeSpan WaitForScreenDelayWhenBusy { get; set; }

        /// <summary>
        /// Gets or sets the wait time to wait for a file to close when the <see cref="StatusIndicatorsExtensions.IsHostIdle(StatusIndicators)"/> is <see langword="true"/>.
        /// </summary>
        public TimeSpan WaitForScreenDelayWhenIdle { get; set; }

        /// <summary>
        /// Gets a value indicating whether or not to host is busy processing a request.
        /// </summary>
        public virtual bool IsBusy { get { return IsClientBusy || Status.IsBusy(); } }

        /// <summary>
        /// Gets or sets a value indicating whether the client is busy.
        /// </summary>
        public virtual bool IsClientBusy
        {
            get
            {
                return DisplayHostSession.IsClientBusy;
            }
            set
            {
                // Written through to the session. Busy status is recomputed only when the value
                // changes.
                if (value != DisplayHostSession.IsClientBusy)
                {
                    DisplayHostSession.IsClientBusy = value;
                    UpdateBusyStatus();
                }
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets the current display mode.
        /// </summary>
        public DisplayMode DisplayMode
        {
            get
            {
                // Any level other than NoRecog and Text counts as graphical here.
                // IsGraphicalScreen(null) counts only Full and FullCache.
                if (RecognitionConfiguration.RecogLevel == RecognitionLevel.NoRecog || RecognitionConfiguration.RecogLevel == RecognitionLevel.Text)
                {
                    return DisplayMode.Emulator;
                }

                return DisplayMode.Graphical;
            }

            set
            {
                if (DisplayMode == value)
                    return;

                // When leaving graphical mode, the active control first writes its cursor to the
                // host screen, so the saved position reflects the last focused control.
                if (DisplayMode == DisplayMode.Graphical)
                    ActiveScreen?.ActiveControl?.UpdateHostCursorPosition();

                // 0 when there is no active host screen.
                var cursorPosition = ActiveScreen?.HostScreen?.CursorPosition ?? 0;

                // Graphical always selects Full and emulator always selects NoRecog, whatever
                // level was set before.
                RecognitionConfiguration.RecogLevel = value == DisplayMode.Graphical ? RecognitionLevel.Full : RecognitionLevel.NoRecog;
                // Field values are written to the session without a key before the screens are
                // rebuilt in the new mode.
                UpdateFields(DisplayHostSession, ActiveScreen, VirtualKey.NoKey, null);
                // Every screen is processed again, so ActiveScreen below refers to the rebuilt
                // instance.
                RenewAllScreens();

                var hostScreen = ActiveScreen?.HostScreen;
                if (hostScreen == null)
                    return;

                // The saved cursor is put back on the rebuilt screen, and focus follows it.
                hostScreen.CursorPosition = cursorPosition;
                ActiveScreen.SetFocusOnControl();

                if(ActiveScreen.FocusField != null)
                    ActiveScreen.ActiveControl = ActiveScreen.FocusField;
            }
        }

        /// <inheritdoc />
        public virtual bool Disposed
        {
            // Also true before the session is first read, because the session is created lazily.
            get { return m_DisplayHostSession == null; }
        }

        private Lazy<IOpenAccessDisplayHostSession> LazyDisplayHostSession { get; }

        /// <summary>
        /// Gets the <see cref="DisplayManager"/>'s associated <see cref="IDisplayHostSession"/>.
        /// </summary>
        /// <value>An <see cref="IDisplayHostSession"/> reference.</value>
        public virtual IOpenAccessDisplayHostSession DisplayHostSession
        {
            get
            {
                if (m_DisplayHostSession == null)
                {
                    // The field is assigned before UpdateBusyStatus, which reads IsClientBusy
                    // through this getter. Because of this order, that read does not enter this
                    // block again.
                    m_DisplayHostSession = LazyDisplayHostSession.Value;
                    UpdateBusyStatus();
                    // Handlers are attached once, on first access.
                    m_DisplayHostSession.ClientBusyStateChanged += OnSessionClientBusyStateChanged;
                    m_DisplayHostSession.Updated += OnSessionUpdated;
                    m_DisplayHostSession.Connected += OnSessionConnected;
                    m_DisplayHostSession.Disconnected += OnSessionDisconnected;
                    m_DisplayHostSession.Closed += OnSessionClosed;
                }

                return m_DisplayHostSession;
            }
        }

        /// <summary>
        /// Gets the (newlook Host) base <see cref="Screen"/>.
        /// </summary>
        /// <value>The base screen.</value>
        public Screen BaseScreen
        {
            get { return m_BaseScreen; }
        }

        IScreen IDisplayManager.BaseScreen
        {
            get { return BaseScreen; }
        }

        /// <summary>
        /// Get and set if the session name, which is used in the <see cref="Title" /> as &amp;S.
        /// </summary>
        /// <value>The name of the session.</value>
        /// <remarks>This is used for the &amp;S code.</remarks>
        public string SessionName { get; set; }

        /// <summary>
        /// Gets the displayed title text.
        /// </summary>
        public string Title
        {
            get { return GenerateDisplayTitle(ActiveScreen); }
        }

        /// <summary>
        /// Initializes a new <see cref="DisplayManager"/> instance.
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="settings">Settings object.</param>
        /// <param name="screenFactory">ScreenFactory.</param>
        /// <param name="dispatcher">Dispatcher extension for Non-UI task scheduling.</param>
        /// <param name="eventQueue">Event Queue for Non-UI thread jobs.</param>
        /// <param name="loggerFactory">logger.</param>
        /// <param name="recognitionConfiguration"></param>
        /// <param name="lazyDisplayHostSession"></param>
        public DisplayManager(SidRepository repository, ISettings settings, IScreenFactory screenFactory, IDispatcher dispatcher, IEventQueue eventQueue, ILoggerFactory loggerFactory, RecognitionConfiguration recognitionConfiguration, Lazy<IOpenAccessDisplayHostSession> lazyDisplayHostSession)
        {
            Repository = repository;
            Settings = settings;
            ScreenFactory = screenFactory;
            Dispatcher = dispatcher;
            EventQueue = eventQueue;
            Logger = loggerFactory.CreateLogger(LogCategory.ApplicationContext);
            PerfLogger = loggerFactory.CreateLogger(LogCategory.Performance);
            RecognitionConfiguration = recognitionConfiguration;
            LazyDisplayHostSession = lazyDisplayHostSession;
            // The delays are copied from the preferences once, here.
            WaitForScreenDelayWhenBusy = settings.Preferences.WaitForScreenDelayWhenBusy;
            WaitForScreenDelayWhenIdle = settings.Preferences.WaitForScreenDelayWhenIdle;
            m_ScreenStack = new List<Screen>();
            m_LastBusyValue = false;
        }

        /// <summary>
        /// Finalizes this <see cref="DisplayManager"/>.
        /// </summary>
        ~DisplayManager()
        {
            Dispose(false);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Releases the resources used by this <see cref="DisplayManager"/>.
        /// </summary>
        /// <param name="dispose">
        /// <see langword="true"/> to release both native resources and managed resources; <see langword="false"/> to release only native
        /// resources.
        /// </param>
        protected virtual void Dispose(bool dispose)
        {
            if (m_DisplayHostSession != null)
            {
                // The session is disposed first and its handlers are removed, so its callbacks are
                // detached before the screens are disposed.
                DisposeSession(m_DisplayHostSession);
                m_DisplayHostSession = null;
            }

            DestroyPopups();
            var baseScreen = BaseScreen;
            // The base may already be disposed, so the check avoids disposing it twice here.
            if (baseScreen != null && !baseScreen.Disposed)
            {
                baseScreen.Dispose();
                baseScreen = null;
            }

            foreach (Screen screen in m_ScreenStack)
            {
                screen.Dispose();
            }

            if (MasterScreen != null)
                MasterScreen.Dispose();

        }

        /// <summary>
        /// Disposes the session.
        /// </summary>
        /// <param name="session">The session.</param>
        protected virtual void DisposeSession(IOpenAccessDisplayHostSession session)
        {
            session.ClientBusyStateChanged -= OnSessionClientBusyStateChanged;
            session.Connected -= OnSessionConnected;
            session.Disconnected -= OnSessionDisconnected;
            session.Closed -= OnSessionClosed;
            session.Dispose();
        }

        /// <summary>
        /// Gets the repository.
        /// </summary>
        /// <value>The repository.</value>
        public SidRepository Repository { get; }

        /// <summary>
        /// Gets the settings.
        /// </summary>
        /// <value>The settings.</value>
        public ISettings Settings { get; }

        /// <summary>
        /// Gets the IDispatcher.
        /// </summary>
        /// <value>The Dispatchers.</value>
        protected IDispatcher Dispatcher { get; }

        public IEventQueue EventQueue { get; }

        /// <summary>
        /// Gets the logger.
        /// </summary>
        /// <value>The logger.</value>
        protected ILogger Logger { get; }

        /// <summary>
        /// Gets the performance logger.
        /// </summary>
        protected ILogger PerfLogger { get; }

        /// <summary>
        /// Gets the <see cref="ScreenFactory"/>.
        /// </summary>
        /// <value>The screen factory.</value>
        protected IScreenFactory ScreenFactory { get; }

        /// <summary>
        /// Gets the <see cref="RecognitionConfiguration"/>.
        /// </summary>
        /// <value>The recognition configuration.</value>
        protected RecognitionConfiguration RecognitionConfiguration { get; }

        #region New Form Methods
        /// <summary>
        /// Creates a new modal popup <see cref="Screen" />.
        /// </summary>
        /// <param name="x">The x-coordinate of the upper-left corner of the popup in characters, where the leftmost character is location 1, 1.</param>
        /// <param name="y">The y-coordinate of the upper-left corner of the popup in lines, where the top row is 1.</param>
        /// <param name="width">The width of the popup in characters.</param>
        /// <param name="height">The height of the popup in lines.</param>
        /// <returns>A new newlook <see cref="Screen" />.</returns>
        public Screen NewPopupForm(int x, int y, int width, int height)
        {
            var screen = ScreenFactory.CreateModalPopup(x, y, width, height);

            LoadScreen(screen);

            return screen;
        }

        /// <summary>
        /// Creates a new newlook <see cref="Screen"/>.
        /// </summary>
        /// <returns>A new <see cref="Screen"/>.</returns>
        public Screen NewForm()
        {
            var screen = ScreenFactory.CreateScreen();

            LoadScreen(screen);

            return screen;
        }

        /// <summary>
        /// Creates a new newlook master <see cref="Screen"/>.
        /// </summary>
        /// <param name="designMode">True to create the screen in design mode.</param>
        /// <returns>A new newlook master screen.</returns>
        public Screen NewMasterForm(bool designMode = false)
        {
            var screen = ScreenFactory.CreateMasterScreen(new CreateScreenOptions { IsDesignMode = designMode });

            LoadScreen(screen);

            return screen;
        }

        /// <summary>
        /// Creates a new host <see cref="Screen" />.
        /// </summary>
        /// <returns>A new newlook <see cref="Screen" />.</returns>
        /// <remarks>Use this method to create new host screens.</remarks>
        public Screen NewHostForm()
        {
            // Always 24 by 80, independent of the host size.
            var screen = ScreenFactory.CreateScreen(new HostScreenData(24, 80), RecognitionFlags.None);

            LoadScreen(screen);

            return screen;
        }

        /// <summary>
        /// Updates the host using the given key.
        /// </summary>
        /// <param name="key">Key to update.</param>
        /// <param name="focusField">Field that has the focus during the update.</param>
        /// <param name="autoEnter">An autoenter field to include in the update.</param>
        public virtual void SendKey(VirtualKey key, IField focusField = null, IField autoEnter = null)
        {
            Screen screenToSend = ActiveScreen;
            if (screenToSend == null)
                return;

            // A send handler that reports failure stops the key before anything is marked busy.
            if (screenToSend.TriggerSendEvent(key) != TriggerResult.NoFailure)
                return;

            // Marked busy before Update so that the busy state holds during the send. If Update
            // fails, both the busy flag and the disabled screen are reverted.
            IsClientBusy = true;
            // The casts require Field instances: a null passes, but any other IField
            // implementation throws InvalidCastException.
            if (!Update(
                key,
                (Field) focusField ?? screenToSend.FocusField,
                (Field) autoEnter))
            {
                screenToSend.Enabled = true;
                IsClientBusy = false;
            }
        }
        #endregion

        #region Form Methods
        private ScreenID FindIdByName(string sForm)
        {
            // Null screen name results in newlookException
            if (string.IsNullOrEmpty(sForm))
            {
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.ScreenIDInvalid);
            }

            // Null or empty names and unknown names both throw, so this never returns null.
            var screenID = Repository.ScreenIDs.FindByName(sForm);
            if (null == screenID)
            {
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.ScreenIDNotFound, sForm);
            }

            return screenID;
        }

        /// <summary>
        /// Pops Screen or closes BaseScreen.
        /// </summary>
        protected virtual void CloseScreen(PopScreenOptions popScreenOption)
        {
            Screen activeScreen = ActiveScreen;
            if (activeScreen == null)
                return;

            // Closing a popup removes only that popup. The screens below stay, and the stack is
            // untouched.
            if (activeScreen.Popup)
            {
                Screen screenBelow = activeScreen.Below;
                if (screenBelow == null)
                {
                    // A popup with nothing below clears the whole active chain.
                    ActiveScreen = null;
                    return;
                }
                screenBelow.RemovePopup();
                // The event mask is cleared on the screen that becomes the top.
                screenBelow.EventMask = 0;
                OnActiveScreenChanged(activeScreen, ActiveScreen);
                return;
            }

            // Screens in the active chain are reset before the base is popped or cleared.
            ResetAllScreens();

            if (popScreenOption == PopScreenOptions.PopScreens && PopScreen())
                return;

            // Reached when there is no stacked screen to return to, or with DontPopScreens. Events
            // are turned off so that nothing further reaches the screen being cleared.
            ActiveScreen.IsEventsEnabled = false;
            ActiveScreen = null;
        }

        private void ResetAllScreens()
        {
            for (Screen screen = ActiveScreen; screen != null; screen = screen.Below)
            {
                // Above and Below are saved before Reset and written back on both sides
                // afterwards. This keeps the chain, and this loop's walk down it, intact whatever
                // Reset does to the links.
                Screen above = screen.Above;
                Screen below = screen.Below;
                screen.Reset(RecognitionFlags.None);
                if (above != null)
                {
                    screen.Above = above;
                    above.Below = screen;
                }

                if (below != null)
                {
                    screen.Below = below;
                    below.Above = screen;
                }
            }
        }

        IScreen IDisplayManager.CreateDummyScreen()
        {
            return CreateDummyScreen();
        }

        public Screen CreateDummyScreen()
        {
            return ScreenFactory.CreateDummyScreen();
        }

        /// <inheritdoc />
        public Task OpenFileAsync(string fileName)
        {
            return DisplayHostSession.OpenFileAsync(fileName);
        }

        IScreen IDisplayManager.OpenForm(string sForm, string tag)
        {
            return OpenForm(sForm, tag);
        }

        public Screen OpenForm(string sForm, string tag)
        {
            var screenID = FindIdByName(sForm);
            return OpenForm(screenID, tag);
        }

        private void ValidateNotHostScreen(ScreenID screenID)
        {
            if (screenID.HasPs)
                {
                    throw new NewlookRuntimeEnumException<RuntimeErrors>(
                        RuntimeErrors.OpenFormNotSupportedForHostScreens,
                        screenID.Name);
                }
        }

        private void ValidateScreenIDSupportsLocale(ScreenID screenID, uint locale)
        {
            if (!screenID.SupportsLocale(locale))
            {
                // This is because ScreenID.GetACode has an out-of-range index if this condition occurs.
                // This shouldn't occur in our tests, but does in manual testing.
                throw new NewlookRuntimeEnumException<RuntimeErrors>(
                    RuntimeErrors.ScreenIdLocaleCodes,
                    screenID.Name);
            }
        }

        /// <summary>
        /// Opens a named new form.
        /// </summary>
        /// <param name="screenID"></param>
        /// <param name="tag">The tag.</param>
        /// <returns>The new <see cref="Screen"/>.</returns>
        public virtual Screen OpenForm(ScreenID screenID, string tag)
        {
            // Master forms are refused here with the same error as host screens. They open through
            // OpenMasterForm.
            if (screenID.IsMasterForm)
            {
                throw new NewlookRuntimeEnumException<RuntimeErrors>(
                    RuntimeErrors.OpenFormNotSupportedForHostScreens,
                    screenID.Name);
            }

            ValidateNotHostScreen(screenID);
            ValidateScreenIDSupportsLocale(screenID, DisplayHostSession.RegionInfo.Locale);

            var screen = ScreenFactory.CreateScreen(screenID, new CreateScreenOptions { Tag = tag });

            // Pushes the current screen and keeps existing popups.
            ProcessScreen(screen, true, false);

            return screen;
        }

        /// <summary>
        /// Opens a master form.
        /// </summary>
        /// <param name="screenID"></param>
        /// <returns>The new <see cref="Screen"/>.</returns>
        public virtual Screen OpenMasterForm(ScreenID screenID)
        {
            ValidateNotHostScreen(screenID);
            ValidateScreenIDSupportsLocale(screenID, DisplayHostSession.RegionInfo.Locale);

            var screen = ScreenFactory.CreateScreen(
                screenID);

            // if the nsid is ever scraped,
            // this could cause some issues somewhere
            // prior to having screen tags
            screen.IsDummy = false;

            // Replacing the master disposes the previous one. Init runs only after the properties
            // are calculated.
            MasterScreen = screen;
            OnMasterScreenChanged(screen);

            CalculateAllProperties(screen);
            TriggerInitEvent(screen);

            return screen;
        }

        IScreen IDisplayManager.OpenMasterForm(string masterFormName)
        {
            return OpenMasterForm(masterFormName);
        }

        /// <summary>
        /// Opens a named master form.
        /// </summary>
        /// <param name="sForm">The name of the master form.</param>
        /// <returns>The new <see cref="Screen"/>.</returns>
        public Screen OpenMasterForm(string sForm)
        {
            var screenID = FindIdByName(sForm);

            // The active screen's event mask is cleared before the master form opens.
            if (ActiveScreen != null)
                ActiveScreen.EventMask = 0;

            return OpenMasterForm(screenID);
        }

        /// <summary>
        /// The Open the provided host screen data.
        /// </summary>
        public virtual Screen Open(HostScreenData hostScreenData)
        {
            var screen = ScreenFactory.CreateScreen(hostScreenData);

            ProcessScreen(screen);

            return screen;
        }

        /// <summary>
        /// Opens the host screen with the given id.
        /// </summary>
        /// <param name="scrnid"></param>
        public virtual Screen Open(ScreenID scrnid)
        {
            Screen screen;

            // Added forms are built from the ID alone. Other forms take their host data from the
            // repository record.
            if (scrnid.IsAddedForm)
            {
                screen = ScreenFactory.CreateScreen(scrnid);
            }
            else
            {
                var screenRecord = Repository.FindByScreenID(scrnid);
                screen = ScreenFactory.CreateScreen(screenRecord.HostScreenData, scrnid);
            }

            ProcessScreen(screen);

            return screen;
        }

        /// <summary>
        /// Closes the master form.
        /// </summary>
        public virtual void CloseMasterForm()
        {
            // The active screen's event mask is cleared before the master form is removed.
            if (ActiveScreen != null)
                ActiveScreen.EventMask = 0;

            MasterScreen = null;
            OnMasterScreenChanged(null);
        }

        /// <summary>
        /// Shows a dialog box (a modal popup screen) above the active screen, keeping the popups
        /// already shown; <see cref="CloseDialogBox"/> removes it again.
        /// </summary>
        public void ProcessDialogBox(Screen screen) => ProcessScreen(screen, true, false);

        /// <summary>
        /// Closes the dialog box shown last by <see cref="ProcessDialogBox(Screen)"/>.
        /// </summary>
        public void CloseDialogBox() => CloseScreen(PopScreenOptions.PopScreens);

        /// <summary>
        /// Closes the current form.
        /// </summary>
        public virtual void CloseForm()
        {
            Screen target = ActiveScreen;
            if (target == null)
                return;

            // Screens with HasPs set are never closed here.
            if (target.HasPs)
                return;

            // The order is PreCloseForm, then the screen's close events, then the close, then
            // PostCloseForm with the same screen object.
            OnPreCloseForm(target);
            target.TriggerCloseEvents();
            CloseScreen(PopScreenOptions.PopScreens);
            OnPostCloseForm(target);
        }
        #endregion

        #region Update Methods
        /// <summary>
        /// Updates the host using the given key.
        /// </summary>
        /// <param name="virtualKey">Key to update.</param>
        /// <param name="focusField">Field that has the focus during the update.</param>
        /// <param name="autoEnterField">An autoenter field to include in the update.</param>
        /// <returns>Returns true if the update was sent; otherwise false.</returns>
        protected virtual bool Update(VirtualKey virtualKey, Field focusField, Field autoEnterField)
        {
            Screen screenToActivate = ActiveScreen;

            // nothing to activate
            if (screenToActivate == null)
                return false;

            // test for not being connected -- not application focus or window handle etc.
            if (!DisplayHostSession.IsConnected)
                return false;

            // Fields that belong to another screen are rejected rather than sent.
            if (focusField != null && !screenToActivate.Fields.Contains(focusField))
            {
                Logger.Warn("'Focus' field '{0}' does not match field in screen '{1}'.", focusField, screenToActivate);
                return false;
            }

            if (autoEnterField != null && !screenToActivate.Fields.Contains(autoEnterField))
            {
                Logger.Warn("'AutoEnter' field '{0}' does not match field in screen '{1}'.", autoEnterField, screenToActivate);
                return false;
            }

            if (focusField != null)
            {
                focusField.UpdateHostCursorPosition();
            }

            // Set open access mappings in the active screen.
            if (screenToActivate.IsOpenAccessScreen)
            {
                screenToActivate.CalculateOpenAccessInputMappings();
            }

            try
            {
                // Only the outermost call opens the send scope and raises SendScreen. A nested
                // call, such as one made from a SendScreen handler, shares that scope. The
                // matching decrement in the finally block disposes the scope when the count
                // returns to zero.
                if (Interlocked.Increment(ref m_ReentrantCount) == 1)
                {
                    m_SendScope = DisplayHostSession.BeginSendScope();

                    OnSendScreen(screenToActivate, virtualKey);
                }

                // NoKey and the two control-point keys leave the screen enabled unless an
                // auto-enter field is being sent. Every other key disables input until the host
                // answers.
                switch (virtualKey)
                {
                    case VirtualKey.NoKey:
                    case VirtualKey.ControlPointA:
                    case VirtualKey.ControlPointE:
                        // These keys only disable the screen when an auto-enter field is sent.
                        if (autoEnterField != null)
                        {
                            screenToActivate.Enabled = false;
                        }
                        break;
                    default:
                        screenToActivate.Enabled = false;
                        break;
                }

                (bool hasDetermination, int position) = DetermineCursorPosition(
                    screenToActivate,
                    virtualKey,
                    focusField,
                    autoEnterField);

                var resumeRequired = true;
                // A reset is sent only for screens with HasPs, and only when IsResetRequired sees
                // the host locked for user input. ClearUpdate is then skipped below, because
                // resumeRequired is false.
                if (screenToActivate.HasPs && IsResetRequired(virtualKey, autoEnterField))
                {
                    // screen we were viewing had a major change in its status indicators
                    // but we never synced the underlying host with what we thought was 
                    // happening.
                    // sending a RESET clears everything. Host Progressing: false, Typehead: false, Locked: false
                    DisplayHostSession.Host.SendKey("@R");
                    resumeRequired = false;
                }

                // UpdateFields returns false whenever an auto-enter field is passed, after writing
                // that field. This path then returns before SendInput, and SendKey re-enables the
                // screen and clears client busy.
                bool rc = UpdateFields(DisplayHostSession, screenToActivate, virtualKey, autoEnterField);

                if (!rc)
                    return false;

                if (screenToActivate.HasPs)
                {
                    if (resumeRequired)
                        DisplayHostSession.Host.ClearUpdate();
                    //Need to set the host cursor position and screen cursor position to found same field in CIU screen, while switch rtp.
                    if (!screenToActivate.HostScreen.IsOpenAccessScreen && screenToActivate.Popup && IsGraphicalScreen(screenToActivate) && virtualKey != VirtualKey.Execute)
                    {
                        // MDI StubIX emulator sets the cursor position relative to actual
                        // screen, to sync it with the recognition object, we update relative
                        // cursor position to screen, and again move to host cursor if needed
                        if (hasDetermination)
                            screenToActivate.HostScreen.CursorPosition = position;
                        else
                            screenToActivate.HostScreen.CursorPosition = DisplayHostSession.Host.Cursor;

                        // Converts the linear session cursor to row and column. With 80 columns,
                        // cursor 805 is row 10, column 5.
                        int hostCursorRow = DisplayHostSession.Cursor / screenToActivate.PsCols;
                        int hostCursorCol = DisplayHostSession.Cursor % screenToActivate.PsCols;
                        // The "- 1" on height and width means the last row and the last column of
                        // the popup window count as outside. With WindowRow 5 and WindowHeight 10,
                        // only rows 5 to 13 are inside.
                        if ((hostCursorRow < screenToActivate.HostScreen.WindowRow) ||
                            (hostCursorCol < screenToActivate.HostScreen.WindowColumn) ||
                            (hostCursorRow >= screenToActivate.HostScreen.WindowRow + screenToActivate.HostScreen.WindowHeight - 1) ||
                            (hostCursorCol >= screenToActivate.HostScreen.WindowColumn + screenToActivate.HostScreen.WindowWidth - 1))
                        {
                            // Moves the cursor to one past the window's first cell. With WindowRow
                            // 5, WindowColumn 10 and 80 columns this gives 5*80+10+1 = 411.
                            position = (screenToActivate.HostScreen.WindowRow * screenToActivate.PsCols) +
                                        screenToActivate.HostScreen.WindowColumn + 1;
                            hasDetermination = true;
                        }
                    }

                    // The session cursor is moved only when a position was determined and the host
                    // is neither busy nor locked. Open access screens never move it here.
                    if (hasDetermination &&
                        !screenToActivate.IsOpenAccessScreen &&
                        !DisplayHostSession.IsHostBusy &&
                        !DisplayHostSession.IsLocked)
                    {
                        DisplayHostSession.Cursor = position;
                    }

                    if (!DisplayHostSession.SendInput(screenToActivate.HostScreen, virtualKey))
                    {
                        Logger.Error("Update => SendInput({0}) failed.", virtualKey);
                        return false;
                    }

                    Logger.Info("Update => SendInput({0}) successful.", virtualKey);
                }

                // After a send to an idle host the screen is usable again at once. NoKey never
                // re-enables it here.
                if (!DisplayHostSession.IsHostBusy && virtualKey != VirtualKey.NoKey)
                {
                    screenToActivate.Enabled = true;

                    // when using the ControlPointE, we shouldn't wait for the screen to show
                    // the response to the wait for execution key. So we test it here to ensure
                    // that we don't get into a hosed state.
                    if (virtualKey == VirtualKey.ControlPointE)
                        IsClientBusy = false;
                }

                return true;
            }
            catch (HostException exception)
            {
                Logger.Error(exception);
                throw;
            }
            finally
            {
                // Runs on every early return and when HostException is rethrown, so the counter
                // and the send scope stay paired with the increment above.
                if (Interlocked.Decrement(ref m_ReentrantCount) == 0)
                {
                    m_SendScope.Dispose();
                    m_SendScope = null;
                }
            }
        }

        /// <summary>
        /// Updates the lower layer.
        /// </summary>
        /// <param name="virtualKey"></param>
        /// <param name="focusField"></param>
        /// <param name="autoEnterField"></param>
        public void Update(VirtualKey virtualKey, IField focusField, IField autoEnterField)
        {
            // Same cast rule as SendKey: only null or Field instances are accepted.
            Update(virtualKey, (Field)focusField, (Field)autoEnterField);
        }

        /// <summary>
        /// Allows Demo app to toggle real time
        /// </summary>
        public void TriggerStatusChanged()
        {
            OnStatusChanged();
        }

        private bool IsResetRequired(VirtualKey virtualKey, Field autoEnterField)
        {
            // Some special keys have special processing. Setting this value to False will not transmit screen reset
            // to the host.
            if (virtualKey.IsImmediateKey() && virtualKey != VirtualKey.ControlPointE)
                return false;

            // about to send a user input,
            // let's check host state to see if we need to send a reset.
            if (virtualKey != VirtualKey.NoKey || autoEnterField != null)
            {
                // must be idle if we are going to send user input.
                // we do not care if the host is typeahead at this point
                // we only care about progressing (busy) and locked files.
                if (DisplayHostSession.IsLocked)
                {
                    return true;
                }
            }

            return false;
        }

        // returns true if we are actually OK to send our screen back to the host.
        private bool UpdateFields(
            IDisplayHostSession session,
            Screen screen,
            VirtualKey virtualKey,
            Field autoEnterField)
        {
            try
            {
                // or only update non-auto enter fields.
                // This allows us to enforce hold key semantics on ENTER.
                foreach (Field field in screen.Fields)
                {
                    // Every field except the auto-enter one is written first. The auto-enter field
                    // goes last, with its flag set.
                    if (field != autoEnterField)
                    {
                        field.Update(session, virtualKey, false);
                    }
                }

                // Only update the auto enter field frame will be
                // held by host until subtime 72 - 3 frames.
                if (autoEnterField != null)
                {
                    autoEnterField.Update(session, virtualKey, true);
                    return false;
                }
            }
            catch(Exception exception)
            {
                Logger.Error(exception.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Chooses the cursor position to send with a key, and later rules override earlier ones.
        /// First comes the Execute case, then the screen's own cursor when there is a focus field
        /// or the host is idle, then the SendCursor specification. When none apply, the result is
        /// the session cursor with hasDetermination false.
        /// </summary>
        private (bool hasDetermination, int position) DetermineCursorPosition(
            Screen screen,
            VirtualKey virtualKey,
            Field buddyField,
            Field autoEnterField)
        {
            var position = DisplayHostSession.Cursor;
            var hasDetermination = false;

            // True only for Execute as an immediate key with the host idle and unlocked. The block
            // below may still override both values.
            hasDetermination = virtualKey.IsImmediateKey() && virtualKey == VirtualKey.Execute &&
                    !DisplayHostSession.IsLocked && // SDK should not send @$AH if host is in locked state
                    !DisplayHostSession.IsHostBusy; // Honour host side icon as busy

            // by adding a buddy field we force sid to set the cursor position
            // we do not need to send buddy fields for command key combinations
            // unless the hit is from the active primary window.
            if (buddyField != null || (!DisplayHostSession.IsLocked && !DisplayHostSession.IsHostBusy))
            {
                // To Sync up with the host
                position = screen.HostScreen.CursorPosition;
                hasDetermination = true;
            }

            if (buddyField != null)
            {
                // for backwards comparability for similar pc2000 behavior
                // we adjust the cursor pos if it fails inside buddy field length
                if (virtualKey != VirtualKey.NoKey || autoEnterField != null)
                {
                    // Linear offset one past the focus field's data. With OutRow 2, OutColumn 10,
                    // OutLength 5 and 80 columns it is 2*80+10+5 = 175, so a cursor at 175 is
                    // moved back to 174.
                    int cursorPositionAtEndOfFieldData = buddyField.HostField.OutRow * screen.PsCols + buddyField.HostField.OutColumn + buddyField.HostField.OutLength;
                    if (position == cursorPositionAtEndOfFieldData)
                    {
                        // means we are on a field wrap, if we have a field wrap (otherwise do nothing)
                        // go back one position
                        if (buddyField.HostField.OutLength != 0)
                            position = Math.Max(0, position - 1);
                    }
                }
            }

            if (virtualKey != VirtualKey.NoKey || autoEnterField != null)
            {
                // SendCursor is consulted only when a key or an auto-enter field is sent. When it
                // parses, it wins over every earlier rule; a result of -1 is ignored.
                string tempSendCursor = StringHelper.SkipSpaces(screen.SendCursor);
                if (!string.IsNullOrEmpty(tempSendCursor))
                {
                    int tempCursor = ParseCursor(screen, tempSendCursor);

                    if (tempCursor != -1)
                    {
                        position = tempCursor;
                        hasDetermination = true;
                    }
                }
            }

            return (hasDetermination, position);
        }

        /// <summary>
        /// Parses a send cursor specification of the form "row,col", "r row,col" or "c col,row".
        /// </summary>
        /// <param name="screen">The screen that supplies the column count.</param>
        /// <param name="cursor">The cursor specification.</param>
        /// <returns>The zero-based cursor position, or -1 if the specification is invalid.</returns>
        internal static int ParseCursor(Screen screen, string cursor)
        {
            // Lowercased so "R" and "C" prefixes are accepted like "r" and "c".
            cursor = cursor.ToLower();

            bool columnFirst = false;
            if (cursor.StartsWith("r", StringComparison.Ordinal))
            {
                cursor = cursor.Substring(1);
            }
            else if (cursor.StartsWith("c", StringComparison.Ordinal))
            {
                cursor = cursor.Substring(1);
                columnFirst = true;
            }

            cursor = cursor.TrimStart();
            int separator = cursor.IndexOf(',');
            // -1 when there is no comma or the comma is the first character, as in "5" or ",5".
            if (separator <= 0)
                return -1;

            // The "c" prefix swaps the order: "c10,5" is column 10, row 5, the same cell as
            // "5,10".
            string rowText = columnFirst ? cursor.Substring(separator + 1) : cursor.Substring(0, separator);
            string columnText = columnFirst ? cursor.Substring(0, separator) : cursor.Substring(separator + 1);
            // Both parts must parse as integers. int.TryParse accepts surrounding white space, so
            // "5, 10" still parses.
            if (!int.TryParse(rowText, out int row) || !int.TryParse(columnText, out int column))
                return -1;

            // One-based row and column become a zero-based linear offset. With 80 columns, "5,10"
            // gives 4*80+9 = 329.
            return (row - 1) * screen.PsCols + (column - 1);
        }
        #endregion

        #region Update Display
        /// <summary>
        /// Gets or sets an optional token that cancels waiting while the host is busy.
        /// </summary>
        public CancellationToken? WaitWhileBusyCancelToken { get; set; }

        /// <summary>
        /// Waits while busy.
        /// </summary>
        /// <param name="condition">Optional condition that determines termination.</param>
        /// <returns><see langword="true"/> if wait while busy completed, <see langword="false"/> otherwise.</returns>
        protected bool WaitWhileBusy(Func<bool> condition = null)
        {
            if (!DisplayHostSession.IsConnected)
                return false;

            var taskCompletionSource = new TaskCompletionSource<bool>();

            bool completed = false;
            using (WaitWhileBusyCancelToken?.Register(() => taskCompletionSource.SetResult(true)) ?? default)
            {
                async Task<bool> WaitWhileBusyAsync()
                {
                    if ((condition?.Invoke() ?? false) || IsBusy)
                        return await taskCompletionSource.Task.ConfigureAwait(false);

                    return false;
                }

                try
                {
                    BusyStateChanged += BusyStateChangedHandler;
                    completed = Dispatcher.Run(WaitWhileBusyAsync, CancellationToken.None);
                }
                finally
                {
                    BusyStateChanged -= BusyStateChangedHandler;
                }

                void BusyStateChangedHandler(object sender, BusyStateChangedEventArgs args)
                {
                    if (!args.Busy)
                        taskCompletionSource.SetResult(true);
                }
            }

            return completed;
        }

        /// <summary>
        /// Waits for the host to send the next screen. This operation is primarily used to facilitate asynchronous
        /// getting screens.
        /// </summary>
        /// <returns><see langword="true"/> if a screen was processed; otherwise <see langword="false"/>.</returns>
        public virtual bool WaitForScreen()
        {
            var timeout = WaitForScreenDelayWhenBusy;
            const int limit = 5;
            int i = limit;
            // We need to disable interrupts while scraping
            bool wasListening = StopListening();

            try
            {
                // At most five waits. A batch holding only status entries, with no screen data,
                // uses up one attempt without returning.
                while (i-- > 0)
                {
                    if (!DisplayHostSession.IsConnected)
                        return false;

                    // Once the host is seen idle, the idle delay is used for this and every later
                    // attempt of this call.
                    if (!IsBusy)
                    {
                        //Not sure why this should happen;
                        //but, the delay should be the point of new screen or after status indicator to indicate busy.
                        timeout = WaitForScreenDelayWhenIdle;
                    }

                    var timerTask = Task.Delay(timeout);
                    var outstandingEntryTask = DataflowBlock.OutputAvailableAsync(m_HostScreenDataQueue);
                    var c = Dispatcher.Run(async () =>
                    {
                        return await Task.WhenAny(outstandingEntryTask, timerTask).ConfigureAwait(false);
                    }, CancellationToken.None);

                    // OutputAvailableAsync yields false when the queue completes, and the Result
                    // check keeps a completed queue from being read. TryReceiveAll drains every
                    // queued entry, and they are processed in arrival order.
                    if (c == outstandingEntryTask &&
                        outstandingEntryTask.Status == TaskStatus.RanToCompletion &&
                        outstandingEntryTask.Result &&
                        m_HostScreenDataQueue.TryReceiveAll(out var entries))
                    {
                        var screenWasProcessed = false;
                        foreach (var entry in entries)
                        {
                            ProcessScreen(entry);

                            if (entry.ScreenData != null)
                            {
                                screenWasProcessed = true;
                            }
                        }

                        if (screenWasProcessed)
                        {
                            return true;
                        }
                    }
                    else if (c == timerTask)
                    {
                        // A timeout ends the waits early. A host that is still busy gets the busy
                        // screen below.
                        break;
                    }
                }

                // Still busy after the waits: the busy screen is shown, and the call reports true
                // although no host screen arrived.
                if (IsBusy)
                {
                    ProcessBusyScreen();
                    return true;
                }
            }
            finally
            {
                if (wasListening)
                {
                    StartListening();
                }
            }

            return false;
        }

        private CancellationTokenSource CreateCancellationTokenSource()
        {
            lock (m_LockObject)
            {
                // Returns null while a source exists and is not cancelled, so StartListening never
                // runs two listener loops at once. A source cancelled at the end of its loop
                // allows a replacement.
                if (m_CancelTokenSource != null && !m_CancelTokenSource.IsCancellationRequested)
                    return null;

                return m_CancelTokenSource = new CancellationTokenSource();
            }
        }

        /// <summary>
        /// Starts listening for <see cref="HostScreenData"/> updates.
        /// </summary>
        public virtual void StartListening()
        {
            var cancelTokenSource = CreateCancellationTokenSource();
            if (cancelTokenSource == null)
                return;

            Task.Run(async () =>
            {
                try
                {
                    await WaitForScreensAsync(cancelTokenSource.Token).ConfigureAwait(false);
                }
                finally
                {
                    lock (m_LockObject)
                    {
                        // Cancels the source captured for this loop, not the current field, so a
                        // newer listener started after StopListening is not affected.
                        cancelTokenSource?.Cancel();
                    }
                }
            });
        }

        private async Task WaitForScreensAsync(CancellationToken cancelToken)
        {
            // The loop ends only through the break on a cancelled token. StartListening's finally
            // then cancels this loop's source so that a new listener can be started.
            while (true)
            {
                // TaskCanceledException derives from OperationCanceledException and is caught
                // first, so a cancelled ReceiveAsync does not end the loop by itself. On the next
                // pass, ThrowIfCancellationRequested raises a plain OperationCanceledException,
                // and that one breaks out. Any other exception is logged and the loop keeps
                // running.
                try
                {
                    cancelToken.ThrowIfCancellationRequested();

                    // Takes a queued entry without awaiting when one is already there. Otherwise
                    // it waits until one arrives or the token is cancelled.
                    if (!m_HostScreenDataQueue.TryReceive(out var entry))
                    {
                        entry = await m_HostScreenDataQueue.ReceiveAsync(cancelToken).ConfigureAwait(false);
                    }

                    Logger.Info($"{nameof(WaitForScreensAsync)} Processing received host screen");
                    // Each entry is processed on the dispatcher, one at a time, because the loop
                    // awaits completion before receiving the next. CancellationToken.None keeps an
                    // entry that was already received from being dropped when listening stops
                    // meanwhile.
                    await Dispatcher.InvokeAsync(
                        () => ProcessScreen(entry),
                        DispatcherPriority.Normal,
                        CancellationToken.None).ConfigureAwait(false);
                }
                catch (TaskCanceledException)
                {
                    // Task cancelled due to canceling it's dependent task; do nothing and check for cancellation.
                }
                catch (OperationCanceledException exception)
                {
                    // Ignore the exception if the OperationCanceledException's token is not the cancel token
                    // because a SID tryReceiveAsync task was canceled after sending a @CN by a custom method.
                    if (exception.CancellationToken != cancelToken)
                        Logger.Debug(exception, $"Exception in {nameof(WaitForScreensAsync)} method.");

                    if (cancelToken.IsCancellationRequested)
                        break;
                }
                catch (Exception exception)
                {
                    Logger.Error(exception, $"Exception in {nameof(WaitForScreensAsync)} method.");
                }
            }
        }

        /// <summary>
        /// Waits until the token is cancelled.
        /// </summary>
        /// <param name="cancelToken">Cancellation token.</param>
        protected void WaitWhileNotCancelled(CancellationToken cancelToken)
        {
            var taskCompletionSource = new TaskCompletionSource<bool>();

            // If the token is already cancelled, Register runs the callback at once and
            // Dispatcher.Run returns without waiting.
            using (cancelToken.Register(() => taskCompletionSource.SetResult(true)))
            {
                Dispatcher.Run(async () =>
                {
                    return await taskCompletionSource.Task.ConfigureAwait(false);
                }, CancellationToken.None);
            }
        }

        /// <summary>
        /// Wait while cancellation is not requested.
        /// </summary>
        /// <remarks>
        /// <see cref="ProcessScreen(Screen,bool)"/> schedules work on the UI thread that may depend on object data or actions of the UI thread.
        /// When run with <see cref="IDispatcher.Run{T}(Func{Task{T}}, CancellationToken)">run asynchronously</see> this blocks the calling thread until
        /// work is completed.
        /// </remarks>
        /// <param name="cancelToken">Host interaction cancellation token.</param>
        public virtual void WaitForScreens(CancellationToken cancelToken)
        {
            TaskCompletionSource<bool> cancellationCompletionSource = new TaskCompletionSource<bool>();

            // When the token is already cancelled, the callback runs during Register and the loop
            // body is skipped.
            using (cancelToken.Register(() => cancellationCompletionSource.TrySetResult(false)))
            {
                while (!cancelToken.IsCancellationRequested)
                {
                    Task<bool> outstandingEntryTask = m_HostScreenDataQueue.OutputAvailableAsync();
                    Task<bool> completed = Dispatcher.Run(async () =>
                    {
                        // The Dispatcher will run this delegate on the main thread.
                        return await Task.WhenAny(outstandingEntryTask, cancellationCompletionSource.Task).ConfigureAwait(false);
                    }, CancellationToken.None);

                    // One entry is processed per wake-up. Further entries are picked up on the
                    // next pass.
                    if (completed == outstandingEntryTask &&
                        outstandingEntryTask.Status == TaskStatus.RanToCompletion &&
                        outstandingEntryTask.Result &&
                        m_HostScreenDataQueue.TryReceive(out var entry))
                    {
                        ProcessScreen(entry);
                    }
                    else if (completed == cancellationCompletionSource.Task)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Stops listening for <see cref="HostScreenData"/> updates.
        /// </summary>
        /// <remarks>Returns true if the display manager was updating otherwise false.</remarks>
        public virtual bool StopListening()
        {
            lock (m_LockObject)
            {
                // wasListening is true for any non-null source, cancelled or not. The field is
                // cleared so the next StartListening creates a fresh source.
                bool wasListening = (m_CancelTokenSource != null);
                m_CancelTokenSource?.Cancel();
                m_CancelTokenSource = null;
                return wasListening;
            }
        }

        /// <summary>
        /// Loads the given screen into the display.
        /// </summary>
        /// <param name="screen">The screen.</param>
        public void LoadScreen(Screen screen)
        {
            ProcessScreen(screen, true);
        }

        /// <summary>
        /// Processes the given <see cref="HostScreenData"/> and updates the <see cref="BaseScreen">base newlook screen</see>.
        /// </summary>
        protected virtual void ProcessScreen(HostScreenDataQueueEntry entry)
        {
            PerformanceHelper.ReceivedScreen();
            PerfLogger.Info($"Started processing host screen '{entry}'.");
            var stopwatch = Stopwatch.StartNew();

            // Keep track of the cursor in the pseudo space when not flipping to the next screen.
            if (entry.OiaState == OiaState.Normal)
            {
                // The host cursor is copied into the active screen only in the Normal OIA state.
                // Open access screens keep their own cursor.
                var screen = ActiveScreen;
                if (screen != null && !screen.IsOpenAccessScreen)
                {
                    screen.HostScreen.CursorPosition = DisplayHostSession.Cursor;
                    // A HomeCursorPosition of 0 is treated as unset, so the first cursor seen
                    // becomes the home position.
                    if (screen.HostScreen.HomeCursorPosition == 0)
                    {
                        screen.HostScreen.HomeCursorPosition = DisplayHostSession.Cursor;
                    }
                }
            }

            if (entry.ScreenData != null)
            {
                var screen = ScreenFactory.CreateScreen(entry.ScreenData, RecognitionFlags.UseScreenNameInSessionCommandScreenRecognition);
                PerfLogger.Info($"Created host screen '{screen}' completed in '{stopwatch.Elapsed}'.");
                // A screen that arrives while the status is busy is marked transitional.
                screen.Transitional = entry.Status.IsBusy();
                ProcessScreen(screen);
            }
            else if (Features.TransitionalScreenWhenBusy.IsEnabled && entry.Status.IsBusy())
            {
                // Without screen data, a busy status shows the busy screen only when the
                // TransitionalScreenWhenBusy feature is enabled.
                ProcessBusyScreen();
            }

            // Status is updated after the screen is processed, so StatusChanged and
            // BusyStateChanged handlers see the new active screen.
            Status = entry.Status;

            //Busy status can be calculated with Hold/RTP if OIA scanner enabled; but this is
            //how we determine Busy until send inputs are out of scope
            if(!entry.Status.IsBusy())
            {
                // Client busy, set by SendKey, is cleared by the first entry whose status is not
                // busy.
                IsClientBusy = false;
            }

            PerfLogger.Info($"Processing host screen '{entry} completed in '{stopwatch.Elapsed}'");
        }

        /// <summary>
        /// Processes the given <see cref="ixrinia.Screen"/> and updates the <see cref="BaseScreen">base newlook screen</see>.
        /// </summary>
        /// <param name="screen">The screen.</param>
        protected void ProcessScreen(Screen screen)
        {
            ProcessScreen(screen, false);
        }

        /// <summary>
        /// Processes the given <see cref="ixrinia.Screen"/> and updates the <see cref="BaseScreen">base newlook screen</see>.
        /// </summary>
        /// <param name="screen">The screen.</param>
        /// <param name="pushScreen">Raised when an already recognized screen is the current screen on the host and the screen is opened in sid, 
        /// the screen opening will be stopped if the value is <see langword="true"/>.</param>
        /// <param name="destroyExistingPopups"><c>true</c> to destroy existing popups.</param>
        protected virtual void ProcessScreen(Screen screen, bool pushScreen, bool destroyExistingPopups = true)
        {
            Logger.Info("ProcessScreen({0})", screen.Title);
            // Captured before any change. It is the comparison target for the refresh check and
            // the previous screen passed to ActiveScreenChanged.
            Screen previousScreen = this.ActiveScreen;
            // Must run before SetActiveScreen, which can dispose the previous base screen when it
            // is not pushed.
            bool screenRefreshed = CheckForRefresh(screen, previousScreen);

            if (destroyExistingPopups)
                DestroyPopups();

            // A master form never enters the base chain. It replaces the previous master, which is
            // disposed.
            if (screen.MasterForm)
                MasterScreen = screen;
            else
                SetActiveScreen(screen, pushScreen);

            // Properties are calculated before ReceivedScreen so that handlers see computed
            // values. Init runs last, after ActiveScreenChanged has moved the Submit and
            // ViewChanged handlers to the new screen.
            CalculateAllProperties(screen);

            OnReceivedScreen(screen);

            if (screen.MasterForm)
                OnMasterScreenChanged(screen);
            else
                OnActiveScreenChanged(previousScreen, screen);

            // This is the explicitly set color, not BackColor, so it is null when none was set.
            screen.BackColorDefault = m_BackColor;
            TriggerInitEvent(screen, screenRefreshed);

            PerformanceHelper.FinishedProcessScreen();
        }

        private void DestroyPopups()
        {
            Screen baseScreen = BaseScreen;
            if (baseScreen?.Above != null)
            {
                // destroy contiguous screens that are popups
                Screen oldTopMost, screen = baseScreen.TopMost;
                // Walks from the top popup down, and each step removes the popup from the screen
                // beneath it. The walk stops at the base screen, which stays.
                while (screen != null && screen != baseScreen)
                {
                    oldTopMost = screen.Below;
                    oldTopMost?.RemovePopup();

                    screen = oldTopMost;
                }
            }
        }

        private void CalculateAllProperties(Screen screen)
        {
            // Variables are assigned before the calculation. Each property error is reported
            // through CalculatePropertyError.
            screen.AssignVariables();
            screen.CalculateAllProperties((instance, metaInfo, exception) => OnCalculatePropertyError(screen, instance, metaInfo, exception));
        }

        /// <summary>
        /// Determines if the <paramref name="newlyReceivedScreen">newly received screen</paramref> is from a CIU refresh.
        /// </summary>
        /// <param name="newlyReceivedScreen">The newly received screen.</param>
        /// <param name="baseScreen">The <see cref="BaseScreen">base screen</see>.</param>
        /// <returns><see langword="true" /> when a CIU refresh occurs.</returns>
        public bool CheckForRefresh(Screen newlyReceivedScreen, Screen baseScreen)
        {
            if (baseScreen == null)
                return false;

            // Counts as a refresh when the sizes match and one of two conditions holds: both
            // screens carry the same ScreenID, or the earlier screen has no ScreenID and the
            // titles match. ProcessScreen passes the previous active screen here, which can be a
            // popup.
            if (newlyReceivedScreen.PsRows == baseScreen.PsRows && newlyReceivedScreen.PsCols == baseScreen.PsCols)
            {
                if (newlyReceivedScreen.ScreenID != null && newlyReceivedScreen.ScreenID.Equals(baseScreen.ScreenID))
                    return true;

                if (baseScreen.ScreenID == null && baseScreen.Title == newlyReceivedScreen.Title)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Renews the all screens.
        /// </summary>
        /// <param name="preserveScreenProperties">
        /// When the screens are reloaded, should any changed screen properties be preserved?  Preserving the properties will keep the state of the screen,
        /// such as the STATE/NotAvailable property.<br/><br/>
        /// In either case, any changed properties that are set to transients are always reset and values based in HostScreenData.
        /// </param>
        public virtual void RenewAllScreens(bool preserveScreenProperties = true)
        {
            // Raised first, so listeners repaint with the current scheme even when there is no
            // base screen.
            BackColorChanged?.Invoke(this, EventArgs.Empty);

            MasterScreen?.Reload(true);

            // Copies the session's PS into the top screen before the screens are reloaded.
            RestorePS();

            Screen screen, above;

            Screen baseScreen = BaseScreen;
            if (baseScreen == null)
                return;

            // The chain is detached without disposing (false), so every screen can be reloaded and
            // processed again below.
            OnActiveScreenChanged(ActiveScreen, null);
            SetBaseScreen(null, false);

            for (screen = baseScreen; screen != null; screen = above)
            {
                // Above is read before the links are cleared. Each screen is then processed
                // unlinked, so SetActiveScreen decides its place again.
                above = screen.Above;
                screen.Above = null;
                screen.Below = null;

                // Dummy screens are dropped. A popup processed without a base gets a new dummy
                // base from SetActiveScreen.
                if (!screen.IsDummy)
                {
                    screen.IsLoaded = false;
                    screen.IsEventsEnabled = false;

                    if (preserveScreenProperties)
                        screen.Reload(true);
                    else
                        screen.ReloadWithoutTransients();

                    // Processed without pushing, so the screen stack is unchanged.
                    ProcessScreen(screen);
                }
            }
        }

        // I don't know when it is appropriate to set the PS on the Display Host Session.
        // But, I noticed that the screen isn't getting refreshed when switching
        // language from English to Russian.
        private void RestorePS()
        {
            if (!DisplayHostSession.IsConnected)
                return;

            Screen screen = BaseScreen?.TopMost;
            if (screen != null && screen.HasPs && !screen.IsOpenAccessScreen)
            {
                screen.HostScreen.PS.CopyFrom(m_DisplayHostSession.PS);
            }
        }

        private void OnCalculatePropertyError(IScreen screen, object instance, PropertyMetaInfo propertyMetaInfo, Exception exception)
        {
            CalculatePropertyError?.Invoke(this, new CalculatePropertyErrorEventArgs(screen, instance, propertyMetaInfo, exception));
        }

        /// <summary>
        /// Sets active screen
        /// </summary>
        /// <param name="screen">The screen to push onto the stack and set as <see cref="ActiveScreen"/>.</param>
        protected virtual void SetActiveScreenAndPush(Screen screen)
        {
            SetActiveScreen(screen, true);
        }

        private void TriggerInitEvent(Screen screen, bool screenRefreshed = false)
        {
            // Events are enabled only for non-dummy screens in graphical mode. This is also the
            // value that the finally block restores after init.
            screen.IsEventsEnabled = !screen.IsDummy && DisplayMode == DisplayMode.Graphical;

            bool oldEnabled = screen.IsEventsEnabled;
            try
            {
                if (!ScreenInitEventsEnabled)
                    screen.IsEventsEnabled = false;

                InternalTriggerInitEvent(screen, screenRefreshed);
            }
            finally
            {
                screen.IsEventsEnabled = oldEnabled;
            }
        }

        /// <summary>
        /// Triggers the OnScreenInit Event. 
        /// </summary>
        /// <param name="screen">The screen.</param>
        /// <param name="screenRefreshed"><c>true</c> if the <paramref name="screen"/> is a refresh of the previous screen.</param>
        protected virtual void InternalTriggerInitEvent(Screen screen, bool screenRefreshed)
        {
            screen.TriggerInitEvent(screenRefreshed);
        }

        /// <summary>
        /// Indicates whether or not <see cref="Screen"/> Init events will be processed.
        /// </summary>
        protected bool ScreenInitEventsEnabled { get; set; } = true;

        #endregion

        #region Screen Stack Methods
        private const int MaxScreenStack = 10;

        /// <summary>
        /// Pushes a screen onto the stack and pops this screen off. By pushing it onto the stack it is hidden.
        /// </summary>
        protected virtual void PushScreen()
        {
            // The stack holds at most MaxScreenStack screens. The oldest is removed and disposed
            // to make room.
            if (m_ScreenStack.Count >= MaxScreenStack)
            {
                var oldScreen = m_ScreenStack[0];
                m_ScreenStack.RemoveAt(0);
                oldScreen.Dispose();
            }

            m_ScreenStack.Add(BaseScreen);

            // The screen is added to the stack first, so clearing the active screen does not
            // dispose it.
            ActiveScreen = null;
        }

        /// <summary>
        /// Options for handling the screen stack when a screen is closed.
        /// </summary>
        protected enum PopScreenOptions
        {
            /// <summary>
            /// Doesn't pop the screen on the stack.
            /// </summary>
            DontPopScreens,

            /// <summary>
            /// Pops the current screen on the stack.
            /// </summary>
            PopScreens
        }

        /// <summary>
        /// Pops and notifies the screen on the top of the screen stack.
        /// </summary>
        /// <returns>Returns <c>true</c> if a screen is popped back; otherwise popping the screen is unsuccessful and <c>false</c> is returned.</returns>
        [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "False Positive")]
        protected virtual bool PopScreen()
        {
            // Init events are off while the stacked screen is shown again, so its init handlers do
            // not run a second time. The finally block turns them back on even if ProcessScreen
            // throws.
            ScreenInitEventsEnabled = false;

            try
            {
                if (m_ScreenStack.Count == 0)
                {
                    return false;
                }

                // Last in, first out.
                Screen screenToShow = m_ScreenStack.Last();
                m_ScreenStack.RemoveAt(m_ScreenStack.Count - 1);

                ProcessScreen(screenToShow);

                return true;
            }
            finally
            {
                ScreenInitEventsEnabled = true;
            }
        }

        /// <summary>
        /// Clears the screen stack.
        /// </summary>
        public virtual void ClearScreens()
        {
            m_ScreenStack.Clear();
        }

        /// <summary>
        /// Clears the screen ID for any stacked screen with the specified <see cref="ScreenID"/>.
        /// </summary>
        /// <remarks>
        /// <see cref="SessionCmdsEventValue.Finished">SessionCmds</see> may include a recRecordScreenID CMD.  When this command is executed and
        /// the finished event is triggered, the active screen is saved.  The screen ID associated with this screen is no longer valid or useful, because the
        /// screen is being overwritten.  The stack should not look to set the active screen to the screen with this screen ID.  Remove it.
        /// </remarks>
        /// <param name="originalID"></param>
        public void RemoveScreenID(ScreenID originalID)
        {
            // Covers the active chain, then every stacked screen and the screens above it.
            for (Screen screen = BaseScreen; screen != null; screen = screen.Above)
            {
                if (screen.HostScreen.HasScreenID && screen.HostScreen.IsSameID(originalID))
                    screen.ScreenID = null;
            }

            foreach (Screen screen in m_ScreenStack)
            {
                var subScreen = screen;
                //We need to check for subScreens as well.
                while (subScreen != null)
                {
                    if (subScreen.HostScreen.HasScreenID && subScreen.HostScreen.IsSameID(originalID))
                        subScreen.ScreenID = null;

                    subScreen = subScreen.Above;
                }
            }
        }

        /// <summary>
        /// Tries to sync the <see cref="Screen"/>'s ScreenID with an ID in the screenID list.
        /// </summary>
        /// <param name="screen"></param>
        private void ResyncScreen(Screen screen)
        {
            ScreenID screenId = screen.ScreenID;
            if (null == screenId)
                return;

            screen.ScreenID = null;

            foreach (var screenID in Repository.ScreenIDs)
            {
                // Names match case-insensitively. The ID stays null when no name matches.
                if (string.Compare(screenID.Name, screenId.Name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    screen.ScreenID = screenID;
                    break;
                }
            }
        }
        #endregion

        #region Title functions
        private string GenerateDisplayTitle(Screen screen)
        {
            string text = screen != null ? screen.Title : string.Empty;
            var session = this.DisplayHostSession;
            if (session == null)
                return string.Empty;

            string file = string.Empty;
            if (session.IsConnectedLocally)
            {
                // The file name is resolved only for local connections, and &N uses it only then.
                file = screen?.ScreenData.FileName ?? session.ScreenFile;
                file = Path.GetFileName(file);
                file = StringHelper.CapitalizePath(file);
            }

            string emulatorCaption, caption;

            if (IsEmulatorScreen(screen))
            {
                emulatorCaption = ((GeneralRulesOptions)Repository.General).EmulatorCaption;
                caption = emulatorCaption;
            }
            else
            {
                string graphicalCaption = ((GeneralRulesOptions)Repository.General).GraphicalCaption;
                if (screen != null && screen.IsSet("Caption"))
                {
                    caption = screen.Caption;
                }
                else
                {
                    caption = graphicalCaption;
                }

                // An empty caption set on the screen falls back to the graphical caption.
                if (string.IsNullOrEmpty(caption))
                    caption = graphicalCaption;
            }

            caption = caption.Trim();
            // An all-blank caption falls back to a fixed default.
            if (string.IsNullOrEmpty(caption))
                caption = "newlook";

            StringBuilder titleBuilder = new StringBuilder();
            for (int i = 0; i < caption.Length; i++)
            {
                if (caption[i] != '&')
                {
                    titleBuilder.Append(caption[i]);
                    continue;
                }

                i++;
                if (i >= caption.Length)
                    break;
                switch (Char.ToUpper(caption[i]))
                {
                    case 'N':
                        if (session.Connection != null)
                        {
                            string name = session.Connection.Name;
                            if (string.IsNullOrEmpty(name))
                                continue;
                            titleBuilder.Append(name);
                        }
                        else
                        {
                            if (session.IsConnectedLocally)
                            {
                                titleBuilder.Append(file);
                            }
                            else
                                titleBuilder.Append(StringResource.Load(Strings.NotConnected));
                        }

                        break;

                    case 'I':
                        titleBuilder.Append(RecognitionConfiguration.ID.ToString());
                        break;

                    case 'S':
                        titleBuilder.Append(SessionName);
                        break;

                    case 'T':
                        // An empty char array makes TrimStart trim white space.
                        text = text.TrimStart(new char[] { });
                        titleBuilder.Append(!string.IsNullOrEmpty(text) ? text : StringResource.Load(Strings.NoTransaction));
                        break;

                    default:
                        titleBuilder.Append(caption[i]);
                        break;
                }
            }

            return titleBuilder.ToString();
        }
        #endregion



        #region Screen Scan Methods
        /// <summary>
        /// Sets the active <see cref="Screen"/>.
        /// </summary>
        /// <param name="screen">The screen to set as the active screen.</param>
        /// <param name="pushScreen"><see langword="true"/> to push the current active screen before setting the new screen as the active screen;
        /// <see langword="false" /> to simply set the screen as the active screen without pushing the originally active screen.</param>
        protected internal virtual void SetActiveScreen(Screen screen, bool pushScreen)
        {
            // Null clears the base and disposes it, unless it is on the stack.
            if (screen == null)
            {
                SetBaseScreen(null);
                return;
            }

            // Setting the current base again changes nothing and pushes nothing.
            if (BaseScreen == screen)
            {
                return;
            }

            if (screen.Popup)
            {
                // A popup needs a base to sit on, so a dummy base is created when there is none.
                if (BaseScreen == null)
                {
                    Screen dummyScreen = CreateDummyScreen();
                    SetBaseScreen(dummyScreen);
                }

                // The popup goes above the current top screen, so popups stack on each other.
                BaseScreen.TopMost.AddPopup(screen);
            }
            else
            {
                // The current base is pushed only when pushScreen is set. Otherwise SetBaseScreen
                // replaces the base and disposes it.
                if (BaseScreen != null & pushScreen)
                {
                    PushScreen();
                }

                SetBaseScreen(screen);
            }
        }
        #endregion

        #region SetBaseScreen
        internal virtual void SetBaseScreen(Screen screen, bool disposeOldBaseScreen = true)
        {
            Screen oldBaseScreen = m_BaseScreen;

            if (oldBaseScreen != null)
            {
                // Events on the old base are turned off before BaseScreenChanging handlers run.
                oldBaseScreen.IsEventsEnabled = false;
                OnBaseScreenChanging(oldBaseScreen);
            }

            m_BaseScreen = screen;

            OnBaseScreenChanged(screen);

            // A screen held on the stack is never disposed here, so a pushed screen can be shown
            // again by PopScreen. Callers pass false to keep the old base alive as well.
            if (!m_ScreenStack.Contains(oldBaseScreen) && disposeOldBaseScreen && oldBaseScreen != null && !oldBaseScreen.Disposed)
            {
                oldBaseScreen.Dispose();
            }
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Determines whether or not the specified <paramref name="screen"/> or next screen will receive and process
        /// a graphical <see cref="HostScreenData"/> structure.
        /// </summary>
        /// <param name="screen">A <see cref="Screen"/> that may be the target of the next form open operation.</param>
        /// <returns>
        /// <see langword="true"/> if the screen -- or a next screen -- will process a graphical host screen structure;
        /// <see langword="false"/> if the screen -- or a next screen -- will process a text screen structure.
        /// </returns>
        public bool IsGraphicalScreen(Screen screen)
        {
            if (screen == null)
            {
                return RecognitionConfiguration.RecogLevel == RecognitionLevel.Full ||
                       RecognitionConfiguration.RecogLevel == RecognitionLevel.FullCache;
            }

            if (screen.IsGeneratedForm)
                return true;

            if (screen.HostScreen.RecogLevel == RecognitionLevel.Full || screen.HostScreen.RecogLevel == RecognitionLevel.FullCache)
                return true;

            // An Invalid per-screen level falls back to the configured level.
            if (screen.HostScreen.RecogLevel == RecognitionLevel.Invalid)
            {
                if (RecognitionConfiguration.RecogLevel == RecognitionLevel.Full ||
                    RecognitionConfiguration.RecogLevel == RecognitionLevel.FullCache)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether or not the specified <paramref name="screen"/> or next screen will receive and process
        /// a text <see cref="HostScreenData"/> structure.
        /// </summary>
        /// <param name="screen">A <see cref="Screen"/> that may be the target of the next form open operation.</param>
        /// <returns>
        /// <see langword="true"/> if the screen -- or a next screen -- will process a text host screen structure;
        /// <see langword="false"/> if the screen -- or a next screen -- will process a graphical screen structure.
        /// </returns>
        public bool IsEmulatorScreen(Screen screen)
        {
            return !IsGraphicalScreen(screen);
        }

        #endregion

        #region Events
        protected virtual void OnSessionClientBusyStateChanged(bool busy)
        {
            Dispatcher.Invoke(UpdateBusyStatus);
        }

        private void OnSessionConnected(Connection connection)
        {
            Dispatcher.Invoke(UpdateBusyStatus);
        }

        /// <summary>
        /// We have been disconnected from the host.
        /// Clear all screens and close out sid.
        /// </summary>
        protected virtual void OnSessionDisconnected(Connection connection, ExceptionDispatchInfo exception)
        {
            // Runs on the dispatcher because it changes screens.
            Dispatcher.Invoke(() =>
            {
                // all screens are destroyed and fall back to simple text screens when 
                // the host is disconnected. SID cannot be used until host is
                // connected again. Check out catpc2000.
                DestroyPopups();
                ActiveScreen = null;
            });
        }

        /// <summary>
        /// Processes update events.
        /// </summary>
        /// <param name="update">The screen from the host.</param>
        protected virtual void OnSessionUpdated(HostScreenDataQueueEntry update)
        {
            // Only posts to the queue, without the dispatcher. Processing happens in
            // WaitForScreensAsync, WaitForScreen or WaitForScreens.
            m_HostScreenDataQueue.Post(update);
        }

        /// <summary>
        /// Called when the session is closed.
        /// </summary>
        protected virtual void OnSessionClosed()
        {
            // DontPopScreens, so stacked screens are not shown again once the session is closed.
            Dispatcher.Invoke(() => CloseScreen(PopScreenOptions.DontPopScreens));
        }

        /// <summary>
        /// Forces a check to see if we should change the busy status.
        /// </summary>
        private void UpdateBusyStatus()
        {
            bool busy = IsBusy;

            // BusyStateChanged fires only when the combined client and host busy value changes. It
            // starts as false, so an initial not-busy state raises nothing.
            if (m_LastBusyValue != busy)
            {
                Logger.Info("IsBusy = {0}", busy);
                m_LastBusyValue = busy;
                OnBusyStateChanged(m_LastBusyValue);
            }
        }
        #endregion

        internal virtual void TraceCurrentScreen(int iRows, int iCols, uint[] ps)
        {
            var activeScreen = BaseScreen;
            // Compares only when the rows and columns equal those of the base screen. ps must hold
            // at least rows times columns cells. The result is only logged.
            if (activeScreen != null &&
                activeScreen.HostScreen.PSRows == iRows &&
                activeScreen.HostScreen.PSColumns == iCols)
            {
                int consecutiveSimilarRuns = 0;
                for (int i = 0; i < activeScreen.PsRows * activeScreen.HostScreen.PSColumns; ++i)
                {
                    if (ps[i] != activeScreen.HostScreen.PS[i])
                    {
                        bool suppressIntermediateScreen = Settings.Preferences.SuppressIntermediateScreen;
                        // With SuppressIntermediateScreen, a cell that differs only in the bit
                        // named below, and has that bit set in the new data, is counted and
                        // skipped.
                        if (suppressIntermediateScreen &&
                            ((ps[i] & ~0x400000u) == (activeScreen.HostScreen.PS[i] & ~0x400000u)) && // Same apart from highlight-underline
                            ((ps[i] & 0x400000) == 0x400000))  // PS highlight-underline
                        {
                            consecutiveSimilarRuns++;
                            continue;
                        }

                        // It wasn't similar to the old screen, so compare to the new.
                        if (suppressIntermediateScreen &&
                            consecutiveSimilarRuns > 0 &&
                            (i / activeScreen.HostScreen.PSColumns) == activeScreen.HostScreen.ErrorMessageRow)
                        {
                            // Old and new are both error messages of different column widths.
                            // We are still looking for intermediate screens.
                            consecutiveSimilarRuns++;
                            continue;
                        }

                        Logger.Debug("--- Not same as last screen.");
                        // For example, offset 165 with 80 columns is row 2, column 5.
                        Logger.Debug("--- Varied at offset {0} (which is row {1}, col {2})", 
                            i, i / activeScreen.HostScreen.PSColumns, i % activeScreen.HostScreen.PSColumns);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Processes busy interim screens.
        /// </summary>
        /// <remarks>
        /// Create a generic screen based on host screen data. OIA will know something
        /// is going on and we should inform the user that nothing important is happening
        /// on the screen until the busy indicator(s) go away.
        /// OnUpdate we process screens only if we get a status back saying it is busy.
        /// Something like below where ProcessScreen(genericBusyObject) where genericBusyObject
        /// is a static object somewhere in sid.
        /// </remarks>
        protected virtual void ProcessBusyScreen()
        {
            // just don't create a have a complete BaseScreen.
            // it would be a waste of time if the transient screen is going
            // to be destroyed shortly anyway.
            Screen baseScreen = BaseScreen;
            // With no base, a blank busy screen is processed. Otherwise the active screen is only
            // marked transitional.
            if (baseScreen == null)
            {
                GenerateBusyScreen();
            }
            else
            {
                // Only display transient screens if this display
                // manager has loaded its base screen (to save time
                // if it is not required yet).
                ActiveScreen.Transitional = true;
            }
        }

        private void GenerateBusyScreen()
        {
            // Make sure the busy screen has the host size, it probably doesn't matter though;
            //since the host will just send smaller screens.
            var rows = 24;
            var columns = 80;
            if (DisplayHostSession.Host != null)
            {
                rows = DisplayHostSession.Host.Rows;
                columns = DisplayHostSession.Host.Columns;
            }
            var screenData = new HostScreenData(rows, columns, new RegionInfo(DisplayHostSession.RegionInfo.Locale));
            var screen = ScreenFactory.CreateScreen(screenData);
            screen.Transitional = true;
            ProcessScreen(screen);
        }

        /// <summary>
        /// Triggered <see cref="BaseScreenChanging"/>.
        /// </summary>
        /// <param name="screen">The 'changing' to <see cref="ixrinia.ApplicationContext.Screen" />.</param>
        protected virtual void OnBaseScreenChanging(Screen screen)
        {
            TrapException(() => BaseScreenChanging?.Invoke(this, new ScreenEventArgs(screen)));
        }

        /// <summary>
        /// Triggered <see cref="BaseScreenChanged"/>.
        /// </summary>
        /// <param name="screen">The changed to <see cref="ixrinia.Screen" />.</param>
        protected virtual void OnBaseScreenChanged(Screen screen)
        {
            TrapException(() =>BaseScreenChanged?.Invoke(this, new ScreenEventArgs(screen)));
        }

        /// <summary>
        /// Triggers the <see cref="ReceivedScreen"/> event.
        /// </summary>
        /// <param name="screen">The screen information.</param>
        protected virtual void OnReceivedScreen(Screen screen)
        {
            TrapException(() => ReceivedScreen?.Invoke(this, new ScreenEventArgs(screen)));
        }

        /// <summary>
        /// Triggers the <see cref="SendScreen"/> event;
        /// </summary>
        /// <param name="screen">The <see cref="ixrinia.Screen"/>.</param>
        /// <param name="key">The key that was sent.</param>
        protected virtual void OnSendScreen(Screen screen, VirtualKey key)
        {
            TrapException(() => SendScreen?.Invoke(this, new SendScreenEventArgs(screen, key)));

        }

        /// <summary>
        /// Triggers the <see cref="ActiveScreenChanged"/> event;
        /// </summary>
        /// <param name="previousScreen">The <see cref="Screen"/>.</param>
        /// <param name="screen">The <see cref="Screen"/>.</param>
        protected virtual void OnActiveScreenChanged(Screen previousScreen, Screen screen)
        {
            // Handlers move from the previous screen to the new one. If both are the same screen,
            // the removal and the addition leave one subscription.
            if (previousScreen != null)
            {
                previousScreen.Submit -= OnSubmit;
                previousScreen.ViewChanged -= OnViewChanged;
            }

            if (screen != null)
            {
                screen.Submit += OnSubmit;
                screen.ViewChanged += OnViewChanged;
            }

            TrapException(() => ActiveScreenChanged?.Invoke(this, new ScreenEventArgs(screen)));
        }

        /// <summary>
        /// Triggers the <see cref="MasterScreenChanged"/> event;
        /// </summary>
        /// <param name="screen">The <see cref="Screen"/>.</param>
        protected virtual void OnMasterScreenChanged(Screen screen)
        {
            TrapException(() => MasterScreenChanged?.Invoke(this, new ScreenEventArgs(screen)));
        }

        /// <summary>
        /// Triggers the <see cref="BusyStateChanged"/> event;
        /// </summary>
        /// <param name="busyState">The busy state: <see langword="true"/> if busy <see langword="false"/> if not busy.</param>
        protected virtual void OnBusyStateChanged(bool busyState)
        {
            TrapException(() => BusyStateChanged?.Invoke(this, new BusyStateChangedEventArgs { Busy = busyState }));
        }

        /// <summary>
        /// Triggers the <see cref="Submit"/> when necessary.
        /// </summary>
        /// <param name="sender">Send of the event.</param>
        /// <param name="args"><see cref="SubmitEventArgs"/> describing the submit request.</param>
        protected virtual void OnSubmit(object sender, SubmitEventArgs args)
        {
            // A Submit handler replaces the default action. Without one, an AID key other than
            // None is sent together with the auto-enter field.
            if (Submit != null)
                Submit(this, args);
            else if (args.AIDKey != HostKey.None)
                SendKey((VirtualKey)args.AIDKey, null, args.AutoEnter);
        }

        /// <summary>
        /// Triggers the <see cref="PreCloseForm"/> event;
        /// </summary>
        /// <param name="screen">The <see cref="Screen"/>.</param>
        internal virtual void OnPreCloseForm(Screen screen)
        {
            TrapException(() => PreCloseForm?.Invoke(this, new ScreenEventArgs(screen)));
        }

        /// <summary>
        /// Triggers the <see cref="PostCloseForm"/> event;
        /// </summary>
        /// <param name="screen">The <see cref="Screen"/>.</param>
        internal virtual void OnPostCloseForm(Screen screen)
        {
            TrapException(() => PostCloseForm?.Invoke(this, new ScreenEventArgs(screen)));
        }

        internal virtual void OnViewChanged(object sender, EventArgs e)
        {
            RenewAllScreens();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator<IScreen> IEnumerable<IScreen>.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection, including master <see cref="Screen"/> (if defined)
        /// and <see cref="BaseScreen"/> if defined.
        /// </summary>
        /// <returns> A <see cref="IEnumerator{Screen}" /> that can be used to iterate through the collection.</returns>
        public IEnumerator<Screen> GetEnumerator()
        {
            // The master comes first, then the base chain upward with dummies skipped. Stacked
            // screens are not enumerated.
            if (MasterScreen != null)
                yield return MasterScreen;

            for (Screen screen = BaseScreen; screen != null; screen = screen.Above)
            {
                if (!screen.IsDummy)
                    yield return screen;
            }
        }

        /// <summary>
        /// Traps any exceptions thrown in the TrapException(x=>b.B());
        /// </summary>
        /// <param name="action">Action that invokes an event handler.</param>
        /// <param name="eventHandlerName">Name of the event handler invoked in the <paramref name="action"/>.</param>
        private void TrapException(Action action, [CallerMemberName] string eventHandlerName = "")
        {
            try
            {
                // Handler exceptions are logged and swallowed, so a failing handler does not
                // interrupt screen processing. CallerMemberName fills in the name of the calling
                // On method.
                action();
            }
            catch (Exception exception)
            {
                Logger.Error(exception, $"Exception in '{eventHandlerName}' method.");
            }
        }
    }
}
