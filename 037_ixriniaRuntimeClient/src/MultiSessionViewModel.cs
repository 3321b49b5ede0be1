/*
 * Presents several runtime sessions in one shell window, keeping one SessionViewModel per ISession
 * that SessionProvider supplies. Each view model is created on first lookup by Resolve through the
 * supplied callback and cached in a dictionary mirrored by the Runtimes collection. The view model
 * subscribes to its events and forwards them through this shell. Provider events for added,
 * removed and current sessions keep that cache, ActiveSession and the Session menu in step, while
 * the shell-level commands act on the active or startup session. Close and ForceClose shut every
 * session down and raise Closed once none remain.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ixrinia.ApplicationContext;
using ixrinia.ApplicationContext.Session;
using ixrinia.Configuration;
using ixrinia.License;
using ixrinia.Resources;
using ixrinia.RuntimeClient.Dialogs;
using ixrinia.RuntimeClient.Inspector;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using Action = System.Action;
using System.Windows.Threading;

namespace ixrinia.RuntimeClient
{
	public class MultiSessionViewModel : RuntimeShellViewModel, IRuntimeClient, ISessionEvents, IRuntimeClientResolver
	{
		#region Fields

		/// <summary>
		/// Cache of the view model built for each session. Every add or remove here is paired with
		/// the same change to Runtimes, so the two always hold the same set.
		/// </summary>
		private readonly Dictionary<ISession, SessionViewModel> m_RuntimeControls = new Dictionary<ISession, SessionViewModel>();

		private Size m_ClientSize;

		private int m_Left;
		private int m_Top;
		private int m_Width;
		private int m_Height;

		/// <summary>
		/// Starts true and is pushed into every session by the Activated setter.
		/// </summary>
		private bool m_Activated = true;
		private Visibility m_Visibility;
		private SessionViewModel m_ActiveSession;
		private SessionViewModel m_DefaultSession;
		private InspectorWindowViewModel m_InspectorWindow;
		private MessagePopupViewModel m_MessagePopupViewModel;
		private IRuntimeEnvironment m_RuntimeEnvironment;
		private ISessionEvents m_SessionEvents;
		private bool m_IsLoaded;

		/// <summary>
		/// Set while OnRuntimeControlPropertyChanged runs, so notifications raised by sessions in
		/// reaction to this shell's own updates are dropped instead of handled again.
		/// </summary>
		private bool m_AvoidReentrancyFlag;

		#endregion Fields

		private ISessionProvider SessionProvider { get; }

		private IRuntimeManager RuntimeManager { get; }

		private IFileDialogService FileDialogService { get; }

		private IModalDialogService ModalDialogService { get; }

		private IModelessDialogService ModelessDialogService { get; }

		private IClipboard Clipboard { get; }

		private IDispatcher Dispatcher { get; }

		private CreateRuntimeControlDelegate CreateRuntimeControlCallback { get; }

		/// <summary>
		/// Every dependency except the base-class arguments is required, and a null one throws
		/// ArgumentNullException before any provider event is hooked.
		/// </summary>
		public MultiSessionViewModel( IRuntimeSolution solution, ISessionProvider sessionProvider, IRuntimeManager runtimeManager,
			IFileDialogService fileDialogService, IModalDialogService modalDialogService, IModelessDialogService modelessDialogService, ILicenseProvider licenseProvider, IClipboard clipboard,
			IDispatcher dispatcher, CommandLineParameters commandLineParameters, CreateRuntimeControlDelegate createRuntimeControlCallback )
			: base( solution, licenseProvider, commandLineParameters )
		{
			if ( sessionProvider == null ) throw new ArgumentNullException( nameof( sessionProvider ) );
			if ( runtimeManager == null ) throw new ArgumentNullException( nameof( runtimeManager ) );
			if ( fileDialogService == null ) throw new ArgumentNullException( nameof( fileDialogService ) );
			if ( modalDialogService == null ) throw new ArgumentNullException( nameof( modalDialogService ) );
			if ( modelessDialogService == null ) throw new ArgumentNullException( nameof( modelessDialogService ) );
			if ( clipboard == null ) throw new ArgumentNullException( nameof( clipboard ) );
			if ( dispatcher == null ) throw new ArgumentNullException( nameof( dispatcher ) );
			if ( createRuntimeControlCallback == null ) throw new ArgumentNullException( nameof( createRuntimeControlCallback ) );

			SessionProvider = sessionProvider;
			RuntimeManager = runtimeManager;
			FileDialogService = fileDialogService;
			ModalDialogService = modalDialogService;
			ModelessDialogService = modelessDialogService;
			Clipboard = clipboard;
			Dispatcher = dispatcher;
			CreateRuntimeControlCallback = createRuntimeControlCallback;

			// These three handlers keep the session cache, ActiveSession and the Session menu
			// aligned with the provider.
			SessionProvider.ActiveSessionChanged += OnActiveSessionChanged;
			SessionProvider.SessionAdded += OnSessionProviderSessionAdded;
			SessionProvider.SessionRemoved += OnSessionProviderSessionRemoved;

			// The batch commands run against whichever session is active when they fire, and
			// report they cannot execute while there is no active session.
			BatchModePreviousCommand = new DelegateCommand( p => ActiveSession.BatchModePreviousCommand.Execute( p), p => ActiveSession?.BatchModePreviousCommand.CanExecute( p ) == true );
			BatchModeNextCommand = new DelegateCommand( p => ActiveSession.BatchModeNextCommand.Execute( p), p => ActiveSession?.BatchModeNextCommand.CanExecute( p ) == true );
			// OnLoaded sets m_IsLoaded, so this command can run successfully once and is disabled
			// afterwards.
			LoadedCommand = new DelegateCommand( param => OnLoaded(), param => !m_IsLoaded );

			// Session menu layout: a separator, Add and Remove items, then the shared
			// SessionMenuSeparator marker, with one item per session after it.
			Menus.SessionMenu.Children.Add( new SeparatorViewModel() );
			Menus.SessionMenu.Children.Add( new MenuItemViewModel
				{
					Text = UIStrings.MenuAddSession,
					Command = new DelegateCommand( NewSession ),
					IconSource = @"{lookPlusImage}"
				} );
			Menus.SessionMenu.Children.Add( new MenuItemViewModel
				{
					Text = UIStrings.MenuRemoveActiveSession,
					Command = new DelegateCommand( RemoveActiveSession, CanRemoveActiveSession ),
					IconSource = @"{lookMinusImage}"
				} );
			// RefreshSessionMenuItems and ExecuteMenuItemSelected find the per-session items by
			// locating this exact instance, so it must stay in the menu.
			Menus.SessionMenu.Children.Add( SessionMenuSeparator );
			RefreshSessionMenuItems();

			// EditSource needs a developer API license, and the Inspector is offered only on a
			// deployed runtime.
			CommandSink.RegisterCommand( RuntimeCommands.EditSource, param => SupportsLogicEditor, param => ExecuteEditSource( (BreakPointInfo)param ) );
			CommandSink.RegisterCommand( RuntimeCommands.OpenInspector, param => CanDoInspector, param => ExecuteInspector() );
			// Enabled only while the recent-files list has entries; the command itself does
			// nothing here.
			CommandSink.RegisterCommand( RuntimeCommands.ShowRecentFiles, param => IsRecentFilesEnabled, param => {} );
		}

		public bool Activated
		{
			get { return m_Activated;}
			set
			{
				// Each session's Activated is then set to the same value. The sessions' own change
				// notifications come back to OnRuntimeControlPropertyChanged and are ignored there
				// while its reentrancy flag is set.
				SetProperty( ref m_Activated, value );
				Runtimes.ForEach( runtimeClient => runtimeClient.Activated = value );
			}
		}

		#region Runtime Shell Overrides

		public override bool IsBatchMode
		{
			get { return ActiveSession?.IsBatchMode == true; }
		}

		public override string BatchModePosition
		{
			get { return ActiveSession?.BatchModePosition ?? string.Empty; }
		}

		public sealed override DelegateCommand BatchModeNextCommand { get; protected set; }

		public sealed override DelegateCommand BatchModePreviousCommand { get; protected set; }

		#endregion

		public DelegateCommand LoadedCommand { get; }

		#region Runtime Client Overrides

		public CommandSink CommandSink { get; } = new CommandSink();

		public Size DesiredClientSize
		{
			get { return m_ClientSize; }
			set { SetProperty( ref m_ClientSize, value ); }
		}

		private bool IsRecentFilesEnabled
		{
			get { return MRUFiles.Count > 0; }
		}

		public override Visibility IsRecordingVisibility
		{
			get { return ActiveSession?.IsRecordingVisibility ?? Visibility.Collapsed; }
		}

		public int Left
		{
			get { return m_Left; }
			set { SetProperty( ref m_Left, value ); }
		}

		public int Top
		{
			get { return m_Top; }
			set { SetProperty( ref m_Top, value ); }
		}

		public int Width
		{
			get { return m_Width; }
			set { SetProperty( ref m_Width, value ); }
		}

		public int Height
		{
			get { return m_Height; }
			set { SetProperty( ref m_Height, value ); }
		}

		public Visibility Visibility
		{
			get { return m_Visibility; }
			set
			{
				SetProperty( ref m_Visibility, value );
				ActiveSession.DisplayManagerViewModel.PopupVisibility = m_Visibility;
			}
		}

		/// <summary>
		/// Returns the view model of the provider's current session, resolving it on first read if
		/// the provider already has one. It raises change notices for the forwarded window-layout
		/// properties so bindings re-read them from the new session.
		/// </summary>
		public SessionViewModel ActiveSession
		{
			get
			{
				if ( m_ActiveSession == null && SessionProvider.CurrentSession != null )
				{
					SetProperty( ref m_ActiveSession, Resolve( SessionProvider.CurrentSession ), "ActiveSession", "DesiredClientSize", "Left", "Top", "Width", "Height" );
				}
				return m_ActiveSession;
			}
			private set
			{
				// When the value actually changes, the session menu check marks are rebuilt and
				// the Function menu switches to the new session's function-key items. The field is
				// assigned first, so ActiveSession already returns the new session here.
				if ( SetProperty( ref m_ActiveSession, value, "ActiveSession", "IsBatchMode", "BatchModePosition" ) )
				{
					RefreshSessionMenuItems();
					Menus.FunctionMenu.Children = ActiveSession.FunctionKeyMenuItems;
				}
			}
		}

		/// <summary>
		/// Lazily resolved from the provider's startup session and kept afterward. Run,
		/// StepIntoOnLoad, UserRunnable, DisplayManager and RestoreFocus all go to this session
		/// rather than the active one.
		/// </summary>
		public SessionViewModel DefaultSession
		{
			get
			{
				if ( m_DefaultSession == null && SessionProvider.StartupSession != null )
				{
					SetProperty( ref m_DefaultSession, Resolve( SessionProvider.StartupSession ) );
				}
				return m_DefaultSession;
			}
		}

		public ObservableCollection<IRuntimeClient> Runtimes { get; } = new ObservableCollection<IRuntimeClient>();

		public IDebugger Debugger
		{
			get { return RuntimeManager; }
		}

		public IDisplayManager DisplayManager
		{
			get { return DefaultSession.DisplayManager; }
		}

		/// <summary>
		/// Created on first read, using the solution's user settings at that moment.
		/// </summary>
		public InspectorWindowViewModel InspectorWindow
		{
			get { return m_InspectorWindow ?? (m_InspectorWindow = CreateInspectorWindow()); }
			set { SetProperty( ref m_InspectorWindow, value ); }
		}

		private InspectorWindowViewModel CreateInspectorWindow()
		{
			return new InspectorWindowViewModel( this, ModalDialogService, SessionProvider, Clipboard, Solution.UserSettings );
		}

		public MessagePopupViewModel MessagePopup
		{
			get { return m_MessagePopupViewModel ?? ( m_MessagePopupViewModel = new MessagePopupViewModel() ); }
			set { SetProperty( ref m_MessagePopupViewModel, value ); }
		}

		/// <summary>
		/// Read only when SessionEvents is first created, so it must be set before the first event
		/// subscription or TriggerCustomEvent call. Changes made later do not reach the existing
		/// events object.
		/// </summary>
		public string MultiSessionEventsFilter { get; set; }

		public bool IsDebuggingEnabled
		{
			get { return RuntimeManager.IsDebuggingEnabled; }
			set { RuntimeManager.IsDebuggingEnabled = value; }
		}

		public bool IsClosed { get; private set; }

		public ViewModelBase OverlayView { get; set; }

		/// <summary>
		/// Built lazily over the same SessionProvider and reused afterward.
		/// </summary>
		public IRuntimeEnvironment RuntimeEnvironment
		{
			get { return m_RuntimeEnvironment ?? (m_RuntimeEnvironment = new MultiSessionRuntimeEnvironment( SessionProvider )); }
		}

		public bool StepIntoOnLoad
		{
			get { return DefaultSession.StepIntoOnLoad; }
			set { DefaultSession.StepIntoOnLoad = value; }
		}

		public bool SupportsLogicEditor
		{
			get { return LicenseProvider.License.IsDeveloperApiLicense; }
		}

		public string UserRunnable
		{
			get { return DefaultSession.UserRunnable; }
			set { DefaultSession.UserRunnable = value; }
		}

		public event EventHandler<RunnableEventArgs> RunnableStarted;
		public event EventHandler<RunnableEventArgs> RunnableFinished;

		public event EventHandler<BreakEventArgs> EditSource;

		/// <summary>
		/// Subscriptions are passed to the lazily created SessionEvents, so subscribing creates it.
		/// </summary>
		public event EventHandler<SessionEventArgs> SessionEventTriggered
		{
			add { SessionEvents.SessionEventTriggered += value; }
			remove { SessionEvents.SessionEventTriggered -= value; }
		}

		public event EventHandler<SessionExternalEventArgs> SessionExternalEventTriggered
		{
			add { SessionEvents.SessionExternalEventTriggered += value; }
			remove { SessionEvents.SessionExternalEventTriggered -= value; }
		}

		private ISessionEvents SessionEvents
		{
			get { return m_SessionEvents ?? ( m_SessionEvents = CreateSessionEvents() ); }
		}

		#endregion Runtime Client Overrides

		public void TriggerCustomEvent( string name, object value )
		{
			SessionEvents.TriggerCustomEvent( name, value );
		}

		#region Runtime Client

		public event EventHandler<ShowScreenEventArgs> ShowScreen;

		public event EventHandler<RuntimeClosedEventArgs> Closed;

		/// <summary>
		/// With ConfirmExit on, asks first, using the exit-all text when more than one session
		/// exists; any dialog result except true aborts and returns false. Each session is then
		/// asked to close, and those that agree are dropped from the cache. For example, with three
		/// sessions of which one refuses, two are removed, Closed is not raised and false is
		/// returned.
		/// </summary>
		public bool Close()
		{
			if ( Solution.Settings.Preferences.ConfirmExit )
			{
				var sessionsMessage = m_RuntimeControls.Count > 1 ? ResourceStrings.CONFIRMEXITALL : ResourceStrings.CONFIRMEXIT;
				var productName = LicenseProvider.License.ProductName;
				if ( LicenseProvider.License.ExecutingProductType == ProductType.RuntimeDeployed )
				{
					productName += " " + UIStrings.Runtime;
				}
				var confirmationDialog = new ConfirmationDialogViewModel( productName, sessionsMessage, UIStrings.Exit, UIStrings.Cancel, true,
					ResourceHelper.LoadImage( @"lookQuestionIcon", @"lookUnknownImage" ), ResourceHelper.LoadImage( @"lookClientIcon", @"lookUnknownImage" ), null );
				var result = ModalDialogService.ShowDialog( confirmationDialog );
				if ( result != true ) return false;
			}
			m_InspectorWindow?.CloseWindow();

			// ToList makes Close run on every session before any removal, and it avoids changing
			// the dictionary while it is being enumerated.
			foreach(var ownedRuntime in m_RuntimeControls.Where( ownedRuntime => ownedRuntime.Value.Close() ).ToList())
			{
				m_RuntimeControls.Remove( ownedRuntime.Key );
				Runtimes.Remove( ownedRuntime.Value );
			}

			if ( m_RuntimeControls.Count == 0 )
			{
				IsClosed = true;
				Closed?.Invoke( this, new RuntimeClosedEventArgs() );
				return true;
			}
			return false;
		}

		/// <summary>
		/// Unlike Close, asks nothing and clears every session whatever each one reports, then
		/// always raises Closed.
		/// </summary>
		public void ForceClose()
		{
			m_RuntimeControls.Values.ForEach( ownedRuntime => ownedRuntime.ForceClose() );

			m_RuntimeControls.Clear();
			Runtimes.Clear();

			IsClosed = true;
			Closed?.Invoke( this, new RuntimeClosedEventArgs() );
		}

		#endregion Runtime Client

		public void Run( string runnable, bool stepInto )
		{
			DefaultSession.Run( runnable, stepInto );
		}

		public void ReloadSettings()
		{
			m_RuntimeControls.Values.ForEach( ownedRuntime => ownedRuntime.ReloadSettings() );
		}

		public void RestoreFocus()
		{
			DefaultSession.RestoreFocus();
		}

		#region Debugging

		public void ExecuteEditSource( BreakPointInfo breakPointInfo )
		{
			EditSource?.Invoke( this, new BreakEventArgs( breakPointInfo ) );
		}

		#endregion

		#region Inspector

		/// <summary>
		/// Null-safe on License, so a missing license means no Inspector.
		/// </summary>
		public bool CanDoInspector => LicenseProvider.License?.ExecutingProductType == ProductType.RuntimeDeployed;

		public void ExecuteInspector()
		{
			ModelessDialogService.Show( InspectorWindow );
		}

		#endregion

		public static MenuItemViewModel SessionMenuSeparator { get; } = new SeparatorViewModel();

		#region Private Methods

		/// <summary>
		/// The guard keeps the startup session from being queued twice if OnLoaded is reached
		/// again.
		/// </summary>
		private void OnLoaded()
		{
			if ( !m_IsLoaded )
			{
				if ( DefaultSession != null )
				{
					// The Runtime Startup logic need not run immediately on loaded, we queue it up after the Loaded event so that the Runtime
					// Startup logic occurs after some of the event handling has completed First reason for this decision is to ensure that
					// resizing the window handles the attribute scalings correctly This may also relate to the fact that the keyboard device on
					// the display might be null on load
					Dispatcher.BeginInvoke( new Action( DefaultSession.RunStartup ), DispatcherPriority.Loaded );
				}
				m_IsLoaded = true;
			}
		}

		/// <summary>
		/// Resolving here creates and caches the view model at once, which also queues its startup
		/// unless it is named "Session1", before the menu lists the new session.
		/// </summary>
		private void OnSessionProviderSessionAdded( object sender, SessionAddedEventArgs e )
		{
			Resolve( e.AddedSession );
			RefreshSessionMenuItems();
		}

		/// <summary>
		/// Unhooks exactly the handlers Resolve attached, so a removed session no longer forwards
		/// events. A session that was never resolved only triggers a menu refresh.
		/// </summary>
		private void OnSessionProviderSessionRemoved( object sender, SessionRemoveEventArgs e )
		{
			if ( m_RuntimeControls.TryGetValue( e.RemovedSession, out var removedRuntime ) )
			{
				removedRuntime.PropertyChanged -= OnRuntimeControlPropertyChanged;
				removedRuntime.OpenHostFile -= OnRuntimeControlOpenHostFile;
				removedRuntime.ShowScreen -= OnRuntimeControlShowScreen;
				removedRuntime.RunnableStarted -= OnRuntimeControlRunnableStarted;
				removedRuntime.RunnableFinished -= OnRuntimeControlRunnableFinished;

				m_RuntimeControls.Remove( e.RemovedSession );
				Runtimes.Remove( removedRuntime );
			}
			RefreshSessionMenuItems();
		}

		/// <summary>
		/// Goes through the ActiveSession setter, so the menu and Function menu refresh only if the
		/// resolved session differs.
		/// </summary>
		private void OnActiveSessionChanged( object sender, SessionChangedEventArgs e )
		{
			ActiveSession = Resolve( SessionProvider.CurrentSession );
		}

		IRuntimeClient IRuntimeClientResolver.Resolve( ISession session )
		{
			return Resolve( session );
		}

		/// <summary>
		/// Returns the cached view model, or builds one through the callback, hooks its events and
		/// caches it. A session named exactly "Session1" gets no startup queued here; others have
		/// RunStartup queued with their name and options at Loaded priority, so it runs after
		/// current event handling.
		/// </summary>
		private SessionViewModel Resolve( ISession session )
		{
			if ( m_RuntimeControls.TryGetValue( session, out var resolvedRuntime ) )
			{
				return resolvedRuntime;
			}
			// Every session shares the same MessagePopup instance and the shell's menus.
			var newRuntime = CreateRuntimeControlCallback( CommandLineParameters, session, MessagePopup, Menus );
			newRuntime.PropertyChanged += OnRuntimeControlPropertyChanged;
			newRuntime.OpenHostFile += OnRuntimeControlOpenHostFile;
			newRuntime.ShowScreen += OnRuntimeControlShowScreen;
			newRuntime.RunnableStarted += OnRuntimeControlRunnableStarted;
			newRuntime.RunnableFinished += OnRuntimeControlRunnableFinished;

			// Dictionary.Add throws on a duplicate key, but the lookup above rules that out for a
			// session that is already cached.
			m_RuntimeControls.Add( session, newRuntime );
			Runtimes.Add( newRuntime );

			if ( session.Name != "Session1" )
			{
				Dispatcher.BeginInvoke( new Action<string, SessionOptions>( newRuntime.RunStartup ), DispatcherPriority.Loaded, session.Name, session.SessionOptions );
			}
			return newRuntime;
		}

		private ISessionEvents CreateSessionEvents()
		{
			return new MultiSessionEvents( SessionProvider, MultiSessionEventsFilter );
		}

		/// <summary>
		/// Copies session property changes onto this shell's matching notifications so bindings on
		/// the shell re-read them. The flag drops nested calls, for example the Activated
		/// notifications each session raises while the Activated setter pushes a value to all of
		/// them.
		/// </summary>
		private void OnRuntimeControlPropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			if ( m_AvoidReentrancyFlag ) return;
			try
			{
				m_AvoidReentrancyFlag = true;
				// Only SessionViewModel instances are subscribed, so this cast matches every
				// sender hooked in Resolve.
				var runtimeControl = (SessionViewModel)sender;
				switch ( e.PropertyName )
				{
					// Any session's Activated change becomes the shell value, which is then pushed
					// back to all sessions.
					case "Activated":
						Activated = runtimeControl.Activated;
						break;

					case "DesiredClientSize":
						OnPropertyChanged( e.PropertyName );
						break;

					case "Left":
					case "Top":
					case "Width":
					case "Height":
						OnPropertyChanged( e.PropertyName );
						break;

					case "BatchModePosition":
					case "IsRecordingVisibility":
					case "BatchModeVisibility":
						OnPropertyChanged( e.PropertyName );
						break;

					case "FunctionKeyMenuItems":
						// Function key items are taken only from the active session.
						if ( ReferenceEquals( runtimeControl, ActiveSession ) )
						{
							Menus.FunctionMenu.Children = runtimeControl.FunctionKeyMenuItems;
						}
						break;
				}
			}
			finally
			{
				m_AvoidReentrancyFlag = false;
			}
		}

		/// <summary>
		/// Added host files go into the recent-files list and any other change removes the file;
		/// the list is saved after every change.
		/// </summary>
		private void OnRuntimeControlOpenHostFile( object sender, OpenHostFileArgs args )
		{
			if ( args.Change == OpenFileChange.Added )
			{
				MRUFiles.Add( args.HostFile, false );
			}
			else
			{
				MRUFiles.Remove( args.HostFile );
			}
			MRUFiles.Save();
		}

		/// <summary>
		/// These three handlers pass the original session as sender, not this shell, so listeners
		/// can tell which session raised the event.
		/// </summary>
		private void OnRuntimeControlRunnableStarted( object sender, RunnableEventArgs e )
		{
			RunnableStarted?.Invoke( sender, e );
		}

		private void OnRuntimeControlRunnableFinished( object sender, RunnableEventArgs e )
		{
			RunnableFinished?.Invoke( sender, e );
		}

		private void OnRuntimeControlShowScreen( object sender, ShowScreenEventArgs e )
		{
			ShowScreen?.Invoke( sender, e );
		}

		/// <summary>
		/// Only a dialog result of true creates a session, and it starts from one startup entry
		/// built from the dialog's chosen type and value. The new child session becomes current
		/// only when the dialog asked for it.
		/// </summary>
		private void NewSession()
		{
			var newSessionDialog = new NewSessionDialogViewModel( Solution, SessionProvider, FileDialogService );
			var result = ModalDialogService.ShowDialog( newSessionDialog );
			if ( result == true )
			{
				var options = new SessionOptions
				{
					StartupList = new List<SessionStartup>
							{ new SessionStartup( newSessionDialog.SelectedStartupType, newSessionDialog.StartupValue ) }
				};
				var newSession = SessionProvider.AddChildSession( newSessionDialog.NewSessionName, options );
				if ( newSessionDialog.MakeActive ) SessionProvider.CurrentSession = newSession;
			}
		}

		/// <summary>
		/// Disables removal while the current session is the startup session, so the startup
		/// session cannot be removed from this menu.
		/// </summary>
		private bool CanRemoveActiveSession()
		{
			return !ReferenceEquals( SessionProvider.CurrentSession, SessionProvider.StartupSession );
		}

		private void RemoveActiveSession()
		{
			SessionProvider.RemoveChildSession( SessionProvider.CurrentSession.Name );
		}

		/// <summary>
		/// Labels the startup session with an extra suffix, and checks the item when its session is
		/// current. The command closure captures the item so selecting it can check that item
		/// itself.
		/// </summary>
		private MenuItemViewModel ConvertSessionToMenuItem( ISession session )
		{
			var menuItem = new MenuItemViewModel
			{
				Text = (
				ReferenceEquals( SessionProvider.StartupSession, session ) ? $"{session.Name} ({UIStrings.MenuStartupSession})" : session.Name ),
				CommandParameter = session, IsCheckable = true, IsChecked = ReferenceEquals( SessionProvider.CurrentSession, session )
			};
			menuItem.Command = new DelegateCommand<ISession>( param => ExecuteMenuItemSelected( param, menuItem ) );
			return menuItem;
		}

		/// <summary>
		/// Clears every check mark after the marker, switches the provider's current session, then
		/// checks the chosen item, so exactly one session item ends up checked.
		/// </summary>
		private void ExecuteMenuItemSelected( ISession session, MenuItemViewModel menuItem )
		{
			Menus.SessionMenu.Children.SkipWhile( existingMenuItem => !ReferenceEquals( existingMenuItem, SessionMenuSeparator ) ).Skip( 1 ).ForEach( existingMenuItem => existingMenuItem.IsChecked = false );
			SessionProvider.CurrentSession = session;
			menuItem.IsChecked = true;
		}

		/// <summary>
		/// Rebuilds the per-session items from scratch each time, removing everything after the
		/// marker and then appending one item per provider session in enumeration order.
		/// </summary>
		private void RefreshSessionMenuItems()
		{
			// ToList snapshots the items first because removing them while the Children sequence
			// is still being enumerated would fail.
			Menus.SessionMenu.Children.SkipWhile( menuItem => !ReferenceEquals( menuItem, SessionMenuSeparator ) ).Skip( 1 ).ToList().ForEach( menuItem => Menus.SessionMenu.Children.Remove( menuItem ) );
			foreach ( var session in SessionProvider )
			{
				Menus.SessionMenu.Children.Add( ConvertSessionToMenuItem( session ) );
			}
		}

		#endregion
	}
}
