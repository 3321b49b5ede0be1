/*
 * Backs an IDE editor pane for one Runnable. While the pane is active it adds File and Edit menu
 * entries, and it routes find/replace, print, delete and run/debug commands through CommandSink.
 * It also reflects the runtime client's debugger state in a DebuggerPanel and the IsReadOnly flag.
 * The constructor wires the commands and subscribes to debugger events, and Close must run to
 * unsubscribe them, unlock or reload the runnable and dispose the searcher. Model property changes
 * pass through OnModelPropertyChanged, which keeps change state, title and menu captions in step,
 * while derived classes supply the type name, line navigation and breakpoint toggling.
 */
namespace ixrinia.IDE
{
    using ixrinia.Utilities.UI;
    using System;
    using ixrinia.Utilities;
    using System.Diagnostics;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Collections.ObjectModel;
    using ixrinia.Runtime;
    using ixrinia.RuntimeClient;
    using ixrinia.Repository;
    using ixrinia.Repository.Interfaces;
    using ixrinia.Resources;
    using ixrinia.RuntimeClient.Interfaces;
    using IDebugger = ixrinia.Runtime.IDebugger;
    using IRuntimeClient = ixrinia.RuntimeClient.Interfaces.IRuntimeClient;

    public abstract partial class RunnableDetailsViewModel : DetailsViewModel
    {
        /// <summary>
        /// Static, so one instance is shared by every pane of every derived class; its Print
        /// command is bound to ShowPrintPreview by the constructor's CommandSink registration.
        /// </summary>
        private static readonly MenuItemViewModel PrintRunnableMenuItem = new MenuItemViewModel
        {
            Name = UIStrings.MenuPrintMacro,
            Command = ApplicationCommands.Print,
            IconSource = @"/ixrinia.IDE.Resources;Component/Graphics/ToolBar/Print.png"
        };

        /// <summary>
        /// AddUIElements appends this array to the File menu and RemoveUIElements passes the same
        /// array back to RemoveMenuItems.
        /// </summary>
        public static MenuItemViewModel[] FileMenuExtensions = new MenuItemViewModel[]{
            new SeparatorViewModel(),
            PrintRunnableMenuItem};

        /// <summary>
        /// IconSource values starting with "{" use the resource-key form that MessageBarImage also
        /// tests for.
        /// </summary>
        private static readonly MenuItemViewModel FindMenuItem = new MenuItemViewModel
        {
            Name = "miFind",
            Text = UIStrings.MenuFind,
            Command = MacroEditorCommands.Find,
            IconSource = @"{lookFindImage}"
        };

        /// <summary>
        /// Of the MacroEditorCommands in these menu items, this class registers handlers for Find
        /// and Replace only; the row and comment commands get no handler here.
        /// </summary>
        private static readonly MenuItemViewModel ReplaceMenuItem = new MenuItemViewModel
        {
            Name = "miReplace",
            Text = UIStrings.MenuReplace,
            Command = MacroEditorCommands.Replace,
            IconSource = @"{lookReplaceImage}"
        };

        private static readonly MenuItemViewModel FindPreviousMenuItem = new MenuItemViewModel
        {
            Name = "miFindrevious",
            Text = UIStrings.MenuFindPrevious,
            Command = MacroEditorCommands.FindPrevious,
            IconSource = @"{lookFindPreviousImage}"
        };

        private static readonly MenuItemViewModel FindNextMenuItem = new MenuItemViewModel
        {
            Name = "miFindNext",
            Text = UIStrings.MenuFindNext,
            Command = MacroEditorCommands.FindNext,
            IconSource = @"{lookFindNextImage}"
        };

        private static readonly MenuItemViewModel InsertBeforeMenuItem = new MenuItemViewModel()
        {
            Name = "miInsertRowBefore",
            Text = UIStrings.MenuInsertRowBefore,
            Command = MacroEditorCommands.InsertRowBefore,
            IconSource = @"{lookInsertRowBeforeImage}"
        };

        private static readonly MenuItemViewModel InsertRowAfterMenuItem = new MenuItemViewModel
        {
            Name = "miInsertRowAfter",
            Text = UIStrings.MenuInsertRowAfter,
            Command = MacroEditorCommands.InsertRowAfter,
            IconSource = @"{lookInsertRowAfterImage}"
        };

