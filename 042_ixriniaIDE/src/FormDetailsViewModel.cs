/*
 * Backs the details-pane view of one form (a Screen) in the IDE. It builds the designer, identify,
 * generate DDS and change management tabs, tracks whether the form has unsaved changes, and drives
 * saving, locking and deleting against the repository. Edits reported by the designer's undo
 * manager, the identify tab and the DDS tab all go into ChangeState, whose setter leaves the
 * stored state alone while the repository is resynchronising. Switching tabs removes the outgoing
 * tab's menus and toolbars before adding the incoming tab's, and may ask to save when entering or
 * leaving the identify tab. Every save path goes through SaveForm, which may show a commit dialog,
 * builds or clones a ScreenID, validates it, then saves or saves-as and relocks the form.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using ixrinia.ApplicationContext;
using ixrinia.Configuration;
using ixrinia.Controls;
using ixrinia.License;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.RuntimeClient;
using ixrinia.RuntimeClient.Interfaces;
using ixrinia.Designer;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using Microsoft.Win32;

using FormViewMode = ixrinia.RuntimeClient.Interfaces.FormViewMode;
namespace ixrinia.IDE
{
	public class FormDetailsViewModel : DetailsViewModel
	{
		#region Private/Protected attributes

		/// <summary>
		/// The tab currently shown. Outside the constructor it is written only through SelectedTab,
		/// so the menu and toolbar items it contributes stay in step with it.
		/// </summary>
		private TabViewModel m_SelectedTab;
		/// <summary>
		/// Raised by OnSaved after a host form whose identify data changed is saved, unless the
		/// form is generated. Other code reads and resets it through VerifyFormsRequired.
		/// </summary>
		private bool m_VerifyFormsRequired;
		/// <summary>
		/// Set by identify edits and by PrepareScreenID when it gives a new screen a ScreenID.
		/// OnSaved checks it and clears it to decide whether to reload the screen after saving.
		/// </summary>
		private bool m_ChangesMadeInIdentify;
		/// <summary>
		/// Placeholder title, computed once in the constructor and only when the screen's ScreenID
		/// is not in the repository. Title falls back to it for as long as that stays true.
		/// </summary>
		private readonly string m_TempTitle;

		#endregion

		#region Constructors

        /// <summary>
        /// Creates the four tab view models and hooks their change events. It then prepares the
        /// screen ID and the initial change state, fills the tab list, and registers the delete
        /// command.
        /// </summary>
        public FormDetailsViewModel(
            IDetailsPaneViewModel detailsPane,
            IDeveloperSolution solution,
            Screen screen)
            : base(detailsPane, screen)
        {
            // Solution is assigned first because Repository reads through it, and PrepareScreenID,
            // the ChangeState setter and the title check below all use Repository.
            Solution = solution;
            DesignerTab = new FormDesignViewModel(screen)
            {
                Screen = screen
            };

            // The designer's undo manager is the change signal for designer edits. Added items
            // count only when they are not selections, while every undo or redo counts.
            DesignerTab.Designer.UndoManager.UndoItemAdded +=
                OnUndoManagerUndoAdded;
            DesignerTab.Designer.UndoManager.UndoOccurred +=
                OnUndoManagerUndoOrRedoOccurred;
            DesignerTab.Designer.UndoManager.RedoOccurred +=
                OnUndoManagerUndoOrRedoOccurred;

            IdentifyTab = new FormIdentifyViewModel(screen)
            {
                Screen = screen
            };
            IdentifyTab.IdentifyChanged += OnIdentifyChanged;

            // The DDS tab gets this view model as its owner and shares the designer's property
            // grid.
            GenerateDdsTab = new GenerateDDSViewModel(
                this,
                screen,
                DesignerTab.Designer.PropertyGrid,
                ServiceProvider.Current.GetService<ICommonUserConfiguration>())
            {
                Screen = screen
            };
            // An edit made in the DDS tab marks the whole form as changed.
            GenerateDdsTab.ScreenHasChanged += (sender, args) => { ChangeState = EnumChanged.HasChanged; };

            ChangeManagementTab = new ChangeManagementViewModel(DetailsPane, screen)
            { Screen = screen };

            // This may create and assign a ScreenID, so it must run before InitialChangeState,
            // which reads that ScreenID.
            PrepareScreenID(screen);
            // The ChangeState setter touches Repository and GenerateDdsTab, so it can only be
            // assigned after both exist.
            ChangeState = InitialChangeState(screen);

            Tabs = new ObservableCollection<TabViewModel>();
            BuildTabs();
            // The field is set directly rather than through SelectedTab, so construction neither
            // prompts to save nor adds any menu items.
            m_SelectedTab = DesignerTab;

            // The delete command is enabled only while the form is in the repository, and it runs
            // DeleteForm.
            CommandSink.RegisterCommand(
                DeveloperCommands.DeleteRepositoryItem,
                param => CanDeleteForm,
                param => DeleteForm());

            // Validate the local title not in the repository
            if (!Repository.ScreenIDs.Contains(screen.ScreenID))
            {
                // Names to avoid come from two places: the titles of the open details views that
                // handle screen IDs, and every screen ID name in the repository. The union of both
                // goes to the name generator, with " ({0})" as the pattern for telling duplicates
                // apart.
                var localTitles = DetailsPane.Items
                    .Where(view => view.Match(typeof(IScreenID)))
                    .Select(view => view.Title);
                var repositoryTitles = Repository.ScreenIDs
                    .Select(screenID => screenID.Name);
                var textToMakeTitleAsNew = screen.MasterForm
                    ? "New Master Form"
                    : "New Form";
                m_TempTitle = UniqueNameGenerator.NextUniqueName(
                    localTitles.Union(repositoryTitles),
                    textToMakeTitleAsNew,
                    @" ({0})");
            }
        }

        /// <summary>
        /// An undo entry that is only a selection is recorded but is not an edit, so merely
        /// selecting controls in the designer leaves the form unchanged.
        /// </summary>
        private void OnUndoManagerUndoAdded(object sender, UndoableEventArgs args)
        {
            if (!args.Undoable.IsSelection)
            {
                ChangeState = EnumChanged.HasChanged;
            }
        }

        /// <summary>
        /// Both undo and redo mark the form changed. Nothing here compares the result with the
        /// saved version, so undoing back to the saved content still counts as a change.
        /// </summary>
        private void OnUndoManagerUndoOrRedoOccurred(
            object sender,
            EventArgs args)
        {
            ChangeState = EnumChanged.HasChanged;
        }

        /// <summary>
        /// Remembers that identify data changed so OnSaved can reload a host form after it is
        /// saved.
        /// </summary>
        private void OnIdentifyChanged(object sender, EventArgs e)
        {
            m_ChangesMadeInIdentify = true;
            ChangeState = EnumChanged.HasChanged;
        }

        /// <summary>
        /// After a save, a host form whose identify data changed is reloaded from the repository
        /// and the flag is cleared. Unless the form is generated, the forms-verification flag is
        /// also raised. The MRU list and File menu captions are then refreshed before the base
        /// handler runs.
        /// </summary>
        protected override void OnSaved(object sender, EventArgs e)
        {
            if (Screen.ScreenID.IsHostForm && m_ChangesMadeInIdentify)
            {
                m_ChangesMadeInIdentify = false;
                // ReloadScreen discards in-memory edits and also resets ChangeState to
                // HasNotChanged.
                ReloadScreen();
                if (!Screen.IsGeneratedForm)
                {
                    m_VerifyFormsRequired = true;
                }
            }
            UpdateMRUList(Screen.ScreenID);
            UpdateCloseMenuItem(Screen);
            UpdateDeleteMenuItem(Screen);
            base.OnSaved(sender, e);
        }

		/// <summary>
		/// Update the MRU list for the solution list
		/// </summary>
		/// <param name="screenID">the screen id</param>
		protected void UpdateMRUList(ScreenID screenID)
        {
            // Solutions without a forms MRU list record nothing.
            if (Solution.FormsMRUList == null)
            {
                return;
            }

            // Takes the first repository record whose ScreenID equals the given one and adds it to
            // the solution's forms MRU list.
            var screenRecord = Solution.Repository.ScreenRecords
                .Where(item => item.ScreenID == screenID)
                .FirstOrDefault();
            Solution.FormsMRUList.Add(screenRecord);
        }

		/// <summary>
		/// Close this view model
		/// </summary>
		public override void Close()
        {	
            // Releases our lock on the screen ID, if we hold one, before the base close runs.
            UnlockScreen();
            base.Close();
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// gets tabs in the details pane
        /// </summary>
        public ObservableCollection<TabViewModel> Tabs { get; set; }

        /// <summary>
        /// Set to true by OnSaved. Callers read it and may reset it.
        /// </summary>
        public bool VerifyFormsRequired
        {
            get { return m_VerifyFormsRequired; }
            set { m_VerifyFormsRequired = value; }
        }

        public IDeveloperSolution Solution { get; }

        /// <summary>
        /// Every repository access in this class goes through the solution.
        /// </summary>
        public SidRepository Repository => Solution.Repository;

        /// <summary>
        /// gets the designer tab
        /// </summary>
        public FormDesignViewModel DesignerTab { get; }

        /// <summary>
        /// gets the identify tab
        /// </summary>
        public FormIdentifyViewModel IdentifyTab { get; }

        /// <summary>
        /// gets the generate DDS tab
        /// </summary>
        public GenerateDDSViewModel GenerateDdsTab { get; }

        /// <summary>
        /// gets the change management tab
        /// </summary>
        public ChangeManagementViewModel ChangeManagementTab { get; }

        /// <summary>
        /// Gets and sets the current ViewMode, i.e. which tab
        /// is selected
        /// </summary>
        public FormViewMode ViewMode
        {
            // Maps the selected tab back to a mode. Any tab other than the designer, identify and
            // DDS tabs reports ChangeManagement.
            get
            {
                if (SelectedTab == DesignerTab)
                {
                    return FormViewMode.Designer;
                }

                if (SelectedTab == IdentifyTab)
                {
                    return FormViewMode.Identify;
                }

                if (SelectedTab == GenerateDdsTab)
                {
                    return FormViewMode.GenerateDDS;
                }

                return FormViewMode.ChangeManagement;
            }
            set
            {
                // Assigning a mode goes through SelectedTab, so changing the mode can prompt to
                // save and swaps menus and toolbars.
                switch (value)
                {
                    case FormViewMode.Designer:
                        SelectedTab = DesignerTab;
                        break;
                    case FormViewMode.Identify:
                        SelectedTab = IdentifyTab;
                        break;
                    case FormViewMode.GenerateDDS:
                        SelectedTab = GenerateDdsTab;
                        break;
                }
            }
        }

        /// <summary>
        /// gets the screen model view
        /// </summary>
        public Screen Screen => Model as Screen;

        /// <summary>
        /// Gets or sets the current tab
        /// </summary>
        public TabViewModel SelectedTab
        {
            get { return m_SelectedTab; }
            set
            {
                // Selecting the tab that is already selected does nothing.
                if (m_SelectedTab != value)
                {
                    // A switch into or out of the identify tab while the form has changes asks the
                    // user to save or not save first. Switches between other tabs never prompt.
                    if (IdentifyTab == m_SelectedTab || IdentifyTab == value)
                    {
                        if (ChangeState == EnumChanged.HasChanged)
                        {
                            var dialogViewModel = new SaveDialogViewModel(
                                EnabledButtons.Save | EnabledButtons.DontSave);
                            // A false result from the dialog cancels the switch. Raising
                            // PropertyChanged while the old tab is still stored lets a bound tab
                            // control go back to it.
                            if (DetailsPane.ShowSaveDialog(this, dialogViewModel))
                            {
                                // A Save answer reloads the screen from the repository, which also
                                // resets ChangeState. A Don't Save answer switches tabs without
                                // reloading.
                                if (dialogViewModel.SaveDialogResult
                                    == SaveDialogResult.Save)
                                {
                                    ReloadScreen();
                                }
                            }
                            else
                            {
                                OnPropertyChanged("SelectedTab");
                                return;
                            }
                        }
                    }

                    // Order matters here. RemoveUIElements and AddUIElements both choose items by
                    // the currently selected tab, so removal must happen while the old tab is
                    // still stored and addition after the new one is.
                    RemoveUIElements();
                    m_SelectedTab = value;
                    AddUIElements();
                    OnPropertyChanged("SelectedTab");
                    // StatusBar is derived from SelectedTab, so it is announced as changed too.
                    OnPropertyChanged("StatusBar");
                }
            }
        }

        /// <summary>
		/// Gets the current tab's status bar
        /// </summary>
        public StatusBarViewModel StatusBar => SelectedTab?.StatusBar;

        /// <summary>
        /// Form views always represent repository items.
        /// </summary>
        public override bool IsViewOfRepository => true;

        /// <summary>
        /// Returns true if this screen is in the repository
        /// </summary>
        public bool IsInRepository => null != Screen.ScreenID
            && Screen.ScreenID.IsPersistent;

        /// <summary>
        /// Gets the screen id name for view title, or a temporary name if the screen 
        /// is not yet in the repository.
        /// </summary>
        public override string Title
        {
            get
            {
                // Returns an empty string when the model is not a Screen and the ScreenID name
                // once the ID is in the repository. Otherwise it returns the temporary name chosen
                // in the constructor.
                Screen screen = Screen;
                if (screen == null)
                {
                    return String.Empty;
                }

                if (Repository.ScreenIDs.Contains(screen.ScreenID))
                {
                    return screen.ScreenID.Name;
                }

                return m_TempTitle;
            }
        }

        /// <summary>
        /// update to handle IScreenID
        /// </summary>
        /// <param name="type">the Type</param>
        /// <returns>if it is a ScreenID</returns>
        public override bool Match(Type type)
        {
            // Any type assignable to IScreenID matches. This is how the constructor's title check
            // picks out form views in the details pane.
            if (typeof(IScreenID).IsAssignableFrom(type))
            {
                return true;
            }
            return base.Match(type);
        }

        /// <summary>
        /// Gets the lock state of the screen model
        /// </summary>
        public override LockStates LockState
        {
            get
            {
                // A screen without a ScreenID counts as unlocked.
                return (null != Screen.ScreenID)
                    ? Screen.ScreenID.LockState
                    : LockStates.Unlocked;
            }
        }

        /// <summary>
        /// Gets the tab's title icon source
        /// </summary>
        public override string TabIconImagePath
        {
            get
            {
                // The first matching flag decides the icon, in the order master, added, generated,
                // host popup, then host. Popup and host forms each have a Generic variant. A
                // screen with no ScreenID gets the plain host icon.
                Screen screen = Screen;
                if (screen != null && screen.ScreenID != null)
                {
                    if (screen.ScreenID.IsMasterForm)
                    {
                        return "{lookMasterFormImage}";
                    }
                    else if (screen.ScreenID.IsAddedForm)
                    {
                        return "{lookAddedFormImage}";
                    }
                    else if (screen.ScreenID.IsGeneratedForm)
                    {
                        return "{lookGeneratedFormImage}";
                    }
                    else if (screen.ScreenID.IsHostPopupForm)
                    {
                        return screen.ScreenID.Generic
                            ? "{lookPopupFormGenericImage}"
                            : "{lookPopupFormImage}";
                    }
                    else
                    {
                        return screen.ScreenID.Generic
                            ? "{lookHostFormGenericImage}"
                            : "{lookHostFormImage}";
                    }
                }
                else
                {
                    return "{lookHostFormImage}";
                }
            }
        }

        #endregion Public Properties

        #region Public Functions

        /// <summary>
        /// Locks the scrren id
        /// </summary>
        /// <returns></returns>
		public override bool Lock()
        {
            // Only repository forms can be locked. On success the new lock state is stored in
            // PreviousLockState and the screen is reloaded, which discards unsaved edits.
            if ((IsInRepository) && (Screen.ScreenID.Lock()))
            {
                PreviousLockState = LockState;
                ReloadScreen();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Matches this view model with the specified item.
        /// </summary>
        /// <param name="item">The item (a screen model or a screen ID).</param>
        /// <returns>True if this view model matches the item.</returns>
        public override bool Match(object item)
		{
			// A Screen matches by Equals against this model. A ScreenRecord or an IScreenID
			// matches by ScreenID, and only while this form is in the repository. Any other item
			// never matches.
			if (item is Screen)
			{
				return item.Equals(Screen);
			}

	        if (item is ScreenRecord screenRecord)
	        {
		        return MatchScreenID(screenRecord.ScreenID);
	        }
	        return item is IScreenID screenID
             && MatchScreenID(screenID);
        }

        /// <summary>
        /// Performs the matching of the current screen ID (if any) with
        /// the provided one.
        /// </summary>
        /// <param name="screenID">The screen ID.</param>
        /// <returns></returns>
        private bool MatchScreenID(IScreenID screenID)
        {
            // Forms not yet in the repository match no screen ID at all.
            return IsInRepository
                && Screen.ScreenID.Equals(screenID);
        }

        /// <summary>
        /// Add UI Elements.
        /// </summary>
        public override void AddUIElements()
        {
            // Base elements come first, then the File menu Close and Delete captions are rewritten
            // to name this form.
            base.AddUIElements();

            UpdateCloseMenuItem(Screen);
            UpdateDeleteMenuItem(Screen);

            IDeveloperFrameViewModel frame = DetailsPane.Frame;

            // The designer tab inserts its Format and Insert menus before View and appends its
            // Edit, View, Tools and main toolbar items. It also shows the align, spacing and order
            // toolbars. The identify tab adds only Tools items, and the other tabs add nothing
            // here.
            if (SelectedTab == DesignerTab)
            {
                Designer.DesignerViewModel designer = DesignerTab.Designer;
                frame.Menus.InsertTopLevelMenu(frame.Menus.ViewMenu, designer.FormatMenu);
                frame.Menus.InsertTopLevelMenu(frame.Menus.ViewMenu, designer.InsertMenu);
                frame.Menus.AppendMenuItems(frame.Menus.EditMenu, designer.EditMenuItems);
                frame.Menus.AppendMenuItems(frame.Menus.ViewMenu, designer.ViewMenuItems);
                frame.Menus.AppendMenuItems(frame.Menus.ToolsMenu, designer.ToolsMenuItems);
                frame.ToolBars.AppendItems(frame.ToolBars.MainToolBar, designer.MainToolBarItems);
                frame.ToolBars.Append(frame.ToolBars.AlignToolBar);
                frame.ToolBars.Append(frame.ToolBars.SpacingToolBar);
                frame.ToolBars.Append(frame.ToolBars.OrderToolBar);
            }
            else if (SelectedTab == IdentifyTab)
            {
                frame.Menus.AppendMenuItems(frame.Menus.ToolsMenu, IdentifyTab.ToolsMenuItems);
            }
        }

        /// <summary>
        /// Remove UI Elements.
        /// </summary>
        public override void RemoveUIElements()
        {
            // Takes away, for the still-selected tab, what AddUIElements added, in roughly reverse
            // order. It then puts the File menu captions back to their generic text.
            base.RemoveUIElements();

            IDeveloperFrameViewModel frame = DetailsPane.Frame;
            if (SelectedTab == DesignerTab)
            {
                Designer.DesignerViewModel designer = DesignerTab.Designer;
                frame.Menus.RemoveMenuItems(frame.Menus.ToolsMenu, designer.ToolsMenuItems);
                frame.Menus.RemoveMenuItems(frame.Menus.ViewMenu, designer.ViewMenuItems);
                frame.Menus.RemoveMenuItems(frame.Menus.EditMenu, designer.EditMenuItems);
                frame.Menus.RemoveTopLevelMenu(designer.FormatMenu);
                frame.Menus.RemoveTopLevelMenu(designer.InsertMenu);
                frame.ToolBars.RemoveItems(frame.ToolBars.MainToolBar, designer.MainToolBarItems);
                frame.ToolBars.Remove(frame.ToolBars.OrderToolBar);
                frame.ToolBars.Remove(frame.ToolBars.SpacingToolBar);
                frame.ToolBars.Remove(frame.ToolBars.AlignToolBar);
            }
            else if (SelectedTab == IdentifyTab)
            {
                frame.Menus.RemoveMenuItems(frame.Menus.ToolsMenu, IdentifyTab.ToolsMenuItems);
            }

            // Passing null selects the generic Close and Delete captions.
            UpdateCloseMenuItem(null);
            UpdateDeleteMenuItem(null);
        }

        #endregion Public Functions

        #region Protected Functions

        protected enum SaveOptions { Save, SaveAs }

        /// <summary>
        /// A form not yet in the repository has no existing ID to write to, so Save becomes SaveAs.
        /// The base save runs only if SaveForm succeeds.
        /// </summary>
        protected override void InternalSave()
        {
            using (new WaitCursor())
            {
                var saveOption = IsInRepository ? SaveOptions.Save : SaveOptions.SaveAs;
                if (SaveForm(saveOption))
                {
                    base.InternalSave();
                }
            }
        }

        public override bool CanSaveAs => true;

        /// <summary>
        /// Always shows the save-as dialog, even for repository forms, and runs the base SaveAs
        /// only on success.
        /// </summary>
        public override void SaveAs()
        {
            using (new WaitCursor())
            {
                if (SaveForm(SaveOptions.SaveAs))
                {
                    base.SaveAs();
                }
            }
        }

        /// <summary>
        /// Save Form.
        /// </summary>
        /// <param name="saveOption">the Save option</param>
        /// <returns></returns>
        protected bool SaveForm(SaveOptions saveOption)
        {
            // The author defaults to the user name in the options and can be changed in the commit
            // dialog.
            string author = OptionsSingleton.Options.UserName;
            string description = string.Empty;
            // The commit dialog appears only for repository forms when change history is enabled.
            // Cancelling it aborts before anything is written.
            if (IsInRepository && Repository.ChangeManagementRules.IsChangeHistoryEnabled
                && !ShowCommitDialog(ref author, ref description))
            {
                return false;
            }

            ScreenID screenID = null;
            // A screen with no ScreenID gets a new one named from TitleDefault when HasPs is set,
            // otherwise from Title. An existing ID is cloned, and the clone is what extraction and
            // the dialogs below work on.
            if (null == Screen.ScreenID)
            {
                screenID = new ScreenID
                {
                    Name = Screen.HasPs ? Screen.TitleDefault : Title,
                    AnyClient = true,
                    Author = author,
                    Company = OptionsSingleton.Options.Company
                };
            }
            else
            {
                screenID = Screen.ScreenID.Clone();
            }

            // Extraction fills the ID from the screen's fields. On failure the user sees a message
            // and the save stops.
            if (!ExtractScreenIDAndValidate(screenID))
            {
                return false;
            }

            using (new ArrowCursor())
            {
                // Save writes the screen to the repository. SaveAs first lets the user choose a
                // new name or an existing form to replace, and a cancel there returns false with
                // nothing written.
                switch (saveOption)
                {
                    case SaveOptions.Save:
                        Screen.Save(Repository);
                        break;
                    case SaveOptions.SaveAs:
                        if (!ShowSaveAsDialog(ref screenID))
                        {
                            return false;
                        }
                        Screen.SaveAs(Repository, screenID);
                        break;
                    default:
                        return false;
                }
            }

            // lock/unlock
            if (IsInRepository)
            {
                Screen.ScreenID.Lock();
                PreviousLockState = LockState;
            }

            // change state
            OnPropertyChanged("Title");
            ChangeState = EnumChanged.HasNotChanged;

            return true;
        }

        /// <summary>
        /// Pre-save checks.
        /// </summary>
        /// <returns></returns>
        protected override bool PreviewSave()
        {
            // The save is refused when any two function keys share an output key.
            return ValidateFunctionKeys();
        }

        #endregion Protected Functions

        #region Private Functions

        /// <summary>
        /// A screen with no ScreenID, or one that is not persistent, starts as HasNeverChanged. A
        /// persistent one starts as HasNotChanged.
        /// </summary>
        private EnumChanged InitialChangeState(Screen screen)
        {
            if (null == screen.ScreenID)
            {
                return EnumChanged.HasNeverChanged;
            }
            if (!screen.ScreenID.IsPersistent)
            {
                return EnumChanged.HasNeverChanged;
            }

            return EnumChanged.HasNotChanged;
        }

        /// <summary>
        /// A form already in the repository is locked and added to the MRU list on opening. A form
        /// with HasPs but no ScreenID gets one here: MarkScreenID may apply a default position and
        /// the user is told, then a fresh ID is extracted and, if that succeeds, assigned with the
        /// screen title as name and AnyClient set. The identify flag is set so the first save of a
        /// host form reloads it.
        /// </summary>
        private void PrepareScreenID(Screen screen)
        {
            // lock the screen id if needed
            if (Repository.ScreenIDs.Contains(screen.ScreenID))
            {
                screen.ScreenID.Lock();
                UpdateMRUList(screen.ScreenID);
            }

            // Other possible attributes given defaults.
            if (screen.HasPs && screen.ScreenID == null)
            {
                m_ChangesMadeInIdentify = true;
                if (screen.MarkScreenID(Repository))
                {
                    DetailsPane.HintAssistantService.ShowNote(
                        "The default screen ID position has been applied to this screen.");
                }
                var screenID = new ScreenID();
                if (screen.ExtractScreenID(screenID))
                {
                    screen.ScreenID = screenID;
                    screen.ScreenID.Name = screen.Title;
                    screen.ScreenID.AnyClient = true;
                }
            }
        }

        /// <summary>
        /// Deletes the form
        /// </summary>
        private void DeleteForm()
        {
            // The ScreenID is cleared only when the deletion went ahead. That makes IsInRepository
            // false, which disables the delete command.
            if (DeleteScreen(Screen.ScreenID))
            {
                Screen.ScreenID = null;
            }
        }

        /// <summary>
        /// Deletes a screen from the repository
        /// </summary>
        /// <param name="scrnid">the screen to delete</param>
        public bool DeleteScreen(ScreenID scrnid)
        {
            // Prompts appear only if the solution has settings with ConfirmDelete on. There is one
            // general confirmation, then one more for each transaction step that names this form.
            // For example, a form used by two steps can raise three dialogs, and a false answer to
            // any of them stops the delete. With ConfirmDelete off, the record is deleted without
            // asking.
            string product = LicenseSingleton.License.ProductName;
            IIniSettings settings = Solution.Settings;
            SidRepository repository = Solution.Repository;
            //get preferences
            // prompt user to delete
            if (settings != null && settings.Preferences.ConfirmDelete)
            {
                var dialog = new ConfirmationDialogViewModel(
                    UIStrings.ConfirmDelete,
                    string.Format(UIStrings.ConfirmDeleteForm, scrnid.Name),
                    UIStrings.Delete,
                    false);

                if (DetailsPane.ModalDialogService.ShowDialog(dialog) == false)
                {
                    return false;
                }

                foreach (var transaction in repository.Transactions.Transactions)
                {
                    foreach (var step in transaction.Steps)
                    {
                        // Steps are matched to the form by name, not by ScreenID.
                        if (step.Form == scrnid.Name)
                        {
                            dialog = new ConfirmationDialogViewModel(
                                product + " (" + scrnid.Name + ")",
                                "The form '" + scrnid.Name + "' is part of the " +
                                "transaction '" + transaction.Name + "'.\n\nDo you " +
                                "still wish to delete this form?",
                                "Delete",
                                "Cancel",
                                false);
                            if (DetailsPane.ModalDialogService.ShowDialog(dialog) == false)
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            // remove screen ID from database
            using (new WaitCursor())
            {
                repository.ScreenRecords.Delete(scrnid);
            }
            return true;
        }

        /// <summary>
        /// Controls enable state of menu item
        /// </summary>
        private bool CanDeleteForm => IsInRepository;

        /// <summary>
        /// Extract the screen ID. Display a message box if not valid,
        /// for example when the screen has no parent fields.
        /// </summary>
        /// <returns>True if valid; otherwise false.</returns>
        private bool ExtractScreenIDAndValidate(ScreenID screenID)
        {
            // Extraction fills the given ID from the current screen. A false result, for example
            // when the screen has no fields for a screen ID, is shown to the user as a stop
            // message.
            if (!Screen.ExtractScreenID(screenID))
            {
                DetailsPane.MessageBoxService.Show(
                    UIStrings.NoScreenIDFields,
                    DetailsPane.Frame.Title,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows the commit/changelog dialog
        /// </summary>
        /// <param name="author">the author</param>
        /// <param name="description">the description of the changelog entry</param>
        private bool ShowCommitDialog(ref string author, ref string description)
        {
            // Returns true only when the dialog is accepted. The edited author and description
            // come back through the ref parameters, and a cancel leaves both as they were.
            using (new ArrowCursor())
            {
                var dialog = new CommitDialogViewModel { Author = author };
                if (DetailsPane.ModalDialogService.ShowDialog(dialog) == true)
                {
                    author = dialog.Author;
                    description = dialog.Description;
                    return true;
                }

                // No changes have been done at that point as the commit
                // has been requested before the Save.
                return false;
            }
        }

        /// <summary>
        /// Reopens the save dialog until the user cancels, picks a new name, or confirms a replace
        /// or resave that also gets the lock. Declining a replace, or a locked target, shows the
        /// dialog again. Replace: our current lock is released, the existing ID takes the data from
        /// screenID but keeps its own name, and becomes the returned ID. Resave: the selected
        /// existing ID takes the data and is returned.
        /// </summary>
        private bool ShowSaveAsDialog(ref ScreenID screenID)
        {
            bool ok = false;
            var dialog = new SaveFormDialogViewModel(Repository.ScreenRecords, screenID);
            while (true)
            {
                ok = DetailsPane.ModalDialogService.ShowDialog(dialog) == true;
                if (!ok)
                {
                    return ok; // cancel button.
                }
                else if (dialog.IsReplacingForm)
                {
                    var existingScreenID = dialog.SelectedScreenID.ScreenID;
                    if (!CanReplaceExistingScreenID(existingScreenID))
                    {
                        continue;
                    }
                    // Our lock on the current ID is released because the save now targets the form
                    // being replaced.
                    if (IsInRepository && Screen.ScreenID.IsLockedByUs)
                    {
                        Screen.ScreenID.Unlock();
                    }
                    var name = existingScreenID.Name;
                    existingScreenID.CopyFrom(screenID);
                    existingScreenID.Name = name;
                    screenID = existingScreenID;
                    return ok;
                }
                else if (dialog.IsResavingForm)
                {
                    if (!CanReplaceExistingScreenID(
                        dialog.SelectedScreenID.ScreenID))
                    {
                        continue;
                    }
                    // Keep the existing name.
                    dialog.SelectedScreenID.ScreenID.CopyFrom(screenID);
                    screenID = dialog.SelectedScreenID.ScreenID;
                    return ok;
                }
                else
                {
                    break; // new form.
                }
            }

            // Set up new screenID
            screenID.Key = null;
            screenID.Name = dialog.ScreenIDName;

            return ok;
        }

        /// <summary>
        /// Determines whether can replace existing screen ID.
        /// </summary>
        /// <returns>bool</returns>
        private bool CanReplaceExistingScreenID(ScreenID existingScreenID)
        {
            // Inform the user this screenID is in use and ask
            // whether we should go ahead.
            var message =
                String.Format(UIStrings.FormExists, existingScreenID.Name);
            // Asks for confirmation, then tries to lock the target. A refusal or a lock held
            // elsewhere returns false so the caller shows the save dialog again. On success the
            // target ID stays locked by us.
            var dialog = new ConfirmationDialogViewModel(
                    UIStrings.SaveAs, message, UIStrings.Replace, false);

            if (DetailsPane.ModalDialogService.ShowDialog(dialog) == false)
            {
                return false;
            }
            // Attempt to lock the screenID
            if (!existingScreenID.Lock())
            {
                DetailsPane.MessageBoxService.Show(
                    existingScreenID.Name +
                    " is currently locked.\nIt cannot be overwritten " +
                    "at the present time.",
                    "Warning",
                    MessageBoxButton.OK);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Finds the File menu item by its "miClose" key. With a screen its caption includes Title,
        /// and with null it shows the generic Close text.
        /// </summary>
        private void UpdateCloseMenuItem(Screen screen)
        {
            string menuItemTitle = null == screen
                ? UIStrings.MenuClose
                : String.Format(UIStrings.MenuCloseForm, Title);
            IMenuItemViewModel menuItem = DetailsPane.Frame.Menus.FileMenu.Find("miClose");
            menuItem.Text = menuItemTitle;
        }

        /// <summary>
        /// Same as the Close caption, but for the item with key "miDeleteRepositoryItem".
        /// </summary>
        private void UpdateDeleteMenuItem(Screen screen)
        {
            string menuItemTitle = null == screen
                ? UIStrings.MenuDelete
                : String.Format(UIStrings.MenuDeleteForm, Title);
            IMenuItemViewModel menuItem = DetailsPane.Frame
                .Menus.FileMenu.Find("miDeleteRepositoryItem");
            menuItem.Text = menuItemTitle;
        }

        private void UnlockScreen()
        {
            // Only a lock held by us is released. Locks held by others, or an unlocked ID, are
            // left alone.
            if (null != Screen.ScreenID && 
                Screen.ScreenID.LockState == LockStates.LockedByUs)
            {
                Screen.ScreenID.Unlock();
                PreviousLockState = LockState;
            }
        }

        /// <summary>
        /// Re-reads current screen from the database without transients,
        /// discarding changes.
        /// </summary>
        private void ReloadScreen()
        {
            // Reloads the screen, dropping transients and unsaved edits, then resets ChangeState.
            // The setter leaves the stored state alone while the repository is resynchronising.
            var screen = Screen;
            screen.ReloadWithoutTransients();
            ChangeState = EnumChanged.HasNotChanged;
        }

        /// <summary>
        /// Tab order is the designer, then either the DDS tab for generated forms or the identify
        /// tab for other forms with HasPs, then change management. Forms without HasPs get only the
        /// first and last. IdentifyTab and GenerateDdsTab are always created, even when they are
        /// not listed.
        /// </summary>
        private void BuildTabs()
        {
            Tabs.Add(DesignerTab);

            var screen = Screen;
            if (screen.HasPs)
            {
                if (screen.IsGeneratedForm)
                {
                    Tabs.Add(GenerateDdsTab);
                }
                else
                {
                    Tabs.Add(IdentifyTab);
                }
            }

            Tabs.Add(ChangeManagementTab);
        }

        /// <summary>
        /// Validate function key output keys are unique
        /// and properly defined.
        /// </summary>
        private bool ValidateFunctionKeys()
        {
            var screen = Screen;
            // Pairwise check over each later key. For example, with keys A, B and C where A and C
            // share an output key, the message lists A and then C and the save is refused.
            // Checking stops at the first key that has duplicates. OutputKey and Text are resolved
            // at run time through dynamic.
            for (int i = 0; i < screen.FunctionKeys.Count; i++)
            {
                dynamic current = screen.FunctionKeys[i];
                StringBuilder message = new StringBuilder();
                for (int j = i + 1; j < screen.FunctionKeys.Count; j++)
                {
                    dynamic checkItem = screen.FunctionKeys[j];
                    if (current.OutputKey == checkItem.OutputKey)
                    {
                        if (message.Length == 0)
                        {
                            message.Append("Multiple function keys are using the same OutputKey:\n");
                            message.Append("\n    \"" + current.Text + "\"  ("
                                + current.OutputKey.ToString() + ")");
                        }
                        message.Append("\n    \"" + checkItem.Text + "\"  ("
                            + checkItem.OutputKey.ToString() + ")");
                    }
                }
                if (message.Length > 0)
                {
                    HintAssistant.Current.ShowError(message.ToString());
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Only change ChangeState to changed or otherwise
        /// when we are not resynchronising after a repository change.
        /// </summary>
        public override sealed EnumChanged ChangeState
        {
            get { return base.ChangeState; }
            set
            {
                // During resynchronisation the stored state is not updated, but a HasChanged value
                // still marks the DDS tab as needing attention. Assigning the value already stored
                // does neither.
                if (base.ChangeState != value)
                {
                    if (!Repository.Resynchronising)
                    {
                        base.ChangeState = value;
                    }

                    if (value == EnumChanged.HasChanged)
                    {
                        // flag generate dds tab as requiring attention when form changes
                        GenerateDdsTab.RequiresAttention = true;
                    }
                }
            }
        }
        #endregion

    }
}
