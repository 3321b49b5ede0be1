/*
 * Backs an inspector window that shows runtime values in three tabs (All, Autos, Watch), each
 * exposed as a lazily built wrapper collection that maps a private backing collection through
 * InspectorNode. When the active session changes, the tabs are cleared and rebuilt, and watch rows
 * are recreated by name against the new session's runtime environment. Value view models for
 * non-primitive objects are shared through a reference-counted cache: CreateInspectorValue takes a
 * reference and ReleaseInspectorValue drops one. Delayed update callbacks are batched behind a
 * one-second timer whose ticks are posted to the runtime dispatcher. The watch list is kept with
 * one blank row at its end for typing a new expression, and control picking through an overlay
 * expands the All tree down to the picked control.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.Windows.Media;

using ixrinia.RuntimeClient.TransactionRecorder;

using ixrinia.ApplicationContext.Session;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

using Application = System.Windows.Application;
using System.Windows.Threading;
using DateTime = System.DateTime;

namespace ixrinia.RuntimeClient.Inspector
{
    /// <summary>
    /// Selection is held per tab in three fields, and SelectedItem picks the one for the current
    /// tab, so switching tabs brings back each tab's own selection.
    /// </summary>
    public class InspectorWindowViewModel : ViewModelBase, IInspectorWindow
    {
        /// <summary>
        /// Time of the most recent delayed-update registration, or null when nothing is pending; it
        /// is written only through LastUpdated so the timer follows it.
        /// </summary>
        private DateTime? m_LastUpdated;
        /// <summary>
        /// Set to true only by CloseWindow and never reset here; from then on
        /// ActiveRuntimeEnvironment returns the empty environment.
        /// </summary>
        public bool IsWindowClosed { get; private set; }
        private InspectorRuntimeEnvironment InspectorRuntimeEnvironment { get; }
        /// <summary>
        /// Resolved on every read: after CloseWindow the session is no longer consulted, so late
        /// timer ticks and new values go to EmptyRuntimeEnvironment.Instance.
        /// </summary>
        private Runtime.IRuntimeEnvironment ActiveRuntimeEnvironment => IsWindowClosed ? EmptyRuntimeEnvironment.Instance : ActiveRuntimeClient.RuntimeEnvironment;
        
        /// <summary>
        /// Field initializers have already created the backing collections.
        /// InspectorRuntimeEnvironment must exist before AddBlankWatch, because new watch rows take
        /// its RuntimeEnvironment. The timer is created stopped and starts only when a callback is
        /// registered.
        /// </summary>
        public InspectorWindowViewModel(IRuntimeClientResolver runtimeClientResolver, IModalDialogService modalDialogService, ISessionProvider sessionProvider, IClipboard clipboard, IUserSettings userSettings)
        {
            this.RuntimeClientResolver = runtimeClientResolver;
            this.ModalDialogService = modalDialogService;
            this.SessionProvider = sessionProvider;
            this.Clipboard = clipboard;
            this.Options = new InspectorOptions(userSettings);
            this.ChangedItems = new List<InspectorItemViewModelBase>();

            // Copy and CopyValue share one CanExecute predicate; the command parameter is ignored
            // by all three.
            CommandSink.RegisterCommand(ApplicationCommands.Copy, param => CanCopyItem, param => CopyItem());
            CommandSink.RegisterCommand(InspectorCommands.CopyValue, param => CanCopyItem, param => CopyItemValue());
            CommandSink.RegisterCommand(ApplicationCommands.Paste, param => CanPasteItem, param => PasteItem());

            // Receives the backing collection behind AllItems and the environment active at
            // construction; OnActiveSessionChanged later swaps that environment.
            this.InspectorRuntimeEnvironment = new InspectorRuntimeEnvironment(this, ModalDialogService, ActiveRuntimeEnvironment, this.InternalAllItems, true);

            SessionProvider.ActiveSessionChanged += OnActiveSessionChanged;

            // Seeds the watch list with its blank trailing row.
            AddBlankWatch();

            // System.Timers.Timer raises Elapsed on a thread-pool thread, which is why
            // OnTimerElapsed posts its work to a dispatcher instead of doing it directly.
            this.Timer = new System.Timers.Timer(1000);
            this.InspectorValueCollectionUpdateCallbacks = new List<InspectorValueCollectionUpdateCallback>();
            this.Timer.Elapsed += OnTimerElapsed;
        }

        /// <summary>
        /// The All backing list is cleared before the environment is swapped, so no items from the
        /// old session survive. The three rebuilds then reset the wrappers, and watch rows are
        /// rebuilt against e.NewSession.
        /// </summary>
        private void OnActiveSessionChanged(object sender, SessionChangedEventArgs e)
        {
            this.InternalAllItems.Clear();
            this.InspectorRuntimeEnvironment.RuntimeEnvironment = e.NewSession.RuntimeEnvironment;

            RebuildAllTabContents();
            RebuildAutoTabContents();
            RebuildWatchTabContents(e.NewSession);
        }

        /// <summary>
        /// Dropping the cached wrapper makes the AllItems getter build a new one on the next read;
        /// the notification makes bound views do that read.
        /// </summary>
        private void RebuildAllTabContents()
        {
            this.m_AllItems = null;
            OnPropertyChanged(nameof(AllItems));
        }

        /// <summary>
        /// Autos is cleared here itself, unlike All, whose backing list is cleared by the caller.
        /// </summary>
        private void RebuildAutoTabContents()
        {
            this.InternalAutoItems.Clear();
            this.m_AutoItems = null;
            OnPropertyChanged(nameof(AutoItems));
        }

        /// <summary>
        /// The new rows are collected before the backing list is cleared, then re-added in the same
        /// order. Example: rows "a", "b" and a blank become three new rows named "a", "b" and the
        /// blank's name, each bound to the new session's environment. The Watch wrapper is not
        /// reset, only announced.
        /// </summary>
        private void RebuildWatchTabContents(ISession newSession)
        {
            List<WatchItemViewModel> oldWatchItems = new List<WatchItemViewModel>();
            foreach (WatchItemViewModel watchItem in this.InternalWatchItems)
            {
                WatchItemViewModel newWatchItem = new WatchItemViewModel(this, newSession.RuntimeEnvironment, watchItem.Name);
                oldWatchItems.Add(newWatchItem);
            }

            this.InternalWatchItems.Clear();
            foreach (WatchItemViewModel oldWatchItem in oldWatchItems)
            {
                this.InternalWatchItems.Add(oldWatchItem);
            }

            OnPropertyChanged(nameof(WatchItems));
        }

        /// <summary>
        /// Runs on the timer thread and only posts InvokeUpdateCallback at Normal priority, so the
        /// pending list and LastUpdated are handled on the runtime dispatcher's thread.
        /// </summary>
        private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            ActiveRuntimeEnvironment.Dispatcher.BeginInvoke(new Action(InvokeUpdateCallback), DispatcherPriority.Normal);
        }

        /// <summary>
        /// A tick posted before the timer stopped can arrive after the callbacks already ran; the
        /// null check makes such a tick a no-op.
        /// </summary>
        private void InvokeUpdateCallback()
        {
            if (!this.LastUpdated.HasValue)
            {
                return;
            }

            // Callbacks fire only after a full second with no new registration. Example: if the
            // last registration was at 0.8 s, a tick handled at 1.0 s sees 0.2 s and waits, and
            // the first tick handled after 1.8 s runs the batch.
            if (DateTime.Now - this.LastUpdated.Value > TimeSpan.FromSeconds(1))
            {
                // Runs from a snapshot and clears the live list first, so a callback that
                // registers itself again lands in the next round and the list is not changed while
                // it is being run.
                List<InspectorValueCollectionUpdateCallback> inspectorValueCollectionUpdateCallbacks = this.InspectorValueCollectionUpdateCallbacks.ToList();
                this.InspectorValueCollectionUpdateCallbacks.Clear();

                // Clearing LastUpdated stops the timer, so it does not keep ticking while nothing
                // is pending. It is cleared before the callbacks run, so one that registers again
                // starts the timer for the next round.
                this.LastUpdated = null;

                inspectorValueCollectionUpdateCallbacks.ForEach(updateCallback => updateCallback());
            }
        }

        /// <summary>
        /// Registering a delegate equal to one already pending (same target and method) does not
        /// add it twice. Every call still resets the timestamp, which pushes back the moment the
        /// batch runs.
        /// </summary>
        public void RegisterDelayedUpdateCallback(InspectorValueCollectionUpdateCallback updateCallback)
        {
            if (!this.InspectorValueCollectionUpdateCallbacks.Contains(updateCallback))
            {
                this.InspectorValueCollectionUpdateCallbacks.Add(updateCallback);
            }
            this.LastUpdated = DateTime.Now;
        }

        /// <summary>
        /// Ties the timer to pending state: null stops it before the field is cleared, and a value
        /// starts it after the field is set.
        /// </summary>
        private DateTime? LastUpdated
        {
            get { return this.m_LastUpdated; }
            set
            {
                if (value == null)
                {
                    Timer.Stop();
                }

                this.m_LastUpdated = value;

                if (value != null)
                {
                    Timer.Start();
                }
            }
        }

        private bool m_AlwaysOnTop;
        public bool AlwaysOnTop
        {
            get { return this.m_AlwaysOnTop; }
            set { SetProperty(ref this.m_AlwaysOnTop, value); }
        }

        /// <summary>
        /// Resolved from the current session on every access instead of cached, so it follows
        /// session changes.
        /// </summary>
        private IRuntimeClient ActiveRuntimeClient => RuntimeClientResolver.Resolve(this.SessionProvider.CurrentSession);

        public IModalDialogService ModalDialogService { get; }
        /// <summary>
        /// Items flagged as changed since the last ResetChangedItems, each held once.
        /// </summary>
        private List<InspectorItemViewModelBase> ChangedItems { get; }
        private IClipboard Clipboard { get; }
        public InspectorOptions Options { get; }

        private IRuntimeClientResolver RuntimeClientResolver { get; }
        private ISessionProvider SessionProvider { get; }
        public System.Timers.Timer Timer { get; }
        public List<InspectorValueCollectionUpdateCallback> InspectorValueCollectionUpdateCallbacks { get; }

        private bool m_IsSelectingControl;
        /// <summary>
        /// The picking mode starts or cancels only when the value actually changes.
        /// CancelSelectControl sets this back to false, which is a no-op when already false, so
        /// there is no recursion.
        /// </summary>
        public bool IsSelectingControl
        {
            get { return this.m_IsSelectingControl; }
            set
            {
                if (SetProperty(ref this.m_IsSelectingControl, value))
                {
                    if (value)
                    {
                        SelectControl();
                    }
                    else
                    {
                        CancelSelectControl();
                    }

                }
            }
        }

        /// <summary>
        /// Tab indices used by SelectedTab; any other index leaves SelectedItem null.
        /// </summary>
        private const int TabAll = 0;
        private const int TabAutos = 1;
        private const int TabWatch = 2;
        private int m_SelectedTab;

        /// <summary>
        /// SelectedItem and its derived strings depend on the tab, so they are re-announced.
        /// InvalidateRequerySuggested makes WPF re-ask CanExecute for commands that depend on the
        /// tab, such as Paste and DeleteWatch.
        /// </summary>
        public int SelectedTab
        {
            get { return this.m_SelectedTab; }
            set
            {
                if (SetProperty(ref this.m_SelectedTab, value))
                {
                    OnPropertyChanged(nameof(SelectedItem));
                    OnPropertyChanged(nameof(SelectedItemIcon));
                    OnPropertyChanged(nameof(SelectedItemString));
                    OnPropertyChanged(nameof(SelectedItemTranslatedString));
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        private InspectorNode m_SelectedAllItem;
        /// <summary>
        /// Compares by reference and moves a weak PropertyChanged subscription from the old item's
        /// Value to the new one. String.Empty subscribes to every property, and
        /// OnSelectedItemPropertyChanged filters them.
        /// </summary>
        public InspectorNode SelectedAllItem
        {
            get { return this.m_SelectedAllItem; }
            set
            {
                if (!ReferenceEquals(value, this.m_SelectedAllItem))
                {
                    if (this.m_SelectedAllItem?.Value != null)
                    {
                        PropertyChangedEventManager.RemoveHandler(this.m_SelectedAllItem.Value, OnSelectedItemPropertyChanged, String.Empty);
                    }

                    this.m_SelectedAllItem = value;

                    if (this.m_SelectedAllItem?.Value != null)
                    {
                        PropertyChangedEventManager.AddHandler(this.m_SelectedAllItem.Value, OnSelectedItemPropertyChanged, String.Empty);
                    }

                    OnPropertyChanged(nameof(SelectedAllItem));
                    OnPropertyChanged(nameof(SelectedItem));
                    OnPropertyChanged(nameof(SelectedItemIcon));
                    OnPropertyChanged(nameof(SelectedItemString));
                    OnPropertyChanged(nameof(SelectedItemTranslatedString));
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        private InspectorNode m_SelectedAutoItem;
        /// <summary>
        /// Same pattern as SelectedAllItem, for the Autos tab.
        /// </summary>
        public InspectorNode SelectedAutoItem
        {
            get { return this.m_SelectedAutoItem; }
            set
            {
                if (!ReferenceEquals(value, this.m_SelectedAutoItem))
                {
                    if (this.m_SelectedAutoItem?.Value != null)
                    {
                        PropertyChangedEventManager.RemoveHandler(this.m_SelectedAutoItem.Value, OnSelectedItemPropertyChanged, String.Empty);
                    }

                    this.m_SelectedAutoItem = value;

                    if (this.m_SelectedAutoItem?.Value != null)
                    {
                        PropertyChangedEventManager.AddHandler(this.m_SelectedAutoItem.Value, OnSelectedItemPropertyChanged, String.Empty);
                    }

                    OnPropertyChanged(nameof(SelectedAutoItem));
                    OnPropertyChanged(nameof(SelectedItem));
                    OnPropertyChanged(nameof(SelectedItemIcon));
                    OnPropertyChanged(nameof(SelectedItemString));
                    OnPropertyChanged(nameof(SelectedItemTranslatedString));
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        private InspectorNode m_SelectedWatchItem;
        /// <summary>
        /// Same pattern as SelectedAllItem, for the Watch tab.
        /// </summary>
        public InspectorNode SelectedWatchItem
        {
            get { return this.m_SelectedWatchItem; }
            set
            {
                if (!ReferenceEquals(value, this.m_SelectedWatchItem))
                {
                    if (this.m_SelectedWatchItem?.Value != null)
                    {
                        PropertyChangedEventManager.RemoveHandler(this.m_SelectedWatchItem.Value, OnSelectedItemPropertyChanged, String.Empty);
                    }

                    this.m_SelectedWatchItem = value;

                    if (this.m_SelectedWatchItem?.Value != null)
                    {
                        PropertyChangedEventManager.AddHandler(this.m_SelectedWatchItem.Value, OnSelectedItemPropertyChanged, String.Empty);
                    }

                    OnPropertyChanged(nameof(SelectedWatchItem));
                    OnPropertyChanged(nameof(SelectedItem));
                    OnPropertyChanged(nameof(SelectedItemIcon));
                    OnPropertyChanged(nameof(SelectedItemString));
                    OnPropertyChanged(nameof(SelectedItemTranslatedString));
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public InspectorNode SelectedItem
        {
            get
            {
                InspectorNode selectedItem = null;
                switch (SelectedTab)
                {
                    case TabAll:
                        selectedItem = SelectedAllItem;
                        break;
                    case TabAutos:
                        selectedItem = SelectedAutoItem;
                        break;
                    case TabWatch:
                        selectedItem = SelectedWatchItem;
                        break;
                }

                return selectedItem;
            }
        }

        /// <summary>
        /// The null-conditional chain yields null without touching Value when nothing is selected.
        /// </summary>
        public ImageSource SelectedItemIcon => SelectedItem?.Value.TypeIcon;

        /// <summary>
        /// Example: FullName "App.Name" with a named value gives the format "App.Name = {0}", so a
        /// value "abc" shows as "App.Name = abc". For an unnamed value the format has no
        /// placeholder and only the name is shown.
        /// </summary>
        public string SelectedItemString => String.Format(this.SelectedItemFormat, this.SelectedItem?.Value.ValueString);

        public string SelectedItemTranslatedString => String.Format(this.SelectedItemFormat, this.SelectedItem?.Value.ValueTranslatedString);

        /// <summary>
        /// Falls back to UIStrings.NoItemSelected both when nothing is selected and when FullName
        /// is empty, since an empty name leaves the builder empty and falls through.
        /// </summary>
        private string SelectedItemFormat
        {
            get {
                InspectorNode item = this.SelectedItem;
                StringBuilder sb = new StringBuilder("");

                if (item != null)
                {
                    sb.Append(item.FullName);

                    if (sb.Length > 0)
                    {
                        if (item.Value.Name != null) sb.Append(" = {0}");
                        return sb.ToString();
                    }
                }

                sb.Append(UIStrings.NoItemSelected);

                return sb.ToString();
            }
        }

        private MvvmObservableCollection<InspectorItemViewModelBase, InspectorNode> m_AllItems;
        /// <summary>
        /// Built on first read, mapping each backing item through new InspectorNode(item), and
        /// rebuilt after RebuildAllTabContents sets the field to null.
        /// </summary>
        public MvvmObservableCollection<InspectorItemViewModelBase, InspectorNode> AllItems => this.m_AllItems ?? (this.m_AllItems = new MvvmObservableCollection<InspectorItemViewModelBase, InspectorNode>(this.InternalAllItems, item => new InspectorNode(item)));
        ReadOnlyObservableCollection<InspectorNode> IInspectorWindow.AllItems => this.AllItems;
        /// <summary>
        /// All and Autos use SortedObservableCollection, while Watch uses a plain
        /// ObservableCollection, whose insertion order is what keeps the blank row at the end.
        /// </summary>
        private ObservableCollection<InspectorItemViewModelBase> InternalAllItems { get; } = new SortedObservableCollection<InspectorItemViewModelBase>();

        private MvvmObservableCollection<InspectorItemViewModelBase, InspectorNode> m_AutoItems;
        public MvvmObservableCollection<InspectorItemViewModelBase, InspectorNode> AutoItems => this.m_AutoItems ?? (this.m_AutoItems = new MvvmObservableCollection<InspectorItemViewModelBase, InspectorNode>(this.InternalAutoItems, item => new InspectorNode(item)));
        private ObservableCollection<InspectorItemViewModelBase> InternalAutoItems { get; } = new SortedObservableCollection<InspectorItemViewModelBase>();

        private MvvmObservableCollection<WatchItemViewModel, InspectorNode> m_WatchItems;
        public MvvmObservableCollection<WatchItemViewModel, InspectorNode> WatchItems => this.m_WatchItems ?? (this.m_WatchItems = new MvvmObservableCollection<WatchItemViewModel, InspectorNode>(this.InternalWatchItems, item => new InspectorNode(item)));
        private ObservableCollection<WatchItemViewModel> InternalWatchItems { get; } = new ObservableCollection<WatchItemViewModel>();

        private bool CanCopyItem => this.SelectedItem != null;
        
        /// <summary>
        /// Copies the node's full name, which PasteItem can turn back into a watch.
        /// </summary>
        public void CopyItem()
        {
            if (SelectedItem != null)
            {
                string itemFullName = this.SelectedItem.FullName;
                this.Clipboard.SetText(itemFullName);
            }
        }

        /// <summary>
        /// Copies the displayed value text rather than the name.
        /// </summary>
        public void CopyItemValue()
        {
            if (SelectedItem != null)
            {
                string valueString = this.SelectedItem.Value.ValueString;
                this.Clipboard.SetText(valueString);
            }
        }

        /// <summary>
        /// Paste is offered only on the Watch tab, and only when the clipboard holds text.
        /// </summary>
        private bool CanPasteItem => SelectedTab == TabWatch && this.Clipboard.ContainsText();

        /// <summary>
        /// Keeps only the text before the first tab character, for example "App.Name\tabc" becomes
        /// "App.Name"; text without a tab is used whole. The tab check repeats here because the
        /// method is public.
        /// </summary>
        public void PasteItem()
        {
            if (SelectedTab != TabWatch) return;

            string clipboardText = this.Clipboard.GetText();

            if (clipboardText != null)
            {
                string text = clipboardText;
                int indexTab = text.IndexOf('\t');
                if (indexTab >= 0)
                {
                    text = clipboardText.Substring(0, indexTab);
                }
                WatchItemViewModel watchItem = new WatchItemViewModel(this, this.InspectorRuntimeEnvironment.RuntimeEnvironment, text);
                AddWatch(watchItem);
            }
        }

        private DelegateCommand m_EditValueCommand;
        /// <summary>
        /// Switches into editing; CanEditValue allows this only for a selected leaf node (Children
        /// null) whose value reports it can be edited.
        /// </summary>
        public ICommand EditValueCommand =>
            this.m_EditValueCommand ?? (this.m_EditValueCommand = new DelegateCommand(
                                                                      _ => EditState = InspectorEditState.Editing,
                                                                      _ => CanEditValue));

        private bool CanEditValue => this.SelectedItem != null && this.SelectedItem.Children == null && this.SelectedItem.Value.CanValueBeEdited;

        private InspectorEditState m_EditState;
        /// <summary>
        /// Every set, even one that changes nothing, re-tidies the blank watch rows on the Watch
        /// tab, so a blank row that has just been given an expression gets a new blank after it.
        /// Returning to None refreshes the displayed value, which the edit may have changed.
        /// </summary>
        public InspectorEditState EditState
        {
            get { return this.m_EditState; }
            set
            {
                SetProperty(ref this.m_EditState, value);
                if (SelectedTab == TabWatch)
                {
                    AddBlankWatch();
                }
                if (value == InspectorEditState.None)
                {
                    OnPropertyChanged(nameof(SelectedItemIcon));
                    OnPropertyChanged(nameof(SelectedItemString));
                    OnPropertyChanged(nameof(SelectedItemTranslatedString));
                }
            }
        }

        private DelegateCommand m_AddWatchCommand;
        public ICommand AddWatchCommand
        {
            get { return this.m_AddWatchCommand ?? (this.m_AddWatchCommand = new DelegateCommand(_ => AddWatch(), _ => true)); }
        }

        /// <summary>
        /// Watches the selected node's full name, or an empty expression when nothing is selected.
        /// </summary>
        public void AddWatch()
        {
            AddWatch(this.SelectedItem != null ? new WatchItemViewModel(this, this.InspectorRuntimeEnvironment.RuntimeEnvironment, this.SelectedItem.FullName) : new WatchItemViewModel(this, this.InspectorRuntimeEnvironment.RuntimeEnvironment, String.Empty));
        }

        private DelegateCommand m_DeleteWatchCommand;
        public ICommand DeleteWatchCommand
        {
            get { return this.m_DeleteWatchCommand ?? (this.m_DeleteWatchCommand = new DelegateCommand(_ => DeleteWatch(), _ => CanDeleteWatch)); }
        }

        private bool CanDeleteWatch => SelectedTab == TabWatch && this.SelectedWatchItem?.Value is WatchItemViewModel;

        /// <summary>
        /// Expects SelectedWatchItem to be non-null, as CanDeleteWatch ensures for the command.
        /// Count minus 2 is the index of the last row before the blank one. Example: deleting b
        /// from [a, b, c, blank] at index 1 leaves three rows, min(1, 1) = 1, and c gets selected.
        /// When the index ends up 0 or less, the selection is left unchanged.
        /// </summary>
        public void DeleteWatch()
        {
            if (this.SelectedWatchItem.Value is WatchItemViewModel selectedWatch)
            {
                int index = this.InternalWatchItems.IndexOf(selectedWatch);

                if (DeleteWatch(selectedWatch))
                {
                    index = Math.Min(index, this.WatchItems.Count - 2);
                    if (index > 0) SelectedWatchItem = this.WatchItems[index];
                }
            }
        }

        private DelegateCommand m_DeleteAllWatchCommand;
        public ICommand DeleteAllWatchCommand
        {
            get { return this.m_DeleteAllWatchCommand ?? (this.m_DeleteAllWatchCommand = new DelegateCommand(_ => DeleteAllWatch(), _ => CanDeleteAllWatch)); }
        }

        private bool CanDeleteAllWatch => this.InternalWatchItems.Count > 0;

        /// <summary>
        /// AddBlankWatch first leaves every row but the last non-blank. DeleteWatch then removes
        /// rows from the front until only the blank row remains, so each call succeeds and the loop
        /// ends.
        /// </summary>
        public void DeleteAllWatch()
        {
            AddBlankWatch();

            while (this.InternalWatchItems.Count > 1)
            {
                DeleteWatch(this.InternalWatchItems.First());
            }
        }

        private DelegateCommand m_RefreshAllWatchCommand;
        public ICommand RefreshAllWatchCommand
        {
            get { return this.m_RefreshAllWatchCommand ?? (this.m_RefreshAllWatchCommand = new DelegateCommand(_ => RefreshAllWatch(), _ => CanRefreshAllWatch));  }
        }

        /// <summary>
        /// Enabled when at least one watch row holds an expression.
        /// </summary>
        private bool CanRefreshAllWatch => this.InternalWatchItems.Count > 0 && !this.InternalWatchItems.All(x => x.IsBlank);

        public void RefreshAllWatch()
        {
            this.InternalWatchItems.ForEach(watchItem => watchItem.Refresh(false));
        }

        private DelegateCommand m_SetVariableCommand;
        public DelegateCommand SetVariableCommand
        {
            // No CanExecute is supplied, so the command is always enabled.
            get { return this.m_SetVariableCommand ?? (this.m_SetVariableCommand = new DelegateCommand(this.InspectorRuntimeEnvironment.SetVariable)); }
        }

        private DelegateCommand m_DeleteVariableCommand;
        public DelegateCommand DeleteVariableCommand
        {
            get { return this.m_DeleteVariableCommand ?? (this.m_DeleteVariableCommand = new DelegateCommand(DeleteVariable, () => CanDeleteVariable)); }
        }

        /// <summary>
        /// Only a non-system variable selected in the All tab can be deleted. A null anywhere in
        /// the chain gives null, and null == false is false.
        /// </summary>
        private bool CanDeleteVariable => (this.SelectedAllItem?.Value as InspectorVariableViewModel)?.Variable.SystemVariable == false;
        
        private void DeleteVariable()
        {
            this.InspectorRuntimeEnvironment.DeleteVariable(this.SelectedAllItem.Value);
        }

        private void DeleteVariable(InspectorItemViewModelBase item)
        {
            this.InspectorRuntimeEnvironment.DeleteVariable(item);
        }

        private DelegateCommand m_DeleteAllVariablesCommand;
        public DelegateCommand DeleteAllVariablesCommand
        {
            get { return this.m_DeleteAllVariablesCommand ?? (this.m_DeleteAllVariablesCommand = new DelegateCommand(DeleteAllVariables, () => CanDeleteAllVariables)); }
        }

        private bool CanDeleteAllVariables => this.AllItems.Any(item => item.Value is InspectorVariableViewModel);

        /// <summary>
        /// ToArray takes a snapshot first, so the deletes do not run against a live enumeration of
        /// AllItems.
        /// </summary>
        private void DeleteAllVariables()
        {
            this.AllItems
                .Select(item => item.Value)
                .OfType<InspectorVariableViewModel>()
                .ToArray()
                .ForEach(DeleteVariable);
        }

        /// <summary>
        /// Removes the trailing blank row, appends the item, then restores a blank at the end.
        /// Example: [a, blank] plus b gives [a, b, blank]. If the added item is itself blank, it
        /// ends up as the trailing blank row.
        /// </summary>
        public void AddWatch(WatchItemViewModel item)
        {
            WatchItemViewModel lastItem = this.InternalWatchItems.LastOrDefault();

            if (lastItem != null && lastItem.IsBlank)
            {
                this.InternalWatchItems.Remove(lastItem);
            }

            this.InternalWatchItems.Add(item);

            AddBlankWatch();
        }

        /// <summary>
        /// Walks backward from the second-to-last row so that removals do not shift indices still
        /// to be visited; the last row is never removed here. Example: [blank, a, blank, b] loses
        /// the rows at indices 2 and 0, becoming [a, b], then gains a blank: [a, b, blank]. An
        /// empty list also gets one blank row.
        /// </summary>
        public void AddBlankWatch()
        {
            for (int index = this.InternalWatchItems.Count - 2; index >= 0; index--)
            {
                if (this.InternalWatchItems[index].IsBlank)
                {
                    this.InternalWatchItems.RemoveAt(index);
                }
            }

            WatchItemViewModel lastItem = this.InternalWatchItems.LastOrDefault();

            if (lastItem == null || !lastItem.IsBlank)
            {
                this.InternalWatchItems.Add(new WatchItemViewModel(this, this.InspectorRuntimeEnvironment.RuntimeEnvironment, String.Empty));
            }
        }

        /// <summary>
        /// Returns false for an item not in the list and for the trailing blank row, which must
        /// stay. Last() cannot throw here because Contains has just found the item.
        /// </summary>
        public bool DeleteWatch(WatchItemViewModel item)
        {
            if (!this.InternalWatchItems.Contains(item))
                return false;

            if (ReferenceEquals(item, this.InternalWatchItems.Last()))
            {
                if (item.IsBlank)
                {
                    return false;
                }
            }

            this.InternalWatchItems.Remove(item);
            return true;
        }

        /// <summary>
        /// Age is set to 4 even when a row with the same name already exists; in that case the item
        /// is not added and the existing row keeps its age. Traced through UpdateAutoItem, an added
        /// row survives three updates (4→3→2→1) and is removed on the fourth (1→0→null).
        /// </summary>
        public void AddAutoItem(InspectorItemViewModelBase item)
        {
            item.Age = 4;

            if (this.InternalAutoItems.All(x => x.Name != item.Name))
            {
                this.InternalAutoItems.Add(item);
            }
        }

        /// <summary>
        /// Removes entries equal to inspectorItem by the == operator.
        /// </summary>
        public void RemoveAutoItem(InspectorItemViewModelBase inspectorItem) 
            => this.InternalAutoItems.RemoveWhere(autoItem => autoItem == inspectorItem);

        /// <summary>
        /// Records the item once and also puts it in Autos, where it gets a fresh age.
        /// </summary>
        public void AddChangedItem(InspectorItemViewModelBase item)
        {
            if (!this.ChangedItems.Contains(item))
            {
                this.ChangedItems.Add(item);
            }

            AddAutoItem(item);
        }

        /// <summary>
        /// Clears each item's IsChanged flag before forgetting the items.
        /// </summary>
        public void ResetChangedItems()
        {
            this.ChangedItems.ForEach(item => item.IsChanged = false);
            this.ChangedItems.Clear();
        }

        /// <summary>
        /// Maps a runtime object to a reference count and its shared view model, matching keys by
        /// the object's Equals and GetHashCode.
        /// </summary>
        private Dictionary<object, ValueTuple<int, InspectorValueViewModel> > CachedNodeValues { get; } = new Dictionary<object, ValueTuple<int, InspectorValueViewModel> >();

        /// <summary>
        /// Values that are not cachable get a new view model on every call. Cachable ones are
        /// shared: two requests for the same object return one instance with count 2. A
        /// ChildSessionObject gets a session view model built from the dialog service instead of
        /// the runtime environment.
        /// </summary>
        public IInspectorValue CreateInspectorValue(object value)
        {
            if (!IsCachable(value))
            {
                return new InspectorValueViewModel(this, ActiveRuntimeEnvironment, value);
            }

            if (CachedNodeValues.TryGetValue(value, out ValueTuple<int, InspectorValueViewModel> tuple))
            {
                // ValueTuple is a struct, so the increment changes only the local copy, and the
                // next line writes it back into the dictionary.
                tuple.Item1++;
                CachedNodeValues[value] = tuple;

                return tuple.Item2;
            }

            InspectorValueViewModel inspectorValue;
            if (value is ChildSessionObject childSessionValue)
            {
                inspectorValue = new InspectorSessionViewModel(this, ModalDialogService, childSessionValue); 
            }
            else
            {
                inspectorValue = new InspectorValueViewModel(this, ActiveRuntimeEnvironment, value); 
            }

            CachedNodeValues[value] = new ValueTuple<int, InspectorValueViewModel>(1, inspectorValue); 

            return inspectorValue;
        }

        /// <summary>
        /// Only sets the flag; ActiveRuntimeEnvironment then stops resolving the session.
        /// </summary>
        public void CloseWindow()
        {
            IsWindowClosed = true;
        }

        /// <summary>
        /// Example: after two CreateInspectorValue calls for one object, the first release lowers
        /// the count to 1 and writes it back, and the second removes the entry and disposes the
        /// children. Values that are not cachable, or not in the cache, have their children
        /// disposed at once. Only Children are disposed here, not inspectorValue itself.
        /// </summary>
        public void ReleaseInspectorValue(IInspectorValue inspectorValue)
        {
            if (IsCachable(inspectorValue.Value) && CachedNodeValues.TryGetValue(inspectorValue.Value, out ValueTuple<int, InspectorValueViewModel> tuple))
            {
                tuple.Item1--;

                if (tuple.Item1 == 0)
                {
                    CachedNodeValues.Remove(inspectorValue.Value);

                    inspectorValue.Children?.ForEach(child => child?.Dispose());
                }
                else
                {
                    CachedNodeValues[inspectorValue.Value] = tuple;
                }
            }
            else
            {
                inspectorValue.Children?.ForEach(child => child?.Dispose());                
            }
        }

        /// <summary>
        /// Type.IsPrimitive covers types such as int, bool, char and double, but not decimal, enums
        /// or structs like DateTime, so those are cached. Boxed values that are equal share one
        /// entry.
        /// </summary>
        private static bool IsCachable(object value)
        {
            // do not cache arrays
            if (value is Array)
                return false;

            // do not cache nulls, primitive types and strings
            if (value == null || value.GetType().IsPrimitive || value.GetType() == typeof(string))
                return false;

            return true;
        }

        /// <summary>
        /// The query is lazy over a copy of the list, so UpdateAutoItem ages each row as the
        /// foreach pulls it, and removing from InternalAutoItems does not disturb that copy.
        /// </summary>
        public void UpdateAutoItems()
        {
            IEnumerable<InspectorItemViewModelBase> autoItemsToRemove =
                this.AutoItems.ToList()
                    .Where(child => !UpdateAutoItem(child.Value))
                    .Select(child => child.Value);

            foreach (InspectorItemViewModelBase item in autoItemsToRemove)
                this.InternalAutoItems.Remove(item);
        }

        /// <summary>
        /// A positive Age is decremented, and reaching 0 turns it into null, which means expired
        /// and returns false. A row whose Age is already null returns false at once. Children of a
        /// live row are aged too, but their results are ignored, so they are not removed here.
        /// </summary>
        private bool UpdateAutoItem(InspectorItemViewModelBase item)
        {
            if (item.Age > 0)
                item.Age = item.Age = item.Age - 1;

            if (item.Age == 0)
            {
                item.Age = null;
            }

            if (item.Age == null)
                return false;

            if (item.InspectorValue.Children == null)
                return true;

            item.InspectorValue.Children.ForEach(child => UpdateAutoItem(child));

            return true;
        }

        /// <summary>
        /// Only ValueTranslatedString changes refresh the two display strings; the icon is not
        /// refreshed here.
        /// </summary>
        void OnSelectedItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(InspectorItemViewModelBase.ValueTranslatedString))
            {
                OnPropertyChanged(nameof(SelectedItemString));
                OnPropertyChanged(nameof(SelectedItemTranslatedString));
            }
        }

        /// <summary>
        /// Places a field-picking overlay on the active runtime client; OnControlSelected receives
        /// the picked field.
        /// </summary>
        private void SelectControl()
        {
            SelectFieldOverlayViewModel overlayViewModel = new SelectFieldOverlayViewModel();
            this.ActiveRuntimeClient.OverlayView = overlayViewModel;
            overlayViewModel.FieldSelected += OnControlSelected;
        }

        /// <summary>
        /// Assigning the property re-enters its setter, which is a no-op when already false; the
        /// overlay is then removed.
        /// </summary>
        private void CancelSelectControl()
        {
            IsSelectingControl = false;
            this.ActiveRuntimeClient.OverlayView = null;
        }

        /// <summary>
        /// Ends picking first, so the overlay is gone even when nothing is found. The node path App
        /// → ActiveForm (or Forms → the matching form) → Controls or FunctionKeys → the matching
        /// control is looked up by node names and by equality with the picked field.
        /// </summary>
        private void OnControlSelected(object sender, SelectFieldEventArgs e)
        {
            CancelSelectControl();
            if (e.Field == null) return;

            // If there is no "App" node, selectedFormNode is also null and the method returns at
            // the check below.
            InspectorNode applicationNode = this.AllItems.FirstOrDefault(x => x.Value.Name == "App");
            InspectorNode formsNode = applicationNode?.Children.FirstOrDefault(x => x.Value.Name == "Forms");

            InspectorNode selectedFormNode = applicationNode?.Children.FirstOrDefault(x => x.Value.Name == "ActiveForm");

            //There is no active form node (due no opened form).
            if (selectedFormNode is null)
                return;

            // Check whether the selected field is in the active form.
            // If not, go through the form collection to find the correct form
            if (Equals(e.Field.Screen, selectedFormNode.Value.Value))
            {
                // Form is active form.
                // No need to search in formsNode
                formsNode = null;
            }
            else
            {
                // need to go through formsNode to find the form.
                selectedFormNode = formsNode?.Children.FirstOrDefault(x => Equals(e.Field.Screen, x.Value.Value));
            }

            // Fields of a function key bar are looked up under the FunctionKeys collection, and
            // all others under Controls.
            string collectionName = e.Field.Type == ControlType.FunctionKeyBar ? "FunctionKeys" : "Controls";

            InspectorNode controlsOrFunctionKeysNode = selectedFormNode?.Children.FirstOrDefault(x => x.Value.Name == collectionName);
            InspectorNode selectedControlNode = controlsOrFunctionKeysNode?.Children.FirstOrDefault(x => Equals(e.Field, x.Value.Value));

            // A missing link anywhere in the path gives null here, so the expansion below runs
            // only when every node on the path exists. formsNode stays null when the form is the
            // active one and is then not expanded.
            if (selectedControlNode == null) return;

            applicationNode.IsExpanded = true;
            if (formsNode != null)
            {
                formsNode.IsExpanded = true;
            }
            selectedFormNode.IsExpanded = true;
            controlsOrFunctionKeysNode.IsExpanded = true;
            selectedControlNode.IsExpanded = true;

            // The tab is switched before the selection is set, so the SelectedItem notification
            // raised by SelectedAllItem resolves to the picked control.
            this.SelectedTab = TabAll;
            this.SelectedAllItem = selectedControlNode;
        }
    }
}