        private static readonly MenuItemViewModel DeleteRowMenuItem = new MenuItemViewModel
        {
            Name = "miDeleteRow",
            Text = UIStrings.MenuDeleteRow,
            Command = MacroEditorCommands.DeleteRow,
            IconSource = @"{lookDeleteRowImage}"
        };

        private static readonly MenuItemViewModel CommentRowMenuItem = new MenuItemViewModel
        {
            Name = "miCommentRow",
            Text = UIStrings.MenuCommentRow,
            Command = MacroEditorCommands.CommentRow,
            IconSource = @"{lookCommentImage}"
        };

        private static readonly MenuItemViewModel UncommentRowMenuItem = new MenuItemViewModel
        {
            Name = "miUncommentRow",
            Text = UIStrings.MenuUncommentRow,
            Command = MacroEditorCommands.UncommentRow,
            IconSource = @"{lookUncommentImage}"
        };


        /// <summary>
        /// Groups are separated in this order: search (Find, Replace, FindNext, FindPrevious), row
        /// editing (insert before, insert after, delete), then comment and uncomment.
        /// </summary>
        public static MenuItemViewModel[] EditMenuExtensions = new MenuItemViewModel[]{
            new SeparatorViewModel(),
            FindMenuItem,
            ReplaceMenuItem,
            FindNextMenuItem,
            FindPreviousMenuItem,
            new SeparatorViewModel(),
            InsertBeforeMenuItem,
            InsertRowAfterMenuItem,
            DeleteRowMenuItem,
            new SeparatorViewModel(),
            CommentRowMenuItem,
            UncommentRowMenuItem};


        #region constructors

        /// <summary>
        /// Order matters: Debugger and RunnableManager are assigned before the sub-view-models that
        /// receive them, and commands are registered before change state is computed. The debugger
        /// events are subscribed last, and Close removes those subscriptions.
        /// </summary>
        protected RunnableDetailsViewModel(IDetailsPaneViewModel detailsPane, IDeveloperRuntimeClient debugger, RunnableManager runnableManager, Runnable runnable) : base(detailsPane, runnable)
        {
            Debugger = debugger;
            RunnableManager = runnableManager;

            Runnable = runnable;

            RunnableProperties = new RunnablePropertiesViewModel(detailsPane, runnableManager, runnable);
            RunnableSearcher = new RunnableSearcherViewModel();
            DebuggerPanel = new DebuggerPanelViewModel(detailsPane, debugger, runnableManager);

            // wire up commands

            CommandSink.RegisterCommand(DeveloperCommands.DeleteRepositoryItem, (param) => CanDeleteRunnable, (param) => DeleteRunnable());
            // Print is always enabled; each execution builds a new print preview.
            CommandSink.RegisterCommand(ApplicationCommands.Print, (param) => true, (param) => ShowPrintPreview());

            CommandSink.RegisterCommand(MacroEditorCommands.Find, (param) => true, (param) => ShowFindView());
            // Replace is disabled while IsReadOnly is true, which UpdateInstructionPointer sets
            // for any debugger state other than Ready. FindClose is enabled only while the find
            // bar is visible.
            CommandSink.RegisterCommand(MacroEditorCommands.Replace, (param) => !IsReadOnly, (param) => ShowReplaceView());
            CommandSink.RegisterCommand(MacroEditorCommands.FindClose, (param) => FindVisibility == Visibility.Visible, (param) => CloseFindView());

            // Run and Debug use separate predicates, so a runtime opened in one mode blocks
            // starting in the other mode until it is closed.
            CommandSink.RegisterCommand(DebuggerCommands.RunRunnable, (param) => CanStartWithoutDebugging, (param) => StartWithoutDebugging());
            CommandSink.RegisterCommand(DebuggerCommands.DebugRunnable, (param) => CanStartDebugging, (param) => StartDebugging());
            // StepInto either starts a debug run or steps an existing one; see StepIntoDebugging.
            CommandSink.RegisterCommand(DebuggerCommands.StepInto, (param) => CanStepIntoDebugging, (param) => StepIntoDebugging());
            CommandSink.RegisterCommand(DebuggerCommands.ClearAllBreakPoints, (param) => CanClearAllBreakPoints, (param) => ClearAllBreakPoints());

            // Help is always enabled and delegates to the frame-level help.
            CommandSink.RegisterCommand(ApplicationCommands.Help, (param) => true, (param) => DeveloperFrameViewModel.ShowDeveloperStudioHelp());

            // Exposed as a bindable DelegateCommand rather than through CommandSink. The execute
            // delegate comes first and the can-execute delegate second, both supplied by the
            // derived class.
            ToggleBreakPointCommand = new DelegateCommand((param) => ToggleBreakPoint(), (param) => CanToggleBreakPoint);

            // For a runnable that has never been stored, IsChanged is cleared so that the state
            // computed next is HasNeverChanged instead of HasChanged.
            IDbItem dbItem = Runnable as IDbItem;
            if (dbItem != null && dbItem.IsPersistent == false)
            {
                ((IDbRunnable)Runnable).IsChanged = false;
            }
            // UpdateChangeState casts Runnable directly to IDbRunnable and IDbItem, so the
            // runnable must implement both or this call throws.
            UpdateChangeState();

            // Example: for a freshly created runnable, IsPersistent is false, so IsChanged is
            // reset, ChangeState becomes HasNeverChanged, and the properties panel opens with name
            // editing requested.
            if (EnumChanged.HasNeverChanged == ChangeState)
            {
                IsPropertiesExpanded = true;
                RunnableProperties.UserShouldEditNameValueNow = true;
            }

            ((IDebugger)Debugger).StateChanged += OnDebuggerStateChanged;
            ((IDebugger)Debugger).BreakOccured += OnDebuggerBreakOccured;
            ((IRuntimeClient)Debugger).WindowClosed += OnWindowClosed;
        }

