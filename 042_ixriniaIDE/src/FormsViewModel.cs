/*
 * View model for the forms list in a details pane. It shows screen records in one of three modes,
 * and reordering is allowed only for host forms. The constructor loads the grid/cover-flow
 * setting, wraps the record collection in Forms, selects the first record and registers the routed
 * commands with CommandSink. SelectedForms drives the selection. Its CollectionChanged handler
 * attaches and detaches a PropertyChanged handler per record, which copies each record's
 * HasChanged into ChangeState. Move commands call the repository's Move and then set
 * ShouldVerifyForms, which the view clears when VerifyForms runs. Close and InternalSave unlock
 * every record left LockedForEdit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Linq;

using ixrinia.Utilities;
using ixrinia.Configuration;
using ixrinia.Repository;
using ixrinia.Resources;
using ixrinia.Utilities.UI;
using ixrinia.RuntimeClient;

namespace ixrinia.IDE
{
    public class FormsViewModel : DetailsViewModel
    {
        /// <summary>
        /// Selects which titles, descriptions and icons are shown. Ordering buttons and the verify
        /// prompt are available only in HostForms.
        /// </summary>
        public enum ViewMode
        {
            HostForms,
            AddedForms,
            MasterForms
        }

        /// <summary>
        /// The routed commands are static and shared by all instances. Each instance binds its own
        /// handlers through CommandSink in the constructor.
        /// </summary>
        public static RoutedCommand MoveTop = new RoutedCommand();

        public static RoutedCommand MovePrevious = new RoutedCommand();

        public static RoutedCommand MoveNext = new RoutedCommand();

        public static RoutedCommand MoveBottom = new RoutedCommand();

        public static RoutedCommand OpenForm = new RoutedCommand();

        public FormImageGenerator FormImageGenerator { get; private set; } = null;

        public ICollection ScreenRecordsCollection { get; private set; } = null;
        public FormsSelector FormsSelector { get; private set; } = null;
        public ScreenRecordsViewModel Forms { get; private set; } = null;
        public ObservableCollection<ScreenRecordViewModel> SelectedForms { get; private set; } = null;
        public IDeveloperSolution Solution { get; }
        public SidRepository Repository => Solution.Repository;

        private bool m_ShouldVerifyForms = false;

        public bool ShouldVerifyForms
        {
            get { return m_ShouldVerifyForms; }
            set
            {
                // Only ShouldVerifyFormsVisibility is raised, because the view binds to the
                // Visibility and not to this flag.
                if (value != m_ShouldVerifyForms)
                {
                    m_ShouldVerifyForms = value;
                    OnPropertyChanged("ShouldVerifyFormsVisibility");
                }
            }
        }

        public Visibility ShouldVerifyFormsVisibility
        {
            get
            {
                if (!ShouldVerifyForms) { return Visibility.Collapsed; }
                return Visibility.Visible;
            }
        }

        public Visibility VerifyFormsVisibility
        {
            get
            {
                if (View != ViewMode.HostForms) { return Visibility.Collapsed; }
                return Visibility.Visible;
            }
        }

        public FormsViewModel(IDetailsPaneViewModel detailsPane, IDeveloperSolution solution, ICollection screenRecordsCollection) :
            base(detailsPane)
        {
            Solution = solution;
            // The image generator is created per instance and disposed in Close.
            FormImageGenerator = new FormImageGenerator(solution);

            ScreenRecordsCollection = screenRecordsCollection;

            // Load the view settings: grid mode
            LoadSettings();

            Forms = new ScreenRecordsViewModel(ScreenRecordsCollection);
            SelectedForms = new ObservableCollection<ScreenRecordViewModel>();
            // The handler is attached before the first record is added, so that record also gets
            // its PropertyChanged subscription.
            SelectedForms.CollectionChanged += OnSelectedRecordsCollectionChanged;
            if (Forms.Count > 0)
            {
                SelectedForms.Add(Forms.First());
            }

            CommandSink.RegisterCommand(MoveTop, param => true, param => DoMoveTop());
            CommandSink.RegisterCommand(MovePrevious, param => true, param => DoMovePrevious());
            CommandSink.RegisterCommand(MoveNext, param => true, param => DoMoveNext());
            CommandSink.RegisterCommand(MoveBottom, param => true, param => DoMoveBottom());
            CommandSink.RegisterCommand(OpenForm, param => CanOpenForm, param => DoOpenForm());
            // Delete is enabled whenever at least one form is selected. Open needs exactly one.
            CommandSink.RegisterCommand(ApplicationCommands.Delete, param => !SelectedForms.Empty(), param => DoDeleteForms());
            CommandSink.RegisterCommand(DeveloperCommands.NewForm, param => true, param => DoNewForm());
        }

        public FormsViewModel(IDetailsPaneViewModel detailsPane, IDeveloperSolution solution, FormsSelector selector) :
            this(detailsPane, solution, selector.Items)
        {
            // FormsSelector is set only by this constructor. DoNewForm, DoOpenForm and Match use
            // it, and the other constructor leaves it null.
            FormsSelector = selector;
        }

        private bool m_IsFocused = true;
        public bool IsFocused
        {
            get { return m_IsFocused; }
            set
            {
                if (value == m_IsFocused) { return; }
                m_IsFocused = value;
                OnPropertyChanged("IsFocused");
            }
        }

        /// <summary>
        /// An empty filter means no Filter is installed on the collection view (see FilterString).
        /// </summary>
        private string m_FilterString = string.Empty;

        public override string Title
        {
            get
            {
                switch (View)
                {
                case ViewMode.AddedForms: return UIStrings.AddedForms;
                case ViewMode.MasterForms: return UIStrings.MasterForms;
                // The default branch covers HostForms. Description and Icon follow the same
                // pattern.
                default: return UIStrings.HostForms;
                }
            }
        }

        public override bool IsViewOfRepository { get { return true; } }

        /// <summary>
        /// The default mode is AddedForms, so the ordering buttons and verify prompt start
        /// collapsed.
        /// </summary>
        private ViewMode m_ViewMode = ViewMode.AddedForms;

        public ViewMode View
        {
            get { return m_ViewMode; }
            set
            {
                if (m_ViewMode == value) { return; }
                m_ViewMode = value;
                // Every property derived from View is raised here, because their getters read
                // m_ViewMode and would otherwise show stale values.
                OnPropertyChanged("View");
                OnPropertyChanged("Title");
                OnPropertyChanged("Name");
                OnPropertyChanged("Description");
                OnPropertyChanged("Icon");
                OnPropertyChanged("TabIconImagePath");
                OnPropertyChanged("OrderButtonsVisible");
                OnPropertyChanged("VerifyFormsVisibility");
                OnPropertyChanged("CanMoveTop");
                OnPropertyChanged("CanMovePrevious");
                OnPropertyChanged("CanMoveNext");
                OnPropertyChanged("CanMoveBottom");
            }
        }

        public string Name { get { return Title; } }

        public string Description
        {
            get
            {
                switch (View)
                {
                case ViewMode.AddedForms: return UIStrings.AddedFormsDescription;
                case ViewMode.MasterForms: return UIStrings.MasterFormsDescription;
                default: return UIStrings.HostFormsDescription;
                }
            }
        }

        public string Icon
        {
            get
            {
                switch (View)
                {
                case ViewMode.AddedForms: return @"/ixrinia.IDE.Resources;Component/Graphics/Rules/AddedForms.ico";
                case ViewMode.MasterForms: return @"/ixrinia.IDE.Resources;Component/Graphics/Rules/MasterForms.ico";
                default: return @"/ixrinia.IDE.Resources;Component/Graphics/Rules/HostForms.ico";
                }
            }
        }

        public override string TabIconImagePath { get { return Icon; } }

        public ScreenRecordViewModel SelectedForm
        {
            get
            {
                // Returns null when nothing is selected and also when several forms are selected.
                if (1 != SelectedForms.Count) { return null; }
                return SelectedForms[0];
            }
            set
            {
                if (value != SelectedForm)
                {
                    if (value == null)
                    {
                        // Handlers are detached by hand before Clear because Clear raises a Reset
                        // action, which OnSelectedRecordsCollectionChanged does not handle.
                        // Without this step the cleared records would keep their subscriptions.
                        DetachSelectedRecordsEventHandlers();
                        SelectedForms.Clear();
                    }
                    else
                    {
                        if (SelectedForms.Count == 0)
                        {
                            SelectedForms.Add(value);
                        }
                        else if (SelectedForms.Count == 1)
                        {
                            // With one item, replacing it raises a Replace action, whose handler
                            // swaps the subscriptions from the old record to the new one.
                            SelectedForms[0] = value;
                        }
                        else
                        {
                            // With several items selected, the selection collapses to the single
                            // new value.
                            DetachSelectedRecordsEventHandlers();
                            SelectedForms.Clear();
                            SelectedForms.Add(value);
                        }
                    }
                }
            }
        }

        public bool IsSingleFormSelected { get { return null != SelectedForm; } }

        public Visibility FormImagesVisible
        {
            get
            {
                // Cover-flow mode is simply the opposite of grid mode, so images show whenever
                // grid mode is off.
                if (!CoverFlowModeToggle) { return Visibility.Collapsed; }
                return Visibility.Visible;
            }
        }

        private bool m_GridModeToggle = false;

        public bool GridModeToggle
        {
            get { return m_GridModeToggle; }
            set
            {
                if (value != m_GridModeToggle)
                {
                    m_GridModeToggle = value;
                    // Each change is written to the user settings at once.
                    SaveSettings();
                    OnPropertyChanged("GridModeToggle");
                    OnPropertyChanged("CoverFlowModeToggle");
                    OnPropertyChanged("FormImagesVisible");
                }
            }
        }

        public bool CoverFlowModeToggle
        {
            get { return !GridModeToggle; }
            set
            {
                if (value != CoverFlowModeToggle)
                {
                    // The change goes through GridModeToggle, so saving and all three
                    // notifications happen in one place.
                    GridModeToggle = !value;
                }
            }
        }

        public Visibility OrderButtonsVisible
        {
            get
            {
                if (View != ViewMode.HostForms) { return Visibility.Collapsed; }
                return Visibility.Visible;
            }
        }

        public string FilterString
        {
            get { return m_FilterString; }
            set
            {
                if (value != FilterString)
                {
                    m_FilterString = value;

                    // The filter is set on the default collection view of Forms, not on Forms
                    // itself.
                    var view = System.Windows.Data.CollectionViewSource.GetDefaultView(Forms);
                    if (string.IsNullOrEmpty(m_FilterString))
                    {
                        // An empty or null filter removes the predicate, so every record is shown
                        // again.
                        view.Filter = null;
                    }
                    else
                    {
                        view.Filter = new Predicate<object>(SearchFilterCallback);
                    }

                    OnPropertyChanged("FilterString");
                }
            }
        }

        public bool CanMoveTop
        {
            get
            {
                // Moving up needs HostForms mode, exactly one selection and a selected form that
                // is not already first. CanMovePrevious uses the same test.
                bool isCanMoveTop = (
                    ((m_ViewMode == ViewMode.HostForms) &&
                    (SelectedForms.Count == 1) &&
                    (SelectedForms[0] != Forms.FirstOrDefault())));

                return isCanMoveTop;
            }
        }

        public bool CanMovePrevious
        {
            get
            {
                bool isCanMovePrevious = (
                    ((m_ViewMode == ViewMode.HostForms) &&
                    (1 == SelectedForms.Count) &&
                    (SelectedForms[0] != Forms.FirstOrDefault())));

                return isCanMovePrevious;
            }
        }

        public bool CanMoveNext
        {
            get
            {
                // Moving down needs the selected form not to be already last. CanMoveBottom uses
                // the same test.
                bool isCanMoveNext = (
                    ((m_ViewMode == ViewMode.HostForms) &&
                    (1 == SelectedForms.Count) &&
                    (SelectedForms[0] != Forms.Last())));

                return isCanMoveNext;
            }
        }

        public bool CanMoveBottom
        {
            get
            {
                bool isCanMoveBottom = (
                    ((m_ViewMode == ViewMode.HostForms) &&
                    (1 == SelectedForms.Count) &&
                    (SelectedForms[0] != Forms.Last())));

                return isCanMoveBottom;
            }
        }

        private void NotifyViewAfterMoved()
        {
            // Setting this shows the verify prompt. The CanMove flags are raised again because the
            // selected form's position has changed.
            ShouldVerifyForms = true;

            OnPropertyChanged("CanMoveTop");
            OnPropertyChanged("CanMovePrevious");
            OnPropertyChanged("CanMoveNext");
            OnPropertyChanged("CanMoveBottom");
        }

        private void DoMoveTop()
        {
            // Example: with the selection at index 3, this moves the record at 3 to the place of
            // the record at index 0.
            Reorder(Forms.IndexOf(SelectedForm), 0);
            NotifyViewAfterMoved();
        }

        private void DoMovePrevious()
        {
            int index = Forms.IndexOf(SelectedForm);
            // Example: index 2 becomes 1. CanMovePrevious keeps the selection off index 0, so the
            // target is never negative.
            Reorder(index, index - 1);
            NotifyViewAfterMoved();
        }

        private void DoMoveNext()
        {
            int index = Forms.IndexOf(SelectedForm);
            Reorder(index, index + 1);
            NotifyViewAfterMoved();
        }

        private void DoMoveBottom()
        {
            int index = Forms.IndexOf(SelectedForm);
            // Count - 1 is the last position. CanMoveBottom keeps the selection off it.
            Reorder(index, Forms.Count - 1);
            NotifyViewAfterMoved();
        }

        private bool CanOpenForm
        {
            get
            {
                return (1 == SelectedForms.Count);
            }
        }

        private void DoNewForm()
        {
            var screen = FormsSelector.NewItem() as ixrinia.ApplicationContext.Screen;
            var dvm = FormsSelector.CreateDetailsViewModel(screen);
            // The new form's details view is marked HasNeverChanged before it is added to the
            // pane.
            dvm.ChangeState = EnumChanged.HasNeverChanged;
            DetailsPane.Add(dvm);
        }

        private void DoOpenForm()
        {
            ScreenRecordViewModel screenRecordVm = SelectedForms[0];

            // If the form is already open, display that.
            IDetailsViewModel detailsVm = DetailsPane.Find(screenRecordVm.ScreenID);
            if (null != detailsVm)
            {
                DetailsPane.BringIntoView(detailsVm);
                return;
            }

            // The selector supplies the screen context that the new FormDetailsViewModel is built
            // from.
            var screenLocator = FormsSelector.GetDataContext(screenRecordVm.ScreenRecord) as
                ixrinia.ApplicationContext.Screen;
            DetailsPane.Add(new FormDetailsViewModel(DetailsPane, Solution, screenLocator));
        }

        private void DoDeleteForms()
        {
            if (Solution.Settings.Preferences.ConfirmDelete)
            {
                var confirmVM = new ConfirmationDialogViewModel(UIStrings.ConfirmDelete,
                    UIStrings.ConfirmDeleteSelectedForms, UIStrings.Delete, false);
                bool? result = DetailsPane.ModalDialogService.ShowDialog(confirmVM);
                // Only an explicit false result cancels. Without the ConfirmDelete preference, no
                // dialog is shown.
                if (result == false) { return; }
            }

            using (new WaitCursor())
            {
                // The index of the first selected form is taken before deleting, so the selection
                // can be placed near where the deleted forms were.
                int index = SelectedForms.Count > 0 ? Forms.IndexOf(SelectedForms[0]) : 0;
                // Items are walked from last to first, and each one that is in SelectedForms is
                // deleted from the repository by ScreenID.
                foreach (var item in Forms.Reverse())
                {
                    if (item != null && SelectedForms.Contains(item))
                    {
                        Solution.Repository.ScreenRecords.Delete(item.ScreenID);
                    }
                }

                // Forms is read again after the deletes. Example: deleting index 2 of 5 leaves 4
                // items, so index 2 now selects the next form. If the deleted form was at index 4,
                // that index is out of range and Last() is selected.
                if (Forms.Count == 0)
                {
                    SelectedForm = null;
                }
                else
                {
                    if ((index >= 0) && (index < Forms.Count))
                    {
                        SelectedForm = Forms[index];
                    }
                    else
                    {
                        SelectedForm = Forms.Last();
                    }
                }
            }
        }

        public override void Close()
        {
            FormImageGenerator.Dispose();

            // Make sure we unlock all the records or the docked frames will hang around
            // because they are locked.
            foreach (ScreenRecord record in ScreenRecordsCollection)
            {
                // Only records locked for edit are unlocked. Other lock states are left as they
                // are.
                if (record.LockState == LockStates.LockedForEdit)
                {
                    record.Unlock();
                }
            }

            // Subscriptions are removed before base.Close so the closed model no longer reacts to
            // HasChanged.
            DetachSelectedRecordsEventHandlers();
            base.Close();
        }

        private void DetachSelectedRecordsEventHandlers()
        {
            foreach (var record in SelectedForms)
            {
                // Only the handler added in OnSelectedRecordsCollectionChanged is removed. The
                // collection itself is not cleared.
                record.PropertyChanged -= OnScreenIDPropertyChanged;
            }
        }

        protected override void InternalSave()
        {
            foreach (ScreenRecord record in ScreenRecordsCollection)
            {
                // Each record locked for edit is saved and then unlocked, which releases it the
                // same way Close does.
                if (record.LockState == LockStates.LockedForEdit)
                {
                    record.Save();
                    record.Unlock();
                }
            }
            // ChangeState is reset before base.InternalSave runs.
            ChangeState = EnumChanged.HasNotChanged;

            base.InternalSave();
        }

        public override bool Match(object item)
        {
            if (!base.Match(item)) { return false; }

            var other = item as FormsViewModel;
            // Two forms views match only if the base test passes and they share the same
            // FormsSelector instance.
            return other != null ? FormsSelector == other.FormsSelector : false;
        }

        private void Reorder(int oldIndex, int newIndex)
        {
            using (new WaitCursor())
            {
                ScreenRecordViewModel fromRecord = Forms[oldIndex];
                ScreenRecordViewModel toRecord = Forms[newIndex];
                // The move is expressed by ScreenIDs: the record at oldIndex moves to the position
                // of the record at newIndex.
                Repository.ScreenRecords.Move(fromRecord.ScreenID, toRecord.ScreenID);
            }
        }

        private void OnSelectedRecordsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
            case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                {
                    // Only the first entry of NewItems and OldItems is handled, which matches the
                    // single-item Add, Remove and Replace calls made on SelectedForms.
                    ScreenRecordViewModel screenRecord = (ScreenRecordViewModel)args.NewItems[0];
                    screenRecord.PropertyChanged += OnScreenIDPropertyChanged;
                }
                break;
            case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                {
                    ScreenRecordViewModel screenRecord = (ScreenRecordViewModel)args.OldItems[0];
                    screenRecord.PropertyChanged -= OnScreenIDPropertyChanged;
                }
                break;
            case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                {
                    ScreenRecordViewModel nextRecord = (ScreenRecordViewModel)args.NewItems[0];
                    ScreenRecordViewModel prevRecord = (ScreenRecordViewModel)args.OldItems[0];
                    nextRecord.PropertyChanged += OnScreenIDPropertyChanged;
                    prevRecord.PropertyChanged -= OnScreenIDPropertyChanged;
                }
                break;
            }
            // These properties are raised for every action, including Reset from Clear, since all
            // of them depend on the selection.
            OnPropertyChanged("SelectedForm");
            OnPropertyChanged("IsSingleFormSelected");
            OnPropertyChanged("CanMoveTop");
            OnPropertyChanged("CanMovePrevious");
            OnPropertyChanged("CanMoveNext");
            OnPropertyChanged("CanMoveBottom");
        }

        private void OnScreenIDPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HasChanged")
            {
                if (sender is ScreenRecordViewModel)
                {
                    ScreenRecordViewModel viewModel = sender as ScreenRecordViewModel;
                    // This model's ChangeState mirrors the HasChanged value of whichever selected
                    // record reported last.
                    ChangeState = viewModel.HasChanged ? EnumChanged.HasChanged : EnumChanged.HasNotChanged;
                }
            }
        }

        private bool SearchFilterCallback(object obj)
        {
            ScreenRecordViewModel screenRecord = (ScreenRecordViewModel)obj;
            // A record passes if any one of Name, Author, Company or Comments contains the filter
            // as a substring, ignoring case in the current culture. Example: the filter "ab"
            // matches a name such as "Tab1".
            if (screenRecord.ScreenID.Name.IndexOf(m_FilterString, StringComparison.CurrentCultureIgnoreCase) >= 0 ||
                screenRecord.ScreenID.Author.IndexOf(m_FilterString, StringComparison.CurrentCultureIgnoreCase) >= 0 ||
                screenRecord.ScreenID.Company.IndexOf(m_FilterString, StringComparison.CurrentCultureIgnoreCase) >= 0 ||
                screenRecord.ScreenID.Comments.IndexOf(m_FilterString, StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                return true;
            }
            return false;
        }

        private void LoadSettings()
        {
            // Load the grid mode from the user settings (i.e. sid.xml).
            XElement section = Solution.UserSettings.GetSection("Forms");
            // A missing "Forms" section or "Options" element leaves grid mode off, meaning
            // cover-flow mode.
            XElement option = section?.Element("Options");
            if (option != null)
            {
                XAttribute attrGridMode;
                if ((attrGridMode = option.Attribute("grid")) != null)
                {
                    // The explicit bool conversion of XAttribute parses the text as a boolean and
                    // throws FormatException for any other value.
                    m_GridModeToggle = (bool)attrGridMode;
                }
            }
        }

        private void SaveSettings()
        {
            // Save the grid mode in the user settings (i.e. sid.xml).
            XElement options = new XElement("Options");
            // The attribute is written from the backing field that GridModeToggle has just set.
            options.SetAttributeValue("grid", m_GridModeToggle);

            XElement panes = new XElement("Forms");
            panes.Add(options);

            IUserSettings settings = Solution.UserSettings;
            // The whole "Forms" section is replaced with one holding only this Options element,
            // and the settings are saved at once.
            settings.SetSection("Forms", panes);
            settings.Save();
        }
    }
}
