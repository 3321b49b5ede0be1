/*
 * Backs the runtime client window: it ties a display manager and its host session, the runtime
 * environment, the event queue and a keyboard buffer to bindable properties and routed commands.
 * Session and display-manager events are queued onto the runtime dispatcher, where handlers
 * refresh status-bar properties, the emulator view and a shared child overlay. Connecting goes
 * from the connection revealer's ConnectionChosen event through OnConnectionChosen to
 * Session.ConnectAsync, and certificate checks during that handshake fill Certificate for the
 * status image and dialogs. When the control loads, listening starts and RunStartup connects and
 * runs runnables named on the command line. CloseWindow marks the window closed, raises
 * WindowClosed and then saves the window position and detaches resources.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ixrinia.ApplicationContext;
using ixrinia.Communications;
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.License;
using ixrinia.Recognition;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.RuntimeClient.Console;
using ixrinia.RuntimeClient.Helpers;
using ixrinia.RuntimeClient.Inspector;
using ixrinia.RuntimeClient.Interfaces;
using ixrinia.RuntimeClient.ViewModels;
using ixrinia.RuntimeClient.Views;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.WpfControls;

namespace ixrinia.RuntimeClient
{
	public class RuntimeViewModel : ObservableObject, ICommandSink, IManagedRuntimeClient, IRuntimeClient, IRuntimeClientPosition, IPopupMessages
	{
		/// <summary>
		/// Runnable that RunStartup runs when the command line names none. It is also compared,
		/// ignoring case, with UserRunnable so that the same runnable is not started twice.
		/// </summary>
		private const string DefaultStartupRunnable = "Startup";

		public event EventHandler<ShowScreenEventArgs> ShowScreen;
		public event EventHandler<ShowHostScreenEventArgs> ShowHostScreen;

		/// <summary>
		/// Order matters here: Clipboard and the dispatcher must be available before
		/// UpdatePresentationContainer lazily builds the emulator view model. RegisterCommands runs
		/// before DisplayManagerViewModel exists, so its function-menu step finds no key bar.
		/// </summary>
		public RuntimeViewModel(ISolution solution, DisplayManager displayManager,
			IRuntimeEnvironment runtimeEnvironment, IEventQueue eventQueue, IClipboard clipboard, IKeyboardBuffer keyboardBuffer, CommandLineParameters commandLineParameters = null)
		{
			Solution = solution;
			// A missing parameter set becomes one parsed from an empty argument array, so later
			// reads never need a null check.
			CommandLineParameters = commandLineParameters ?? new CommandLineParameters(new string[0]);
			
			DisplayManager = displayManager;
			RuntimeEnvironment = runtimeEnvironment;
			EventQueue = eventQueue;
			Clipboard = clipboard;

			CommandSink = new CommandSink();

			DisplayManager.WaitForScreenInMilliseconds = 1000;
			// CanToggleView falls back to this global level when a host screen's own recognition
			// level is -1.
			DisplayManager.GlobalRecognitionLevel = CommandLineParameters.StartupRecognitionLevel;

			// Reads the same WindowPosition setting that ReleaseWindowResources writes back when
			// the window closes, so the window reopens where it was left.
			var runtimeSettings = new RuntimeSettings(Solution.UserSettings);

			// Restore the previous save window position, size.
			Rect? windowPosition = runtimeSettings.WindowPosition;
			// Null when nothing was saved, in which case Left, Top, Width and Height stay 0. The
			// casts truncate, so a saved left edge of 100.7 becomes 100.
			if (windowPosition != null)
			{
				Left = (int)windowPosition.Value.Left;
				Top = (int)windowPosition.Value.Top;
				Width = (int)windowPosition.Value.Width;
				Height = (int)windowPosition.Value.Height;
			}

			Menus = new RuntimeMenusViewModel();
			ToolBars = new RuntimeToolBarsViewModel();

			// Both handlers only queue popups through ShowPopupError, so errors never block the
			// caller with a modal dialog.
			RuntimeEnvironment.Error += OnRuntimeEnvironmentError;
			EventQueue.Error += OnEventQueueError;

			KeyboardBuffer = keyboardBuffer;
			// Every keystroke is offered to OnProcessKeystroke, which may claim it for a runnable
			// shortcut or for the Home Field and Reset keys.
			KeyboardBuffer.ProcessKeystroke += OnProcessKeystroke;

			// Builds the command table and the macro, function and keyboard menus. The function
			// menu stays unchanged here because DisplayManagerViewModel is still null;
			// OnDisplayManagerActiveScreenChanged fills it later.
			RegisterCommands();

			// HideFunctionKeyBar is read once here from the command-line flags and passed in as a
			// value.
			DisplayManagerViewModel = new DisplayManagerViewModel(DisplayManager, this, Solution.Settings, Dispatcher, RuntimeEnvironment.Globals, HideFunctionKeyBar);

			// Each handler is queued with BeginInvoke rather than called directly, so it runs
			// later on the dispatcher and may see state newer than the event that queued it.
			DisplayManager.BusyStateChanged += (sender, args) => Dispatcher.BeginInvoke((Action<object, BusyStateChangedEventArgs>)OnDisplayManagerBusyStateChanged, sender, args);
			DisplayManager.Session.SessionStatusChanged += statusIndicators => Dispatcher.BeginInvoke((Action<StatusIndicators>)OnSessionStatusChanged, statusIndicators);
			DisplayManager.Session.Connecting += connection => Dispatcher.BeginInvoke((Action<Connection>)OnSessionConnecting, connection);
			DisplayManager.Session.Connected += connection => Dispatcher.BeginInvoke((Action<Connection>)OnSessionConnected, connection);
			DisplayManager.Session.ConnectFailed += exception => Dispatcher.BeginInvoke((Action<Exception>)OnSessionConnectFailed, exception);
			DisplayManager.Session.Disconnected += exception => Dispatcher.BeginInvoke((Action<Exception>)OnSessionDisconnected, exception);
			// Attached without marshalling because the handler must return an accept or reject
			// answer; OnVerifyCertificate uses a synchronous Dispatcher.Invoke for its dialog
			// instead.
			DisplayManager.Session.VerifyCertificate += OnVerifyCertificate;
			DisplayManager.ActiveScreenChanged += (sender, screenEventArgs) => Dispatcher.BeginInvoke((Action<object, ScreenEventArgs>)OnDisplayManagerActiveScreenChanged, sender, screenEventArgs);
			DisplayManager.CalculatePropertyError += (sender, args) => Dispatcher.BeginInvoke((Action<object, CalculatePropertyErrorEventArgs>)OnDisplayManagerCalculatePropertyError, sender, args);

			// Detached again in ReleaseWindowResources when the window closes.
			Repository.SyncRecordUpdated += OnRepositorySyncRecordUpdated;

			// Attached without dispatcher marshalling, unlike the session events above.
			DisplayManager.Session.BatchEndReached += OnBatchFileEndReached;
			
			// Points the emulator at the current active screen, which may be null, and refreshes
			// the visibility and locale bindings.
			UpdatePresentationContainer();

			// Assigned eagerly, so the lazy fallback in the ConsoleWindow getter only matters if
			// the property is later set to null.
			ConsoleWindow = new ConsoleWindowViewModel(RuntimeEnvironment);
			// MessageBoxService is read from ApplicationObject at this moment; the helper gets
			// whatever service is set then.
			SaveScreenHelper = new SaveScreenHelper(DisplayManager, MessageBoxService) { AutoSaveScreen = CommandLineParameters.AutoSaveScreens };
		}

		/// <summary>
		/// Bound directly by views instead of being routed through CommandSink; RegisterCommands
		/// assigns them.
		/// </summary>
		public DelegateCommand OpenConsoleCommand { get; private set; }
		public DelegateCommand IssueResetCommand { get; private set; }
		public DelegateCommand IssueHomeFieldCommand { get; private set; }

		protected ISolution Solution { get; }
		protected CommandLineParameters CommandLineParameters { get; }

		/// <summary>
		/// Computed on each access, so they follow whatever the solution currently holds.
		/// </summary>
		protected ISettings Settings => Solution.Settings;

		protected IRepository Repository => Solution.Repository;

		protected IRuntimeEnvironment RuntimeEnvironment { get; }
		protected IEventQueue EventQueue { get; }
		/// <summary>
		/// The runtime environment's dispatcher, used for every UI marshalling step in this class.
		/// </summary>
		protected IDispatcher Dispatcher => RuntimeEnvironment.Dispatcher;
		protected IClipboard Clipboard { get; }

		protected ISaveScreenHelper SaveScreenHelper { get; }

		/// <summary>
		/// Replaced on each TLS certificate check and cleared when a new connection is chosen;
		/// DisplayImage, OnSessionConnected and the display properties dialog read it.
		/// </summary>
		private CertificateViewModel Certificate { get; set; }

		/// <summary>
		/// Stored on DisplayManager; setting it raises no PropertyChanged here, so callers such as
		/// ExecuteToggleView raise the visibility notifications themselves.
		/// </summary>
		public DisplayMode DisplayMode
		{
			get { return DisplayManager.DisplayMode; }
			set { DisplayManager.DisplayMode = value; }
		}

		public IRuntimeMenusViewModel Menus { get; }

		public IRuntimeToolbarsViewModel ToolBars { get; }

		public void ExecuteOpenHostFile()
		{
			// ShowFileOpenDialog returns true when the user cancelled or left the path blank, so
			// true means stop here.
			if (ShowFileOpenDialog("Select a host file", out var fileName))
			{
				return;
			}

			this.ExecuteOpenHostFile(fileName);
		}

		/// <summary>
		/// A file can only be opened when there is no remote connection. ExecuteDisconnect may ask
		/// for confirmation, and if the user declines, the session stays connected and the open is
		/// abandoned.
		/// </summary>
		private void ExecuteOpenHostFile(string hostFileName)
		{
			if (DisplayManager.Session.IsConnectedRemotely)
			{
				ExecuteDisconnect();
				if (DisplayManager.Session.IsConnectedRemotely)
				{
					return;
				}
			}

			// On success the file joins the recent list; on failure it is removed, so a broken
			// entry does not stay in the Recent Files menu. The list is saved after each change.
			using (new WaitCursor())
			{
				try
				{
					DisplayManager.Session.Open(hostFileName);
					MRUFiles.Add(hostFileName, false);
					MRUFiles.Save();
				}
				catch (Exception ex)
				{
					// Invalid host file
					string message = ex.Message;
					// An exception with an empty message still gets readable text in the message
					// box.
					if (string.IsNullOrEmpty(message))
					{
						message = "Invalid host file";
					}

					MessageBoxService.Show(message, RuntimeTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
					MRUFiles.Remove(hostFileName);
					MRUFiles.Save();
				}
			}
		}

		/// <summary>
		/// Shows only the batch file's name, so jobs\run.nll appears as run.nll, as an information
		/// popup that joins any popup already shown.
		/// </summary>
		private void OnBatchFileEndReached()
		{
			string title = UIStrings.BatchFile;
			string message = string.Format(UIStrings.EndOfBatchFile, Path.GetFileName(DisplayManager.Session.BatchFile));
			ShowPopupMessage(title, message);
		}

		/// <summary>
		/// Needs both a session and an active screen.
		/// </summary>
		public bool CanCloseHostFile => DisplayManager.Session != null && DisplayManager.ActiveScreen != null;

		public void ExecuteCloseHostFile()
		{
			DisplayManager.Session.Close();
		}

		/// <summary>
		/// While the connection revealer is open, Save stores the connection being edited;
		/// otherwise it needs an active screen whose host screen has a presentation space.
		/// </summary>
		public bool CanSave => SelectConnectionViewModel.IsOpen ? SelectConnectionViewModel.CanSave : (DisplayManager.ActiveScreen != null && DisplayManager.ActiveScreen.HostScreen.HasPS);

		public void ExecuteSave()
		{
			if (SelectConnectionViewModel.IsOpen)
			{
				SelectConnectionViewModel.Save();
				return;
			}

			var saveScreensDialogViewModel = new SaveScreensDialogViewModel(SaveScreenHelper, FileDialogService);
			// The dialog collects the target file name; only an explicit false result cancels the
			// save.
			if (ModalDialogService.ShowDialog(saveScreensDialogViewModel) == false) return;

			SaveScreenHelper.Save(DisplayManager.ActiveScreen, saveScreensDialogViewModel.FileName);
		}

		public void ExecuteConnect()
		{
			// Only reveals the connection list; the connect itself happens in OnConnectionChosen
			// when the revealer raises ConnectionChosen.
			SelectConnectionViewModel.IsOpen = true;
		}

		public bool CanDisconnect => DisplayManager.Session.IsConnected;

		public void ExecuteDisconnect()
		{
			// Asks only when the preference is set and a connection exists. A cancel returns with
			// the session still connected, which ExecuteOpenHostFile and OnConnectionChosen detect
			// through IsConnectedRemotely.
			if (Settings.Preferences.ConfirmDisconnect)
			{
				Connection connection = this.DisplayManager.Session.Connection;
				if (connection != null)
				{
					string confirmDisconnectFormat = UIStrings.ConfirmDisconnect;
					string message = string.Format(confirmDisconnectFormat, connection.Name);

					var confirmationViewModel = new ConfirmationDialogViewModel(RuntimeTitle, message, UIStrings.Disconnect, UIStrings.Cancel, true, null);
					if (ModalDialogService.ShowDialog(confirmationViewModel) == false)
					{
						return;
					}
				}
			}

			using (new WaitCursor())
			{
				this.DisplayManager.Session.Disconnect();
				// Disconnecting can change the active screen, so the emulator and visibility
				// bindings are refreshed here.
				UpdatePresentationContainer();
			}
		}

		public void DoLoadInDesigner()
		{
			OpenScreen(FormViewMode.DesignerView);
		}

		public void DoLoadInIdentify()
		{
			OpenScreen(FormViewMode.IdentifyView);
		}

		/// <summary>
		/// Refuses a toggle when there is no screen, for added or generated screens, and for the
		/// DisplaySize and HostRecord recognition levels. When the host screen's level is -1, the
		/// global level is checked against the same two values instead.
		/// </summary>
		public bool CanToggleView()
		{
			Screen screen = DisplayManager.ActiveScreen;

			if (screen == null)
			{
				return false;
			}

			if (screen.Added || screen.IsGeneratedForm)
			{
				return false;
			}

			if (screen.HostScreen.RecogLevel == RecognitionLevel.DisplaySize ||
			    screen.HostScreen.RecogLevel == RecognitionLevel.HostRecord)
			{
				return false;
			}

			if ((int)screen.HostScreen.RecogLevel == -1)
			{
				if (DisplayManager.GlobalRecognitionLevel == RecognitionLevel.DisplaySize ||
				    DisplayManager.GlobalRecognitionLevel == RecognitionLevel.HostRecord)
				{
					return false;
				}
			}

			return true;
		}

		public void ExecuteToggleView()
		{
			// The visibility getters derive from DisplayMode, which raises no notification of its
			// own, so both are raised here.
			DisplayMode = (DisplayMode == DisplayMode.Graphical) ? DisplayMode.Emulator : DisplayMode.Graphical;
			OnPropertyChanged("GraphicalVisibility");
			OnPropertyChanged("EmulatorVisibility");
		}

		public bool CanDefaultViewSize()
		{
			return true;
		}

		public void ExecuteDefaultViewSize()
		{
			// Setting Size.Empty first makes the second assignment a real change, so the view is
			// notified and resizes to 636 by 357 even if ClientSize already held that value.
			ClientSize = Size.Empty;
			ClientSize = new Size(636, 357);
		}

		public bool CanShowDisplayProperties()
		{
			return DisplayManager.ActiveScreen != null;
		}

		public void ExecuteShowDisplayProperties()
		{
			// Works as a toggle: a second request closes the open dialog, and its Closed handler
			// clears ChildView.
			if (ChildView is DisplayPropertiesViewModel displayPropertiesViewModel)
			{
				displayPropertiesViewModel.IsOpen = false;
				return;
			}

			// ChildView is the single overlay slot, also used by the connect progress view, so
			// opening properties replaces whatever was shown there.
			ChildView = displayPropertiesViewModel = new DisplayPropertiesViewModel(Repository, DisplayManager, Certificate);
			displayPropertiesViewModel.Closed += (sender, e) =>
			{
				ChildView = null;
			};
			displayPropertiesViewModel.IsOpen = true;
		}

		public bool CanShowPrinterProperties()
		{
			return false;
		}

		public void ExecuteShowPrinterProperties()
		{
		}

		public bool CanShowMailStatus()
		{
			return DisplayManager.Session.HasMsgWaiting;
		}

		public void ExecuteShowMailStatus()
		{
		}

		public bool CanShowErrorStatus()
		{
			return DisplayManager.Session.IsLocked;
		}

		public void ExecuteShowErrorStatus()
		{
			Screen screen = DisplayManager.ActiveScreen;

			// Cursor offset inside the last row, where the operator information area sits. For a
			// 24 by 80 screen this is 23 * 80 + 1 = 1841. The cursor is placed there before
			// ErrReset is sent.
			int oiaIndex = (screen.PsRows - 1) * screen.PsCols + 1;
			DisplayManager.Session.Cursor = oiaIndex;
			DisplayManager.SendKey(VirtualKey.ErrReset);
		}
		
		public bool CanDoMessageHelp()
		{
			return false;
		}

		public void ExecuteMessageHelp()
		{
		}

		public bool CanDoPreviousMessage()
		{
			return false;
		}

		public void ExecutePreviousMessage()
		{
		}

		public bool CanDoNextMessage()
		{
			return false;
		}

		public void ExecuteNextMessage()
		{
		}

		public bool CanDoTestRecorder()
		{
			return false;
		}

		public void ExecuteTestRecorder()
		{
		}

		public bool CanDoTestPlayer()
		{
			return false;
		}

		public void ExecuteTestPlayer()
		{
		}

		public bool CanDoInspector => true;

		public void ExecuteInspector()
		{
			// InspectorWindow is created on first access and then reused, so repeated commands
			// show the same inspector.
			this.ModelessDialogService.Show(this.InspectorWindow);
		}

		public void ExecuteOpenConsole()
		{
			this.ModelessDialogService.Show(this.ConsoleWindow);
		}

		public void ExecuteStartMacro()
		{
			// The dialog returns a runnable name with an optional label, which Run splits apart.
			var startMacroDialogViewModel = new StartMacroDialogViewModel(Solution.RunnableManager);
			if (ModalDialogService.ShowDialog(startMacroDialogViewModel) == false) return;

			Run(startMacroDialogViewModel.RunnableAndLabel, false);
		}

		/// <summary>
		/// Also gates shortcut runnables in OnProcessKeystroke, so no runnable starts while the
		/// client is busy.
		/// </summary>
		public bool CanRunRunnable => !DisplayManager.Session.IsClientBusy;

		public void ExecuteRunRunnable(object param)
		{
			Run((string)param, false);
		}

		public bool CanFunctionKey => CanProcessKeyboardKeys;

		public void ExecuteFunctionKey(object param)
		{
			// The parameter is unboxed, so anything other than a FunctionKey throws; the function
			// menu supplies each key model's OutputKey.
			FunctionKey functionKey = (FunctionKey) param;
			KeyboardBuffer.Add(functionKey);
		}

		/// <summary>
		/// Keyboard commands need a connection and an idle client; their keys are queued in
		/// KeyboardBuffer rather than sent at once.
		/// </summary>
		public bool CanProcessKeyboardKeys => DisplayManager.Session.IsConnected && !DisplayManager.Session.IsClientBusy;

		public void ExecuteKeyboardKeys(string keys)
		{
			KeyboardBuffer.Add(keys);
		}

		private void SendResetKey()
		{
			// Sends Reset only while the display view model is disabled, which
			// OnDisplayManagerBusyStateChanged sets while the host is busy; otherwise the key is
			// ignored.
			if (DisplayManagerViewModel != null && !DisplayManagerViewModel.IsEnabled)
			{
				DisplayManager.SendKey(VirtualKey.Reset);
			}
		}

		private void SendHomeFieldKey()
		{
			// If the cursor already sits at the home position, the host Home Field key is sent.
			// Otherwise focus moves locally to the field at that offset without contacting the
			// host, and nothing happens when no field covers it.
			Screen screen = DisplayManager.ActiveScreen;
			if (screen == null || screen.Added)
			{
				return;
			}

			int targetPosition = screen.HostScreen.HomeCursorPosition;

			// Update position in case a control other than the currently active control 
			// was modified.
			screen.ActiveControl?.UpdateHostCursorPosition();

			if (screen.HostScreen.CursorPosition == targetPosition)
			{
				DisplayManager.SendKey(VirtualKey.HomeField);
				return;
			}

			Field field = screen.FindFieldByOffset(targetPosition);
			if (field != null)
			{
				screen.SetActiveControl(field);
			}
		}

		private void ExecuteShowProductHelp()
		{
			// Each help command builds a page address and hands it to OpenInBrowser.
			string version = "v10";

			OpenInBrowser("www.product-help.example/Help/" + version);
		}

		private void ExecuteShowWhatsNewHelp()
		{
			string version = "v10";

			OpenInBrowser("www.product-help.example/Help/" + version + "/#What_s_new_in_this_release.htm");
		}

		private void ExecuteShowGettingStartedHelp()
		{
			string version = "v10";

			OpenInBrowser("www.product-help.example/Help/" + version + @"/#Using_newlook/Using_newlook.htm");
		}

		private void OpenInBrowser(string url)
		{
			// A browser launch failure becomes an error popup titled with the address that failed.
			InternetBrowserHelper.OpenInBrowser(url, message =>
			{
				ShowPopupError(url, message);
			});
		}

		private void ExecuteShowSupport()
		{
			// Shown modally and owned by the main window, so it blocks input to that window until
			// closed.
			SupportDialog supportDialog = new SupportDialog { Owner = Application.Current.MainWindow };
			supportDialog.ShowDialog();
		}

		private void ExecuteHelpAbout()
		{
			HelpAboutDialog aboutDialog = new HelpAboutDialog();
			// The dialog binds to version details taken from the current license.
			aboutDialog.DataContext = new VersionInformation(LicenseSingleton.License);
			aboutDialog.Owner = Application.Current.MainWindow;
			aboutDialog.ShowDialog();
		}

		private ErrorAction OnRuntimeEnvironmentError(RuntimeContext runtimeContext, RuntimeError runtimeError)
		{
			StringBuilder message = new StringBuilder();

			if (!string.IsNullOrEmpty(runtimeError.RunnableName))
			{
				message.Append(runtimeError.RunnableName);
				if (runtimeError.LineNumber >= 0)
				{
					message.Append($" ({UIStrings.Line} {runtimeError.LineNumber + 1})");
				}

				message.Append(": ");
			}

			string title = runtimeError.Source;
			// A runtime error with no source gets the generic runtime error title.
			if (string.IsNullOrEmpty(title))
			{
				title = UIStrings.RuntimeError;
			}

			message.Append(runtimeError.Description);
			ShowPopupError(title, message.ToString());

			return ErrorAction.Continue;
		}

		private void OnEventQueueError(EventQueueItemException error)
		{
			ShowPopupError(UIStrings.EventError, error.Message);
		}

		/// <summary>
		/// Returns true when the keystroke is consumed. Runnable shortcuts are checked first, only
		/// when CanRunRunnable holds, and the first runnable whose ShortCutKey matches wins. Then
		/// the Home Field and Reset key names are handled; anything else returns false.
		/// </summary>
		private bool OnProcessKeystroke(string keystroke)
		{
			if (CanRunRunnable)
			{
				foreach (IRunnable runnable in Solution.RunnableManager.Runnables)
				{
					if (runnable.ShortCutKey != keystroke)
					{
						continue;
					}

					this.ExecuteRunRunnable(runnable.Name);
					return true;
				}
			}

			switch (keystroke)
			{
				case "Home Field":
					this.SendHomeFieldKey();
					return true;

				case "Reset":
					this.SendResetKey();
					return true;
			}

			return false;
		}

		/// <summary>
		/// Null means the revealer closed without a choice. The current session is disconnected
		/// first, possibly with a confirmation; if it stays connected the new connection is
		/// dropped. A failed connect attempt replaces any queued popups with one connection-error
		/// popup.
		/// </summary>
		private void OnConnectionChosen(Connection connection)
		{
			if (connection == null)
			{
				return;
			}

			this.ExecuteDisconnect();
			if (this.DisplayManager.Session.IsConnectedRemotely)
			{
				return;
			}

			// A certificate from an earlier session must not describe the new one.
			this.Certificate = null;
			try
			{
				this.Dispatcher.Run(() => this.DisplayManager.Session.ConnectAsync(connection), CancellationToken.None);
			}
			catch (Exception ex)
			{
				this.MessagePopup = new MessagePopupViewModel("Connection Error",
					"Unable to connect to '" + connection.Name + "'.\n" + ex.Message,
					"pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/General/ConnectError.png");
			}
		}

		private void OnDisplayManagerBusyStateChanged(object sender, BusyStateChangedEventArgs args)
		{
			// The keyboard buffer mirrors the host's busy state. Disabling DisplayManagerViewModel
			// while busy is also what lets SendResetKey act.
			KeyboardBuffer.IsBusy = args.Busy;

			if (DebugSingleton.DebugKeyboard)
			{
				Debug.WriteLine(args.Busy ? "DisplayManager: Host busy" : "DisplayManager: Host not busy");
			}

			this.DisplayManagerViewModel.IsEnabled = !args.Busy;
			OnPropertyChanged("Message");
			OnPropertyChanged("MessageColor");
			OnPropertyChanged("DisplayImage");
			OnPropertyChanged("DisplayToolTip");
			OnPropertyChanged("PrinterImage");
			OnPropertyChanged("PrinterToolTip");
			OnPropertyChanged("MailToolTip");
			OnPropertyChanged("ErrorToolTip");
			EmulatorViewModel.UpdateOIA();
		}

		private void OnSessionStatusChanged(StatusIndicators statusIndicators)
		{
			OnPropertyChanged("Message");
			OnPropertyChanged("MessageColor");
			OnPropertyChanged("DisplayImage");
			OnPropertyChanged("DisplayToolTip");
			OnPropertyChanged("PrinterImage");
			OnPropertyChanged("PrinterToolTip");
			OnPropertyChanged("MailToolTip");
			OnPropertyChanged("ErrorToolTip");

			EmulatorViewModel.UpdateOIA();
		}

		private void OnSessionConnecting(Connection connection)
		{
			// The progress view takes the shared overlay slot and clears it itself when its
			// Completed event fires.
			ConnectProgressViewModel progress = new ConnectProgressViewModel(connection);
			progress.Completed += () => { ChildView = null; };
			ChildView = progress;
		}

		private void OnSessionConnected(Connection connection)
		{
			// The progress view is updated only if it is still the current overlay. It is marked
			// secure only when a certificate checked during this connect was valid, because
			// OnConnectionChosen cleared any earlier one.
			ConnectProgressViewModel progress = ChildView as ConnectProgressViewModel;
			if (progress != null)
			{
				progress.IsSecure = Certificate?.IsValid ?? false;
				progress.IsConnected = true;
			}
		}

		private void OnSessionConnectFailed(Exception exception)
		{
			ConnectProgressViewModel progress = ChildView as ConnectProgressViewModel;
			if (progress != null)
			{
				progress.IsConnected = false;
			}
		}

		private void OnSessionDisconnected(Exception excepiton)
		{
			OnPropertyChanged("Message");
			OnPropertyChanged("DisplayImage");
			OnPropertyChanged("DisplayToolTip");
			OnPropertyChanged("PrinterImage");
			OnPropertyChanged("PrinterToolTip");
			OnPropertyChanged("MailToolTip");
			OnPropertyChanged("ErrorToolTip");
			
			// Besides refreshing status-bar bindings, the emulator is put into its disconnected
			// state before its status line is redrawn.
			EmulatorViewModel.ConnectionState = EmulatorViewModel.ConnectionStates.Disconnected;
			EmulatorViewModel.UpdateOIA();
		}

		/// <summary>
		/// The certificate is stored on every check, whatever the outcome. With no policy errors it
		/// is accepted; otherwise the connection's Verify setting may accept or reject everything.
		/// </summary>
		private bool OnVerifyCertificate(Connection connection, X509Certificate certificate, X509Chain chain,
			SslPolicyErrors sslPolicyErrors)
		{
			Certificate = new CertificateViewModel(certificate, chain, sslPolicyErrors);
			if (sslPolicyErrors == SslPolicyErrors.None)
			{
				return true;
			}

			switch (connection.Verify)
			{
				case ConnectionVerifyTypes.AcceptAll:
					return true;

				case ConnectionVerifyTypes.RejectAll:
					return false;
			}

			// Ignore the certificate issue, but prompt user to accept/reject the connection.
			bool certificateAccepted = true;

			var securityAlertViewModel = new SecurityAlertDialogViewModel(Certificate, MessageBoxService);
			Dispatcher.Invoke(new Action(() =>
			{
				if (ModalDialogService.ShowDialog(securityAlertViewModel) == false)
					certificateAccepted = false;
			}), null);
			return certificateAccepted;
		}

		private void OnDisplayManagerActiveScreenChanged(object sender, ScreenEventArgs screenEventArgs)
		{
			// Graphical mode is used when the display manager can render the new screen
			// graphically. The function menu is then rebuilt from that screen's function key bar.
			DisplayMode = DisplayManager.IsGraphicalScreen(DisplayManager.ActiveScreen) ? DisplayMode.Graphical : DisplayMode.Emulator;

			SetupFunctionMenu();
			UpdatePresentationContainer();
			OnPropertyChanged("RuntimeTitle");
			OnPropertyChanged("Message");

			IScreen screen = screenEventArgs.Screen;
			// Null when the event carries no screen. A weak handler forwards the screen's Message
			// changes, and the second lambda lets the wrapper detach it once the target is gone.
			INotifyPropertyChanged notifyPropertyChanged = screen;
			if (notifyPropertyChanged != null)
			{
				notifyPropertyChanged.PropertyChanged += WeakEventHandler.Wrap<PropertyChangedEventHandler>(OnDisplayManagerActiveScreenPropertyChanged, 
					(eventHandler) => notifyPropertyChanged.PropertyChanged -= eventHandler);
			}
		}

		private void OnDisplayManagerActiveScreenPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Handle the onscreen messages
			switch (e.PropertyName)
			{
				case "Message":
					OnPropertyChanged(e.PropertyName);
					break;
			}
		}

		private void OnDisplayManagerCalculatePropertyError(object sender, CalculatePropertyErrorEventArgs eventArgs)
		{
			ShowPopupError("Expression error", eventArgs.Exception.Message);
		}

		private void OnRepositorySyncRecordUpdated(object sender, EventArgs e)
		{
			// After a repository sync every screen is renewed, and the bindings that depend on the
			// active screen are refreshed.
			DisplayManager.RenewAllScreens(false);
			OnPropertyChanged("RuntimeTitle");
			OnPropertyChanged("Message");
			OnPropertyChanged("LocaleCode");
			OnPropertyChanged("LocaleDescription");
		}

		private bool m_Activated;

		public bool IsOverType { get; set; }

		public bool Activated
		{
			get { return this.m_Activated; }

			set
			{
				// The screen's OnActivate or OnDeactivate event fires each time the setter runs,
				// even when the value is unchanged, and only when there is an active screen.
				this.SetProperty(ref this.m_Activated, value);
				Screen screen = this.DisplayManager.ActiveScreen;
				if (screen != null)
				{
					if (value)
					{
						screen.TriggerEvent("OnActivate", screen.OnActivate);
						return;
					}

					screen.TriggerEvent("OnDeactivate", screen.OnDeactivate);
				}
			}
		}

		public void ActivateWindow()
		{
			this.Activated = true;
		}

		public Size ClientSize
		{
			get { return m_ClientSize; }
			
			set { SetProperty(ref m_ClientSize, value); }
		}

		public ConsoleWindowViewModel ConsoleWindow
		{
			// Created on demand if it has been cleared.
			get { return m_ConsoleViewModel ?? (m_ConsoleViewModel = new ConsoleWindowViewModel(RuntimeEnvironment)); }
			set { SetProperty(ref m_ConsoleViewModel, value); }
		}

		public ImageSource DisplayImage
		{
			// Picks an icon: disconnected; a secure session with a valid certificate; a secure
			// session without one, shown as insecure; or a plain connection, each with a busy
			// variant. For example, a busy secure session with an invalid certificate uses the
			// insecure busy image.
			get
			{
				string imageKey = "lookStatusBarDisplayDisconnectedImage";
				if (DisplayManager.Session.IsConnected)
				{
					bool busy = DisplayManager.IsBusy;
					if (DisplayManager.Session.IsSecure)
					{
						if (Certificate != null && Certificate.IsValid)
						{
							imageKey = busy ? "lookStatusBarDisplaySecureBusyImage" : "lookStatusBarDisplaySecureImage";
						}
						else
						{
							imageKey = busy ? "lookStatusBarDisplayInsecureBusyImage" : "lookStatusBarDisplayInsecureImage";
						}
					}
					else
					{
						imageKey = busy ? "lookStatusBarDisplayBusyImage" : "lookStatusBarDisplayImage";
					}
				}

				return ResourceHelper.LoadImage(imageKey, "lookDefaultImage");
			}
		}

		public string DisplayToolTip
		{
			get { return DisplayManager.Session.IsConnected ? UIStrings.DisplayPropertiesToolTip : UIStrings.DisplayNotConnected; }
		}

		public Visibility EmulatorVisibility
		{
			get { return DisplayMode == DisplayMode.Emulator ? Visibility.Visible : Visibility.Collapsed; }
		}

		public string ErrorToolTip
		{
			get { return DisplayManager.Session.IsLocked ? UIStrings.ClickHereForErrors : UIStrings.NoErrors; }
		}

		public Visibility GraphicalVisibility
		{
			get { return (DisplayMode == DisplayMode.Graphical) ? Visibility.Visible : Visibility.Collapsed; }
		}

		public int Height
		{
			get { return m_Height; }
			set { SetProperty(ref m_Height, value); }
		}

		public InspectorWindowViewModel InspectorWindow
		{
			get
			{
				return m_InspectorWindow ?? (m_InspectorWindow = new InspectorWindowViewModel(RuntimeEnvironment, DisplayManager, new WindowsClipboard(), Solution.UserSettings));
			}

			set { SetProperty(ref m_InspectorWindow, value); }
		}

		/// <summary>
		/// Visibility comes only from whether a popup exists; the view can set false to dismiss it,
		/// while setting true is ignored.
		/// </summary>
		public bool IsModalPopupVisible
		{
			get { return MessagePopup != null; }
			set
			{
				if (value) return; 
				MessagePopup = null;
			}
		}

		private bool IsRecentFilesEnabled => MRUFiles.Count != 0;

		public int Left
		{
			get { return m_Left; }
			set { SetProperty(ref m_Left, value); }
		}

		public Visibility ThrobberVisibility
		{
			get
			{
				return m_ThrobberVisibility;
			}
			set
			{
				SetProperty(ref m_ThrobberVisibility, value);
			}
		}

		private Visibility m_ThrobberVisibility = Visibility.Collapsed;

		public string MailToolTip
		{
			get { return DisplayManager.Session.HasMsgWaiting ? UIStrings.ClickHereForMail : UIStrings.NoMail; }
		}

		public MessagePopupViewModel MessagePopup
		{
			get { return m_MessagePopupViewModel; }

			// Also notifies IsModalPopupVisible, which derives from this value.
			set { SetProperty(ref m_MessagePopupViewModel, value, "MessagePopup", "IsModalPopupVisible"); }
		}

		/// <summary>
		/// IsOverType raises no notification itself; the OnPropertyChanged override refreshes this
		/// text and its tooltip when "IsOverType" is raised.
		/// </summary>
		public string OverTypeMode => this.IsOverType ? "OVR" : "INS";

		public string OverTypeToolTip => this.IsOverType ? UIStrings.OvertypeIsOn : UIStrings.OvertypeIsOff;

		public ImageSource PrinterImage
		{
			get { return ResourceHelper.LoadImage("lookStatusBarPrinterDisconnectedImage", "lookDefaultImage"); }
		}

		public string PrinterToolTip
		{
			get { return UIStrings.PrinterNotConnected; }
		}

		/// <summary>
		/// Created on first use, and its ConnectionChosen event is hooked then, so every later
		/// access shares one revealer and one subscription.
		/// </summary>
		public SelectConnectionRevealerViewModel SelectConnectionViewModel
		{
			get
			{
				if (m_SelectConnectionViewModel != null)
				{
					return m_SelectConnectionViewModel;
				}

				m_SelectConnectionViewModel = new SelectConnectionRevealerViewModel(Solution.ConnectionManager);
				m_SelectConnectionViewModel.ConnectionChosen += OnConnectionChosen;
				return m_SelectConnectionViewModel;
			}
		}

		/// <summary>
		/// The menu bar hides for the HideMenu, HideMenuFullScreen or HideAll flag; the tool bar
		/// below has no full-screen flag.
		/// </summary>
		public Visibility MenuBarVisibility => this.CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideMenu) || this.CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideMenuFullScreen) || this.CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideAll) ? Visibility.Collapsed : Visibility.Visible;

		public Visibility ToolBarVisibility => this.CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideTool) || this.CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideAll) ? Visibility.Collapsed : Visibility.Visible;

		public Visibility StatusBarVisibility => this.CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideStatus) || this.CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideStatusFullScreen) || this.CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideAll) ? Visibility.Collapsed : Visibility.Visible;

		/// <summary>
		/// Read once by the constructor and handed to DisplayManagerViewModel.
		/// </summary>
		public bool HideFunctionKeyBar => this.CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideFunctionKeys) || this.CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideFunctionKeysFullScreen) || this.CommandLineParameters.HideMenusAndToolBars.HasFlag(HideToolbars.HideAll);

		public int Top
		{
			get { return m_Top; }
			set { SetProperty(ref m_Top, value); }
		}

		public virtual Visibility IsRecordingVisibility => Visibility.Collapsed;

		/// <summary>
		/// Single overlay slot shared by the connect progress and display properties views; setting
		/// it replaces the current overlay.
		/// </summary>
		public ViewModelBase ChildView
		{
			get { return m_ChildView; }
			set { SetProperty(ref m_ChildView, value); }
		}

		public int Width
		{
			get { return m_Width; }
			set { SetProperty(ref m_Width, value); }
		}

		public WindowState WindowState
		{
			get { return m_WindowState; }
			set { SetProperty(ref m_WindowState, value); }
		}

		private int m_Left;
		private int m_Top;
		private int m_Width;
		private int m_Height;

		private MRUFileList m_MRUFiles;

		private EmulatorViewModel m_EmulatorViewModel;

		private Size m_ClientSize;
		private ConsoleWindowViewModel m_ConsoleViewModel;
		private InspectorWindowViewModel m_InspectorWindow;
		private MessagePopupViewModel m_MessagePopupViewModel;
		private SelectConnectionRevealerViewModel m_SelectConnectionViewModel;
		private ViewModelBase m_ChildView;
		private WindowState m_WindowState;

		public DelegateCommand<SizeChangedEventArgs> SizeChangedCommand { get; private set; }
		public DelegateCommand RuntimeControlLoaded { get; private set; }

		public CommandSink CommandSink { get; }

		public bool CanExecuteCommand(ICommand command, object parameter, out bool handled)
		{
			// Both methods pass straight to CommandSink, which holds the registrations made in
			// RegisterCommands.
			return CommandSink.CanExecuteCommand(command, parameter, out handled);
		}

		public void ExecuteCommand(ICommand command, object parameter, out bool handled)
		{
			CommandSink.ExecuteCommand(command, parameter, out handled);
		}

		/// <summary>
		/// Fans derived names out: "HostStatus" refreshes the status-bar images and tooltips, and
		/// "IsOverType" refreshes the mode text and tooltip. It calls base directly so these extra
		/// names do not re-enter this switch.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName)
		{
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
					return;

				case "IsOverType":
					base.OnPropertyChanged("OverTypeMode");
					base.OnPropertyChanged("OverTypeToolTip");
					return;
			}
		}

		public MRUFileList MRUFiles
		{
			get
			{
				if (m_MRUFiles != null)
				{
					return m_MRUFiles;
				}

				// The list is assigned to the field before LoadRecentFilesMenu runs, so the menu
				// build reads this list instead of creating another.
				m_MRUFiles = CreateMRUFileList(Solution);
				m_MRUFiles.PropertyChanged += MRUFiles_PropertyChanged;
				LoadRecentFilesMenu();
				return m_MRUFiles;
			}

			set
			{
				// Swaps the PropertyChanged subscription from the old list to the new one and
				// rebuilds the Recent Files menu.
				if (m_MRUFiles == value)
				{
					return;
				}

				if (m_MRUFiles != null)
				{
					m_MRUFiles.PropertyChanged -= MRUFiles_PropertyChanged;
				}

				m_MRUFiles = value;
				LoadRecentFilesMenu();

				if (m_MRUFiles != null)
				{
					m_MRUFiles.PropertyChanged += MRUFiles_PropertyChanged;
				}
			}
		}

		public DisplayManager DisplayManager { get; }

		IDisplayManager IManagedRuntimeClient.DisplayManager => DisplayManager;

		public IDebugger Debugger => RuntimeEnvironment.RuntimeManager;

		public DisplayManagerViewModel DisplayManagerViewModel { get; }

		IRuntimeEnvironment IRuntimeClient.RuntimeEnvironment => RuntimeEnvironment;

		public EmulatorViewModel EmulatorViewModel
		{
			get
			{
				if (m_EmulatorViewModel != null)
				{
					return m_EmulatorViewModel;
				}

				m_EmulatorViewModel = new EmulatorViewModel(DisplayManager, this, Settings, Clipboard, Dispatcher)
				{
					IsEditEverythingMode = CommandLineParameters.EditEverythingInEmulator
				};

				return m_EmulatorViewModel;
			}
		}

		/// <summary>
		/// Casts the globals' application object, so it throws if that object is another type. The
		/// dialog service setters below write through it and need it to be present.
		/// </summary>
		public RuntimeApplicationObject ApplicationObject => (RuntimeApplicationObject)RuntimeEnvironment.Globals.AppObject();

		public IModelessDialogService ModelessDialogService { get; set; }
		public IFileDialogService FileDialogService { get; set; }

		public IMessageBoxService MessageBoxService
		{
			get { return ApplicationObject?.MessageBoxService; }
			set { ApplicationObject.MessageBoxService = value; }
		}

		public IModalDialogService ModalDialogService
		{
			get { return ApplicationObject?.ModalDialogService; }
			set { ApplicationObject.ModalDialogService = value; }
		}

		public IKeyboardBuffer KeyboardBuffer { get; }

		/// <summary>
		/// Falls back to the product name followed by "Runtime" when no screen is active.
		/// </summary>
		public string RuntimeTitle => this.DisplayManager.ActiveScreen == null ? LicenseSingleton.License.ProductName + " Runtime" : this.DisplayManager.Title;

		public string Message => DisplayManager.ActiveScreen == null ? string.Empty : DisplayManager.ActiveScreen.Message;

		/// <summary>
		/// Shown in red whenever there is no connection or no active screen.
		/// </summary>
		public System.Drawing.Color MessageColor => DisplayManager.Session.IsConnected && DisplayManager.ActiveScreen != null ? DisplayManager.ActiveScreen.MessageColor.ToDrawingColor() : System.Drawing.Color.Red;

		public string LocaleCode => this.DisplayManager.ActiveScreen?.LocaleShortName;

		public string LocaleDescription => this.DisplayManager.ActiveScreen?.LocaleLongName;

		/// <summary>
		/// Reloads the runtime client settings.
		/// </summary>
		public virtual void ReloadSettings()
		{
		}

		/// <summary>
		/// Updates the tree to reflect the latest breakpoint location.
		/// </summary>
		public virtual void ReloadBreakPoints(string runnable)
		{
		}

		public event EventHandler<WindowClosedEventArgs> WindowClosed;

		public virtual bool IsWindowClosed { get; protected set; }

		public virtual bool CloseWindow()
		{
			// Primarily used to disable the auto screen save.
			IsWindowClosed = true;

			// Tell the controler that the window is closing.
			WindowClosed?.Invoke(this, new WindowClosedEventArgs());

			ReleaseWindowResources();
			return IsWindowClosed;
		}

		public event EventHandler<RunnableEventArgs> RunnableStarted
		{
			// Subscribers attach straight to the runtime manager's top-level events; nothing is
			// stored here.
			add { RuntimeEnvironment.RuntimeManager.TopLevelRuntimeStarted += value; }
			remove { RuntimeEnvironment.RuntimeManager.TopLevelRuntimeStarted -= value; }
		}

		public event EventHandler<RunnableEventArgs> RunnableFinished
		{
			add { RuntimeEnvironment.RuntimeManager.TopLevelRuntimeFinished += value; }
			remove { RuntimeEnvironment.RuntimeManager.TopLevelRuntimeFinished -= value; }
		}

		/// <summary>
		/// Pairs each routed command with a can-execute and an execute delegate in CommandSink,
		/// then builds the macro, function and keyboard menus.
		/// </summary>
		protected virtual void RegisterCommands()
		{
			RuntimeControlLoaded = new DelegateCommand((param) => OnControlLoaded());
			SizeChangedCommand = new DelegateCommand<SizeChangedEventArgs>(ExecuteSizeChanged);
			CommandSink.RegisterCommand(RuntimeCommands.OpenHostFile, param => true, param => { ExecuteOpenHostFile(); });
			CommandSink.RegisterCommand(RuntimeCommands.OpenMRUFile, param => true, param => { ExecuteOpenHostFile((string) param); });
			CommandSink.RegisterCommand(RuntimeCommands.CloseHostFile, param => CanCloseHostFile, param => { ExecuteCloseHostFile(); });
			CommandSink.RegisterCommand(ApplicationCommands.Save, param => CanSave, param => { ExecuteSave(); });
			// Recent Files only opens its submenu, so execution does nothing; it is enabled
			// whenever the list has entries.
			CommandSink.RegisterCommand(RuntimeCommands.ShowRecentFiles, param => IsRecentFilesEnabled, param => {});
			CommandSink.RegisterCommand(RuntimeCommands.Connect, param => true, param => { ExecuteConnect(); });
			CommandSink.RegisterCommand(RuntimeCommands.Disconnect, param => CanDisconnect, param => { ExecuteDisconnect(); });
			CommandSink.RegisterCommand(RuntimeCommands.LoadInDesigner, param => DisplayManager.ActiveScreen != null, param => { DoLoadInDesigner(); });
			CommandSink.RegisterCommand(RuntimeCommands.LoadInIdentify, param => DisplayManager.ActiveScreen != null && DisplayManager.ActiveScreen.HasPs, param => { DoLoadInIdentify(); });
			CommandSink.RegisterCommand(RuntimeCommands.ToggleView, param => CanToggleView(), param => { ExecuteToggleView(); });
			CommandSink.RegisterCommand(RuntimeCommands.DefaultViewSize, param => CanDefaultViewSize(), param => { ExecuteDefaultViewSize(); });
			CommandSink.RegisterCommand(RuntimeCommands.ShowDisplayProperties, param => CanShowDisplayProperties(), param => { ExecuteShowDisplayProperties(); });
			CommandSink.RegisterCommand(RuntimeCommands.ShowPrinterProperties, param => CanShowPrinterProperties(), param => { ExecuteShowPrinterProperties(); });
			CommandSink.RegisterCommand(RuntimeCommands.ShowMailStatus, param => CanShowMailStatus(), param => { ExecuteShowMailStatus(); });
			CommandSink.RegisterCommand(RuntimeCommands.ShowErrorStatus, param => CanShowErrorStatus(), param => { ExecuteShowErrorStatus(); });
			CommandSink.RegisterCommand(RuntimeCommands.MessageHelp, param => CanDoMessageHelp(), param => { ExecuteMessageHelp(); });
			CommandSink.RegisterCommand(RuntimeCommands.PreviousMessage, param => CanDoPreviousMessage(), param => { ExecutePreviousMessage(); });
			CommandSink.RegisterCommand(RuntimeCommands.NextMessage, param => CanDoNextMessage(), param => { ExecuteNextMessage(); });
			CommandSink.RegisterCommand(RuntimeCommands.TestRecorder, param => CanDoTestPlayer(), param => { ExecuteTestRecorder(); });
			CommandSink.RegisterCommand(RuntimeCommands.TestPlayer, param => CanDoTestPlayer(), param => { ExecuteTestPlayer(); });
			CommandSink.RegisterCommand(RuntimeCommands.OpenInspector, param => CanDoInspector, param => { ExecuteInspector(); });
			CommandSink.RegisterCommand(RuntimeCommands.StartMacro, param => CanRunRunnable, param => { ExecuteStartMacro(); });
			// The parameter is the runnable name, with an optional label, taken from the menu
			// item's CommandParameter.
			CommandSink.RegisterCommand(RuntimeCommands.RunRunnable, param => CanRunRunnable, ExecuteRunRunnable);
			
			CommandSink.RegisterCommand(RuntimeCommands.FunctionKey, param => CanFunctionKey, ExecuteFunctionKey);
			// Each keyboard command queues a braced host key name in the keyboard buffer.
			CommandSink.RegisterCommand(RuntimeCommands.KeyboardAttn, param => CanProcessKeyboardKeys, param => { ExecuteKeyboardKeys("{Attn}"); });
			CommandSink.RegisterCommand(RuntimeCommands.KeyboardReset, param => CanProcessKeyboardKeys, param => { ExecuteKeyboardKeys("{Reset}"); });
			CommandSink.RegisterCommand(RuntimeCommands.KeyboardSysReq, param => CanProcessKeyboardKeys, param => { ExecuteKeyboardKeys("{Sys Req}"); });
			CommandSink.RegisterCommand(RuntimeCommands.KeyboardClear, param => CanProcessKeyboardKeys, param => { ExecuteKeyboardKeys("{Clear}"); });
			CommandSink.RegisterCommand(RuntimeCommands.KeyboardDup, param => CanProcessKeyboardKeys, param => { ExecuteKeyboardKeys("{Dup}"); });
			CommandSink.RegisterCommand(RuntimeCommands.KeyboardEraseEOF, param => CanProcessKeyboardKeys, param => { ExecuteKeyboardKeys("{Erase EOF}"); });
			CommandSink.RegisterCommand(RuntimeCommands.KeyboardFldPlus, param => CanProcessKeyboardKeys, param => { ExecuteKeyboardKeys("{Field +}"); });
			CommandSink.RegisterCommand(RuntimeCommands.KeyboardFldMinus, param => CanProcessKeyboardKeys, param => { ExecuteKeyboardKeys("{Field -}"); });
			CommandSink.RegisterCommand(RuntimeCommands.KeyboardFldExit, param => CanProcessKeyboardKeys, param => { ExecuteKeyboardKeys("{Field Exit}"); });
			CommandSink.RegisterCommand(RuntimeCommands.KeyboardHelp, param => CanProcessKeyboardKeys, param => { ExecuteKeyboardKeys("{Help}"); });
			CommandSink.RegisterCommand(RuntimeCommands.KeyboardHomeField, param => CanProcessKeyboardKeys, param => { ExecuteKeyboardKeys("{Home Field}"); });
			CommandSink.RegisterCommand(RuntimeCommands.KeyboardNewLine, param => CanProcessKeyboardKeys, param => { ExecuteKeyboardKeys("{New Line}"); });
			CommandSink.RegisterCommand(RuntimeCommands.KeyboardPrint, param => CanProcessKeyboardKeys, param => { ExecuteKeyboardKeys("{Print}"); });
			
			CommandSink.RegisterCommand(RuntimeCommands.ShowProductHelp, param => true, param => { ExecuteShowProductHelp(); });
			CommandSink.RegisterCommand(RuntimeCommands.ShowWhatsNewHelp, param => true, param => { ExecuteShowWhatsNewHelp(); });
			CommandSink.RegisterCommand(RuntimeCommands.ShowGettingStartedHelp, param => true, param => { ExecuteShowGettingStartedHelp(); });
			CommandSink.RegisterCommand(RuntimeCommands.ShowSupport, param => true, param => { ExecuteShowSupport(); });
			CommandSink.RegisterCommand(RuntimeCommands.HelpAbout, param => true, param => { ExecuteHelpAbout(); });

			OpenConsoleCommand = new DelegateCommand(param => ExecuteOpenConsole());
			IssueResetCommand = new DelegateCommand(param => SendResetKey());
			IssueHomeFieldCommand = new DelegateCommand(param => SendHomeFieldKey());
			
			SetupMacrosMenu();
			SetupFunctionMenu();
			SetupKeyboardMenu();
		}

		/// <summary>
		/// Builds the Macros menu: Start Macro, one separator before the first runnable shown in
		/// the menu, then runnables sorted by name. Grouped runnables go into a submenu named after
		/// their Group. The menu is visible whenever any runnable exists, even if none is shown.
		/// </summary>
		private void SetupMacrosMenu()
		{
			List<IMenuItemViewModel> children = new List<IMenuItemViewModel>
			{
				new MenuItemViewModel
				{
					Name = "miStartMacro",
					Text = UIStrings.MenuStartMacro,
					Command = RuntimeCommands.StartMacro,
					IconSource = "{lookRunImage}"
				}
			};

			List<IRunnable> runnables = Solution.RunnableManager.Runnables.OrderBy(r => r.Name).ToList();

			bool macroSeperatorLoaded = false;
			foreach (IRunnable runnable in runnables)
			{
				if (!runnable.ShowInMenu)
				{
					continue;
				}

				if (!macroSeperatorLoaded)
				{
					children.Add(new SeperatorViewModel { Name = "miMacroSep1" });
					macroSeperatorLoaded = true;
				}

				MenuItemViewModel macro = new MenuItemViewModel
				{
					Text = runnable.Name,
					IconSource = runnable.IsScript ? "{lookScriptImage}" : "{lookMacroImage}",
					InputGestureText = runnable.ShortCutKey,
					Command = RuntimeCommands.RunRunnable,
					CommandParameter = runnable.Name,
					IsVisible = true
				};

				if (string.IsNullOrEmpty(runnable.Group))
				{
					children.Add(macro);
					continue;
				}

				// Only items that already have children count, so a plain item cannot be mistaken
				// for a group. Runnables A and B in group Tools end up as one Tools submenu
				// holding A then B.
				IMenuItemViewModel menuItem = children.FirstOrDefault(x => x.Children.Count > 0 && x.Name == runnable.Group);
				if (menuItem == null)
				{
					menuItem = new MenuItemViewModel { Name = runnable.Group, Text = runnable.Group };
					children.Add(menuItem);
				}

				menuItem.Children.Add(macro);
			}

			Menus.MacrosMenu.Children = children;
			Menus.MacrosMenu.IsVisible = runnables.Count > 0;
		}

		/// <summary>
		/// Returns early, leaving the previous menu in place, when there is no function key bar.
		/// Each child is cast to FunctionKeyViewModel, so another type would throw.
		/// </summary>
		private void SetupFunctionMenu()
		{
			List<IMenuItemViewModel> children = new List<IMenuItemViewModel>();
			FunctionKeyBarViewModel functionKeyBarViewModel = DisplayManagerViewModel?.FunctionKeyBar;
			if (functionKeyBarViewModel == null)
			{
				return;
			}

			foreach (ControlViewModelBase viewModel in functionKeyBarViewModel.Children)
			{
				FunctionKeyViewModel keyModel = (FunctionKeyViewModel)viewModel;
				MenuItemViewModel key = new MenuItemViewModel
				{
					Text = keyModel.Text,
					IconSource = keyModel.OutputKeyImageUri.AbsolutePath,
					Command = RuntimeCommands.FunctionKey,
					CommandParameter = keyModel.OutputKey,
					IsVisible = true
				};

				children.Add(key);
			}

			Menus.FunctionMenu.Children = children;
			Menus.FunctionMenu.IsVisible = children.Count > 0;
		}

		/// <summary>
		/// Each host key takes its gesture from the applied key scheme, so the menu shortcuts match
		/// the keys the user actually has mapped.
		/// </summary>
		private void SetupKeyboardMenu()
		{
			SetupKeyGesture(RuntimeCommands.KeyboardAttn.InputGestures, "Attn");
			SetupKeyGesture(RuntimeCommands.KeyboardReset.InputGestures, "Reset");
			SetupKeyGesture(RuntimeCommands.KeyboardSysReq.InputGestures, "Sys Req");
			SetupKeyGesture(RuntimeCommands.KeyboardClear.InputGestures, "Clear");
			SetupKeyGesture(RuntimeCommands.KeyboardDup.InputGestures, "Dup");
			SetupKeyGesture(RuntimeCommands.KeyboardEraseEOF.InputGestures, "Erase EOF");
			SetupKeyGesture(RuntimeCommands.KeyboardFldPlus.InputGestures, "Field +");
			SetupKeyGesture(RuntimeCommands.KeyboardFldMinus.InputGestures, "Field -");
			SetupKeyGesture(RuntimeCommands.KeyboardFldExit.InputGestures, "Field Exit");
			SetupKeyGesture(RuntimeCommands.KeyboardHelp.InputGestures, "Help");
			SetupKeyGesture(RuntimeCommands.KeyboardHomeField.InputGestures, "Home Field");
			SetupKeyGesture(RuntimeCommands.KeyboardNewLine.InputGestures, "New Line");
			SetupKeyGesture(RuntimeCommands.KeyboardPrint.InputGestures, "Print");
		}

		private void ExecuteSizeChanged(SizeChangedEventArgs e)
		{
			// A window resize fires the active screen's OnResize event; the size arguments are not
			// used.
			Screen screen = DisplayManager.ActiveScreen;
			if (screen != null)
			{
				screen.TriggerEvent("OnResize", screen.OnResize);
			}
		}

		private void MRUFiles_PropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case "Files":
					LoadRecentFilesMenu();
					break;
			}
		}

		/// <summary>
		/// Rebuilt whenever the list raises "Files". Each label starts with an underscore, which
		/// WPF turns into an access key, so the third entry reads "_3. " plus its compact path and
		/// opens with 3.
		/// </summary>
		private void LoadRecentFilesMenu()
		{
			List<IMenuItemViewModel> children = new List<IMenuItemViewModel>();
			List<MRUFileList.MRUEntry> files = MRUFiles.Files.ToList();

			int count = files.Count;
			for (int i = 0; i < count; i++)
			{
				MenuItemViewModel recentFile = new MenuItemViewModel
				{
					Name = "miRecentFile" + i,
					Text = "_" + (i + 1) + ". " + files[i].CompactPath,
					Command = RuntimeCommands.OpenMRUFile,
					CommandParameter = files[i].FullPath,
					IsVisible = true,
					IconSource = "{lookNlFileImage}"
				};

				children.Add(recentFile);
			}

			Menus.RecentFilesMenu.Children = children;
		}

		private void SetupKeyGesture(InputGestureCollection gestures, string hostKey)
		{
			// Cleared first, so reapplying a scheme replaces gestures instead of adding them.
			// Without a scheme, or without a matching key map, the command has no gesture; only
			// the first match is used.
			gestures.Clear();

			IKeyboardSettings keyboardSettings = Settings.Keyboard;
			if (keyboardSettings.AppliedKeyScheme != null)
			{
				foreach (KeyMap keyMap in keyboardSettings.AppliedKeyScheme.KeyMaps)
				{
					if (keyMap.Description == hostKey)
					{
						gestures.Add(KeyHelper.ToKeyGesture(keyMap.KeyText));
						break;
					}
				}
			}
		}

		/// <summary>
		/// Offers host, job and batch filters, with *.nl as the default. Returns true when the
		/// dialog was cancelled, which is the reverse of a success flag.
		/// </summary>
		private bool ShowFileOpenDialog(string title, out string filePath)
		{
			filePath = FileDialogService.ShowOpenDialog(title, new[]
			{
				new FileDialogFilter("All Host Files (*.nll, *.nl)", "*.nll;*.nl"),
				new FileDialogFilter("Host File (*.nl)", "*.nl"),
				new FileDialogFilter("Job File (*.nljob)", "*.nljob"),
				new FileDialogFilter("Host Batch File (*.nll)", "*.nll"),
				new FileDialogFilter("All Files (*.*)", "*.*")
			}, "*.nl");

			// Cancel or null indicates cancelled.
			return string.IsNullOrWhiteSpace(filePath);
		}

		private void UpdatePresentationContainer()
		{
			if (IsWindowClosed)
			{
				// Closed windows need to be handled properly.
				return;
			}

			// The first call, made from the constructor, is what creates the emulator view model
			// through its lazy getter.
			EmulatorViewModel.Screen = DisplayManager.ActiveScreen;

			OnPropertyChanged("GraphicalVisibility");
			OnPropertyChanged("EmulatorVisibility");
			OnPropertyChanged("LocaleCode");
			OnPropertyChanged("LocaleDescription");
		}

		/// <summary>
		/// With a presentation space, the event carries a clone of the host screen data plus the
		/// applied screen IDs, so the receiver does not share the live data; otherwise only the
		/// screen ID is sent. Callers enable this only when a screen is active.
		/// </summary>
		private void OpenScreen(FormViewMode mode)
		{
			Screen screen = DisplayManager.ActiveScreen;
			if (screen.HasPs)
			{
				ScreenID[] screenIDs = screen.HostScreen.AppliedScreenIDs.Cast<ScreenID>().ToArray();
				OnShowHostScreen(screen.HostScreen.ScreenData.Clone(), screenIDs, mode);
				return;
			}

			OnShowScreen(screen.ScreenID, mode);
		}

		private static MRUFileList CreateMRUFileList(ISolution solution)
		{
			return new MRUSolutionFileList(solution.UserSettings);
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
			// Listening starts before RunStartup, so the startup connection and runnables find the
			// display manager already active.
			DisplayManager.StartListening();

			RunStartup();
		}

		/// <summary>
		/// Gets IsDebuggingEnabled.  Returns true to indicate runtime debugging is enabled.
		/// </summary>
		public virtual bool IsDebuggingEnabled
		{
			get { return RuntimeEnvironment.RuntimeManager.IsDebuggingEnabled; }
			set { RuntimeEnvironment.RuntimeManager.IsDebuggingEnabled = value; }
		}

		/// <summary>
		/// Gets or sets the value that specifies if the callstack should start at the first instruction when starting execution.
		/// </summary>
		public virtual bool StepIntoOnLoad { get; set; }

		/// <summary>
		/// Gets or sets the value of the user runnable to execute.
		/// </summary>
		public virtual string UserRunnable { get; set; }

		/// <summary>
		/// Runs the startup macro.
		/// </summary>
		public virtual void RunStartup()
		{
			// Invalid parameters are reported, but startup still goes on with the valid ones.
			if (!CommandLineParameters.IsValid)
			{
				ShowPopupError(UIStrings.Startup, string.Format(UIStrings.InvalidCommandLineParameter, CommandLineParameters.InvalidParameters));
			}

			if (!string.IsNullOrEmpty(CommandLineParameters.StartupConnection))
			{
				Connection connection = Solution.ConnectionManager.Find(CommandLineParameters.StartupConnection);
				if (connection != null)
				{
					OnConnectionChosen(connection);
				}
				else
				{
					ShowPopupError(UIStrings.Startup, string.Format(UIStrings.ConnectionNotDefined, CommandLineParameters.StartupConnection));
				}
			}

			// Uses the default runnable unless the command line names one. An unknown name sets
			// this to null, so nothing replaces it. The default is not checked here; Run reports
			// it if the solution lacks it.
			string runnableName = DefaultStartupRunnable;
			if (!string.IsNullOrEmpty(CommandLineParameters.StartupRunnable))
			{
				IRunnable runnable = Solution.RunnableManager.Find(CommandLineParameters.StartupRunnable);
				if (runnable != null)
				{
					runnableName = CommandLineParameters.StartupRunnable;
				}
				else
				{
					runnableName = null;
					ShowPopupError(UIStrings.Startup, string.Format(UIStrings.RunnableNotDefined, CommandLineParameters.StartupRunnable));
				}
			}

			// Only the last runnable started steps into code: with a user runnable, startup runs
			// normally and the user runnable steps. A UserRunnable of "startup" matches the
			// default ignoring case, so it does not count.
			bool hasUserRunnable = !string.IsNullOrEmpty(UserRunnable) && string.Compare(DefaultStartupRunnable, UserRunnable, StringComparison.OrdinalIgnoreCase) != 0;

			if (runnableName != null)
			{
				Run(runnableName, !hasUserRunnable && StepIntoOnLoad);
			}

			if (hasUserRunnable)
			{
				Run(UserRunnable, StepIntoOnLoad);
			}
		}

		/// <summary>
		/// Runs a runnable and then returns when the execution is complete.
		/// </summary>
		/// <param name="stepInto">Indicates if the callstack should start at the first instruction when starting execution.</param>
		public virtual void Run(string runnableAndLabel, bool stepInto)
		{
			string runnableName;
			string label;
			// Separates the runnable name from an optional label; the label is passed on to
			// Execute.
			ixrinia.Runtime.RuntimeEnvironment.SplitRunnableName(runnableAndLabel, out runnableName, out label);

			IRunnable runnable = Solution.RunnableManager.Find(runnableName);
			if (runnable == null)
			{
				ShowPopupError(RuntimeTitle, string.Format(UIStrings.RunnableNotDefined, runnableName));
				return;
			}

			RuntimeEnvironment.RuntimeManager.Execute(RuntimeEnvironment, runnable, label, stepInto ? ExecuteOptions.StepInto : ExecuteOptions.None);
		}

		public void ShowPopupMessage(string title, string message)
		{
			ShowPopupError(title, message, "Information");
		}

		public void ShowPopupError(string title, string message)
		{
			ShowPopupError(title, message, "Error");
		}

		/// <summary>
		/// Popups queue up: the first creates the popup and later ones are added to it. The image
		/// argument is a name such as "Error" or "Information".
		/// </summary>
		public void ShowPopupError(string title, string message, string image)
		{
			if (MessagePopup == null)
			{
				MessagePopup = new MessagePopupViewModel(title, message, image);
			}
			else
			{
				MessagePopup.Add(title, message, image);
			}
		}

		private void ReleaseWindowResources()
		{
			// The window position is saved first, from the current Left, Top, Width and Height.
			Rect position = new Rect(Left, Top, Width, Height);
			RuntimeSettings runtimeSettings = new RuntimeSettings(Solution.UserSettings)
			{
				WindowPosition = position
			};
			runtimeSettings.Save();

			// Cleanup resources.
			this.Repository.SyncRecordUpdated -= this.OnRepositorySyncRecordUpdated;
			this.DisplayManager.StopListening();

			this.SaveScreenHelper?.Dispose();

			if (m_SelectConnectionViewModel != null && m_SelectConnectionViewModel.IsOpen)
			{
				m_SelectConnectionViewModel.Close();
			}

			// Checks the field so that closing does not create a recent-file list just to save it.
			if (m_MRUFiles != null)
			{
				MRUFiles.Save();
			}

			// Detaching the screen ends the emulator's link to the display manager's last screen.
			this.EmulatorViewModel.Screen = null;
		}
	}
}