        #endregion constructors

        #region Runnable Data

        /// <summary>
        /// Lazily creates a filtered view over the frame-wide breakpoint collection on first read
        /// and returns the same instance afterwards.
        /// </summary>
        public ObservableCollection<BreakPoint> RunnableBreakPoints
        {
            get
            {
                if (m_RunnableBreakPoints == null)
                {
                    // The predicate reads Runnable.Name when it runs, not when the collection is
                    // built, so after a rename it compares against the new name.
                    m_RunnableBreakPoints = new FilteredObservableCollection<BreakPoint>(
                        DetailsPane.Frame.BreakPoints,
                        (breakPoint) => breakPoint.RunnableName == Runnable.Name);
                }
                return m_RunnableBreakPoints;
            }
        }

        private ObservableCollection<BreakPoint> m_RunnableBreakPoints;

        /// <summary>
        /// Also cast to IDebugger and IRuntimeClient for event subscription, so the supplied client
        /// must implement both interfaces.
        /// </summary>
        public IDeveloperRuntimeClient Debugger { get; private set; }

        public RunnableManager RunnableManager { get; private set; }

        /// <summary>
        /// Inserted into the delete confirmation message together with Title.
        /// </summary>
        public abstract string RunnableTypeName { get; }

        public abstract void GotoLine(int line);

        public Runnable Runnable { get; private set; }

        /// <summary>
        /// Notifies only when the reference changes; ShowPrintPreview assigns a newly created
        /// instance each time.
        /// </summary>
        public RunnablePrintPreviewViewModel PrintPreview
        {
            get { return m_PrintPreview; }
            set 
            { 
                if (value != m_PrintPreview)
                {
                    m_PrintPreview = value;
                    OnPropertyChanged("PrintPreview");
                }
            }
        }

        private RunnablePrintPreviewViewModel m_PrintPreview;

        /// <summary>
        /// Written only by this class and derived classes; true while a run is in progress or
        /// stopped at a break.
        /// </summary>
        public bool IsReadOnly
        {
            get { return m_IsReadOnly; }
            protected set
            {
                if (value != m_IsReadOnly)
                {
                    m_IsReadOnly = value;
                    OnPropertyChanged("IsReadOnly");
                }
            }
        }

        private bool m_IsReadOnly;

        #region binding commands

        public DelegateCommand ToggleBreakPointCommand { get; private set; }

        protected abstract void ToggleBreakPoint();

        protected abstract bool CanToggleBreakPoint { get; }

        #endregion binding commands

        #endregion data

        #region Properties

        /// <summary>
        /// Set only in the constructor, and only for never-saved runnables; it raises no change
        /// notification.
        /// </summary>
        public bool IsPropertiesExpanded { get; private set; }

