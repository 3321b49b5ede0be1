/*
 * Manages the open detail views of one pane as an ordered collection, with the most recently added
 * or switched-to view at index 0, and tracks one selected view whose UI elements are removed and
 * added as the selection changes. The constructor registers Save, SaveAs, Close, CloseAll,
 * CloseAllButThis and RequestLock with a CommandSink, aimed at the selected view or the view
 * passed as the command parameter. Closing goes through Close(IDetailsViewModel), which lets the
 * view veto and prompts with a modal save dialog for changed views before removal; batch closes
 * stop at the first refusal. Save actions run through TryCatchCommandAction, which turns
 * exceptions into an error dialog and a false result when the static TrapCommandExceptions setting
 * allows.
 */
using ixrinia.Controls;
using ixrinia.IDE.Dialogs;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ixrinia.IDE
{
    public partial class DetailsPaneViewModel : ObservableObject, IDetailsPaneViewModel
    {
        /// <summary>
        /// Mutable backing list; index 0 is the front (most recently added or switched-to view),
        /// and outside code sees it only through the read-only Items wrapper.
        /// </summary>
        private readonly ObservableCollection<IDetailsViewModel> m_Items;
        private IDetailsViewModel m_SelectedItem;
        /// <summary>
        /// Created lazily on the first Items access; the wrapper tracks m_Items, so later inserts,
        /// moves and removals show through it without rebuilding it.
        /// </summary>
        private ReadOnlyObservableCollection<IDetailsViewModel> m_ReadOnlyItems;

        #region Interface Elements

        public IDeveloperFrameViewModel Frame { get; }
        public IModelessDialogService ModelessDialogService { get; }
        public IModalDialogService ModalDialogService { get; }
        public IMessageBoxService MessageBoxService { get; }
        public IHintAssistantService HintAssistantService { get; }
        public IFileDialogService FileDialogService { get; }
        public CommandSink CommandSink { get; }

        #endregion Interface Elements

        #region Properties

        /// <summary>
        /// Explicit interface member hands out the same read-only wrapper as Items.
        /// </summary>
        IEnumerable<IDetailsViewModel> IDetailsPaneViewModel.Items => Items;

        /// <summary>
        /// Gets all active <see cref="ViewModel"/>s.
        /// </summary>
        public IList<IDetailsViewModel> Items => m_ReadOnlyItems ?? (m_ReadOnlyItems = new ReadOnlyObservableCollection<IDetailsViewModel>(m_Items));

        /// <summary>
        /// Gets or sets the selected <see cref="IDetailsViewModel"/>.
        /// </summary>
        public IDetailsViewModel SelectedItem
        {
            get => m_SelectedItem;
            set
            {
                // Guard so reassigning the current view neither removes and re-adds its UI
                // elements nor raises PropertyChanged.
                if (value != SelectedItem)
                {
                    // The outgoing view tears down its UI elements before the field changes and
                    // listeners are notified; the incoming view adds its elements only after the
                    // notification.
                    SelectedItem?.RemoveUIElements();
                    m_SelectedItem = value;
                    OnPropertyChanged(nameof(SelectedItem));
                    SelectedItem?.AddUIElements();
                }
            }
        }

        /// <summary>
        /// Returns visibility of the document switch button dependend on whether there are currently
        /// any items in the tab stack. If there are no items, document can not be switched since there
        /// are no documents.
        /// </summary>
        public Visibility TabSwitchButtonVisibility => Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Returns a set of dynamic menu items for the switch document menu.
        /// </summary>
        public IEnumerable<MenuItemViewModel> TabSwitchMenuItems
        {
            get
            {
                // A new list with new commands is built on every get, so bindings must re-read it
                // after the PropertyChanged that Add raises for this property.
                var result = new List<MenuItemViewModel>();

                foreach (var item in Items)
                {
                    // Each command captures its own view, so choosing a menu entry switches to
                    // that entry's view.
                    var currentItem = item;
                    result.Add(
                        new MenuItemViewModel()
                        {
                            Text = item.Title,
                            IconSource = item.TabIconImagePath,
                            Command = new DelegateCommand(
                                obj =>
                                {
                                    SwitchToView(currentItem);
                                })
                        });
                };

                return result;
            }
        }

        /// <summary>
        /// Set once in the static constructor; when true, exceptions from save commands are shown
        /// in an error dialog, when false they propagate to the caller.
        /// </summary>
        public static bool TrapCommandExceptions { get; private set; }

        #endregion Properties

        #region Constructors

        static DetailsPaneViewModel()
        {
            // Default used when the app setting is missing or cannot be read as a boolean.
            TrapCommandExceptions = true;

            // GetEntryAssembly can return null, for example when code runs from an unmanaged host,
            // so the exe configuration is opened only when there is an entry assembly; the
            // returned Configuration object is discarded.
            if (null != System.Reflection.Assembly.GetEntryAssembly())
            {
                ConfigurationManager.OpenExeConfiguration(System.Reflection.Assembly.GetEntryAssembly().Location); // required for reading app settings
            }

            // The setting overrides the default only when TryGetBoolean reports success.
            if (ConfigurationManager.AppSettings.TryGetBoolean("look:TrapCommandExceptions", out var trapCommandExceptions))
            {
                TrapCommandExceptions = trapCommandExceptions;
            }
        }

        /// <summary>
        /// Chains with a null frame, so Frame may be null for instances built this way.
        /// </summary>
        public DetailsPaneViewModel() : this(null)
        {
        }

        public DetailsPaneViewModel(IDeveloperFrameViewModel frame) : this(frame, new ViewInitializationService())
        {
        }

        /// <summary>
        /// The dialog services share the one view initialization service.
        /// </summary>
        public DetailsPaneViewModel(IDeveloperFrameViewModel frame, IViewInitializationService viewInitializationService)
            : this(frame, new ModalDialogService(viewInitializationService), new ModelessDialogService(viewInitializationService), new MessageBoxService(), new FileDialogService())
        {
        }

        /// <summary>
        /// The hint assistant service and command sink are always created here rather than
        /// injected; only the dialog services and frame come from the caller.
        /// </summary>
        public DetailsPaneViewModel(IDeveloperFrameViewModel frame, IModalDialogService modalDialogService, IModelessDialogService modelessDialogService, IMessageBoxService messageBoxService, IFileDialogService fileDialogService)
        {
            Frame = frame;
            ModalDialogService = modalDialogService;
            ModelessDialogService = modelessDialogService;
            MessageBoxService = messageBoxService;
            HintAssistantService = new HintAssistantService();
            FileDialogService = fileDialogService;
            CommandSink = new CommandSink();

            m_Items = new ObservableCollection<IDetailsViewModel>();

            // Save and SaveAs are enabled only with a selected view reporting CanSave or
            // CanSaveAs, and run through TryCatchCommandAction so a failing save can become an
            // error dialog.
            this.CommandSink.RegisterCommand(
                      ApplicationCommands.Save,
                      param => SelectedItem != null && SelectedItem.CanSave,
                      param =>
                      {
                          TryCatchCommandAction(SelectedItem, ApplicationCommands.Save.Name,
                              (view) => { view.Save(); });
                      });

            this.CommandSink.RegisterCommand(
                      ApplicationCommands.SaveAs,
                      param => SelectedItem != null && SelectedItem.CanSaveAs,
                      param =>
                      {
                          TryCatchCommandAction(SelectedItem, ApplicationCommands.SaveAs.Name,
                              (view) => { view.SaveAs(); });
                      });

            // The command parameter, when given, names the view to close; otherwise the selected
            // view is used. A non-view parameter makes the cast throw.
            this.CommandSink.RegisterCommand(
                ApplicationCommands.Close,
                param =>
                {
                    var view = (IDetailsViewModel)param ?? SelectedItem;
                    return null != view && view.CanClose;
                },
                param =>
                {
                    Close((IDetailsViewModel)param ?? SelectedItem);
                });

            // Always enabled, even with an empty pane; CloseViews returns true at once for an
            // empty list.
            this.CommandSink.RegisterCommand(
                DeveloperCommands.CloseAll,
                param => true,
                param =>
                {
                    CloseAll();
                });

            // Unlike Close, CloseAllButThis has no fallback to the selection and is disabled
            // without a parameter.
            this.CommandSink.RegisterCommand(
                DeveloperCommands.CloseAllButThis,
                param => null != param && ((IDetailsViewModel)param).CanClose,
                param =>
                {
                    CloseAllBut((IDetailsViewModel)param);
                });

            this.CommandSink.RegisterCommand(
                DeveloperCommands.RequestLock,
                param => null != SelectedItem,
                (param) =>
                {
                    // The parameter is ignored; Lock is always sent to the selected view.
                    SelectedItem.Lock();
                });
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Shows the <see cref="IDetailsView"/> associated with the <see cref="IDetailsViewModel"/>
        /// if it exists already and shows it, otherwise this method creates a new one.
        /// To find an existing one, <see cref="Find(object)"/> is employed.
        /// </summary>
        /// <param name="detailsViewModel"></param>
        public void Add(IDetailsViewModel detailsViewModel)
        {
            // Find relies on each view's Match, so a view that matches the incoming one is reused
            // instead of opening a second tab.
            var existing = Find(detailsViewModel);
            if (null != existing)
            {
                // An existing view is selected in place and keeps its position, unlike
                // SwitchToView, which also moves it to the front.
                SelectedItem = existing;
                return;
            }

            // Clearing the selection first removes the previous view's UI elements before the new
            // view enters the collection.
            SelectedItem = null;

            // New views go in at the front.
            m_Items.Insert(0, detailsViewModel);
            SelectedItem = detailsViewModel;

            // The lambdas capture detailsViewModel, so the re-raised events carry the view itself
            // and use the pane as sender.
            detailsViewModel.Saved += (sender, args) => OnViewSaved(this, new ViewSavedEventArgs(detailsViewModel));
            detailsViewModel.Closed += (sender, args) => OnViewClosed(this, new ViewClosedEventArgs(detailsViewModel));

            // Both properties are computed, so their changes must be announced by hand after the
            // collection grows.
            this.OnPropertyChanged(nameof(TabSwitchButtonVisibility));
            this.OnPropertyChanged(nameof(TabSwitchMenuItems));

            // Validation runs only after the view is inserted and selected.
            if (detailsViewModel is IDataValidator detailsViewModelWithDataValidator)
                detailsViewModelWithDataValidator.Validate();
        }

        public IDetailsViewModel Find(object model)
        {
            // Returns the first match in front-to-back order, or null when none matches.
            return Items.Where(view => view.Match(model)).FirstOrDefault();
        }

        public void SwitchToView(IDetailsViewModel view)
        {
            // The view must already be in the collection: IndexOf gives -1 otherwise, and Move(-1,
            // 0) throws.
            SelectedItem = view;

            var index = m_Items.IndexOf(view);
            // Example: Items [A, B, C], switching to C gives index 2, and Move(2, 0) yields [C, A,
            // B]; a view already at 0 is left in place.
            if (0 != index)
            {
                m_Items.Move(index, 0);
            }
                
        }

        /// <summary>
        /// Brings the <paramref name="view"/> to the front.
        /// If the <paramref name="view"/> was docked, it is selected and made visible.
        /// If it was hidden, it its brouht to the front.
        /// </summary>
        /// <param name="view"></param>
        public void BringIntoView(IDetailsViewModel view)
        {
            // Only changes the selection; the view's position in Items is not changed.
            SelectedItem = view;
        }

        public virtual bool Contains(object model)
        {
            return null != Find(model);
        }

        public bool Contains(Type type)
        {
            // Uses the Type overload of Match, so it reports whether any open view relates to that
            // type.
            return Items.Any(view => view.Match(type));
        }

        /// <summary>
        /// Trys to find the <see cref="ViewModel"/>s associated with the <paramref name="model"/>,
        /// closes it, and remvoes it from <see cref="Items"/>.
        /// </summary>
        /// <param name="model"></param>
        public virtual bool Close(object model)
        {
            // False covers both cases: no matching view, or a close the view or the user refused.
            var view = Find(model);
            if (null == view) return false;
            return Close(view);
        }

        public virtual bool Close(IDetailsViewModel detailsView)
        {
            // The view gets its veto before any save prompt is shown.
            if (!detailsView.Closing()) return false;

            // Only changed views prompt; selecting the view first shows the user which one the
            // dialog is about.
            if (detailsView.ChangeState == EnumChanged.HasChanged)
            {
                SelectedItem = detailsView;
                // Offers DontSave, plus Save when the view allows it; Cancel or dismissing the
                // dialog leaves the view open and returns false.
                if (!ShowSaveDialog(detailsView, EnabledButtons.DontSave)) return false;
            }

            // The view leaves the collection before its own Close runs.
            m_Items.Remove(detailsView);
            detailsView.Close();

            return true;
        }

        private bool CloseViews(IEnumerable<IDetailsViewModel> views)
        {
            // An empty batch succeeds without raising ViewsClosing or ViewsClosed.
            if (!views.Any())
            {
                return true;
            }

            // ViewsClosing fires once before the batch and ViewsClosed once after it, listing only
            // the views that actually closed.
            OnViewsClosing(this, new ViewsClosingEventArgs());
            var closedViews = new List<IDetailsViewModel>();
            var success = true;
            foreach (var view in views)
            {
                // Stops at the first refusal. Example: [A, B, C] where the user cancels on B
                // closes A, leaves B and C open, reports [A] in ViewsClosed, and returns false.
                if (!Close(view))
                {
                    success = false;
                    break;
                }
                closedViews.Add(view);
            }
            OnViewsClosed(this, new ViewsClosedEventArgs(closedViews.ToArray()));

            // Visibility is announced only when the pane has become empty, the one case where it
            // switches to Collapsed here.
            if (!Items.Any())
            {
                OnPropertyChanged(nameof(TabSwitchButtonVisibility));
            }

            return success;
        }

        /// <summary>
        /// Closes all open views. Before closing, the state of the model is
        /// checked and closing may be stopped.
        /// </summary>
        public bool CloseAll()
        {
            // Close removes from m_Items, so a snapshot copy is enumerated to avoid changing the
            // collection during iteration.
            return CloseViews(Enumerable.ToList(m_Items));
        }

        /// <summary>
        /// Closes all open views but the selected view objects.
        /// </summary>
        public bool CloseAllBut(IDetailsViewModel view)
        {
            // Copied for the same reason as CloseAll; a null view means every view is closed.
            var views = new List<IDetailsViewModel>(m_Items);

            if (view != null)
            {
                // If the view is not in the pane, Remove does nothing and all views are closed.
                views.Remove(view);
            }

            return CloseViews(views);
        }

        public virtual bool CloseRelatedViews(Type type)
        {
            // Matching views are collected first and closed afterwards, so Items is not modified
            // while it is being enumerated.
            var details = new List<IDetailsViewModel>();
            foreach (var view in Items)
            {
                if (view.Match(type))
                {
                    details.Add(view);
                }
            }
            return CloseViews(details);
        }

        public bool CloseAllSettings()
        {
            var details = new List<IDetailsViewModel>();
            // Walking from the back puts the oldest views first; with Items [A, B, C] where A and
            // C are settings views, the close order is [C, A].
            for (int i = Items.Count - 1; i >= 0; i--)
            {
                var view = Items[i];
                if (view.IsViewOfSettings)
                {
                    details.Add(view);
                }
            }
            return CloseViews(details);
        }

        public virtual bool CloseAllRules()
        {
            var details = new List<IDetailsViewModel>();
            for (int i = Items.Count - 1; i >= 0; i--)
            {
                // Same back-to-front walk as CloseAllSettings, selecting repository views.
                var view = Items[i];
                if (view.IsViewOfRepository)
                {
                    details.Add(view);
                }
            }
            return CloseViews(details);
        }

        /// <summary>
        /// Saves all <see cref="ViewModel"/>s. If <see cref="ViewModel"/> is not valid, this
        /// method returns false.
        /// </summary>
        public bool SaveAll()
        {
            // An empty pane counts as a successful save.
            if (!Items.Any()) return true;

            // Because we are saving a copy of the detail pane items, views can be inserted in or removed from the view models (e.g. ClosedViewModel).
            // This is required in rare circumstances because an item may be inserted in detail pane while IDE is saving something.
            var items = new List<IDetailsViewModel>(Items);
            // Iterates a snapshot, and the CanSave filter is checked per view as the loop reaches
            // it.
            foreach (var view in items.Where(view => view.CanSave))
            {
                // The first failing save stops the loop and returns false; views saved earlier
                // stay saved.
                if (!TryCatchCommandAction(view, ApplicationCommands.Save.Name, (actionView) => { actionView.Save(); }))
                {
                    return false;
                }
            }

            return true;
        }

        public bool SaveAllRules()
        {
            // ToList takes a snapshot, so selection changes during the prompts do not affect which
            // views are visited.
            var views = Items.Where(view => view.IsViewOfRepository).ToList();

            foreach (var view in views.Where(view => view.CanSave))
            {
                // Only changed repository views prompt; starting from EnabledButtons.None instead
                // of DontSave leaves out the don't-save option.
                if (view.ChangeState == EnumChanged.HasChanged)
                {
                    SelectedItem = view;
                    if (!ShowSaveDialog(view, EnabledButtons.None))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Public overload for callers that prepare their own dialog model; the private overload
        /// builds one from button flags.
        /// </summary>
        public bool ShowSaveDialog(IDetailsViewModel viewModel, SaveDialogViewModel saveDialogViewModel)

        {         
            // Show save dialog
            var result = ModalDialogService.ShowDialog(saveDialogViewModel);
            // A null result, a false result, or Cancel all abort the caller's action.
            if (!result.HasValue || !result.Value || saveDialogViewModel.SaveDialogResult == SaveDialogResult.Cancel)
            {
                return false;
            }
            else if (saveDialogViewModel.SaveDialogResult == SaveDialogResult.Save)
            {
                // We only try to save, when the view model was changed, otherwise
                // the user selected save but this model cannot be saved.
                if (!TryCatchCommandAction(viewModel, ApplicationCommands.Save.Name, (actionView) => { actionView.Save(); }))
                {
                    // A save that threw counts as a refusal, after TryCatchCommandAction has shown
                    // its error dialog.
                    return false;
                }

                // If the model has not saved, e.g. is inccorectly configured, then
                // we exit as if the user has pressed cancel.
                if (EnumChanged.HasChanged == viewModel.ChangeState)
                {
                    // A save that ran without an exception but left the view still changed is
                    // treated as Cancel.
                    return false;
                }
            }

            // Also reached for DontSave, so the caller goes on without saving.
            return true;
        }

        public event EventHandler<ViewChangedStateArgs> ViewChangedState;
        public event EventHandler<ViewSavedEventArgs> ViewSaved;
        public event EventHandler<ViewClosedEventArgs> ViewClosed;
        public event EventHandler<ViewsClosingEventArgs> ViewsClosing;
        public event EventHandler<ViewsClosedEventArgs> ViewsClosed;

        protected virtual void OnViewChangedState(object sender, ViewChangedStateArgs args)
        {
            // Reading the delegate into a local means an unsubscribe between the null check and
            // the call cannot leave a null to invoke; the other raisers follow the same pattern.
            var handler = ViewChangedState;
            handler?.Invoke(sender, args);
        }

        protected virtual void OnViewSaved(object sender, ViewSavedEventArgs args)
        {
            var handler = ViewSaved;
            handler?.Invoke(sender, args);
        }

        protected virtual void OnViewClosed(object sender, ViewClosedEventArgs args)
        {
            var handler = ViewClosed;
            handler?.Invoke(sender, args);
        }

        protected virtual void OnViewsClosing(object sender, ViewsClosingEventArgs args)
        {
            var handler = ViewsClosing;
            handler?.Invoke(sender, args);
        }

        protected virtual void OnViewsClosed(object sender, ViewsClosedEventArgs args)
        {
            var handler = ViewsClosed;
            handler?.Invoke(sender, args);
        }

        private bool ShowSaveDialog(IDetailsViewModel viewModel, EnabledButtons enabledButtons = EnabledButtons.DontSave)
        {
            // Save is enabled only when the view both allows saving and can save now; for example
            // DontSave becomes DontSave | Save.
            if (viewModel.ViewAllowsSave && viewModel.CanSave)
            {
                enabledButtons |= EnabledButtons.Save;
            }

            var saveDialogViewModel = new SaveDialogViewModel(enabledButtons);
            return ShowSaveDialog(viewModel, saveDialogViewModel);
        }

        private bool TryCatchCommandAction(IDetailsViewModel view, string commandName, Action<IDetailsViewModel> saveAction)
        {
            try
            {
                // Returns true only when the action finishes without an exception.
                saveAction.Invoke(view);
                return true;
            }
            catch (Exception e)
            {
                // With trapping off, the exception is rethrown with its original stack trace.
                if (!DetailsPaneViewModel.TrapCommandExceptions)
                {
                    throw;
                }

                // The description combines the command name and the view title through a resource
                // format string; only the exception's Message is shown.
                var commandErrorDialogViewModel = new CommandErrorDialogViewModel()
                {
                    Description = String.Format(UIStrings.CommandErrorDialogErrorFormatString, commandName, view.Title),
                    ErrorMessage = e.Message,
                };
                ModalDialogService.ShowDialog(commandErrorDialogViewModel);
                // Returns false after the dialog closes, so loops such as SaveAll and the save
                // prompt stop.
                return false;
            }
        }

        #endregion Methods
    }
}
