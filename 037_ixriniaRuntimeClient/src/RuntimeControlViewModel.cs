/*
 * Backs a runtime client window by tying a display manager, host session, runtime environment,
 * keyboard buffer and dialog services to WPF-bindable properties and commands. Most display and
 * session events are re-posted to the dispatcher, where handlers raise change notifications for
 * status-bar images, tooltips, messages and emulator indicators. Menu and toolbar actions are
 * registered once in RegisterCommands as can-execute/execute pairs on a CommandSink, and the
 * ICommandSink methods forward to it. Keystrokes go through OnProcessKeystroke, which tries
 * runnable shortcuts, then the emulator, then special field keys, then Alt mnemonics. Startup is
 * queued once when the control loads and picks among a command-line runnable, connections, host
 * files, forms and a default runnable. Close or ForceClose raises Closed and tears down forms, the
 * runtime and listeners.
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
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ixrinia.ApplicationContext;
using ixrinia.ApplicationContext.Display;
using ixrinia.ApplicationContext.Session;
using ixrinia.Communications;
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.License;
using ixrinia.Objects;
using ixrinia.RuntimeClient.Console;
using ixrinia.RuntimeClient.Dialogs;
using ixrinia.RuntimeClient.Helpers;
using ixrinia.RuntimeClient.Inspector;
using ixrinia.RuntimeClient.TransactionRecorder;
using ixrinia.RuntimeClient.ViewModels;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Recognition;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.WpfControls;
using ixrinia.Resources;
using DisplayMode = ixrinia.ApplicationContext.DisplayMode;
using IDispatcher = ixrinia.Utilities.IDispatcher;
using Key = ixrinia.Fields.Key;
using LicenseException = ixrinia.License.LicenseException;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// Most interface members are met by delegation: the ICommandSink calls go to the CommandSink
	/// instance, the session events forward add/remove to Session, and the runnable events forward
	/// to RuntimeManager.
	/// </summary>
	public class RuntimeControlViewModel : RuntimeShellViewModel, ICommandSink, IRuntimeClient, ISessionEvents, IPopupMessages
	{
		/// <summary>
		/// RunStartup falls back to this runnable name when no other startup source applies. Both
		/// the parameterless RunStartup and the SessionOptions overload use it when no Runnable
		/// entry is given.
		/// </summary>
		public const string DefaultStartupRunnable = "Startup";
		/// <summary>
		/// Window geometry backing fields. Width and height start at 500 and left/top at 0 until a
		/// binding or caller sets them through the properties, which raise change notifications.
		/// </summary>
		private int m_Width = 500;
		private int m_Height = 500;
		private int m_Left;
		private int m_Top;
		/// <summary>
		/// Created lazily by the EmulatorViewModel property. Code that reads this field directly,
		/// such as SendHomeFieldKey, relies on that property having been read first.
		/// UpdatePresentationContainer does that during construction.
		/// </summary>
		private EmulatorViewModel m_EmulatorViewModel;
		/// <summary>
		/// Backing fields for lazily built child view models. Each property getter creates its
		/// instance on first read and returns the same instance afterwards.
		/// </summary>
		private ConsoleWindowViewModel m_ConsoleViewModel;
		private InspectorWindowViewModel m_InspectorWindow;
		private MessagePopupViewModel m_MessagePopupViewModel;
		private SelectConnectionRevealerViewModel m_SelectConnectionViewModel;
		/// <summary>
		/// Holds whichever overlay is shown over the display, such as the connect-progress or
		/// display-properties view. The closing callbacks set it back to null.
		/// </summary>
		private ViewModelBase m_OverlayView;
		/// <summary>
		/// Starts true, so the window is treated as active before any activation change is
		/// reported.
		/// </summary>
		private bool m_Activated = true;
		private System.Windows.Visibility m_Visibility;


		private System.Windows.Visibility m_ThrobberVisibility = System.Windows.Visibility.Collapsed;


		/// <summary>
		/// Set by OnControlLoaded. It also drives the can-execute of RuntimeControlLoadedCommand,
		/// which turns false after the first load.
		/// </summary>
		private bool m_IsLoaded;
		/// <summary>
		/// Backing field for IsClosed. Once it is true, UpdatePresentationContainer stops touching
		/// the emulator and Close returns immediately.
		/// </summary>
		private bool m_IsClosed;

		public RuntimeControlViewModel(IRuntimeSolution solution, DisplayManager displayManager, ISession session, IRuntimeEnvironment runtimeEnvironment, IEventQueue eventQueue, IClipboard clipboard, IKeyboardBuffer keyboardBuffer, ILicenseProvider licenseProvider, IModalDialogService modalDialogService, IModelessDialogService modelessDialogService, IMessageBoxService messageBoxService, IFileDialogService fileDialogService, IPrintService printService, CommandLineParameters commandLineParameters, RecognitionConfiguration recognitionConfiguration)
		  : base(solution, licenseProvider, commandLineParameters)
		{
			// Every service must be stored before UpdatePresentationContainer and the lazy view
			// models run further down. Those read DisplayManager, Settings, Clipboard, Dispatcher
			// and RecognitionConfiguration.
			DisplayManager = displayManager;
			Session = session;
			RuntimeEnvironment = runtimeEnvironment;
			EventQueue = eventQueue;
			Clipboard = clipboard;
			LicenseProvider = licenseProvider;
			ModalDialogService = modalDialogService;
			ModelessDialogService = modelessDialogService;
			MessageBoxService = messageBoxService;
			FileDialogService = fileDialogService;
			PrintService = printService;
			RecognitionConfiguration = recognitionConfiguration;
			CommandSink = new CommandSink();

			// Runtime errors are added to the message popup and the runtime is told to continue.
			// Event-queue errors become popup errors that carry the exception's messages.
			RuntimeEnvironment.Error += OnRuntimeEnvironmentError;
			EventQueue.Error += OnEventQueueError;



			KeyboardBuffer = keyboardBuffer;
			// Every keystroke the buffer processes is offered to OnProcessKeystroke, which returns
			// true when this view model consumed it.
			KeyboardBuffer.ProcessKeystroke += OnProcessKeystroke;

			// Builds the CommandSink table and the bindable DelegateCommand properties. This must
			// run before any binding reads those command properties.
			RegisterCommands();

			// DisplayManagerViewModel is not assigned yet here, so the null check in
			// SetupFunctionMenu makes this call return without touching the menu. The function
			// menu is rebuilt in OnDisplayManagerActiveScreenChanged.
			SetupFunctionMenu();



			// Display manager
			DisplayManagerViewModel = new DisplayManagerViewModel(DisplayManager, this, Solution.Settings, Dispatcher, RuntimeEnvironment.Globals, CommandLineParameters);
			// Display and session events are re-posted with BeginInvoke, so their handlers run
			// later on the dispatcher thread. The state they report may already have moved on when
			// they run.
			DisplayManager.BusyStateChanged += (s, args) => Dispatcher.BeginInvoke(new EventHandler<BusyStateChangedEventArgs>(OnDisplayManagerBusyStateChanged), s, args);
			DisplayManager.DisplayHostSession.SessionStatusChanged += (statusIndicators) => Dispatcher.BeginInvoke(new StatusChangedHandler(OnSessionStatusChanged), statusIndicators);
			DisplayManager.DisplayHostSession.Connecting += (connection) => Dispatcher.BeginInvoke(new ConnectingHandler(OnSessionConnecting), connection);
			DisplayManager.DisplayHostSession.Connected += (connection) => Dispatcher.BeginInvoke(new ConnectedHandler(OnSessionConnected), connection);
			DisplayManager.DisplayHostSession.ConnectFailed += (exceptionDispatchInfo) => Dispatcher.BeginInvoke(new ConnectFailedHandler(OnSessionConnectFailed), exceptionDispatchInfo);
			DisplayManager.DisplayHostSession.Disconnected += (exceptionDispatchInfo) => Dispatcher.BeginInvoke(new DisconnectedHandler(OnSessionDisconnected), exceptionDispatchInfo);
			// Certificate verification is subscribed directly, without BeginInvoke, because the
			// session needs a boolean answer at once. VerifyCertificateInternal marshals to the
			// dispatcher itself when it must show a dialog.
			DisplayManager.DisplayHostSession.VerifyCertificate += OnVerifyCertificate;
			DisplayManager.ActiveScreenChanged += (sender, screenEventArgs) => Dispatcher.BeginInvoke(new EventHandler<ScreenEventArgs>(OnDisplayManagerActiveScreenChanged), sender, screenEventArgs);
			DisplayManager.CalculatePropertyError += (sender, args) => Dispatcher.BeginInvoke(new EventHandler<CalculatePropertyErrorEventArgs>(OnDisplayManagerCalculatePropertyError), sender, args);
			// Repository sync updates and batch-end notifications are handled on whichever thread
			// raises them.
			this.Repository.SyncRecordUpdated += OnRepositorySyncRecordUpdated;
			DisplayManager.DisplayHostSession.BatchEndReached += OnBatchFileEndReached;

			// First read of EmulatorViewModel, so this creates it and points it at the current
			// active screen. It also raises the visibility and locale notifications.
			UpdatePresentationContainer();



			// Assigned through the property setter so bindings are notified. Otherwise the getter
			// would build a console view model on first read.
			ConsoleWindow = new ConsoleWindowViewModel(RuntimeEnvironment);

			// SaveLastScreen comes from the command line. The helper's ContinuousSave flag later
			// controls the auto-saving title suffix and the stop-auto-save command.
			SaveScreenHelper = new SaveScreenHelper(DisplayManager, MessageBoxService) { SaveLastScreen = CommandLineParameters.SaveLastScreen };

			// ShowPopupError is handed to the helper as its error callback, so web-help failures
			// appear in the message popup.
			ShowWebHelp = new ShowWebHelpHelper(ShowPopupError);

			// UsageRecorder stays null unless usage recording was requested on the command line.
			if (CommandLineParameters.IsRecordingUsage)
				UsageRecorder = new UsageRecorder(DisplayManager, Solution, null);

			// Sets inspector and transaction-recorder availability on toolbars and menus from the
			// current license.
			UpdateStateFromLicense();


			// Solution repository load failures are reported through the message popup.
			Solution.RepositoryLoadError += OnRepositoryLoadError;
		}



		#region Commands
		/// <summary>
		/// Submits an AID key to the active screen. The parameter must be a Key, because the
		/// handler casts it.
		/// </summary>
		public DelegateCommand AidKeyPressedCommand { get; private set; }

		/// <summary>
		/// Assigned only when child-session UI support is disabled, so it stays null otherwise. Its
		/// can-execute turns false once startup has been queued.
		/// </summary>
		public DelegateCommand RuntimeControlLoadedCommand { get; private set; }

		public DelegateCommand CloseMessagePopupCommand { get; private set; }

		public DelegateCommand OpenConsoleCommand { get; private set; }

		/// <summary>
		/// Both batch-mode step commands are assigned in RegisterCommands. Their can-execute checks
		/// use the local host's batch index and count.
		/// </summary>
		public override DelegateCommand BatchModePreviousCommand { get; protected set; }

		public override DelegateCommand BatchModeNextCommand { get; protected set; }


		/// <summary>
		/// ShowFileOpenDialog returns true when no path was chosen, so a cancelled or blank
		/// selection ends here.
		/// </summary>
		public void ExecuteOpenHostFile()
		{
			string hostFileName;
			if (ShowFileOpenDialog("Select a host file", out hostFileName))
				return;

			ExecuteOpenHostFile(hostFileName);
		}

		/// <summary>
		/// Opens a local host file in the display host session, first ending any remote connection.
		/// On success the path goes into the recent-files list. On failure the error is shown and
		/// the path is removed from that list.
		/// </summary>
		private void ExecuteOpenHostFile(string hostFileName)
		{
			//Disconnect from current host session
			if (DisplayManager.DisplayHostSession.IsConnectedRemotely)
			{
				// False means the user declined the disconnect confirmation, so the file is not
				// opened.
				if (!ExecuteDisconnect())
					return;
				if (DisplayManager.DisplayHostSession.IsConnectedRemotely) //disconnect may have failed
					return;
			}

			// The wait cursor covers both the open and the recent-file bookkeeping, and is
			// disposed when the block ends.
			using (new WaitCursor())
			{
				try
				{
					DisplayManager.DisplayHostSession.Open(hostFileName);

					MRUFiles.Add( hostFileName, false );
					MRUFiles.Save();

					// Batch-mode visibility and position depend on the file just opened, so both
					// bindings are refreshed after every open.
					OnPropertyChanged(nameof(BatchModeVisibility));
					OnPropertyChanged("BatchModePosition");
				}
				catch (Exception e)
				{
					// The failure popup replaces the current MessagePopup instance instead of
					// adding an entry to it.
					MessagePopup = new MessagePopupViewModel("Open File Error", e.Message, "{lookErrorImage}");
					// A file that failed to open is removed from the recent-files list and the
					// list is saved at once.
					MRUFiles.Remove(hostFileName);
					MRUFiles.Save();
				}
			}
		}

		/// <summary>
		/// Runs on the thread that raises BatchEndReached. It shows the batch file's name, without
		/// its directory, in an information popup.
		/// </summary>
		private void OnBatchFileEndReached()
		{
			var title = UIStrings.BatchFile;
			var message = string.Format(UIStrings.EndOfBatchFile, System.IO.Path.GetFileName(DisplayManager.DisplayHostSession.BatchFile));
			ShowPopupMessage(title, message);
		}

		/// <summary>
		/// True only for a locally opened host file that currently has an active screen.
		/// </summary>
		public bool CanCloseHostFile
		{
			get
			{
				return DisplayManager.DisplayHostSession != null && DisplayManager.DisplayHostSession.IsConnectedLocally && DisplayManager.ActiveScreen != null;
			}
		}

		public void ExecuteCloseHostFile()
		{
			DisplayManager.DisplayHostSession.Close();
			OnPropertyChanged(nameof(BatchModeVisibility));
		}

		/// <summary>
		/// While the connection selector is open, Save applies to it. Otherwise saving needs an
		/// active screen whose host screen has a presentation space.
		/// </summary>
		public bool CanSave
		{
			get
			{
				if (SelectConnectionViewModel.IsOpen)
					return SelectConnectionViewModel.CanSave;
				return (DisplayManager.ActiveScreen != null) && (DisplayManager.ActiveScreen.HostScreen.HasPS);
			}
		}

		/// <summary>
		/// The save dialog is seeded with the active screen's title as the file name, and a false
		/// result cancels the save.
		/// </summary>
		public void ExecuteSave()
		{
			if (SelectConnectionViewModel.IsOpen)
			{
				SelectConnectionViewModel.Save();
				return;
			}

			var suggestedSaveFilename = DisplayManager.ActiveScreen.Title;
			var saveScreensDialog = new SaveScreensDialogViewModel(SaveScreenHelper, FileDialogService, suggestedSaveFilename);

			var result = ModalDialogService.ShowDialog(saveScreensDialog);
			if (result == false)
				return;

			SaveScreenHelper.Save(DisplayManager.ActiveScreen, saveScreensDialog.SaveFileName);
			// When continuous saving was chosen, the stop-auto-save button appears and the title
			// gains its auto-saving marker.
			ToolBars.ShowStopAutoSave = SaveScreenHelper.ContinuousSave;

			if (SaveScreenHelper.ContinuousSave)
				OnPropertyChanged(nameof(RuntimeTitle));
		}

		public bool CanStopAutoSave
		{
			get { return SaveScreenHelper.ContinuousSave; }
		}

		public void ExecuteStopAutoSave()
		{
			SaveScreenHelper.ContinuousSave = false;
			ToolBars.ShowStopAutoSave = false;
			OnPropertyChanged(nameof(RuntimeTitle));
		}

		public bool CanPrint
		{
			get { return DisplayManager.MasterScreen != null || DisplayManager.ActiveScreen != null; }
		}

		/// <summary>
		/// Prefers the master screen over the active one. Graphical display mode prints graphically
		/// and emulator mode prints the emulator image, but a screen whose HasPs is false always
		/// prints graphically. Example: emulator mode with such a screen gives
		/// PrintFormat.Graphical. A null screen keeps the mode-based format.
		/// </summary>
		public void ExecutePrint()
		{
			var screen = DisplayManager.MasterScreen ?? DisplayManager.ActiveScreen;
			PrintFormat format = (DisplayManager.DisplayMode == DisplayMode.Graphical) ? PrintFormat.Graphical : PrintFormat.Emulator;

			if (screen?.HasPs == false)
				format = PrintFormat.Graphical;

			PrintService.Print(format, screen);
		}

		/// <summary>
		/// Sends PREVIOUS to the host session. The can-execute below limits it to batch mode on a
		/// local host that is past its first entry.
		/// </summary>
		private void ExecuteBatchModePrevious()
		{
			DisplayManager.DisplayHostSession.SendKey(VirtualKey.PREVIOUS);
		}

		/// <summary>
		/// Enabled only in batch mode with an ILocalHost whose BatchFileIndex is above 0.
		/// </summary>
		private bool CanBatchModePrevious
		{
			get
			{
				if (IsBatchMode)
				{
					if (DisplayManager.DisplayHostSession.Host is ILocalHost localHost)
						return localHost.BatchFileIndex > 0;
				}
				return false;
			}
		}

		private void ExecuteBatchModeNext()
		{
			DisplayManager.DisplayHostSession.SendKey(VirtualKey.NEXT);
		}

		/// <summary>
		/// Enabled only while another entry follows. With BatchFileCount 3, indexes 0 and 1 allow
		/// Next and index 2 does not.
		/// </summary>
		private bool CanBatchModeNext
		{
			get
			{
				if (IsBatchMode)
				{
					if (DisplayManager.DisplayHostSession.Host is ILocalHost localHost)
						return localHost.BatchFileIndex < localHost.BatchFileCount - 1;
				}
				return false;
			}
		}

		private void ExecuteCloseMessagePopup()
		{
			MessagePopup.IsOpen = false;
		}

		private bool CanCloseMessagePopup
		{
			get { return MessagePopup.IsOpen; }
		}

		/// <summary>
		/// Without a connection, the selector panel opens and the user's pick arrives later through
		/// its ConnectionChosen event. With a connection, OnConnectionChosen starts the connect
		/// sequence at once.
		/// </summary>
		public void ExecuteConnect(Connection connection = null)
		{
			if (connection == null)
			{
				SelectConnectionViewModel.IsOpen = true;
				return;
			}

			OnConnectionChosen(connection);
		}

		public bool CanDisconnect
		{
			get { return DisplayManager.DisplayHostSession.IsConnected; }
		}

		/// <summary>
		/// Optionally asks the user first, then disconnects and refreshes the presentation. Returns
		/// false only when the confirmation dialog returns false. No confirmation is asked when
		/// there is no current connection object, and Disconnect is still called even if the
		/// session was not connected.
		/// </summary>
		public bool ExecuteDisconnect()
		{
			if (Settings.Preferences.ConfirmDisconnect)
			{
				var connection = DisplayManager.DisplayHostSession.Connection;
				if (connection != null)
				{
					var content = UIStrings.Disconnect;
					var message = string.Format(UIStrings.ConfirmDisconnect, connection.Name);
					var dialog = new ConfirmationDialogViewModel(RuntimeTitle, message, content, UIStrings.Cancel);

					var result = ModalDialogService.ShowDialog(dialog);
					if (result == false)
						return false;
				}
			}

			using (new WaitCursor())
			{
				DisplayManager.DisplayHostSession.Disconnect();
				UpdatePresentationContainer();

				OnPropertyChanged(nameof(BatchModeVisibility));
			}

			return true;
		}

		/// <summary>
		/// The designer and identify actions raise ShowHostScreen or ShowScreen for a listener to
		/// open the active screen. Their registered can-execute checks ensure there is an active
		/// screen, and identify also needs a presentation space.
		/// </summary>
		public void DoLoadInDesigner()
		{
			OpenScreen(FormViewMode.DesignerView);
		}

		public void DoLoadInIdentify()
		{
			OpenScreen(FormViewMode.IdentifyView);
		}

		/// <summary>
		/// Returns false for the cases below. Example: a host screen recognized at level None,
		/// while the configured level is Emulator, cannot be toggled.
		/// </summary>
		public bool CanToggleView()
		{
			var activeScreen = DisplayManager.ActiveScreen;
			if (activeScreen == null)
				return false;

			// Can't toggle the state of an AddText screen or Generated Form
			if (activeScreen.Added || activeScreen.IsGeneratedForm)
				return false;

			// Can not toggle graphical if screen has no PS
			if (activeScreen.HostScreen.RecogLevel == RecognitionLevel.Fallback || activeScreen.HostScreen.RecogLevel == RecognitionLevel.Emulator)
				return false;

			// Can not toggle graphical if screen was recognized to have no PS
			if (activeScreen.HostScreen.RecogLevel == RecognitionLevel.None)
			{
				// A screen recognized at level None defers to the configured recognition level.
				if (RecognitionConfiguration.RecogLevel == RecognitionLevel.Fallback || RecognitionConfiguration.RecogLevel == RecognitionLevel.Emulator)
					return false;
			}

			return true;
		}

		public void ExecuteToggleView()
		{
			// Flips the display manager between graphical and emulator, then mirrors the result in
			// the emulator toolbar item's check mark.
			DisplayManager.DisplayMode = DisplayManager.DisplayMode == DisplayMode.Graphical ? DisplayMode.Emulator : DisplayMode.Graphical;

			((MenuItemViewModel)ToolBars.EmulatorToolBarItem).IsChecked = DisplayManager.DisplayMode == DisplayMode.Emulator;



			// Visibility and overtype bindings depend on DisplayMode, so they are refreshed after
			// the switch.
			OnPropertyChanged(nameof(GraphicalVisibility));
			OnPropertyChanged(nameof(EmulatorVisibility));
			OnPropertyChanged(nameof(OverTypeMode));
			OnPropertyChanged(nameof(OverTypeToolTip));
		}

		public bool CanShowDisplayProperties()
		{
			return DisplayManager.ActiveScreen != null;
		}

		/// <summary>
		/// Works as a toggle. If the display-properties overlay is already showing, closing it is
		/// enough, and its Closed handler clears OverlayView. A new overlay gets the current
		/// Certificate, which is null when no certificate was verified or after a disconnect.
		/// </summary>
		public void ExecuteShowDisplayProperties()
		{
			if (OverlayView is DisplayPropertiesViewModel browser)
			{
				browser.IsOpen = false;
				return;
			}

			var displayPropertiesViewModel = new DisplayPropertiesViewModel(Repository, DisplayManager, Certificate);

			displayPropertiesViewModel.Closed += (sender, e) =>
			{
				OverlayView = null;
			};

			OverlayView = displayPropertiesViewModel;
			displayPropertiesViewModel.IsOpen = true;
		}

		public bool CanShowPrinterProperties()
		{
			return false;
		}

		public void ExecuteShowPrinterProperties()
		{
		}

		/// <summary>
		/// Enabled only while the host session reports a waiting message.
		/// </summary>
		public bool CanShowMailStatus()
		{
			return DisplayManager.DisplayHostSession.HasMsgWaiting;
		}

		public void ExecuteShowMailStatus()
		{
			DisplayManager.DisplayHostSession.SysReq(SysReqOptions.Message);
		}

		/// <summary>
		/// First field on the active screen whose host field type is ErrorMessage. It is null when
		/// there is no screen or no such field, and it is searched again on every read.
		/// </summary>
		private IField ErrorMessageField
		{
			get
			{
				var screen = DisplayManager.ActiveScreen;
				if (screen == null)
					return null;
				return screen.Fields.FirstOrDefault(field => field.HostField.Type == FieldType.ErrorMessage);
			}
		}

		/// <summary>
		/// The error-message commands need an idle host and an error-message field on the active
		/// screen.
		/// </summary>
		private bool ErrorMessageFieldAvailable
		{
			get { return !DisplayManager.DisplayHostSession.IsHostBusy && ErrorMessageField != null; }
		}

		/// <summary>
		/// Error status also requires the session to be locked.
		/// </summary>
		public bool CanShowErrorStatus()
		{
			return ErrorMessageFieldAvailable && DisplayManager.DisplayHostSession.IsLocked;
		}

		public void ExecuteShowErrorStatus()
		{
			ExecuteMessageHelp();
		}

		public bool CanDoMessageHelp()
		{
			return ErrorMessageFieldAvailable;
		}

		/// <summary>
		/// Sends HELP aimed at the error-message field. Send failures become a session error popup
		/// instead of escaping from the command.
		/// </summary>
		public void ExecuteMessageHelp()
		{
			try
			{
				var field = ErrorMessageField;
				if (field != null)
					DisplayManager.SendKey(VirtualKey.HELP, field);
			}
			catch (Exception e)
			{
				MessagePopup = new MessagePopupViewModel("Session Error", string.Format("Unable to send key '{0}'.\n{1}", VirtualKey.HELP, e.Message), @"{lookNetworkErrorImage}");
			}
		}

		public bool CanDoPreviousMessage()
		{
			return ErrorMessageFieldAvailable;
		}

		public void ExecutePreviousMessage()
		{
			try
			{
				var field = ErrorMessageField;
				if (field != null)
					DisplayManager.SendKey(VirtualKey.PREVIOUS, field);
			}
			catch (Exception e)
			{
				MessagePopup = new MessagePopupViewModel("Session Error", string.Format("Unable to send key '{0}'.\n{1}", VirtualKey.PREVIOUS, e.Message), @"pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/General/ConnectError.png");
			}
		}

		/// <summary>
		/// Next also requires the host screen to report more error messages. A null active screen
		/// gives false.
		/// </summary>
		public bool CanDoNextMessage()
		{
			if (ErrorMessageFieldAvailable)
				return DisplayManager.ActiveScreen?.HostScreen.HasErrorMore ?? false;
			return false;
		}

		public void ExecuteNextMessage()
		{
			try
			{
				var field = ErrorMessageField;
				if (field != null)
					DisplayManager.SendKey(VirtualKey.NEXT, field);
			}
			catch (Exception e)
			{
				MessagePopup = new MessagePopupViewModel("Session Error", string.Format("Unable to send key '{0}'.\n{1}", VirtualKey.NEXT, e.Message), @"{lookNetworkErrorImage}");
			}
		}
		public bool CanToggleOvertype
		{
			get { return DisplayManager.ActiveScreen != null; }
		}

		/// <summary>
		/// Goes through the IsOverType setter, so it does nothing when there is no application
		/// object.
		/// </summary>
		public void ExecuteToggleOvertype()
		{
			IsOverType = !IsOverType;
		}

		public TransactionRecorderWindowViewModel TransactionRecorderWindow { get; private set; }

		/// <summary>
		/// These factories are passed to the recorder window, so each player or recorder is built
		/// on demand with the current display manager and dispatcher.
		/// </summary>
		private ITransactionPlayer CreateTransactionPlayer()
		{
			return new TransactionPlayer(DisplayManager, EventQueue, RuntimeEnvironment.Globals, Solution.Repository.Transactions, Dispatcher);
		}

		private TransactionRecorder.TransactionRecorder CreateTransactionRecorder()
		{
			return new TransactionRecorder.TransactionRecorder(DisplayManager, Dispatcher);
		}

		/// <summary>
		/// Always enabled. Whether the recorder is offered at all is decided by the
		/// ShowTransactionRecorder flags set from the license.
		/// </summary>
		public bool CanDoTransactionRecorder()
		{
			return true;
		}

		/// <summary>
		/// Reuses the open recorder window, or builds a new one when none exists or the old one was
		/// closed. WindowClosed drops the reference. IsRecording changes are forwarded as
		/// IsRecordingVisibility so the status indicator follows recording.
		/// </summary>
		public void ExecuteTransactionRecorder()
		{
			if (TransactionRecorderWindow == null || TransactionRecorderWindow.IsWindowClosed)
			{
				TransactionRecorderWindow = new TransactionRecorderWindowViewModel(this, CreateTransactionPlayer, CreateTransactionRecorder, Clipboard, Solution.UserSettings, Solution.Repository, DisplayManager);
				TransactionRecorderWindow.WindowClosed += (s, args) =>
				{
					TransactionRecorderWindow = null; // reset when the window closes.
				};

				TransactionRecorderWindow.PropertyChanged += OnTransactionRecorderWindowPropertyChanged;
			}

			ModelessDialogService.Show(TransactionRecorderWindow);
		}

		private void OnTransactionRecorderWindowPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == nameof(TransactionRecorderWindow.IsRecording))
				OnPropertyChanged(nameof(IsRecordingVisibility));
		}

		/// <summary>
		/// Set from the license in UpdateStateFromLicense, and gates the inspector command.
		/// </summary>
		public bool CanDoInspector { get; set; }

		public void ExecuteInspector()
		{
			ModelessDialogService.Show(InspectorWindow);
		}

		public void ExecuteOpenConsole()
		{
			ModelessDialogService.Show(ConsoleWindow);
		}

		/// <summary>
		/// A false dialog result cancels. Otherwise the chosen runnable and label run without
		/// stepping into the debugger.
		/// </summary>
		public void ExecuteStartMacro()
		{
			var startMacro = new StartMacroDialogViewModel(Solution.RunnableManager);

			var result = ModalDialogService.ShowDialog(startMacro);
			if (result == false)
				return;

			Run(startMacro.RunnableAndLabel, false);
		}

		/// <summary>
		/// Raised for a listener that edits logic source. The command is enabled only with a
		/// developer API license.
		/// </summary>
		public void ExecuteEditSource(BreakPointInfo breakPointInfo)
		{
			EditSource?.Invoke(this, new BreakEventArgs(breakPointInfo));
		}

		/// <summary>
		/// Runnables and macros can start only while the client is not busy.
		/// </summary>
		public bool CanRunRunnable
		{
			get { return !DisplayManager.DisplayHostSession.IsClientBusy; }
		}

		/// <summary>
		/// The parameter must be a string holding a runnable name, optionally with a label that Run
		/// splits off.
		/// </summary>
		public void ExecuteRunRunnable(object param)
		{
			Run((string)param, false);
		}

		public bool CanFunctionKey
		{
			get { return CanProcessKeyboardKeys; }
		}

		/// <summary>
		/// Parameters that are not a FunctionKey are ignored.
		/// </summary>
		public void ExecuteFunctionKey(object param)
		{
			if (param is FunctionKey functionKey)
			{
				KeyboardBuffer.Add(functionKey);
			}
		}

		/// <summary>
		/// Keyboard and function-key commands need a connected session and a client that is not
		/// busy.
		/// </summary>
		public bool CanProcessKeyboardKeys
		{
			get { return DisplayManager.DisplayHostSession.IsConnected && !DisplayManager.DisplayHostSession.IsClientBusy; }
		}

		public void ExecuteKeyboardKeys(string keys)
		{
			KeyboardBuffer.Add(keys);
		}

		/// <summary>
		/// Acts only when the display accepts input or a local host file is open. Otherwise the
		/// reset request is dropped.
		/// </summary>
		private void SendResetKey()
		{
			if (DisplayManagerViewModel.IsEnabled || DisplayManager.DisplayHostSession.IsConnectedLocally)
			{
				DisplayManager.SendKey(VirtualKey.RESETSCREEN);

				var screen = DisplayManager.ActiveScreen;
				if (screen != null)
				{
					var field = screen.ActiveControl;
					// Clearing the active control and then restoring the same field makes the
					// screen activate that field again after the reset.
					screen.SetActiveControl(null);
					screen.SetActiveControl(field);
				}
			}
		}

		/// <summary>
		/// Moves to the home field position. Added-text screens and a missing screen are ignored.
		/// </summary>
		private void SendHomeFieldKey()
		{
			var screen = DisplayManager.ActiveScreen;
			if (screen == null || screen.Added)
				return;

			var homeCursorPosition = screen.HostScreen.HomeCursorPosition;
			// In graphical mode the host cursor is first updated from the focused control, so the
			// comparison below uses the user's real position.
			if (DisplayMode == DisplayMode.Graphical)
				screen.ActiveControl?.UpdateHostCursorPosition();
			// If the cursor is already at home, the host is asked to go to the home field.
			// Otherwise the move is done locally: the emulator caret jumps to the home offset, or
			// in graphical mode the field covering that offset gets focus. Nothing happens if no
			// field covers it.
			if (screen.HostScreen.CursorPosition == homeCursorPosition)
			{
				DisplayManager.SendKey(VirtualKey.GOTOHOMEFIELD);
				return;
			}

			if (DisplayMode == DisplayMode.Emulator)
			{
				m_EmulatorViewModel.CaretOffset = homeCursorPosition;
				return;
			}

			var field = screen.FindFieldByOffset(homeCursorPosition);
			if (field != null)
				screen.SetActiveControl(field);
		}

		/// <summary>
		/// Special handling for field+ and field- in the OWP.  The host needs to save the value of the text field.  Simulate a RT-click to accomplish this.
		/// </summary>
		/// <param name="keystroke"></param>
		/// <returns></returns>
		private bool SendFieldExit(string keystroke)
		{
			// In emulator mode, returning false reports the key as unhandled here.
			if (DisplayMode == DisplayMode.Emulator)
				return false;

			// Field - is taken over only for fields whose shift edit is LeftPadZero or
			// NumericRight. Any other field, or no active control, returns false.
			if (keystroke == "Field -")
			{
				var field = DisplayManager.ActiveScreen?.ActiveControl;
				if (!(field?.FFW.FieldShiftEdit == FieldShiftEditCodes.LeftPadZero) && !(field?.FFW.FieldShiftEdit == FieldShiftEditCodes.NumericRight))
					return false;
			}

			var inputElement = Keyboard.FocusedElement;
			if (inputElement != null)
			{
				// RT-click
				EditingCommands.SelectToLineEnd.Execute(null, inputElement);
				// Selecting to the line end and deleting clears everything from the caret to the
				// end of the focused input element.
				EditingCommands.Delete.Execute(null, inputElement);
			}

			if (keystroke == "Field -")
			{
				// remove minus sign to match mainframe behavior
				if (DisplayManager.ActiveScreen?.ActiveControl is ITextFacet textFacet)
				{
					// Example: a text of " 42 " becomes "42-". Text that already holds a minus, or
					// is empty after trimming, is left alone.
					var text = textFacet.Text.Trim();
					if (!string.IsNullOrEmpty(text) && !text.Contains('-'))
						textFacet.Text = text + "-";
				}
			}

			// Queuing Tab ends the field exit, and the keystroke is reported as handled.
			KeyboardBuffer.Add("{Tab}");
			return true;
		}

		/// <summary>
		/// Opens the repository's local help when one is configured. Nothing happens when it is
		/// blank or the system object is missing.
		/// </summary>
		private void LocalHelp()
		{
			var drillDown = 3;
			var localHelp = Solution.Repository.General.LocalHelp;
			if (!string.IsNullOrWhiteSpace(localHelp))
				RuntimeEnvironment.Globals.SystemObject()?.OpenHelp(localHelp, drillDown, 0);
		}

		private void LocalPrintScreen()
		{
			// Prints through the application object in the current display mode, passing the enum
			// as its integer value.
			var printFormat = DisplayMode == DisplayMode.Emulator ? PrintFormat.Emulator : PrintFormat.Graphical;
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

		#endregion

		#region Properties
		/// <summary>
		/// Created once per view model. ReleaseWindowResources removes its main toolbar from the
		/// shared AllToolBars list on close.
		/// </summary>
		public IRuntimeToolbarsViewModel ToolBars { get; } = new RuntimeToolBarsViewModel();

		public event EventHandler<ShowScreenEventArgs> ShowScreen;

		public event EventHandler<ShowHostScreenEventArgs> ShowHostScreen;

		public CommandSink CommandSink { get; }

		/// <summary>
		/// With an active screen, the mode reflects whether the display manager treats that screen
		/// as graphical, so it can differ from DisplayManager.DisplayMode. With no screen, it is
		/// the manager's own mode.
		/// </summary>
		public DisplayMode DisplayMode
		{
			get
			{
				if (DisplayManager.ActiveScreen != null)
					return DisplayManager.IsGraphicalScreen(DisplayManager.ActiveScreen) ? DisplayMode.Graphical : DisplayMode.Emulator;
				return DisplayManager.DisplayMode;
			}
		}

		public DisplayManager DisplayManager { get; }
		IDisplayManager IRuntimeClient.DisplayManager => DisplayManager;
		public IDebugger Debugger => RuntimeEnvironment.RuntimeManager;


		public DisplayManagerViewModel DisplayManagerViewModel { get; }

		IRuntimeEnvironment IRuntimeClient.RuntimeEnvironment => RuntimeEnvironment;

		/// <summary>
		/// Built on first read using the application object current at that moment. The weak
		/// subscription with an empty property name listens to every property, but
		/// OnEmulatorViewModelPropertyChanged forwards only IsOverType.
		/// </summary>
		public EmulatorViewModel EmulatorViewModel
		{
			get
			{
				if (m_EmulatorViewModel != null)
					return m_EmulatorViewModel;

				m_EmulatorViewModel = new EmulatorViewModel(DisplayManager, this, Settings, Clipboard, Dispatcher, RuntimeEnvironment.Globals.AppObject(), RecognitionConfiguration);

				// Map EmulatorViewModel IsOvertype to RuntimeControlViewModel.IsOverType
				PropertyChangedEventManager.AddHandler(m_EmulatorViewModel, OnEmulatorViewModelPropertyChanged, string.Empty);

				return m_EmulatorViewModel;
			}
		}



		private ILicenseProvider LicenseProvider { get; }

		public IModelessDialogService ModelessDialogService { get; }
		public IFileDialogService FileDialogService { get; }
		public IMessageBoxService MessageBoxService { get; }
		public IModalDialogService ModalDialogService { get; }
		public IPrintService PrintService { get; }
		public IKeyboardBuffer KeyboardBuffer { get; }


		/// <summary>
		/// Settings and Repository are read through Solution on every access.
		/// </summary>
		protected ISettings Settings => Solution.Settings;
		protected IRepository Repository => Solution.Repository;
		protected IRuntimeEnvironment RuntimeEnvironment { get; }
		protected ISession Session { get; }
		protected IEventQueue EventQueue { get; }
		protected IDispatcher Dispatcher => RuntimeEnvironment.Dispatcher;
		protected IClipboard Clipboard { get; }
		protected ISaveScreenHelper SaveScreenHelper { get; }

		private ShowWebHelpHelper ShowWebHelp { get; }

		private RecognitionConfiguration RecognitionConfiguration { get; }

		private UsageRecorder UsageRecorder { get; }

		/// <summary>
		/// Uses the display manager's title when a screen is active, and otherwise the product name
		/// plus the Runtime string. Continuous saving appends the auto-saving marker in
		/// parentheses.
		/// </summary>
		public string RuntimeTitle
		{
			get
			{
				var builder = new StringBuilder();
				builder.Append(DisplayManager.ActiveScreen != null ? DisplayManager.Title : LicenseProvider.License.ProductName + " " + UIStrings.Runtime);

				if ( SaveScreenHelper.ContinuousSave )
				{
					builder.Append( " (" + UIStrings.AutoSaving + ")" );
				}

				return builder.ToString();
			}
		}

		public string Message
		{
			get
			{
				var activeScreen = DisplayManager.ActiveScreen;
				if (activeScreen == null)
					return string.Empty;
				return activeScreen.Message;
			}
		}

		/// <summary>
		/// Red whenever the session is disconnected or has no active screen. Otherwise it is the
		/// screen's message color.
		/// </summary>
		public System.Drawing.Color MessageColor
		{
			get
			{
				if (DisplayManager.DisplayHostSession.IsConnected)
				{
					var activeScreen = DisplayManager.ActiveScreen;
					if (activeScreen != null)
						return activeScreen.MessageColor.ToDrawingColor();
				}
				return System.Drawing.Color.Red;
			}
		}

		public string LocaleCode
		{
			get
			{
				return DisplayManager.ActiveScreen?.LocaleShortName;
			}
		}

		public string LocaleDescription
		{
			get
			{
				return DisplayManager.ActiveScreen?.LocaleLongName;
			}
		}

		/// <summary>
		/// Stored on the application object, so it reads false and ignores writes when that object
		/// is missing. The setter acts only on a real change. Pushing the value to the emulator
		/// makes it raise its own change, which OnEmulatorViewModelPropertyChanged turns into
		/// another IsOverType notification.
		/// </summary>
		public bool IsOverType
		{
			get
			{
				return RuntimeEnvironment.Globals.AppObject()?.Overtype ?? false;
			}
			set
			{
				var appObject = RuntimeEnvironment.Globals.AppObject();
				if (appObject != null)
				{
					if (value != appObject.Overtype)
					{
						appObject.Overtype = value;
						OnPropertyChanged(nameof(IsOverType));
						OnPropertyChanged(nameof(OverTypeMode));
						OnPropertyChanged(nameof(OverTypeToolTip));
						EmulatorViewModel.IsOverType = value;
					}
				}
			}
		}

		/// <summary>
		/// On change, the application object's OnActivate or OnDeactivate event is fired later on
		/// the dispatcher. The new value is captured in the closure, and nothing fires if the
		/// application object is missing.
		/// </summary>
		public bool Activated
		{
			get { return m_Activated; }
			set
			{
				SetProperty(ref m_Activated, value, () =>
				{
					Dispatcher.BeginInvoke(new Action(() =>
					{
						var appObject = RuntimeEnvironment.Globals.AppObject();
						if (value)
						{
							if (appObject != null)
								appObject.TriggerEvent(nameof(appObject.OnActivate), appObject.OnActivate);
						}
						else
						{
							if (appObject != null)
								appObject.TriggerEvent(nameof(appObject.OnDeactivate), appObject.OnDeactivate);
						}
					}));
				});
			}
		}

		/// <summary>
		/// Batch mode means a locally opened host file that has a non-empty batch file name.
		/// </summary>
		public override bool IsBatchMode
		{
			get { return DisplayManager.DisplayHostSession.IsConnectedLocally && !string.IsNullOrEmpty(DisplayManager.DisplayHostSession.BatchFile); }
		}

		/// <summary>
		/// Example: BatchFileIndex 0 and BatchFileCount 5 give "NLL (1/5)". The value is null
		/// unless the host is an ILocalHost.
		/// </summary>
		public override string BatchModePosition
		{
			get
			{
				if (DisplayManager.DisplayHostSession.Host is ILocalHost localHost)
					return $"NLL ({localHost.BatchFileIndex + 1}/{localHost.BatchFileCount})";
				return null;
			}
		}

		/// <summary>
		/// The getter creates a console view model if none was set. The constructor assigns one
		/// through the setter so bindings are notified.
		/// </summary>
		public ConsoleWindowViewModel ConsoleWindow
		{
			get
			{
				if (m_ConsoleViewModel != null)
					return m_ConsoleViewModel;

				return m_ConsoleViewModel = new ConsoleWindowViewModel(RuntimeEnvironment);
			}
			set { SetProperty(ref m_ConsoleViewModel, value, nameof(ConsoleWindow)); }
		}

		/// <summary>
		/// Disconnected is the default. When connected, the secure images need an encrypted session
		/// and a valid stored Certificate, and other encrypted sessions get the insecure images.
		/// Each image has a busy variant. Example: an encrypted session with a null Certificate
		/// while busy gives lookStatusBarDisplayInsecureBusyImage. The second argument to LoadImage
		/// names the fallback image.
		/// </summary>
		public ImageSource DisplayImage
		{
#pragma warning disable 618
			get
			{
				var image = "lookStatusBarDisplayDisconnectedImage";

				if (DisplayManager.DisplayHostSession.IsConnected)
				{
					var isBusy = DisplayManager.IsBusy;
					if (DisplayManager.DisplayHostSession.IsSecure)
					{
						if (Certificate != null && Certificate.IsValid)
							image = isBusy ? "lookStatusBarDisplaySecureBusyImage" : "lookStatusBarDisplaySecureImage";
						else
							image = isBusy ? "lookStatusBarDisplayInsecureBusyImage" : "lookStatusBarDisplayInsecureImage";
					}
					else
					{
						image = isBusy ? "lookStatusBarDisplayBusyImage" : "lookStatusBarDisplayImage";
					}
				}
				return ResourceHelper.LoadImage(image, "lookUnknownImage");
			}
#pragma warning restore 618
		}

		/// <summary>
		/// Set by OnVerifyCertificate during a TLS handshake and cleared on disconnect.
		/// DisplayImage, OnSessionConnected and the display-properties overlay read it.
		/// </summary>
		private CertificateViewModel Certificate { get; set; }

		public string DisplayToolTip
		{
			get
			{
				if (!DisplayManager.DisplayHostSession.IsConnected)
					return UIStrings.DisplayNotConnected;
				return UIStrings.DisplayPropertiesToolTip;
			}
		}

		public Visibility EmulatorVisibility
		{
			get
			{
				if (DisplayMode != DisplayMode.Emulator)
					return Visibility.Collapsed;
				return Visibility.Visible;
			}
		}

		public string ErrorToolTip
		{
			get
			{
				if (!DisplayManager.DisplayHostSession.IsLocked)
					return UIStrings.NoErrors;
				return UIStrings.ClickHereForErrors;
			}
		}


		public Visibility GraphicalVisibility
		{
			get
			{
				if ( DisplayMode != DisplayMode.Graphical )
					return Visibility.Collapsed;
				return Visibility.Visible;
			}
		}

		public int Height
		{
			get { return m_Height; }
			set { SetProperty(ref m_Height, value, nameof(Height)); }
		}

		/// <summary>
		/// Built on first read with its own WindowsClipboard rather than the injected Clipboard
		/// service.
		/// </summary>
		public InspectorWindowViewModel InspectorWindow
		{
			get
			{
				if (m_InspectorWindow != null)
					return m_InspectorWindow;
				return m_InspectorWindow = new InspectorWindowViewModel(this, ModalDialogService, RuntimeEnvironment, new WindowsClipboard(),Solution.UserSettings);
			}
			set { SetProperty(ref m_InspectorWindow, value, nameof(InspectorWindow)); }
		}

		/// <summary>
		/// Visible only while connected and the display manager is busy.
		/// </summary>
		public Visibility IsBusyVisibility
		{
			get
			{
				if (DisplayManager.DisplayHostSession.IsConnected && DisplayManager.IsBusy)
					return Visibility.Visible;
				return Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Clipboard use is allowed unless repository policies disable it. No policies means
		/// allowed.
		/// </summary>
		public bool IsClipboardAccessAllowed
		{
			get { return Repository.Policies?.ClipboardFeature ?? true; }
		}

		/// <summary>
		/// Gates the ShowRecentFiles command on the recent-files list having any entries.
		/// </summary>
		private bool IsRecentFilesEnabled
		{
			get { return MRUFiles.Count > 0; }
		}

		/// <summary>
		/// The form's controls are searched for a tab stop. Only when none is found is the child
		/// form searched. The result is true when neither yields one, which includes having no form
		/// at all.
		/// </summary>
		public bool IsTabStop
		{
			get { return (DisplayManagerViewModel.Form?.ControlViewModels.FirstOrDefault(c => c.Field.TabStop) ?? DisplayManagerViewModel.Form?.ChildForm?.ControlViewModels.FirstOrDefault(c => c.Field.TabStop)) == null; }
		}

		public int Left
		{
			get { return m_Left; }
			set { SetProperty(ref m_Left, value, nameof(Left)); }
		}
	
		public Visibility ThrobberVisibility
		{
			get
			{
				return m_ThrobberVisibility;
			}
			set
			{
				SetProperty(ref m_ThrobberVisibility, value, nameof(ThrobberVisibility));
			}
		}



		public string MailToolTip
		{
			get
			{
				if (!DisplayManager.DisplayHostSession.HasMsgWaiting)
					return UIStrings.NoMail;
				return UIStrings.ClickHereForMail;
			}
		}

		/// <summary>
		/// Created empty on first read. Several error paths replace it with a new instance instead
		/// of adding entries.
		/// </summary>
		public MessagePopupViewModel MessagePopup
		{
			get { return m_MessagePopupViewModel ?? (m_MessagePopupViewModel = new MessagePopupViewModel()); }
			set { SetProperty(ref m_MessagePopupViewModel, value, nameof(MessagePopup)); }
		}

		public string OverTypeMode
		{
			get { return IsOverType ? "OVR" : "INS"; }
		}

		public string OverTypeToolTip
		{
			get { return IsOverType ? UIStrings.OvertypeIsOn : UIStrings.OvertypeIsOff; }
		}

		public ImageSource PrinterImage
		{
			get { return ResourceHelper.LoadImage("lookStatusBarPrinterDisconnectedImage", "lookUnknownImage"); }
		}

		public string PrinterToolTip
		{
			get { return UIStrings.PrinterNotConnected; }
		}

		public string RuntimeSkin
		{
			get { return Settings.Display.Skin; }
		}

		/// <summary>
		/// Built on first read. ConnectionChosen is subscribed once, at creation, and routes the
		/// pick to OnConnectionChosen.
		/// </summary>
		public SelectConnectionRevealerViewModel SelectConnectionViewModel
		{
			get
			{
				if (m_SelectConnectionViewModel != null)
					return m_SelectConnectionViewModel;

				m_SelectConnectionViewModel = new SelectConnectionRevealerViewModel(Solution.Repository, LicenseProvider, MessageBoxService, ModalDialogService);
				m_SelectConnectionViewModel.ConnectionChosen += OnConnectionChosen;
				return m_SelectConnectionViewModel;
			}
		}

		/// <summary>
		/// Missing command-line parameters count as quiet, so no splash appears. Otherwise the
		/// splash preference decides, defaulting to true when settings or preferences are missing.
		/// </summary>
		public bool ShowSplashScreen
		{
			get { return !(CommandLineParameters?.Quiet ?? true) && ( Settings?.Preferences?.SplashScreen ?? true ); }
		}

		public bool SupportsLogicEditor
		{
			get { return LicenseProvider.License.IsDeveloperApiLicense; }
		}

		/// <summary>
		/// Collapsed by any of HideMenu, HideMenuFullScreen or HideAll, and also whenever
		/// child-session UI support is enabled.
		/// </summary>
		public override Visibility MenuBarVisibility
		{
			get
			{
				// Hide menu bar in embedded mode until we handle drop down menus accomodate embedded usage
				if (!Utilities.Features.ChildSessionUISupport.IsEnabled && !CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideMenu) && !CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideMenuFullScreen) && !CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideAll))
					return System.Windows.Visibility.Visible;
				return System.Windows.Visibility.Collapsed;
			}
		}

		public Visibility ToolBarVisibility
		{
			get
			{
				// Collapsed by HideTool or HideAll.
				if (!CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideTool) && !CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideAll))
					return System.Windows.Visibility.Visible;
				return System.Windows.Visibility.Collapsed;
			}
		}
		public Visibility StatusBarVisibility
		{
			get
			{
				// Collapsed by HideStatus, HideStatusFullScreen or HideAll.
				if (!CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideStatus) && !CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideStatusFullScreen) && !CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideAll))
					return System.Windows.Visibility.Visible;
				return System.Windows.Visibility.Collapsed;
			}
		}

		public bool HideFunctionKeyBar
		{
			// True when any of HideFunctionKeys, HideFunctionKeysFullScreen or HideAll is set.
			get { return CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideFunctionKeys) || CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideFunctionKeysFullScreen) || CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideAll); }
		}



		public int Top
		{
			get { return m_Top; }
			set { SetProperty(ref m_Top, value, nameof(Top)); }
		}



		public override Visibility IsRecordingVisibility
		{
			// Visible only while a recorder window exists and reports that it is recording.
			get { return TransactionRecorderWindow != null && TransactionRecorderWindow.IsRecording ? Visibility.Visible : Visibility.Collapsed; }
		}

		public ViewModelBase OverlayView
		{
			get { return m_OverlayView; }
			set { SetProperty(ref m_OverlayView, value, nameof(OverlayView)); }
		}

		public int Width
		{
			get { return m_Width; }
			set { SetProperty(ref m_Width, value, nameof(Width)); }
		}

		public Brush StatusBarBackColor
		{
			get
			{
				// A background color from the command line overrides the themed status-bar brush.
				if ( CommandLineParameters.BackColor != null )
				{
					return CommandLineParameters.BackColor.ToSolidColorBrush();
				}

				return ( Brush ) Application.Current.FindResource( "lookStatusBarBrush" );
			}
		}


		public Visibility Visibility
		{
			get { return m_Visibility; }
			set { SetProperty(ref m_Visibility, value, nameof(Visibility)); }
		}


		#endregion

		#region Handlers

		private Runtime.ErrorAction OnRuntimeEnvironmentError(RuntimeContext runtimeContext, RuntimeError runtimeError)
		{
			// Continue tells the runtime to keep going after the error has been queued in the
			// popup.
			MessagePopup.Add(runtimeError);
			return Runtime.ErrorAction.Continue;
		}

		private void OnEventQueueError(object sender, EventErrorEventArgs e)
		{
			var message = ExceptionHelper.Messages(e.Exception);
			ShowPopupError(UIStrings.EventError, message);
		}

		/// <summary>
		/// The order matters: runnable shortcuts win over everything, then the emulator, then the
		/// global keys, then Alt mnemonics. Returning false reports the key as not handled here.
		/// </summary>
		private bool OnProcessKeystroke(string keystroke)
		{
			// Runnable keystroke handling
			if (CanRunRunnable)
			{
				// Shortcuts are matched by exact string equality. The first matching runnable runs
				// and any later runnable with the same shortcut is never reached.
				foreach (var runnable in Solution.RunnableManager.Runnables)
				{
					var shortCutKey = runnable.ShortCutKey;
					if (shortCutKey == keystroke)
					{
						ExecuteRunRunnable(runnable.Name);
						return true;
					}
				}
			}

			// Emulator keystroke handling
			if (DisplayMode == DisplayMode.Emulator)
			{
				// In emulator mode the emulator view model gets the key before the global handling
				// below.
				if (EmulatorViewModel.ProcessKey(keystroke))
				{
					return true;
				}
			}


			try
			{
				// Globalize the command keystrokes you don't want handled by a WPF control  
				switch (keystroke)
				{
					case "Home Field":
						SendHomeFieldKey();
						return true;

					case "Reset":
						SendResetKey();
						return true;

					case "Field Exit":
					case "Field +":
					case "Field -":
						if (SendFieldExit(keystroke))
							return true;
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
				// An exception from a special-key handler becomes an error popup, and the key is
				// reported as unhandled.
				ShowPopupError(UIStrings.Error, e.Message);
				return false;
			}


			// Mnemonic keystroke handling
			var screen = DisplayManager.ActiveScreen;
			if (screen != null && DisplayMode == DisplayMode.Graphical)
			{
				const string alt = "Alt+";
				// Only keystrokes shaped like Alt+X pass: "Alt+S" has length 5, one more than the
				// prefix. The character after the prefix is compared case-sensitively with each
				// field's mnemonic.
				if (keystroke.Length == alt.Length + 1 && keystroke.StartsWith(alt, StringComparison.OrdinalIgnoreCase))
				{
					foreach (var field in screen.Fields)
					{
						if (field is IMnemonicFacet mnemonicFacet && mnemonicFacet.UseMnemonic && keystroke[alt.Length] == mnemonicFacet.Mnemonic)
						{
							// Focus goes to the first tab item of the matched field. A command
							// button is clicked only when it is itself that tab item. A mnemonic
							// on a field that leads to another tab item only moves focus.
							var tabItem = screen.GetFirstTabItem(field);
							screen.SetActiveControl(tabItem);
							if (tabItem == field)
							{
								if (tabItem is CommandButtonField button)
									button.Click();
							}
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Always runs ExecuteDisconnect first, so switching connections may ask for confirmation.
		/// A declined confirmation keeps the current session and skips the connect.
		/// </summary>
		private void OnConnectionChosen(Connection connection)
		{
			if (connection == null)
				return;

			if (!ExecuteDisconnect())
				return;

			try
			{
				//Let this task run asynchronosly and provide callback 
				Dispatcher.Run(() => DisplayManager.DisplayHostSession.ConnectAsync(connection), CancellationToken.None);
			}
			catch (Exception e)
			{
				// Exceptions that reach this catch become a connection error popup that replaces
				// the current one.
				MessagePopup = new MessagePopupViewModel("Connection Error", "Unable to connect to '" + connection.Name + "'.\n" + e.Message, @"{lookNetworkErrorImage}");
			}
		}

		/// <summary>
		/// Keeps the keyboard buffer and display input in step with the host's busy state. While
		/// busy, DisplayManagerViewModel is disabled, and the status-bar images and tooltips are
		/// refreshed.
		/// </summary>
		private void OnDisplayManagerBusyStateChanged(object sender, BusyStateChangedEventArgs args)
		{
			KeyboardBuffer.IsBusy = args.Busy;

			DebugSingleton.Trace(TraceMode.Key, $"===== Host is busy = {args.Busy} =====");

			DisplayManagerViewModel.IsEnabled = !args.Busy;
			OnPropertyChanged(nameof(IsBusyVisibility));
			OnPropertyChanged(nameof(DisplayImage));
			OnPropertyChanged(nameof(DisplayToolTip));
			OnPropertyChanged(nameof(PrinterImage));
			OnPropertyChanged(nameof(PrinterToolTip));
			OnPropertyChanged(nameof(MailToolTip));
			OnPropertyChanged(nameof(ErrorToolTip));

			// Tell emulator about xclock status
			EmulatorViewModel.UpdateOIA();
		}

		private void OnSessionStatusChanged(StatusIndicators statusIndicators)
		{
			OnPropertyChanged(nameof(Message));
			OnPropertyChanged(nameof(MessageColor));
			OnPropertyChanged(nameof(DisplayImage));
			OnPropertyChanged(nameof(DisplayToolTip));
			OnPropertyChanged(nameof(PrinterImage));
			OnPropertyChanged(nameof(PrinterToolTip));
			OnPropertyChanged(nameof(MailToolTip));
			OnPropertyChanged(nameof(ErrorToolTip));
			// Makes WPF query every command's can-execute again, because many of them depend on
			// session state such as IsLocked or HasMsgWaiting.
			CommandManager.InvalidateRequerySuggested();

			// Tell emulator status changed
			EmulatorViewModel.UpdateOIA();
		}

		private void OnSessionConnecting(Connection connection)
		{
			// A HideConnectionDialog value from the command line overrides the preference when it
			// is given.
			var useDialog = CommandLineParameters.HideConnectionDialog ?? Settings.Preferences.HideConnectionDialog;

			// The progress view becomes the overlay either way. With hiding on, its visibility is
			// Hidden. Its completion callback clears OverlayView.
			var connectProgressViewModel = new ConnectProgressViewModel(connection, new CompletedEventHandler(() => { OverlayView = null; })) { ConnectProgressVisibility = useDialog ? Visibility.Hidden : Visibility.Visible };
			OverlayView = connectProgressViewModel;
		}

		private void OnSessionConnected(Connection connection)
		{
			// The overlay is marked secure only when the handshake stored a valid Certificate.
			// Plain connections therefore show as not secure.
			if (OverlayView is ConnectProgressViewModel connectDialog)
			{
				connectDialog.IsSecure = Certificate?.IsValid ?? false;
				connectDialog.IsConnected = true;
			}
		}

		private void OnSessionConnectFailed(ExceptionDispatchInfo exceptionDispatchInfo)
		{
			if (OverlayView is ConnectProgressViewModel connectDialog)
				connectDialog.IsConnected = false;
		}

		private void OnSessionDisconnected(ExceptionDispatchInfo exceptionDispatchInfo)
		{
			OnPropertyChanged(nameof(Message));
			OnPropertyChanged(nameof(DisplayImage));
			OnPropertyChanged(nameof(DisplayToolTip));
			OnPropertyChanged(nameof(PrinterImage));
			OnPropertyChanged(nameof(PrinterToolTip));
			OnPropertyChanged(nameof(MailToolTip));
			OnPropertyChanged(nameof(ErrorToolTip));

			EmulatorViewModel.ConnectionState = EmulatorViewModel.ConnectionStates.Disconnected;
			// Clearing the certificate stops DisplayImage and later overlays from reporting the
			// previous connection's security.
			Certificate = null;

			// Tell emulator status changed
			EmulatorViewModel.UpdateOIA();
		}

		/// <summary>
		/// Allows user to view certificate information and decide if the certificate can be trusted.
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="certificate"></param>
		/// <param name="chain"></param>
		/// <param name="sslPolicyErrors"></param>
		/// <returns></returns>
		private bool OnVerifyCertificate(Connection connection, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			// Storing the view model lets the status image and the connect overlay later report
			// whether this session's certificate is valid.
			Certificate = new CertificateViewModel(certificate, chain, sslPolicyErrors);
			return VerifyCertificateInternal(connection, Certificate);
		}

		public bool OnFtpVerifyCertificate(Connection connection, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			// Makes the same decision for FTP connections, but the result is not stored in
			// Certificate, so the status bar is unaffected.
			var certificateViewModel = new CertificateViewModel(certificate, chain, sslPolicyErrors);
			return VerifyCertificateInternal(connection, certificateViewModel);
		}

		/// <summary>
		/// Valid certificates pass. For invalid ones, Verify No accepts, Abort rejects, and any
		/// other setting asks the user.
		/// </summary>
		private bool VerifyCertificateInternal(Connection connection, CertificateViewModel certificateViewModel)
		{
			// Allow certificate to be valid
			if (certificateViewModel.IsValid)
				return true;

			// Check connection verify type
			switch (connection.Verify)
			{
				case ConnectionVerifyTypes.No:
					// Allow certificate with errors to be valid
					return true;
				case ConnectionVerifyTypes.Abort:
					// Deny certificate with errors to be valid
					return false;
				default:
				{
					var certificateIgnored = true;
					var securityAlertViewModel = new SecurityAlertDialogViewModel(certificateViewModel);
					// Invoke blocks until the modal dialog closes on the dispatcher thread, so its
					// answer can be returned. Any result other than true, including a dismissed
					// dialog, rejects the certificate.
					Dispatcher.Invoke(new Action(() =>
					{
						var result = ModalDialogService.ShowDialog(securityAlertViewModel);
						if (result != true)
							certificateIgnored = false;
					}));
					// The certificate could be ignored, mark the session as secure
					return certificateIgnored;
				}
			}
		}

		/// <summary>
		/// Rebuilds the function menu and presentation for the new screen and refreshes title,
		/// message and tab-stop bindings. The batch position is refreshed only in batch mode.
		/// </summary>
		private void OnDisplayManagerActiveScreenChanged(object sender, ScreenEventArgs screenEventArgs)
		{
			SetupFunctionMenu();
			UpdatePresentationContainer();
			OnPropertyChanged(nameof(IsTabStop));
			OnPropertyChanged(nameof(RuntimeTitle));
			OnPropertyChanged(nameof(Message));
			OnPropertyChanged(nameof(MessageColor));

			if (IsBatchMode)
				OnPropertyChanged(nameof(BatchModePosition));

			var activeScreen = screenEventArgs.Screen;
			// A weak subscription forwards the new screen's Message changes without the screen
			// keeping this view model alive.
			if (activeScreen != null)
				PropertyChangedEventManager.AddHandler(activeScreen, OnDisplayManagerActiveScreenPropertyChanged, string.Empty);
		}

		private void OnDisplayManagerActiveScreenPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only Message is forwarded, re-raised under the same name, which is also this view
			// model's Message property.
			if (e.PropertyName == nameof(ixrinia.ApplicationContext.Screen.Message))
				OnPropertyChanged(e.PropertyName);
		}

		private void OnDisplayManagerCalculatePropertyError(object sender, CalculatePropertyErrorEventArgs eventArgs)
		{
			ShowPopupError(UIStrings.ExpressionError, eventArgs.Exception.Message);
		}

		private void OnEmulatorViewModelPropertyChanged(object s, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == nameof(EmulatorViewModel.IsOverType))
				OnPropertyChanged(nameof(IsOverType));
		}

		private void OnRepositorySyncRecordUpdated(object sender, SyncRecordUpdatedEventArgs args)
		{
			// A null table ID is treated like a change to any screen-related table. Those tables
			// rebuild every screen and refresh the title, message and locale bindings. Other
			// tables are ignored.
			switch (args.TableID)
			{
				case null:
				case DbTableID.Screens:
				case DbTableID.Fields:
				case DbTableID.Blocks:
				case DbTableID.Literals:
				case DbTableID.Lists:
				case DbTableID.RadioButtons:
				case DbTableID.RadioButtonGroups:
				case DbTableID.Shortcuts:
					DisplayManager.RenewAllScreens(false);
					OnPropertyChanged(nameof(RuntimeTitle));
					OnPropertyChanged(nameof(Message));
					OnPropertyChanged(nameof(MessageColor));
					OnPropertyChanged(nameof(LocaleCode));
					OnPropertyChanged(nameof(LocaleDescription));
					break;
			}
		}

		private void OnRepositoryLoadError(object sender, RepositoryLoadErrorArgs args)
		{
			// Example: context "Loading screens" with an exception message "file missing" gives
			// "Loading screens\nfile missing". Without an exception message, only the context is
			// shown.
			var message = args.Context;
			if (!string.IsNullOrEmpty(args.LoadException?.Message))
				message = message + "\n" + args.LoadException.Message;
			MessagePopup.Add(UIStrings.SmartClients, "Error", message);
		}

		#endregion

		#region Methods
		public void ActivateWindow()
		{
			Activated = true;
		}

		public void ShowPopupMessage(string title, string message)
		{
			// Information popups reuse the image-taking overload with "Information". Note that
			// MessagePopup.Add takes title, image, message in that order.
			ShowPopupError(title, message, "Information");
		}

		public void ShowPopupError(string title, string message)
		{
			MessagePopup.Add(title, "Error", message);
		}

		public void ShowPopupError(string title, string message, string image)
		{
			MessagePopup.Add(title, image, message);
		}

		/// <summary>
		/// Only the Studio product type enables the inspector, and the recorder also needs
		/// transaction editing rights. If IsTransactionEditingAllowed throws a LicenseException for
		/// a Studio license, the inspector stays enabled and the recorder stays off. An exception
		/// from ExecutingProductType leaves both off.
		/// </summary>
		private void UpdateStateFromLicense()
		{
			var license = LicenseProvider.License;
			var canDoInspector = false;
			var showTransactionRecorder = false;
			try
			{
				if (license.ExecutingProductType == ProductType.Studio)
				{
					canDoInspector = true;
				}
				showTransactionRecorder = canDoInspector && license.IsTransactionEditingAllowed;
			}
			catch (LicenseException)
			{
			}
			CanDoInspector = canDoInspector;
			ToolBars.ShowDeveloperTools = canDoInspector;
			ToolBars.ShowTransactionRecorder = showTransactionRecorder;
			Menus.ShowDeveloperTools = canDoInspector;
			Menus.ShowTransactionRecorder = showTransactionRecorder;
		}

		/// <summary>
		/// CommandSink pairs each command with a can-execute and an execute delegate, and
		/// CanExecuteCommand/ExecuteCommand look them up there. The DelegateCommands assigned here
		/// are bound directly instead.
		/// </summary>
		protected virtual void RegisterCommands()
		{
			if (!Features.ChildSessionUISupport.IsEnabled)
			{
				RuntimeControlLoadedCommand = new DelegateCommand(param =>
				{
					OnControlLoaded();
				}, param => !m_IsLoaded);
			}
			AidKeyPressedCommand = new DelegateCommand(param => OnAidKeyPressed((Key)param));

			SizeChangedCommand = new DelegateCommand<SizeChangedEventArgs>(ExecuteSizeChanged);

			// Commands whose can-execute is the constant true are always offered.
			CommandSink.RegisterCommand(RuntimeCommands.OpenHostFile, param => true, param => ExecuteOpenHostFile());
			CommandSink.RegisterCommand(RuntimeCommands.OpenMRUFile, param => true, param => ExecuteOpenHostFile((string)param));
			CommandSink.RegisterCommand(RuntimeCommands.CloseHostFile, param => CanCloseHostFile, param => ExecuteCloseHostFile());

			CommandSink.RegisterCommand(System.Windows.Input.ApplicationCommands.Save, param => CanSave, param => ExecuteSave());
			CommandSink.RegisterCommand(RuntimeCommands.StopAutoSave, param => CanStopAutoSave, param => ExecuteStopAutoSave());
			CommandSink.RegisterCommand(System.Windows.Input.ApplicationCommands.Print, param => CanPrint, param => ExecutePrint());
			// This registration has an empty execute, and its can-execute only reports whether
			// recent files exist.
			CommandSink.RegisterCommand(RuntimeCommands.ShowRecentFiles, param => IsRecentFilesEnabled, param => { });
			CommandSink.RegisterCommand(RuntimeCommands.Connect, param => true, param => ExecuteConnect());
			CommandSink.RegisterCommand(RuntimeCommands.Disconnect, param => CanDisconnect, param => ExecuteDisconnect());
			CommandSink.RegisterCommand(RuntimeCommands.LoadInDesigner, param => DisplayManager.ActiveScreen != null, param => DoLoadInDesigner());
			CommandSink.RegisterCommand(RuntimeCommands.LoadInIdentify, param => (DisplayManager.ActiveScreen != null) && (DisplayManager.ActiveScreen.HasPs), param => DoLoadInIdentify());
			CommandSink.RegisterCommand(RuntimeCommands.ToggleView, param => CanToggleView(), param => ExecuteToggleView());
			CommandSink.RegisterCommand(RuntimeCommands.ShowDisplayProperties, param => CanShowDisplayProperties(), param => ExecuteShowDisplayProperties());
			CommandSink.RegisterCommand(RuntimeCommands.ShowPrinterProperties, param => CanShowPrinterProperties(), param => ExecuteShowPrinterProperties());
			CommandSink.RegisterCommand(RuntimeCommands.ShowMailStatus, param => CanShowMailStatus(), param => ExecuteShowMailStatus());
			CommandSink.RegisterCommand(RuntimeCommands.ShowErrorStatus, param => CanShowErrorStatus(), param => ExecuteShowErrorStatus());
			CommandSink.RegisterCommand(RuntimeCommands.MessageHelp, param => CanDoMessageHelp(), param => ExecuteMessageHelp());
			CommandSink.RegisterCommand(RuntimeCommands.PreviousMessage, param => CanDoPreviousMessage(), param => ExecutePreviousMessage());
			CommandSink.RegisterCommand(RuntimeCommands.NextMessage, param => CanDoNextMessage(), param => ExecuteNextMessage());
			CommandSink.RegisterCommand(RuntimeCommands.ToggleOvertype, param => CanToggleOvertype, param => ExecuteToggleOvertype());
			CommandSink.RegisterCommand(RuntimeCommands.OpenInspector, param => CanDoInspector, param => ExecuteInspector());
			CommandSink.RegisterCommand(RuntimeCommands.TransactionRecorder, param => CanDoTransactionRecorder(), param => ExecuteTransactionRecorder());
			CommandSink.RegisterCommand(RuntimeCommands.StartMacro, param => CanRunRunnable, param => ExecuteStartMacro());
			CommandSink.RegisterCommand(RuntimeCommands.EditSource, param => SupportsLogicEditor, param => ExecuteEditSource((BreakPointInfo)param));
			// RunRunnable and FunctionKey pass the command parameter straight to their execute
			// methods.
			CommandSink.RegisterCommand(RuntimeCommands.RunRunnable, param => CanRunRunnable, ExecuteRunRunnable);
			CommandSink.RegisterCommand(RuntimeCommands.FunctionKey, param => CanFunctionKey, ExecuteFunctionKey);
			// Keyboard commands queue brace-wrapped key names into the keyboard buffer rather than
			// sending them to the host directly, so they take the same buffered path as typed
			// keys.
			CommandSink.RegisterCommand(RuntimeCommands.KeyboardAttn, param => CanProcessKeyboardKeys, param => ExecuteKeyboardKeys("{Attn}"));
			CommandSink.RegisterCommand(RuntimeCommands.KeyboardReset, param => CanProcessKeyboardKeys, param => ExecuteKeyboardKeys("{Reset}"));
			CommandSink.RegisterCommand(RuntimeCommands.KeyboardSysReq, param => CanProcessKeyboardKeys, param => ExecuteKeyboardKeys("{Sys Req}"));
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

			CloseMessagePopupCommand = new DelegateCommand(p => ExecuteCloseMessagePopup(), p => CanCloseMessagePopup);

			OpenConsoleCommand = new DelegateCommand(param => ExecuteOpenConsole());

			BatchModePreviousCommand = new DelegateCommand(p => ExecuteBatchModePrevious(), p => CanBatchModePrevious);
			BatchModeNextCommand = new DelegateCommand(p => ExecuteBatchModeNext(), p => CanBatchModeNext);

		}

		/// <summary>
		/// Builds one menu item per function key. Each item raises RuntimeCommands.FunctionKey with
		/// that key's output key as parameter, which ExecuteFunctionKey queues. The menu is hidden
		/// when the bar has no keys. The foreach cast needs every child of the bar to be a
		/// FunctionKeyViewModel.
		/// </summary>
		private void SetupFunctionMenu()
		{
			var children = new ObservableCollection<IMenuItemViewModel>();
			var functionKeyBar = DisplayManagerViewModel?.FunctionKeyBar;
			if (functionKeyBar == null)
				return;
			foreach (FunctionKeyViewModel functionKey in functionKeyBar.Children)
			{
				var menuItem = new MenuItemViewModel()
				{
					Text = functionKey.Text,
					IconSource = functionKey.OutputKeyImageName,
					Command = RuntimeCommands.FunctionKey,
					CommandParameter = functionKey.OutputKey,
					IsVisible = true
				};
				children.Add(menuItem);
			}
			Menus.FunctionMenu.Children = children;
			Menus.FunctionMenu.IsVisible = children.Count > 0;
		}

		/// <summary>
		/// Returns true when no path was picked, so callers treat true as cancel. The default
		/// filter is *.nl.
		/// </summary>
		private bool ShowFileOpenDialog(string title, out string filePath)
		{
			filePath = FileDialogService.ShowOpenDialog(title, new[]
				{
                     new FileDialogFilter(UIStrings.AllHostFiles, "*.nll;*.nl"),
                     new FileDialogFilter(UIStrings.NlFileFilter, "*.nl"),
                     new FileDialogFilter(UIStrings.JobFileFilter, "*.nljob"),
					 new FileDialogFilter(UIStrings.NllFileFilter, "*.nll"),
                     new FileDialogFilter(UIStrings.AllFilesFilter, "*.*")
                },
				"*.nl", null);

			return string.IsNullOrWhiteSpace(filePath);
		}

		/// <summary>
		/// Stops once the view model is closed, so a closing window does not rebind the emulator.
		/// </summary>
		private void UpdatePresentationContainer()
		{
			if (IsClosed)
				return;

			EmulatorViewModel.Screen = DisplayManager.ActiveScreen;

			OnPropertyChanged(nameof(GraphicalVisibility));
			OnPropertyChanged(nameof(EmulatorVisibility));
			OnPropertyChanged(nameof(LocaleCode));
			OnPropertyChanged(nameof(LocaleDescription));
		}

		/// <summary>
		/// Needs an active screen, which the registered can-execute checks provide. Screens with a
		/// presentation space are sent as a clone of their host screen data along with the applied
		/// screen IDs. Other screens are sent by ScreenID.
		/// </summary>
		private void OpenScreen(FormViewMode mode)
		{
			var activeScreen = DisplayManager.ActiveScreen;
			if (activeScreen.HasPs)
			{
				var screenIDs = activeScreen.HostScreen.AppliedScreenIDs.Cast<ScreenID>().ToArray();
				OnShowHostScreen(activeScreen.HostScreen.ScreenData.Clone(), screenIDs, mode);
			}
			else
			{
				OnShowScreen(activeScreen.ScreenID, mode);
			}
		}

		private void OnAidKeyPressed(Key aidKey)
		{
			// A missing active screen drops the AID key.
			DisplayManager.ActiveScreen?.SubmitEvent(aidKey);
		}

		protected virtual void OnShowScreen(ScreenID screenID, FormViewMode formViewMode)
		{
			ShowScreen?.Invoke(this, new ShowScreenEventArgs(screenID, formViewMode));
		}

		protected virtual void OnShowHostScreen(HostScreenData hostScreenData, ScreenID[] screenIDs, FormViewMode formViewMode)
		{
			ShowHostScreen?.Invoke(this, new ShowHostScreenEventArgs(hostScreenData, screenIDs, formViewMode));
		}

		protected virtual void OnControlLoaded()
		{
			// m_IsLoaded is set right after queuing, so a second load event before the idle
			// callback runs does not queue startup again.
			if (!m_IsLoaded)
			{
				//NOTE: Why is this delayed. The .net framework does this so the UI is settled before sending the events. Which allows the state text to appear
				Dispatcher.BeginInvoke(new Action(RunStartup), DispatcherPriority.ApplicationIdle);
				m_IsLoaded = true;
			}
		}

		private void ExecuteSizeChanged(SizeChangedEventArgs e)
		{
			// Despite the variable name, this is the active screen, and its OnResize event is
			// fired on each size change.
			var applicationObject = DisplayManager.ActiveScreen;
			if (applicationObject != null)
				applicationObject.TriggerEvent(nameof(applicationObject.OnResize), applicationObject.OnResize);
		}

		public virtual bool IsDebuggingEnabled
		{
			// Reads and writes go straight through to the runtime manager.
			get { return RuntimeEnvironment.RuntimeManager.IsDebuggingEnabled; }
			set { RuntimeEnvironment.RuntimeManager.IsDebuggingEnabled = value; }
		}

		public virtual bool StepIntoOnLoad { get; set; }

		public virtual string UserRunnable { get; set; }

		public virtual void RunStartup()
		{
			// Default for the first session: a command-line connection, then a file, then a URL,
			// tried in that order. The Run* methods skip empty values.
			RunStartup("Session1", DefaultStartupRunnable, new[]
			{
				new SessionStartup(SessionStartupType.Connection, CommandLineParameters.StartupConnection),
				new SessionStartup(SessionStartupType.File, CommandLineParameters.StartupFile),
				new SessionStartup(SessionStartupType.Connection, CommandLineParameters.StartupUrl), // Connect know how to pass the url to the browser
            });
		}

		public virtual void RunStartup(string sessionName, SessionOptions sessionOptions)
		{
			//Determine if the startup sessionOption is has the Runnable type. A runnable will
			//take precedence over other types of start-up
			var sessionOption = sessionOptions.StartupList.Where(option => option.Type == SessionStartupType.Runnable).Cast<SessionStartup?>().FirstOrDefault();
			var startup = sessionOption?.Value ?? DefaultStartupRunnable;
			RunStartup(sessionName, startup, sessionOptions.StartupList);
		}

		public virtual void RunStartup(string sessionName, string startupRunnable, IEnumerable<SessionStartup> startupList)
		{
			// Listening starts even when command-line validation below ends startup early.
			DisplayManager.StartListening(); // allow other sessions to send this one events

			// Only the first session reports command-line warnings and refuses to start on invalid
			// parameters.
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
				// A user runnable runs separately at the end only when it is set and differs,
				// ignoring case, from the startup runnable. Example: UserRunnable "startup" with
				// startupRunnable "Startup" gives false.
				var hasUserRunnable = !string.IsNullOrEmpty(UserRunnable) && string.Compare(startupRunnable, UserRunnable, StringComparison.OrdinalIgnoreCase) != 0;

				// If /STARTUPRUN= cmd line parm, and runnable does not start with ".", the runnable is explicit
				var explicitStartupFromCmdLine = RunStartupRunnable(CommandLineParameters.StartupRunnable, hasUserRunnable, true);
				// RunStartupRunnable returns true for any non-empty name, even one that is not
				// found. An unknown /STARTUPRUN name therefore still skips the startup list and
				// the default runnable.
				var startup = explicitStartupFromCmdLine;
				if (!explicitStartupFromCmdLine)
				{ 
					// The |= operator evaluates every entry, so several entries can all start.
					// Runnable entries are skipped here because the caller has already chosen the
					// runnable.
					foreach (var sessionOption in startupList)
					{
						switch (sessionOption.Type)
						{
							case SessionStartupType.Connection:
								// Connection values that pass IsNewlookUrl are opened as URL
								// connections. Others are looked up as named connections.
								startup |= Validate.IsNewlookUrl(sessionOption.Value) ? RunStartupUrl(sessionOption.Value) : RunStartupConnection(sessionOption.Value);
								break;

							case SessionStartupType.File:
								startup |= RunStartupFile(sessionOption.Value);
								break;

							case SessionStartupType.Form:
								startup |= RunStartupForm(sessionOption.Value);
								break;

							case SessionStartupType.Runnable:
								break;
						}
					}
				}

				if (!startup)
				{
					// Falls back to the startup runnable without an error popup if it does not
					// exist.
					startup = RunStartupRunnable(startupRunnable, hasUserRunnable, false);
				}

				// When nothing started, the connection selector opens if the preferences ask for
				// it.
				if (!startup && Settings.Preferences.ConnectionDialog)
					ExecuteConnect();

				// The user runnable steps into the debugger according to StepIntoOnLoad. In that
				// case the startup runnable did not step in, because of the !hasUserRunnable test.
				if (hasUserRunnable)
					Run(UserRunnable, StepIntoOnLoad);
			}
			catch (Exception e)
			{
				// Any exception during startup becomes a startup error popup instead of escaping
				// from the dispatcher callback.
				ShowPopupError(UIStrings.Startup, string.Format(UIStrings.StartupError, e.Message));
			}
		}

		/// <summary>
		/// Returns true for any non-empty name. A missing runnable shows an error only when
		/// showErrorWhenMissing is set. An empty name returns false so the caller can try other
		/// sources.
		/// </summary>
		private bool RunStartupRunnable(string startupRunnable, bool hasUserRunnable, bool showErrorWhenMissing = true)
		{

			if (!string.IsNullOrEmpty(startupRunnable))
			{
				var runnable = Solution.RunnableManager.Find(startupRunnable);
				if (runnable == null)
				{
					if (showErrorWhenMissing)
						ShowPopupError(UIStrings.Startup, string.Format(UIStrings.RunnableNotDefined, startupRunnable));
				}
				else
					Run(startupRunnable, !hasUserRunnable && StepIntoOnLoad);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns true for any non-empty name, connecting when the name is found and otherwise
		/// showing a not-defined error.
		/// </summary>
		private bool RunStartupConnection(string startupConnection)
		{
			if (string.IsNullOrEmpty(startupConnection))
				return false;
			var connection = Solution.ConnectionManager.Find(startupConnection);
			if (connection != null)
				ExecuteConnect(connection);
			else
				ShowPopupError(UIStrings.Startup, string.Format(UIStrings.ConnectionNotDefined, startupConnection));
			return true;
		}

		private bool RunStartupFile(string startupFile)
		{
			if (string.IsNullOrWhiteSpace(startupFile))
				return false;
			// Relative paths are resolved against the data path before the file is opened.
			var hostFileName = DataPathResolver.RelativeToAbsolute(startupFile);
			ExecuteOpenHostFile(hostFileName);
			return true;
		}

		private bool RunStartupUrl(string startupUrl)
		{
			if (string.IsNullOrWhiteSpace(startupUrl))
				return false;
			// Builds an ad hoc URL connection using the user's default locale.
			var connection = Connection.MakeUrlConnection(Locale.UserDefaultLCID, startupUrl);
			ExecuteConnect(connection);
			return true;
		}

		private bool RunStartupForm( string startupForm )
		{
			if ( string.IsNullOrWhiteSpace( startupForm ) )
				return false;

			// Opens the named form with an empty second argument.
			DisplayManager.OpenForm(startupForm, string.Empty);
			return true;
		}

		public virtual void Run(string runnableAndLabel, bool stepInto)
		{
			string name;
			string label;
			// Splits the input into a runnable name and an optional label. Only the name is looked
			// up, and the label is passed on to the runtime.
			Runtime.Runnable.SplitRunnableName(runnableAndLabel, out name, out label);

			var runnable = Solution.RunnableManager.Find(name);
			if (runnable == null)
			{
				ShowPopupError(UIStrings.RuntimeError, string.Format(UIStrings.RunnableNotDefined, name));
				return;
			}

			RuntimeEnvironment.Run(runnable, label, null, stepInto);
		}

		public virtual void ReloadSettings()
		{
			// Only INI-backed settings are reloaded, but every screen is rebuilt either way.
			if (Settings is IIniSettings iniSettings)
				iniSettings.Reload();

			DisplayManager.RenewAllScreens(false);
		}

		public bool IsClosed
		{
			get { return m_IsClosed; }
			protected set { SetProperty(ref m_IsClosed, value, nameof(IsClosed)); }
		}

		public event EventHandler<RuntimeClosedEventArgs> Closed;

		/// <summary>
		/// Returns true at once if already closed. Otherwise InnerClose decides. Only on success
		/// are Closed raised and resources released, so a refused close leaves everything running
		/// and returns false.
		/// </summary>
		public bool Close()
		{
			if (IsClosed)
				return true;

			if (IsClosed = InnerClose())
			{
				Closed?.Invoke(this, new RuntimeClosedEventArgs());
				ReleaseResources();
			}

			return IsClosed;
		}

		public void ForceClose()
		{
			// Skips InnerClose, so dependent windows are not asked. Closed is raised and resources
			// are released unconditionally.
			IsClosed = true;

			Closed?.Invoke(this, new RuntimeClosedEventArgs());
			ReleaseResources();
		}

		/// <summary>
		/// Forms are disposed before the runtime is terminated and the listeners are removed.
		/// </summary>
		private void ReleaseResources()
		{
			DisplayManagerViewModel.MasterForm?.Dispose();
			DisplayManagerViewModel.Form?.Dispose();

			ReleaseWindowResources();
		}

		protected virtual bool InnerClose()
		{
			// Only close the main runtime window if dependents are closed
			if (TransactionRecorderWindow?.CloseWindow() ?? true)
				return m_SelectConnectionViewModel?.Close() ?? true;
			return false;
		}

		private void ReleaseWindowResources()
		{
			// Terminates the runtime, unsubscribes repository sync, stops listening for other
			// sessions, disposes the save helper and saves the recent files. Then it detaches the
			// emulator's screen and removes the main toolbar from the shared list.
			RuntimeEnvironment.RuntimeManager.Terminate();

			Repository.SyncRecordUpdated -= OnRepositorySyncRecordUpdated;
			DisplayManager.StopListening();
			SaveScreenHelper?.Dispose();
			m_MRUFiles?.Save();

			EmulatorViewModel.Screen = null;
			ToolBarViewModel.AllToolBars.Remove(ToolBars.MainToolBar);
		}

		public event EventHandler<RunnableEventArgs> RunnableStarted
		{
			// Subscribers attach directly to the runtime manager's top-level events, so they stay
			// attached until removed.
			add { RuntimeEnvironment.RuntimeManager.TopLevelRuntimeStarted += value; }
			remove { RuntimeEnvironment.RuntimeManager.TopLevelRuntimeStarted -= value; }
		}

		public event EventHandler<RunnableEventArgs> RunnableFinished
		{
			add { RuntimeEnvironment.RuntimeManager.TopLevelRuntimeFinished += value; }
			remove { RuntimeEnvironment.RuntimeManager.TopLevelRuntimeFinished -= value; }
		}

		public event EventHandler<BreakEventArgs> EditSource;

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

		public bool CanExecuteCommand(ICommand command, object parameter, out bool handled)
		{
			// CanExecuteCommand and ExecuteCommand pass straight to CommandSink, which sets
			// handled.
			return CommandSink.CanExecuteCommand(command, parameter, out handled);
		}

		public void ExecuteCommand(ICommand command, object parameter, out bool handled)
		{
			CommandSink.ExecuteCommand(command, parameter, out handled);
		}

		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);
			// Fans out dependent notifications. HostStatus refreshes the status-bar images and
			// tooltips. IsOverType refreshes the mode text and tooltip, which the IsOverType
			// setter also raises directly.
			switch (propertyName)
			{
				case nameof(HostStatus):
					OnPropertyChanged(nameof(DisplayImage));
					OnPropertyChanged(nameof(DisplayToolTip));
					OnPropertyChanged(nameof(PrinterImage));
					OnPropertyChanged(nameof(PrinterToolTip));
					OnPropertyChanged(nameof(MailToolTip));
					OnPropertyChanged(nameof(ErrorToolTip));
					break;
				case nameof(IsOverType):
					OnPropertyChanged(nameof(OverTypeMode));
					OnPropertyChanged(nameof(OverTypeToolTip));
					break;
			}
		}
		#endregion
	}
}