        public RunnablePropertiesViewModel RunnableProperties { get; set; }

        /// <summary>
        /// Exposes the runnable-specific properties view as the base class's properties view.
        /// </summary>
        public override PersistentViewBase Properties
        {
            get { return RunnableProperties; }
        }

        public DebuggerPanelViewModel DebuggerPanel { get; private set; }

        #endregion Properties

        #region RunnableSearcher

        public RunnableSearcherViewModel RunnableSearcher { get; private set; }

        #endregion RunnableSearcher

        #region find visibility

        /// <summary>
        /// Starts Collapsed. The setter notifies only on an actual change, which is why the show
        /// methods set Collapsed before Visible.
        /// </summary>
        public Visibility FindVisibility
        {
            get { return m_FindVisibility; }
            set
            {
                if (value != FindVisibility)
                {
                    m_FindVisibility = value;
                    OnPropertyChanged("FindVisibility");
                }
            }
        }

        private Visibility m_FindVisibility = Visibility.Collapsed;
        #endregion find visibility

        #region find result

        /// <summary>
        /// Raises PropertyChanged only when the text differs; starts empty rather than null.
        /// </summary>
        public string MessageBarText
        {
            get { return m_MessageBarText; }
            set
            {
                if (value != MessageBarText)
                {
                    m_MessageBarText = value;
                    OnPropertyChanged("MessageBarText");
                }
            }
        }

        private string m_MessageBarText = string.Empty;

        /// <summary>
        /// Returns a fixed resource key in the brace form that MessageBarImage recognises.
        /// </summary>
        public string MessageBarImagePath
        {
            get
            {
                return @"{lookErrorImage}";
            }
        }

        public ImageSource MessageBarImage
        {
            get
            {
                if (MessageBarImagePath.StartsWith("{", StringComparison.Ordinal)) // resource key
                {
                    return ResourceHelper.LoadImage(MessageBarImagePath, "lookDefaultImage");
                }
                else
                {
                    return new BitmapImage(new Uri(@"pack://application:,,," + MessageBarImagePath));

                }
            }
        }

        #endregion find result

        #region DetailsViewModel

        /// <summary>
        /// Follows Runnable.Name; OnModelPropertyChanged raises Title when the name changes.
        /// </summary>
        public override string Title
        {
            get { return Runnable.Name; }
        }

        public override bool IsViewOfRepository
        {
            get { return true; }
        }

        /// <summary>
        /// Accepts either another runnable view model or a Runnable and compares the runnables with
        /// Equals. A null item or any other type returns false, because the type tests fail.
        /// </summary>
        public override bool Match(object item)
        {
            if (item is RunnableDetailsViewModel)
            {
                return Runnable.Equals(((RunnableDetailsViewModel)item).Runnable);
            }
            else if (item is Runnable)
            {
                return Runnable.Equals(item as Runnable);
            }
            return false;
        }

        /// <summary>
        /// Only the exact Runnable type matches here; subclasses of Runnable and all other types
        /// are passed to the base implementation.
        /// </summary>
        public override bool Match(Type type)
        {
            if (type == typeof (Runnable))
            {
                return true;
            }
            return base.Match(type);
        }

        /// <summary>
        /// Adds the menu extensions, puts the runnable name into the Close and Delete captions and
        /// into the Run and Debug items, and shows those Run and Debug items.
        /// </summary>
        public override void AddUIElements()
        {
            DetailsPane.Frame.Menus.AppendMenuItems(DetailsPane.Frame.Menus.FileMenu, FileMenuExtensions);
            DetailsPane.Frame.Menus.AppendMenuItems(DetailsPane.Frame.Menus.EditMenu, EditMenuExtensions);
            UpdateCloseMenuItem(Runnable);
            UpdateDeleteMenuItem(Runnable);

            DetailsPane.Frame.Menus.RunRunnableMenuItem.TextArgument = Runnable.Name;
            DetailsPane.Frame.Menus.DebugRunnableMenuItem.TextArgument = Runnable.Name;
            DetailsPane.Frame.Menus.RunRunnableSeperator.IsVisible = true;
            DetailsPane.Frame.Menus.RunRunnableMenuItem.IsVisible = true;
            DetailsPane.Frame.Menus.DebugRunnableMenuItem.IsVisible = true;
        }

