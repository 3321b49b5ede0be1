/*
 * Presents a single editable host-screen transaction as a tree of steps, paths and field changes.
 * It records new content from host events, plays the transaction back, and reports progress in a
 * status list. Every menu and toolbar command is registered in CommandSink and wrapped by
 * TrapExceptions, and each checks SelectedItem to decide whether it can run. SelectedItem is the
 * shared state that drives the property grid, and SelectedStep and SelectedPath are derived from
 * it. Recording subscribes to ITransactionRecorder events that add steps and changes. Playback
 * keeps one ITransactionPlayer alive until it finishes, which allows stepping and continuing, and
 * UpdateMenuAndToolbar swaps the Play/Continue and Start/Stop recording items to match.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using ixrinia.ApplicationContext;
using ixrinia.Configuration;
using ixrinia.Designer;
using ixrinia.Fields;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.Utilities.UI.MVVM;
using TextDataFormat = ixrinia.Utilities.TextDataFormat;
using Action = System.Action;
using DateTime = System.DateTime;
using WindowClosedEventArgs = ixrinia.Utilities.UI.MVVM.WindowClosedEventArgs;

namespace ixrinia.RuntimeClient.TransactionRecorder
{
	/// <summary>
	/// Window view model that can veto its own close through CloseWindow, and that answers command
	/// queries by forwarding them to its CommandSink.
	/// </summary>
	public class TransactionRecorderWindowViewModel:ObservableObject, Utilities.UI.MVVM.IWindowCloseCancelable, ICommandSink
	{
		/// <summary>
		/// Holds every command registration made in the constructor; CanExecuteCommand and
		/// ExecuteCommand only forward to it.
		/// </summary>
		public CommandSink CommandSink { get; } = new();
		/// <summary>
		/// State of one status line; the Image setter of StatusMessage maps each value except None
		/// to an icon, and ToolTip maps it to a text.
		/// </summary>
		public enum MessageImage { None, InProgress, StepCompleted, StepSkipped, Finished, Stopped, Error }
		/// <summary>
		/// One row in the status list. Message and ImageSource raise no change notification, so the
		/// text must be set before the row is added; only a change of Image updates an existing
		/// row.
		/// </summary>
		public class StatusMessage:ObservableObject
		{
			private MessageImage m_Image;
			public String Message { get; set; }
			public ImageSource ImageSource { get; set; }

			/// <summary>
			/// Loads the icon for the new state, with lookUnknownImage as the fallback resource,
			/// then raises ImageSource and ToolTip. It does not raise "Image", and
			/// ChangePreviousStatus relies on these two notifications to repaint a row already in
			/// the list.
			/// </summary>
			public MessageImage Image { get { return m_Image; } set { m_Image = value;
					switch (value)
					{
						case MessageImage.InProgress:
							ImageSource = ResourceHelper.LoadImage("lookArrowRightImage", "lookUnknownImage");
							break;
						case MessageImage.StepCompleted:
							ImageSource = ResourceHelper.LoadImage("lookTickImage", "lookUnknownImage");
							break;
						case MessageImage.StepSkipped:
							ImageSource = ResourceHelper.LoadImage("lookSkippedImage", "lookUnknownImage");
							break;
						case MessageImage.Finished:
							ImageSource = ResourceHelper.LoadImage("lookOkImage", "lookUnknownImage");
							break;
						case MessageImage.Stopped:
							ImageSource = ResourceHelper.LoadImage("lookStoppedImage", "lookUnknownImage");
							break;
						case MessageImage.Error:
							ImageSource = ResourceHelper.LoadImage("lookErrorImage", "lookUnknownImage");
							break;
						default:
							ImageSource = null;
							break;
					}

				OnPropertyChanged("ImageSource");
				OnPropertyChanged("ToolTip");
			} }
			/// <summary>
			/// Derived from the stored image state on each read; None, or any value without a case,
			/// gives null, so the row shows no tooltip.
			/// </summary>
			public String ToolTip {
				get
				{
					switch (m_Image)
					{
						case MessageImage.InProgress:
							return UIStrings.StepInProgress;
						case MessageImage.StepCompleted:
							return UIStrings.StepCompleted;
						case MessageImage.StepSkipped:
							return UIStrings.StepSkipped;
						case MessageImage.Finished:
							return UIStrings.TransactionFinished;
						case MessageImage.Stopped:
							return UIStrings.TransactionStopped;
						case MessageImage.Error:
							return UIStrings.StepError;
						default:
							return null;
					}
				}
			}
		}
		/// <summary>
		/// Rows appended by the AddStatusMessage overloads and emptied by ClearStatusMessages when
		/// a new playback starts.
		/// </summary>
		private readonly ObservableCollection<StatusMessage> m_StatusMessages = new();
		public IEnumerable<StatusMessage> StatusMessages { get { return m_StatusMessages; } }
		/// <summary>
		/// Index of the first row written by the last AddStatusMessage(string) call, or -1 when
		/// there is none. ChangePreviousStatus and the completion check always test that it lies
		/// within the list before using it.
		/// </summary>
		private int m_LastStatusMessageIndex = -1;

		private MenuItemViewModel m_FileMenu;
		/// <summary>
		/// Built once, on first read. The Play, Continue, Start recording and Stop recording
		/// entries are the same instances that UpdateMenuAndToolbar later shows and hides, and Play
		/// and Continue share one command and differ only in visibility.
		/// </summary>
		public MenuItemViewModel FileMenu => m_FileMenu ??= new() { Text = UIStrings.MenuTransaction, Children = { new MenuItemViewModel() { Text = UIStrings.MenuNew, Command = ApplicationCommands.New },
								  new MenuItemViewModel() { Text = UIStrings.MenuOpen, Command = ApplicationCommands.Open, IconSource = "{lookOpenImage}" },
								  new MenuItemViewModel() { Text = UIStrings.MenuSave, Command = ApplicationCommands.Save, IconSource = "{lookSaveImage}" },
								  new MenuItemViewModel() { Text = UIStrings.MenuSaveAs, Command = ApplicationCommands.SaveAs, IconSource = "{lookSaveAsImage}" },
								  new SeparatorViewModel(),
								  PlayMenuItem,
								  ContinueMenuItem,
								  new MenuItemViewModel() { Text = UIStrings.MenuPlayStep, Command = TransactionRecorderCommands.PlayStep, IconSource = "{lookPlayStepImage}" },
								  new MenuItemViewModel() { Text = UIStrings.MenuStopTransaction, Command = TransactionRecorderCommands.Stop, IconSource = "{lookStopImage}" },
								  new SeparatorViewModel(),
								  StartRecordingMenuItem,
								  StopRecordingMenuItem,
								  new SeparatorViewModel(),
								  new MenuItemViewModel() { Text = UIStrings.MenuExit, Command = ApplicationCommands.Close, }
							  }
									};
		private IMenuItemViewModel PlayMenuItem { get; } = new MenuItemViewModel() { Text = UIStrings.MenuPlayTransaction, Command = TransactionRecorderCommands.Play, IconSource = "{lookStartImage}" };
		/// <summary>
		/// Hidden until a paused playback exists; it then replaces the Play entry.
		/// </summary>
		private IMenuItemViewModel ContinueMenuItem { get; } = new MenuItemViewModel() { Text = UIStrings.MenuContinueTransaction, Command = TransactionRecorderCommands.Play, IconSource = "{lookStartImage}", IsVisible = false };
		private IMenuItemViewModel StartRecordingMenuItem { get; } = new MenuItemViewModel() { Text = UIStrings.MenuStartRecording, Command = TransactionRecorderCommands.StartRecording, IconSource = "{lookRecordImage}" };
		private IMenuItemViewModel StopRecordingMenuItem { get; } = new MenuItemViewModel() { Text = UIStrings.MenuStopRecording, Command = TransactionRecorderCommands.StopRecording, IconSource = "{lookRecordStopImage}" };

		private IEnumerable<IMenuItemViewModel> m_MainMenu;
		public IEnumerable<IMenuItemViewModel> MainMenu
		{
			get
			{
				// Built on first read and cached. It embeds the same FileMenu instance, so
				// visibility changes made through the item properties show up here too.
				return m_MainMenu ??= new ObservableCollection<IMenuItemViewModel> {
					FileMenu,
							  new MenuItemViewModel() { Text = UIStrings.MenuEdit,
								  Children = { new MenuItemViewModel() { Text = UIStrings.MenuCut, Command = ApplicationCommands.Cut, IconSource = "{lookCutImage}" },
											   new MenuItemViewModel() { Text = UIStrings.MenuCopy, Command = ApplicationCommands.Copy, IconSource = "{lookCopyImage}" },
											   new MenuItemViewModel() { Text = UIStrings.MenuPaste, Command = ApplicationCommands.Paste, IconSource = "{lookPasteImage}" },
											   new MenuItemViewModel() { Text = UIStrings.MenuDelete, Command = ApplicationCommands.Delete, IconSource = "{lookDeleteImage}" },
											   new SeparatorViewModel(),
											   new MenuItemViewModel() { Text = UIStrings.MenuMoveUp, Command = TransactionRecorderCommands.MoveUp, IconSource = "{lookMoveUpImage}" },
											   new MenuItemViewModel() { Text = UIStrings.MenuMoveDown, Command = TransactionRecorderCommands.MoveDown, IconSource = "{lookMoveDownImage}" }
										   }
							  },
							  new MenuItemViewModel() { Text = UIStrings.MenuInsert,
								  Children = { new MenuItemViewModel() { Text = UIStrings.MenuAddConnect, Command = TransactionRecorderCommands.AddConnect },
											   new MenuItemViewModel() { Text = UIStrings.MenuAddDisconnect, Command = TransactionRecorderCommands.AddDisconnect },
											   new MenuItemViewModel() { Text = UIStrings.MenuAddStep, Command = TransactionRecorderCommands.AddStep, IconSource = "{lookTransactionAddStepImage}" },
											   new MenuItemViewModel() { Text = UIStrings.MenuAddPath, Command = TransactionRecorderCommands.AddPath, IconSource = "{lookTransactionAddPathImage}" },
											   new MenuItemViewModel() { Text = UIStrings.MenuAddField, Command = TransactionRecorderCommands.AddField, IconSource = "{lookTransactionAddFieldImage}" }
										   }
							  }
				};
			}
		}

		/// <summary>
		/// Used only to show and clear the field-selection overlay.
		/// </summary>
		private SessionViewModel Session { get; }
		/// <summary>
		/// A new player is made for each playback from the beginning, and a new recorder for each
		/// recording session.
		/// </summary>
		private Func<ITransactionPlayer> TransactionPlayerFactory { get; }
		private Func<ITransactionRecorder> TransactionRecorderFactory { get; }
		/// <summary>
		/// Non-null from the start of a playback until the player reports IsFinished, or until
		/// CloseWindow cancels it. While it is set, Play and PlayStep continue this player instead
		/// of starting another.
		/// </summary>
		private ITransactionPlayer ActivePlayer { get; set; }
		/// <summary>
		/// Copied onto the player before every Play or Continue call, so Play and PlayStep can
		/// switch modes in the middle of a run.
		/// </summary>
		private bool IsStepping { get; set; }
		private IClipboard Clipboard { get; }
		private ixrinia.Repository.Interfaces.IRepository Repository { get; }
		private ixrinia.ApplicationContext.IDisplayManager DisplayManager { get; }
        public TransactionRecorderOptions Options { get; }
		public ixrinia.Utilities.IMessageBoxService MessageBoxService { get; set; }
		public ixrinia.Utilities.IModalDialogService ModalDialogService { get; set; }
		public TransactionItemViewModelBase SelectedAllItem { get; set; }

		/// <summary>
		/// Registers the commands first, then restores or creates the editable transaction, and
		/// only then hooks validation. Setting EditableTransaction sets SelectedItem, which creates
		/// the property grid on first use, so the grid exists before its Validate event is used.
		/// </summary>
		public TransactionRecorderWindowViewModel(SessionViewModel session, Func<ITransactionPlayer> transactionPlayerFactory, Func<ITransactionRecorder> transactionRecorderFactory, IClipboard clipboard, IUserSettings userSettings, ixrinia.Repository.Interfaces.IRepository repository, ixrinia.ApplicationContext.IDisplayManager displayManager)
		{
			Session = session;
			TransactionPlayerFactory = transactionPlayerFactory;
			TransactionRecorderFactory = transactionRecorderFactory;
			Clipboard = clipboard;
			Repository = repository;
			DisplayManager = displayManager;
			Options = new TransactionRecorderOptions(userSettings);

			// Close can always run. Every handler is wrapped in TrapExceptions, so an exception
			// from any command is shown in a message box and does not propagate.
			CommandSink.RegisterCommand(ApplicationCommands.Close, parameter => true, parameter => TrapExceptions(() => CloseWindow()));
			CommandSink.RegisterCommand(ApplicationCommands.New, parameter => true, parameter => TrapExceptions(ExecuteNewTransaction));
			CommandSink.RegisterCommand(ApplicationCommands.Open, parameter => true, parameter => TrapExceptions(ExecuteOpenTransaction));
			CommandSink.RegisterCommand(ApplicationCommands.Save, parameter => CanSaveTransaction, parameter => TrapExceptions(ExecuteSaveTransaction));
			CommandSink.RegisterCommand(ApplicationCommands.SaveAs, parameter => CanSaveAsTransaction, parameter => TrapExceptions(ExecuteSaveAsTransaction));
			CommandSink.RegisterCommand(TransactionRecorderCommands.Play, parameter => CanPlayTransaction, parameter => TrapExceptions(ExecutePlayTransaction));
			CommandSink.RegisterCommand(TransactionRecorderCommands.PlayStep, parameter => CanPlayStep, parameter => TrapExceptions(ExecutePlayStep));
			CommandSink.RegisterCommand(TransactionRecorderCommands.Stop, parameter => CanStopTransaction, parameter => TrapExceptions(ExecuteStopTransaction));
			CommandSink.RegisterCommand(TransactionRecorderCommands.StartRecording, parameter => CanStartRecording, parameter => TrapExceptions(ExecuteStartRecording));
			CommandSink.RegisterCommand(TransactionRecorderCommands.StopRecording, parameter => CanStopRecording, parameter => TrapExceptions(ExecuteStopRecording));
			CommandSink.RegisterCommand(TransactionRecorderCommands.AddStep, parameter => CanAddStep, parameter => TrapExceptions(ExecuteAddStep));
			CommandSink.RegisterCommand(TransactionRecorderCommands.AddPath, parameter => CanAddPath, parameter => TrapExceptions(ExecuteAddPath));
			// The command parameter is cast to IField; a null parameter makes ExecuteAddField open
			// the field picker, while any other type throws and is reported by TrapExceptions.
			CommandSink.RegisterCommand(TransactionRecorderCommands.AddField, parameter => CanAddField, parameter => TrapExceptions(() => ExecuteAddField((IField)parameter)));
			CommandSink.RegisterCommand(TransactionRecorderCommands.MoveUp, parameter => CanMoveUp, parameter => TrapExceptions(() => ExecuteMove(Direction.Up)));
			CommandSink.RegisterCommand(TransactionRecorderCommands.MoveDown, parameter => CanMoveDown, parameter => TrapExceptions(() => ExecuteMove(Direction.Down)));
			CommandSink.RegisterCommand(ApplicationCommands.Cut, parameter => CanCut, parameter => TrapExceptions(ExecuteCut));
			CommandSink.RegisterCommand(ApplicationCommands.Copy, parameter => CanCopy, parameter => TrapExceptions(ExecuteCopy));
			CommandSink.RegisterCommand(ApplicationCommands.Paste, parameter => CanPaste, parameter => TrapExceptions(ExecutePaste));
			CommandSink.RegisterCommand(ApplicationCommands.Delete, parameter => CanDelete, parameter => TrapExceptions(ExecuteDelete));

			// The last transaction is reopened only if a stored transaction with exactly that name
			// still exists; otherwise the current one stays null.
			string lastTransactionName = Options.LastTransaction;
			if (!string.IsNullOrEmpty(lastTransactionName) && Repository.Transactions.Transactions.Any(t => t.Name == lastTransactionName))
				LoadTransaction(lastTransactionName);
			// Many members dereference EditableTransaction without checking it, so a fresh
			// transaction with a generated name is created whenever nothing was loaded.
			if (EditableTransaction == null)
				NewTransaction("");

			// The grid now has two Validate handlers, the one added in CreatePropertyGrid and this
			// one, so a validation validates both the selected item and the whole transaction.
			PropertyGrid.Validate += OnValidate;
		}

		TransactionViewModel m_EditableTransaction;
		/// <summary>
		/// Replacing the transaction moves the name-uniqueness handler from the old model to the
		/// new one, selects the new root, and stores its name as the last transaction. This happens
		/// only when SetProperty reports a real change, which also raises "Transactions".
		/// </summary>
		public TransactionViewModel EditableTransaction
		{
			get { return m_EditableTransaction; }
			set {
				// Accepts a name only if no other live transaction uses it, ignoring case.
				// Removing the handler later works because delegates made from the same local
				// function on the same instance compare equal.
				void TransactionNameValidation(object sender, NameValidationArgs args) { var t = (Transaction)sender; args.Accepted = this.IsTransactionNameUnique(t.Key, t.Name); }
				var previousTransaction = m_EditableTransaction;
				if (base.SetProperty(ref m_EditableTransaction, value, "EditableTransaction", "Transactions")) {
					if (previousTransaction != null)
						previousTransaction.Transaction.NameValidation -= TransactionNameValidation;
					SelectedItem = value;
					if (m_EditableTransaction != null)
						m_EditableTransaction.Transaction.NameValidation += TransactionNameValidation;
					if (value != null)
						Options.LastTransaction = value.Name;
				} }
		}
		/// <summary>
		/// A new one-element array on each read; it gives the tree view a single root node.
		/// </summary>
		public IEnumerable<TransactionViewModel> Transactions { get { return new TransactionViewModel[] { EditableTransaction }; } }

		private IEnumerable<ToolBarViewModel> m_ToolBars;
		public IEnumerable<ToolBarViewModel> ToolBars => m_ToolBars ??= new[] { MainToolBar };
		private ToolBarViewModel m_MainToolBar;
		public ToolBarViewModel MainToolBar
		{
			get
			{
				// Built once, on first read. Like the menu, it holds the shared Play, Continue and
				// recording items that UpdateMenuAndToolbar toggles.
				return m_MainToolBar ??= new() { Name = "MainToolBar",
					Children = new ObservableCollection<MenuItemViewModel> {
						new ToolBarItemViewModel() { Name = "tbTransOpen", Command = ApplicationCommands.Open, Text = UIStrings.MenuOpen, IconSource = "{lookOpenImage}" },
						new ToolBarItemViewModel() { Name = "tbTransSave", Command = ApplicationCommands.Save, Text = UIStrings.MenuSave, IconSource = "{lookSaveImage}" },
						new SeparatorViewModel() { Name = "tbTransSep1"},
						PlayToolBarItem,
						ContinueToolBarItem,
						new ToolBarItemViewModel() { Name = "tbTransStep", Command = TransactionRecorderCommands.PlayStep, Text = UIStrings.MenuPlayStep, IconSource = "{lookPlayStepImage}" },
						new ToolBarItemViewModel() { Name = "tbTransStop", Command = TransactionRecorderCommands.Stop, Text = UIStrings.MenuStopTransaction, IconSource = "{lookStopImage}" },
						new SeparatorViewModel() { Name = "tbTransSep2"},
						StartRecordingToolBarItem,
						StopRecordingToolBarItem,
						new SeparatorViewModel() { Name = "tbTransSep3"},
						new ToolBarItemViewModel() { Name = "tbCutTrans", Command = ApplicationCommands.Cut, Text = UIStrings.MenuCut, IconSource = "{lookCutImage}" },
						new ToolBarItemViewModel() { Name = "tbCopyTrans", Command = ApplicationCommands.Copy, Text = UIStrings.MenuCopy, IconSource = "{lookCopyImage}" },
						new ToolBarItemViewModel() { Name = "tbPasteTrans", Command = ApplicationCommands.Paste, Text = UIStrings.MenuPaste, IconSource = "{lookPasteImage}" },
						new SeparatorViewModel() { Name = "tbTransSep3"},
						new ToolBarItemViewModel() { Name = "tbTransAddStep", Command = TransactionRecorderCommands.AddStep, Text = UIStrings.MenuAddStepToolTip, IconSource = "{lookTransactionAddStepImage}" },
						new ToolBarItemViewModel() { Name = "tbTransAddPath", Command = TransactionRecorderCommands.AddPath, Text = UIStrings.MenuAddPathToolTip, IconSource = "{lookTransactionAddPathImage}" },
						new ToolBarItemViewModel() { Name = "tbTransAddField", Command = TransactionRecorderCommands.AddField, Text = UIStrings.MenuAddFieldToolTip, IconSource = "{lookTransactionAddFieldImage}" },
						new SeparatorViewModel() { Name = "tbTransSep4"},
						new ToolBarItemViewModel() { Name = "tbTransMoveUp", Command = TransactionRecorderCommands.MoveUp, Text = UIStrings.MenuMoveUp, IconSource = "{lookMoveUpImage}" },
						new ToolBarItemViewModel() { Name = "tbTransMoveDown", Command = TransactionRecorderCommands.MoveDown, Text = UIStrings.MenuMoveDown, IconSource = "{lookMoveDownImage}" }
					}
				};
			}
		}
		
        public PropertyGridViewModel PropertyGrid
        {
            // Created on first read; the first access normally comes from the SelectedItem setter.
            get { return m_PropertyGrid ?? (m_PropertyGrid = CreatePropertyGrid()); }
        }
		private PropertyGridViewModel CreatePropertyGrid()
        {
			// Starts with no instance; the SelectedItem setter supplies the selected model each
			// time the selection changes.
			var propertyGrid = new PropertyGridViewModel(null) {SupportsDefaultAll = false};
			propertyGrid.ValueChanged += OnPropertyGridValueChanged;
			propertyGrid.Validate += OnPropertyGridValidate;
			return propertyGrid;
        }
		private void OnPropertyGridValidate(object sender, ValidateEventArgs validateArgs)
		{
			// Assumes a selection exists, which the SelectedItem getter ensures by falling back to
			// the root.
			SelectedItem.Validate();
		}
		PropertyGridViewModel m_PropertyGrid;
		private void OnPropertyGridValueChanged(object sender, ValueChangedEventArgs valueChangedArgs)
		{
			// Tells the selected view model which property changed so its tree text can refresh,
			// then flags the transaction as changed, which enables Save and triggers the
			// unsaved-changes prompts.
			SelectedItem.InternalTriggerPropertyChanged(valueChangedArgs.PropertyName);
			EditableTransaction.Transaction.IsChanged = true;
		}

		TransactionItemViewModelBase m_SelectedItem;
		/// <summary>
		/// When nothing is selected, the getter selects the root transaction through the setter.
		/// The setter clears IsSelected on the old item before SetProperty runs, so an unchanged
		/// value skips all of this, and it then passes the new model, or null, to the property
		/// grid.
		/// </summary>
		public TransactionItemViewModelBase SelectedItem { get { return m_SelectedItem ?? (SelectedItem = Transactions.FirstOrDefault()); }
			set { if (value != m_SelectedItem)
				{
					if (m_SelectedItem != null)
						m_SelectedItem.IsSelected = false;
					if (base.SetProperty(ref m_SelectedItem, value))
					{
						if (m_SelectedItem != null)
							m_SelectedItem.IsSelected = true;
						PropertyGrid.SetInstance(m_SelectedItem?.Model);
					}
				} } 
		}
		/// <summary>
		/// Walks up from a change to its path's step, or from a path to its step. For the root or a
		/// connect or disconnect item, the result is null.
		/// </summary>
		public TransactionStepViewModel SelectedStep
		{
			get
			{
				if (SelectedItem is TransactionChangeViewModel)
				{
					return ((TransactionChangeViewModel)SelectedItem).ParentPath.ParentStep;
				}
				else if (SelectedItem is TransactionPathViewModel)
				{
					return ((TransactionPathViewModel)SelectedItem).ParentStep;
				}
				else
				{
					return SelectedItem as TransactionStepViewModel;
				}
			}
		}
		/// <summary>
		/// With a step selected, the result is that step's last path, or null if it has none.
		/// Recording and pasting a change therefore go to the newest path of the selected step.
		/// </summary>
		public TransactionPathViewModel SelectedPath
		{
			get
			{
				if (SelectedItem is TransactionChangeViewModel)
				{
					return ((TransactionChangeViewModel)SelectedItem).ParentPath;
				}
				else if (SelectedItem is TransactionPathViewModel)
				{
					return (TransactionPathViewModel)SelectedItem;
				}
				else
				{
					var step = SelectedStep;
					if ((step?.Paths.Count??0)>0)
					{
						return step.Paths.Last();
					}
					return null;
				}
			}
		}

		public event EventHandler<System.ComponentModel.CancelEventArgs> WindowClosing;
		public event EventHandler<WindowClosedEventArgs> WindowClosed;

		public bool IsWindowClosed { get; protected set; }

		/// <summary>
		/// Closing happens in order. A window that is already closed returns true at once, any
		/// WindowClosing listener can cancel, and the user must confirm unsaved changes. Only after
		/// that are WindowClosed raised, recording stopped and a paused playback cancelled.
		/// </summary>
		public bool CloseWindow()
		{
			if (IsWindowClosed)
				return true;

			var args = new CancelEventArgs();
			WindowClosing?.Invoke(this, args);
			if (args.Cancel)
				return false;

			// Declining the prompt leaves IsWindowClosed false, so the method returns false and
			// the window stays open.
			IsWindowClosed = ConfirmUnsavedChanges("Close without saving?");
			if (IsWindowClosed)
			{
				if (WindowClosed != null)
					WindowClosed(this, new WindowClosedEventArgs());

				if (IsRecording)
					ExecuteStopRecording();
				if (ActivePlayer!=null)
				{
					ActivePlayer.Cancel();
					ActivePlayer = null;
				}
			}
			return IsWindowClosed;
		}

		/// <summary>
		/// An empty name fails at once with the mandatory message. The format and uniqueness checks
		/// both run, and the later one wins, so a name that is both invalid and duplicate reports
		/// DuplicateTransactionName. The result is true only when no message was set.
		/// </summary>
		public bool ValidateName(string name, out string errorMessage)
		{
			errorMessage = string.Empty;
			if (string.IsNullOrEmpty(name))
			{
				errorMessage = UIStrings.MandatoryTransactionName;
				return false;
			}
			if (!Validate.IsValidName(name))
			{
				errorMessage = UIStrings.InvalidTransactionName;
			}
			// Compares against the current transaction's key, so keeping the current transaction's
			// own name passes.
			if (!IsTransactionNameUnique(EditableTransaction.Transaction.Key, name))
			{
				errorMessage = UIStrings.DuplicateTransactionName;
			}
			return (String.IsNullOrEmpty(errorMessage));
		}

		/// <summary>
		/// Skips deleted transactions and the one whose key matches ordinally, then compares names
		/// ignoring case. For example, "Logon" clashes with a stored "LOGON" that has a different
		/// key. An unsaved transaction has a null key, which differs from every stored key, so
		/// every live name is checked.
		/// </summary>
		private bool IsTransactionNameUnique(String key, String name)
		{
			foreach (var transaction in Repository.Transactions.Transactions.OfType<Transaction>())
			{
				if (!transaction.IsDeleted)
				{
					if (String.CompareOrdinal(transaction.Key, key) != 0)
					{
						if (String.Compare(transaction.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
						{
							return false;
						}
					}
				}
			}
			return true;
		}

		//----------------------------------------------------------------------------------
		// New Transaction
		//----------------------------------------------------------------------------------
		private bool CanNewTransaction { get { return true; } }
		/// <summary>
		/// While recording, the host's current screen is added to the new transaction so recording
		/// carries on from there.
		/// </summary>
		private void ExecuteNewTransaction()
		{
			if (!ConfirmUnsavedChanges("Ignore existing changes?"))
				return;
			NewTransaction("");
			if (TransactionRecorder != null)
				EditableTransaction.AddActiveScreen();
		}

		//----------------------------------------------------------------------------------
		// Open Transaction
		//----------------------------------------------------------------------------------
		private void ExecuteOpenTransaction()
		{
            // Nothing opens if the user declines to discard changes.
            if (!ConfirmUnsavedChanges("Ignore existing changes?"))
				return;
			
			var originalTransactionInstance = EditableTransaction.Transaction;
			var openDialog = new OpenTransactionDialogViewModel(this, Repository.Transactions.Transactions);
			// result is the negation of the dialog outcome, so true means the dialog was cancelled
			// or closed, and false means a transaction was chosen.
			var result = (!ModalDialogService.ShowDialog(openDialog).GetValueOrDefault());
			if (!result)
			{
				// Reached only when the dialog was accepted.
				LoadTransaction(openDialog.SelectedTransaction.Name);
			}
			else if (originalTransactionInstance != EditableTransaction.Transaction && (EditableTransaction.Transaction.Key == null))
			{
				// Runs when the dialog was cancelled but EditableTransaction was replaced
				// meanwhile by an unsaved instance, for example by DeleteTransaction removing the
				// current transaction. A fresh blank transaction is then set up, and it has no
				// pending changes to prompt about.
				ExecuteNewTransaction();
			}
		}

		/// <summary>
		/// Edits a detached copy, so the stored transaction changes only on save. An unknown name
		/// leaves the current transaction as it is, and the first step is expanded so the tree
		/// shows content.
		/// </summary>
		private void LoadTransaction(string transactionName)
		{
			Transaction transaction = OpenTransaction(transactionName);
			if (null == transaction)
				return;

			EditableTransaction = new TransactionViewModel(transaction, Repository, DisplayManager);
			var firstStep = EditableTransaction.Steps.FirstOrDefault();
			if (firstStep != null) 
				firstStep.IsExpanded = true;
		}

		//----------------------------------------------------------------------------------
		// New Transaction
		//----------------------------------------------------------------------------------
		private void NewTransaction(string transactionName = "")
		{
			// A blank or whitespace name is replaced by a generated unique name. IsChanged is
			// cleared after the property assignments so that an untouched new transaction never
			// triggers the unsaved-changes prompt. Its Key stays null, which makes Save act as
			// Save As.
			var transaction = new Transaction
			{
				Name = string.IsNullOrWhiteSpace(transactionName) ? UniqueTransactionName() : transactionName,
				DateCreated = DateTime.Now
			};
			transaction.IsChanged = false;
			EditableTransaction = new TransactionViewModel(transaction, Repository, DisplayManager);
		}

		//----------------------------------------------------------------------------------
		// Create a transaction from xml
		//----------------------------------------------------------------------------------
		private Transaction LoadTransaction(XElement transactionElement)
		{
			// Builds a transaction from pasted XML and always gives it a fresh unique name. It has
			// no Key, so it counts as unsaved and cannot overwrite the transaction it was copied
			// from.
			var transaction = new Transaction();
			transaction.Load(transactionElement);
			transaction.Name = UniqueTransactionName();
			transaction.IsChanged = false;
			return transaction;
		}

		//----------------------------------------------------------------------------------
		// Open Transaction
		//----------------------------------------------------------------------------------
		private Transaction OpenTransaction(String transactionName)
		{
			// Returns null for an unknown name. Otherwise it returns a new Transaction filled by
			// CopyFrom, with DbTable and Key set explicitly so the copy stays tied to the stored
			// record for later saves.
			var transaction = (Transaction)Repository.Transactions.Find(transactionName);
			if (null == transaction)
				return null;

			var retVal = new Transaction();
			retVal.CopyFrom(transaction);
			retVal.DbTable = transaction.DbTable;
			retVal.Key = transaction.Key;
			retVal.IsChanged = false;
			return retVal;
		}

		//----------------------------------------------------------------------------------
		// Save Transaction
		//----------------------------------------------------------------------------------
		private void SaveTransaction(String transactionName)
		{
			// The start form is taken from the first step. The name is then looked up: an existing
			// stored transaction is overwritten in place, otherwise a new one is added. If Add
			// throws, a warning is shown and nothing is saved. After Save, the stored Key and
			// DbTable are copied back and IsChanged is cleared.
			var transactionRules = (TransactionRules)this.Repository.Transactions;

			if (EditableTransaction.Transaction.Steps.Count > 0)
			{
				var step = EditableTransaction.Transaction.Steps[0];
				EditableTransaction.Transaction.StartForm = step.Form;
			}

			// The lookup below uses this name, so Save As with the name of another stored
			// transaction overwrites that one.
			EditableTransaction.Transaction.Name = transactionName;
			var transaction = (Transaction)Repository.Transactions.Find(transactionName);
			if (null != transaction)
			{
				transaction.CopyFrom(EditableTransaction.Transaction);
				transaction.DateModified = DateTime.Now;
				transaction.IsChanged = true;
			}
			else
			{
				try
				{
					transaction = new Transaction();
					transaction.CopyFrom(EditableTransaction.Transaction);
					transaction.DateCreated = transaction.DateModified = DateTime.Now;
					transaction.IsChanged = true;
					transactionRules.Add(transaction);
				}
				catch (Exception exception)
				{
					MessageBoxService.Show(exception.Message, TransactionRecorderStrings.RECORDERTITLE, MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}
			}
			transactionRules.Save();
			// The editable copy takes the stored record's identity, so later saves update that
			// record and CanSaveTransaction now depends on IsChanged.
			EditableTransaction.Transaction.DbTable = transaction.DbTable;
			EditableTransaction.Transaction.Key = transaction.Key;
			EditableTransaction.Transaction.IsChanged = false;
		}

		//----------------------------------------------------------------------------------
		// Delete Transaction
		//----------------------------------------------------------------------------------
		public bool DeleteTransaction(String name)
		{
			// Returns false when no stored transaction has that name. If the current transaction
			// is the one being deleted, it is first replaced by a new blank transaction.
			var transactionRules = (TransactionRules)this.Repository.Transactions;
			var transaction = (Transaction)Repository.Transactions.Find(name);
			if (null == transaction)
				return false;

			if (EditableTransaction.Transaction.Name == transaction.Name)
				NewTransaction();

			transactionRules.Delete(transaction);
			return true;
		}

		//----------------------------------------------------------------------------------
		// Generate a unique name for a new transaction
		//----------------------------------------------------------------------------------
		private string UniqueTransactionName()
		{
			// Generates a name that is not among the stored names, based on "New Transaction" and
			// using " ({0})" as the format for the distinguishing suffix.
			return UniqueNameGenerator.NextUniqueName(
				from transaction in Repository.Transactions.Transactions select transaction.Name,
				"New Transaction", " ({0})");
		}

		//----------------------------------------------------------------------------------
		// Save Transaction
		//----------------------------------------------------------------------------------
		private bool CanSaveTransaction{ get{ return ((EditableTransaction.Transaction.Key == null) || EditableTransaction.Transaction.IsChanged) && EditableTransaction.IsValid; } }
		private bool CanSaveAsTransaction { get { return EditableTransaction.IsValid; } }

		private void ExecuteSaveTransaction()
		{
            // A transaction without a stored identity has no name slot to write to, so Save asks
            // for a name through Save As.
            if (null == EditableTransaction.Transaction.Key)
			{
				ExecuteSaveAsTransaction();
				return;
			}
            SaveTransaction(EditableTransaction.Transaction.Name);
		}
		private void ExecuteSaveAsTransaction()
		{
			// Prefills the dialog with the current name and description. On acceptance it saves
			// under the chosen name and rebuilds the view model around the same Transaction
			// object, which refreshes the tree and records the name as the last transaction.
			var dialog = new SaveAsTransactionDialogViewModel(this, MessageBoxService, ModalDialogService) {Name = EditableTransaction.Transaction.Name, Description = EditableTransaction.Transaction.Description};
			if ((ModalDialogService.ShowDialog(dialog).GetValueOrDefault()))
			{
				EditableTransaction.Transaction.Description = dialog.Description;
				SaveTransaction(dialog.Name);
                EditableTransaction = new TransactionViewModel(EditableTransaction.Transaction, Repository, DisplayManager);
			}
        }

		//----------------------------------------------------------------------------------
		// Start Recording
		//----------------------------------------------------------------------------------
		private bool CanStartRecording { get { return (false == IsRecording) && (null != EditableTransaction.Transaction); } }
		private bool CanStopRecording { get { return IsRecording; } }

		private ITransactionRecorder TransactionRecorder { get; set; }
		public bool IsRecording { get { return TransactionRecorder != null; } }

		/// <summary>
		/// Creates a recorder and subscribes to six of its events, which ExecuteStopRecording
		/// removes again. It then adds the host's current screen as a step and selects it only if
		/// AddActiveScreen reports that a step was added. IsRecording changes because
		/// TransactionRecorder is now set.
		/// </summary>
		private void ExecuteStartRecording()
		{
			TransactionRecorder = TransactionRecorderFactory();
			TransactionRecorder.ReceiveScreen += OnReceiveScreen;
			TransactionRecorder.FieldChanged += OnFieldChanged;
			TransactionRecorder.AddStep += OnStep;
			TransactionRecorder.SendScreen += OnSendScreen;
			TransactionRecorder.Connected += OnConnected;
			TransactionRecorder.Disconnected += OnDisconnected;		

			var (added, step) = EditableTransaction.AddActiveScreen();
			if (added)
				SelectedItem = step;

			OnPropertyChanged("IsRecording");
			UpdateMenuAndToolbar();
		}
		/// <summary>
		/// Does nothing when not recording, so CloseWindow can call it unconditionally. Otherwise
		/// it removes the same six handlers, disposes the recorder, clears it and refreshes the
		/// recording menu items.
		/// </summary>
		private void ExecuteStopRecording()
		{
			if (IsRecording)
			{
				TransactionRecorder.ReceiveScreen -= OnReceiveScreen;
				TransactionRecorder.FieldChanged -= OnFieldChanged;
				TransactionRecorder.AddStep -= OnStep;
				TransactionRecorder.SendScreen -= OnSendScreen;
                TransactionRecorder.Connected -= OnConnected;
                TransactionRecorder.Disconnected -= OnDisconnected;
				TransactionRecorder.Dispose();
				TransactionRecorder = null;
				OnPropertyChanged("IsRecording");
				UpdateMenuAndToolbar();
			}
		}

		//----------------------------------------------------------------------------------
		// Play Transaction
		//----------------------------------------------------------------------------------
		private bool CanPlayTransaction { get { return (false == IsRecording) && (null != EditableTransaction.Transaction); } }
		/// <summary>
		/// Runs the whole transaction: a new playback if none is paused, otherwise the paused
		/// player continues in non-stepping mode.
		/// </summary>
		private void ExecutePlayTransaction()
		{
            IsStepping = false;
            if (ActivePlayer == null)
				BeginPlayingTransaction();
            else
				ContinuePlayingTransaction();
		}

		//----------------------------------------------------------------------------------
		// Play Step
		//----------------------------------------------------------------------------------
		private bool CanPlayStep { get { return (false == IsRecording) && (null != EditableTransaction.Transaction); } }
		/// <summary>
		/// Same as Play, but in stepping mode, so the player pauses and leaves ActivePlayer set for
		/// the next Play or PlayStep.
		/// </summary>
		private void ExecutePlayStep()
		{
			IsStepping = true;
			if (ActivePlayer == null)
				BeginPlayingTransaction();
			else
				ContinuePlayingTransaction();
		}

		//----------------------------------------------------------------------------------
		// Stop Transaction
		//----------------------------------------------------------------------------------
		private bool CanStopTransaction { get { return (ActivePlayer != null); } }
		/// <summary>
		/// Only signals cancellation. ActivePlayer is not cleared here; the finally block of
		/// PlayTransaction clears it once the player reports IsFinished.
		/// </summary>
		private void ExecuteStopTransaction()
		{
			if (ActivePlayer != null)
				ActivePlayer.Cancel();
		}

		//----------------------------------------------------------------------------------
		// Merge transaction data with user input
		//----------------------------------------------------------------------------------
		private bool MergeTransactionDataWithUserInput(Transaction transaction, TransactionData playerData)
		{
			// Shows the input dialog prefilled by the caller, and only an explicit false result
			// cancels; a null result proceeds. On acceptance, each dialog input value is written
			// into playerData by name.
			var playDialog = new PlayTransactionDialogViewModel(transaction);
			var result = (ModalDialogService.ShowDialog(playDialog)==false);
			if (result)
				return false;
			foreach (var input in playDialog.Inputs)
				playerData.SetInputValue(input.Name, input.Value);
			return true;
		}

		private TransactionData m_PreviousPlayerData = null;
		/// <summary>
		/// Builds the inputs from the transaction's current input field names. Each input starts
		/// empty and takes last run's value when the names match exactly. For example, last inputs
		/// {User="abc", Old="x"} and fields [User, Pin] give {User="abc", Pin=""}, and Old is
		/// dropped. The result is kept to prefill the next run.
		/// </summary>
		private TransactionData GetPlayerData(Transaction transaction)
		{
			var oldData = m_PreviousPlayerData ?? new TransactionData();
			m_PreviousPlayerData = new TransactionData();
			foreach (var fieldName in transaction.InputFieldNames)
			{
				m_PreviousPlayerData.SetInputValue(fieldName, string.Empty);
				foreach (var input in oldData.Inputs)
				{
					if (fieldName == input.Key)
					{
						m_PreviousPlayerData.SetInputValue(fieldName, input.Value);
						break;
					}
				}
			}
			return m_PreviousPlayerData;
		}

		//----------------------------------------------------------------------------------
		// Play a transaction from the beginning
		//----------------------------------------------------------------------------------
		void BeginPlayingTransaction()
		{
			Transaction transaction = EditableTransaction.Transaction;
			TransactionData playerData = GetPlayerData(transaction);
			// The input dialog is shown only when the transaction declares inputs. Cancelling it
			// returns before any player is created.
			if (transaction.InputFieldNames.Any())
				if (!MergeTransactionDataWithUserInput(transaction, playerData))
					return;

			PlayTransaction(transaction, playerData);
		}

		//----------------------------------------------------------------------------------
		// Continue to play a transaction that we previously stopped
		//----------------------------------------------------------------------------------
		private void ContinuePlayingTransaction()
		{
			// Status and selection updates for the resumed part arrive through the StepConnect,
			// StepDisconnect and StepChanged handlers attached in PlayTransaction.
			ActivePlayer.IsStepping = IsStepping;
			ActivePlayer.Continue();
		}

		//----------------------------------------------------------------------------------
		// Play the transaction and clean up
		//----------------------------------------------------------------------------------
		void PlayTransaction(Transaction transaction, TransactionData transactionData)
		{
			// The status tab is shown first. A player is created and wired only when none exists,
			// and its lambda handlers are never removed, since the player is dropped once it
			// finishes.
			SelectedTabIndex = StatusTab;
            if (ActivePlayer == null)
            {
	            ClearStatusMessages();

	            // The root is marked as playing; the step handlers later mark the individual
	            // items.
	            SelectedItem = EditableTransaction;
				if (SelectedItem!=null) 
					SelectedItem.IsPlaying = true;

                ActivePlayer = TransactionPlayerFactory();
                ActivePlayer.StepConnect += (sender, args) => { OnPlayStepConnect(); };
                ActivePlayer.StepDisconnect += (sender, args) => { OnPlayStepDisconnect(); };
                ActivePlayer.StepChanged += (sender, args) => { OnPlayStepChanged(args.Step, args.WasSkipped); };
            }

			try
			{
				ActivePlayer.IsStepping = IsStepping;
				ActivePlayer.Play(transaction, transactionData);
				// When Play returns unfinished, as in stepping mode, nothing is reported here and
				// the player is kept for Continue.
				if (ActivePlayer?.IsFinished ?? false)
				{
					// A user stop turns the last step row into the Stopped icon before the stopped
					// message is added.
					if (ActivePlayer.WasStoppedByUser)
					{
						ChangePreviousStatus(MessageImage.Stopped);
						AddStatusMessage(MessageImage.Stopped, UIStrings.TransactionStopped);
					}
					else
					{
						AddStatusMessage(MessageImage.Finished, TransactionRecorderStrings.TRANSACTIONFINISHED);
						// Each output becomes "\n\tName=\"value\"". The string overload of
						// AddStatusMessage splits on '\n' and drops the empty first piece, so
						// every output gets its own row.
						var buff = new StringBuilder();
						foreach (KeyValuePair<String, String> output in transactionData.Outputs)
						{
							buff.Append("\n\t" + output.Key + "=\"" + output.Value + "\"");
						}
						AddStatusMessage(buff.ToString());
					}
					// An empty message adds no row but still selects the status tab.
					AddStatusMessage("");
				}
			}
			catch (NewlookRuntimeException exception)
			{
				ChangePreviousStatus(MessageImage.Error);
				AddStatusMessage(MessageImage.Error, exception.Message);
				MessageBoxService.Show(exception.Message, TransactionRecorderStrings.RECORDERTITLE, MessageBoxButton.OK, MessageBoxImage.Warning);
			}
			finally
			{
				// After a finish, or after an error that ended playback, the selection's playing
				// flag is cleared and the player is released, so the next Play starts over. The
				// menu is refreshed in every case.
				if (ActivePlayer?.IsFinished ?? false)
				{
					if (SelectedItem!=null)
						SelectedItem.IsPlaying = false;
					ActivePlayer = null;
				}
				UpdateMenuAndToolbar();
			}
		}

		/// <summary>
		/// Asks only when the transaction has unsaved changes; any answer other than OK stops the
		/// caller.
		/// </summary>
		private bool ConfirmUnsavedChanges(string message)
		{
			if (EditableTransaction.Transaction.IsChanged)
				if (MessageBoxResult.OK != MessageBoxService.Show(message, UIStrings.TransactionRecorder, MessageBoxButton.OKCancel))
					return false;
			return true;
		}

		/// <summary>
		/// The selection predicates below test the runtime type of SelectedItem, which decides
		/// which commands are enabled.
		/// </summary>
		private bool IsTransactionSelected  {get { return SelectedItem is TransactionViewModel; }}
        private bool IsConnectOrDisconnectSelected { get { return SelectedItem is TransactionConnectViewModel || SelectedItem is TransactionDisconnectViewModel; } }
        private bool IsStepSelected   {get { return SelectedItem is TransactionStepViewModel; }}
		private bool IsPathSelected   {get { return SelectedItem is TransactionPathViewModel; }}
        private bool IsChangeSelected { get { return SelectedItem is TransactionChangeViewModel; } }

		//----------------------------------------------------------------------------------
		// Building Transactions
		//----------------------------------------------------------------------------------
		private bool CanDelete { get { return IsConnectOrDisconnectSelected || IsStepSelected || IsPathSelected || IsChangeSelected; } }
        private bool CanAddStep { get { return IsTransactionSelected || IsStepSelected || IsPathSelected || IsChangeSelected; } }
		private bool CanAddPath { get { return IsStepSelected || IsPathSelected || IsChangeSelected; } }
		/// <summary>
		/// A step qualifies only with exactly one path, because that is the only case
		/// ExecuteAddField can resolve to a path from a step.
		/// </summary>
		private bool CanAddField { get { return IsPathSelected || IsChangeSelected || (IsStepSelected && (SelectedStep.Paths.Count == 1)); } }
        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, each item kind is cast only after its own type
        /// test succeeds, and the item's own CanMoveUp flag decides. CanMoveDown follows the same
        /// pattern.
        /// </summary>
        private bool CanMoveUp { get { return IsStepSelected && ((TransactionStepViewModel)SelectedItem).CanMoveUp || IsPathSelected && ((TransactionPathViewModel)SelectedItem).CanMoveUp || IsChangeSelected && ((TransactionChangeViewModel)SelectedItem).CanMoveUp;  } }
        private bool CanMoveDown { get { return IsStepSelected && ((TransactionStepViewModel)SelectedItem).CanMoveDown || IsPathSelected && ((TransactionPathViewModel)SelectedItem).CanMoveDown || IsChangeSelected && ((TransactionChangeViewModel)SelectedItem).CanMoveDown; } }
		/// <summary>
		/// Tab indices bound to SelectedTabIndex: 0 is the property grid and 1 is the status list.
		/// </summary>
		private const int PropertiesTab = 0;
		private const int StatusTab = 1; 
		public int m_SelectedTabIndex;
		public int SelectedTabIndex
        {
			get { return m_SelectedTabIndex; }
			set { base.SetProperty(ref m_SelectedTabIndex, value); }
        }

		/// <summary>
		/// Removes the selected item and then selects a neighbour: the item now at the same index,
		/// the new last item when the last one was removed, or the parent when the list is empty.
		/// For example, deleting B from steps [A,B,C] selects C, and deleting C then selects B.
		/// </summary>
		private void ExecuteDelete()
        {
            // Deleting the connect item only clears the flag; the first step, or the root if there
            // are no steps, becomes the selection.
            if (SelectedItem is TransactionConnectViewModel connectViewModel)
            {
                EditableTransaction.DoesConnect = false;
                if (connectViewModel.ParentTransaction.Steps.Any())
                    SelectedItem = connectViewModel.ParentTransaction.Steps.FirstOrDefault();
                else
                    SelectedItem = connectViewModel.ParentTransaction;
            }
            else if (SelectedItem is TransactionDisconnectViewModel disconnectViewModel)
            {
                EditableTransaction.DoesDisconnect = false;
                if (disconnectViewModel.ParentTransaction.Steps.Any())
                    SelectedItem = disconnectViewModel.ParentTransaction.Steps.LastOrDefault();
                else
                    SelectedItem = disconnectViewModel.ParentTransaction;
            }
            else if (SelectedItem is TransactionStepViewModel stepViewModel)
            {
				// The index and last-item test are captured before removal, because removal shifts
				// the list.
				var stepIndex = stepViewModel.ParentTransaction.Steps.IndexOf(stepViewModel);
				var isLast = stepViewModel.ParentTransaction.Steps.LastOrDefault()==stepViewModel;
				EditableTransaction.RemoveStep(stepViewModel);
				// The start form follows whichever step is now first, and it is emptied when no
				// steps remain.
				if (EditableTransaction.Transaction.Steps.Count == 0)
                {
					EditableTransaction.Transaction.StartForm = "";
				}
                else
                {
					EditableTransaction.Transaction.StartForm = EditableTransaction.Transaction.Steps[0].Form;
				}
                if (!stepViewModel.ParentTransaction.Steps.Any())
					SelectedItem = stepViewModel.ParentTransaction;
				else if (isLast)
					SelectedItem = stepViewModel.ParentTransaction.Steps.LastOrDefault();
				else
					SelectedItem = stepViewModel.ParentTransaction.Steps[stepIndex];
            }
            else if (SelectedItem is TransactionPathViewModel pathViewModel)
            {
				var pathIndex = pathViewModel.ParentStep.Paths.IndexOf(pathViewModel);
				var isLast = pathViewModel.ParentStep.Paths.LastOrDefault()==pathViewModel;
                pathViewModel.ParentStep.RemovePath(pathViewModel);
                if (!pathViewModel.ParentStep.Paths.Any())
					SelectedItem = pathViewModel.ParentStep;
				else if (isLast)
					SelectedItem = pathViewModel.ParentStep.Paths.LastOrDefault();
				else
					SelectedItem = pathViewModel.ParentStep.Paths[pathIndex];
			}
            else if (SelectedItem is TransactionChangeViewModel changeViewModel)
            {
				var changeIndex = changeViewModel.ParentPath.Changes.IndexOf(changeViewModel);
				var isLast = changeViewModel.ParentPath.Changes.LastOrDefault()==changeViewModel;
				changeViewModel.ParentPath.RemoveChange(changeViewModel);
                if (!changeViewModel.ParentPath.Changes.Any())
					SelectedItem = changeViewModel.ParentPath;
				else if (isLast)
					SelectedItem = changeViewModel.ParentPath.Changes.LastOrDefault();
				else
					SelectedItem = changeViewModel.ParentPath.Changes[changeIndex];
			}
        }

		/// <summary>
		/// Adds a step with an empty name and selects it; AddStep on the view model decides where
		/// it goes.
		/// </summary>
		private void ExecuteAddStep()
		{
			var step = EditableTransaction.AddStep("");
			SelectedItem = step;
		}
		/// <summary>
		/// Resolves the owning step from a step, path or change selection. With any other
		/// selection, nothing happens.
		/// </summary>
		private void ExecuteAddPath()
		{
			TransactionStepViewModel stepViewModel = SelectedItem as TransactionStepViewModel;
			if(stepViewModel == null)
			{
				TransactionPathViewModel pathViewModel = SelectedItem as TransactionPathViewModel;
				if (pathViewModel != null)
					stepViewModel = pathViewModel.ParentStep;
				else
				{
					TransactionChangeViewModel changeViewModel = SelectedItem as TransactionChangeViewModel;
					if (changeViewModel != null)
						stepViewModel = changeViewModel.ParentPath.ParentStep;
				}
			}
			if (stepViewModel != null)
			{
				var path = stepViewModel.AddPath();
				SelectedItem = path;
			}
		}
		/// <summary>
		/// Resolves the target path from a path, from a change's parent, or from a step's only
		/// path, and selects it, because OnAddFieldSelected reads the path back from SelectedItem.
		/// A field passed as the command parameter is added at once with a null cell; otherwise the
		/// picker overlay is shown and the handler runs when the user picks.
		/// </summary>
		private void ExecuteAddField(IField field)
		{
			TransactionPathViewModel pathViewModel = SelectedItem as TransactionPathViewModel;
			if (pathViewModel == null)
			{
				TransactionChangeViewModel changeViewModel = SelectedItem as TransactionChangeViewModel;
				if (changeViewModel != null)
					pathViewModel = changeViewModel.ParentPath;
				else
				{
					TransactionStepViewModel stepViewModel = SelectedItem as TransactionStepViewModel;
					if (stepViewModel != null && stepViewModel.Paths.Count == 1)
						pathViewModel = stepViewModel.Paths[0];
				}
			}
			if (pathViewModel != null) 
			{
				SelectedItem = pathViewModel;
				if (field != null)
				{
					OnAddFieldSelected(this, new SelectFieldEventArgs(field, null));
				}
				else
				{
					var addFieldDialog = new SelectFieldOverlayViewModel();
					Session.OverlayView = addFieldDialog;
					addFieldDialog.FieldSelected+=OnAddFieldSelected;
				}
			}
		}

        /// <summary>
        /// Closes the overlay before anything else. A null field means nothing was picked. The
        /// change is added only if the selection is still a path, and the new change, the last in
        /// that path, is then selected.
        /// </summary>
        private void OnAddFieldSelected(object sender, SelectFieldEventArgs e)
        {
            Session.OverlayView = null;
            if (e.Field != null)
            {
                TransactionPathViewModel pathViewModel = SelectedItem as TransactionPathViewModel;
                if (pathViewModel != null)
                {
                    EditableTransaction.AddChange(pathViewModel.ParentStep, pathViewModel, (ApplicationContext.Field)e.Field, e.Cell);
                    SelectedItem = pathViewModel.Changes.LastOrDefault();
                }
            }
        }

		/// <summary>
		/// Moves the underlying model item one place in its own list and relies on CanMoveUp and
		/// CanMoveDown for the bounds. Moving a step also recomputes the start form, since the
		/// first step may have changed. Every move marks the transaction as changed.
		/// </summary>
		private void ExecuteMove(Direction direction)
		{
			var transactionItemViewModel = SelectedItem;
			var stepViewModel = transactionItemViewModel as TransactionStepViewModel;
			var pathViewModel = transactionItemViewModel as TransactionPathViewModel;
            var changeViewModel = transactionItemViewModel as TransactionChangeViewModel;
            if (stepViewModel != null)
			{
				int oldStepIndex = EditableTransaction.Transaction.Steps.IndexOf(stepViewModel.Step);
				if (direction == Direction.Down)
				{
					EditableTransaction.Transaction.MoveStep(stepViewModel.Step, oldStepIndex + 1);
				}
				else
				{
					EditableTransaction.Transaction.MoveStep(stepViewModel.Step, oldStepIndex - 1);
				}
				EditableTransaction.Transaction.StartForm = EditableTransaction.Transaction.Steps[0].Form;
				EditableTransaction.Transaction.IsChanged = true;
			}
			else if (pathViewModel != null)
			{
				int oldPathIndex = pathViewModel.ParentStep.Step.Paths.IndexOf(pathViewModel.Path);
				if (direction == Direction.Down)
				{
					pathViewModel.ParentStep.Step.MovePath(pathViewModel.Path, oldPathIndex + 1);
				}
				else
				{
					pathViewModel.ParentStep.Step.MovePath(pathViewModel.Path, oldPathIndex - 1);
				}
				EditableTransaction.Transaction.IsChanged = true;
			}
			else if (changeViewModel != null)
			{
				int oldChangeIndex = changeViewModel.ParentPath.Path.Changes.IndexOf(changeViewModel.Change);
				if (direction == Direction.Down)
				{
					changeViewModel.ParentPath.Path.MoveChange(changeViewModel.Change, oldChangeIndex + 1);
				}
				else
				{
					changeViewModel.ParentPath.Path.MoveChange(changeViewModel.Change, oldChangeIndex - 1);
				}
				EditableTransaction.Transaction.IsChanged = true;
			}
		}

		/// <summary>
		/// ICommandSink entry points used by the view; both forward to CommandSink, which reports
		/// through handled whether the command is registered.
		/// </summary>
		public bool CanExecuteCommand(ICommand command, object parameter, out bool handled)
		{
			return CommandSink.CanExecuteCommand(command, parameter, out handled);
		}

		public void ExecuteCommand(ICommand command, object parameter, out bool handled)
		{
			CommandSink.ExecuteCommand(command, parameter, out handled);
		}

		/// <summary>
		/// The root can be cut, but ExecuteDelete has no branch for it, so cutting the root only
		/// copies it.
		/// </summary>
		private bool CanCut { get { return SelectedItem is TransactionViewModel || SelectedItem is TransactionStepViewModel || SelectedItem is TransactionPathViewModel || SelectedItem is TransactionChangeViewModel; } }
		private void ExecuteCut()
		{
			ExecuteCopy();
			ExecuteDelete();
		}

		private bool CanCopy { get { return SelectedItem is TransactionViewModel || SelectedItem is TransactionStepViewModel || SelectedItem is TransactionPathViewModel || SelectedItem is TransactionChangeViewModel; } }
		/// <summary>
		/// Puts the selected model on the clipboard as XML text. The root element name is what
		/// ExecutePaste uses to decide what the text is.
		/// </summary>
		private void ExecuteCopy()
		{
			TransactionViewModel transactionViewModel = SelectedItem as TransactionViewModel;
			if (transactionViewModel != null)
				Clipboard.SetText(transactionViewModel.Transaction.ToXElement().ToString(), TextDataFormat.PlainText);

			TransactionStepViewModel stepViewModel = SelectedItem as TransactionStepViewModel;
			if (stepViewModel != null)
				Clipboard.SetText(stepViewModel.Step.ToXElement().ToString(), TextDataFormat.PlainText);

			TransactionPathViewModel pathViewModel = SelectedItem as TransactionPathViewModel;
			if (pathViewModel != null)
				Clipboard.SetText(pathViewModel.Path.ToXElement().ToString(), TextDataFormat.PlainText);

			TransactionChangeViewModel changeViewModel = SelectedItem as TransactionChangeViewModel;
			if (changeViewModel != null)
				Clipboard.SetText(changeViewModel.Change.ToXElement().ToString(), TextDataFormat.PlainText);
		}

		/// <summary>
		/// Checks only that plain text exists and that the selection is suitable; the text is not
		/// parsed until paste.
		/// </summary>
		private bool CanPaste { get { if (!Clipboard.ContainsText(TextDataFormat.PlainText))
					return false;
				if (SelectedItem is TransactionViewModel
					|| SelectedItem is TransactionStepViewModel
					|| (SelectedItem is TransactionPathViewModel && SelectedStep != null)
					|| (SelectedItem is TransactionChangeViewModel && SelectedStep != null && SelectedPath != null))
					return true;
				return false;
			} }
		private void ExecutePaste()
		{
			// Text that is not well-formed XML throws while loading, and TrapExceptions reports
			// the error.
			using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(Clipboard.GetText(TextDataFormat.PlainText))))
			{
				XDocument document = XDocument.Load(reader);
				// A pasted transaction replaces the current one after the unsaved-changes prompt.
				// It gets a fresh unique name, and while recording the host's current screen is
				// appended.
				if (document.Root?.Name == "Transaction")
				{
                    if (!ConfirmUnsavedChanges("Ignore existing changes?"))
						return;
					Transaction transaction = LoadTransaction(document.Root);
					EditableTransaction = new TransactionViewModel(transaction, Repository, DisplayManager);
					if (IsRecording)
						EditableTransaction.AddActiveScreen();
				}

				if (document.Root?.Name == "Step")
				{
					var step = EditableTransaction.AddStep(document.Root);
					SelectedItem = step;
				}
				
				// A pasted path goes to the selected step, or to the owning step of a selected
				// path or change, and is not selected afterwards.
				if (document.Root?.Name == "Path" && SelectedStep != null)
				{
					SelectedStep.AddPath(document.Root);
				}
				// A pasted change goes to SelectedPath, which for a selected step is that step's
				// last path; without a path, the paste does nothing.
				if ((document.Root?.Name == "Literal" || document.Root?.Name == "Input" || document.Root?.Name == "Output") && SelectedStep != null && SelectedPath != null)
				{
					EditableTransaction.AddChange(SelectedStep, SelectedPath, document.Root);
				}
			}
		}

		/// <summary>
		/// Selects the connect item, if the transaction has one, and flags it as playing. The
		/// string overload of AddStatusMessage marks any still-running row as completed before
		/// adding the connect row.
		/// </summary>
		private void OnPlayStepConnect()
		{
            SelectedItem = EditableTransaction.Items.FirstOrDefault(item => item is TransactionConnectViewModel);
            if (SelectedItem != null)
				SelectedItem.IsPlaying = true;
			AddStatusMessage(TransactionRecorderStrings.CONNECTSTEP);
			UpdateMenuAndToolbar();
		}
		private void OnPlayStepDisconnect()
		{
			SelectedItem = EditableTransaction.Items.FirstOrDefault(item => item is TransactionDisconnectViewModel);
            if (SelectedItem != null)
				SelectedItem.IsPlaying = true;
			AddStatusMessage(TransactionRecorderStrings.DISCONNECTSTEP);
			UpdateMenuAndToolbar();
		}
		/// <summary>
		/// The player's step is matched to the first view model step with the same name, and
		/// unknown or null steps are ignored. A skip turns the previous row into the skipped icon
		/// first, so the completion check in AddStatusMessage no longer sees an in-progress row and
		/// leaves that icon in place.
		/// </summary>
		private void OnPlayStepChanged(TransactionStep currentStep, bool wasSkipped)
		{
			if (currentStep == null)
				return;
			var stepWithName = EditableTransaction.Steps.FirstOrDefault(step => currentStep.Name == step.Name);
			if (stepWithName == null)
				return;

            if (wasSkipped)
			    ChangePreviousStatus(MessageImage.StepSkipped);

			SelectedItem = stepWithName;
			SelectedItem.IsPlaying = true;
			string message = UIStrings.TransactionStep + ": " + currentStep.Name;
			AddStatusMessage(message);
            UpdateMenuAndToolbar();
		}

		/// <summary>
		/// Splits the text on '\n' and drops blank lines. The first kept line gets the in-progress
		/// icon, marks the previous in-progress row as completed, and becomes the last status row.
		/// Later lines have no icon. For example, "Step: A\nmore" adds [InProgress "Step: A"] and
		/// [None "more"], and the next message turns "Step: A" into StepCompleted.
		/// </summary>
		private void AddStatusMessage(string message)
		{
			int lineCount = 0;
			while (!string.IsNullOrWhiteSpace(message))
			{
				string line;
				int delimiterIndex = message.IndexOf('\n');
				if (delimiterIndex >= 0)
				{
					line = message.Substring(0, delimiterIndex);
					message = message.Remove(0, delimiterIndex + 1);
				}
				else
				{
					line = message;
					message = "";
				}

				
				if (!string.IsNullOrWhiteSpace(line))
				{
					var image = MessageImage.InProgress;
					if (lineCount > 0)
						image = MessageImage.None;
					AddStatusMessage(image, line, lineCount == 0);
					if (lineCount == 0)
						m_LastStatusMessageIndex = m_StatusMessages.Count - 1;
					lineCount++;
				}
			}
			// Switches to the status tab even when no row was added.
			SelectedTabIndex = StatusTab;
		}

		/// <summary>
		/// When asked, it first marks the row at m_LastStatusMessageIndex as completed if that row
		/// is still in progress. It never moves that index itself, so rows added here cannot be
		/// updated later by ChangePreviousStatus.
		/// </summary>
		private void AddStatusMessage(MessageImage image, string message, bool updatePreviousStatus=true)
		{
			if (updatePreviousStatus && m_LastStatusMessageIndex >= 0 && m_LastStatusMessageIndex < m_StatusMessages.Count && m_StatusMessages[m_LastStatusMessageIndex].Image == MessageImage.InProgress)
				ChangePreviousStatus(MessageImage.StepCompleted);
			m_StatusMessages.Add(new StatusMessage { Image = image, Message = message });
		}

		/// <summary>
		/// Does nothing when there is no tracked row, such as right after ClearStatusMessages.
		/// </summary>
		private void ChangePreviousStatus(MessageImage image)
		{
			if (m_LastStatusMessageIndex >= 0 && m_LastStatusMessageIndex < m_StatusMessages.Count)
			{
				m_StatusMessages[m_LastStatusMessageIndex].Image = image;
			}
		}

		/// <summary>
		/// The index is reset with the list so it never points past the end.
		/// </summary>
		private void ClearStatusMessages()
		{
			m_StatusMessages.Clear();
			m_LastStatusMessageIndex = -1;
		}

		/// <summary>
		/// Each screen received while recording moves the selection to the newest step for that
		/// screen.
		/// </summary>
		private void OnReceiveScreen(object sender, ScreenEventArgs args)
		{
			ApplicationContext.Screen screen = (ApplicationContext.Screen)args.Screen;
			SynchroniseSelectedStep(screen);
		}

		/// <summary>
		/// The selection is synchronised first because AddChange writes into SelectedStep and
		/// SelectedPath.
		/// </summary>
		private void OnFieldChanged(object sender, FieldChangedEventArgs args)
		{
			ApplicationContext.Field changedField = args.Field;
			SynchroniseSelectedStep(changedField);
			AddChange(changedField, args.State);
		}

		/// <summary>
		/// Decides whether a new host screen becomes a new step. A screen with the same form as the
		/// last step is ignored when that step has no paths, or when its first path has no AID key.
		/// A new step is then linked from the previous step.
		/// </summary>
		private void OnStep(object sender, AddStepEventArgs args)
		{
			var screen = args.Screen; 
			TransactionStep previousStep = null;
			Transaction transaction = EditableTransaction.Transaction;
			if (transaction.Steps.Count > 0)
			{
				previousStep = transaction.Steps.Last();
				// Are we adding a duplicate screen ?
				if (null != screen.ScreenID && screen.ScreenID.Name == previousStep.Form)
				{
					// Was the previous step added due to a field change on the current screen ?
					if (previousStep.Paths.Count == 0)
						return;
					TransactionPath path = previousStep.Paths.FirstOrDefault();
					// Was the previous path entered via field entry, such as a date field on the same screen causing an exit when valid ?
					if (path == null || String.IsNullOrEmpty(path.AidKey))
						return;
				}
			}

			// AddStep on the view model can decline the screen, and in that case nothing is
			// selected or linked.
			var step = EditableTransaction.AddStep(screen);
			if (step == null)
				return;

			SelectedItem = step;
			if (previousStep != null)
			{
				// Are we advancing from the previous screen using another path ?
				foreach (TransactionPath otherPath in previousStep.Paths)
				{
					if (String.IsNullOrEmpty(otherPath.NextStep) || otherPath.NextStep == step.Name)
					{
						otherPath.NextStep = step.Name;
						if (!String.IsNullOrEmpty(otherPath.AidKey))
							break; // No, do nothing.
						otherPath.AidKey = "Auto Advance";
						break;
					}
				}
			}
		}

		/// <summary>
		/// When the host screen is sent, the selected path's changes are refreshed from the live
		/// fields, its AID key is set from the key pressed, and the cursor position is stored.
		/// Without a selected path, nothing is recorded.
		/// </summary>
		private void OnSendScreen(object sender, SendScreenEventArgs args)
		{
			ApplicationContext.Screen screen = (ApplicationContext.Screen)args.Screen;
			VirtualKey key = args.Key;
			TransactionPath path = SelectedPath?.Path;
			if (path == null)
				return;
			int cursorPosition = screen.HostScreen.CursorPosition;
			foreach (TransactionChange change in path.Changes)
			{
				// A field is found by row and column, then by ID, and finally by name; a match by
				// name also updates the stored FieldID.
				var field = screen.FindFieldByRowCol(change.Row, change.Column) ?? screen.FindFieldById((uint)change.FieldID);
				if (field == null)
				{
					field = screen.FindFieldByName(change.Name);
					if (field!=null)
						change.FieldID = field.ID;
				}
				if (field != null)
				{
					TransactionChangeViewModel changeViewModel = SelectedPath.Changes.FirstOrDefault(item => item.Change == change);
					if (changeViewModel != null)
						EditableTransaction.UpdateChange(changeViewModel, (ApplicationContext.Field)field, null);
				}
			}
			path.AidKey = VirtualKeyDescriptions.ToString(key);
			ApplicationContext.Field endField = screen.FindFieldByOffset(cursorPosition);
			// Enter on an auto-enter field filled to its full length is recorded as "Auto Advance"
			// instead of the Enter key.
			if (endField?.HostField?.FieldFormatWord.IsAutoEnter == true)
			{
				if (key.Equals(VirtualKey.Enter) && endField.HostField.Length == endField.HostText.Length)
				{
					// Mark the AID as auto advance
					path.AidKey = "Auto Advance";
				}
			}
			// Converts the linear cursor offset to 1-based "row,column". For example, with 80
			// columns, offset 165 gives 165/80+1=3 and 165%80+1=6, so "3,6".
			path.HostCursor = string.Format("{0},{1}", cursorPosition / (screen.PsCols) + 1, cursorPosition % (screen.PsCols) + 1);
		}

		/// <summary>
		/// Marks the transaction as starting with a connect and stores the connection text. The
		/// first step is then selected, or the root is selected by default when there are no steps.
		/// </summary>
		private void OnConnected(object sender, ConnectedEventArgs args)
        {
            EditableTransaction.DoesConnect = true;
            EditableTransaction.Connection = args.Connection.ToString();
            SelectedItem = EditableTransaction.Steps.FirstOrDefault();
        }

        /// <summary>
        /// Marks a closing disconnect and selects the last step; with no steps, the getter falls
        /// back to the root.
        /// </summary>
        private void OnDisconnected(object sender, EventArgs e)
        {
            EditableTransaction.DoesDisconnect = true;
            SelectedItem = EditableTransaction.Steps.LastOrDefault();
        }

		/// <summary>
		/// LastOrDefault picks the most recent step for the form, so a screen visited more than
		/// once maps to its latest step. A screen without an ID leaves the selection as it is.
		/// </summary>
		private void SynchroniseSelectedStep(ApplicationContext.Screen screen)
		{
			if (null != screen?.ScreenID)
			{
				TransactionStepViewModel stepViewModel = EditableTransaction.Steps.LastOrDefault(step => step.Step?.Form == screen.ScreenID.Name);
				if (stepViewModel != null)
					SelectedItem = stepViewModel;
			}
		}

		/// <summary>
		/// Acts only when a step is selected and the field's screen belongs to a different form. It
		/// then searches the steps from the end and selects the newest step with that form.
		/// </summary>
		private void SynchroniseSelectedStep(ApplicationContext.Field changedField)
		{
			TransactionStepViewModel currentStep = SelectedStep;
			if (currentStep != null)
				if (null != changedField.Screen.ScreenID && changedField.Screen.ScreenID.Name != currentStep.Step.Form)
				{
					foreach (TransactionStepViewModel step in EditableTransaction.Steps.Reverse())
						if (changedField.Screen.ScreenID.Name == step.Step.Form)
						{
							SelectedItem = step;
							currentStep = step;
							break;
						}
				}
		}

		/// <summary>
		/// A change is recorded only if a step and a path are both resolved, so field edits on a
		/// step without paths are dropped. If the resulting change is already selected, the setter
		/// would not refresh the grid, so Password and Value are refreshed directly.
		/// </summary>
		private void AddChange(ApplicationContext.Field changedField, Object state)
		{
			TransactionStepViewModel stepViewModel = SelectedStep;
			if (stepViewModel == null)
				return;

			TransactionPathViewModel pathViewModel = SelectedPath;
			if (pathViewModel == null)
				return;

            TransactionChangeViewModel changeViewModel = EditableTransaction.AddChange(stepViewModel, pathViewModel, changedField, state);
            if (changeViewModel != null)
            {
                if (SelectedItem != changeViewModel)
                {
                    SelectedItem = changeViewModel;
                }
                else
                {
                    PropertyGrid.PropertyCollection.Refresh("Password");
                    PropertyGrid.PropertyCollection.Refresh("Value");
                }
            }
        }

		/// <summary>
		/// Any exception is shown in an error box and is not rethrown, so one failing command
		/// leaves the window usable.
		/// </summary>
		private void TrapExceptions(Action action)
		{
			try
			{
				action();
			}
			catch (Exception ex)
			{
                MessageBoxService.Show(ex.Message, "Unexpected error.", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Second Validate handler on the property grid; it passes the event arguments to the whole
		/// transaction's validation.
		/// </summary>
		private void OnValidate(object sender, ValidateEventArgs args)
		{
			EditableTransaction.Validate(args);
		}


		/// <summary>
		/// Playback counts as active only while a player exists that has not finished. Play and
		/// Continue swap visibility on that basis, and Start and Stop recording swap on
		/// IsRecording, in both menu and toolbar. The stop-recording toolbar toggle also shows as
		/// checked while recording.
		/// </summary>
		private void UpdateMenuAndToolbar()
		{
			bool isPlaying = ActivePlayer?.IsFinished == false;
			PlayMenuItem.IsVisible = !isPlaying;
			PlayToolBarItem.IsVisible = !isPlaying;
			ContinueMenuItem.IsVisible = isPlaying;
			ContinueToolBarItem.IsVisible = isPlaying;
			StartRecordingMenuItem.IsVisible = !IsRecording;
			StartRecordingToolBarItem.IsVisible = !IsRecording;
			StopRecordingMenuItem.IsVisible = IsRecording;
			StopRecordingToolBarItem.IsVisible = IsRecording;
			StopRecordingToolBarItem.IsChecked = IsRecording;
		}

		/// <summary>
		/// Toolbar counterparts of the shared menu items; UpdateMenuAndToolbar sets their
		/// visibility together with the menu items.
		/// </summary>
		private ToolBarItemViewModel PlayToolBarItem { get; } = new () { Name = "tbTransPlay", Command = TransactionRecorderCommands.Play, Text = UIStrings.MenuPlayTransaction, IconSource = "{lookStartImage}", };
		private ToolBarItemViewModel ContinueToolBarItem { get; } = new () { Name = "tbTransContinue", Command = TransactionRecorderCommands.Play, Text = UIStrings.MenuContinueTransaction, IconSource = "{lookStartImage}", IsVisible = false };
		private ToolBarItemViewModel StartRecordingToolBarItem { get; } = new () { Name = "tbTransStartRecord", Command = TransactionRecorderCommands.StartRecording, Text = UIStrings.MenuStartRecording, IconSource = "{lookRecordImage}" };
		private ToggleToolBarItemViewModel StopRecordingToolBarItem { get; } = new () { Name = "tbTransStopRecord", Command = TransactionRecorderCommands.StopRecording, Text = UIStrings.MenuStopRecording, IconSource = "{lookRecordStopImage}", IsVisible =false, IsCheckable = true };
    }
}