        /// <summary>
        /// Reverses AddUIElements; passing null restores the generic Close and Delete captions.
        /// </summary>
        public override void RemoveUIElements()
        {
            DetailsPane.Frame.Menus.RemoveMenuItems(DetailsPane.Frame.Menus.FileMenu, FileMenuExtensions);
            DetailsPane.Frame.Menus.RemoveMenuItems(DetailsPane.Frame.Menus.EditMenu, EditMenuExtensions);
            UpdateCloseMenuItem(null);
            UpdateDeleteMenuItem(null);

            DetailsPane.Frame.Menus.RunRunnableSeperator.IsVisible = false;
            DetailsPane.Frame.Menus.RunRunnableMenuItem.IsVisible = false;
            DetailsPane.Frame.Menus.DebugRunnableMenuItem.IsVisible = false;
        }

        /// <summary>
        /// creates/updates the MRU list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected override void OnSaved(object sender, EventArgs args)
        {
            // The base handler runs first, and then the saved runnable is recorded in the recently
            // used list.
            base.OnSaved(sender, args);

            // update MRU list
            UpdateMRUList(Runnable as IDbRunnable);
        }

        /// <summary>
        /// Does nothing when the running application is not a DeveloperApp.
        /// </summary>
        protected void UpdateMRUList(IDbRunnable runnable)
        {
            DeveloperApp app = Application.Current as DeveloperApp;
            if (app != null)
            {
                app.Solution.RunnablesMRUList.Add(runnable);
            }
        }
        /// <summary>
        /// Unlock the record if necessary
        /// </summary>
        public override void Close()
        {
            // unlock runnable if necessary
            if ((LockState == LockStates.OtherUser) || (LockState == LockStates.ThisUser))
            {
                // A runnable locked by either user is unlocked and reloaded. A runnable that is
                // also changed passes through both branches and is reloaded a second time below.
                RunnableManager.Unlock(Runnable);
                RunnableManager.Reload(Runnable);
            }

            // reload runnable if necessary
            if (ChangeState == EnumChanged.HasChanged)
            {
                RunnableManager.Reload(Runnable);
            }

            ((IDebugger)Debugger).BreakOccured -= OnDebuggerBreakOccured;
            ((IDebugger)Debugger).StateChanged -= OnDebuggerStateChanged;
            ((IRuntimeClient)Debugger).WindowClosed -= OnWindowClosed;

            // Runs after the debugger events are detached, and before base.Close.
            RunnableSearcher.Dispose();
            base.Close();
        }

        /// <summary>
        /// save model and unlock.
        /// </summary>

        protected override void InternalSave()
        {
            // Saves first, then releases the lock, then lets the base class finish its own save
            // steps.
            RunnableManager.Save(Runnable);
            RunnableManager.Unlock(Runnable);
            base.InternalSave();
        }

        #endregion DetailsViewModel

        #region command handling

        /// <summary>
        /// Clears replace mode so the shared find bar opens in find-only mode.
        /// </summary>
        private void ShowFindView()
        {
            RunnableSearcher.Options.IsReplaceMode = false;
            // Because the FindVisibility setter ignores unchanged values, collapsing first
            // guarantees a Visible notification even when the bar is already open, for example
            // when Find is pressed twice.
            FindVisibility = Visibility.Collapsed; // reset focus
            FindVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Same as ShowFindView but turns replace mode on; reachable only while IsReadOnly is
        /// false.
        /// </summary>
        private void ShowReplaceView()
        {
            RunnableSearcher.Options.IsReplaceMode = true;
            FindVisibility = Visibility.Collapsed; // reset focus
            FindVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Virtual so derived editors can add their own steps when the find bar closes.
        /// </summary>
        protected virtual void CloseFindView()
        {
            FindVisibility = Visibility.Collapsed;
        }

        #endregion command handling

        #region event handling

        /// <summary>
        /// notification for ChangeState model property.
        /// </summary>
        /// <param name="args">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>

        protected override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // The base handler runs first. IsChanged recomputes ChangeState; Name refreshes the
            // title, the Run/Debug text arguments and the Close/Delete captions, and other
            // properties are ignored.
            base.OnModelPropertyChanged(sender, args);

            switch (args.PropertyName)
            {
                case "IsChanged":
                    UpdateChangeState();
                    break;

                case "Name":
                    OnPropertyChanged("Title");
                    DetailsPane.Frame.Menus.RunRunnableMenuItem.TextArgument = Runnable.Name;
                    DetailsPane.Frame.Menus.DebugRunnableMenuItem.TextArgument = Runnable.Name;
                    UpdateCloseMenuItem(Runnable);
                    UpdateDeleteMenuItem(Runnable);
                    break;
            }
        }

        /// <summary>
        /// A null runnable gives the generic caption; otherwise the name is formatted into the
        /// close-form string. The looked-up item is used without a null check, so the File menu
        /// must contain "miClose".
        /// </summary>
        private void UpdateCloseMenuItem(IRunnable runnable)
        {
            string menuText;

            if (runnable == null)
            {
                menuText = UIStrings.MenuClose;
            }
            else
            {
                string menuTextFormat = UIStrings.MenuCloseForm;
                menuText = string.Format(menuTextFormat,runnable.Name);
            }

            IMenuItemViewModel menuItem = DetailsPane.Frame.Menus.FindMenuItem("fileMenu", "miClose");
            menuItem.Text = menuText;
        }

        /// <summary>
        /// Same pattern as UpdateCloseMenuItem, applied to the File menu's "miDeleteRepositoryItem"
        /// entry.
        /// </summary>
        private void UpdateDeleteMenuItem(IRunnable runnable)
        {
            string menuText;

            if (runnable == null)
            {
                menuText = UIStrings.MenuDeleteItem;
            }
            else
            {
                string menuTextFormat = UIStrings.MenuDeleteForm;
                menuText = string.Format(menuTextFormat, runnable.Name);
            }

            IMenuItemViewModel menuItem = DetailsPane.Frame.Menus.FindMenuItem("fileMenu", "miDeleteRepositoryItem");
            menuItem.Text = menuText;
        }

        #endregion event handling

        #region debugger support

        /// <summary>
        /// update instruction pointer on state change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnDebuggerStateChanged(object sender, StateChangedEventArgs args)
        {
            // Uses the state carried in the event and ignores changes when debugging is disabled,
            // that is, for runs started without debugging.
            if (Debugger.IsDebuggingEnabled)
            {
                UpdateInstructionPointer(args.DebugState);
            }
        }

        /// <summary>
        /// update instruction pointer on break
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDebuggerBreakOccured(object sender, BreakEventArgs e)
        {
            // The break event args are not used; the state is read from the client instead.
            if (Debugger.IsDebuggingEnabled)
            {
                UpdateInstructionPointer(Debugger.CurrentDebugState);
            }
        }

        private void OnWindowClosed(object sender, WindowClosedEventArgs e)
        {
            // Unlike the other two handlers, this one runs regardless of IsDebuggingEnabled, so
            // closing the runtime window always refreshes the panel and read-only state.
            UpdateInstructionPointer(Debugger.CurrentDebugState);
        }

        /// <summary>
        /// At Break, the call stack is fetched. If fetching fails, the error is traced and
        /// CallStack keeps its previous value. In any other state CallStack is cleared. Read-only
        /// is on for every state except Ready; for example, Running and Break both lock editing.
        /// </summary>
        public virtual void UpdateInstructionPointer(DebugState state)
        {
            DebuggerPanel.Show(state);
            if (state == DebugState.Break)
            {
                try
                {
                    DebuggerPanel.CallStack = Debugger.GetCallStack();
                }
                catch (Exception err)
                {
                    Trace.TraceError("Error: {0}", err.Message);
                }
            }
            else
            {
                DebuggerPanel.CallStack = null;
            }
            IsReadOnly = state != DebugState.Ready;
        }

        #endregion debugger support

        #region privates

        /// <summary>
        /// IsChanged is checked first, so a runnable with edits is HasChanged whether or not it was
        /// ever saved. Only an unchanged, never-stored runnable is HasNeverChanged.
        /// </summary>
        private void UpdateChangeState()
        {
            if (((IDbRunnable)Runnable).IsChanged)
            {
                ChangeState = EnumChanged.HasChanged;
            }
            else if (((IDbItem)Runnable).IsPersistent)
            {
                ChangeState = EnumChanged.HasNotChanged;
            }
            else
            {
                ChangeState = EnumChanged.HasNeverChanged;
            }
        }
        #region delete command
        /// <summary>
        /// Deletion is offered only for runnables that already exist in the repository.
        /// </summary>
        private bool CanDeleteRunnable
        {
            get { return ((IDbItem)Runnable).IsPersistent; }
        }

        /// <summary>
        /// When ConfirmDelete is set, a confirmation dialog is shown. Only an explicit false result
        /// cancels; a true or null dialog result proceeds to ForceDelete.
        /// </summary>
        private void DeleteRunnable()
        {
            if (ConfirmDelete)
            {
                ConfirmationDialogViewModel dialog = new ConfirmationDialogViewModel(
                UIStrings.ConfirmDelete, 
                string.Format(UIStrings.ConfirmDeleteRunnable, RunnableTypeName, Title), 
                UIStrings.Delete, 
                false);
                bool? confirm = DetailsPane.ModalDialogService.ShowDialog(dialog);
                if (confirm == false)
                {
                    return;
                }
            }
            RunnableManager.ForceDelete(Runnable);
        }
        #endregion delete command
        #region print command
        private void ShowPrintPreview()
        {
            PrintPreview = RunnablePrintPreviewViewModel.CreatePrintPreviewViewModel(Runnable);
        }
        #endregion print command

        #region debugging commands
        /// <summary>
        /// True when no runtime is open, or when a debugging runtime is open and idle in Ready.
        /// </summary>
        private bool CanStartDebugging
        {
            get { return Debugger.IsRuntimeOpen == false || (Debugger.IsDebuggingEnabled && (Debugger.CurrentDebugState == DebugState.Ready)); }
        }
        /// <summary>
        /// Pending changes are saved before Run is called. Title is raised afterwards so bindings
        /// re-read it.
        /// </summary>
        private void StartDebugging()
        {
            // save if changed
            if (((IDbRunnable)Runnable).IsChanged)
            {
                Save();
            }
            Debugger.Run(Runnable, StartMode.StartWithDebugging, false);
            OnPropertyChanged("Title");
        }

        /// <summary>
        /// The counterpart of CanStartDebugging: true when no runtime is open, or when a
        /// non-debugging runtime is open and idle in Ready.
        /// </summary>
        private bool CanStartWithoutDebugging
        {
            get
            {
                IDeveloperRuntimeClient runtimeClient = Debugger;
                return runtimeClient.IsRuntimeOpen == false || (runtimeClient.IsDebuggingEnabled == false && (runtimeClient.CurrentDebugState == DebugState.Ready));
            }
        }
        private void StartWithoutDebugging()
        {
            // save if changed
            if (((IDbRunnable)Runnable).IsChanged)
            {
                Save();
            }
            Debugger.Run(Runnable, StartMode.StartWithoutDebugging, false);
            OnPropertyChanged("Title");
        }

        /// <summary>
        /// Pending changes are saved first. From Ready, a debug run is started that breaks at the
        /// first instruction; from any other state, such as Break, the call steps into the next
        /// instruction.
        /// </summary>
        private void StepIntoDebugging()
        {
            // save if changed
            if (((IDbRunnable)Runnable).IsChanged)
            {
                Save();
            }
            // start debugger if not already debugging
            if (Debugger.CurrentDebugState == DebugState.Ready)
            {
                // start with breakOnFirstInstruction=true
                Debugger.Run(Runnable, StartMode.StartWithDebugging, true);
            }
            else
            {
                Debugger.StepInto();
            }
        }

        /// <summary>
        /// True when no runtime is open, or when a debugging runtime is in any state other than
        /// Running.
        /// </summary>
        private bool CanStepIntoDebugging
        {
            get
            {
                return Debugger.IsRuntimeOpen == false || (Debugger.IsDebuggingEnabled && (Debugger.CurrentDebugState != DebugState.Running));
            }
        }


        /// <summary>
        /// Counts every breakpoint in the frame, not only this runnable's RunnableBreakPoints.
        /// </summary>
        protected virtual bool CanClearAllBreakPoints
        {
            get { return DetailsPane.Frame.BreakPoints.Count > 0; }
        }

        protected virtual void ClearAllBreakPoints()
        {
            // Clears the frame-wide collection, so breakpoints of all runnables are removed, not
            // just this one's.
            DetailsPane.Frame.BreakPoints.Clear();
        }
        #endregion debugging commands

        #endregion privates
    }
}
